/*
 * Unknown is zero and the default; the seven named formats take 1 through 7 in declaration order.
 */
namespace Quabevel.Specifications
{
	public enum ImagerOpticalFormat
	{
		Unknown = 0,
		Film35mm,
		TwoThirdsInch,
		HalfInch,
		TwoPointThirdInch,
		TwoPointFivethInch,
		TwoPointEightthInch,
		ThirdInch
	}
}
