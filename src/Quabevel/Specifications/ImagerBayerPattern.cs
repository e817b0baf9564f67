/*
 * Values are explicit: Unknown is -1 and Mono is zero, so a default field reads Mono, not Unknown.
 */
namespace Quabevel.Specifications
{
	public enum ImagerBayerPattern
	{
		Unknown = -1,
		Mono = 0,
		RGGB = 8,
		GRBG = 9,
		GBRG = 10,
		BGGR = 11
	}
}
