using System.Diagnostics;

namespace Common
{
    /// <summary>
    /// A one-shot timer: it runs for the interval after each (re)start.
    /// </summary>
    public class TimerEx
    {
        private int interval;
        private Stopwatch watch = new Stopwatch();

        public TimerEx(int interval, bool start)
        {
            this.interval = interval;
            if (start)
                watch.Start();
        }

        public void Restart()
        {
            watch.Restart();
        }

        public bool IsRunning
        {
            get { return watch.IsRunning && watch.ElapsedMilliseconds < interval; }
        }
    }
}
