/*
 * Unknown is zero and the default; None is 1 and HdCamEepromId is 2.
 */
namespace Quabevel.Specifications
{
	public enum ImagerIdType
	{
		Unknown = 0,
		None,
		HdCamEepromId
	}
}
