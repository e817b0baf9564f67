/*
 * Keeps a block-by-block cache of a camera's flash memory, and decodes and encodes the calibration
 * data and pixel maps stored in it. Blocks enter the cache lazily: getFlashBlock reads a block
 * from the camera the first time it is asked for, and createFlashBlock allocates one for writing.
 * The calibration readers check a 32-bit magic number at the start of each header block and keep
 * its low 12 bits as the format type. They then follow the data into the blocks that directly
 * follow the header. Writers fill cached blocks and send each one with FlashWriteValidate, while
 * Get, Write, Reset and the file methods move the whole cache between the camera, memory and a
 * file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;

namespace Quabevel
{
    public partial class HdCamFlash
    {
        /// <summary>
        /// One entry per flash block, indexed by block number. An entry stays null until the block
        /// is read from the camera, created for writing or loaded from a file. Get and ReadFromFile
        /// return this array itself, so callers share it with the cache.
        /// </summary>
        public byte[][] FlashCache;
        /// <summary>
        /// Camera used for all flash reads, writes and commands; it stays null when the
        /// count-and-size constructor is used.
        /// </summary>
        HdCamInterface cam;

        /// <summary>
        /// Builds an empty cache without a camera. Only blocks that are already in the cache, for
        /// example from ReadFromFile, can then be used; any path that reads, writes or commands the
        /// camera needs the camera constructor.
        /// </summary>
        public HdCamFlash(int blocks, int blockSize)
        {
            InitFlashCache(blocks, blockSize);
        }

        /// <summary>
        /// Sizes the cache from the block count and block size the camera reports. The chained
        /// constructor runs first, and no block is read until it is requested.
        /// </summary>
        public HdCamFlash(HdCamInterface cam)
            : this(cam.GetFlashBlockCount(), cam.GetFlashBlockSize())
        {
            this.cam = cam;
        }

        /// <summary>
        /// Both geometry values are set only by InitFlashCache, so Reset keeps the sizes given at
        /// construction.
        /// </summary>
        private int flashBlockCount;
        public int FlashBlockCount
        {
            get
            {
                return flashBlockCount;
            }
            private set
            {
                flashBlockCount = value;
            }
        }

        private int flashBlockSize;
        public int FlashBlockSize
        {
            get
            {
                return flashBlockSize;
            }
            private set
            {
                flashBlockSize = value;
            }
        }

        /// <summary>
        /// Returns the cached block for writing and allocates a zero-filled block of FlashBlockSize
        /// bytes only if none is cached. An already cached block keeps its contents, so bytes a
        /// writer does not touch keep their old values. Nothing is read from the camera.
        /// </summary>
        protected byte[] createFlashBlock(int i)
        {
            if (FlashCache[i] == null)
                FlashCache[i] = new byte[FlashBlockSize];
            return FlashCache[i];
        }

        /// <summary>
        /// Returns the cached block and reads it from the camera on first use. Later calls return
        /// the same array, so changes made to it stay in the cache until they are written back.
        /// </summary>
        protected byte[] getFlashBlock(int i)
        {
            if (FlashCache[i] == null)
                FlashCache[i] = cam.FlashRead(i, null);
            return FlashCache[i];
        }

        /// <summary>
        /// Replaces the cache array with one whose entries are all null, which drops every cached
        /// block.
        /// </summary>
        private void InitFlashCache(int blocks, int blockSize)
        {
            FlashBlockCount = blocks;
            FlashCache = new byte[blocks][];
            FlashBlockSize = blockSize;
        }

        /// <summary>
        /// Reads the header block of each calibration set in blocks and returns info for n sets.
        /// SensorId and both temperatures stay -1 wherever the format gives no value. n must not
        /// exceed blocks.Length, because the new-format branch indexes both arrays up to n. In the
        /// new format, each of the first n headers supplies its own values; the older formats fill
        /// only entry 0.
        /// </summary>
        public PerPixelCalibrationInfo[] GetFPNInfo(int n, int[] blocks)
        {
            PerPixelCalibrationInfo[] ppci = new PerPixelCalibrationInfo[n];
            byte[][] blockData = new byte[blocks.Length][];
            uint[] blockMagicNumber = new uint[blocks.Length];

            // Initialize values:
            for (int i = 0; i < n; i++)
            {
                ppci[i].SensorId = -1;
                ppci[i].Temperature = new double[2];
                for (int j = 0; j < 2; j++)
                    ppci[i].Temperature[j] = -1;
            }

            // First, read all blocks.
            for (int m = 0; m < blocks.Length; m++)
            {
                blockData[m] = getFlashBlock(blocks[m]);

                // Get the magic number from the flash.
                // The magic number tells us the version of the calibration format
                blockMagicNumber[m] = BitConverter.ToUInt32(blockData[m], 0);

                // Do a basic check on the magic number
                if (blockMagicNumber[m] == UInt32.MaxValue)
                    throw new Exception(String.Format(Strings.ErrorBlockBeenReadException, blocks[m]));

                // Example: a stored value of 0xFE500545 passes this check because its top 12 bits
                // are 0xFE5, and the mask below leaves the type 0x545. Bits 12 to 19 belong to
                // neither part and are discarded.
                if ((blockMagicNumber[m] & 0xFFF00000) != 0xFE500000)
                    throw new Exception(String.Format(Strings.BadFpnBlockMagicNumberException, blocks[m], blockMagicNumber[m]));

                // Extract the type from the magic number
                blockMagicNumber[m] &= 0x0FFF;
            }

            if (blockMagicNumber[0] == 0x0545) // New Calibration format
            {
                // Check that the other channels use the same type of calibration.
                for (int j = 1; j < n; j++)
                    if (blockMagicNumber[j] != blockMagicNumber[0])
                        throw new Exception(String.Format(Strings.BadCalibrationSetException, blocks[0], blockMagicNumber[0], blocks[j], blockMagicNumber[j]));

                // Read Per-pixel calibration data
                for (int m = 0; m < n; m++)
                {
                    ppci[m].Format = blockMagicNumber[0];
                    // New-format header layout: the first temperature at offset 4, the second at
                    // offset 8 and the sensor id at offset 12, with data starting at offset 16.
                    ppci[m].SensorId = BitConverter.ToInt32(blockData[m], 12);
                    ppci[m].Temperature[0] = BitConverter.ToSingle(blockData[m], 4);
                    ppci[m].Temperature[1] = BitConverter.ToSingle(blockData[m], 8);
                }
            }
            else if (blockMagicNumber[0] == 0x418 || blockMagicNumber[0] == 0x529) // Old Calibration format
            {
                // In the old formats the second header's temperature, also read from offset 4,
                // becomes entry 0's second temperature and does not go into entry 1.
                ppci[0].Format = blockMagicNumber[0];
                ppci[0].Temperature[0] = BitConverter.ToSingle(blockData[0], 4);
                if (blocks.Length > 1)
                {
                    if (blockMagicNumber[0] != blockMagicNumber[1])
                        throw new Exception(String.Format(Strings.BadCalibrationSetException, blocks[0], blockMagicNumber[0], blocks[1], blockMagicNumber[1]));

                    ppci[0].Temperature[1] = BitConverter.ToSingle(blockData[1], 4);
                }
            }
            else if (blockMagicNumber[0] == 0x207) // Very old calibration format
            {
                ppci[0].Format = blockMagicNumber[0];
                // The very old format carries no temperature, so 0 replaces the -1 default for the
                // first value; the second value stays -1.
                ppci[0].Temperature[0] = 0;
            }
            else
            {
                throw new Exception(string.Format(Strings.UnsupportedCalibrationFormatException, blocks[0], blockMagicNumber[0]));
            }

            return ppci;
        }

        /// <summary>
        /// Copies all of input from index i onward, limited by the room left in output.
        /// </summary>
        private int BulkCopy(byte[] output, int j, byte[] input, int i)
        {
            return BulkCopy(output, j, input, i, input.Length - i);
        }

        /// <summary>
        /// Copies as much of count bytes from input[i] to output[j] as fits in output and as
        /// input still holds, and returns how many were copied.
        /// </summary>
        private int BulkCopy(byte[] output, int j, byte[] input, int i, int count)
        {
            // Example: count 600, a 512-byte output at j 500 and a 1000-byte input at i 16 give
            // min(600, 12, 984) = 12 bytes copied.
            int n = Math.Min(Math.Min(count, output.Length - j), input.Length - i);
            Array.Copy(input, i, output, j, n);
            return n;
        }

        // Format returned: byte[channels, banks][size]
        public byte[,][] GetFPN(int n, int nBanks, int[] blocks, int blockCount, int size)
        {
            // Decodes the FPN data whose header blocks are listed in blocks, with the layout
            // chosen by the first header's type. When blockCount and nBanks are positive, they are
            // checked against the blocks the layout needs and the banks decoded; negative values
            // skip the checks. The new format yields [set, bank] with two banks per set. The older
            // formats fill only row 0, one entry per header. For the very old format nothing is
            // decoded and fpn stays null.
            byte[,][] fpn = null;
            byte[][] blockData;
            uint[] blockMagic;

            // Read all blocks
            getMagicNumber(blocks, out blockData, out blockMagic);
            // The block count checks below divide by the configured block size, so the header's
            // length must match it. A configured size of 0 skips the comparison.
            if (FlashBlockSize > 0 && blockData[0].Length != FlashBlockSize)
                throw new Exception(String.Format(Strings.ErrorBlockSizeMismatchException, blockData[0].Length, FlashBlockSize));

            // The first block should contain the type for the rest
            if (blockMagic[0] == 0x0545) // new format!
            {
                // Check variant consistency
                for (int m = 1; m < n; m++)
                    if (blockMagic[m] != blockMagic[0])
                        throw new Exception(String.Format(Strings.BadCalibrationSetException, blocks[0], blockMagic[0], blocks[m], blockMagic[m]));

                if (blockCount > 0)
                {
                    // The new format stores 2 * size data bytes after a 16-byte header. Example:
                    // size 1000 with 512-byte blocks gives length 2016, and adding FlashBlockSize
                    // - 1 before the integer division rounds up to 4 blocks.
                    int length = size * 2 + 8 * 2;
                    int calcBlockCount = (length + FlashBlockSize - 1) / FlashBlockSize;
                    if (calcBlockCount != blockCount)
                        throw new Exception(String.Format(Strings.BlockCountMismatchErrorException, calcBlockCount, blockCount));
                }
                int calExpectBank = 2;
                // The buffer holds both banks interleaved, so it is twice size.
                int bufferLength = size * 2;
                byte[] buffer = new byte[bufferLength];

                fpn = new byte[n, calExpectBank][];
                for (int m = 0; m < n; m++)
                {
                    // Concatenate the FPN from the rest of the blocks - dims: [n, blocks, size]
                    int count = BulkCopy(buffer, 0, blockData[m], 16);
                    byte[] block = blockData[m];
                    int k = 16 + count;
                    int currentFlashBlock = blocks[m];
                    while (count < bufferLength)
                    {
                        block = getFlashBlock(++currentFlashBlock);
                        k = BulkCopy(buffer, count, block, 0, bufferLength - count);
                        count += k;
                    }
                    // block and k belong to the last block read (the header block when no
                    // continuation block was needed), so block[k] is the first byte after the
                    // copied data. That byte must still be 0xFF, the erased value. Data that ends
                    // on a block boundary has no such byte, and is not checked.
                    if (k < block.Length && block[k] != 0xFF)
                        throw new Exception(Strings.CorruptCalibrationData + block[k]);

                    fpn[m, 0] = new byte[size];
                    fpn[m, 1] = new byte[size];
                    // Unpacks 4-byte groups: the first two bytes go to bank 0 and the next two to
                    // bank 1. Example: buffer bytes 0-1 become bank 0 bytes 0-1, bytes 2-3 become
                    // bank 1 bytes 0-1, and bytes 4-5 become bank 0 bytes 2-3. UpdateFpn writes
                    // the same layout.
                    for (int q = 0; q < size; q += 2)
                    {
                        int x = 2 * q;
                        fpn[m, 1][q] = buffer[x + 2];
                        fpn[m, 1][q + 1] = buffer[x + 3];
                        fpn[m, 0][q] = buffer[x + 0];
                        fpn[m, 0][q + 1] = buffer[x + 1];
                    }
                }
            }
            else if (blockMagic[0] == 0x0529)
            {   // 0x529 = 1321
                // Only the first two headers are compared; any further headers are decoded without
                // a type check.
                if (blocks.Length > 1 && blockMagic[0] != blockMagic[1])
                        throw new Exception(String.Format(Strings.BadCalibrationSetException, blocks[0], blockMagic[0], blocks[1], blockMagic[1]));

                if (blockCount > 0)
                {
                    // This format holds size data bytes per header, and the count check allows 16
                    // bytes for the header. Example: size 600 with 256-byte blocks needs ceil(616
                    // / 256) = 3 blocks. The data itself starts at offset 12.
                    int length = size + 4 * 4;
                    int calcBlockCount = (length + FlashBlockSize - 1) / FlashBlockSize;
                    if (calcBlockCount != blockCount)
                        throw new Exception(String.Format(Strings.BlockCountMismatchErrorException, calcBlockCount, blockCount));
                }
                int nChannels = blocks.Length;

                // The second dimension is the number of headers, one decoded image per header in
                // row 0; rows 1 to n-1 stay null.
                fpn = new byte[n, nChannels][];
                for (int m = 0; m < nChannels; m++)
                {
                    // Concatenate the FPN from the rest of the blocks - dims: [n, blocks, size]
                    fpn[0, m] = new byte[size];
                    int count = BulkCopy(fpn[0, m], 0, blockData[m], 12);
                    int k = 0;
                    while (count < size)
                    {
                        // The k-th block after the header, counting from 1, supplies the next part
                        // of the data.
                        byte[] block = getFlashBlock(blocks[m] + k + 1);
                        count += BulkCopy(fpn[0, m], count, block, 0, size - count);
                        k++;
                    }
                }
            }
            else if (blockMagic[0] == 0x418) // 0x418 = 1048
            {
                if (blocks.Length > 1 && blockMagic[0] != blockMagic[1])
                        throw new Exception(String.Format(Strings.BadCalibrationSetException, blocks[0], blockMagic[0], blocks[1], blockMagic[1]));

                if (blockCount > 0)
                {
                    int length = size + 4 * 4;
                    int calcBlockCount = (length + FlashBlockSize - 1) / FlashBlockSize;
                    if (calcBlockCount != blockCount)
                        throw new Exception(String.Format(Strings.BlockCountMismatchErrorException, calcBlockCount, blockCount));
                }
                int nChannels = blocks.Length;
                fpn = new byte[n, nChannels][];
                for (int m = 0; m < nChannels; m++)
                {
                    // Concatenate the FPN from the rest of the blocks - dims: [n, blocks, size]
                    fpn[0, m] = new byte[size];
                    // Same layout as 0x529, except that data begins at offset 8, which is where
                    // WriteFpn puts it for this type.
                    int count = BulkCopy(fpn[0, m], 0, blockData[m], 8);
                    byte[] block;
                    for (int k = 0; count < size; k++)
                    {
                        block = getFlashBlock(blocks[m] + k + 1);
                        count += BulkCopy(fpn[0, m], count, block, 0, size - count);
                    }
                }
            }
            else if (blockMagic[0] == 0x0207)   // VERY OLD format - no temperatures:
            {
            }
            else
            {
                throw new Exception(String.Format(Strings.UnsupportedCalibrationFormatException, blocks[0], blockMagic[0]));
            }

            if (nBanks > 0)
            {
                // The new format always gives 2 banks here; the older formats give blocks.Length.
                if (fpn.GetLength(1) != nBanks)
                    throw new Exception(String.Format(Strings.NumCalibrationImagersMismatchErrorException, fpn.GetLength(1), nBanks));
            }
            return fpn;
        }

        public byte[,][] GetFPN(int n, int[] blocks, int size)
        {
            // Decodes with both the block count check and the bank count check turned off.
            return GetFPN(n, -1, blocks, -1, size);
        }

        public void WriteFpn(uint magic, int block, byte[] fpn, byte mean)
        {
            // Writes one header's data from block onward in the layout GetFPN reads for 0x418 and
            // 0x529; any other type returns without writing. The full magic fills bytes 0-3.
            // Blocks come from createFlashBlock, so they keep any cached contents, and each is
            // sent once full or once the data ends. Example: 600 bytes of 0x418 data with 256-byte
            // blocks put 248 bytes in the header block, 256 in the next and 96 in the third.
            uint magicType = magic & 0x0FFF;
            if (magicType == 0x0418) // 1048
            {
                byte[] blockData = createFlashBlock(block);
                BulkCopy(blockData, 0, BitConverter.GetBytes(magic), 0);
                int j = 8;
                int i = 0;
                byte[] element = blockData;
                while (i < fpn.Length)
                {
                    if (j >= FlashBlockSize)
                    {
                        // Make a new block buffer
                        element = createFlashBlock(++block);
                        j = 0;
                    }
                    int count = BulkCopy(element, j, fpn, i);
                    i += count;
                    j += count;
                    // A partly filled last block keeps its remaining bytes as they were in the
                    // cache.
                    if (j == FlashBlockSize || i == fpn.Length)
                        cam.FlashWriteValidate(block, element, null);
                }
            }
            else if (magicType == 0x529) //1321
            {
                byte[] blockData = createFlashBlock(block);
                BulkCopy(blockData, 0, BitConverter.GetBytes(magic), 0);
                // The byte mean is widened to a short, so it fills offsets 8 and 9, and data
                // starts after it at 12.
                BulkCopy(blockData, 8, BitConverter.GetBytes((short)mean), 0);
                int j = 12;
                int i = 0;
                byte[] element = blockData;
                while (i < fpn.Length)
                {
                    if (j >= FlashBlockSize)
                    {
                        // Make a new block buffer
                        element = createFlashBlock(++block);
                        j = 0;
                    }
                    int count = BulkCopy(element, j, fpn, i);
                    i += count;
                    j += count;
                    if (j == FlashBlockSize || i == fpn.Length)
                        cam.FlashWriteValidate(block, element, null);
                }
            }
            else
                return;
        }


        /// <summary>
        /// Get the block data and magic number for all blocks passed in.
        /// </summary>
        public void getMagicNumber(int[] blocks, out byte[][] blockData, out uint[] blockMagicNumber)
        {
            // Applies the same checks as GetFPNInfo: an all-ones first word throws, as does any
            // top 12 bits other than 0xFE5. The type returned is the low 12 bits.
            blockData = new byte[blocks.Length][];
            blockMagicNumber = new uint[blocks.Length];
            for (int i = 0; i < blocks.Length; i++)
            {
                // Get the magic number from the flash.
                // The magic number tells us the version of the calibration format
                blockData[i] = getFlashBlock(blocks[i]);
                blockMagicNumber[i] = BitConverter.ToUInt32(blockData[i], 0);
                 
                // Do a basic check on the magic number
                if (blockMagicNumber[i] == UInt32.MaxValue)
                    throw new Exception(String.Format(Strings.ErrorBlockBeenReadException, blocks[i]));

                if ((blockMagicNumber[i] & 0xFFF00000) != 0xFE500000)
                    throw new Exception(String.Format(Strings.BadFpnBlockMagicNumberException, blocks[i], blockMagicNumber[i]));

                // Extract the type from the magic number
                blockMagicNumber[i] &= 0x0FFF;
            }
        }

        /// <summary>
        /// Replaces one bank of one new-format set in place. tempIndex 0 updates the first
        /// temperature and bank 0; tempIndex 1 updates the second temperature and bank 1. The other
        /// bank's bytes are kept from the cached blocks. fpn holds one bank as two bytes per 4-byte
        /// group. It goes into blockCount consecutive blocks starting at blocks[imagerIndex], each
        /// sent with FlashWriteValidate. Other types throw after the checks.
        /// </summary>
        public void UpdateFpn(int n, int[] blocks, int blockCount, int size, int imagerIndex, int tempIndex, byte[] fpn, float temperature)
        {
            // Get the important info from the old calibration block(s)
            byte[][] blockData;
            uint[] blockMagic;

            // Read all blocks
            getMagicNumber(blocks, out blockData, out blockMagic);
            if (FlashBlockSize > 0 && blockData[0].Length != FlashBlockSize)
                throw new Exception(String.Format(Strings.ErrorBlockSizeMismatchException, blockData[0].Length, FlashBlockSize));

            // The first magic number should be the same type for the rest
            if (blockMagic[imagerIndex] != blockMagic[0])
                throw new Exception(String.Format(Strings.BadCalibrationSetException, blocks[0], blockMagic[0], blocks[imagerIndex], blockMagic[imagerIndex]));

            // Check block count
            if (blockCount > 0)
            {
                // This check uses the new-format size, 16 header bytes plus 2 * size data bytes,
                // and runs before the type is tested. A blockCount of 0 or less also makes the
                // write loop below run zero times, so the new temperature is then set only in the
                // cache.
                int length = size * 2 + 8 * 2;
                int calcBlockCount = (length + FlashBlockSize - 1) / FlashBlockSize;
                if (calcBlockCount != blockCount)
                    throw new Exception(String.Format(Strings.BlockCountMismatchErrorException, calcBlockCount, blockCount));
            }

            if (blockMagic[0] == 0x0545) // new format!
            {
                // Write over the Temperature
                int imager = blocks[imagerIndex];
                int baseBlock = 0;
                int k = 16;
                byte[] temperatureBytes = BitConverter.GetBytes(temperature);
                // getMagicNumber has already cached the header block, so the temperature is
                // patched in memory and reaches flash with the first block write.
                if (tempIndex == 0)
                    Array.Copy(temperatureBytes, 0, FlashCache[imager], 4, 4);
                else
                    Array.Copy(temperatureBytes, 0, FlashCache[imager], 8, 4);

                // Save the calibration to flash.
                for (int blockToUpdate = 0; blockToUpdate < blockCount; blockToUpdate++)
                {
                    getFlashBlock(imager + blockToUpdate);
                    // Walks 4-byte groups from offset 16 in the header block and from offset 0 in
                    // later ones, because k is reset after the first block. Example with tempIndex
                    // 1: the group at offset 16 receives fpn[0] and fpn[1] at offsets 18 and 19.
                    for (int j = k; j < FlashCache[imager + blockToUpdate].Length; j += 4)
                    {
                        // Once fpn is used up, the rest of the block stays as cached, and the
                        // block is still written.
                        if (baseBlock >= fpn.Length)
                        {
                            break;
                        } 
                        if (tempIndex == 0)
                        {
                            FlashCache[imager + blockToUpdate][j] = fpn[baseBlock++];
                            FlashCache[imager + blockToUpdate][(j + 1)] = fpn[baseBlock++];
                        }
                        else if (tempIndex == 1)
                        {
                            FlashCache[imager + blockToUpdate][(j + 2)] = fpn[baseBlock++];
                            FlashCache[imager + blockToUpdate][(j + 3)] = fpn[baseBlock++];
                        }
                    }
                    cam.FlashWriteValidate(imager + blockToUpdate, FlashCache[imager + blockToUpdate], null);
                    k = 0;
                }
            }

            else
                throw new NotImplementedException(Strings.UnsupportedCalibrationFormatException + blockMagic[0] + Strings.CalibrationMagicNumberException);
        }

        #region Camera Pixel Map

        // blocks is a list of flash sectors where the pixel_map is stored
        // returns pixel clusters in the format: [n][loc]
        public Point[][] GetPixelMap(int n, int[] blocks, int mapSize)
        {
            // Decodes n pixel maps that all lie in the single block blocks[0], with map i starting
            // at byte i * mapSize. Each map starts with a 16-bit magic and a 16-bit cluster count,
            // followed by that many entries whose size depends on the magic. mapSize and the
            // counts must keep every entry inside that one block. The result holds one point array
            // per map, in stored order.
            Point[][] pm = new Point[n][];
            // Read from the cache in flash.
            byte[] blockData = getFlashBlock(blocks[0]);

            for (int i = 0; i < n; i++)
            {
                int start = i * mapSize;
                // Extract the magic number - the magic number tells us the format:
                ushort magicNumber = BitConverter.ToUInt16(blockData, start);
                ushort numClusters = BitConverter.ToUInt16(blockData, start + 2);

                List<Point> points = new List<Point>();

                // decode
                if (magicNumber == 0xBB11)
                {
                    // 0xBB11 entries are 4 bytes: the y position, then the x position.
                    int loc = start + 4;
                    for (int j = 0; j < numClusters; j++)
                    {
                        ushort startYPos = BitConverter.ToUInt16(blockData, loc);
                        ushort xpos = BitConverter.ToUInt16(blockData, loc + 2);
                        points.Add(new Point(xpos, startYPos));
                        loc += 4;
                    }
                }
                else if ((magicNumber == 0xBB13) || (magicNumber == 0xBB14))
                {
                    // 0xBB13 and 0xBB14 entries are 6 bytes: x, y and a length. Only x and y go
                    // into the point.
                    int loc = start + 4;
                    for (int j = 0; j < numClusters; j++)
                    {
                        ushort xpos = BitConverter.ToUInt16(blockData, loc);
                        ushort ypos = BitConverter.ToUInt16(blockData, (loc + 2));
                        ushort length = BitConverter.ToUInt16(blockData, (loc + 4));
                        points.Add(new Point(xpos, ypos));
                        loc = loc + 6;
                    }
                }
                else
                {
                    throw new Exception(String.Format(Strings.UnsupportedCalibrationFormatException, blocks[0], magicNumber));
                }

                pm[i] = points.ToArray();
            }

            return pm;
        }
        #endregion

        #region Camera Flash

        public byte[][] Get()
        {
            // Loads every block into the cache, reading from the camera only the blocks not yet
            // cached. Each block is checked against the configured size unless that size is 0.
            for (int i = 0; i < FlashBlockCount; i++)
            {
                byte[] b = getFlashBlock(i);
                if (FlashBlockSize > 0 && b.Length != FlashBlockSize)
                    throw new Exception(Strings.ErrorGetFlashContentException + b.Length);
            }
            return FlashCache;  // returns the reference to the cache, not a copy
        }

        public void Write()
        {
            // Writes every cache entry back without validation. Entries never loaded or created
            // are passed as null, so Get or ReadFromFile should fill the cache first.
            for (int i = 0; i < FlashBlockCount; i++)
                cam.FlashWrite(i, FlashCache[i], null);
        }

        public void Reset()
        {
            // Drops every cached block so that later reads come from the camera again; the block
            // count and size keep their current values.
            InitFlashCache(FlashBlockCount, FlashBlockSize);
        }

        public void Erase()
        {
            // Sends the erase command with the last block index. The cache is left unchanged, so
            // blocks cached before the erase no longer match flash until Reset.
            cam.ExecuteCommand(string.Format(Strings.CmdFlashErase, FlashBlockCount - 1));
        }

        public void Zero()
        {
            // One zero-filled buffer is written to every block, and the cache is not changed.
            byte[] zFlashBlock = new byte[FlashBlockSize];
            for (int b = 0; b < FlashBlockCount; b++)
                cam.FlashWrite(b, zFlashBlock, null);
        }

        private void WriteFlashFile(string cameraModelName, string fileName)
        {
            try
            {
                using (FileStream file = File.Open(fileName, FileMode.Create))
                {
                    // The file is a 256-byte header, with the signature at offset 0 and the model
                    // at offset 32, followed by every cached block in order. Its length is
                    // FlashBlockCount * FlashBlockSize + 256, the length ReadFromFile requires.
                    // Every cache entry must be filled, which WriteToFile ensures by calling Get
                    // first.
                    byte[] headerBytes = new byte[256];
                    byte[] modelBytes = Conversions.ToBytes(cameraModelName);
                    byte[] signatureBytes = Conversions.ToBytes(Strings.FlashSignature);
                    Array.Copy(modelBytes, 0, headerBytes, 32, modelBytes.Length);
                    Array.Copy(signatureBytes, headerBytes, signatureBytes.Length);
                    file.Write(headerBytes, 0, headerBytes.Length);
                    for (int j = 0; j < FlashBlockCount; j++)
                        file.Write(FlashCache[j], 0, FlashBlockSize);
                }
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception that carries only the original message.
                throw new Exception(ex.Message);
            }
        }

        public void WriteToFile(string cameraModel, string fileName)
        {
            try
            {
                Get(); // Get from cam if not cached, update cache.  Required before writing the flash
                WriteFlashFile(cameraModel, fileName);
            }
            catch (Exception ex)
            {
                // A failure from either the camera or the file is rethrown with the saving-error
                // text in front.
                throw new Exception(Strings.ErrorSavingFlashContentException + ex.Message);
            }

        }

        public byte[][] ReadFromFile(string file, string cameraModel)
        {
            using (FileStream f = File.Open(file, FileMode.Open))
            {
                FileInfo fileInfo = new FileInfo(file);
                // The length check runs before any block is read, so a file of the wrong size
                // leaves the cache untouched. Only the model field is compared afterwards; the
                // signature at offset 0 is not checked.
                if (fileInfo.Length != FlashBlockCount * FlashBlockSize + 256)
                    throw new Exception(Strings.ErrorFlashContentFileSizeMismatchException);
                byte[] headerBytes = new byte[256];
                f.Read(headerBytes, 0, headerBytes.Length);
                // The model is read from offset 32 with a length of 16 and must equal cameraModel.
                string fileModel = Conversions.ToString(headerBytes, 32, 16);
                if (fileModel != cameraModel)
                    throw new Exception(String.Format(Strings.ErrorFlashHashInvalidExModelMismatchException, fileModel, cameraModel));
                for (int i = 0; i < FlashBlockCount; i++)
                {
                    // Each block is replaced by a fresh array filled from the file. Nothing is
                    // sent to the camera here; Write does that.
                    FlashCache[i] = new byte[FlashBlockSize];
                    f.Read(FlashCache[i], 0, FlashBlockSize);
                }
            }
            return FlashCache;
        }
        #endregion
    }
}
