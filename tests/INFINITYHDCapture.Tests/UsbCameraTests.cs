using System;
using Quabevel;
using Xunit;

namespace INFINITYHDCapture.Tests
{
    public class UsbCameraTests
    {
        [Fact]
        public void SessionAnswersCommands()
        {
            var camera = new HdCamSilverado(1);
            camera.Connect();
            try
            {
                Assert.Equal("5.1.13", camera.FirmwareVersion);
            }
            finally
            {
                camera.Disconnect();
            }
        }
    }
}
