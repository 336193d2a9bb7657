using System;
using System.Collections.Generic;
using NOAHErrorHandling;
using ClientIF = Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// The unbound-action updates of the database server: each reads the stored action, changes
    /// the members it is given and saves it, which notifies the change as the event type given.
    /// </summary>
    internal static class UnboundActionDbInterface
    {
        /// <summary>
        /// A change of the public data keeps the stored private data, and the other way round.
        /// </summary>
        internal static void UpdateUnboundAction(int InstanceID, ClientIF.NoahVersionType vt, int Id, string Description, short DeviceType, int ModuleID, byte[] PrivateData, byte[] PublicData, ClientIF.NCEventType EventType)
        {
            NoahDataObjects.UnBoundAction a = Stored(Id);
            a.Description = Description;
            a.DeviceType = DeviceType;
            a.ModuleID = ModuleID;
            if (EventType != ClientIF.NCEventType.ncChangeActionPublicData)
                a.PrivateData = PrivateData;
            if (EventType != ClientIF.NCEventType.ncChangeActionPrivateData)
                a.PublicData = PublicData;
            Global.g_NoahServer.SaveUnBoundAction(a, EventType);
        }

        internal static void UpdateUnboundAction(int InstanceID, ClientIF.NoahVersionType vt, int Id, bool Removed)
        {
            NoahDataObjects.UnBoundAction a = Stored(Id);
            a.Removed = Removed;
            Global.g_NoahServer.SaveUnBoundAction(a, Removed ? ClientIF.NCEventType.ncRemoveAction : ClientIF.NCEventType.Update);
        }

        internal static void UpdateUnboundAction(int InstanceID, ClientIF.NoahVersionType vt, int Id, int[] OldRefIds, int[] NewRefIds, ClientIF.NCEventType EventType)
        {
            NoahDataObjects.UnBoundAction a = Stored(Id);
            a.ReferencedActionIDs = NewRefIds;
            Global.g_NoahServer.SaveUnBoundAction(a, EventType);
        }

        /// <summary>
        /// Hidden and ActionGroup change only when given; the other members are taken as given.
        /// </summary>
        internal static void UpdateUnboundAction(int InstanceID, ClientIF.NoahVersionType vt, int Id, string Description, short DeviceType, int ModuleID, byte[] PrivateData, byte[] PublicData, int[] RefActionIds, short DataTypeCode, short DataFmtStd, short DataFmtExt, bool? Hidden, DateTime? ActionGroup)
        {
            NoahDataObjects.UnBoundAction a = Stored(Id);
            a.Description = Description;
            a.DeviceType = DeviceType;
            a.ModuleID = ModuleID;
            a.PrivateData = PrivateData;
            a.PublicData = PublicData;
            a.ReferencedActionIDs = RefActionIds;
            a.DataTypeCode = DataTypeCode;
            a.DataFmtStd = DataFmtStd;
            a.DataFmtExt = DataFmtExt;
            a.Hidden = Hidden ?? a.Hidden;
            a.ActionGroup = ActionGroup ?? a.ActionGroup;
            Global.g_NoahServer.SaveUnBoundAction(a, ClientIF.NCEventType.Update);
        }

        /// <summary>
        /// The server's unbound action Id with its data blocks and references; null when there is
        /// none.
        /// </summary>
        internal static NoahDataObjects.UnBoundAction GetUnboundAction(int Id)
        {
            var dict = new Dictionary<string, object>();
            Global.g_NoahServer.GetUnBoundAction(ref dict, Id, null, null);
            if (dict == null)
                return null;
            return new NoahDataObjects.UnBoundAction((int)dict["Id"], (DateTime)dict["CreateDate"], (DateTime)dict["LastModifiedDate"],
                (int)dict["UserID"], (string)dict["UserInitials"], (int)dict["ModuleID"], (string)dict["Description"],
                (short)dict["DeviceType"], (short)dict["DataTypeCode"], (short)dict["DataFmtStd"], (short)dict["DataFmtExt"],
                (byte[])dict["PrivateData"], (byte[])dict["PublicData"], (bool)dict["Removed"], (bool)dict["Hidden"],
                (DateTime)dict["ActionGroup"]) { ReferencedActionIDs = (int[])dict["ReferencedActionIDs"] };
        }

        private static NoahDataObjects.UnBoundAction Stored(int Id)
        {
            NoahDataObjects.UnBoundAction a = GetUnboundAction(Id);
            if (a == null)
                throw new NoahException(ErrorCode.ActionNotExist);
            return a;
        }
    }
}
