// Stand-in for Android.OS and Android.Runtime: the main thread's looper (a real thread with a message queue
// and a SynchronizationContext, so awaits in UI code resume on it), handlers, messages, bundles, storage.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        private static readonly Lazy<Looper> main = new Lazy<Looper>(() => new Looper());
        private readonly object gate = new object();
        private readonly List<(long Due, long Seq, Action Action)> queue = new List<(long, long, Action)>();
        private readonly Thread thread;
        private long seq;
        private long lastActivity;
        private bool running;

        private Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static Looper MainLooper => main.Value;
        public static Looper MyLooper() => MainLooper.IsCurrentThread ? MainLooper : null;
        public bool IsCurrentThread => Thread.CurrentThread == thread;

        private static long Now => System.Environment.TickCount64;

        internal void Post(Action action, long delayMillis = 0)
        {
            lock (gate)
            {
                queue.Add((Now + delayMillis, seq++, action));
                lastActivity = Now;
                Monitor.PulseAll(gate);
            }
        }

        // Drops every waiting message (the host's fresh start).
        internal void Clear()
        {
            lock (gate) { queue.Clear(); }
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            while (true)
            {
                Action next;
                lock (gate)
                {
                    while (true)
                    {
                        int index = -1;
                        for (int i = 0; i < queue.Count; i++)
                        {
                            if (index < 0 || queue[i].Due < queue[index].Due || (queue[i].Due == queue[index].Due && queue[i].Seq < queue[index].Seq))
                                index = i;
                        }
                        long wait = index < 0 ? -1 : queue[index].Due - Now;
                        if (index >= 0 && wait <= 0)
                        {
                            next = queue[index].Action;
                            queue.RemoveAt(index);
                            running = true;
                            break;
                        }
                        Monitor.Wait(gate, wait < 0 ? Timeout.Infinite : (int)Math.Min(wait, int.MaxValue));
                    }
                }
                try { next(); }
                catch (Exception e) { AndroidHost.Host.Crash(e); }
                lock (gate) { running = false; lastActivity = Now; }
            }
        }

        // Runs the action on the main thread and waits for it; exceptions reach the caller.
        public void Run(Action action)
        {
            if (IsCurrentThread) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public T Run<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        // Waits until nothing is due on the main thread and nothing has run for quietMillis.
        public void WaitIdle(int quietMillis = 100, int maxMillis = 15000)
        {
            long end = Now + maxMillis;
            while (Now < end)
            {
                lock (gate)
                {
                    bool due = queue.Exists(x => x.Due <= Now);
                    if (!running && !due && Now - lastActivity >= quietMillis) return;
                }
                Thread.Sleep(10);
            }
        }

        private sealed class LooperContext : SynchronizationContext
        {
            private readonly Looper looper;
            public LooperContext(Looper looper) { this.looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => looper.Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Message : Java.Lang.Object
    {
        public int What;
        public int Arg1;
        public int Arg2;
        public Java.Lang.Object Obj;
    }

    public class Handler : Java.Lang.Object
    {
        public interface ICallback
        {
            bool HandleMessage(Message msg);
        }

        private readonly Looper looper;
        private readonly ICallback callback;

        public Handler() : this((ICallback)null) { }
        /// <summary>
        /// With no looper on the calling thread, this falls back to the main looper; Android throws
        /// in that case.
        /// </summary>
        public Handler(ICallback callback) : this(Looper.MyLooper() ?? Looper.MainLooper, callback) { }
        public Handler(Looper looper) : this(looper, null) { }
        public Handler(Looper looper, ICallback callback)
        {
            this.looper = looper;
            this.callback = callback;
        }

        /// <summary>
        /// Always returns true, since this looper never quits; Android returns false once its
        /// looper is quitting.
        /// </summary>
        public bool Post(Action action) { looper.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { looper.Post(action, delayMillis); return true; }
        public bool SendMessage(Message msg) { looper.Post(() => DispatchMessage(msg)); return true; }
        /// <summary>
        /// Each call makes a new Message with no target handler set; Android takes one from its
        /// recycled pool and sets this handler as its target.
        /// </summary>
        public Message ObtainMessage(int what, int arg1, int arg2) => new Message { What = what, Arg1 = arg1, Arg2 = arg2 };
        public virtual void HandleMessage(Message msg) { }

        private void DispatchMessage(Message msg)
        {
            if (callback == null || !callback.HandleMessage(msg)) HandleMessage(msg);
        }
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.values) values[kv.Key] = kv.Value; }

        public ICollection<string> KeySet() => values.Keys;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        public void Put(string key, object value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutString(string key, string value) => values[key] = value;
        public int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public string GetString(string key) => GetString(key, null);
        public string GetString(string key, string defaultValue) => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => AndroidHost.Host.Folder("external");
        /// <summary>
        /// A fixed value: storage always reports as mounted here, whatever the folder's state,
        /// unlike Android, which reports the actual state.
        /// </summary>
        public static string ExternalStorageState => "mounted";
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(string path) { FileDescriptor = new Java.IO.FileDescriptor(path); }
        public Java.IO.FileDescriptor FileDescriptor { get; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        // Xamarin re-bases library resource ids here; the stand-in's ids come straight from aapt.
        public static void UpdateIdValues() { }
    }
}
