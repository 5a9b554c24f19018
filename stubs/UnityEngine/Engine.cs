// Stand-in for the engine's scene, player loop, transforms and time. Engine.Step
// advances one fixed step: the physics simulation, then Start where due and FixedUpdate, Update,
// LateUpdate and OnGUI of every running behaviour, then the deferred destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static bool makingAssets;
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // The physics simulation, at the start of every step.
        internal static event Action physicsStep;

        // The host's parts clear their own state here.
        public static event Action onReset;

        // Empties the scene and the host's state, as a new game would.
        public static void Reset()
        {
            foreach (GameObject gameObject in scene.ToList())
            {
                gameObject.DestroyNow();
            }
            scene.Clear();
            destroyQueue.Clear();
            Time.time = 0f;
            Time.deltaTime = Time.fixedDeltaTime;
            onReset?.Invoke();
        }

        // Objects made inside build are assets: prefabs that never run.
        internal static T MakeAsset<T>(Func<T> build)
        {
            bool before = makingAssets;
            makingAssets = true;
            try
            {
                return build();
            }
            finally
            {
                makingAssets = before;
            }
        }

        public static void Step()
        {
            // Every message in a step sees deltaTime equal to fixedDeltaTime, including Update and
            // OnGUI. In Unity, it equals fixedDeltaTime only inside FixedUpdate and is the frame's
            // real duration elsewhere.
            Time.deltaTime = Time.fixedDeltaTime;
            Time.time += Time.fixedDeltaTime;
            // Here the physics simulation runs before FixedUpdate. In Unity, it runs after
            // FixedUpdate in the same fixed step.
            physicsStep?.Invoke();
            // Each step runs FixedUpdate exactly once for every Update. In Unity, a frame can run
            // FixedUpdate zero or several times, depending on elapsed time.
            Run("FixedUpdate");
            Run("Update");
            Run("LateUpdate");
            // OnGUI runs once per step, with a Repaint event only. Unity calls OnGUI several times
            // per frame, sending a Layout event before the Repaint.
            Event.current = new Event { type = EventType.Repaint };
            GUI.drawn.Clear();
            Run("OnGUI");
            foreach (Object obj in destroyQueue.ToList())
            {
                Object.DestroyImmediate(obj);
            }
            destroyQueue.Clear();
        }

        public static void Step(float seconds)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += Time.fixedDeltaTime)
            {
                Step();
            }
        }

        private static void Run(string message)
        {
            List<Behaviour> behaviours = scene.Where(g => g.running).SelectMany(g => g.components.OfType<Behaviour>()).ToList();
            foreach (Behaviour behaviour in behaviours)
            {
                if (!behaviour.running || !behaviour.gameObject.running)
                {
                    continue;
                }
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                    if (!behaviour.running)
                    {
                        continue;
                    }
                }
                Send(behaviour, message);
            }
        }

        internal static void Awaken(GameObject root)
        {
            foreach (Component component in GameObject.AllComponents(root))
            {
                if (component.gameObject.running)
                {
                    Awaken(component);
                }
            }
        }

        internal static void Awaken(Component component)
        {
            if (!component.awoken)
            {
                component.awoken = true;
                Send(component, "Awake");
            }
            if (component is Behaviour behaviour && behaviour.enabled && component && component.gameObject.running)
            {
                behaviour.SetRunning(true);
            }
        }

        // Calls the named message method, public or private, as the engine does.
        internal static void Send(Component component, string message)
        {
            Type type = component.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                // A throwing message method rethrows its original exception, which ends the whole
                // step. Unity logs the exception and goes on with the remaining behaviours.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 1f / 60f;
        public static float deltaTime = fixedDeltaTime;
        public static float time;
    }

    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentValue; }
        }

        private Transform parentValue;

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current ? current.children.FirstOrDefault(c => c.name == part) : null;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 position = this.position;
            Quaternion rotation = this.rotation;
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
            // Only world position and rotation are kept here; localScale is left as it was. In
            // Unity, worldPositionStays also adjusts scale so the world scale stays the same.
            if (worldPositionStays)
            {
                this.position = position;
                this.rotation = rotation;
            }
        }

        public Vector3 position
        {
            get { return parentValue ? parentValue.TransformPoint(localPosition) : localPosition; }
            set { localPosition = parentValue ? parentValue.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return parentValue ? parentValue.rotation * localRotation : localRotation; }
            set { localRotation = parentValue ? Quaternion.Inverse(parentValue.rotation) * value : value; }
        }

        public Vector3 lossyScale
        {
            get { return parentValue ? Vector3.Scale(parentValue.lossyScale, localScale) : localScale; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentValue ? parentValue.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = parentValue ? parentValue.InverseTransformPoint(point) : point;
            Vector3 unscaled = Quaternion.Inverse(localRotation) * (local - localPosition);
            return new Vector3(unscaled.x / localScale.x, unscaled.y / localScale.y, unscaled.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * turn;
            }
            else
            {
                rotation = turn * rotation;
            }
        }
    }
}
