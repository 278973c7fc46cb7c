using System.Threading;
using Xunit;

// The library keeps paths, caches and forms in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace calvaVan.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void StopWatch_Time()
        {
            Apps.StopWatch.Start();
            Thread.Sleep(20);
            var time = Apps.StopWatch.Stop();
            Assert.True(time.TotalSeconds >= 0.02);
            Assert.Contains("ミリ秒", time.Display);
        }
    }
}
