/*
 * Runs the camera classes against the native hdcamapi layer, covering sessions, parameters,
 * registers, image download, firmware upload, identity programming, the XML model and the raw
 * handle API. Most tests open a session through Connected and close it in a finally block, so a
 * failed assertion still leaves the camera disconnected for the next test. Some tests set
 * process-wide environment variables and reset them to null in finally, because the camera list
 * and the XML model read at connect time depend on them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Quabevel;
using Quabevel.HdCam;
using Xunit;

namespace INFINITYHDCapture.Tests
{
    /// <summary>
    /// The library on a USB camera: the hdcamapi stand-in (stubs/hdcamapi.c) and its camera.
    /// </summary>
    public class UsbCameraTests
    {
        /// <summary>
        /// Builds a Silverado camera constructed with 1 and opens its session; the caller owns the
        /// matching Disconnect.
        /// </summary>
        static HdCamSilverado Connected()
        {
            var camera = new HdCamSilverado(1);
            camera.Connect();
            return camera;
        }

        [Fact]
        public void SessionCommandsParametersAndRegisters()
        {
            var camera = Connected();
            try
            {
                camera.SetParameter("Exposure", "42");
                // The raw GET command answers in name=value form, while GetParameter returns only
                // the value, so Exposure=42 gives 42.
                Assert.Equal("Exposure=42", camera.ExecuteCommand("GET:Exposure"));
                Assert.Equal("42", camera.GetParameter("Exposure"));
                Assert.Equal(42, camera.GetIntegerParameter("Exposure"));
                // A value containing spaces reads back as its first word only: "model7.xml
                // Date-Time Secs uS" gives "model7.xml".
                camera.SetParameter("ModelFile", "model7.xml Date-Time Secs uS");
                Assert.Equal("model7.xml", camera.GetParameter("ModelFile"));
                // GetBooleanParameter is case sensitive here: ON reads true but on reads false.
                camera.SetParameter("Lighting", "ON");
                Assert.True(camera.GetBooleanParameter("Lighting"));
                camera.SetParameter("Lighting", "on");
                Assert.False(camera.GetBooleanParameter("Lighting"));

                Assert.Contains("HD GigE Camera Version 5.1.13:", camera.VersionString);
                // FirmwareVersion is expected to be the 5.1.13 that appears in VersionString
                // before the colon.
                Assert.Equal("5.1.13", camera.FirmwareVersion);
                Assert.Equal("1", camera.GetModelId());
                Assert.True(camera.IsActive());

                // On this model the SN- prefix is dropped, so SN-17051234 reads as 17051234.
                camera.SetParameter("lucamserial", "SN-17051234");
                Assert.Equal("17051234", camera.CameraSerialNumber);
                camera.SetParameter("IsCameraSerialProgrammed", "YES");
                Assert.True(camera.IsSerialNumberProgrammed);
                camera.SetParameter("IsCameraSerialProgrammed", "NO");
                Assert.False(camera.IsSerialNumberProgrammed);
                camera.SetParameter("IsCameraSerialProgrammed", "YES");
                // With the flag still YES, the unparsable serial INVALID makes
                // IsSerialNumberProgrammed false, so the result depends on the serial as well as
                // the flag.
                camera.SetParameter("lucamserial", "INVALID");
                Assert.Equal("INVALID", camera.CameraSerialNumber);
                Assert.False(camera.IsSerialNumberProgrammed);

                // The expected IsProductionHW result follows FPGA register 0: false for 0x0105,
                // true for 0x0205.
                camera.SetRegister(registerType.FPGA, 0, 0x0105);
                Assert.Equal(0x0105, camera.GetRegister(registerType.FPGA, 0));
                Assert.False(camera.IsProductionHW());
                camera.SetRegister(registerType.FPGA, 0, 0x0205);
                Assert.True(camera.IsProductionHW());
                // Each register type is a space of its own.
                camera.SetRegister(registerType.I2C, 0, 7);
                Assert.Equal(7, camera.GetRegister(registerType.I2C, 0));
                Assert.Equal(0x0205, camera.GetRegister(registerType.FPGA, 0));
            }
            finally
            {
                camera.Disconnect();
            }
            // Disconnect runs in finally, and afterwards IsConnected must read false.
            Assert.False(camera.IsConnected);
        }

        [Fact]
        public void SolarChecksEverySensor()
        {
            var camera = new HdCamSolar(1);
            camera.Connect();
            try
            {
                camera.SetParameter("IsCameraSerialProgrammed", "YES");
                camera.SetParameter("lucamserial", "SN-17051234");
                // Unlike Silverado, HdCamSolar keeps the SN- prefix in CameraSerialNumber.
                Assert.Equal("SN-17051234", camera.CameraSerialNumber);
                Assert.True(camera.IsSerialNumberProgrammed);
                Assert.Equal(1, camera.ActiveImager);
                // The first sensor ends the check; the caller's sensor is put back all the same.
                camera.ActiveImager = 2;
                camera.SetParameter("IsCameraSerialProgrammed", "NO");
                Assert.False(camera.IsSerialNumberProgrammed);
                Assert.Equal(2, camera.ActiveImager);
                camera.SetParameter("IsCameraSerialProgrammed", "YES");
            }
            finally
            {
                camera.Disconnect();
            }
            // Not connected: the check connects for its own duration.
            Assert.True(camera.IsSerialNumberProgrammed);
            // The temporary session is closed again, leaving IsConnected false.
            Assert.False(camera.IsConnected);
        }

        [Fact]
        public void SessionErrors()
        {
            var camera = Connected();
            try
            {
                // Camera errors surface as plain Exception with a message starting CameraERR:, for
                // an unknown command and an unknown parameter alike.
                var unknown = Assert.Throws<Exception>(() => camera.ExecuteCommand("NOSUCHCOMMAND"));
                Assert.StartsWith("CameraERR:", unknown.Message);
                Assert.StartsWith("CameraERR:", Assert.Throws<Exception>(() => camera.GetParameter("NoSuchParameter")).Message);
                // CSerialNumber is expected not to parse as an integer, so the failure is a
                // FormatException from parsing rather than a camera error.
                Assert.Throws<FormatException>(() => camera.GetIntegerParameter("CSerialNumber"));
                // A second Connect on an open session throws.
                Assert.Throws<Exception>(() => camera.Connect());
                // A model value of X makes GetModelId fail with the message below.
                camera.SetParameter("Model", "X");
                Assert.Equal("Could not determine the number of IMU's in the camera", Assert.Throws<Exception>(() => camera.GetModelId()).Message);
            }
            finally
            {
                // Model goes back to 1 before disconnecting, since the first test expects
                // GetModelId to return 1.
                camera.SetParameter("Model", "1");
                camera.Disconnect();
            }
            // Disconnecting twice and sending a command without a session both throw.
            Assert.Throws<Exception>(() => camera.Disconnect());
            Assert.Throws<Exception>(() => camera.SendCommand("VERSION"));

            // With this variable at 0 no camera is listed, IsActive on a fresh object is false and
            // Connect fails to open; resetting it to null in finally restores the single camera
            // that LowLevelApi expects.
            Environment.SetEnvironmentVariable("HDCAM_STUB_CAMERAS", "0");
            try
            {
                Assert.Empty(CameraApi.GetCameras());
                Assert.False(new HdCamSilverado(1).IsActive());
                Assert.Contains("Failed to open the camera", Assert.Throws<Exception>(() => new HdCamSilverado(1).Connect()).Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HDCAM_STUB_CAMERAS", null);
            }
        }

        [Fact]
        public void ImageDownload()
        {
            var camera = Connected();
            try
            {
                // Exposure 10 seeds the image: red at (0,0) is 10 and green at (3,2) is 10 + 3 + 2
                // = 15, consistent with exposure plus x plus y.
                camera.SetParameter("Exposure", "10");
                Size size = camera.RawResolution;
                using (var bitmap = new Bitmap(new MemoryStream(camera.GetImage(HdCamImageFormat.BMP))))
                {
                    Assert.Equal(size, bitmap.Size);
                    Assert.Equal(10, bitmap.GetPixel(0, 0).R);
                    Assert.Equal(10 + 3 + 2, bitmap.GetPixel(3, 2).G);
                }
                // Expected bytes per pixel are 1 for RAW, 3 for RGB and 2 for RAW16.
                int pixels = size.Width * size.Height;
                Assert.Equal(pixels, camera.GetImage(HdCamImageFormat.RAW).Length);
                Assert.Equal(pixels * 3, camera.GetImage(HdCamImageFormat.RGB).Length);
                Assert.Equal(pixels * 2, camera.GetImage(HdCamImageFormat.RAW16).Length);
                // The link is left clean for the next command.
                Assert.Equal("10", camera.GetParameter("Exposure"));
            }
            finally
            {
                camera.Disconnect();
            }
        }

        [Fact]
        public void FirmwareUpload()
        {
            string file = Path.GetTempFileName();
            // The file content is arbitrary bytes; a successful upload ends with the camera
            // disconnected.
            File.WriteAllBytes(file, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 1, 2, 3, 200, 201, 202 });
            var camera = Connected();
            camera.UpgradeAndDisconnect(file);
            Assert.False(camera.IsConnected);
            // Deleting the file makes the second upload fail while loading it.
            File.Delete(file);

            camera.Connect();
            try
            {
                var e = Assert.Throws<DebugLogException>(() => camera.UpgradeAndDisconnect(file));
                Assert.StartsWith("Could not load file for upload", e.Message);
                // The failed upload leaves the session open, so the finally block still has a
                // connection to close.
                Assert.True(camera.IsConnected);
            }
            finally
            {
                camera.Disconnect();
            }
        }

        [Fact]
        public void IdentityProgramming()
        {
            var camera = Connected();
            // ALT1 is set so the next session can show that programming reset CSerialNumber to
            // NONE.
            camera.SetParameter("CSerialNumber", "ALT1");
            // The arguments are the MAC list, the serial and the hardware version, each read back
            // after reconnecting.
            camera.ProgramCameraAndDisconnect(new[] { "00:0E:7F:00:00:01" }, "17051234", "3");
            Assert.False(camera.IsConnected);

            var status = new List<string>();
            // Each update is recorded as text plus completion so the whole sequence can be
            // compared below.
            camera.StatusUpdated += (text, completion) => status.Add(text + " " + completion);
            camera.Connect();
            Assert.Equal("NONE", camera.GetParameter("CSerialNumber"));
            Assert.Equal("00:0E:7F:00:00:01", camera.GetParameter("MAC"));
            Assert.Equal("17051234", camera.CameraSerialNumber);
            Assert.True(camera.IsSerialNumberProgrammed);
            Assert.Equal("3", camera.GetParameter("HardwareVersion"));

            // A null hardware version is accepted; this variant raises updates at completions 0,
            // 50 and 100 and leaves the session open.
            camera.ProgramCameraAndReconnectWithStatus(new[] { "00:0E:7F:00:00:02" }, "18061235", null);
            Assert.True(camera.IsConnected);
            Assert.Equal(new[] { "Programming camera... 0", "Reconnecting... 50", "Camera programmed 100" }, status);
            Assert.Equal("00:0E:7F:00:00:02", camera.GetParameter("MAC"));

            // The serial is built from the third, second and fourth arguments in that order: 19,
            // 07 and 0042 give 19070042.
            camera.ReprogramSerialNumberAndReconnect("00:0E:7F:00:00:03", "07", "19", "0042");
            Assert.True(camera.IsConnected);
            Assert.Equal("19070042", camera.CameraSerialNumber);

            camera.SetHardwareVersion("4");
            Assert.Equal("4", camera.GetParameter("HardwareVersion"));
            camera.PixelCorrection(2);
            Assert.Equal("2", camera.GetParameter("PixelCorrection"));

            // SetMacAndDisconnect closes the session, so Connect is needed before reading the MAC
            // back.
            camera.SetMacAndDisconnect("00:0E:7F:00:00:04", "08", "20", "0043");
            camera.Connect();
            Assert.Equal("00:0E:7F:00:00:04", camera.GetParameter("MAC"));
            camera.SetParameter("CSerialNumber", "ALT2");
            // ResetMacAndDisconnect clears CSerialNumber back to NONE, as the next session checks.
            camera.ResetMacAndDisconnect();
            camera.Connect();
            try
            {
                Assert.Equal("NONE", camera.GetParameter("CSerialNumber"));
                // A four-digit serial such as 1705 is rejected with ArgumentOutOfRangeException
                // and the camera stays connected, whereas the eight-digit 17051234 was accepted.
                Assert.Throws<ArgumentOutOfRangeException>(() => camera.ProgramCameraAndDisconnect(new[] { "00:0E:7F:00:00:05" }, "1705", null));
                Assert.True(camera.IsConnected);
            }
            finally
            {
                camera.Disconnect();
            }
        }

        [Fact]
        public void InternalXmlModel()
        {
            var camera = Connected();
            string file = Path.GetTempFileName();
            try
            {
                // ImagerCount follows the parameter while the internal model's ModelId stays 1.
                camera.SetParameter("ImagerCount", "2");
                Assert.Equal(2, camera.ImagerCount);
                Assert.Equal("1", camera.InternalProperties.ModelId);

                File.WriteAllText(file, "<Camera><ImagerCount>3</ImagerCount></Camera>");
                // The XML override replaces ImagerCount with 3 without touching ModelId.
                camera.ApplyXmlOverrides(file);
                Assert.Equal(3, camera.ImagerCount);
                Assert.Equal("1", camera.InternalProperties.ModelId);

                // With HDCAM_STUB_XML at 0 a fresh session reports ImagerCount 1, so neither the
                // parameter nor the override survives the reconnect.
                Environment.SetEnvironmentVariable("HDCAM_STUB_XML", "0");
                camera.Disconnect();
                camera.Connect();
                Assert.Equal(1, camera.ImagerCount);
            }
            finally
            {
                // Reset to null so later sessions are not affected.
                Environment.SetEnvironmentVariable("HDCAM_STUB_XML", null);
                File.Delete(file);
                camera.Disconnect();
            }
        }

        [Fact]
        public void LowLevelApi()
        {
            // With the default environment exactly one camera is listed, with SensorNum 1.
            var cameras = CameraApi.GetCameras();
            Assert.Single(cameras);
            Assert.Equal(1u, cameras[0].SensorNum);

            // The handle from Open(0) serves every call below; after Close the same handle makes
            // GetVersion and Read throw.
            int h = CameraApi.Open(0);
            try
            {
                var version = CameraApi.GetVersion(h);
                Assert.Equal(new Version(2, 1, 3, 0), version.DriverVersion);
                Assert.Equal("291d", version.Fx2FirmwareString);

                CameraApi.WriteEeprom(h, 0, new byte[] { 192, 0, 0, 0, 0 });
                Assert.False(CameraApi.IsProgrammed(h));
                // The second write overlays two bytes at offset 3 of the first, so the read gives
                // 192, 0, 0, 255, 7, and IsProgrammed is expected to turn true with that write.
                CameraApi.WriteEeprom(h, 3, new byte[] { 255, 7 });
                Assert.Equal(new byte[] { 192, 0, 0, 255, 7 }, CameraApi.ReadEeprom(h, 0, 5));
                Assert.True(CameraApi.IsProgrammed(h));
                // A read spanning offsets 250 to 257 is expected to throw.
                Assert.Throws<Exception>(() => CameraApi.ReadEeprom(h, 250, 8));

                // The reply "FullWidth=64\n\n" is 14 bytes: Read takes the first 4, ReadAll the
                // other 10, and Flush then finds 0 left.
                byte[] command = Conversions.ToBytes("GET:FullWidth\r");
                HdCamNative.HdCamWriteToDeviceEx(0, h, 1, command, command.Length, 0);
                var buffer = new byte[4];
                Assert.Equal(4, CameraApi.Read(h, 1, buffer));
                Assert.Equal("Full", Conversions.ToString(buffer));
                Assert.Equal("Width=64\n\n", Conversions.ToString(CameraApi.ReadAll(h)));
                Assert.Equal(0, CameraApi.Flush(h));

                HdCamNative.HdCamWriteToDeviceEx(0, h, 1, command, command.Length, 0);
                // This time OldRead takes 4 bytes and Flush discards the remaining 10, returning
                // that count; with nothing pending, OldRead with 0 as its last argument throws
                // TimeoutException.
                Assert.Equal(4, CameraApi.OldRead(h, 1, buffer, 1));
                Assert.Equal(10, CameraApi.Flush(h));
                Assert.Throws<TimeoutException>(() => CameraApi.OldRead(h, 1, buffer, 0));
            }
            finally
            {
                CameraApi.Close(h);
            }
            Assert.Throws<Exception>(() => CameraApi.GetVersion(h));
            Assert.Throws<Exception>(() => CameraApi.Read(h, 1, new byte[4]));
        }
    }
}
