using System;
using Privevex.Noah.ClientIF;

namespace NoahServerProxy
{
    /// <summary>
    /// The server calls of preferences, server information and net performance.
    /// </summary>
    public partial interface INoahServer
    {
        /// <summary>
        /// The preference stored under preferenceID, or null when none is.
        /// </summary>
        byte[] GetPreference(int preferenceID);

        /// <summary>
        /// Stores the preference; one already stored is replaced only when allowUpdate is set.
        /// Returns whether it was stored.
        /// </summary>
        bool SetPreference(int preferenceID, byte[] preference, bool allowUpdate);

        DateTime GetServerTime();

        NoahVersion GetServerVersion();

        DatabaseBlobs GetDatabaseBlobs();

        /// <summary>
        /// The name of the assembly through which the server reaches its database.
        /// </summary>
        string GetDbAssemblyName();

        /// <summary>
        /// The server's licence, or null when it has none.
        /// </summary>
        object GetLicenseInfo();

        /// <summary>
        /// Creates the named storage in the database.
        /// </summary>
        void PutNewStorage(string stgName);

        /// <summary>
        /// Makes the assembly in file the server's database interface.
        /// </summary>
        void RegisterDatabaseInterface(string file);

        /// <summary>
        /// Returns the packet it is given, for timing a round trip.
        /// </summary>
        byte[] NetPerfEcho(byte[] packet);
    }
}
