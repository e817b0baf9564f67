/*
 * Carries a USB camera session over the CameraApi and HdCamNative calls. ConnectRaw opens the
 * device and keeps its handle, each read and write goes through that handle to ActiveImager, and
 * Disconnect closes it. Connecting while connected, or disconnecting while disconnected, throws.
 * Presence is judged by how many cameras the driver enumerates, and WaitForCamera polls that count
 * every 250 ms for up to 30 seconds.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Quabevel.HdCam;

namespace Quabevel
{
    /// <summary>
    /// A camera on USB, reached through the hdcamapi driver. Commands go to ActiveImager.
    /// </summary>
    public abstract class HdCamUsb : HdCamInterface
    {
        private readonly int device;

        /// <summary>
        /// Handle of the open device; valid while connected.
        /// </summary>
        public int Handle;

        /// <param name="device">1-based index of the camera among the enumerated devices</param>
        protected HdCamUsb(int device)
        {
            this.device = device;
        }

        protected HdCamUsb(int device, string addr)
            : this(device)
        {
            SerialNumber = addr;
        }

        public override void ConnectRaw()
        {
            if (IsConnected) throw new Exception("Attempting to connect to camera when it's already connected.");

            // The 1-based device index becomes the API's 0-based one, so device 1 opens index 0;
            // base.ConnectRaw follows, so a failed Open leaves IsConnected false.
            Handle = CameraApi.Open(device - 1);
            base.ConnectRaw();
        }

        public override void Disconnect()
        {
            if (!IsConnected) throw new Exception("Attempting to disconnect from the camera when it's already disconnected.");

            // The handle is closed before the flag is cleared.
            CameraApi.Close(Handle);
            base.Disconnect();
        }

        protected override void flush()
        {
            CameraApi.Flush(Handle);
        }

        protected override int read(byte[] buffer)
        {
            return CameraApi.Read(Handle, ActiveImager, buffer);
        }

        protected override int read(byte[] buffer, int offset, int length)
        {
            return CameraApi.Read(Handle, ActiveImager, buffer, offset, length);
        }

        protected override int write(byte[] buffer)
        {
            return write(buffer, 0, buffer.Length);
        }

        protected override int write(byte[] buffer, int offset, int length)
        {
            // The native call takes length before offset; a negative count becomes an exception
            // carrying the driver's last error.
            int n = HdCamNative.HdCamWriteToDeviceEx(0, Handle, ActiveImager, buffer, length, offset);
            if (n < 0)
                throw new Exception("Failed during an operation write: " + HdCamNative.HdCamGetLastError());
            return n;
        }

        protected override byte[] readAll()
        {
            return CameraApi.ReadAll(Handle);
        }

        /// <summary>
        /// True when the driver enumerates at least as many cameras as this one's index.
        /// </summary>
        public override bool IsActiveQuickFail()
        {
            // Device 2, for example, counts as active when two or more cameras are enumerated.
            return CameraApi.GetCameras().Length >= device;
        }

        public override void WaitForCamera(BackgroundWorker bgw)
        {
            const double timeout = 30.0;
            DateTime start = DateTime.Now;
            while (!IsActiveQuickFail())
            {
                TimeSpan d = DateTime.Now - start;
                if (bgw != null)
                    bgw.ReportProgress((int)(d.TotalSeconds / timeout * 100));
                if (d.TotalSeconds > timeout)
                    throw new Exception("Failed to find the USB camera before timeout.");
                Thread.Sleep(250);
            }
        }

        public override bool IsDriverProgrammed { get { return CameraApi.IsProgrammed(Handle); } }
        /// <summary>
        /// Both properties read the same IsProgrammed value through Handle, so they need an open
        /// connection.
        /// </summary>
        public override bool IsBootFirmwareProgrammed { get { return CameraApi.IsProgrammed(Handle); } }
        public override string DriverVersionString { get { return CameraApi.GetVersion(Handle).DriverVersion.ToString(); } }
    }
}
