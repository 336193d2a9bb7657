using System.Diagnostics;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// The log of the running-modules table.
    /// </summary>
    internal static class Caller
    {
        internal static void Log(string Text)
        {
            Trace.WriteLine(Text);
        }
    }

    internal static class Info
    {
        /// <summary>
        /// How many modules may run at the same time.
        /// </summary>
        internal const int MaximumNoOfModules = 32;
    }
}
