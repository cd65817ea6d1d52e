// Stand-in for the engine: the frame loop. Stand-in only: the host calls Frame with each frame's time, and Reset to
// empty the world.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal class Timer
        {
            public MonoBehaviour owner;
            public string method;
            public double at;
            public float repeat;
        }

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public double wakeAt;
            public bool endOfFrame;
            public int frame;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Timer> timers = new List<Timer>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static double frameTime, fixedTime;
        static int frameCount;

        /// <summary>Runs one frame of the given length: the fixed steps it holds, then the frame's messages.</summary>
        public static void Frame(float deltaTime)
        {
            while (fixedTime + Time.fixedDeltaTime <= frameTime + deltaTime + 1e-6)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.time = (float)fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                StartAll();
                Each("FixedUpdate", false);
                Physics.Step(Time.fixedDeltaTime);
            }
            frameCount++;
            frameTime += deltaTime;
            Time.time = (float)frameTime;
            Time.deltaTime = deltaTime;
            StartAll();
            Each("Update", false);
            RunRoutines(false);
            Each("LateUpdate", false);
            // OnAnimatorIK goes out after LateUpdate, once a frame, to every started behaviour
            // whose object has an Animator, with null for its argument, which reflection turns
            // into 0 for an int layer; Unity sends it from the animation pass, ahead of
            // LateUpdate.
            Each("OnAnimatorIK", true);
            RunRoutines(true);
            foreach (Timer t in timers.ToList())
            {
                if (t.owner == null) timers.Remove(t);
                else if (Time.time >= t.at)
                {
                    Send(t.owner, t.method);
                    t.at += t.repeat;
                    if (t.repeat <= 0) timers.Remove(t);
                }
            }
            foreach (Object o in destroyQueue.ToList()) Kill(o);
            destroyQueue.Clear();
            Input.released.Clear();
        }

        /// <summary>Empties the world, disabling everything first, so that a new scene starts clean.</summary>
        public static void Reset()
        {
            foreach (GameObject o in objects.ToList()) o.SetActive(false);
            foreach (GameObject o in objects) MarkDestroyed(o);
            objects.Clear();
            destroyQueue.Clear();
            timers.Clear();
            routines.Clear();
            Physics.Reset();
            Input.released.Clear();
            frameTime = fixedTime = 0;
            Time.time = 0;
            PlayerPrefs.Reload();
            Advertisements.Advertisement.SetForTest(Advertisements.PlacementState.NotAvailable, Advertisements.ShowResult.Failed);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return objects.Where(o => o.InScene && o.activeInHierarchy);
        }

        static void StartAll()
        {
            foreach (Behaviour b in LiveObjects().SelectMany(o => o.components).OfType<Behaviour>().ToList())
            {
                if (b.on && !b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
        }

        static void Each(string message, bool animatedOnly)
        {
            foreach (Behaviour b in LiveObjects().SelectMany(o => o.components).OfType<Behaviour>().ToList())
            {
                if (b.on && b.started && (!animatedOnly || b.GetComponent<Animator>() != null)) Send(b, message);
            }
        }

        /// <summary>Brings a hierarchy's behaviours up to date with its active state: Awake once, then OnEnable and OnDisable.</summary>
        internal static void Refresh(GameObject go)
        {
            bool live = go.InScene && go.activeInHierarchy;
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToList())
            {
                if (b.destroyed) continue;
                if (live && !b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                bool on = live && b.enabled;
                if (on == b.on) continue;
                b.on = on;
                Send(b, on ? "OnEnable" : "OnDisable");
            }
            foreach (Transform child in go.transform.children.ToList()) Refresh(child.gameObject);
        }

        static void Kill(Object o)
        {
            var go = o as GameObject;
            if (go != null)
            {
                if (go.destroyed) return;
                go.SetActive(false);
                go.transform.Attach(null);
                foreach (Transform t in Tree(go.transform)) MarkDestroyed(t.gameObject);
                objects.RemoveAll(x => x.destroyed);
            }
            else if (!o.destroyed && !(o is Transform))
            {
                var c = (Component)o;
                var b = c as Behaviour;
                // A destroyed component gets OnDisable here but never OnDestroy, and a destroyed
                // object's behaviours get only the OnDisable from SetActive(false), whereas Unity
                // also sends OnDestroy.
                if (b != null && b.on) Send(b, "OnDisable");
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        static IEnumerable<Transform> Tree(Transform t)
        {
            return new[] { t }.Concat(t.children.SelectMany(Tree));
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
        }

        internal static MethodInfo Method(Type type, string name)
        {
            string key = type.FullName + "." + name;
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            }
            return methods[key] = m;
        }

        /// <summary>Sends a message by name, private methods included; an exception is printed and the loop goes on.</summary>
        internal static void Send(Component target, string message, object argument = null)
        {
            MethodInfo m = Method(target.GetType(), message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { argument });
                if (result is IEnumerator && target is MonoBehaviour) StartRoutine((MonoBehaviour)target, (IEnumerator)result);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator steps)
        {
            var r = new Routine { owner = owner, steps = steps };
            if (Advance(r)) routines.Add(r);
            return new Coroutine();
        }

        static bool Advance(Routine r)
        {
            try
            {
                if (!r.steps.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
            // Only WaitForSeconds and WaitForEndOfFrame are told apart here; any other yielded
            // value, a Coroutine included, resumes on the next frame, while Unity makes a routine
            // that yields a Coroutine wait until that one finishes.
            var wait = r.steps.Current as WaitForSeconds;
            r.wakeAt = wait == null ? 0 : Time.time + wait.seconds;
            r.endOfFrame = r.steps.Current is WaitForEndOfFrame;
            r.frame = frameCount;
            return true;
        }

        static void RunRoutines(bool endOfFrame)
        {
            foreach (Routine r in routines.ToList())
            {
                if (r.owner == null || !r.owner.gameObject.activeInHierarchy) routines.Remove(r);
                else if (r.endOfFrame == endOfFrame && (endOfFrame || r.frame < frameCount) && Time.time >= r.wakeAt && !Advance(r)) routines.Remove(r);
            }
        }
    }
}
