using System;
using ClientIF = Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// The unbound-action updates of the database server.
    /// </summary>
    internal static class UnboundActionDbInterface
    {
        internal static void UpdateUnboundAction(int InstanceID, ClientIF.NoahVersionType vt, int Id, string Description, short DeviceType, int ModuleID, byte[] PrivateData, byte[] PublicData, ClientIF.NCEventType EventType)
        {
            throw new NotImplementedException("C9");
        }

        internal static void UpdateUnboundAction(int InstanceID, ClientIF.NoahVersionType vt, int Id, bool Removed)
        {
            throw new NotImplementedException("C9");
        }

        internal static void UpdateUnboundAction(int InstanceID, ClientIF.NoahVersionType vt, int Id, int[] OldRefIds, int[] NewRefIds, ClientIF.NCEventType EventType)
        {
            throw new NotImplementedException("C9");
        }

        internal static void UpdateUnboundAction(int InstanceID, ClientIF.NoahVersionType vt, int Id, string Description, short DeviceType, int ModuleID, byte[] PrivateData, byte[] PublicData, int[] RefActionIds, short DataTypeCode, short DataFmtStd, short DataFmtExt, bool? Hidden, DateTime? ActionGroup)
        {
            throw new NotImplementedException("C9");
        }
    }
}
