/*
 * Network helpers for finding a camera. They match local adapter addresses against a prefix, poll
 * a camera by ping or HTTP until a deadline given in seconds, and derive a 169.254 link-local
 * address from a MAC. Both wait loops check elapsed time only after an attempt, so each makes at
 * least one try.
 */
using System;
using System.Text;
using System.Net.NetworkInformation;
using System.Net;

namespace Quabevel
{
    public class NetworkFn
    {
        /// <summary>
        /// Matching is a plain string prefix test on each unicast address, so n "192.168." matches
        /// 192.168.5.7. The first hit returns true.
        /// </summary>
        public static bool isOnNetwork(string n)
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                foreach (UnicastIPAddressInformation info in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (info.Address.ToString().StartsWith(n))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the hardware address of the first adapter that holds an address starting with n,
        /// or null when no adapter does.
        /// </summary>
        public static string getMACOnNetwork(string n)
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                foreach (UnicastIPAddressInformation info in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (info.Address.ToString().StartsWith(n))
                        return adapter.GetPhysicalAddress().ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Repeatedly attempts to ping the camera at the given IP address. 
        /// </summary>
        /// <param name="addr"> camera address in xxx.xxx.xxx.xxx format.</param>
        /// <param name="timeout"> how long to keep trying, in seconds. </param>
        public static bool WaitForCameraPing(string addr, int timeout)
        {
            using Ping p = new Ping();
            DateTime start = DateTime.Now;
            // Each ping waits at most 500 ms for a reply, and a failed reply falls through to the
            // deadline check.
            do
            {
                PingReply r = p.Send(addr, 500);
                if (r.Status == IPStatus.Success)
                    return true;

                TimeSpan d = DateTime.Now - start;
                if (d.TotalSeconds > timeout)
                    return false;
            } while (true);
        }

        /// <summary>
        /// Completion callback for BeginGetResponse, with the request passed back through
        /// AsyncState. Only a 302 Found response has its body read, into a buffer sized by
        /// ContentLength. Any failure is written to debug output rather than thrown.
        /// </summary>
        private static void HttpRequestResult(IAsyncResult r)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)r.AsyncState;

                if (request != null)
                {
                    using HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(r);

                    if (response.StatusCode == HttpStatusCode.Found)
                    {
                        byte[] body = new byte[response.ContentLength];

                        System.IO.Stream responseStream = response.GetResponseStream();
                        responseStream.Read(body, 0, body.Length);

                        string s = System.Text.Encoding.UTF8.GetString(body);
                    }
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Repeatedly attempts to connect to the camera at the given IP address. 
        /// </summary>
        /// <param name="addr"> camera address in xxx.xxx.xxx.xxx format.</param>
        /// <param name="timeout"> how long to keep trying, in seconds. </param>
        public static bool WaitForCameraHttp(string addr, int timeout)
        {
            bool bRet = false;
            DateTime start = DateTime.Now;

            // Each round starts a fresh request for /camera.htm, gives it 500 ms, and counts any
            // response as success. Otherwise it aborts the request and tries again. Any exception
            // is swallowed and the loop moves on to the deadline check.
            do
            {
                var myHttpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create("http://" + addr + "/camera.htm");

                TimeSpan d;

                try
                {

                    myHttpWebRequest.BeginGetResponse(new AsyncCallback(HttpRequestResult), myHttpWebRequest);

                    System.Threading.Thread.Sleep(500);

                    if (myHttpWebRequest.HaveResponse)
                    {
                        d = DateTime.Now - start;

                        System.Diagnostics.Debug.WriteLine("Response Time: (" + d.TotalSeconds + ")");
                        bRet = true;
                        break;
                    }

                    myHttpWebRequest.Abort();
                }
                catch
                {
                }

                d = DateTime.Now - start;
                if (d.TotalSeconds > timeout)
                    return false;
            } while (true);

            return bRet;
        }

        public static string MacToLinkLocalIPAddress(string mac)
        {
            string[] parts = mac.Split(new char[] { ':' });
            if (parts.Length != 6)
                throw new Exception("Invalid MAC address " + mac + ".");

            try
            {
                int third = (Convert.ToInt32(parts[4], 16) + 93) % 256;
                int fourth = Convert.ToInt32(parts[5], 16);
                return "169.254." + third.ToString() + "." + fourth.ToString();
            }
            catch (Exception ex)
            {
                // Parse failures are rethrown with the offending MAC in the message.
                throw new Exception("Invalid MAC address " + mac + ": " + ex.Message);
            }
        }

    }
}
