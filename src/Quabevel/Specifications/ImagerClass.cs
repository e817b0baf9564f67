/*
 * Unknown is zero and the default; CMOS is 1 and CCD is 2.
 */
namespace Quabevel.Specifications
{
	public enum ImagerClass
	{
		Unknown = 0,
		CMOS,
		CCD
	}
}
