/*
 * Reads fixed-length, NUL-padded text fields from a binary stream using Encoding.Default.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace NoahDatabaseCoreCE.AdvancedSearch
{
    class InternBlobReader : BinaryReader
    {
        public InternBlobReader(Stream s) : base(s)
        {
        }

        public string ReadStringBytes(int count)
        {
            try
            {
                Byte[] tmpBuf = ReadBytes(count);
                // Keeps only the text before the first NUL, so bytes "AB\0C" give "AB".
                return Encoding.Default.GetString(tmpBuf).Split("\0".ToCharArray())[0];
            }
            catch (Exception)
            {
            }

            // Reached only when reading or decoding throws.
            return "";
        }

    }
}
