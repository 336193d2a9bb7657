// The converter interface of the action data and the built-in converter at the end of every
// converter chain.
namespace NoahDataInterfaces
{
    public interface IConvert
    {
        byte[] Convert(short dataTypeCode, short fromFormat, short toFormat, byte[] publicData);
    }
}

namespace ActionConverter
{
    /// <summary>
    /// The built-in converter: data already in the asked format is handed back as it is; any
    /// other conversion is unknown to it and gives null.
    /// </summary>
    public class ActionConverter : System.MarshalByRefObject, NoahDataInterfaces.IConvert
    {
        public byte[] Convert(short dataTypeCode, short fromFormat, short toFormat, byte[] publicData)
        {
            return fromFormat == toFormat ? publicData : null;
        }
    }
}
