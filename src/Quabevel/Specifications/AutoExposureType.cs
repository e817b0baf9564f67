/*
 * Unknown is zero, so an unset field reads Unknown; None and Auto follow as 1 and 2.
 */
namespace Quabevel.Specifications
{
	public enum AutoExposureType
	{
		Unknown = 0,
		None,
		Auto
	}
}
