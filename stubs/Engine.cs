// Stand-in for the Unity engine (UnityEngine), not Unity itself: game objects, components, transforms,
// MonoBehaviour with coroutines and Invoke, and the frame steps a player loop runs (EngineLoop.Frame).
// Only the members that src/ and the console player in example/ call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name = "";
        internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            return (a is null || a.destroyed) && (b is null || b.destroyed);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return GameObject.Copy(go, go.name + "(Clone)") as T;
            // Instantiating a component here gives a memberwise copy that no object lists among
            // its components, unlike Unity, which clones the component's whole GameObject and
            // returns the matching component on the clone.
            return (original as Component).Copy() as T;
        }

        public static void Destroy(Object obj) => EngineLoop.destroyQueue.Add(obj);
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            EngineLoop.roots.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here, unlike Unity, which also calls OnEnable or OnDisable and
        /// stops the object's coroutines when it is deactivated.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

        /// <summary>
        /// The component is only created and attached, unlike Unity, which calls Awake, and
        /// OnEnable when the object is active, during AddComponent.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public static GameObject Find(string name) => EngineLoop.All().FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        internal static GameObject Copy(GameObject source, string name)
        {
            GameObject go = new GameObject(name) { active = source.active };
            foreach (Component c in source.components)
            {
                Component copy = c.Copy();
                copy.gameObject = go;
                go.components.Add(copy);
            }
            foreach (Transform child in source.transform.children)
            {
                Copy(child.gameObject, child.gameObject.name).transform.SetParent(go.transform, false);
            }
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        // Copies the field values; components holding events or lists give themselves new ones.
        protected internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        // A child by name, or by a path of names such as "a/b".
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parent != null) parent.children.Remove(this); else EngineLoop.roots.Remove(gameObject);
            parent = newParent;
            if (parent != null) parent.children.Add(this); else EngineLoop.roots.Add(gameObject);
        }
    }

    public class Behaviour : Component { }

    public class YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal bool done;

        internal bool Ready(bool endOfFrame)
        {
            if (wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (wait is AsyncOperation op) return op.isDone;
            if (wait is Coroutine c) return c.done;
            return EngineLoop.frame > waitFrame;
        }

        // Runs the routine up to its next yield; a nested IEnumerator runs at once, to its end.
        internal void Step()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                wait = top.Current;
                waitFrame = EngineLoop.frame;
                return;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this };
            c.stack.Push(routine);
            EngineLoop.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.coroutines.Where(c => c.owner == this)) c.done = true;
        }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineLoop.invokes.Add(new EngineLoop.Timer { owner = this, method = methodName, due = EngineLoop.clock + time, rate = repeatRate });
        }

        public void CancelInvoke(string methodName) => EngineLoop.invokes.RemoveAll(t => t.owner == this && t.method == methodName);

        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        // Calls a method of this behaviour by name, private ones too, as Unity's messages and Invoke do.
        internal void Call(string methodName)
        {
            string key = GetType().FullName + "." + methodName;
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = GetType(); t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[key] = m;
            }
            // The return value is dropped, so a Start or Update declared as an IEnumerator never
            // runs its body, unlike Unity, which runs an IEnumerator Start as a coroutine.
            m?.Invoke(this, null);
        }
    }

    // The engine's state and the steps of one frame, in Unity's order: Invoke timers, Start and Update on the
    // active behaviours, coroutine steps, then end of frame: WaitForEndOfFrame coroutines and destruction.
    public static class EngineLoop
    {
        internal class Timer { public MonoBehaviour owner; public string method; public double due; public float rate; }

        internal static List<GameObject> roots = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Timer> invokes = new List<Timer>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static int frame;

        // The player's clock in seconds; Invoke delays count on it.
        public static double clock;
        public static bool quitRequested;

        public static void Reset()
        {
            roots.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
            frame = 0; clock = 0; quitRequested = false;
            PlayerPrefs.prefs = null;
            Application.platform = Application.HostPlatform;
            SystemInfo.operatingSystem = Environment.OSVersion.ToString();
            Time.timeScale = 1f;
        }

        public static IEnumerable<GameObject> All() => Walk(roots);

        // The objects and all below them, parents before children.
        static IEnumerable<GameObject> Walk(IEnumerable<GameObject> tops)
        {
            Stack<Transform> todo = new Stack<Transform>(tops.Select(g => g.transform).Reverse());
            while (todo.Count > 0)
            {
                Transform t = todo.Pop();
                yield return t.gameObject;
                for (int i = t.children.Count - 1; i >= 0; i--) todo.Push(t.children[i]);
            }
        }

        public static void Frame(double seconds)
        {
            frame++;
            clock += seconds * Time.timeScale;
            foreach (Timer t in invokes.Where(t => t.due <= clock).ToList())
            {
                if (t.rate > 0) t.due += t.rate; else invokes.Remove(t);
                Run(() => t.owner.Call(t.method));
            }
            foreach (MonoBehaviour b in All().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
            {
                if (!b.started) { b.started = true; Run(() => b.Call("Start")); }
                Run(() => b.Call("Update"));
            }
            StepCoroutines(false);
            StepCoroutines(true);
            foreach (Object o in destroyQueue.ToList()) Destroyed(o);
            destroyQueue.Clear();
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.Where(c => !c.done && c.Ready(endOfFrame)).ToList()) c.Step();
            coroutines.RemoveAll(c => c.done);
        }

        static void Destroyed(Object o)
        {
            GameObject go = o as GameObject;
            // A destroyed component stays in its object's list and gets no OnDestroy call, unlike
            // Unity, which removes it from its GameObject and calls OnDestroy on destroyed
            // behaviours.
            if (go == null) { o.destroyed = true; return; }
            go.transform.SetParent(null, false);
            roots.Remove(go);
            foreach (GameObject g in Walk(new[] { go }))
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            coroutines.RemoveAll(c => c.owner.destroyed);
        }

        // An exception from Update, a timer or a coroutine is logged and the loop goes on, as in Unity's player.
        static void Run(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
