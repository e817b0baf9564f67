/*
 * Unknown is zero and the default; the other parts take implicit values 1 through 22 in
 * declaration order, so inserting a member shifts every later value.
 */
namespace Quabevel.Specifications
{
	public enum ImagerPart
	{
		Unknown = 0,
		KAI_11000,
		Pixim_D2520,
		ICX_424,
		ICX_205,
		ICX_285,
		ICX_274,
		ICX_262,
		ICX_625,
		AS_3562,
		AS_3372,
		MT_9V022,
		KAI_16000,
		KAI_02150,
		MT_9M001,
		MT_9M131,
		MT_9D001,
		MT_9T001,
		MT_9P001,
		IMX_035,
		IMX_036,
		OV9810,
		KAI_04022
	}
}
