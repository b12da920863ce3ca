// Stand-in for Unity: the engine's own frame loop (a stand-in-only class). Each Step is one frame:
// Start for new components, Update, coroutine steps, then OnGUI. Work posted to the main thread
// (as Unity's synchronization context does) and messages sent by the host run at the frame's start.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static List<Component> Components = new List<Component>();

        private static List<Coroutine> _Coroutines = new List<Coroutine>();

        private static MainThreadContext _Context = new MainThreadContext();

        private static Dictionary<string, MethodInfo> _Methods = new Dictionary<string, MethodInfo>();

        /// <summary>The host's UnitySendMessage: the named object's method, called in the next frame.</summary>
        public static void SendMessage(string objectName, string methodName, string message)
        {
            _Context.Post(_ =>
            {
                foreach (Component c in Components.ToArray())
                {
                    if (!c.destroyed && c.gameObject.name == objectName)
                        Call(c, methodName, message);
                }
            }, null);
        }

        /// <summary>Destroys every object, for a new scene; time, GUI state and the prefs' cache start again.</summary>
        public static void Reset()
        {
            foreach (Component c in Components)
                Object.Destroy(c);
            Components.Clear();
            _Coroutines.Clear();
            _Context = new MainThreadContext();
            // Unity does not reset Time.time on a scene load; here it starts again at zero.
            Time.time = 0;
            GUI.Reset();
            PlayerPrefs.Forget();
        }

        public static void Step()
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_Context);
            try
            {
                _Context.RunPosted();
                Component[] live = Components.ToArray();
                foreach (Component c in live)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.started && IsLive(mb))
                    {
                        mb.started = true;
                        Call(mb, "Start", null);
                    }
                }
                // No LateUpdate or FixedUpdate is called, unlike Unity.
                foreach (Component c in live)
                {
                    if (IsLive(c))
                        Call(c, "Update", null);
                }
                foreach (Coroutine co in _Coroutines.ToArray())
                {
                    // Only a destroyed owner drops a coroutine; Unity also stops coroutines when
                    // the owner's game object is deactivated, which here does not stop them.
                    if (co.owner.destroyed)
                        _Coroutines.Remove(co);
                    else if (Time.time >= co.resumeAt)
                        Advance(co);
                }
                Camera.current = (Camera)Object.FindObjectOfType(typeof(Camera));
                GUI.BeginFrame();
                foreach (Component c in live)
                {
                    GUI.Drawing = c;
                    if (IsLive(c))
                        Call(c, "OnGUI", null);
                }
                Camera.current = null;
                // Time moves by a fixed step each frame, not by the real time that passed, as it
                // does in Unity.
                Time.time += Time.deltaTime;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Runs frames for the given engine time.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end)
                Step();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner, routine = routine };
            _Coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                more = false;
            }
            if (!more)
            {
                _Coroutines.Remove(co);
                return;
            }
            WaitForSeconds wait = co.routine.Current as WaitForSeconds;
            // Any yield other than WaitForSeconds, such as a nested Coroutine, waits no time at
            // all; Unity waits for a yielded coroutine to finish.
            co.resumeAt = Time.time + (wait != null ? wait.seconds : 0);
        }

        private static bool IsLive(Component c)
        {
            Behaviour b = c as Behaviour;
            return !c.destroyed && c.gameObject.activeSelf && (b == null || b.enabled);
        }

        private static void Call(Component c, string method, string argument)
        {
            MethodInfo m;
            string key = c.GetType().FullName + "." + method + (argument == null ? "" : "(string)");
            if (!_Methods.TryGetValue(key, out m))
            {
                // Private methods of base classes are found too, as Unity finds them.
                for (Type t = c.GetType(); m == null && t != null; t = t.BaseType)
                {
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public |
                        BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null,
                        argument == null ? Type.EmptyTypes : new[] { typeof(string) }, null);
                }
                _Methods[key] = m;
            }
            if (m == null)
                return;
            try
            {
                m.Invoke(c, argument == null ? null : new object[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        private class MainThreadContext : SynchronizationContext
        {
            private ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> _Posted =
                new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                _Posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            public void RunPosted()
            {
                int count = _Posted.Count;
                KeyValuePair<SendOrPostCallback, object> item;
                while (count-- > 0 && _Posted.TryDequeue(out item))
                    item.Key(item.Value);
            }
        }
    }
}
