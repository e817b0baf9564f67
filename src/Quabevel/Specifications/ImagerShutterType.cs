/*
 * Unknown is zero and the default; RollingShutter is 1 and GlobalShutter is 2.
 */
namespace Quabevel.Specifications
{
	public enum ImagerShutterType
	{
		Unknown = 0,
		RollingShutter,
		GlobalShutter
	}
}
