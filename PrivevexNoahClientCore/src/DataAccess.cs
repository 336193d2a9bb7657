using System;
using System.Collections.ObjectModel;
using NoahDataObjects;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// The action calls of the database server, as the object classes use them (ClientRoot.DAL).
    /// </summary>
    internal class DataAccess
    {
        internal NoahDataObjects.Action GetAction(int InstanceID, int ID)
        {
            return Global.g_NoahServer.GetAction(ID);
        }

        internal void SaveAction(int InstanceID, NoahDataObjects.Action action)
        {
            Global.g_NoahServer.SaveAction(action);
        }

        /// <summary>
        /// Saves the action's members with its cached data blocks; a block not loaded stays as
        /// stored.
        /// </summary>
        internal void SaveAction(int InstanceID, Action action)
        {
            Stored(action, Global.g_NoahServer.SaveAction(ToNDO(InstanceID, action)));
        }

        /// <summary>
        /// Stores the action in its session, the current one when it names none, as the current
        /// user's, and gives it the ID, dates and user the server stored.
        /// </summary>
        internal void AddNewAction(int InstanceID, Action action)
        {
            if (action.m_SessionID == 0)
                action.m_SessionID = Global.g_Root.CurrentSessionID(InstanceID);
            User user = Global.g_Root.m_CurrentUser;
            if (user != null)
            {
                action.m_UserID = user.ID(InstanceID);
                action.m_UserInitials = user.m_UserInitials;
            }
            NoahDataObjects.Action stored = Global.g_NoahServer.AddAction(ToNDO(InstanceID, action));
            action.SetID(InstanceID, stored.ID);
            action.m_CreateDate = stored.CreateDate;
            Stored(action, stored);
        }

        internal byte[] GetActionData(int InstanceID, int ID, DataFormat fmt)
        {
            return Global.g_NoahServer.GetActionData(ID, fmt);
        }

        internal void Purge(int ID)
        {
            Global.g_NoahServer.PurgeAction(ID);
        }

        internal ReadOnlyCollection<NoahDataObjects.Action> GetArchivedActions(int ID)
        {
            return Global.g_NoahServer.GetArchivedActions(ID);
        }

        /// <summary>
        /// The data object of a client action; the manufacturer is that of its module, when
        /// registered.
        /// </summary>
        private static NoahDataObjects.Action ToNDO(int InstanceID, Action a)
        {
            NoahDataObjects.Action ndo = new NoahDataObjects.Action
            {
                ID = a.ID(InstanceID), CreateDate = a.m_CreateDate, SessionID = a.m_SessionID, UserID = a.m_UserID,
                UserInitials = a.m_UserInitials, ModuleID = a.m_ModuleID, Description = a.m_Description,
                DeviceType = a.m_DeviceType, DataTypeCode = a.m_DataTypeCode, DataFmtStd = a.m_DataFmtStd,
                DataFmtExt = a.m_DataFmtExt, Removed = a.m_Removed, Hidden = a.m_Hidden, ActionGroup = a.m_ActionGroup,
                ReferencedActionIDs = a.m_ReferencedActionIDs
            };
            ndo.ActionData.ClientData = a.m_PublicData;
            ndo.ActionData.IncData = a.m_PrivateData;
            ndo.ActionData.Removed = a.m_Removed;
            Module m = Global.g_Root.Modules.GetModule(InstanceID, a.m_ModuleID);
            if (m != null)
                ndo.DataManConf.ManufacturerID = m.ManufacturerID(InstanceID);
            else if (a.m_NDOAction != null)
                ndo.DataManConf = a.m_NDOAction.DataManConf;
            return ndo;
        }

        /// <summary>
        /// The action now matches the server: its data object's blocks count as unchanged.
        /// </summary>
        private static void Stored(Action a, NoahDataObjects.Action stored)
        {
            a.m_LastModifiedDate = stored.LastModifiedDate;
            if (a.m_NDOAction == null)
                a.m_NDOAction = new NoahDataObjects.Action();
            a.m_NDOAction.DataManConf = stored.DataManConf;
            a.m_NDOAction.ActionData.ModelState = DataObjectModelState.Unchanged;
        }
    }
}
