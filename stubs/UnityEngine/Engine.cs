// A plain stand-in for the Unity engine, not the engine: the host's part. It keeps the current
// scene's objects, builds scenes with the builders that the example registers, and runs one frame
// at a time with the keys that the example holds down.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static readonly List<GameObject> Objects = new List<GameObject>();
        public static string Scene;
        public static bool QuitCalled;

        internal static HashSet<string> held = new HashSet<string>(), down = new HashSet<string>();
        static float now;
        static int frame;
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(GameObject obj, float at)> destroys = new List<(GameObject, float)>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public int frame;
            public float at;
        }

        /// <summary>Lets go of every key, so that the next frame's keys are new presses.</summary>
        public static void Release() => held.Clear();

        internal static void Load(string name)
        {
            if (!Scenes.TryGetValue(name, out var build))
            {
                Console.WriteLine("Error: no scene named " + name);
                return;
            }
            Objects.Clear();
            routines.Clear();
            destroys.Clear();
            touching.Clear();
            Scene = name;
            Console.WriteLine("Scene loaded: " + name);
            // The builder runs at once, inside LoadScene; Unity completes a LoadScene only in the
            // next frame.
            build();
        }

        /// <summary>Runs one frame with these keys held: start, fixed step, triggers, Update,
        /// coroutines, destroys.</summary>
        public static void Frame(params string[] keys)
        {
            down = new HashSet<string>(keys.Except(held));
            held = new HashSet<string>(keys);

            // OnEnable is sent here with Start at the first frame, whereas Unity sends it as soon
            // as the component is added to an active object.
            var fresh = All<MonoBehaviour>().Where(b => !b.started).ToList();
            fresh.ForEach(b => b.started = true);
            fresh.ForEach(b => b.Send("OnEnable"));
            fresh.ForEach(b => b.Send("Start"));

            Each("FixedUpdate");
            foreach (var body in All<Rigidbody2D>())
            {
                if (body.Frozen) body.velocity = Vector2.zero;
                else body.position += body.velocity * Time.fixedDeltaTime;
            }
            Triggers();
            Each("Update");

            foreach (var r in routines.Where(r => frame > r.frame && now >= r.at - 1e-4f).ToList())
            {
                if (routines.Remove(r)) Run(r.owner, r.steps);
            }
            foreach (var d in destroys.Where(d => now >= d.at - 1e-4f).ToList())
            {
                destroys.Remove(d);
                Objects.Remove(d.obj);
            }
            now += Time.deltaTime;
            frame++;
        }

        static List<T> All<T>() =>
            Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

        static void Each(string message)
        {
            foreach (var b in All<MonoBehaviour>())
            {
                if (b.started && b.gameObject.activeInHierarchy) b.Send(message);
            }
        }

        static void Triggers()
        {
            var colliders = All<Collider2D>();
            var overlapping = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (Root(a.transform) != Root(b.transform) && (a.isTrigger || b.isTrigger)
                        && Vector2.Distance(a.transform.position, b.transform.position) <= a.radius + b.radius)
                    {
                        overlapping.Add((a, b));
                    }
                }
            }
            // Trigger messages go to any overlapping pair that has a trigger, with no body needed;
            // Unity sends them only when at least one of the two has a Rigidbody2D.
            foreach (var (a, b) in overlapping.Where(p => !touching.Contains(p))) Tell("OnTriggerEnter2D", a, b);
            foreach (var (a, b) in touching.Except(overlapping).ToList()) Tell("OnTriggerExit2D", a, b);
            touching = new HashSet<(Collider2D, Collider2D)>(overlapping);
        }

        static Transform Root(Transform t) => t.parent == null ? t : Root(t.parent);

        static void Tell(string message, Collider2D a, Collider2D b)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
            {
                if (!a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy) return;
                foreach (var behaviour in self.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    behaviour.Send(message, other);
                }
            }
        }

        internal static void Run(MonoBehaviour owner, IEnumerator steps)
        {
            if (steps.MoveNext())
            {
                float wait = steps.Current is WaitForSeconds w ? w.seconds : 0;
                routines.Add(new Routine { owner = owner, steps = steps, frame = frame, at = now + wait });
            }
        }

        internal static void Stop(GameObject obj) => routines.RemoveAll(r => r.owner.gameObject == obj);

        internal static void Destroy(GameObject obj, float delay) => destroys.Add((obj, now + delay));
    }
}
