/*
 * Declares a callback type that takes a status text and a double completion value and returns
 * nothing.
 */
namespace Quabevel
{
	public delegate void StatusUpdateDelegate(string text, double completion);
}
