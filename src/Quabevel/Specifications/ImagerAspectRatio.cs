/*
 * Unknown is zero and the default; the four named ratios take 1 through 4 in declaration order.
 */
namespace Quabevel.Specifications
{
	public enum ImagerAspectRatio
	{
		Unknown = 0,
		OneToOne,
		ThreeToTwo,
		FourToThree,
		SixteenToNine
	}
}
