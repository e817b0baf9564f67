/*
 * Computes mean and standard deviation over sample collections and 8-bit images, and does
 * per-pixel frame arithmetic for summing, averaging and subtracting frames. Boxed collections are
 * read element by element with type tests for byte and UInt16, plus int in Sum, and any other
 * element goes through an unboxing cast to double that throws unless it is a boxed double. The
 * Fast variants sample at random strides instead of visiting every element, so their results can
 * differ between calls. Variances are population values, and Sum and Subtract change the caller's
 * arrays in place.
 */
using System;
using System.Linq;
using System.Collections;
using System.Drawing;

namespace Quabevel
{
    public class Values
    {
        /// <summary>
        /// Visits index 0, then jumps ahead by a random 1 to 1999 elements per step and averages
        /// only the visited values; an empty list gives 0/0, which is NaN.
        /// </summary>
        public static double FastMean(IList v)
        {
            var rand = new Random();
            double sum = 0;
            int count = 0;
            for (int i = 0; i < v.Count; i += rand.Next(1, 2000))
            {
                object p = v[i];
                if (p is byte)
                    sum += (byte)p;
                else if (p is UInt16)
                    sum += (UInt16)p;
                else
                    sum += (double)p;
                count++;
            }
            return sum / count;
        }

        /// <summary>
        /// Same random sampling as FastMean, but also accumulates squares so one pass yields both
        /// mean and deviation.
        /// </summary>
        public static BasicStats FastBasicStats(IList v)
        {
            var stats = new BasicStats();
            var rand = new Random();
            double sum = 0, sqSum = 0;
            int count = 0;
            for (int i = 0; i < v.Count; i += rand.Next(1, 2000))
            {
                object p = v[i];
                double a;
                if (p is byte)
                    a = (byte)p;
                else if (p is UInt16)
                    a = (UInt16)p;
                else
                    a = (double)p;
                sum += a;
                sqSum = sqSum + a * a;
                count++;
            }
            stats.Mean = sum / count;
            // Population variance as mean of squares minus squared mean: samples 2 and 4 give sum
            // 6, sqSum 20, mean 3, and 20/2 − 9 = 1, so the deviation is 1.
            stats.StandardDeviation = Math.Sqrt(sqSum / count - stats.Mean * stats.Mean);
            return stats;
        }

        /// <summary>
        /// The only reader here that accepts boxed int; any other non-double element throws
        /// InvalidCastException.
        /// </summary>
        public static double Sum(IEnumerable v)
        {
            double sum = 0;
            foreach (object o in v)
            {
                if (o is byte)
                    sum += (byte)o;
                else if (o is UInt16)
                    sum += (UInt16)o;
                else if (o is int)
                    sum += (int)o;
                else
                    sum += (double)o;
            }
            return sum;
        }

        /// <summary>
        /// Divides by Count, so an empty collection yields NaN.
        /// </summary>
        public static double Mean(ICollection v)
        {
            return Sum(v) / v.Count;
        }

        /// <summary>
        /// Two-pass deviation around a supplied mean, dividing by Count rather than Count − 1.
        /// </summary>
        public static double StandardDeviation(ICollection v, double mean)
        {
            double sumOfSquares = 0;
            foreach (object element in v)
            {
                double value;
                if (element is byte)
                    value = (byte)element;
                else if (element is UInt16)
                    value = (UInt16)element;
                else
                    value = (double)element;
                sumOfSquares += Math.Pow(value - mean, 2);
            }
            return Math.Sqrt(sumOfSquares / v.Count);
        }

        public static double StandardDeviation(ICollection v)
        {
            return StandardDeviation(v, Mean(v));
        }

        public static BasicStats BasicStats(ICollection v)
        {
            BasicStats stats = new BasicStats();
            double sum = 0, sqSum = 0;
            foreach (object p in v)
            {
                double a;
                if (p is byte)
                    a = (byte)p;
                else if (p is ushort)
                    a = (ushort)p;
                else
                    a = (double)p;
                sum += a;
                sqSum = sqSum + a * a;
            }
            stats.Mean = sum / v.Count;
            stats.StandardDeviation = Math.Sqrt(sqSum / v.Count - stats.Mean * stats.Mean);
            return stats;
        }

        /// <summary>
        /// Adds a frame into a running total in place; image must be at least as long as sum. With
        /// every pixel at 255, 257 frames reach exactly 65535 and a 258th wraps around.
        /// </summary>
        public static void Sum(UInt16[] sum, byte[] image)
        { for (uint i = 0; i < sum.Length; i++) sum[i] += image[i]; }

        /// <summary>
        /// Divides each sum by the number of frames summed, giving the mean frame.
        /// </summary>
        public static byte[] Divide8(UInt16[] sum, int n)
        { byte[] image = new byte[sum.Length]; for (int i = 0; i < sum.Length; i++) image[i] = (byte)(sum[i] / n); return image; }

        /// <summary>
        /// Subtracts in place and returns the same array; a value above the pixel wraps modulo
        /// 65536, e.g. 5 − 7 gives 65534.
        /// </summary>
        public static UInt16[] Subtract(UInt16[] image, byte[] value)
        { for (int i = 0; i < image.Length; i++) image[i] -= value[i]; return image; }

        /// <summary>
        /// data is indexed [x, y], so the first dimension is the column; the rectangle is
        /// half-open, covering Left to Right−1 and Top to Bottom−1.
        /// </summary>
        public static BasicStats BasicStats(double[,] data, Rectangle r) {
            BasicStats stats = new BasicStats();
            double sum = 0, sqSum = 0;
            for (int x = r.Left; x < r.Right; x++)
                for (int y = r.Top; y < r.Bottom; y++) {
                    double p = data[x, y];
                    sum += p;
                    sqSum = sqSum + p * p;
                }
            stats.Mean = sum / (r.Width * r.Height);
            stats.StandardDeviation = Math.Sqrt(sqSum / (r.Width * r.Height) - stats.Mean * stats.Mean);
            return stats;
        }

        /// <summary>
        /// Reads a row-major 8-bit image whose row pitch is size.Width. Example: width 640 and roi
        /// at (10, 20) put the roi's first pixel at 20*640 + 10 = 12810.
        /// </summary>
        public static BasicStats BasicStats(byte[] image, Size size, Rectangle roi)
        {
            BasicStats stats = new BasicStats();
            double sum = 0, sqSum = 0;
            int count = roi.Width * roi.Height;
            for (int y = 0; y < roi.Height; y++)
            {
                int yPitch = (y + roi.Y) * size.Width;
                for (int x = 0; x < roi.Width; x++)
                {
                    byte p = image[yPitch + roi.X + x];
                    sum += p;
                    sqSum = sqSum + p * p;
                }
            }
            stats.Mean = sum / count;
            stats.StandardDeviation = Math.Sqrt(sqSum / count - stats.Mean * stats.Mean);
            return stats;
        }

        public static BasicStats BasicStats(byte[] image, Size size) { return BasicStats(image, size, new Rectangle(Point.Empty, size)); }

        public static double StandardDeviation(byte[] image, Size size, Rectangle roi) { return BasicStats(image, size, roi).StandardDeviation; }

        public static double StandardDeviation(byte[] image, Size size) { return BasicStats(image, size, new Rectangle(Point.Empty, size)).StandardDeviation; }

        /// <summary>
        /// Only a byte[] is handled: the first element decides, so an empty list throws from the
        /// indexer and any other element type throws NotImplementedException.
        /// </summary>
        public static BasicStats BasicStats(IList image, Size size, Rectangle roi)
        {
            return image[0] is byte ? BasicStats((byte[])image, size, roi) : throw new NotImplementedException();
        }
    }

    public class Values<T>
    {

    }
}
