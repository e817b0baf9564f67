using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO;
using System.Text;
using Quabevel.GUI;

namespace Quabevel
{
    public abstract partial class HdCamInterface: CameraInterface
    {
        public class FpgaRegisters
        {
            public const int Version = 0x0000;
            public const int Version_VersionMask = 0x00ff;
            public const int Version_TypeMask = 0xff00;

            public const int Control1 = 0x0002;

            public const int Dpc = 40;
            public const int Dpc_DpcMask = 0x0400;
            public const int Dpc_LutMask = 0x0200;
            public const int Dpc_LensShadingMask = 0x0100;
            public const int Dpc_FfcMask = 0x0080;
            public const int Dpc_FpnMask = 0x0040;

            public const int DpcXOffset = 42;
            public const int DpcYOffset = 44;

            public const int LensXStart = 46;
            public const int LensYStart = 48;
            public const int LensGains = 50;
            public const int LensGains_AMask = 0xff;
            public const int LensGains_BMask = 0xff00;
            public const int LensXCenter = 52;
            public const int LensYCenter = 54;

            public const int Control3 = 56;
            public const int Control3_BayerMask = 0x0001;
            public const int Control3_CcmMask = 0x0002;
            public const int Control3_MedianFilterMask = 0x0020;
            public const int Control3_FpnCoefPowerMask = 0x0f00;

            public const int DigitalGainA = 64;
            public const int DigitalGainB = 66;
            public const int DigitalGainC = 68;
            public const int DigitalGainD = 70;

            public const int DigitalGainA_Imager2 = 320;
            public const int DigitalGainB_Imager2 = 322;
            public const int DigitalGainC_Imager2 = 324;
            public const int DigitalGainD_Imager2 = 326;

            public const int DigitalGainA_Imager3 = 328;
            public const int DigitalGainB_Imager3 = 330;
            public const int DigitalGainC_Imager3 = 332;
            public const int DigitalGainD_Imager3 = 334;

            public const int Sharpness1 = 72;
            public const int Shaprness1_CoefAMask = 0xff;
            public const int Shaprness1_CoefBMask = 0xff00;
            public const int Sharpness2 = 74;
            public const int Shaprness2_CoefCMask = 0xff;
            public const int Sharpness2_Mode = 0x4000;
            public const int Sharpness2_Enable = 0x8000;

            public const int Framerate = 76;
            public const int Framerate_ModeMask = 0x07;
            public const int Framerate_RateMask = 0xff00;
            public const int Framerate_60fps = 0x0100;
            public const int Framerate_30fps = 0x0200;

            public const int FpnMean = 222;
        }

        public HdCamFlash Flash;

        private HdCamInternalProperties.Camera _serializedXmlModel;
        private Size _rawResolution;
        /// <summary>
        /// These are the one-letter register type codes that name the register space of a
        /// register command.
        /// </summary>
        Dictionary<registerType, string> cmdRegTypes = new Dictionary<registerType, string>()
        {
            { registerType.FPGA, "F" },
            { registerType.I2C, "I" },
            { registerType.IMAGER, "S" },
            { registerType.ETHERNET, "E" }
        };
        /// <summary>
        /// These are the only replies, matched exactly, that GetBooleanParameter treats as true.
        /// </summary>
        static readonly string[] Bools = new string[] { "TRUE", "ON", "YES" };
        Dictionary<HdCamImageFormat, string> ImageFormatNames = new Dictionary<HdCamImageFormat, string>()
        {
            { HdCamImageFormat.RAW, "RAW" },
            { HdCamImageFormat.RGB, "RGB" },
            { HdCamImageFormat.BMP, "BMP" },
            { HdCamImageFormat.RAW16, "RAW16" },
        };

        private bool _logTimes = false;

        protected abstract void flush();
        protected abstract int read(byte[] buffer);
        protected abstract int write(byte[] buffer);
        protected abstract int read(byte[] buffer, int offset, int length);
        protected abstract int write(byte[] buffer, int offset, int length);

        /// <summary>
        /// Read all available bytes
        /// </summary>
        /// <returns></returns>
        protected abstract byte[] readAll();

        public HdCamInternalProperties.Camera InternalProperties
        {
            get
            {
                // The model is fetched lazily once per connection. The "XMW" command is not
                // repeated until OnConnect clears the cache.
                if (_serializedXmlModel == null)
                    _serializedXmlModel = GetXmlProperties();
                return _serializedXmlModel;
            }
        }

        /// <summary>
        /// Create a new file from the memory stream and extend it using the model-specific et file
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public HdCamInternalProperties.Camera DeserializeXmlPropertiesAndExtend(Stream s)
        {
            return HdCamInternalProperties.Camera.LoadXml(s).Extend(GetModelId());
        }

        /// <summary>
        /// Return the deserialized XML model of internal camera properties
        /// </summary>
        /// <returns></returns>
        public HdCamInternalProperties.Camera GetXmlProperties()
        {
            HdCamInternalProperties.Camera camera;
            try
            {
                string data = ExecuteTextCommand("XMW"); //get Xml Model Data
                using (MemoryStream ms = new MemoryStream(Conversions.ToBytes(data)))
                {
                    camera = DeserializeXmlPropertiesAndExtend(ms);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("No XML Model available return blank file name: " + ex.Message);
                camera = new HdCamInternalProperties.Camera(GetModelId());
            }
            return camera;
        }

        /// <summary>
        /// Process overrides contained in the _file_ given, into the internal xml model
        /// </summary>
        /// <param name="file"></param>
        public void ApplyXmlOverrides(string file)
        {
            InternalProperties.Override(HdCamInternalProperties.Camera.LoadXml(file));
        }

        /// <summary>
        /// Log timing for performance analysis
        /// </summary>
        public bool LogTimes
        {
            get { return _logTimes; }
            set { _logTimes = value; }
        }

        public override void OnConnect()
        {
            Flash = new HdCamFlash(this);
            // The cached XML model and raw resolution are cleared on every connect, because a
            // different camera may now be attached.
            _serializedXmlModel = null;
            _rawResolution = Size.Empty;
            base.OnConnect();
        }

        public override bool IsActive()
        {
            if (!IsActiveQuickFail())
                return false;

            //If the interface is not connected, connect for the duration of the check
            bool wasConnected = IsConnected;
            if (!IsConnected)
                Connect();

            try
            {
                return VersionString.Contains("HD GigE Camera Version");
            }
            finally
            {
                if (!wasConnected)
                    Disconnect();
            }
        }

        public override void WaitForReady(BackgroundWorker bgw)
        {
            DateTime startTime = DateTime.Now;
            while (true)
            {
                string resp = ExecuteCommand("READY_"); //service a request
                // Each poll must contain TRUE or the wait fails at once. FORCE_API returns early;
                // otherwise polling repeats every 250 ms for up to 60 s.
                if (!resp.Contains("TRUE"))
                    throw new Exception("Didn't get valid READY response");

                //Force the library back to another API
                if (resp.Contains("FORCE_API"))
                    return;

                if (DateTime.Now - startTime > new TimeSpan(0, 0, 60))
                    throw new Exception("Timeout requesting READY");

                Thread.Sleep(250);
            }
        }

        protected override void programCameraAndDisconnect(string[] addr, params object[] args)
        {
            string altSerialNumber = (string)args[0];
            string forceHardwareVersion = (string)args[1];

            if (forceHardwareVersion != null)
                SetHardwareVersion(forceHardwareVersion);

            // altSerialNumber must have at least 8 characters, laid out as YY WW NNNN; a shorter
            // string throws before anything is programmed.
            string year = altSerialNumber.Substring(0, 2);
            string week = altSerialNumber.Substring(2, 2);
            string count = altSerialNumber.Substring(4, 4);

            // Each address is written to imager i + 1 in turn. The original active imager is
            // restored before the hard reset.
            int baseImager = ActiveImager;
            for (int i = 0; i < addr.Length; i++)
            {
                ActiveImager = i + 1;

                string altSerial = GetParameter("CSerialNumber");
                // An alternate serial other than NONE is cleared before the MAC is programmed.
                if (altSerial.ToUpper() != "NONE")
                {
                    SetParameter("CSerialNumber", "NONE");
                }

                SetMac(addr[i], week, year, count);
            }

            ActiveImager = baseImager;
            HardResetAndDisconnect();
        }

        #region DEPRICATED
        public void ProgramCameraAndDisconnect(string[] addr, string alternateSerialNumber, string forceHardwareVersion)
        {
            ProgramCameraAndDisconnect(addr, new object[] { alternateSerialNumber, forceHardwareVersion });
        }
        public void ProgramCameraAndReconnectWithStatus(string[] addr, string alternateSerialNumber, string forceHardwareVersion)
        {
            ProgramCameraAndReconnectWithStatus(addr, new object[] { alternateSerialNumber, forceHardwareVersion });
        }
        #endregion

        protected override void hardReset()
        {
            ExecuteCommand("RESET");
        }

        protected override void softReset()
        {
            ExecuteCommand("SOFTRESET");
        }

        public override string VersionString
        {
            get { return GetParameter("VERSION"); }
        }

        public override string CameraSerialNumber
        {
            get { return GetParameter("CSerialNumber"); }
        }

        /// <summary>
        /// Extract the firmware version from the version string
        /// </summary>
        public override string FirmwareVersion
        {
            get
            {
                string data = VersionString;
                const string marker = "HD GigE Camera Version";
                // The version runs from the end of the marker to the next colon and is trimmed.
                int startIndex = data.IndexOf(marker) + marker.Length;
                int endIndex = data.IndexOf(":", startIndex);
                return data.Substring(startIndex, endIndex - startIndex).Trim();
            }
        }

        /// <summary>
        /// Factory Default size of the HDC camera has a physical size of 1920 wide and 1080 pixels high
        /// </summary>
        public override Size Resolution
        {
            get { return new Size(1920, 1080); }
        }

        /// <summary>
        /// RGB Resolution
        /// </summary>
        public override Size RawResolution
        {
            get
            {
                // Size.Empty marks "not yet read"; the width and height are queried once per
                // connection and cached.
                if (_rawResolution == Size.Empty)
                    _rawResolution = new Size(GetIntegerParameter("FullWidth"), GetIntegerParameter("FullHeight"));
                return _rawResolution;
            }
        }

        public override int ImagerCount
        {
            get
            {
                return InternalProperties.ImagerCount;
            }
        }

        public override void SetRegister(registerType type, int register, int value)
        {
            ExecuteCommand(string.Format("RW:{0}:{1}:{2}", register, value, cmdRegTypes[type]));
        }

        public override string GetParameter(string parameter)
        {
            String data = ExecuteCommand("GET:" + parameter);
            String[] parts = data.Split("=".ToCharArray(), 2);

            //Command responses are not echo'd back in non-Stream mode, so we only need
            //to check that response is for the value we requested and get out
            if (parts.Length != 2 || parts[0] != parameter)
                throw new Exception("Unexpected query response: \"" + data + "\"");

            data = parts[1];

            //XML Model filenames return with a second "time result" stamp
            //look for and remove
            if (data.EndsWith("Date-Time Secs uS"))
            {
                data = data.Substring(0, data.Length - "Date-Time Secs uS".Length);
            }
            return data.Trim();
        }

        public override bool GetBooleanParameter(string parameter)
        {
            string data = GetParameter(parameter);
            // The match is exact and case-sensitive: "true" or "On" give false, and any other text
            // also reads as false.
            foreach (string value in Bools)
            {
                if (value == data)
                {
                    return true;
                }
            }
            return false;
        }

        public override void SetParameter(string parameter, string value)
        {
            ExecuteCommand(string.Format("SET:{0}={1}", parameter, value));
        }

        protected string readLine(BackgroundWorker bgw, DateTime startTime, double expectedDuration, int timeout)
        {
            if (!IsConnected)
                throw new Exception("Cannot readLine() on null interface");

            byte[] csr = new byte[1];
            StringBuilder sb = new StringBuilder();

            DateTime lastReply = DateTime.Now;
            // The timeout is in milliseconds and is measured from lastReply, which is set once
            // before the loop. It therefore limits the whole line, not the gap between bytes.
            TimeSpan timeoutSpan = new TimeSpan(timeout * TimeSpan.TicksPerMillisecond);
            while (true)
            {
                int numRead = read(csr);
                if (numRead > 0)
                {
                    sb.Append(Conversions.ToString(csr));
                    // Reading stops at the line-feed byte (0x0A). That byte is appended and then
                    // removed, together with any carriage return, by the Trim below.
                    if (csr[0] == 0xa)
                        break;
                }
                else
                {
                    TimeSpan runTime = DateTime.Now - lastReply;
                    if (runTime > timeoutSpan)
                        throw new TimeoutException(string.Format("Read timeout {0}s", runTime));
                    Thread.Sleep(50);
                }

                if (bgw != null)
                {
                    TimeSpan elapsed = DateTime.Now - startTime;
                    // The progress figure is elapsed ms / expectedDuration / 10, which is a
                    // percentage when expectedDuration is in seconds: 5000 ms against 10 s gives
                    // 50. When expectedDuration is 0 the division gives infinity or NaN, and the
                    // cast to int does not give a meaningful percent.
                    bgw.ReportProgress((int)(elapsed.TotalMilliseconds / expectedDuration / 10));
                }
            }

            string data = sb.ToString().Trim();

            // A device error line is raised as an exception, so callers never receive it as data.
            if (data.StartsWith("CameraERR:"))
                throw new Exception(data);

            return data;
        }

        protected string readLine(int timeout)
        {
            return readLine(null, DateTime.Now, 0, timeout);
        }

        private string internalGetResponse(BackgroundWorker bgw, double expectedDuration)
        {
            StringBuilder textResponse = new StringBuilder();
            DateTime startTime = DateTime.Now;

            //NOTE: Calling readLine() instead of readAll() here because relying on the 
            //      command protocol requiring response followed by a line-break character
            //This is now no longer the case since # of lines in a response is unknown.
            //An image buffer could be read from binary mode in a readAll() call and then 
            //the loop terminated early by readLine().  readAll() in this loop

            string line = readLine(bgw, startTime, expectedDuration, 180000);
            if (LogTimes)
            {
                Debug.WriteLine("ReplyReadTime" + (DateTime.Now - startTime).ToString());
            }

            // A response ends at its first empty line. Earlier lines are joined with CRLF, and
            // that empty line is not returned.
            while (line.Length > 0)
            {
                if (textResponse.Length > 0)
                    textResponse.Append("\r\n");
                textResponse.Append(line);

                line = readLine(bgw, startTime, expectedDuration, 180000);
            }

            return textResponse.ToString();
        }

        public string GetResponse()
        {
            return internalGetResponse(null, 0);
        }

        /// <summary>
        /// Send the raw command bytes to the interface
        /// </summary>
        /// <param name="command"></param>
        public void SendCommand(string command)
        {
            if (!IsConnected)
                throw new Exception("SendCommand(): Invalid Interface");

            // The command is trimmed and terminated with a bare carriage return.
            byte[] buffer = Conversions.ToBytes(command.Trim() + "\r");
            try
            {
                int written = write(buffer);
                if (written != buffer.Length)
                    throw new Exception("Buffer written was smaller than expected");
            }
            catch (Exception ex)
            {
                // Both a short write and a write exception are turned into DebugLogException with
                // the command text. The original exception type is lost.
                throw new DebugLogException("Send-Command error: " + command + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Return response of last command as amn ascii string
        /// </summary>
        /// <returns></returns>
        public string GetTextResponse()
        {
            return internalGetTextResponse(null, 0);
        }

        /// <summary>
        /// Send a command and return its reply lines
        /// </summary>
        public string ExecuteCommand(string command)
        {
            SendCommand(command);
            return GetResponse();
        }

        /// <summary>
        /// Send a command whose reply is a whole text, such as the XML model
        /// </summary>
        public string ExecuteTextCommand(string command)
        {
            SendCommand(command);
            return GetTextResponse();
        }

        /// <summary>
        /// Read a whole text reply, up to the empty line that closes it
        /// </summary>
        private string internalGetTextResponse(BackgroundWorker bgw, double expectedDuration)
        {
            string reply = "";
            DateTime startTime = DateTime.Now;
            // The reply ends at its closing empty line; an error reply is its one line.
            while (!reply.Replace("\r", "").EndsWith("\n\n") && !(reply.StartsWith("CameraERR:") && reply.EndsWith("\n")))
            {
                byte[] data = readAll();
                if (data.Length > 0)
                {
                    reply += Conversions.ToString(data);
                    continue;
                }
                TimeSpan runTime = DateTime.Now - startTime;
                if (runTime > new TimeSpan(0, 0, 20))
                    throw new TimeoutException(string.Format("Read timeout {0}s", runTime));
                if (bgw != null && expectedDuration > 0)
                    bgw.ReportProgress((int)(runTime.TotalSeconds / expectedDuration * 100));
                Thread.Sleep(50);
            }

            reply = reply.Trim();
            if (reply.StartsWith("CameraERR:"))
                throw new Exception(reply);
            return reply;
        }

        /// <summary>
        /// Send a command whose reply gives the number of bytes that follow it
        /// </summary>
        private int internalDownload(string command, BackgroundWorker bgw, double expectedDuration)
        {
            SendCommand(command);
            return int.Parse(internalGetResponse(bgw, expectedDuration));
        }

        /// <summary>
        /// Write the buffer into a flash block; the camera acknowledges once it has it all
        /// </summary>
        public void FlashWrite(int block, byte[] buffer, BackgroundWorker bgw)
        {
            internalDownload(string.Format("UP {0}&{1}", block, buffer.Length), buffer, 0, bgw);
            GetResponse();
        }

        public int GetRegister(registerType type, int register)
        {
            return int.Parse(ExecuteCommand(string.Format("RR:{0}:{1}", cmdRegTypes[type], register)));
        }

        /// <summary>
        /// Write command and the given buffer to the interface
        /// </summary>
        /// <param name="command"></param>
        /// <param name="outBuffer"></param>
        private void internalDownload(string command, byte[] outBuffer, int offset, BackgroundWorker bgw)
        {
            const int buflen = (1024 * 64); //64K chunks
            int lastPerc = 0;

            SendCommand(command);

            Debug.WriteLine("DOWNLOAD: " + command);

            while (offset < outBuffer.Length)
            {
                int len = outBuffer.Length - offset;
                // write may return less than a full chunk. The offset advances only by the count
                // actually written, and the next pass sends the rest.
                int count = write(outBuffer, offset, (buflen > len ? len : buflen));
                offset += count;

                if (bgw != null)
                {
                    // A percentage is reported only when it rises, so repeated writes inside the
                    // same whole percent do not flood the progress dialog.
                    int perc = (int)((double)offset / outBuffer.Length * 100);

                    if (perc > lastPerc)
                        bgw.ReportProgress(perc);

                    lastPerc = perc;
                }
            }
        }

        public byte[] FlashRead(int block, BackgroundWorker bgw)
        {
            return internalDownload(string.Format("DOWN {0}", block), bgw);
        }

        public void FlashWriteValidate(int block, byte[] buffer, BackgroundWorker bgw)
        {
            FlashWrite(block, buffer, bgw);

            byte[] downLoaded = FlashRead(block, bgw);
            // The check compares only buffer.Length bytes, so the data read back must be at least
            // that long or indexing throws.
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] != downLoaded[i])
                    throw new Exception(string.Format("Data Validation Error, block {0}, byte {1} sent {2} read {3}", block, i, buffer[i], downLoaded[i]));
            }
        }

        #region DEPRICATED
        private byte[] internalUpload(int length, BackgroundWorker bgw)
        {
            byte[] inBuffer = new byte[length];

            const int buflen = 0x10000;     //65536 byte buffer - require maximum SOF blocks to maintain throughput
            int lastPerc = 0;

            int offset = 0;

            DateTime lastReply = DateTime.Now;
            TimeSpan timeout = new TimeSpan(TimeSpan.TicksPerSecond * 20);
            while (offset < inBuffer.Length)
            {
                //read the rest of the block
                int count = inBuffer.Length - offset;
                int r = read(inBuffer, offset, (buflen > count ? count : buflen));

                // The first read waits for the camera up to 20 s. Once data arrives the idle
                // timeout drops to 2 s, and every non-empty read restarts that clock.
                if (offset == 0 && r > 0) //shorten the timeout once the first data has arrived
                {
                    if (LogTimes)
                    {
                        DateTime firstReply = DateTime.Now;
                        Debug.WriteLine("FirstReplyReadTime" + (firstReply - lastReply).ToString());
                    }
                    timeout = new TimeSpan(2 * TimeSpan.TicksPerSecond);
                }

                offset += r;

                if (bgw != null)
                {
                    int perc = (int)((double)offset / inBuffer.Length * 100);

                    if (perc > lastPerc)
                        bgw.ReportProgress(perc);

                    lastPerc = perc;
                }

                // The timeout counts from the last read that returned data, not from the start, so
                // a slow but steady transfer never times out.
                TimeSpan runTime = DateTime.Now - lastReply;
                if (runTime > timeout)
                    throw new TimeoutException(string.Format("Upload timeout {0}s", runTime));

                // Non-positive counts sleep 50 ms and retry. They never move the offset, so a
                // negative count cannot move the buffer position backwards.
                if (r <= 0)
                {
                    Thread.Sleep(50); //wait if no data is found available
                    continue;
                }

                lastReply = DateTime.Now; //reset timeout if more data is available!
            }

            return inBuffer;
        }

        /// <summary>
        /// Blocks and waits until the entire download is complete before returning a buffer
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private byte[] internalDownload(string command, BackgroundWorker bgw)
        {
            //send the command, and receive synchronized RETURNS
            int length = internalDownload(command, null, 0);

            return internalUpload(length, bgw);
        }

        /// <summary>
        /// Load the file contents into memory and compute a file-length as downloaded
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private byte[] fileLoadAndLength(string filename)
        {
            byte[] binaryBuffer;
            try
            {
                binaryBuffer = File.ReadAllBytes(filename);

                if (binaryBuffer.Length != new FileInfo(filename).Length)
                    throw new DebugLogException("File load resulted in a truncated buffer: " + filename);
            }
            catch (Exception ex)
            {
                throw new DebugLogException("Could not load file for upload: " + ex.Message);
            }
            return binaryBuffer;
        }

        private void loadAndUpgrade(byte[] uploadBlob, BackgroundWorker bgw)
        {
            //check for requested byte length
            int i = 0;
            // The first four bytes are read as an Int32. When they hold anything other than -1,
            // the first 0x16 (22) bytes are skipped: they are left out of the checksum, the
            // announced length and the transfer.
            int blobLen = BitConverter.ToInt32(uploadBlob, i);
            if (blobLen != -1)
                i += 0x16;

            int checksum = 0;
            // The checksum is a plain int sum of the sent bytes, then bitwise-inverted. For sent
            // bytes 1, 2 and 3 the sum is 6 and ~6 is -7, so "UPLOAD&3.-7" is sent.
            for (int j = i; j < uploadBlob.Length; j++)
                checksum += uploadBlob[j];
            checksum = ~checksum;

            string cmd = string.Format("UPLOAD&{0}.{1}", uploadBlob.Length - i, checksum);
            internalDownload(cmd, uploadBlob, i, bgw);
        }

        private void loadAndUpgrade(string filename, BackgroundWorker bgw)
        {
            byte[] uploadBlob = fileLoadAndLength(filename);
            loadAndUpgrade(uploadBlob, bgw);
        }

        private void upgradeCamera(double expectedDuration, BackgroundWorker bgw)
        {
            string response = internalGetResponse(bgw, expectedDuration);
            // Only the exact single-line text "Upgrade Complete" counts as success; anything else,
            // including extra lines, fails.
            if (response != "Upgrade Complete")
                throw new Exception("Upgrade failed on camera: " + response);
        }

        private void upgradeCameraAndDisconnect(double expectedDuration, BackgroundWorker bgw)
        {
            upgradeCamera(expectedDuration, bgw);

            HardResetAndDisconnect();
        }
        #endregion

        public void UpgradeAndDisconnect(string upgradeFileName)
        {
            loadAndUpgrade(upgradeFileName, null);
            upgradeCameraAndDisconnect(0, null);
        }

        private void bgwUpgradeDoWork(object sender, DoWorkEventArgs e)
        {
            Array args = (Array)e.Argument;
            BackgroundProgressForm form = (BackgroundProgressForm)args.GetValue(0);
            double duration = (double)args.GetValue(1);
            string filename = (string)args.GetValue(2);
            try
            {
                loadAndUpgrade(filename, (BackgroundWorker)sender);
                e.Result = true;
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        private void bgwUpgradeAndDisconnectDoWork(object sender, DoWorkEventArgs e)
        {
            Array args = (Array)e.Argument;
            BackgroundProgressForm form = (BackgroundProgressForm)args.GetValue(0);
            double duration = (double)args.GetValue(1);
            try
            {
                upgradeCameraAndDisconnect(duration, (BackgroundWorker)sender);
                e.Result = true;
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        private void bgwReconnectDoWork(object sender, DoWorkEventArgs e)
        {
            Array args = (Array)e.Argument;
            BackgroundProgressForm form = (BackgroundProgressForm)args.GetValue(0);
            double duration = (double)args.GetValue(1);
            try
            {
                ReconnectWithProgress((BackgroundWorker)sender);
                e.Result = true;
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        private void bgwUpgradeCameraDoWork(object sender, DoWorkEventArgs e)
        {
            Array args = (Array)e.Argument;
            BackgroundProgressForm form = (BackgroundProgressForm)args.GetValue(0);
            double duration = (double)args.GetValue(1);
            try
            {
                upgradeCamera(duration, (BackgroundWorker)sender);
                e.Result = true;
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        public void ReprogramSerialNumberAndReconnect(string addr, string week, string year, string count)
        {
            //Clear any alt serial
            SetParameter("CSerialNumber", "NONE");

            ExecuteCommand("PROGRAM_" + addr + "," + year + "," + week + "," + count);
            HardResetAndReconnect();
        }

        public void SetHardwareVersion(string version)
        {
            ExecuteCommand("HARDVERSION_" + version);
        }

        public void SetMac(string addr, string week, string year, string count)
        {
            ExecuteCommand("PROGRAM_" + addr + "," + year + "," + week + "," + count);
        }

        public void SetMacAndDisconnect(string addr, string week, string year, string count)
        {
            SetMac(addr, week, year, count);
            HardResetAndDisconnect();
        }

        public void ResetMacAndDisconnect()
        {
            //Clear any alt serial
            SetParameter("CSerialNumber", "NONE");
            HardResetAndDisconnect();
        }

        public string GetModelId()
        {
            Match m = Regex.Match(VersionString, @"Ver(\d)");
            if (!m.Success)
                throw new Exception("Could not determine the number of IMU's in the camera");

            return m.Groups[1].ToString();
        }

        public bool IsProductionHW()
        {
            // The upper byte of FPGA register 0 is the type field (Version_TypeMask), and values
            // of 2 or more count as production hardware.
            return GetRegister(registerType.FPGA, FpgaRegisters.Version) >> 8 >= 2;
        }

        public string PixelCorrection(int n)
        {
            return ExecuteCommand(string.Format("PIXEL_{0}", n));
        }

        /// <summary>
        /// Return the max number of pages in NAND flash memory
        /// </summary>
        /// <returns></returns>
        public int GetFlashBlockCount()
        {
            //VERSION DATA: HD GigE Camera Version 5.0:03/27/2013: GigEApp Loaded from Flash, Sector: 0: Page: 250:
            //NAND flash status: Pages: 4096: Erase Blocks: 1024: Page Size: 4096:
            //OutOfRange Pixels: 0: EEProm IDNT not Verified, (W,8): 0FD22BBE: Tev: 41: Tref: 100: iB: 0: NUC: 0: 's: 0: 1080p: 0: HI: 1: EF: 0: Tint: 983A: Thead: 9812: ISRC: E7C: Vcas: 0: Trigger Mode, Software, Diagnostic Mode: 0: Master: 0: Triggered: 0: Loopbacks: 0: Jumbos: 0 : Large Resends :0

            string resp = ExecuteCommand("VERSION"); //get firmware version

            //Version Data: ... {More Data} NAND flash status: Pages: 4096: erase Blocks: 1024: ... {More data}
            Match m = Regex.Match(resp, @"NAND flash status: Pages: (\d*): Erase Blocks: (\d*):"); //>version 5.1.13 flash blocks

            if (!m.Success)
                throw new Exception("Didn't contain flash info for query");

            return int.Parse(m.Groups[1].ToString());
        }

        /// <summary>
        /// Return the size of a NAND flash page, in bytes
        /// </summary>
        /// <returns></returns>
        public int GetFlashBlockSize()
        {
            //VERSION DATA: HD GigE Camera Version 5.0:03/27/2013: GigEApp Loaded from Flash, Sector: 0: Page: 250:
            //NAND flash status: Pages: 4096: Erase Blocks: 1024: Page Size: 4096:
            //OutOfRange Pixels: 0: EEProm IDNT not Verified, (W,8): 0FD22BBE: Tev: 41: Tref: 100: iB: 0: NUC: 0: 's: 0: 1080p: 0: HI: 1: EF: 0: Tint: 983A: Thead: 9812: ISRC: E7C: Vcas: 0: Trigger Mode, Software, Diagnostic Mode: 0: Master: 0: Triggered: 0: Loopbacks: 0: Jumbos: 0 : Large Resends :0

            string resp = ExecuteCommand("VERSION"); //get firmware version

            //Version Data: ... {More Data} NAND flash status: ... {More data} Page Size: 4096: ... {More data}
            Match m = Regex.Match(resp, @"NAND flash status: Pages: (\d*): Erase Blocks: (\d*): Page Size: (\d*):"); //>version 5.1.13 flash block page sizes

            if (!m.Success)
                throw new Exception("Didn't contain flash info for query");

            return int.Parse(m.Groups[3].ToString());
        }

        public void UpgradeWithProgressAndReconnect(string filename)
        {
            BackgroundProgressForm progressForm = new BackgroundProgressForm("Loading... " + GetModelId(), "Loading...");
            progressForm.AddStep(new DoWorkEventHandler(bgwUpgradeDoWork), filename, "Transfer", 20);
            // The filename passed to this step is ignored by its handler, which only resets the
            // camera and disconnects.
            progressForm.AddStep(new DoWorkEventHandler(bgwUpgradeAndDisconnectDoWork), filename, "Reset Camera", 5);
            progressForm.AddStep(new DoWorkEventHandler(bgwReconnectDoWork), null, "Reconnect", 10);

            // On abort the step's stored exception is rethrown to the caller.
            if (progressForm.ShowDialog() == System.Windows.Forms.DialogResult.Abort)
                throw (Exception)progressForm.Result;
        }

        public void UpgradeWithProgressNoReset(string filename)
        {
            BackgroundProgressForm progressForm = new BackgroundProgressForm("Loading... " + GetModelId(), "Loading...");
            progressForm.AddStep(new DoWorkEventHandler(bgwUpgradeDoWork), filename, "Transfer", 20);
            progressForm.AddStep(new DoWorkEventHandler(bgwUpgradeCameraDoWork), filename, "Reset Camera", 5);

            if (progressForm.ShowDialog() == System.Windows.Forms.DialogResult.Abort)
                throw (Exception)progressForm.Result;
        }

        /// <summary>
        /// Download the file and return the image data WITHOUT processing, flash, or soft reset *FAST
        /// </summary>
        /// <param name="fmt"></param>
        /// <param name="bgw"></param>
        /// <returns></returns>
        public byte[] GetImage(HdCamImageFormat fmt, BackgroundWorker bgw)
        {
            return internalDownload(string.Format("UPLOAD&{0}", ImageFormatNames[fmt]), bgw);
        }

        public byte[] GetImage(HdCamImageFormat fmt)
        {
            return GetImage(fmt, null);
        }

        public byte[] GetImageAverageRawWithProgress(int n)
        {
            ushort[] cumulative = null;
            for (int i = 0; i < n; i++)
            {
                byte[] image = GetImageWithProgress(HdCamImageFormat.RAW);

                if (cumulative == null)
                    cumulative = new ushort[image.Length];

                for (int c = 0; c < image.Length; c++)
                    cumulative[c] += image[c];
            }

            // Every frame is assumed to be as long as the first; a longer later frame runs past
            // the end of cumulative and throws.
            byte[] results = new byte[cumulative.Length];
            for (int i = 0; i < results.Length; i++)
                results[i] = (byte)(cumulative[i] / n);

            return results;
        }

        private int internalDownload(HdCamImageFormat fmt, BackgroundWorker bgw, double expectedResults)
        {
            return internalDownload(string.Format("UPLOAD&{0}", ImageFormatNames[fmt]), bgw, expectedResults);
        }

        private byte[] internalDownload(int result, BackgroundWorker bgw)
        {
            return internalUpload(result, bgw);
        }

        private void bgwImageTransferDoWork(object sender, DoWorkEventArgs e)
        {
            Array args = (Array)e.Argument;
            BackgroundProgressForm form = (BackgroundProgressForm)args.GetValue(0);
            double duration = (double)args.GetValue(1);
            StatusUpdate("Uploading...", -1);
            try
            {
                e.Result = internalDownload(
                    (HdCamImageFormat)args.GetValue(2),
                    (BackgroundWorker)sender,
                    duration
                    );
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        private void bgwImageRequestDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundProgressForm form = (BackgroundProgressForm)((Array)e.Argument).GetValue(0);
            double duration = (double)((Array)e.Argument).GetValue(1);

            StatusUpdate("Processing...", -1);
            try
            {
                e.Result = internalDownload(
                    (int)form.GetStepResult(0),
                    (BackgroundWorker)sender
                    );
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        public byte[] GetImageWithProgress(HdCamImageFormat fmt)
        {
            BackgroundProgressForm progressForm = new BackgroundProgressForm(string.Format("Requesting {0} from {1} camera...", fmt, GetModelId()), "Requesting...");
            // Step 0 sends the request and leaves the byte length the camera announces. Step 1
            // reads that step's result as an int and pulls exactly that many bytes.
            progressForm.AddStep(new DoWorkEventHandler(bgwImageTransferDoWork), fmt, "Upload", 10);
            progressForm.AddStep(new DoWorkEventHandler(bgwImageRequestDoWork), null, "Process", 10);

            if (progressForm.ShowDialog() != System.Windows.Forms.DialogResult.Abort)
                return (byte[])progressForm.Result;

            // On abort the link is flushed before rethrowing, so leftover image bytes do not
            // corrupt the next command's reply.
            flush();

            throw (Exception)progressForm.Result;
        }
    }
}
