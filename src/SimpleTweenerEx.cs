namespace Lib.TweenAnimation
{
    /// <summary>
    /// Easing curves for the tweens.
    /// </summary>
    public static class SimpleTweenerEx
    {
        public enum EasingType
        {
            LinearEasing,
        }

        public static float Ease(EasingType type, float t)
        {
            switch (type)
            {
                case EasingType.LinearEasing:
                default:
                    return t;
            }
        }
    }
}
