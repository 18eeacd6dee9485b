using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connection.Class
{
    /// <summary>
    /// Runs a keep-alive action every interval while started; a run still going when the next
    /// one is due makes that one skip.
    /// </summary>
    public class ConnectionKeep : IDisposable
    {
        private readonly TimeSpan interval;
        private readonly Func<Task> action;
        private Timer timer;
        private int running;

        public ConnectionKeep(TimeSpan interval, Func<Task> action)
        {
            this.interval = interval;
            this.action = action;
        }

        public void Start()
        {
            lock (this)
            {
                if (timer == null)
                    timer = new Timer(_ => Tick(), null, interval, interval);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private async void Tick()
        {
            if (Interlocked.Exchange(ref running, 1) == 1)
                return;
            try
            {
                await action().ConfigureAwait(false);
            }
            catch (Exception)
            {
                // A failed keep-alive is retried on the next tick.
            }
            finally
            {
                Interlocked.Exchange(ref running, 0);
            }
        }

        public void Dispose() => Stop();
    }
}
