using System;
using System.Diagnostics;
using System.Windows.Threading;
using AlvoNor;
using Xunit;

namespace AlvoNor.Tests
{
    public class UtilTest
    {
        [Fact]
        public void KSleepWaitsWhileTheDispatcherRunsPendingWork()
        {
            bool bRan = false;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => bRan = true));
            Stopwatch watch = Stopwatch.StartNew();

            // The queued callback can only run if KSleep pumps this thread's dispatcher while
            // waiting.
            Util.KSleep(200);

            Assert.True(bRan);
            // The 10 ms margin allows for timer granularity.
            Assert.True(watch.ElapsedMilliseconds >= 190);
        }
    }
}
