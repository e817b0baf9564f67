using System;
using System.Drawing;
using Quabevel.Specifications;

namespace Quabevel
{
    /// <summary>
    /// A raw multi dimentional array of data with resolution
    /// </summary>
    /// <typeparam name="T">Type of data contained</typeparam>
    public partial class RawImage<T>
    {
        /// <summary>
        /// Bit depth of data stored
        /// </summary>
        public int BitDepth = 8;

        /// <summary>
        /// Effective bit depth of data stored
        /// </summary>
        public int FirstBit = 7;
        /// <summary>
        /// Bayer pattern of raw image
        /// </summary>
        public ImagerBayerPattern BayerPattern;
        /// <summary>
        /// Resolution of image
        /// </summary>
        public Size Resolution;
        /// <summary>
        /// Raw data
        /// </summary>
        public T[] Data;

        public RawImage()
        { }

        public RawImage(Size s)
        {
            this.Resolution = s;
            this.Data = new T[s.Width * s.Height];
        }

        public RawImage(int depth, int first, ImagerBayerPattern b, Size s)
        {
            this.BitDepth = depth;
            this.FirstBit = first;
            this.Resolution = s;
            this.BayerPattern = b;
        }

        /// <summary>
        /// Gets a smaller image matching the given roi
        /// </summary>
        public RawImage<T> SubWindow(System.Drawing.Rectangle roi)
        {
            // The new frame's Data is sized to the roi; the roi must lie inside this image, or
            // rows read past the row end or the array.
            RawImage<T> newframe = new RawImage<T>(roi.Size);
            for (int sy = 0; sy < roi.Height; sy++)
            {
                int rb = (sy * roi.Width);
                // Data is stored row by row, so row y starts at y * Resolution.Width.
                int index = (sy + roi.Y) * this.Resolution.Width;
                for (int sx = 0; sx < roi.Width; sx++)
                {
                    newframe.Data[rb + sx] = this.Data[index + sx + roi.X];
                }
            }
            return newframe;
        }

        /// <summary>
        /// Gets the pixel value of the given co-ordinates
        /// </summary>
        public T GetPixel(int x, int y)
        {
            // No bounds check: an x beyond the width silently reads the next row.
            return Data[y * Resolution.Width + x];
        }

        /// <summary>
        /// Gets the pixel value of the given co-ordinates
        /// </summary>
        public T GetPixel(Point p)
        {
            return GetPixel(p.X, p.Y);
        }

        public double Mean()
        {
            return Values.Mean(this.Data);
        }

        public double FastMean()
        {
            return Values.FastMean(this.Data);
        }

        public BasicStats BasicStats()
        {
            return Values.BasicStats(this.Data);
        }

        public BasicStats BasicStats(Rectangle roi)
        {
            return Values.BasicStats(this.Data, this.Resolution, roi);
        }

        public BasicStats FastBasicStats()
        {
            return Values.FastBasicStats(this.Data);
        }

        public static void Sum(ushort[] sum, RawImage<byte> image, Rectangle roi)
        {
            // Accumulates the roi into sum packed row by row with roi.Width per row, so sum needs
            // roi.Width * roi.Height entries.
            Quabevel.ImageFn.Sum8(roi, sum, image.Data, image.Resolution.Width, image.Resolution.Height);
        }

        public static void Sum(ushort[] sum, RawImage<byte> image)
        {
            Values.Sum(sum, image.Data);
        }

        public static byte[] Divide(ushort[] sum, int n)
        {
            return Values.Divide8(sum, n);
        }

        public static void SumShifted(ushort[] sum, RawImage<ushort> image, int depth)
        {
            ImageFn.Sum(sum, image.Data, depth);
        }
    }
}
