// Stand-in for Unity's GameObject, Component, Behaviour, MonoBehaviour, Transform and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformField;
        internal bool activeSelfField = true;
        internal string tagField = "Untagged";
        internal bool isAsset;
        internal bool keepOnLoad;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            objectName = name;
            Engine.Register(this);
            transformField = new Transform();
            Attach(transformField, false);
        }

        public GameObject(string name, params Type[] components)
            : this(name)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform { get { return transformField; } }
        public GameObject gameObject { get { return this; } }

        public string tag
        {
            get { return tagField; }
            // Any string is taken here, while Unity throws a UnityException when the tag is not
            // defined in the project's tag list.
            set { tagField = value; }
        }

        public bool activeSelf { get { return activeSelfField; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!activeSelfField)
                {
                    return false;
                }
                Transform parent = transformField.parentField;
                return (object)parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Scene objects get Awake (first time) and OnEnable, or OnDisable, when their state in the
        /// hierarchy changes; deactivation stops their coroutines and drops their trigger contacts.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelfField == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelfField = value;
            bool now = activeInHierarchy;
            if (was != now)
            {
                Engine.ActiveChanged(this, now);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return transformField;
            }
            if (componentType == typeof(RectTransform))
            {
                MakeRectTransform();
                return transformField;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c, true);
            return c;
        }

        internal void Attach(Component c, bool sendMessages)
        {
            c.gameObjectField = this;
            components.Add(c);
            c.Attached();
            if (sendMessages && c is MonoBehaviour b && activeInHierarchy && Engine.MessagesAllowed(this))
            {
                Engine.Wake(b);
            }
        }

        /// <summary>
        /// A RectTransform takes the Transform's place, with its values, parent and children.
        /// </summary>
        internal void MakeRectTransform()
        {
            Transform old = transformField;
            if (old is RectTransform)
            {
                return;
            }
            var rect = new RectTransform();
            rect.gameObjectField = this;
            rect.localPositionField = old.localPositionField;
            rect.rotationField = old.rotationField;
            rect.localScaleField = old.localScaleField;
            rect.parentField = old.parentField;
            if ((object)old.parentField != null)
            {
                int index = old.parentField.children.IndexOf(old);
                old.parentField.children[index] = rect;
            }
            foreach (var child in old.children)
            {
                child.parentField = rect;
                rect.children.Add(child);
            }
            old.children.Clear();
            components[components.IndexOf(old)] = rect;
            transformField = rect;
            old.destroyed = true;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found, false);
            return found.ToArray();
        }

        private static bool Collect<T>(GameObject go, bool includeInactive, List<T> found, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return false;
            }
            foreach (var c in go.components)
            {
                if (c is T t)
                {
                    found.Add(t);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            foreach (var child in go.transformField.children)
            {
                if (Collect(child.gameObject, includeInactive, found, firstOnly) && firstOnly)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectField;

        public GameObject gameObject { get { return gameObjectField; } }
        public Transform transform { get { return gameObjectField.transformField; } }

        public string tag
        {
            get { return gameObjectField.tag; }
            set { gameObjectField.tag = value; }
        }

        internal override string GetName()
        {
            return gameObjectField != null ? gameObjectField.objectName : objectName;
        }

        internal override void SetName(string value)
        {
            gameObjectField.objectName = value;
        }

        /// <summary>
        /// Called once the component is on its object.
        /// </summary>
        internal virtual void Attached()
        {
        }

        public T GetComponent<T>()
        {
            return gameObjectField.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObjectField.GetComponent(type);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObjectField.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObjectField.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool enabledField = true;

        /// <summary>
        /// On an active scene object, switching a MonoBehaviour calls OnEnable or OnDisable.
        /// </summary>
        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value)
                {
                    return;
                }
                enabledField = value;
                EnabledChanged(value);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledField && gameObjectField.activeInHierarchy; }
        }

        internal virtual void EnabledChanged(bool value)
        {
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal Engine.Messages messages;
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal override void Attached()
        {
            messages = Engine.Messages.For(GetType());
            if (!gameObjectField.isAsset)
            {
                Engine.behaviours.Add(this);
            }
        }

        internal override void EnabledChanged(bool value)
        {
            if (!gameObjectField.activeInHierarchy || !Engine.MessagesAllowed(gameObjectField))
            {
                return;
            }
            if (value)
            {
                Engine.Wake(this);
            }
            else if (enableCalled)
            {
                enableCalled = false;
                Engine.Send(this, messages.OnDisable, null);
            }
        }

        /// <summary>
        /// Runs the routine at once up to its first yield; it stops when this object is deactivated or
        /// destroyed. An inactive object cannot start one.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (destroyed || gameObjectField.isAsset || !gameObjectField.activeInHierarchy)
            {
                Engine.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.routine == routine)
                {
                    c.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines.ToArray())
            {
                c.Stop();
            }
        }
    }

    /// <summary>
    /// Position = parent position + local position; rotation and scale do not move children.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        [SerializeField] internal Vector3 localPositionField;
        [SerializeField] internal Quaternion rotationField = Quaternion.identity;
        [SerializeField] internal Vector3 localScaleField = Vector3.one;
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition
        {
            get { return localPositionField; }
            set { localPositionField = value; }
        }

        public Vector3 position
        {
            // Unity also applies the parent's rotation and scale to the world position. Here only
            // parent positions add up, so a rotated or scaled parent gives other results.
            get { return (object)parentField == null ? localPositionField : parentField.position + localPositionField; }
            set { localPositionField = (object)parentField == null ? value : value - parentField.position; }
        }

        public Quaternion rotation
        {
            get { return rotationField; }
            set { rotationField = value; }
        }

        public Vector3 localScale
        {
            get { return localScaleField; }
            set { localScaleField = value; }
        }

        public Vector3 lossyScale
        {
            get { return (object)parentField == null ? localScaleField : Vector3.Scale(parentField.lossyScale, localScaleField); }
        }

        public Transform parent
        {
            get { return parentField; }
            set { SetParent(value); }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                // Unity throws a UnityException with this message, while this stub throws
                // ArgumentOutOfRangeException, so a catch written for one does not catch the
                // other.
                throw new ArgumentOutOfRangeException("index", "Transform child out of bounds");
            }
            return children[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// The object moves to the end of the new parent's children. It keeps its world position unless
        /// worldPositionStays is false.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            GameObject go = gameObjectField;
            bool was = go.activeInHierarchy;
            Vector3 world = position;
            if ((object)parentField != null)
            {
                parentField.children.Remove(this);
            }
            parentField = parent;
            if ((object)parent != null)
            {
                parent.children.Add(this);
            }
            if (worldPositionStays)
            {
                // Only the position is restored and localScale stays as it was, so lossyScale
                // changes under a scaled parent. Unity adjusts the local scale to keep the world
                // scale.
                position = world;
            }
            bool now = go.activeInHierarchy;
            if (was != now)
            {
                Engine.ActiveChanged(go, now);
            }
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            // relativeTo is ignored and the translation is added along world axes, whereas Unity's
            // default Space.Self moves along the object's own rotated axes.
            position = position + translation;
        }

        public IEnumerator GetEnumerator()
        {
            // Loops walk a snapshot, so children reparented inside the loop are still visited.
            // Unity's enumerator reads GetChild by index at each step, so such moves shift or skip
            // children there.
            return children.ToArray().GetEnumerator();
        }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] internal Vector2 anchoredPositionField;
        [SerializeField] internal Vector2 sizeDeltaField;

        public Vector2 anchoredPosition
        {
            get { return anchoredPositionField; }
            set { anchoredPositionField = value; }
        }

        public Vector2 sizeDelta
        {
            get { return sizeDeltaField; }
            set { sizeDeltaField = value; }
        }
    }
}
