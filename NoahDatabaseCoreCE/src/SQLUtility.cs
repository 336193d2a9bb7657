/*
 * Converts between database column values and CLR types and offers two small file-system helpers.
 * The GetDataAs readers turn null or DBNull into a default (zero, false, Guid.Empty, null or a
 * value the caller passes) and otherwise unbox or cast. The GetSQLData writers turn null
 * references into DBNull and keep dates within the SQL datetime range. Every member is static and
 * holds no state.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;

namespace NoahDatabaseCoreCE {
    internal class SQLUtility {
        internal static readonly DateTime MinSqlDate = new DateTime(1753, 1, 1);

        /// <summary>
        /// Midnight of 31 December minus one millisecond gives 9999-12-30 23:59:59.999.
        /// </summary>
        internal static readonly DateTime MaxSqlDate = new DateTime(9999, 12, 31).AddMilliseconds(-1);
        /// <summary>
        /// Gives the same result as GetDataAsGUID; a boxed value that is not a Guid throws
        /// InvalidCastException.
        /// </summary>
        internal static Guid GetDataAsGuid(object o) {
            return o == null || o == System.DBNull.Value ? default(Guid) : (Guid)o;
        }
        /// <summary>
        /// The as operator yields null for a non-null value that is not a byte array, so no
        /// exception is thrown.
        /// </summary>
        internal static byte[] GetDataAsByteArray(object o) {
            return o == null || o == System.DBNull.Value ? null : o as byte[];
        }

        internal static string GetDataAsString(object o) {
            return o == null || o == System.DBNull.Value ? null : o as string;
        }
        
        internal static Guid GetDataAsGUID(object o) {
            return o == null || o == System.DBNull.Value ? System.Guid.Empty : (Guid)o;
        }
        
        internal static string GetDataAsString(object o, string df) {
            return o == null || o == System.DBNull.Value ? df : o as string;
        }

        internal static int GetDataAsInt(object o, int defaultValue) {
            if (o == null || o == System.DBNull.Value) {
                return defaultValue;
            }
            else {
                // Unboxing needs the exact boxed type, so a short is unboxed first and then
                // widened; a boxed long reaches the last branch and throws InvalidCastException.
                if (o.GetType() == typeof(short))
                {
                    return (short)o;
                }
                else if (o.GetType() == typeof(decimal))
                {
                    // "G29" drops the trailing zeros of the scale, so 5.00 reads as 5; parsing
                    // throws FormatException for fractional values such as 2.5 and
                    // OverflowException beyond the int range.
                    return int.Parse(((decimal)o).ToString("G29"));
                }
                else
                {
                    return (int)o;
                }
            }
        }
        internal static int GetDataAsInt(object o) {
            return GetDataAsInt(o, 0);
        }
        internal static short GetDataAsShort(object o, short defaultValue) {
            // A boxed int throws here, because it is not widened the way GetDataAsInt handles
            // short.
            return o == null || o == System.DBNull.Value ? defaultValue : (short)o;
        }
        internal static short GetDataAsShort(object o) {
            return GetDataAsShort(o, 0);
        }
        internal static DateTime GetDataAsDateTime(object o, DateTime defaultValue) {
            return o == null || o == System.DBNull.Value ? defaultValue : (DateTime)o;
        }
        internal static DateTime GetDataAsDateTime(object o) {
            // DateTime.MinValue lies below MinSqlDate, so GetSQLData turns this default back into
            // DBNull.
            return GetDataAsDateTime(o, DateTime.MinValue);
        }
        internal static bool GetDataAsBoolean(object o) {
            return o == null || o == System.DBNull.Value ? false : (bool)o;
        }
        internal static object GetSQLData(byte[] bs) {
            return bs == null ? System.DBNull.Value : (object)bs;
        }
        internal static object GetSQLData(string s) {
            return s == null ? System.DBNull.Value : (object)s;
        }
        internal static object GetSQLData(DateTime dt) {
            // Year 1 becomes DBNull, and noon on 9999-12-31 becomes MaxSqlDate.
            return (dt < MinSqlDate) ? System.DBNull.Value : ((dt > MaxSqlDate) ? MaxSqlDate : (object)(dt));
        }

        internal static object GetSQLDataNotNull(DateTime dt) {
            // Unlike GetSQLData, low dates become MinSqlDate instead of DBNull, so the result is
            // never null.
            return (dt < MinSqlDate) ? MinSqlDate : ((dt > MaxSqlDate) ? MaxSqlDate : (object)(dt));
        }

        /// <summary>
        /// The text of a resource embedded in this assembly, or null when there is none of that name.
        /// </summary>
        internal static string GetFromResources(string resourceName) {
            using (Stream stream = typeof(SQLUtility).Assembly.GetManifestResourceStream(resourceName)) {
                if (stream == null)
                    return null;
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Free bytes on the drive (on Linux the mount) that holds the path.
        /// </summary>
        internal static double GetFreeDiskSpace(string path) {
            string fullPath = Path.GetFullPath(path);
            // The longest matching drive name wins, so for /home/x with drives "/" and "/home" it
            // picks "/home"; First throws InvalidOperationException when no drive matches.
            return DriveInfo.GetDrives()
                .Where(d => fullPath.StartsWith(d.Name, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.Name.Length)
                .First().AvailableFreeSpace;
        }

    }
}
