using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A scene button that calls onClick when pressed. A disabled button ignores presses.
/// </summary>
public class AnimatedButton : MonoBehaviour
{
    public UnityEvent onClick = new UnityEvent();

    public void OnClick()
    {
        if (enabled)
        {
            onClick.Invoke();
        }
    }
}
