/*
 * Holds a fixed table of image sensor specifications and looks entries up in it by part, by model
 * string or by buffer length. Each Imager is immutable from outside; its properties are set only
 * by constructors, and each longer constructor first calls the next shorter one before setting its
 * extra fields. All three lookups scan Specifications in order and return the first match or null,
 * so entry order decides which sensor wins when several share a value.
 */
using System.Text;
using System.Drawing;

namespace Quabevel.Specifications
{
    public class Imager
    {
        /// <summary>
        /// Shared result describing an unrecognised sensor, built with the four-argument
        /// constructor so BayerPattern is Unknown as well. It is not an element of Specifications,
        /// so none of the Get lookups ever returns this instance.
        /// </summary>
        public static Imager Unknown = new Imager(ImagerPart.Unknown, ImagerClass.Unknown, Size.Empty, ImagerShutterType.Unknown);
        /// <summary>
        /// Used when only the part is known: class, shutter and Bayer pattern become Unknown and
        /// Resolution is Size.Empty, while Model stays null and BitDepth stays 0.
        /// </summary>
        private Imager(ImagerPart p) { Part = p; Class = ImagerClass.Unknown; Resolution = Size.Empty; Shutter = ImagerShutterType.Unknown; BayerPattern = ImagerBayerPattern.Unknown; }
        /// <summary>
        /// Sets the four core properties and forces BayerPattern to Unknown; OpticalFormat,
        /// AspectRatio, BitDepth and Model keep their type defaults until a longer constructor sets
        /// them.
        /// </summary>
        private Imager(ImagerPart p, ImagerClass c, Size size, ImagerShutterType shutter) { Part = p; Class = c; Resolution = size; Shutter = shutter; BayerPattern = ImagerBayerPattern.Unknown; }
        public Imager(ImagerPart p, ImagerClass c, Size size, ImagerShutterType shutter, ImagerBayerPattern bayer) : this(p, c, size, shutter) { BayerPattern = bayer; }
        /// <summary>
        /// Adds optical format, aspect ratio and bit depth on top of the five-argument constructor,
        /// storing bits exactly as passed.
        /// </summary>
        public Imager(ImagerPart p, ImagerClass c, Size size, ImagerShutterType shutter, ImagerBayerPattern bayer, ImagerOpticalFormat opt, ImagerAspectRatio ar, int bits) : this(p, c, size, shutter, bayer) { OpticalFormat = opt; BitDepth = bits; AspectRatio = ar; }
        /// <summary>
        /// Only constructor that sets Model, so entries built through it are the only ones
        /// Get(string) can match with a non-null string.
        /// </summary>
        public Imager(ImagerPart p, string model, ImagerClass c, Size size, ImagerShutterType shutter, ImagerBayerPattern bayer, ImagerOpticalFormat opt, ImagerAspectRatio ar, int bits) : this(p, c, size, shutter, bayer, opt, ar, bits) { Model = model; }

        public ImagerPart Part { get; private set; }
        public string Model { get; private set; }
        public ImagerClass Class { get; private set; }
        public Size Resolution { get; private set; }
        public ImagerShutterType Shutter { get; private set; }
        public ImagerBayerPattern BayerPattern { get; private set; }
        public ImagerOpticalFormat OpticalFormat { get; private set; }
        public ImagerAspectRatio AspectRatio { get; private set; }
        public int BitDepth { get; private set; }

        /// <summary>
        /// Order matters to Get(int), which takes the first entry with a matching pixel count:
        /// ICX_285 shares 1392x1040 with ICX_205, and MT_9M001 and MT_9M131 share 1280x1024 with
        /// IMX_035, so those later entries are never returned by size, and KAI_02150 is returned
        /// before either AS_ entry at 1920x1080.
        /// </summary>
        public static readonly Imager[] Specifications = new Imager[] {
            new Imager(ImagerPart.KAI_11000, ImagerClass.CCD, new Size(4008, 2672), ImagerShutterType.GlobalShutter, ImagerBayerPattern.GRBG,      ImagerOpticalFormat.Film35mm,       ImagerAspectRatio.ThreeToTwo, -1),
            new Imager(ImagerPart.KAI_16000, ImagerClass.CCD, new Size(4872, 3248), ImagerShutterType.GlobalShutter, ImagerBayerPattern.GRBG,    ImagerOpticalFormat.Film35mm,       ImagerAspectRatio.ThreeToTwo, -1),
            new Imager(ImagerPart.KAI_02150, ImagerClass.CCD, new Size(1920, 1080), ImagerShutterType.GlobalShutter, ImagerBayerPattern.GRBG,     ImagerOpticalFormat.TwoThirdsInch,  ImagerAspectRatio.SixteenToNine, -1),
            new Imager(ImagerPart.KAI_04022, ImagerClass.CCD, new Size(2048, 2048), ImagerShutterType.GlobalShutter, ImagerBayerPattern.GRBG,     ImagerOpticalFormat.Unknown,        ImagerAspectRatio.OneToOne, -1),

            new Imager(ImagerPart.ICX_424, ImagerClass.CCD, new Size(640, 480), ImagerShutterType.GlobalShutter),
            new Imager(ImagerPart.ICX_205, ImagerClass.CCD, new Size(1392, 1040), ImagerShutterType.GlobalShutter),
            new Imager(ImagerPart.ICX_285, ImagerClass.CCD, new Size(1392, 1040), ImagerShutterType.GlobalShutter),
            new Imager(ImagerPart.ICX_274, ImagerClass.CCD, new Size(1616, 1216), ImagerShutterType.GlobalShutter),
            new Imager(ImagerPart.ICX_262, ImagerClass.CCD, new Size(2000, 1536), ImagerShutterType.GlobalShutter),
            new Imager(ImagerPart.ICX_625, ImagerClass.CCD, new Size(2448, 2050), ImagerShutterType.GlobalShutter, ImagerBayerPattern.Unknown, ImagerOpticalFormat.TwoThirdsInch, ImagerAspectRatio.OneToOne, -1),

            new Imager(ImagerPart.IMX_035, ImagerClass.CMOS, new Size(1280, 1024), ImagerShutterType.RollingShutter, ImagerBayerPattern.GBRG, ImagerOpticalFormat.ThirdInch, ImagerAspectRatio.FourToThree, 12),
            new Imager(ImagerPart.IMX_036, ImagerClass.CMOS, new Size(2048, 1536), ImagerShutterType.RollingShutter, ImagerBayerPattern.GBRG, ImagerOpticalFormat.TwoPointEightthInch, ImagerAspectRatio.FourToThree, 12),
            new Imager(ImagerPart.OV9810, ImagerClass.CMOS, new Size(3488, 2616), ImagerShutterType.RollingShutter, ImagerBayerPattern.BGGR, ImagerOpticalFormat.TwoPointThirdInch, ImagerAspectRatio.FourToThree, 12),
            new Imager(ImagerPart.MT_9M001, ImagerClass.CMOS, new Size(1280, 1024), ImagerShutterType.RollingShutter, ImagerBayerPattern.GRBG, ImagerOpticalFormat.HalfInch, ImagerAspectRatio.FourToThree, 10),
            new Imager(ImagerPart.MT_9D001, ImagerClass.CMOS, new Size(1600, 1200), ImagerShutterType.RollingShutter, ImagerBayerPattern.GRBG, ImagerOpticalFormat.HalfInch, ImagerAspectRatio.FourToThree, 10),
            new Imager(ImagerPart.MT_9T001, ImagerClass.CMOS, new Size(2048, 1536), ImagerShutterType.RollingShutter, ImagerBayerPattern.GRBG, ImagerOpticalFormat.HalfInch, ImagerAspectRatio.FourToThree, 10),
            new Imager(ImagerPart.MT_9P001, ImagerClass.CMOS, new Size(2592, 1944), ImagerShutterType.RollingShutter, ImagerBayerPattern.GRBG, ImagerOpticalFormat.TwoPointFivethInch, ImagerAspectRatio.FourToThree, 12),
            new Imager(ImagerPart.MT_9V022, ImagerClass.CMOS, new Size(752, 480), ImagerShutterType.GlobalShutter, ImagerBayerPattern.Unknown, ImagerOpticalFormat.ThirdInch, ImagerAspectRatio.FourToThree, 10),
            new Imager(ImagerPart.MT_9M131, ImagerClass.CMOS, new Size(1280, 1024), ImagerShutterType.RollingShutter, ImagerBayerPattern.GRBG, ImagerOpticalFormat.ThirdInch, ImagerAspectRatio.FourToThree, 10),

            new Imager(ImagerPart.Pixim_D2520),

            new Imager(ImagerPart.AS_3562, ResourceStrings.GetString(6000), ImagerClass.CMOS, new Size(1920, 1080), ImagerShutterType.RollingShutter, ImagerBayerPattern.RGGB, ImagerOpticalFormat.TwoThirdsInch, ImagerAspectRatio.SixteenToNine, 12),
            new Imager(ImagerPart.AS_3372, ResourceStrings.GetString(5417), ImagerClass.CMOS, new Size(1920, 1080), ImagerShutterType.RollingShutter, ImagerBayerPattern.RGGB, ImagerOpticalFormat.ThirdInch, ImagerAspectRatio.SixteenToNine, 12)
        };


        /// <summary>
        /// Linear scan comparing Part; returns the first entry with that part, or null when none
        /// has it.
        /// </summary>
        public static Imager Get(ImagerPart s)
        {
            foreach (Imager imager in Specifications)
                if (s == imager.Part)
                    return imager;
            return null;
        }

        /// <summary>
        /// Uses string ==, so matching is ordinal and case-sensitive. Every entry without a model
        /// has a null Model, so Get(null) returns the first entry, KAI_11000.
        /// </summary>
        public static Imager Get(string m)
        {
            foreach (Imager imager in Specifications)
                if (m == imager.Model)
                    return imager;
            return null;
        }

        /// <summary>
        /// Tests each entry against width*height and then against twice that before moving on.
        /// Example: 1310720 (1280*1024) and 2621440 both return IMX_035, and 0 returns the
        /// Pixim_D2520 entry because its Resolution is Size.Empty.
        /// </summary>
        public static Imager Get(int size)
        {
            foreach (Imager imager in Specifications)
                if (size == imager.Resolution.Height * imager.Resolution.Width)
                    return imager;
                else if (size == imager.Resolution.Height * imager.Resolution.Width * 2)
                    return imager;
            return null;
        }
    }
}
