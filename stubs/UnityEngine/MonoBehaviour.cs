// Stand-in for the Unity engine: behaviours, coroutines, Invoke and the frame loop, on simulated
// time. It is not Unity; Engine is the stand-in's own entry point for the program that hosts it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => Engine.Start(new Engine.Routine { owner = this, body = routine });

        public void StartCoroutine(string methodName, object value) =>
            Engine.Start(new Engine.Routine { owner = this, name = methodName, body = (IEnumerator)Engine.Call(this, methodName, value) });

        public void StopCoroutine(string methodName)
        {
            foreach (Engine.Routine routine in Engine.routines.Where(r => r.owner == this && r.name == methodName)) routine.stopped = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Engine.Routine routine in Engine.routines.Where(r => r.owner == this)) routine.stopped = true;
        }

        public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.Invocation { owner = this, name = methodName, due = Engine.time + time });
        public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.owner == this);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// The engine's part: each Step advances the simulated clock, gives every live behaviour its Start
    /// once and then its Update, resumes the coroutines that are due and runs the due Invokes.
    /// </summary>
    public static class Engine
    {
        internal class Routine { public MonoBehaviour owner; public string name; public IEnumerator body; public float resumeAt; public int step; public bool stopped; }
        internal class Invocation { public MonoBehaviour owner; public string name; public float due; }

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Routine> routines = new List<Routine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static int steps;
        public static float time { get; private set; }

        public static void Step(float deltaTime)
        {
            steps++;
            time += deltaTime;
            behaviours.RemoveAll(b => !b);
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started).ToList())
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.ToList()) if (behaviour) Call(behaviour, "Update");
            // A routine resumes no earlier than the step after the one it yielded in.
            foreach (Routine routine in routines.Where(r => r.step < steps && r.resumeAt <= time).ToList())
            {
                if (!routine.stopped && routine.owner) Resume(routine);
            }
            routines.RemoveAll(r => r.stopped || !r.owner);
            foreach (Invocation invocation in invokes.Where(i => i.due <= time).ToList())
            {
                if (invokes.Remove(invocation) && invocation.owner) Call(invocation.owner, invocation.name);
            }
        }

        /// <summary>Destroys every object and forgets all time, routines and invokes.</summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in GameObject.all.ToList()) Object.Destroy(gameObject);
            behaviours.Clear();
            routines.Clear();
            invokes.Clear();
            steps = 0;
            time = 0f;
        }

        internal static void Start(Routine routine)
        {
            routines.Add(routine);
            Resume(routine);
        }

        // Runs the routine to its next yield; one that ends, or is stopped from inside itself, is done.
        static void Resume(Routine routine)
        {
            if (!routine.body.MoveNext() || routine.stopped)
            {
                routine.stopped = true;
                return;
            }
            routine.step = steps;
            routine.resumeAt = time + ((routine.body.Current as WaitForSeconds)?.seconds ?? 0f);
        }

        internal static object Call(MonoBehaviour behaviour, string methodName, params object[] arguments) =>
            behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, arguments.Length > 0 ? arguments : null, null);
    }
}
