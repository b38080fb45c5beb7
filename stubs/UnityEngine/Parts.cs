// A plain stand-in for the Unity engine, not the engine: physics, maths, input, time, sound, UI and
// scene loading, with only the members that the game's scripts and the example call. It renders
// nothing and plays no sound: a sound or a log message is a line on the console.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// == and Equals compare exactly here; Unity's == treats vectors whose difference is shorter
    /// than 1e-5 as equal.
    /// </summary>
    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 down => new Vector2(0, -1);
        public static Vector2 left => new Vector2(-1, 0);
        public static Vector2 right => new Vector2(1, 0);

        public Vector2 normalized => ((Vector3)this).normalized;

        public static float Distance(Vector2 a, Vector2 b) => Vector3.Distance(a, b);

        public override string ToString() => $"({x}, {y})";

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => new Vector3(0, 0, 0);

        float length => MathF.Sqrt(x * x + y * y + z * z);

        public Vector3 normalized => length > 1e-5f ? this * (1 / length) : zero;

        public static float Distance(Vector3 a, Vector3 b) => (a - b).length;

        public override string ToString() => $"({x}, {y}, {z})";

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            var rest = target - current;
            return rest.length <= maxDistanceDelta ? target : current + rest.normalized * maxDistanceDelta;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public enum RigidbodyConstraints2D { FreezeRotation = 4, FreezeAll = 7 }

    public enum ForceMode2D { Impulse = 1 }

    /// <summary>A body of mass 1 with no collision response: velocity moves it in each fixed step
    /// unless its position is frozen.</summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public RigidbodyConstraints2D constraints;

        internal bool Frozen => constraints == RigidbodyConstraints2D.FreezeAll;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public void MovePosition(Vector2 target)
        {
            // Sets the position at once; Unity moves the body there during the next physics step.
            if (!Frozen) position = target;
        }

        public void AddForce(Vector2 force, ForceMode2D mode) => velocity += force;
    }

    /// <summary>A circle around its object's position, the stand-in's only shape.</summary>
    public class Collider2D : Component
    {
        public bool isTrigger;
        public float radius;
    }

    public enum KeyCode { E, Escape }

    /// <summary>Reads the keys that the example holds: left, right, up, down, attack, e, escape.</summary>
    public static class Input
    {
        /// <summary>
        /// Any axis name other than "Horizontal" reads the vertical keys; Unity throws for an axis
        /// that is not set up.
        /// </summary>
        public static float GetAxisRaw(string axis) =>
            axis == "Horizontal" ? Held("right") - Held("left") : Held("up") - Held("down");

        static int Held(string key) => Engine.held.Contains(key) ? 1 : 0;

        public static bool GetButtonDown(string button) => Engine.down.Contains(button);

        public static bool GetKey(KeyCode key) => Engine.held.Contains(key.ToString().ToLower());

        public static bool GetKeyDown(KeyCode key) => Engine.down.Contains(key.ToString().ToLower());
    }

    public static class Time
    {
        /// <summary>
        /// Unity's deltaTime is read-only and measured each frame; here it is 0.02 unless a caller
        /// sets it.
        /// </summary>
        public static float deltaTime { get; set; } = fixedDeltaTime;
        public static float fixedDeltaTime => 0.02f;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            Engine.QuitCalled = true;
        }
    }

    public class Material : Object { }

    public class SpriteRenderer : Component
    {
        public Material material;
    }

    public class Animator : Component
    {
        readonly Dictionary<string, float> floats = new();
        readonly Dictionary<string, bool> bools = new();

        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
        public bool GetBool(string name) => bools.GetValueOrDefault(name);
        public float GetFloat(string name) => floats.GetValueOrDefault(name);
    }

    public class AudioClip : Object { }

    /// <summary>Having no speakers, it writes a line naming what it plays.</summary>
    public class AudioSource : Component
    {
        public AudioClip clip;

        public void Play() => PlayOneShot(clip);

        public void PlayOneShot(AudioClip sound) => Console.WriteLine("Sound: " + sound.name);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Removes the current scene's objects and builds the named scene.</summary>
        public static void LoadScene(string name) => Engine.Load(name);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        event UnityAction calls;

        public void AddListener(UnityAction call) => calls += call;

        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Slider : Component
    {
        /// <summary>
        /// A plain field: Unity's Slider clamps value between minValue and maxValue, and this one
        /// does not.
        /// </summary>
        public float value;
        public float maxValue = 1;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}
