namespace NoahServerProxy
{
    /// <summary>
    /// The server calls of the module catalog.
    /// </summary>
    public partial interface INoahServer
    {
        /// <summary>
        /// The protocols of the reference data, each with the data types and formats it carries.
        /// </summary>
        NoahProtocol[] GetProtocols();
    }
}
