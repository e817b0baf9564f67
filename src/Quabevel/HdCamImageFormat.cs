/*
 * Image formats numbered explicitly from 1, so a default zero value matches no named member.
 */
namespace Quabevel
{
	public enum HdCamImageFormat
	{
		RAW = 1,
		RGB = 2,
		BMP = 3,
		RAW16 = 4
	}
}
