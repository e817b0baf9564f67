/*
 * Holds two static string-to-int dictionaries shared across the process; neither is initialized
 * here, so both start null.
 */
using System.Collections.Generic;

internal class NameIndexes
{
	internal static Dictionary<string, int> PrimaryNameIndex;

	internal static Dictionary<string, int> SecondaryNameIndex;
}
