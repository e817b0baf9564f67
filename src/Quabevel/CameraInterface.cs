/*
 * Keeps the state that every camera session shares (connection flag, active sensor, serial number
 * and command shell address). It builds the public connect, reset, reconnect and programming
 * sequences from abstract commands that a subclass supplies. Connect runs ConnectRaw, whose base
 * sets IsConnected, and then the OnConnect hook; the base of Disconnect clears the flag. The reset
 * and programming sequences end disconnected, and their reconnecting variants then wait through
 * WaitForCamera before calling Connect again, announcing progress through the StatusUpdated event.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;

namespace Quabevel
{
    /// <summary>
    /// Base of every camera session: connection state, the active sensor, identity and the
    /// reset, reconnect and programming sequences built on the abstract camera commands.
    /// </summary>
    public abstract class CameraInterface
    {
        private string serialNumber;

        /// <summary>
        /// Raised by StatusUpdate with a status text and its completion value.
        /// </summary>
        public event StatusUpdateDelegate StatusUpdated;

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Sensor that commands are sent to; sensors are numbered from 1.
        /// </summary>
        public int ActiveImager { get; set; } = 1;

        public string CommandShellAddress { get; set; }

        public string SerialNumber
        {
            get { return serialNumber; }
            set
            {
                // The setter calls OnSerialNumberChanged on every assignment, including one that
                // leaves the value unchanged.
                serialNumber = value;
                OnSerialNumberChanged();
            }
        }

        protected virtual void OnSerialNumberChanged()
        {
            Debug.WriteLine("Camera serial number: " + SerialNumber);
        }

        /// <summary>
        /// Overrides open their transport first and call this base last, so IsConnected turns true
        /// only once opening has not thrown.
        /// </summary>
        public virtual void ConnectRaw()
        {
            IsConnected = true;
        }

        public void Connect()
        {
            ConnectRaw();
            // OnConnect runs after ConnectRaw, so an override sees IsConnected already true.
            OnConnect();
        }

        public virtual void OnConnect()
        {
            Debug.WriteLine("Connected to camera " + SerialNumber);
        }

        public virtual void ConnectUnprogrammed()
        {
            Connect();
        }

        public virtual void Disconnect()
        {
            IsConnected = false;
        }

        public int GetIntegerParameter(string parameter)
        {
            // int.Parse throws unless the parameter text is a plain integer: "55" gives 55, but
            // "5.5" throws.
            return int.Parse(GetParameter(parameter));
        }

        public void StatusUpdate(string text, double completion)
        {
            // With no subscribers the null-conditional call does nothing.
            StatusUpdated?.Invoke(text, completion);
        }

        public void HardResetAndDisconnect()
        {
            // The reset is sent while still connected, and only then is the session closed.
            hardReset();
            Disconnect();
        }

        public void HardResetAndReconnect()
        {
            HardResetAndDisconnect();
            // Passes no worker, so WaitForCamera has nothing to report progress to.
            ReconnectWithProgress(null);
        }

        /// <summary>
        /// Waits for the camera to come back, then connects to it.
        /// </summary>
        public void ReconnectWithProgress(BackgroundWorker bgw)
        {
            WaitForCamera(bgw);
            Connect();
        }

        public void ProgramCameraAndDisconnect(string[] addr, params object[] args)
        {
            programCameraAndDisconnect(addr, args);
        }

        public void ProgramCameraAndReconnectWithStatus(string[] addr, params object[] args)
        {
            StatusUpdate("Programming camera...", 0);
            programCameraAndDisconnect(addr, args);
            // Status moves through 0, 50 and 100 for programming, reconnecting and done; an
            // exception in either step stops it before the later updates.
            StatusUpdate("Reconnecting...", 50);
            ReconnectWithProgress(null);
            StatusUpdate("Camera programmed", 100);
        }

        protected abstract void programCameraAndDisconnect(string[] addr, params object[] args);
        protected abstract void hardReset();
        protected abstract void softReset();

        public abstract string VersionString { get; }
        public abstract string CameraSerialNumber { get; }
        public abstract string FirmwareVersion { get; }
        public abstract Size Resolution { get; }
        public abstract Size RawResolution { get; }
        public abstract int ImagerCount { get; }
        public abstract bool IsDriverProgrammed { get; }
        public abstract bool IsSerialNumberProgrammed { get; }
        public abstract bool IsBootFirmwareProgrammed { get; }
        public abstract string DriverVersionString { get; }

        public abstract string GetParameter(string parameter);
        public abstract bool GetBooleanParameter(string parameter);
        public abstract void SetParameter(string parameter, string value);
        public abstract void SetRegister(registerType type, int register, int value);
        public abstract bool IsActive();
        public abstract bool IsActiveQuickFail();
        public abstract void WaitForCamera(BackgroundWorker bgw);
        public abstract void WaitForReady(BackgroundWorker bgw);
    }
}
