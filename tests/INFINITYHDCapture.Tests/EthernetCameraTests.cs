using System;
using System.Threading.Tasks;
using Quabevel;
using Xunit;

namespace INFINITYHDCapture.Tests
{
    /// <summary>
    /// The Ethernet camera, run by tests/run.sh in a network namespace of its own, where the
    /// stand-in camera (stubs/camera_tcp.c) listens on the command port and CameraMac's
    /// link-local address is on the loopback. SilentMac's address is routed but never answers.
    /// </summary>
    [Trait("Category", "Ethernet")]
    public class EthernetCameraTests
    {
        const string CameraMac = "00:0E:7F:00:10:20";
        const string SilentMac = "00:0E:7F:00:10:21";

        /// <summary>Lets a test drain the command socket, as an aborted image download does.</summary>
        class FlushingCamera : HdCamEthernet
        {
            public FlushingCamera() : base(CameraMac) {}
            public void Flush() { flush(); }
        }

        [Fact]
        public void Session()
        {
            var camera = new HdCamEthernet(CameraMac);
            Assert.Equal("169.254.109.32", camera.LinkLocalIPAddress);
            Assert.Equal(camera.LinkLocalIPAddress, camera.CommandShellAddress);
            camera.WaitForCamera(null);
            Assert.True(camera.IsActive());
            Assert.False(camera.IsConnected);

            camera.Connect();
            try
            {
                Assert.Equal(32, camera.Flash.FlashBlockCount);
                Assert.Equal(1024, camera.Flash.FlashBlockSize);
                camera.SetParameter("Exposure", "55");
                Assert.Equal("55", camera.GetParameter("Exposure"));
                Assert.Contains("<ImagerCount>1</ImagerCount>", camera.ExecuteTextCommand("XMW"));
                Assert.Equal(1, camera.ImagerCount);
                Assert.Equal(64 * 48, camera.GetImage(HdCamImageFormat.RAW).Length);
                Assert.True(camera.IsActive());
            }
            finally
            {
                camera.Disconnect();
            }
        }

        [Fact]
        public void SessionErrors()
        {
            var camera = new HdCamEthernet(CameraMac);
            camera.Connect();
            Assert.Contains("already connected", Assert.Throws<Exception>(() => camera.ConnectRaw()).Message);
            camera.Disconnect();
            Assert.Contains("already disconnected", Assert.Throws<Exception>(() => camera.Disconnect()).Message);

            // The stand-in camera takes a new connection in place of the one before it and closes
            // that one: draining the closed socket ends.
            var first = new FlushingCamera();
            first.Connect();
            camera.Connect();
            Assert.True(Task.Run(() => first.Flush()).Wait(5000));
            first.Disconnect();
            Assert.Equal("5.1.13", camera.FirmwareVersion);
            camera.Disconnect();

            var silent = new HdCamEthernet(SilentMac);
            Assert.Contains("not responding to ping", Assert.Throws<Exception>(() => silent.Connect()).Message);
            Assert.False(silent.IsActive());
            Assert.Throws<Exception>(() => new HdCamEthernet("00:0E:7F"));
        }

        [Fact]
        public void UnprogrammedCamera()
        {
            Environment.SetEnvironmentVariable("HDCAM_UNPROGRAMMED_ADDRESS", "127.0.0.1");
            var camera = new HdCamEthernet("FF:FF:FF:FF:FF:FF");
            Assert.False(camera.IsSerialNumberProgrammed);
            Assert.False(new HdCamEthernet("ff:ff:ff:ff:ff:ff").IsSerialNumberProgrammed);
            Assert.True(new HdCamEthernet(CameraMac).IsSerialNumberProgrammed);
            try
            {
                camera.ConnectUnprogrammed();
                Assert.True(camera.IsConnected);
                Assert.Equal("127.0.0.1", camera.LinkLocalIPAddress);
                Assert.Equal("5.1.13", camera.FirmwareVersion);
                Assert.Throws<Exception>(() => camera.ConnectUnprogrammed());
                camera.Disconnect();
            }
            finally
            {
                Environment.SetEnvironmentVariable("HDCAM_UNPROGRAMMED_ADDRESS", null);
            }
        }
    }
}
