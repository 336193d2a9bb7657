/*
 * Keeps a client-side cache of one stored action. The cache holds metadata fields copied from a
 * server data object, plus public and private data byte arrays that are fetched on first use.
 * Notifications that reach HandleRequest call UpdateAction, which reloads the data object through
 * ClientRoot.DAL, applies a removal, saves local modifications and refetches the data arrays
 * whenever the object's state is not Unchanged. The readers PrivateData, PublicData, Retrieve and
 * ConvertData load from the server on demand. The Put methods write into the cached data object
 * and then add the action when its ID is still 0, or save it otherwise.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Privevex.Noah.ClientIF;
using NOAHErrorHandling;
using NoahDataObjects;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// Action (caseitem) of the NOAH client-server database.
    /// This type is designed for subtypes of which 
    /// the reference of the instance can be copied
    /// and distributed over clients.
    /// It is threadsafe.
    /// </summary>
    public class Action : BaseObject, IChainOfResponsibility, IAction
    {
        internal DateTime m_CreateDate;
        internal DateTime m_LastModifiedDate;
        internal int m_SessionID;
        internal int m_UserID;
        internal string m_UserInitials;
        internal int m_ModuleID;
        internal string m_Description;
        internal Int16 m_DeviceType;
        internal Int16 m_DataTypeCode;
        internal Int16 m_DataFmtStd;
        internal Int16 m_DataFmtExt;
        /// <summary>
        /// Cached private data. Null means not fetched yet, and GetPrivateOrPublicdata then reloads
        /// it, in the format DataFormat.INC, together with the public array.
        /// </summary>
        internal byte[] m_PrivateData;
        /// <summary>
        /// Cached public data in the format DataFormat.Client. Null means not fetched yet.
        /// UpdateAction resets it to null on every refresh.
        /// </summary>
        internal byte[] m_PublicData;
        /// <summary>
        /// Local removal flag. UpdateAction sets it when the data object is marked removed or when
        /// the server reports the action removed or missing. Only Removed(..., false) clears it.
        /// While set, it blocks lazy data loading and most notifications.
        /// </summary>
        internal Boolean m_Removed;
        internal Boolean m_Hidden;
        internal DateTime m_ActionGroup;
        /// <summary>
        /// Filled only by the two setters and by Update. SetVars and the copy constructor leave it
        /// untouched, so a freshly loaded action reports null.
        /// </summary>
        internal int[] m_ReferencedActionIDs ;

        /// <summary>
        /// The server data object that the metadata fields are copied from. It is null until a
        /// load. Put, Update and the removal methods instead create an empty one, and several
        /// methods test for null to decide whether a load is still needed.
        /// </summary>
        internal NoahDataObjects.Action m_NDOAction;
        private bool UpdateActionWhenUpdateRefIds;

        /// <summary>
        /// The root object, Global.g_Root.
        /// </summary>
        private static ClientRoot ClientRoot { get { return Global.g_Root; } }

        /// <summary>
        /// This method is for log purposes only.
        /// </summary>
        /// <param name="Blancs">Tabs.</param>
        public void Log(string Blancs)
        {
            // Reads the fields directly instead of going through PublicData and PrivateData, so
            // logging never triggers a server fetch. Arrays that are not loaded print as
            // Util.DataToHex renders null.
            Trace.WriteLine(Blancs +
                "Action.Log: " + Description(InstanceID:0) +
                " Public Data: " + Util.DataToHex(m_PublicData) +
                " Private Data: " + Util.DataToHex(m_PrivateData));
        }

        /// <summary>
        /// Only a notification whose ID equals this action's ID has any effect. Load, NoUpdate,
        /// PurgeFromDataServer and Update are ignored once the action is locally removed, but
        /// Remove is applied even then. Add is ignored. The method always returns false, so the
        /// collection's chain keeps offering the notification to every remaining action.
        /// </summary>
        internal bool HandleRequest(Notification nt)
        {
            switch (nt.EventType)
            {
                case NCEventType.NoUpdate:
                case NCEventType.Load:
                case NCEventType.PurgeFromDataServer:
                    case NCEventType.Update:
                    if (ID(nt.InstanceId) == nt.ID && !IsRemoved(nt.InstanceId)) UpdateAction(nt.InstanceId, nt.EventType);
                    break;
                case NCEventType.Remove:
                    if (ID(nt.InstanceId) == nt.ID) UpdateAction(nt.InstanceId, nt.EventType);
                    break;
            }
            return false;
        }

        /// <summary>
        /// The explicit interface form is what the chain collection invokes, because its T is
        /// constrained to IChainOfResponsibility. It simply forwards to the internal method.
        /// </summary>
        bool IChainOfResponsibility.HandleRequest(Notification nt)
        {
            return HandleRequest(nt);
        }

        /// <summary>
        /// Copies every metadata field and keeps a reference to the data object itself. Neither
        /// data array nor m_ReferencedActionIDs is touched, so callers must clear or refill those
        /// themselves.
        /// </summary>
        private void SetVars(NoahDataObjects.Action action)
        {
            m_NDOAction = action;
            m_CreateDate=action.CreateDate;
            m_LastModifiedDate=action.LastModifiedDate;
            m_SessionID=action.SessionID;
            m_UserID=action.UserID;
            m_UserInitials=action.UserInitials;
            m_ModuleID=action.ModuleID;
            m_Description=action.Description;
            m_DeviceType=action.DeviceType;
            m_DataTypeCode = action.DataTypeCode;
            m_DataFmtStd = action.DataFmtStd;
            m_DataFmtExt = action.DataFmtExt;
            m_Removed=action.Removed;
            m_Hidden=action.Hidden;
            m_ActionGroup=action.ActionGroup;
            ReEstablishDataObjectMember();
        }

        private void ReEstablishDataObjectMember()
        {
        }

        /// <summary>
        /// Create Action without Data
        /// </summary>
        public Action()
        {
            ReEstablishDataObjectMember();
        }
        public Action(NoahDataObjects.Action action)
        {
            // The ID comes from the data object before the fields are copied, so a later
            // UpdateAction can refetch by this ID.
            SetID(InstanceID: 0, ID:action.ID);
            SetVars(action);
        }

        /// <summary>
        /// Shares the same m_NDOAction object, when loaded, but copies both data arrays;
        /// referenced IDs are not copied.
        /// </summary>
        public Action(Action action)
        {
            SetID(InstanceID: 0, ID: action.ID(InstanceID:0));
            if (action.m_NDOAction != null)
                SetVars(action.m_NDOAction);
            // Each array is copied into a new one, so later writes to one instance's arrays never
            // show in the other. The data object itself stays shared.
            if (action.m_PrivateData != null)
            {
                m_PrivateData = new byte[action.m_PrivateData.Length];
                Array.Copy(action.m_PrivateData, m_PrivateData, action.m_PrivateData.Length);
            }
            if (action.m_PublicData != null)
            {
                m_PublicData = new byte[action.m_PublicData.Length];
                Array.Copy(action.m_PublicData, m_PublicData, action.m_PublicData.Length);
            }
        }

        /// <summary>
        /// Looks up the module registered under this action's ModuleID and returns its ExeType.
        /// When no module is found it returns Undefined. ConvertData relies on this to return null
        /// for Dummy modules.
        /// </summary>
        private NoahVersionType GetNoahVersionType(int InstanceID)
        {
            if (ClientRoot.Modules.GetModule(InstanceID, ModuleID(InstanceID)) != null)
            {
                return ClientRoot.Modules.GetModule(InstanceID, ModuleID(InstanceID)).ExeType(InstanceID);
            }
            return NoahVersionType.Undefined;
        }

        /// <summary>
        /// Refreshes this action from the server after a notification and applies the event; an
        /// Update of locally modified data saves it instead. Callers pass no data, so on a refresh
        /// both caches are cleared and reloaded later on demand.
        /// </summary>
        private void UpdateAction(int InstanceID,NCEventType EventType, byte[] _PublicData=null,byte[] _PrivateData=null)
        {
            try
            {
            lock (this)
            {
                // Loaded first so the checks below have an object.
                if (m_NDOAction == null)
                {
                    SetVars(ClientRoot.DAL.GetAction(InstanceID, ID(InstanceID)));
                } 
                    // NoUpdate is turned into a concrete event. It becomes Update when the local
                    // data object holds unsaved modifications, so they get saved, and Load
                    // otherwise.
                    if (EventType == NCEventType.NoUpdate)
                    {
                        if (m_NDOAction != null && m_NDOAction.ActionData.ModelState == DataObjectModelState.Modified)
                            EventType = NCEventType.Update;
                        else
                            EventType = NCEventType.Load;
                    }

                        // Fetched again so the state below is the latest server state, unless an
                        // Update is to save the local modifications.
                        if (EventType != NCEventType.Update || m_NDOAction.ActionData.ModelState != DataObjectModelState.Modified)
                        {
                        SetVars(ClientRoot.DAL.GetAction(InstanceID,ID(InstanceID)));
                        m_PublicData = _PublicData;
                        m_PrivateData = _PrivateData;
                        }
                    // Every caller of UpdateAction in this class passes no public data, so this
                    // flag is always set to true here.
                    m_NDOAction.ActionData.UpdateMetaInfoOnly = _PublicData == null;
                    if (m_NDOAction != null)
                    {
                      // Once the data object is marked removed, whether by this event or by the
                      // server copy, the local flag is set as well. Nothing in this method clears
                      // the flag again.
                      if (EventType == NCEventType.Remove)
                      {
                        m_NDOAction.Removed = true;
                      }

                      if (m_NDOAction.Removed) m_Removed = true;
                    }
                    if (m_NDOAction != null)
                    {
                        switch (EventType)
                        {
                            // Update saves only an action that is modified and not removed. Remove
                            // saves the data object carrying its removed flag. Load, NoUpdate and
                            // PurgeFromDataServer save nothing.
                            case NCEventType.Update:
                                if (m_NDOAction.ActionData.ModelState == DataObjectModelState.Modified)
                                {
                                    if (m_NDOAction.Removed)
                                    {
                                        break;
                                    }
                                    ClientRoot.DAL.SaveAction(InstanceID, this);
                                }
                                break;
                            case NCEventType.NoUpdate:
                                break;
                            case NCEventType.Load:
                                break;
                            case NCEventType.Remove:
                              ClientRoot.DAL.SaveAction(InstanceID,m_NDOAction);
                                break;
                            case NCEventType.PurgeFromDataServer:
                                break;
                            default:
                                // Add and any other type land here; the callers pass only
                                // the listed types.
                                Trace.Assert(false);
                                break;
                        }

                    if (m_NDOAction.Removed)
                        {
                            m_NDOAction.ActionData.Dump("Action Data");
                        }//if(m_NDOAction.Removed)
                        
                        // Any state other than Unchanged refetches a clone of the server's data
                        // object and both arrays through GetPublicPrivateDataFromServer. That
                        // method throws when the server reports the data as Deleted.
                        if(m_NDOAction.ActionData.ModelState != DataObjectModelState.Unchanged)
                        {
                            GetPublicPrivateDataFromServer(InstanceID);
                        }

                        // Only Load marks the cached object clean. After Update or Remove the
                        // state is left as the save produced it.
                        if (EventType == NCEventType.Load)
                            m_NDOAction.ActionData.ModelState = DataObjectModelState.Unchanged;

                    }//if(... != null)
                }//lock
            }
            catch (NoahException exc)
            {
                Trace.WriteLine("----------------------------------------Action.UpdateAction " + exc.Message);
                //Ignore action removed and purged cases to prevent race condition
                if (exc.EC != ErrorCode.ActionHasBeenRemoved 
                    && exc.EC != ErrorCode.ActionNotExist)
                {
                    throw;
                }
                else
                {
                    // Marking the action removed makes HandleRequest skip later Load, Update and
                    // purge notifications for it. It also stops PrivateData and PublicData from
                    // fetching.
                    m_Removed = true;
                }
            }
        }

        /// <summary>
        /// This getter and the ones below ignore InstanceID and return the cached field without
        /// loading anything. Until SetVars or Update has run, they return default values.
        /// </summary>
        public DateTime CreateDate(Int32 InstanceID)
        {
            return m_CreateDate;
        }
        
        public DateTime LastModifiedDate(Int32 InstanceID)
        {
          return m_LastModifiedDate;
        }

        public Int32 SessionID(Int32 InstanceID)
        {
          return m_SessionID;
        }
        
        public Int32 UserID(Int32 InstanceID)
        {
          return m_UserID;
        }
        
        public string UserInitials(Int32 InstanceID)
        {
          return m_UserInitials;
        }
        
        public Int32 ModuleID(Int32 InstanceID)
        {
          return m_ModuleID;
        }
        
        public string Description(Int32 InstanceID)
        {
          return m_Description;
        }
        
        public Int16 DeviceType(Int32 InstanceID)
        {
            return m_DeviceType;
        }

        public Int16 DataTypeCode(Int32 InstanceID)
        {
            return m_DataTypeCode;
        }

        public Int16 DataFmtStd(Int32 InstanceID)
        {
            return m_DataFmtStd;
        }

        public Int16 DataFmtExt(Int32 InstanceID)
        {
            return m_DataFmtExt;
        }

        /// <summary>
        /// Makes three server calls: it fetches the action, replaces the cached data object's
        /// ActionData with a clone, and reads the Client and INC data into the public and private
        /// arrays. m_NDOAction must already be set, because the first line writes to it.
        /// </summary>
        private void GetPublicPrivateDataFromServer(int InstanceID)
        {
            m_NDOAction.ActionData.UpdateMetaInfoOnly = false;
            var action= ClientRoot.DAL.GetAction(InstanceID,ID(InstanceID));

            if (action.ActionData.ModelState != DataObjectModelState.Deleted)
            {
                m_NDOAction.ActionData = ((NoahDataObjects.ActionData)action.ActionData.Clone());
                m_PublicData = ClientRoot.DAL.GetActionData(InstanceID,ID(InstanceID), DataFormat.Client);
                m_PrivateData = ClientRoot.DAL.GetActionData(InstanceID,ID(InstanceID), DataFormat.INC);
            }else
            {
                throw new Exception("Data action fetching from server: Can't find data for action with ID: " + ID(InstanceID));
            }
        }


        /// <summary>
        /// Returns the cached array when present. A server fetch happens only when the array is
        /// null, the action has a nonzero ID (it exists on the server), is not removed and has a
        /// loaded data object. In every other case the possibly-null cache is returned. A fetch
        /// always refreshes both arrays, even when only one was asked for.
        /// </summary>
        private byte[] GetPrivateOrPublicdata(int InstanceID, bool GetPrivate)
        {
            byte[] data = GetPrivate ? m_PrivateData : m_PublicData;
            if (data == null
                && ID(InstanceID) != 0
                && !m_Removed && m_NDOAction!=null)
            {
                lock (this)
                {
                    if (data == null)
                    {

                        GetPublicPrivateDataFromServer(InstanceID);
                        data = GetPrivate ? m_PrivateData : m_PublicData;
                    }
                }
            }
            return data;
        }

        public byte[] PrivateData(Int32 InstanceID)
        {
            return GetPrivateOrPublicdata(InstanceID, true);
        }

        /// <summary>
        /// Stores the array both in the cache and in the data object, creating an empty data object
        /// if none is loaded. With ID 0 the action is added to the server as new; otherwise it is
        /// saved. All of this runs under the instance lock.
        /// </summary>
        public void PutPrivateData(Int32 InstanceID, Byte[] Data)
        {
            lock (this)
            {
              if (m_NDOAction == null)
              {
                m_NDOAction = new NoahDataObjects.Action();
              }
              m_PrivateData = Data;
              m_NDOAction.ActionData.SetInc(Data);
              if(ID(InstanceID)==0)
                ClientRoot.DAL.AddNewAction(InstanceID, this);
              else
                ClientRoot.DAL.SaveAction(InstanceID, this);
            }
        }

        public byte[] PublicData(Int32 InstanceID)
        {
            return GetPrivateOrPublicdata(InstanceID, false);
        }

        /// <summary>
        /// Mirrors PutPrivateData for the public array, which is written with SetClient to match
        /// the Client format it is later read back in.
        /// </summary>
        public void PutPublicData(Int32 InstanceID, Byte[] Data)
        {
            lock (this)
            {
              if (m_NDOAction == null)
              {
                m_NDOAction = new NoahDataObjects.Action();
              }
              m_PublicData = Data;
              m_NDOAction.ActionData.SetClient(Data);
              if (ID(InstanceID) == 0)
                ClientRoot.DAL.AddNewAction(InstanceID, this);
              else
                ClientRoot.DAL.SaveAction(InstanceID, this);
            }
        }

        /// <summary>
        /// Restoring an action that was never loaded loads it first, so the restore applies to the
        /// server's state. Removing needs no load and may create an empty data object. Both flags
        /// are set here, but nothing is saved to the server.
        /// </summary>
        private void Removed(Int32 InstanceID, Boolean Removed)
        {
            lock (this)
            {
                if (!Removed)
                {
                  if (m_NDOAction == null)
                  {
                    UpdateAction(InstanceID, NCEventType.Load);
                  }
                }
                if (m_NDOAction == null)
                {
                    m_NDOAction = new NoahDataObjects.Action();
                }
                m_Removed = Removed;
                m_NDOAction.ActionData.Removed = Removed;
            }
        }

        public bool IsRemoved(int InstanceID)
        {
            return m_Removed;
        }

        public void Remove(Int32 InstanceID)
        {
            Removed(InstanceID, true);
        }

        public void Restore(Int32 InstanceID)
        {
          Removed(InstanceID, false);
        }

        public bool Hidden(Int32 InstanceID)
        {
            return m_Hidden;
        }

        public DateTime ActionGroup(Int32 InstanceID)
        {
            return m_ActionGroup;
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so callers share it with this instance.
        /// </summary>
        public Int32[] ReferencedActionIDs(Int32 InstanceID)
        {
            lock (this)
            {
                return m_ReferencedActionIDs;
            }
        }

        /// <summary>
        /// Passes false for SaveOnServer, so this setter only changes the local value.
        /// </summary>
        public void ReferencedActionIDs(Int32 InstanceID, Int32[] Data)
        {
            SetReferencedActionIDsNoEvent(InstanceID,Data,false);
        }
        /// <summary>
        /// Stores the array without a lock. It saves to the server only when asked to and when the
        /// action already has an ID. A new action with ID 0 keeps the IDs locally until it is
        /// added.
        /// </summary>
        public void SetReferencedActionIDsNoEvent(Int32 InstanceID, Int32[] RefIds, bool SaveOnServer)
        {
            m_ReferencedActionIDs = RefIds;

            if (SaveOnServer && ID(InstanceID) != 0)
            {
              UpdateActionWhenUpdateRefIds = true;
              ClientRoot.DAL.SaveAction(InstanceID, this);
            }
        }

        /// <summary>
        /// Each non-null argument overwrites its cached field, and null leaves the field unchanged.
        /// For example, passing only moduleid 5 changes just m_ModuleID. The metadata fields stay
        /// in this instance only; just the data arrays reach the data object. No lock is taken and
        /// nothing is saved.
        /// </summary>
        public void Update(
            Int32 InstanceID,
            String description,
            Nullable<Int16> devicetype,
            Nullable<Int32> moduleid,
            Byte[] publicdata,
            Byte[] privatedata,
            Int32[] refactionids,
            Nullable<Int16> DataTypeCode,
            Nullable<Int16> DataFmtStd,
            Nullable<Int16> DataFmtExt,
            Nullable<Boolean> Hidden,
            Nullable<DateTime> actionGroup)
        {
            if (description != null) m_Description = description;
            if (devicetype != null) m_DeviceType = (short)devicetype;
            if (moduleid != null) m_ModuleID = (int)moduleid;
            if (publicdata != null) m_PublicData = publicdata;
            if (privatedata != null) m_PrivateData = privatedata;
            if (refactionids != null) m_ReferencedActionIDs = refactionids;
            if (DataTypeCode != null) m_DataTypeCode = (Int16)DataTypeCode;
            if (DataFmtStd != null) m_DataFmtStd = (Int16)DataFmtStd;
            if (DataFmtExt != null) m_DataFmtExt = (Int16)DataFmtExt;
            if (Hidden != null) m_Hidden = (Boolean)Hidden;
            if (actionGroup != null) m_ActionGroup = (DateTime)actionGroup;

            // A removed action is restored before the arrays are written, so an updated action is
            // never left flagged as removed.
            if (m_Removed)
                Removed(InstanceID, false);
            if (m_NDOAction == null)
                m_NDOAction = new NoahDataObjects.Action();

            if (m_PublicData != null) m_NDOAction.ActionData.SetClient(m_PublicData);
            if (m_PrivateData != null) m_NDOAction.ActionData.SetInc(m_PrivateData);
        }

        /// <summary>
        /// Purges through ClientRoot.DAL, using the ID of the instance that ClientRoot.NoahActions
        /// holds under this action's ID.
        /// </summary>
        public void Purge(Int32 InstanceID)
        {
            ClientRoot.DAL.Purge(ClientRoot.NoahActions.getObject(ID(InstanceID)).m_ID);
        }

        /// <summary>
        /// Returns the server's archived versions of this action, looked up by its ID.
        /// </summary>
        public ReadOnlyCollection<NoahDataObjects.Action> GetArchivedActions(Int32 InstanceID)
        {
            return ClientRoot.DAL.GetArchivedActions(this.ID(InstanceID));
        }

        /// <summary>
        /// Loads the action on first use and then copies every cached field out under the lock. If
        /// loading left no data object, it throws ActionNotExist. That happens, for example, when
        /// UpdateAction swallowed an ActionHasBeenRemoved error.
        /// </summary>
        public void Retrieve(Int32 InstanceID,out Int32 Id,out DateTime CreateDate,out DateTime LastModifiedDate,out Int32 SessionID,out Int32 UserID,out string UserInitials,out int ModuleID,out string Description,out Int16 DeviceType, out Int16 DataTypeCode, out Int16 DataFmtStd, out Int16 DataFmtExt, out Boolean Removed, out Boolean Hidden, out DateTime ActionGroup)
        {
          lock (this)
          {
            if (m_NDOAction == null)
            {
              UpdateAction(InstanceID, NCEventType.Load);
            }
            if (m_NDOAction != null)
            {
              Id = ID(InstanceID);
              CreateDate = m_CreateDate;
              LastModifiedDate = m_LastModifiedDate;
              SessionID = m_SessionID;
              UserID = m_UserID;
              UserInitials = m_UserInitials;
              ModuleID = m_ModuleID;
              Description = m_Description;
              DeviceType = m_DeviceType;
              DataTypeCode = m_DataTypeCode;
              DataFmtStd = m_DataFmtStd;
              DataFmtExt = m_DataFmtExt;
              Removed = m_Removed;
              Hidden = m_Hidden;
              ActionGroup = m_ActionGroup;
            }
            else
            {
              throw new NoahException(ErrorCode.ActionNotExist);
            }
          }
        }//void Retrieve

        /// <summary>
        /// Dummy modules, and actions with nothing loaded, return null. Returns the public data,
        /// converted when needed; private data is only loaded into the data object, never returned.
        /// </summary>
        public Byte[] ConvertData(Int32 InstanceID, Int16 toFormat)
        {
            lock (this)
            {
                if (GetNoahVersionType(InstanceID) == NoahVersionType.Dummy || m_NDOAction == null)
                    return null;
                else
                {
                    Byte[] matrixPublicData = null;
                    Byte[] matrixPrivateData = null;
                    // Public data is fetched here only when nothing is cached, the action is not
                    // removed and the data object is not already asking for it. A null result, or
                    // one whose first byte is 0, counts as no data.
                    if (m_PublicData == null && !m_Removed && m_NDOAction!=null && !m_NDOAction.ActionData.ClientAskForPublicData)
                    {
                        matrixPublicData = ClientRoot.DAL.GetActionData(InstanceID,ID(InstanceID), DataFormat.Client);
                        if (matrixPublicData == null || matrixPublicData[0] == 0)
                            matrixPublicData = null;
                        else
                        {
                            m_NDOAction.ActionData.SetClient(matrixPublicData);
                        }
                    }
                    // With client data already in the data object, that data is returned as it is.
                    // Otherwise it is requested from the server when the data object asks for it.
                    if (!m_NDOAction.ActionData.HasClientData())
                    {
                        if (m_NDOAction.ActionData.ClientAskForPublicData)
                        {
                            matrixPublicData = ClientRoot.DAL.GetActionData(InstanceID,ID(InstanceID), DataFormat.Client);
                            m_NDOAction.ActionData.SetClient(matrixPublicData);
                        }
                        if (matrixPublicData == null)
                        {
                            // When still nothing is found, the module's manufacturer is compared
                            // with the data's manufacturer. If they match, the raw client data is
                            // used; if not, Util.ConvertSpectrum converts it using the action's
                            // type and format codes.
                            if ((matrixPublicData = ClientRoot.Modules.GetModule(InstanceID,ModuleID(InstanceID)).ManufacturerID(InstanceID) ==
                                m_NDOAction.DataManConf.ManufacturerID ?
                                    m_NDOAction.ActionData.ClientData :
                                    Util.ConvertSpectrum(ClientRoot, InstanceID,m_NDOAction.ActionData.ClientData, m_DataTypeCode, m_DataFmtStd, m_DataFmtExt, m_NDOAction.DataManConf.ManufacturerID, m_ModuleID)) == null)
                            {
                                Trace.Assert(false);
                            }
                        }
                    }
                    else
                        matrixPublicData = m_NDOAction.ActionData.ClientData;
                    // Private data is only loaded into the data object, and only when that object
                    // asks for it. It is never part of the return value.
                    if (!m_NDOAction.ActionData.HasIncData())
                    {
                      if (m_NDOAction.ActionData.IncAskForPrivateData)
                      {
                        matrixPrivateData = ClientRoot.DAL.GetActionData(InstanceID,ID(InstanceID), DataFormat.INC);
                        m_NDOAction.ActionData.SetInc(matrixPrivateData);
                      }//if(m_NDOAction.ActionData...)
                    }//if(!m_NDOAction.ActionData...)
                        
                    return matrixPublicData;
                }//if(GetNoahVersionType(...) == NoahVersionType.Dummy)
            }//lock
        }//void ConvertData
    }//class Action
}//namespace Privevex.Noah.ClientCore
