using System.Threading;
using Xunit;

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
