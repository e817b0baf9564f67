/*
 * Unknown is zero and the default; None, X, Y and X_InvertedControl take 1 through 4.
 */
namespace Quabevel.Specifications
{
	public enum ImageMirrorType
	{
		Unknown = 0,
		None,
		X,
		Y,
		X_InvertedControl
	}
}
