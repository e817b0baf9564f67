/*
 * Register categories numbered from 1 (FPGA 1, I2C 2, IMAGER 3, ETHERNET 4), so a default zero
 * matches no member.
 */
namespace Quabevel
{
	public enum registerType
	{
		FPGA = 1,
		I2C,
		IMAGER,
		ETHERNET
	}
}
