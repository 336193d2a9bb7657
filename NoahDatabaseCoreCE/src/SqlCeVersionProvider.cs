using System.Data.SqlServerCe;
using System.IO;

using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCE
{
    internal class SqlCeVersionProvider
    {
        /// <summary>
        /// NoInlining keeps this method in its own stack frame, so it shows up by name in stack
        /// traces and profiler output.
        /// </summary>
        /// <remarks>
        /// The format of a .sdf file shows in the four bytes at offset 16; null when they name no
        /// SQL Server Compact version.
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetDatabaseVersion(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                stream.Seek(16, SeekOrigin.Begin);
                switch (reader.ReadInt32())
                {
                    case 0x73616261: return "2.0";
                    case 0x002dd714: return "3.0";
                    case 0x00357b9d: return "3.5";
                    case 0x003d0900: return "4.0";
                    default: return null;
                }
            }
        }
    }
}
