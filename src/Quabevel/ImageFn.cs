/*
 * Accumulates pixel values into ushort sum buffers. 16-bit images are reduced to their top bits
 * through a pinned pointer, and 8-bit images are restricted to a rectangle.
 */
using System.Drawing;

namespace Quabevel
{
    public class ImageFn
    {
        /// <summary>
        /// Keeps the top leftshift bits by shifting right by 16 minus leftshift, so with leftshift
        /// 10 a pixel of 0xFFFF adds 1023. The loop walks sum.Length entries of image.
        /// </summary>
        internal unsafe static void AddShiftedNonZero(ushort[] sum, ushort* image, int leftshift)
        {
            for (uint i = 0; i < sum.Length; i++)
            {
                if (*(image + i) == 0)
                    continue;
                sum[i] += (ushort)(*(image + i) >> (16 - leftshift));
            }
        }

        /// <summary>
        /// Adds the top depth bits of every non-zero pixel of a 16-bit image to sum.
        /// </summary>
        public unsafe static void Sum(ushort[] sum, ushort[] image, int depth)
        {
            fixed (ushort* p = image)
                AddShiftedNonZero(sum, p, depth);
        }

        public static void Sum8(Rectangle roi, ushort[] sum, byte[] image, int width, int height)
        {
            int index = 0;
            for (int y = roi.Y; y < roi.Y + roi.Height; ++y)
            {
                int rowStart = width * y;
                for (int x = roi.X; x < roi.X + roi.Width; ++x)
                {
                    // Sum is packed by the ROI rather than by image position, so with roi at (2,3)
                    // pixel (2,3) lands in sum[0].
                    sum[index++] += image[rowStart + x];
                }
            }
        }
    }
}
