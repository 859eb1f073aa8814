/*
 * Forces a full garbage collection every 5 seconds on a System.Timers thread between Start and
 * Stop; the timer is created idle, so nothing runs until Start.
 */
using System;
using System.Timers;

namespace Sense.Algorithm.Silicon
{
    public class AppGC
    {
        private Timer timer;

        public AppGC()
        {
            timer = new Timer();
            timer.Interval = 5000;
            timer.Elapsed += Timer_Elapsed;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            GC.Collect();//强制垃圾回收
        }

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }
    }
}
