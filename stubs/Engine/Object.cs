// Stand-in for UnityEngine.Object: Unity's null meaning, Instantiate (hierarchy cloning), Destroy,
// DontDestroyOnLoad and FindObjectsOfType; plus SerializeField and Space.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public enum Space
    {
        World,
        Self,
    }

    /// <summary>
    /// Base of everything Unity owns. == null, != null and the bool conversion are true for a destroyed
    /// object too, as in Unity.
    /// </summary>
    public class Object
    {
        internal string objectName = "";
        internal bool destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value;
        }

        internal static bool Alive(Object o)
        {
            return (object)o != null && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = Alive(a);
            bool aliveB = Alive(b);
            if (!aliveA || !aliveB)
            {
                return !aliveA && !aliveB;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return Alive(o);
        }

        /// <summary>
        /// Compares plain reference identity here, so a destroyed object does not equal null
        /// through Equals, whereas Unity's Equals uses the same destroyed-counts-as-null comparison
        /// as its == operator.
        /// </summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true);
        }

        /// <summary>
        /// Destroyed at the end of the frame, with its children; OnDisable then OnDestroy run first.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component c)
            {
                go = c.gameObject;
            }
            if ((object)go != null)
            {
                // The flag is set on any GameObject here, while Unity only applies
                // DontDestroyOnLoad to root GameObjects and warns for a child.
                go.keepOnLoad = true;
            }
        }

        /// <summary>
        /// Live components of the type on active objects of the scene.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            // Only components are searched in this stub, whereas Unity's FindObjectsOfType also
            // returns GameObjects and other loaded Objects of the type.
            var found = new List<Object>();
            foreach (var go in Engine.sceneObjects)
            {
                if (!Alive(go) || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var c in go.components)
                {
                    if (Alive(c) && type.IsInstanceOfType(c))
                    {
                        found.Add(c);
                    }
                }
            }
            return found.ToArray();
        }
    }

    /// <summary>
    /// Instantiate: copies a GameObject's hierarchy with new component instances (field initializers run),
    /// copies their serialized fields (public or [SerializeField]) and points references into the
    /// original hierarchy, UnityEvent listener targets included, at the clones.
    /// </summary>
    internal static class Cloner
    {
#pragma warning disable SYSLIB0050 // Unity's own rule reads [Serializable] and [NonSerialized].
        internal static Object Clone(Object original, Transform parent, bool hasParent)
        {
            if (!Object.Alive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            GameObject source = original as GameObject;
            if ((object)source == null)
            {
                if (!(original is Component))
                {
                    // Unity can also instantiate other Object types such as ScriptableObject,
                    // which this stub rejects with an exception.
                    throw new ArgumentException("Only GameObjects and components can be instantiated here.");
                }
                source = ((Component)original).gameObject;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(source, map, pairs);

            foreach (var pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
            }

            root.objectName = source.name + "(Clone)";
            Transform rootTransform = root.transform;
            if (hasParent && (object)parent != null)
            {
                rootTransform.parentField = parent;
                parent.children.Add(rootTransform);
                rootTransform.localPositionField = source.transform.localPositionField;
            }
            else
            {
                rootTransform.localPositionField = source.transform.position;
            }

            Engine.Activate(root);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var copy = new GameObject(source.name);
            copy.activeSelfField = source.activeSelfField;
            copy.tagField = source.tagField;
            map[source] = copy;

            foreach (var c in source.components)
            {
                Component made;
                if (c is Transform)
                {
                    if (c is RectTransform)
                    {
                        copy.MakeRectTransform();
                    }
                    made = copy.transform;
                }
                else
                {
                    made = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(made, false);
                }
                map[c] = made;
                pairs.Add(new KeyValuePair<Component, Component>(c, made));
            }

            foreach (var child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map, pairs);
                childCopy.transform.parentField = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f))
                    {
                        f.SetValue(target, CloneValue(f.GetValue(source), map, depth));
                    }
                }
            }
        }

        private static object CloneValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string)
            {
                return value;
            }
            // Listeners are copied and retargeted here, while in Unity only persistent listeners
            // set in the Inspector survive Instantiate and those added with AddListener are
            // dropped.
            if (value is UnityEventBase unityEvent)
            {
                var copy = (UnityEventBase)Activator.CreateInstance(type, true);
                foreach (var listener in unityEvent.listeners)
                {
                    object target = RemapTarget(listener.Target, map, 0);
                    copy.listeners.Add(target == listener.Target ? listener : Delegate.CreateDelegate(listener.GetType(), target, listener.Method));
                }
                return copy;
            }
            if (depth > 10)
            {
                return null;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    copy.Add(CloneValue(item, map, depth + 1));
                }
                return copy;
            }
            object made = Activator.CreateInstance(type, true);
            CopyFields(value, made, type, map, depth + 1);
            return made;
        }

        /// <summary>
        /// A listener's target inside the hierarchy becomes its clone; a lambda's closure is copied with
        /// the objects it captured from the hierarchy replaced by their clones.
        /// </summary>
        private static object RemapTarget(object target, Dictionary<object, object> map, int depth)
        {
            object mapped;
            if (target == null)
            {
                return null;
            }
            if (map.TryGetValue(target, out mapped))
            {
                return mapped;
            }
            Type type = target.GetType();
            if (target is Object || depth > 3 || !type.IsDefined(typeof(CompilerGeneratedAttribute), false))
            {
                return target;
            }
            object copy = RuntimeHelpers.GetUninitializedObject(type);
            bool changed = false;
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object value = f.GetValue(target);
                object remapped = RemapTarget(value, map, depth + 1);
                changed |= remapped != value;
                f.SetValue(copy, remapped);
            }
            return changed ? copy : target;
        }

        /// <summary>
        /// Unity's rule: an instance field, public or [SerializeField], not readonly or [NonSerialized],
        /// of a type Unity can keep.
        /// </summary>
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
            {
                return false;
            }
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
            {
                return false;
            }
            return CanSerialize(f.FieldType);
        }

        internal static bool CanSerialize(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType)
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                // Arrays or lists whose elements are themselves arrays or lists pass this check
                // recursively, though Unity does not serialize such nested containers.
                return t.GetArrayRank() == 1 && CanSerialize(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return CanSerialize(t.GetGenericArguments()[0]);
            }
            return t.IsClass
                && !t.IsAbstract
                && (t.Attributes & TypeAttributes.Serializable) != 0
                && t.Assembly != typeof(object).Assembly
                && !typeof(Delegate).IsAssignableFrom(t);
        }
#pragma warning restore SYSLIB0050
    }
}
