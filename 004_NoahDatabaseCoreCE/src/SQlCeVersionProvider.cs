using System.Data.SqlServerCe;

using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCE
{
    internal class SQlCeVersionProvider
    {
        /// <summary>
        /// NoInlining keeps this method in its own stack frame, so it shows up by name in stack
        /// traces and profiler output.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetDatabaseVersion(string path)
        {
            return null;
        }
    }
}
