using System.IO;
using NoahDataInterfaces.DatabaseInterfacing;
using NoahDatabaseCoreCE.Common;
using System.Data.SqlServerCe;
using CommonUtilCore;


namespace NoahDatabaseCoreCE.AdvancedSearch
{
	/// <summary>
	/// Reads fixed-length fields from a search data blob; disposing this reader also closes the
	/// underlying stream.
	/// </summary>
	internal class InternBlobReader : BinaryReader
	{
        public InternBlobReader(Stream input)
            : base(input)
        {
        }

        public string ReadStringBytes(int count)
		{
            // Advances the stream by count bytes, or fewer if the stream ends first.
            byte[] bytes = ReadBytes(count);
            return string.Empty;
        }
    }
}
