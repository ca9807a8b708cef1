// Stand-in for WindowsBase's DispatcherSynchronizationContext, which Mono's WindowsBase does not implement:
// continuations posted to it run on the dispatcher's thread when the dispatcher is pumped.
using System;
using System.Threading;
using System.Windows.Threading;

namespace WindowsBase
{
    public sealed class DispatcherContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback callback, object state) =>
            dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => callback(state)));

        // Mono's Dispatcher.Invoke does not return: a send from the dispatcher's thread runs at once.
        public override void Send(SendOrPostCallback callback, object state)
        {
            if (!dispatcher.CheckAccess())
            {
                throw new InvalidOperationException("Send is only supported on the dispatcher's thread.");
            }

            callback(state);
        }

        public override SynchronizationContext CreateCopy() => this;

        // Runs the dispatcher until the condition holds or the time is up.
        public static bool PumpUntil(Func<bool> done, TimeSpan timeout)
        {
            var end = DateTime.Now + timeout;
            while (!done() && DateTime.Now < end)
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(5);
            }

            return done();
        }
    }
}
