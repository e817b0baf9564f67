/*
 * Checks the helper classes directly, with no camera: the Values statistics and array arithmetic,
 * RawImage frames, the NetworkFn address, ping and HTTP helpers, InvisibleThreadJoinForm and Range
 * formatting. The network checks use the loopback interface and the 203.0.113. range, which no
 * local interface is expected to be on.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Quabevel;
using Xunit;

namespace INFINITYHDCapture.Tests
{
    /// <summary>
    /// Image statistics, network helpers, the thread-join form and ranges, through their own classes.
    /// </summary>
    public class LibraryPartsTests
    {
        [Fact]
        public void ValuesStatistics()
        {
            // Boxed byte, ushort, int and double are summed together: 1 + 2 + 3 + 4.5 = 10.5.
            Assert.Equal(10.5, Values.Sum(new object[] { (byte)1, (ushort)2, 3, 4.5 }));
            Assert.Equal(2.5, Values.Mean(new byte[] { 1, 2, 3, 4 }));
            // This is the population form: the mean is 5, the squared deviations sum to 32, 32 / 8
            // = 4, and the root is 2.
            Assert.Equal(2.0, Values.StandardDeviation(new double[] { 2, 4, 4, 4, 5, 5, 7, 9 }), 10);
            BasicStats all = Values.BasicStats(new ushort[] { 2, 4, 4, 4, 5, 5, 7, 9 });
            Assert.Equal(5.0, all.Mean, 10);
            Assert.Equal(2.0, all.StandardDeviation, 10);

            byte[] image = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };  // 4 x 3
            // Rectangle (1, 1, 2, 2) on the 4-wide image takes indexes 5, 6, 9 and 10, with values
            // 6, 7, 10 and 11. The mean is 8.5, and the squared deviations 6.25 + 2.25 + 2.25 +
            // 6.25 sum to 17, and 17 / 4 = 4.25.
            BasicStats region = Values.BasicStats(image, new Size(4, 3), new Rectangle(1, 1, 2, 2));
            Assert.Equal((6 + 7 + 10 + 11) / 4.0, region.Mean, 10);
            Assert.Equal(Math.Sqrt(4.25), region.StandardDeviation, 10);
            Assert.Equal(6.5, Values.BasicStats(image, new Size(4, 3)).Mean, 10);
            Assert.Equal(1.0, Values.BasicStats(new double[,] { { 1, 3 }, { 1, 3 } }, new Rectangle(0, 0, 2, 2)).StandardDeviation, 10);

            ushort[] sum = { 10, 20, 0 };
            // Sum adds into the ushort array in place, so 0 + 255 gives 255 with no byte overflow.
            Values.Sum(sum, new byte[] { 5, 5, 255 });
            Assert.Equal(new ushort[] { 15, 25, 255 }, sum);
            // Subtract returns the difference as ushort, where 0 - 1 wraps to 65535.
            Assert.Equal(new ushort[] { 14, 25, 65535 }, Values.Subtract(new ushort[] { 15, 25, 0 }, new byte[] { 1, 0, 1 }));
            // Integer division: 15 / 3 = 5, 25 / 3 = 8 and 255 / 3 = 85.
            Assert.Equal(new byte[] { 5, 8, 85 }, Values.Divide8(sum, 3));

            Assert.Throws<NotImplementedException>(() => Values.BasicStats(new ushort[] { 1 }, new Size(1, 1), new Rectangle(0, 0, 1, 1)));
            Assert.Throws<InvalidCastException>(() => Values.Sum(new object[] { "1" }));
            // An empty array gives a NaN mean rather than an exception.
            Assert.True(double.IsNaN(Values.BasicStats(new byte[0]).Mean));
        }

        [Fact]
        public void RawImageFrames()
        {
            var frame = new RawImage<byte>(new Size(4, 3));
            for (int i = 0; i < frame.Data.Length; i++)
                frame.Data[i] = (byte)(i + 1);

            RawImage<byte> window = frame.SubWindow(new Rectangle(1, 1, 2, 2));
            Assert.Equal(new Size(2, 2), window.Resolution);
            Assert.Equal(new byte[] { 6, 7, 10, 11 }, window.Data);
            // Point (2, 1) is index 1 * 4 + 2 = 6, whose value is 7.
            Assert.Equal(7, frame.GetPixel(new Point(2, 1)));
            Assert.Equal(6.5, frame.Mean());
            Assert.Equal(6.5, frame.BasicStats().Mean, 10);
            Assert.Equal(8.5, frame.BasicStats(new Rectangle(1, 1, 2, 2)).Mean, 10);

            var sum = new ushort[12];
            RawImage<byte>.Sum(sum, frame);
            RawImage<byte>.Sum(sum, frame);
            // Two sums of the same frame, divided by 2, give the frame back.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }, RawImage<byte>.Divide(sum, 2));
            var roiSum = new ushort[4];
            RawImage<byte>.Sum(roiSum, frame, new Rectangle(1, 1, 2, 2));
            Assert.Equal(new ushort[] { 6, 7, 10, 11 }, roiSum);

            var deep = new RawImage<ushort>(new Size(3, 1));
            deep.Data = new ushort[] { 0xABCD, 0, 0x0100 };
            var shifted = new ushort[] { 1, 1, 1 };
            // SumShifted adds each value shifted right by 8, so 0xABCD adds 0xAB and 0x0100 adds
            // 1.
            RawImage<ushort>.SumShifted(shifted, deep, 8);
            Assert.Equal(new ushort[] { 1 + 0xAB, 1, 1 + 0x01 }, shifted);
        }

        [Fact]
        public void NetworkHelpers()
        {
            Assert.Equal("169.254.109.32", NetworkFn.MacToLinkLocalIPAddress("00:0E:7F:00:10:20"));
            Assert.Equal("169.254.92.255", NetworkFn.MacToLinkLocalIPAddress("ff:ff:ff:ff:ff:ff"));
            // A MAC with five parts is rejected, and so is one with a non-hex part; the second
            // message carries a further reason after the colon.
            Assert.Equal("Invalid MAC address 00:0E:7F:00:10.", Assert.Throws<Exception>(() => NetworkFn.MacToLinkLocalIPAddress("00:0E:7F:00:10")).Message);
            Assert.StartsWith("Invalid MAC address 00:0E:7F:00:XX:20: ", Assert.Throws<Exception>(() => NetworkFn.MacToLinkLocalIPAddress("00:0E:7F:00:XX:20")).Message);

            Assert.True(NetworkFn.isOnNetwork("127.0.0."));
            Assert.False(NetworkFn.isOnNetwork("203.0.113."));
            Assert.NotNull(NetworkFn.getMACOnNetwork("127.0.0."));
            Assert.Null(NetworkFn.getMACOnNetwork("203.0.113."));
            Assert.True(NetworkFn.WaitForCameraPing("127.0.0.1", 1));
        }

        [Fact]
        public void WaitForCameraHttp()
        {
            // A server that takes the connection but never answers.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            // Port 0 lets the system choose a free port, which is then reused for the HTTP
            // listener.
            int port = ((IPEndPoint)silent.LocalEndpoint).Port;
            // A listener that accepts the connection but never replies must give false.
            Assert.False(NetworkFn.WaitForCameraHttp("127.0.0.1:" + port, 1));
            silent.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            string asked = null;
            // Records the requested path, so the test can check which page the wait asks for.
            listener.BeginGetContext(r =>
            {
                HttpListenerContext context = listener.EndGetContext(r);
                asked = context.Request.Url.AbsolutePath;
                context.Response.Close();
            }, null);
            try
            {
                Assert.True(NetworkFn.WaitForCameraHttp("127.0.0.1:" + port, 5));
                Assert.Equal("/camera.htm", asked);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void InvisibleThreadJoinFormWaitsForThread()
        {
            foreach (int ms in new[] { 300, 50 })
            {
                var worker = new Thread(() => Thread.Sleep(ms));
                worker.Start();
                using (var form = new InvisibleThreadJoinForm(worker))
                {
                    bool seen = true;
                    form.Shown += (s, e) => seen = form.Opacity > 0;
                    form.ShowDialog();
                    Assert.False(worker.IsAlive);
                    // seen ends false only if Shown fired while Opacity was 0, so the form is
                    // shown fully transparent.
                    Assert.False(seen);
                    Assert.Throws<Exception>(() => form.Show());
                }
            }
        }

        [Fact]
        public void RangeText()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Invariant culture fixes the decimal point as '.'; the finally block restores the
            // thread's culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("(1, 2)", new Range<int>(1, 2).ToString());
                // The single-value constructor sets both ends, and the format applies to each.
                Assert.Equal("(1.50, 1.50)", new Range<double>(1.5).ToString("F2"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
