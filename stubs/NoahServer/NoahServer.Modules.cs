// Stand-in for the NOAH database server (see Program.cs): the module catalog calls.
using System.Linq;
using System.Xml.Linq;
using NoahServerProxy;

namespace NoahServerStandIn
{
    public partial class NoahServer
    {
        private NoahProtocol[] m_Protocols;

        /// <summary>
        /// Reads the Protocols element: DataTypes lists "type:format" pairs.
        /// </summary>
        private static NoahProtocol[] ReadProtocols(XElement data)
        {
            return data.Element("Protocols").Elements().Select(e => new NoahProtocol {
                Code = (short)(int)e.Attribute("Code"),
                DataTypes = ((string)e.Attribute("DataTypes")).Split(',').Select(p => p.Split(':')).Select(p => new NoahDataDescr {
                    DataType = short.Parse(p[0]), DataFmtStd = short.Parse(p[1]) }).ToArray() }).ToArray();
        }

        public NoahProtocol[] GetProtocols()
        {
            return m_Protocols;
        }
    }
}
