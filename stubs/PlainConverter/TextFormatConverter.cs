// Stand-in for an action converter of another vendor, written for this project: real converters
// are libraries that are not here. The client core loads it by the type name a converter
// registration gives ("PlainConverter.TextFormatConverter, PlainConverter", or the assembly's
// file path after the comma) and chains it in front of the built-in converter.
using System.Text;

namespace PlainConverter
{
    /// <summary>
    /// Converts text data between format 1 (UTF-8) and format 2 (UTF-16, little-endian); any
    /// other pair of formats gives null.
    /// </summary>
    public class TextFormatConverter : NoahDataInterfaces.IConvert
    {
        public byte[] Convert(short dataTypeCode, short fromFormat, short toFormat, byte[] publicData)
        {
            if (fromFormat == 1 && toFormat == 2)
                return Encoding.Unicode.GetBytes(Encoding.UTF8.GetString(publicData));
            if (fromFormat == 2 && toFormat == 1)
                return Encoding.UTF8.GetBytes(Encoding.Unicode.GetString(publicData));
            return null;
        }
    }
}
