/*
 * Connects to a camera's TCP command shell at an IPv4 address derived from its serial number,
 * which is treated as a MAC address, and supplies the byte-level read, write, flush and connect
 * operations the base interface builds on. Changing SerialNumber recomputes LinkLocalIPAddress and
 * CommandShellAddress. Connecting pings the camera first, then opens m_cmdSocket, then lets the
 * base class record the connection. All socket I/O and Disconnect go through m_cmdSocket, so they
 * can only run after a successful connect.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ComponentModel;

namespace Quabevel
{
    public partial class HdCamEthernet : HdCamInterface
    {
        /// <summary>
        /// Created anew by each connectCommandSocket call and closed in Disconnect; every read,
        /// write and poll path dereferences it.
        /// </summary>
        private Socket m_cmdSocket;
        private string m_linkLocalIPAddress;
        /// <summary>
        /// TCP port of the camera's command shell.
        /// </summary>
        public const int CommandPort = 23;
        /// <summary>
        /// Link-local address of an unprogrammed camera; the environment setting
        /// HDCAM_UNPROGRAMMED_ADDRESS points it elsewhere.
        /// </summary>
        public static string UnprogrammedAddress
        {
            get { return Environment.GetEnvironmentVariable("HDCAM_UNPROGRAMMED_ADDRESS") ?? "169.254.13.1"; }
        }
        public string LinkLocalIPAddress { get { return m_linkLocalIPAddress; } private set { m_linkLocalIPAddress = value; } }

        public HdCamEthernet(string mac)
        {
            SerialNumber = mac;
        }


        protected override void OnSerialNumberChanged()
        {
            // The address comes from the MAC via NetworkFn, so the camera can be reached before
            // any address has been assigned to it.
            LinkLocalIPAddress = NetworkFn.MacToLinkLocalIPAddress(SerialNumber);
            CommandShellAddress = LinkLocalIPAddress;
            base.OnSerialNumberChanged();
        }


        /// <summary>
        /// Indicates whether any data is available for reading on the Socket.
        /// </summary>
        private bool HasSocketData(int timeout_us)
        {
            // Poll takes microseconds: 1000 is 1 ms and 250000 is 250 ms. It also reports readable
            // when the peer has closed the connection, in which case the following Receive returns
            // 0.
            return m_cmdSocket.Poll(timeout_us, SelectMode.SelectRead);
        }
        /// <summary>
        /// Performs a ping over and over until it receives a response from the supplied ipaddress or the timeout has expired.  
        /// If the IP is bad, it'll be stuck here until timeout expires.
        /// </summary>
        private static bool WaitForNetwork(string ip_addr, double timeout_sec, BackgroundWorker bgw)
        {
            using Ping ping = new Ping();
            // Elapsed time uses wall-clock DateTime.Now, so a change to the system clock shifts
            // the timeout.
            DateTime start = DateTime.Now;

            while(true)
            {
                // Each ping waits up to 500 ms, and at least one ping is sent even when
                // timeout_sec is zero.
                PingReply reply = ping.Send(ip_addr, 500);
                if (reply.Status == IPStatus.Success)
                    return true;
                
                TimeSpan d = DateTime.Now - start;
                // Progress is the share of the timeout already used: after 45 s of a 90 s timeout
                // it reports 50.
                if(bgw != null)
                    bgw.ReportProgress((int)((d.TotalSeconds / timeout_sec) * 100));

                if (d.TotalSeconds > timeout_sec) break;
            }
            return false;
        }

        public override void WaitForCamera(BackgroundWorker bgw)
        {
            if (!HdCamEthernet.WaitForNetwork(LinkLocalIPAddress, 90.0, bgw))
                throw new Exception("Failed to connect to ethernet before timeout.");
        }

        public override bool IsActiveQuickFail()
        {
            return NetworkFn.WaitForCameraPing(LinkLocalIPAddress, 1);
        }

        protected override void flush()
        {
            byte[] b = new byte[1024];

            int totalBytes = 0;

            // Drains the socket until no data arrives within 1 ms, or the camera has closed its
            // end (readable, but nothing to read); each read may wait up to 250 ms.
            while (HasSocketData(1000))
            {
                // Returns 0 either when nothing arrives within 250 ms or when the peer has closed,
                // and both cases end the drain.
                int n = read(b);
                if (n == 0)
                    break;

                totalBytes += n;
            }

            if (totalBytes > 0)
                Debug.WriteLine("Flushed " + totalBytes + " bytes from the commandsocket.");
        }

        protected override int read(byte[] buffer)
        {
            if (!HasSocketData(250000))
                return 0;
            return m_cmdSocket.Receive(buffer);
        }

        protected override byte[] readAll()
        {
            // Starts at 64 KiB and doubles whenever the buffer fills, so the next Receive always
            // has room. For example, receiving exactly 65536 bytes grows it to 131072, and the
            // final resize trims it back to the 65536 bytes actually read.
            byte[] b = new byte[65536];
            int n = 0;
            while (HasSocketData(1000))
            {
                int r = m_cmdSocket.Receive(b, n, b.Length - n, SocketFlags.None);
                if (r <= 0)
                    break;
                n += r;
                if (n == b.Length)
                    Array.Resize(ref b, b.Length * 2);
            }
            Array.Resize(ref b, n);
            return b;
        }

        private void connectCommandSocket(string address)
        {
            m_cmdSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Connects to port 23, the camera's command shell.
            m_cmdSocket.Connect(IPAddress.Parse(address), CommandPort);
        }

        protected override int write(byte[] buffer)
        {
            return m_cmdSocket.Send(buffer);
        }
        protected override int read(byte[] buffer, int offset, int length)
        {
            try
            {
                return m_cmdSocket.Receive(buffer, offset, length, SocketFlags.None);
            }
            catch (Exception e)
            {
                // The socket error message is appended directly to this text, with no separator.
                throw new Exception("The Ethernet read function is unable to receive packets from the camera . Please check whether the ethernet cable is connected." + e.Message);
            }
        }
        protected override int write(byte[] buffer, int offset, int length)
        {
            try
            {
                return m_cmdSocket.Send(buffer, offset, length, SocketFlags.None);
            }
            catch (Exception e)
            {
                throw new Exception("The Ethernet write function is unable to send packets to the camera . Please check whether the ethernet cable is connected." + e.Message);
            }
        }


        public override void ConnectRaw()
        {
            if (IsConnected == true) throw new Exception("Attempting to connect to camera when it's already connected.");

            if (IsActiveQuickFail() == false) throw new Exception("Failed to connect to the camera because the camera is not responding to ping(at this time), confirm the camera is running.");

            // The target address is recomputed from SerialNumber rather than taken from
            // LinkLocalIPAddress.
            connectCommandSocket(NetworkFn.MacToLinkLocalIPAddress(SerialNumber));

            base.ConnectRaw();
        }
        public override void ConnectUnprogrammed()
        {
            if (IsConnected == true) throw new Exception("Attempting to connect to camera when it's already connected.");

            // This overwrites the MAC-derived address, so later pings and WaitForCamera calls
            // target the unprogrammed address until SerialNumber is set again.
            LinkLocalIPAddress = UnprogrammedAddress;

            if (IsActiveQuickFail() == false) throw new Exception("Failed to connect to the camera because the camera is not responding to ping(at this time), confirm the camera is running.");

            connectCommandSocket(LinkLocalIPAddress);

            // The socket is open already, so only the connected state and OnConnect remain.
            base.ConnectRaw();
            OnConnect();
        }
        public override void Disconnect()
        {
            if (IsConnected == false) throw new Exception("Attempting to disconnect from the camera when it's already disconnected.");

            // The socket is closed before the base class clears its connected state.
            m_cmdSocket.Close();

            base.Disconnect();
        }

        public override bool IsDriverProgrammed { get { return true; } }            //not applicable to ethernt camera system
        /// <summary>
        /// Colons are removed and the text upper-cased before comparing, so "ff:ff:ff:ff:ff:ff"
        /// becomes "FFFFFFFFFFFF" and counts as unprogrammed.
        /// </summary>
        public override bool IsSerialNumberProgrammed { get { return SerialNumber.Replace(":", "").ToUpper() != "FFFFFFFFFFFF"; } }
        public override bool IsBootFirmwareProgrammed { get { return true; } }
        public override string DriverVersionString { get { return ""; } }           //not applicable to ethernt camera system
    }
}
