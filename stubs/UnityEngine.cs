// Stand-in for the Unity engine, which can't be had here: only what src/, the example and the
// tests call. Engine.Frame and Engine.Advance do the engine's frames and move its game clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        bool destroyed;

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>
        /// Destroys at once: a GameObject takes its components with it; a component's OnDisable
        /// runs and its coroutines stop.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!o) return;
            o.destroyed = true;
            if (o is GameObject g)
                g.components.ForEach(Destroy);
            else if (o is MonoBehaviour b)
            {
                Engine.routines.RemoveAll(r => r.owner == b);
                b.Call("OnDisable");
            }
        }

        /// <summary>
        /// No scene is loaded here, so every object stays until it is destroyed.
        /// </summary>
        public static void DontDestroyOnLoad(Object o)
        {
        }
    }

    public class GameObject : Object
    {
        internal readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        /// <summary>The name is only for a reader of the scene; nothing here looks it up.</summary>
        public GameObject(string name)
        {
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Engine.starting.Add(component);
            return component;
        }
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// Runs the routine up to its first yield; the engine resumes it once the WaitForSeconds it
        /// yields has passed in game time (a frame later for any other yield).
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(new Engine.Routine { owner = this, body = routine });
        }

        internal void Call(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>
    /// The engine's loop: each frame runs the Start of components added since the last one, then
    /// resumes the coroutines that are due.
    /// </summary>
    public static class Engine
    {
        const float FrameSeconds = 1f / 32;
        internal static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        internal static readonly List<Routine> routines = new List<Routine>();

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float resumeAt;
        }

        public static void Frame()
        {
            var toStart = starting.ToArray();
            starting.Clear();
            foreach (var component in toStart)
                if (component) component.Call("Start");
            foreach (var routine in routines.ToArray())
            {
                if (routine.resumeAt > Time.time || !routine.owner) continue;
                routines.Remove(routine);
                Resume(routine);
            }
        }

        /// <summary>
        /// Runs frames until the game clock has moved on by the given seconds.
        /// </summary>
        public static void Advance(float seconds)
        {
            for (float end = Time.time + seconds; Time.time < end; )
            {
                Time.time += FrameSeconds;
                Frame();
            }
        }

        internal static void Resume(Routine routine)
        {
            if (!routine.body.MoveNext() || !routine.owner) return;
            routine.resumeAt = Time.time + ((routine.body.Current as WaitForSeconds)?.seconds ?? 0);
            routines.Add(routine);
        }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        event Action calls;

        public void AddListener(Action call) => calls += call;

        public void Invoke() => calls?.Invoke();
    }
}
