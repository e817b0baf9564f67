/*
 * Groups a sensor id, an unsigned format code and a double array; in a default instance the array
 * is null.
 */
namespace Quabevel
{
	public struct PerPixelCalibrationInfo
	{
		public int SensorId;

		public uint Format;

		public double[] Temperature;
	}
}
