// Stand-in for the Spine runtime (Spine, Spine.Unity): SkeletonAnimation plays named animations of a
// given length that the host defines with AddAnimation, and raises their events as their times pass.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class ExposedList<T>
    {
        private readonly List<T> items = new List<T>();

        public int Count { get { return items.Count; } }

        public void Add(T item)
        {
            items.Add(item);
        }

        public T Find(Predicate<T> match)
        {
            return items.Find(match);
        }
    }

    public class EventData
    {
        public EventData(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class Event
    {
        public Event(float time, EventData data)
        {
            Time = time;
            Data = data;
        }

        public EventData Data { get; private set; }
        public float Time { get; private set; }
    }

    public class Animation
    {
        internal readonly List<Event> events = new List<Event>();

        internal Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        public float Duration { get; private set; }
    }

    public class TrackEntry
    {
        internal TrackEntry(Animation animation, bool loop)
        {
            Animation = animation;
            Loop = loop;
        }

        public Animation Animation { get; private set; }
        public bool Loop { get; private set; }
    }

    public class AnimationState
    {
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);

        public float TimeScale { get; set; } = 1f;

        public event TrackEntryEventDelegate Event;

        internal void Raise(TrackEntry entry, Spine.Event e)
        {
            Event?.Invoke(entry, e);
        }
    }

    public class Skeleton
    {
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
    }

    public class SkeletonData
    {
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();

        /// <summary>
        /// A null name is matched like any other name here, whereas the Spine runtime throws
        /// ArgumentNullException for it.
        /// </summary>
        public Animation FindAnimation(string animationName)
        {
            return Animations.Find(a => a.Name == animationName);
        }
    }

    public class AnimationStateData
    {
        internal AnimationStateData(SkeletonData data)
        {
            SkeletonData = data;
        }

        public SkeletonData SkeletonData { get; private set; }
    }
}

namespace Spine.Unity
{
    using UnityEngine;

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAnimation : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineEvent : Attribute
    {
    }

    /// <summary>
    /// The animations of a skeleton; shared by a prefab's clones.
    /// </summary>
    public class SkeletonDataAsset : UnityEngine.Object
    {
        private readonly SkeletonData data = new SkeletonData();
        private AnimationStateData stateData;

        /// <summary>
        /// quiet is ignored and the same in-memory data is always returned, whereas Spine-Unity's
        /// asset reads its skeleton file and can give null when that fails, logging the error
        /// unless quiet is set.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            return data;
        }

        public AnimationStateData GetAnimationStateData()
        {
            if (stateData == null)
            {
                stateData = new AnimationStateData(data);
            }
            return stateData;
        }
    }

    /// <summary>
    /// Setting AnimationName starts that animation at time 0 ("" or an unknown name stops it). Each frame
    /// its time moves by deltaTime * timeScale * AnimationState.TimeScale, and each of its events is
    /// raised once when its time is passed, again on every loop when looping. A non-looping animation
    /// stays at its end.
    /// </summary>
    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset = new SkeletonDataAsset();
        public bool loop;
        public float timeScale = 1f;
        [SerializeField] private string animationName = "";

        private readonly Skeleton skeletonObject = new Skeleton();
        private readonly Spine.AnimationState state = new Spine.AnimationState();
        private TrackEntry current;
        private double trackTime;
        private double lastTime;

        public Skeleton skeleton { get { return skeletonObject; } }
        public Spine.AnimationState AnimationState { get { return state; } }
        public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }

        public string AnimationName
        {
            get { return animationName; }
            set
            {
                animationName = value ?? "";
                Play();
            }
        }

        /// <summary>
        /// Host side: defines an animation of this skeleton with its events (name, time in seconds).
        /// </summary>
        public void AddAnimation(string name, float duration, params (string eventName, float time)[] events)
        {
            var animation = new Spine.Animation(name, duration);
            foreach (var e in events)
            {
                animation.events.Add(new Spine.Event(e.time, new EventData(e.eventName)));
            }
            skeletonDataAsset.GetSkeletonData(true).Animations.Add(animation);
        }

        /// <summary>
        /// Starts the current animation again from time 0.
        /// </summary>
        public void Initialize(bool overwrite)
        {
            // overwrite is ignored and this only restarts the animation, whereas Spine-Unity's
            // Initialize rebuilds the skeleton and animation state when overwrite is true or
            // nothing has been built yet.
            Play();
        }

        protected void Awake()
        {
            if (animationName.Length > 0 && current == null)
            {
                Play();
            }
        }

        private void Play()
        {
            Spine.Animation animation = skeletonDataAsset.GetSkeletonData(true).FindAnimation(animationName);
            current = animation == null ? null : new TrackEntry(animation, loop);
            trackTime = 0.0;
            lastTime = -1.0;
        }

        protected void Update()
        {
            if (current == null)
            {
                return;
            }
            Spine.Animation animation = current.Animation;
            double end = animation.Duration;
            trackTime += (double)Time.deltaTime * timeScale * state.TimeScale;

            while (true)
            {
                double upTo = Math.Min(trackTime, end);
                foreach (var e in animation.events.ToArray())
                {
                    if (e.Time > lastTime && e.Time <= upTo + 1e-5)
                    {
                        state.Raise(current, e);
                        if (current == null || current.Animation != animation)
                        {
                            return;
                        }
                    }
                }
                lastTime = upTo + 1e-5;
                if (!current.Loop || end <= 0.0 || trackTime < end - 1e-5)
                {
                    break;
                }
                trackTime = Math.Max(0.0, trackTime - end);
                lastTime = -1.0;
            }
            if (!current.Loop && trackTime > end)
            {
                trackTime = end;
            }
        }
    }
}
