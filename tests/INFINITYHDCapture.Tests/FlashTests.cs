/*
 * Exercises the camera flash on device 1: raw block access through FlashWrite and FlashRead, the
 * cached view through camera.Flash, file export and import, and the calibration and pixel-map
 * readers. xUnit builds a new instance per test, so each test connects in the constructor and
 * disconnects in Dispose. Tests write blocks directly and then call Flash.Reset, so the reads that
 * follow start with nothing cached.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Quabevel;
using Xunit;

namespace INFINITYHDCapture.Tests
{
    /// <summary>
    /// The camera flash through camera.Flash, on the stand-in camera's flash (32 blocks of 1024 bytes).
    /// </summary>
    public class FlashTests : IDisposable
    {
        readonly HdCamSilverado camera = new HdCamSilverado(1);

        public FlashTests()
        {
            camera.Connect();
        }

        public void Dispose()
        {
            camera.Disconnect();
        }

        /// <summary>
        /// Byte i is (i * 7 + seed) mod 256; seed 1 gives 1, 8, 15, so different seeds give blocks
        /// that can be told apart.
        /// </summary>
        static byte[] Pattern(int length, int seed)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();
        }

        /// <summary>
        /// One bank of 0x545 data, whose 4-byte groups hold two bytes of bank 0, then two of bank 1.
        /// </summary>
        static byte[] Bank(byte[] data, int bank)
        {
            // Index i goes to bank i / 2 % 2: indexes 0, 1, 4 and 5 go to bank 0, and 2, 3, 6 and
            // 7 to bank 1.
            return data.Where((x, i) => i / 2 % 2 == bank).ToArray();
        }

        /// <summary>A flash block holding the given words from its start, the rest erased.</summary>
        byte[] Block(params object[] words)
        {
            // Unwritten bytes stay 0xFF, as in erased flash.
            var block = Enumerable.Repeat((byte)0xFF, camera.Flash.FlashBlockSize).ToArray();
            int at = 0;
            foreach (object w in words)
            {
                // Each number is copied in the machine's byte order: uint, float and int take 4
                // bytes, ushort takes 2, and a byte array is copied as it is. A magic, two floats
                // and an int make a 16-byte header.
                byte[] b = w is uint u ? BitConverter.GetBytes(u) : w is float f ? BitConverter.GetBytes(f)
                    : w is ushort s ? BitConverter.GetBytes(s) : w is int i ? BitConverter.GetBytes(i) : (byte[])w;
                b.CopyTo(block, at);
                at += b.Length;
            }
            return block;
        }

        [Fact]
        public void FlashContents()
        {
            HdCamFlash flash = camera.Flash;
            Assert.Equal(32, flash.FlashBlockCount);
            Assert.Equal(1024, flash.FlashBlockSize);

            flash.Erase();
            flash.Reset();
            Assert.All(flash.Get(), b => Assert.All(b, x => Assert.Equal(0xFF, x)));

            // Get hands back the blocks that Write sends, so replacing entry 3 and writing puts
            // the pattern into block 3.
            flash.Get()[3] = Pattern(1024, 1);
            flash.Write();
            flash.Reset();
            Assert.Equal(Pattern(1024, 1), flash.Get()[3]);

            camera.FlashWriteValidate(5, Pattern(1024, 2), null);
            Assert.Equal(Pattern(1024, 2), camera.FlashRead(5, null));

            string file = Path.GetTempFileName();
            try
            {
                flash.Reset();
                flash.WriteToFile("HD1", file);
                // The file holds 256 bytes ahead of the 32 blocks of 1024 bytes, 33024 bytes in
                // all.
                Assert.Equal(256 + 32 * 1024, new FileInfo(file).Length);
                // Zeroing the camera's flash shows that the blocks read below come from the file.
                flash.Zero();
                flash.Reset();
                Assert.All(flash.Get(), b => Assert.All(b, x => Assert.Equal(0, x)));

                byte[][] read = flash.ReadFromFile(file, "HD1");
                Assert.Equal(Pattern(1024, 1), read[3]);
                Assert.Equal(Pattern(1024, 2), read[5]);
                Assert.Equal(0xFF, read[0][0]);

                Assert.Equal("The flash file is for model \"HD1\", not \"HD2\".",
                    Assert.Throws<Exception>(() => flash.ReadFromFile(file, "HD2")).Message);
                // 256 + 1024 bytes holds one block, not 32, so the size check rejects the file.
                File.WriteAllBytes(file, new byte[256 + 1024]);
                Assert.Equal(Strings.ErrorFlashContentFileSizeMismatchException,
                    Assert.Throws<Exception>(() => flash.ReadFromFile(file, "HD1")).Message);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FpnOldLayouts()
        {
            HdCamFlash flash = camera.Flash;
            // 2500 values span three blocks in both layouts.
            byte[] fpn = Pattern(2500, 3);

            flash.WriteFpn(0xFE500418, 6, fpn, 0);
            flash.WriteFpn(0xFE500529, 9, fpn.Reverse().ToArray(), 77);
            flash.Reset();

            // Block 6 is read with the five-argument GetFPN and block 9 with the three-argument
            // one; each must come back as written.
            Assert.Equal(fpn, flash.GetFPN(1, 1, new[] { 6 }, 3, 2500)[0, 0]);
            Assert.Equal(0x418u, flash.GetFPNInfo(1, new[] { 6 })[0].Format);
            Assert.Equal(fpn.Reverse().ToArray(), flash.GetFPN(1, new[] { 9 }, 2500)[0, 0]);
            Assert.Equal(0x529u, flash.GetFPNInfo(1, new[] { 9 })[0].Format);
            // The last WriteFpn argument, 77, is expected as a 16-bit value at byte 8 of the
            // header block.
            Assert.Equal(77, BitConverter.ToInt16(camera.FlashRead(9, null), 8));
        }

        [Fact]
        public void FpnNewLayout()
        {
            HdCamFlash flash = camera.Flash;
            // 400 values fit in the header block, 1016 end on the second block's end, and 1200
            // need a third block.
            byte[] data = null;
            foreach (int size in new[] { 400, 1016, 1200 })
            {
                data = Pattern(size * 2, 5);
                // The header is the magic, two temperatures and sensor id 7; the first 1008 data
                // bytes then fill the rest of the 1024-byte block.
                camera.FlashWrite(12, Block(0xFE500545, 20.5f, 40.5f, 7, data.Take(1008).ToArray()), null);
                // The rest follows in 1024-byte pieces from block 13: 1200 values are 2400 bytes,
                // so 1008 go in block 12, 1024 in block 13 and 368 in block 14.
                for (int at = 1008, block = 13; at < data.Length; at += 1024, block++)
                    camera.FlashWrite(block, Block(data.Skip(at).Take(1024).ToArray()), null);
                flash.Reset();

                // The block count is 2 * size + 16 bytes rounded up to whole 1024s: 400 gives 1,
                // 1016 gives exactly 2048 bytes and so 2, and 1200 gives 3.
                byte[,][] fpn = flash.GetFPN(1, 2, new[] { 12 }, (size * 2 + 16 + 1023) / 1024, size);
                Assert.Equal(Bank(data, 0), fpn[0, 0]);
                Assert.Equal(Bank(data, 1), fpn[0, 1]);
            }
            PerPixelCalibrationInfo info = flash.GetFPNInfo(1, new[] { 12 })[0];
            Assert.Equal(new object[] { 0x545u, 7, 20.5, 40.5 }, new object[] { info.Format, info.SensorId, info.Temperature[0], info.Temperature[1] });

            // UpdateFpn with nothing cached but what it reads itself.
            byte[] bank1 = Pattern(1200, 9);
            flash.Reset();
            flash.UpdateFpn(1, new[] { 12 }, 3, 1200, 0, 1, bank1, 30.5f);
            flash.Reset();
            byte[,][] updated = flash.GetFPN(1, 2, new[] { 12 }, 3, 1200);
            Assert.Equal(bank1, updated[0, 1]);
            // Only bank 1 and the second temperature are expected to change; bank 0 must survive
            // from the last loop pass.
            Assert.Equal(Bank(data, 0), updated[0, 0]);
            Assert.Equal(30.5, flash.GetFPNInfo(1, new[] { 12 })[0].Temperature[1]);
        }

        [Fact]
        public void FpnRefusals()
        {
            HdCamFlash flash = camera.Flash;
            camera.FlashWrite(16, Block(0x12345678u), null);
            camera.FlashWrite(17, Block(0xFE500123u), null);
            camera.FlashWrite(18, Block(0xFE500529u), null);
            camera.FlashWrite(19, Block(0xFE500418u), null);
            camera.FlashWrite(20, Block(0xFFFFFFFFu), null);
            camera.FlashWrite(21, Block(0xFE500545u, 0f, 0f, 0, new byte[801]), null);
            flash.Reset();

            Assert.Equal("Flash block 16 has a bad calibration magic number 0x12345678.",
                Assert.Throws<Exception>(() => flash.GetFPN(1, new[] { 16 }, 100)).Message);
            Assert.Equal("Flash block 16 has a bad calibration magic number 0x12345678.",
                Assert.Throws<Exception>(() => flash.GetFPNInfo(1, new[] { 16 })).Message);
            Assert.StartsWith("Unsupported calibration format in block 17: 0x123.",
                Assert.Throws<Exception>(() => flash.GetFPN(1, new[] { 17 }, 100)).Message);
            Assert.StartsWith("Unsupported calibration format in block 17: 0x123.",
                Assert.Throws<Exception>(() => flash.GetFPNInfo(1, new[] { 17 })).Message);
            // A 0x529 header is expected to span one block, so naming three is refused.
            Assert.Equal("Calibration needs 1 flash blocks but 3 were given.",
                Assert.Throws<Exception>(() => flash.GetFPN(1, 1, new[] { 18 }, 3, 100)).Message);
            Assert.Equal("Calibration block 18 (type 0x529) does not match block 19 (type 0x418).",
                Assert.Throws<Exception>(() => flash.GetFPN(1, new[] { 18, 19 }, 100)).Message);
            Assert.Equal("Calibration holds 1 banks but 2 were expected.",
                Assert.Throws<Exception>(() => flash.GetFPN(1, 2, new[] { 18 }, 1, 100)).Message);
            Assert.Equal("Flash block 20 is erased and holds no calibration.",
                Assert.Throws<Exception>(() => flash.GetFPN(1, new[] { 20 }, 100)).Message);
            // Block 21 holds 801 zero bytes after its header; the test expects the byte that
            // follows 400 values' 800 bytes, a 0, to be rejected.
            Assert.Equal(Strings.CorruptCalibrationData + 0,
                Assert.Throws<Exception>(() => flash.GetFPN(1, new[] { 21 }, 400)).Message);
            // UpdateFpn is expected to refuse the 0x529 layout with NotImplementedException.
            Assert.Throws<NotImplementedException>(() => flash.UpdateFpn(1, new[] { 18 }, 1, 100, 0, 0, new byte[100], 1));
        }

        [Fact]
        public void PixelMap()
        {
            const int mapSize = 128;
            // Three 128-byte maps share block 24. The first map's pairs 5, 7 and 9, 1 are expected
            // back as (7, 5) and (1, 9), while the later maps' pairs keep their order.
            byte[] block = Block((ushort)0xBB11, (ushort)2, (ushort)5, (ushort)7, (ushort)9, (ushort)1);
            byte[] second = Block((ushort)0xBB13, (ushort)1, (ushort)11, (ushort)12, (ushort)3);
            // Only the first 128 bytes of each helper block are copied into its slot.
            Array.Copy(second, 0, block, mapSize, mapSize);
            byte[] third = Block((ushort)0xBB14, (ushort)1, (ushort)21, (ushort)22, (ushort)3);
            Array.Copy(third, 0, block, 2 * mapSize, mapSize);
            camera.FlashWrite(24, block, null);
            camera.Flash.Reset();

            Point[][] map = camera.Flash.GetPixelMap(3, new[] { 24 }, mapSize);
            Assert.Equal(new[] { new Point(7, 5), new Point(1, 9) }, map[0]);
            Assert.Equal(new[] { new Point(11, 12) }, map[1]);
            Assert.Equal(new[] { new Point(21, 22) }, map[2]);
            // A fourth map would start at byte 384, where the block is still erased; the test
            // expects that request to throw.
            Assert.Throws<Exception>(() => camera.Flash.GetPixelMap(4, new[] { 24 }, mapSize));
        }
    }
}
