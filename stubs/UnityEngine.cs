// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement, UnityEngine.Events):
// a plain engine that runs the game's scripts with Unity's frame order. Not Unity's code; only
// the members that src/ and host/ call.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The player loop: scene objects in creation order, coroutines, deferred destroys and scene
    /// loads, and a SynchronizationContext that runs async continuations after Update.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// The scenes that the host registers by name; a scene load builds one.
        /// </summary>
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();
        internal static int frame;
        internal static bool building;
        internal static string sceneToLoad;

        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static MainThreadContext context = new MainThreadContext();

        /// <summary>
        /// A fresh engine: every object destroyed, no scenes, time at zero.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject g in objects)
            {
                g.destroyed = true;
            }
            objects.Clear();
            doomed.Clear();
            coroutines.Clear();
            scenes.Clear();
            sceneToLoad = null;
            frame = 0;
            Input.acceleration = Vector3.zero;
            context = new MainThreadContext();
        }

        /// <summary>
        /// One frame: Start, FixedUpdate and physics, input and Update, async continuations,
        /// coroutines, then destroys and a pending scene load.
        /// </summary>
        public static void Frame(Action input = null)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            frame++;
            foreach (MonoBehaviour m in Behaviours().Where(m => !m.started))
            {
                m.started = true;
                Call(m, "Start");
            }
            // Exactly one FixedUpdate and physics step per frame in this stub, unlike Unity, which
            // runs as many fixed steps as elapsed time calls for, possibly none or several.
            foreach (MonoBehaviour m in Behaviours().Where(m => m.started))
            {
                Call(m, "FixedUpdate");
            }
            foreach (Rigidbody2D body in Live().SelectMany(g => g.components.OfType<Rigidbody2D>()))
            {
                body.Step();
            }
            if (input != null)
            {
                Guard(input);
            }
            foreach (MonoBehaviour m in Behaviours().Where(m => m.started))
            {
                Call(m, "Update");
            }
            context.Drain();
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner.gameObject.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(c);
                }
                else if (c.frame < frame && Time.time + 0.0001f >= c.until)
                {
                    Step(c);
                }
            }
            EndOfFrame();
        }

        /// <summary>
        /// Closing the app: OnApplicationQuit on every awake script, then their continuations.
        /// </summary>
        public static void Quit()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (MonoBehaviour m in Behaviours())
            {
                Call(m, "OnApplicationQuit");
            }
            context.Drain();
        }

        internal static void Wake()
        {
            if (building)
            {
                return;
            }
            foreach (GameObject g in Live())
            {
                foreach (Component c in g.components.ToArray())
                {
                    Awake(c);
                }
            }
        }

        internal static void Awake(Component c)
        {
            if (!building && !c.awoken && c.gameObject.activeInHierarchy)
            {
                c.awoken = true;
                // No OnEnable follows, and this stub calls OnEnable nowhere, unlike Unity, which
                // calls it right after Awake on an active, enabled script.
                Call(c, "Awake");
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
        }

        private static void Step(Coroutine c)
        {
            Guard(() =>
            {
                if (!c.routine.MoveNext())
                {
                    coroutines.Remove(c);
                    return;
                }
                c.frame = frame;
                c.until = Time.time + (c.routine.Current is WaitForSeconds wait ? wait.seconds : 0f);
            });
        }

        /// <summary>
        /// The active objects; a destroyed object has left the list already.
        /// </summary>
        internal static IEnumerable<GameObject> Live()
        {
            return objects.ToArray().Where(g => g.activeInHierarchy);
        }

        private static IEnumerable<MonoBehaviour> Behaviours()
        {
            return Live().SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray())
                .Where(m => m.enabled && m.awoken && m.gameObject.activeInHierarchy);
        }

        private static void EndOfFrame()
        {
            foreach (GameObject g in doomed.ToArray())
            {
                Kill(g);
            }
            doomed.Clear();
            if (sceneToLoad == null)
            {
                return;
            }
            string name = sceneToLoad;
            sceneToLoad = null;
            foreach (GameObject g in objects.Where(g => g.transform.parent == null && !g.persistent).ToArray())
            {
                Kill(g);
            }
            building = true;
            try
            {
                scenes[name]();
            }
            finally
            {
                building = false;
            }
            Wake();
        }

        private static void Kill(GameObject g)
        {
            if (g.destroyed)
            {
                return;
            }
            foreach (Transform child in g.transform.children.ToArray())
            {
                Kill(child.gameObject);
            }
            if (g.activeInHierarchy)
            {
                foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().Where(m => m.awoken && m.enabled))
                {
                    // Only OnDisable runs on a destroyed object; OnDestroy is never called, unlike
                    // Unity, which calls it after OnDisable.
                    Call(m, "OnDisable");
                }
            }
            g.destroyed = true;
            objects.Remove(g);
            g.transform.parent?.children.Remove(g.transform);
        }

        private static void Call(Component c, string method)
        {
            MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null && m.GetParameters().Length == 0)
            {
                Guard(() => m.Invoke(c, null));
            }
        }

        /// <summary>
        /// As in Unity, an exception out of a script is logged and the frame goes on.
        /// </summary>
        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException t ? t.InnerException : e);
            }
        }

        private class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public int frame;
            public float until;
        }

        /// <summary>
        /// Continuations and exceptions out of async void methods are queued here and run on the
        /// main thread after Update.
        /// </summary>
        private class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Enqueue((d, state));
            }

            public void Drain()
            {
                while (queue.TryDequeue(out (SendOrPostCallback callback, object state) item))
                {
                    Guard(() => item.callback(item.state));
                }
            }
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            return Gone(a) || Gone(b) ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
        }

        private static bool Gone(Object o)
        {
            return o is null || o.destroyed || o is Component c && c.gameObject.destroyed;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies the object with its components and children; references inside the copy to
        /// parts of the original point at the matching parts of the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, map);
            copy.name = original.name + "(Clone)";
            foreach (Component c in map.Values.OfType<Component>())
            {
                for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.GetValue(c) is Object value && map.TryGetValue(value, out Object mapped))
                        {
                            f.SetValue(c, mapped);
                        }
                    }
                }
            }
            copy.transform.parent = null;
            copy.transform.SetParent(parent);
            Engine.Wake();
            return copy;
        }

        private static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            GameObject copy = (GameObject)original.MemberwiseClone();
            copy.components = new List<Component>();
            map[original] = copy;
            foreach (Component c in original.components)
            {
                Component k = c.Clone();
                k.gameObject = copy;
                k.awoken = false;
                k.started = false;
                copy.components.Add(k);
                map[c] = k;
            }
            copy.transform = (Transform)map[original.transform];
            copy.transform.children = new List<Transform>();
            Engine.objects.Add(copy);
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, map).transform.SetParent(copy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Takes effect at the end of the frame, with the object's children.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            // Takes only a GameObject; Unity's Destroy also accepts a component or asset and an
            // optional delay.
            Engine.doomed.Add(obj);
        }

        public static void DontDestroyOnLoad(GameObject target)
        {
            target.persistent = true;
        }

        public static T FindObjectOfType<T>()
        {
            return Engine.Live().SelectMany(g => g.components.OfType<T>()).FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool persistent;
        public Transform transform;
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public GameObject gameObject => this;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Finds an active object by name.
        /// </summary>
        public static GameObject Find(string name)
        {
            // Compares names only; Unity's GameObject.Find also reads a name containing '/' as a
            // path down the hierarchy.
            return Engine.Live().FirstOrDefault(g => g.name == name);
        }

        /// <summary>
        /// Sets the flag and wakes new scripts but calls no OnEnable or OnDisable, unlike Unity,
        /// which calls them when an object is activated or deactivated.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value)
            {
                Engine.Wake();
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            Engine.Awake(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Depth first, this object included, active children only.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            return transform.children.Where(t => t.gameObject.activeSelf)
                .Select(t => t.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awoken;
        internal bool started;

        public Transform transform => gameObject.transform;

        internal virtual Component Clone()
        {
            return (Component)MemberwiseClone();
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Transform parent;
        internal List<Transform> children = new List<Transform>();

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs to the first yield at once; null resumes next frame, WaitForSeconds after it.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.StartCoroutine(this, routine);
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        public static Vector2 operator *(Vector2 a, float d)
        {
            return new Vector2(a.x * d, a.y * d);
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0f);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);

        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);

        public static int Min(int a, int b) => Math.Min(a, b);

        public static int Max(int a, int b) => Math.Max(a, b);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// Integer range, the maximum excluded.
        /// </summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        /// <summary>
        /// Prints just like Log; Unity logs it at error level.
        /// </summary>
        public static void LogError(object message) => Console.WriteLine(message);

        /// <summary>
        /// Prints the type and message only; Unity also logs the stack trace.
        /// </summary>
        public static void LogException(Exception e) => Console.WriteLine(e.GetType().Name + ": " + e.Message);
    }

    /// <summary>
    /// 50 frames a second, one physics step each.
    /// </summary>
    public static class Time
    {
        public const float fixedDeltaTime = 0.02f;

        /// <summary>
        /// Fixed at 0.02 in every frame, unlike Unity, where deltaTime is the length of the last
        /// frame.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;

        /// <summary>
        /// Advances exactly 0.02 per frame whatever the real time, so 50 frames make one second; in
        /// Unity it follows the time elapsed since start.
        /// </summary>
        public static float time => Engine.frame * fixedDeltaTime;
    }

    /// <summary>
    /// acceleration is a plain writable field here, unlike Unity, where it is a read-only property
    /// fed by the device.
    /// </summary>
    public static class Input
    {
        /// <summary>
        /// The phone's acceleration, set by the host.
        /// </summary>
        public static Vector3 acceleration;
    }

    public enum ForceMode2D
    {
        Impulse
    }

    /// <summary>
    /// Unit mass; the engine moves the transform by velocity each physics step.
    /// </summary>
    public class Rigidbody2D : Component
    {
        /// <summary>
        /// As in Unity's 2D physics by default, a body moves at most 100 units a second.
        /// </summary>
        private const float maxSpeed = 100f;

        public Vector2 velocity;
        /// <summary>
        /// Stored only: bodies in this stub never rotate, whereas in Unity this flag stops a body
        /// rotating.
        /// </summary>
        public bool freezeRotation;
        /// <summary>
        /// Stored but never read: Step applies no gravity, unlike Unity, where a dynamic body with
        /// gravityScale 1 falls under Physics2D.gravity.
        /// </summary>
        public float gravityScale = 1f;

        internal void Step()
        {
            if (velocity.magnitude > maxSpeed)
            {
                velocity *= maxSpeed / velocity.magnitude;
            }
            transform.position += velocity * Time.fixedDeltaTime;
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            velocity = new Vector2(velocity.x + force.x, velocity.y + force.y);
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Only stores parameters; no states or clips run, unlike Unity's Animator, which drives
        /// the animation from them.
        /// </summary>
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetBool(string name, bool value) => values[name] = value;

        public void SetInteger(string name, int value) => values[name] = value;

        internal override Component Clone()
        {
            Animator copy = (Animator)base.Clone();
            copy.values = new Dictionary<string, object>(values);
            return copy;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// A plain field, 0 unless set, unlike Unity, where aspect defaults to the screen's ratio.
        /// </summary>
        public float aspect;
        public float orthographicSize;

        /// <summary>
        /// The first camera found on an active object, with no tag or enabled check, unlike Unity,
        /// which returns the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>
    /// A plain audio device: keeps its state, ends a clip that doesn't loop after its length, and
    /// prints a line for each sound it starts.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        private bool playing;
        internal bool paused;
        private float end;

        public bool isPlaying => playing && (loop || Time.time < end);

        public void Play()
        {
            playing = true;
            paused = false;
            end = Time.time + (clip?.length ?? 0f);
            Debug.Log("[sound] " + clip?.name + (loop ? " (loop)" : ""));
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            Debug.Log("[sound] " + oneShot?.name);
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        /// <summary>
        /// While paused, end holds the time that is left.
        /// </summary>
        public void Pause()
        {
            if (isPlaying)
            {
                paused = true;
                end -= Time.time;
            }
            playing = false;
        }

        public void UnPause()
        {
            if (paused)
            {
                playing = true;
                end += Time.time;
            }
            paused = false;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private Action calls;

        public void AddListener(Action call) => calls += call;

        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Takes effect at the end of the frame: all but DontDestroyOnLoad objects go, and the
        /// scene registered under that name is built.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            Engine.sceneToLoad = sceneName;
        }
    }
}
