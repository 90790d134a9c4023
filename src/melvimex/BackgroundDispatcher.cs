/*
 * BeginInvoke only adds to a BlockingCollection, so callers never wait for the work; the thread
 * started by the constructor drains the queue and blocks while it is empty.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace melvimex
{
    /// <summary>Runs queued work, in order, on one background thread of its own.</summary>
    public class BackgroundDispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public BackgroundDispatcher(string name)
        {
            var thread = new Thread(Run);
            thread.Name = name;
            // A background thread does not keep the process alive, so work still queued at exit
            // never runs.
            thread.IsBackground = true;
            thread.Start();
        }

        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }

        private void Run()
        {
            // This class never calls CompleteAdding, so the loop waits for more work for the life
            // of the process.
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                action();
            }
        }
    }
}
