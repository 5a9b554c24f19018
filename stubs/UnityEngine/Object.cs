// Stand-in for the engine's object model: objects, game objects, components and behaviours,
// prefabs (assets that never run) against scene objects (which get Awake, OnEnable and Start),
// cloning a whole hierarchy, and destruction with the engine's null meaning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Each game object keeps its Transform at components[0] and registers in Engine.scene unless
    /// it is an asset. Instantiate copies fields by reflection through Cloner and awakens the copy
    /// only when it is not an asset.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class Object
    {
        [SerializeField] private string m_Name = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        // A destroyed object compares equal to null and converts to false, as in the engine.
        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a;
            bool bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && !this;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = Instantiate(original, null);
            Transform transform = clone is GameObject go ? go.transform : (clone as Component)?.transform;
            if (transform)
            {
                transform.position = position;
                transform.rotation = rotation;
            }
            return clone;
        }

        // A clone of a prefab or scene object is a scene object under the parent, or part of the
        // prefab when the parent is one.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Cloner.Clone(source, source.name + "(Clone)", parent, parent && parent.gameObject.isAsset, out Dictionary<Object, Object> map);
            return (T)map[original];
        }

        // The engine removes the object at the end of the step.
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                Engine.destroyQueue.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.DestroyNow();
            }
            else if (obj is Component component)
            {
                component.DestroyNow();
            }
            else
            {
                obj.destroyed = true;
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            return instance;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        private bool activeSelfValue = true;

        public int layer;

        // A game object made with new is in the scene, as in the engine.
        public GameObject(string name) : this(name, Engine.makingAssets)
        {
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            components.Add(new Transform { gameObject = this });
            if (!asset)
            {
                Engine.scene.Add(this);
            }
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get { return activeSelfValue && (!transform.parent || transform.parent.gameObject.activeInHierarchy); }
        }

        internal bool running
        {
            get { return !isAsset && !destroyed && activeInHierarchy; }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue)
            {
                return;
            }
            List<Behaviour> wasRunning = AllComponents(this).OfType<Behaviour>().Where(b => b.running).ToList();
            activeSelfValue = value;
            if (value)
            {
                Engine.Awaken(this);
            }
            else
            {
                foreach (Behaviour behaviour in wasRunning)
                {
                    behaviour.SetRunning(false);
                }
            }
        }

        internal void SetActiveQuietly(bool value)
        {
            activeSelfValue = value;
        }

        internal static IEnumerable<Component> AllComponents(GameObject root)
        {
            foreach (Component component in root.components.ToList())
            {
                yield return component;
            }
            foreach (Transform child in root.transform.children.ToList())
            {
                foreach (Component component in AllComponents(child.gameObject))
                {
                    yield return component;
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (running)
            {
                Engine.Awaken(component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault(c => (c as Object));
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().Where(c => (c as Object)).ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject gameObject, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !gameObject.activeSelf)
            {
                return;
            }
            found.AddRange(gameObject.GetComponents<T>());
            foreach (Transform child in gameObject.transform.children)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        internal void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component component in components.Skip(1).ToList())
            {
                component.DestroyNow();
            }
            transform.SetParent(null);
            transform.destroyed = true;
            destroyed = true;
            Engine.scene.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        internal bool awoken;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal void DestroyNow()
        {
            // Here a Transform passed to DestroyImmediate destroys its whole game object, while
            // Unity refuses to destroy a Transform and logs an error instead.
            if (this is Transform)
            {
                gameObject.DestroyNow();
                return;
            }
            if (destroyed)
            {
                return;
            }
            if (this is Behaviour behaviour && behaviour.running)
            {
                behaviour.SetRunning(false);
            }
            if (awoken)
            {
                Engine.Send(this, "OnDestroy");
            }
            destroyed = true;
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        internal bool onEnableSent;
        internal bool started;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                m_Enabled = value;
                if (awoken && gameObject.running)
                {
                    SetRunning(value);
                }
            }
        }

        internal bool running
        {
            get { return onEnableSent; }
        }

        // Sends OnEnable or OnDisable when the behaviour starts or stops running.
        internal void SetRunning(bool value)
        {
            if (value == onEnableSent)
            {
                return;
            }
            onEnableSent = value;
            Engine.Send(this, value ? "OnEnable" : "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    // Copies a hierarchy: every game object and component, their serialized fields, with every
    // reference into the source hierarchy pointed at its copy.
    internal static class Cloner
    {
        internal static GameObject Clone(GameObject source, string name, Transform parent, bool asset, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>(ReferenceComparer.instance);
            GameObject clone = CloneObjects(source, asset, map);
            clone.name = name;
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, pair.Value, from.GetType(), map);
                }
            }
            if (parent)
            {
                clone.transform.SetParent(parent, false);
            }
            if (!asset)
            {
                Engine.Awaken(clone);
            }
            return clone;
        }

        private static GameObject CloneObjects(GameObject source, bool asset, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(source.name, asset) { layer = source.layer };
            clone.SetActiveQuietly(source.activeSelf);
            map[source] = clone;
            Transform from = source.transform;
            Transform to = clone.transform;
            map[from] = to;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            foreach (Component component in source.components.Skip(1))
            {
                Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[component] = copy;
            }
            foreach (Transform child in from.children)
            {
                GameObject childClone = CloneObjects(child.gameObject, asset, map);
                childClone.transform.SetParent(to, false);
            }
            return clone;
        }

        private static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField))))
                    {
                        continue;
                    }
                    if (Copy(field.GetValue(from), field.FieldType, map, out object value))
                    {
                        field.SetValue(to, value);
                    }
                }
            }
        }

        // Values the engine would serialize are copied; others keep the clone's own value.
        private static bool Copy(object value, Type type, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            // A null array, list or serializable class field stays null in the clone here, while
            // Unity's serialization gives the clone an empty array or list and a new instance of
            // the class.
            if (value == null || value is string || type.IsPrimitive || type.IsEnum)
            {
                return true;
            }
            if (value is Object unityObject)
            {
                copy = map.TryGetValue(unityObject, out Object mapped) ? mapped : unityObject;
                return true;
            }
            if (value is Array array)
            {
                Array result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (Copy(array.GetValue(i), array.GetType().GetElementType(), map, out object element))
                    {
                        result.SetValue(element, i);
                    }
                }
                copy = result;
                return true;
            }
            Type valueType = value.GetType();
            if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList result = (IList)Activator.CreateInstance(valueType);
                Type elementType = valueType.GetGenericArguments()[0];
                foreach (object item in (IList)value)
                {
                    Copy(item, elementType, map, out object element);
                    result.Add(element);
                }
                copy = result;
                return true;
            }
            if (valueType.IsValueType || valueType.IsDefined(typeof(SerializableAttribute), false))
            {
                // The copy keeps the value's runtime type, while Unity serializes a plain
                // serializable field as its declared type, so a derived instance comes back as the
                // base class there.
                copy = valueType.IsValueType ? value : Activator.CreateInstance(valueType, true);
                CopyFields(value, copy, valueType, map);
                return true;
            }
            return false;
        }

        private sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            internal static readonly ReferenceComparer instance = new ReferenceComparer();

            public bool Equals(Object a, Object b)
            {
                return ReferenceEquals(a, b);
            }

            public int GetHashCode(Object o)
            {
                return RuntimeHelpers.GetHashCode(o);
            }
        }
    }
}
