using System;
using System.Diagnostics;

namespace Quabevel
{
    /// <summary>
    /// An exception whose message is written to the debug log when it is made.
    /// </summary>
    public class DebugLogException : Exception
    {
        public DebugLogException(string message)
            : base(message)
        {
            Debug.WriteLine(message);
        }
    }
}
