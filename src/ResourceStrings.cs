/*
 * Loads every string from an embedded resource once, on first use, and serves them by id. The
 * resource is decrypted, then read as consecutive length-prefixed strings, each keyed by its byte
 * offset, so an id is an offset into the decrypted data.
 */
using System.Collections;
using System.IO;
using System.Reflection;

internal sealed class ResourceStrings
{
  public static string GetString(int id)
  {
    return string.Intern(StringTable.Instance.GetEntry(id));
  }
    
  public static string ManifestResourceName
  {
    get
    {
      return "82bb33995b3c4e568f5a628cba775a44";
    }
  }

  private sealed class StringTable
  {
    public static readonly StringTable Instance;
    private Hashtable strings;

    static StringTable()
    {
      Instance = new StringTable();
    }

    private StringTable()
    {
      Assembly asm = Assembly.GetExecutingAssembly();
      using (var input = asm.GetManifestResourceStream(ResourceStrings.ManifestResourceName))
      {
        using (var ms = EncryptedStreamLoader.DecryptStream(input))
        {
          long len = ms.Length;
          using (var r = new BinaryReader(ms))
          {
            strings = new Hashtable();
            while (ms.Position < len)
            {
              int p = (int)ms.Position;
              string s = r.ReadString();
              strings.Add(p, s);
            }
          }
        }
      }
    }

    /// <summary>
    /// An id that is not a string's start offset gives null here.
    /// </summary>
    public string GetEntry(int id)
    {
      return (string)strings[id];
    }
  }
}
