// STAND-IN: the runtime of the tool that hid this program's string table. The table
// (manifest resource 82bb33995b3c4e568f5a628cba775a44) is not in the repository and this
// project may not recover it, so this build has no decoder: every call refuses.
using System;
using System.IO;

internal static class EncryptedStreamLoader
{
    public static MemoryStream DecryptStream(Stream input)
    {
        throw new NotSupportedException("The program's string table is hidden (encrypted resource " + ResourceStrings.ManifestResourceName + ") and this build has no decoder for it.");
    }
}
