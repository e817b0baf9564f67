/*
 * Declares a callback type that takes one string message and returns nothing.
 */
namespace Quabevel
{
	public delegate void DebugLogDelegate(string message);
}
