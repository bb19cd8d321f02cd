using System;
using LLDrv;
using Xunit;

namespace Tests
{
    public class LowLevelDriverTests
    {
        [Fact]
        public void ConnectFillsSpecs()
        {
            LowLevelDriver drv = new LowLevelDriver();
            Assert.Equal(0, drv.Connect());
            Assert.Equal(752, drv.GetCameraXSize());
        }
    }
}
