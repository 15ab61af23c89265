// Stand-in of the Unity engine for running the game's scripts without the engine: behaviours, coroutines, invokes.
using System.Collections;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        // Gets Start and Update: alive, enabled, on an object active in the running scene.
        internal bool Runs => !destroyed && !dying && !gameObject.dying && enabled && gameObject.Live;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        // The engine stops only the coroutines started by that name; the game starts none by name, so this stops nothing.
        public void StopCoroutine(string methodName)
        {
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
            => Engine.invokes.Add(new Engine.Invocation(this, methodName, Engine.Now + time, repeatRate));

        public void CancelInvoke()
        {
            foreach (var i in Engine.invokes)
                if (i.owner == this) i.cancelled = true;
        }
    }

    public sealed class Coroutine
    {
        internal enum Wait { NextFrame, EndOfFrame, Seconds, Coroutine }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal Wait wait;
        internal long readyFrame;
        internal double until;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame
    {
    }
}
