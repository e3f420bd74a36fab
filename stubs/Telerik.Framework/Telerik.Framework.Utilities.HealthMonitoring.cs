// Stand-in for the host: Telerik.Framework.Utilities.HealthMonitoring.
using System;
using System.Diagnostics;

namespace Telerik.Framework.Utilities.HealthMonitoring
{
    /// <summary>
    /// Times the block it wraps (from construction to Dispose) and writes the counter name and the
    /// elapsed time to System.Diagnostics.Trace.
    /// </summary>
    public sealed class Counter : IDisposable
    {
        private readonly string name;
        private readonly Stopwatch watch;

        public Counter(string name)
        {
            this.name = name;
            this.watch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            if (!watch.IsRunning)
            {
                return;
            }
            watch.Stop();
            Trace.WriteLine(string.Format("{0}: {1:0.###} ms", name, watch.Elapsed.TotalMilliseconds), "HealthMonitoring");
        }
    }
}
