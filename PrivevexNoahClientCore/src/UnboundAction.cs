using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ClientIF = Privevex.Noah.ClientIF;
using Data = NoahDataObjects;

namespace Privevex.Noah.ClientCore
{
  /// <summary>
  /// Client-side cache of one unbound action. The getters return cached members and ignore
  /// InstanceID. Private and public data are loaded on demand, and writes go through
  /// UnboundActionDbInterface.
  /// </summary>
  public class UnBoundAction : BaseObject, ClientIF.IUnBoundAction
  {
    #region Private Members

    private DateTime m_CreateDate;
    private DateTime m_LastModifiedDate;
    private int m_UserID;
    private string m_UserInitials;
    private int m_ModuleID;
    private string m_Description;
    private short m_DeviceType;
    private short m_DataTypeCode;
    private short m_DataFmtStd;
    private short m_DataFmtExt;
    internal byte[] m_PrivateData;
    internal byte[] m_PublicData;
    private bool m_Removed;
    private bool m_Hidden;
    private DateTime m_ActionGroup;
    private int[] m_ReferencedActionIDs;
    private Data.UnBoundAction m_action;
    private bool UpdateActionWhenUpdateRefIds;

    #endregion

    #region Constructors

    /// <summary>
    /// UnBoundAction object constructor
    /// </summary>
    public UnBoundAction()
    {
    }

    /// <summary>
    /// Copies every field of the data object except the private and public byte arrays. Those stay
    /// null until GetPrivateOrPublicdata loads them, because it treats a null or empty
    /// m_PrivateData as not yet loaded.
    /// </summary>
    internal void SetVariables(Data.UnBoundAction action)
    {
      m_action = action;
      m_CreateDate = m_action.CreateDate;
      m_LastModifiedDate = m_action.LastModifiedDate;
      m_UserID = m_action.UserID;
      m_UserInitials = m_action.UserInitials;
      m_ModuleID = m_action.ModuleID;
      m_Description = m_action.Description;
      m_DeviceType = m_action.DeviceType;
      m_DataTypeCode = m_action.DataTypeCode;
      m_DataFmtStd = m_action.DataFmtStd;
      m_DataFmtExt = m_action.DataFmtExt;
      m_Removed = m_action.Removed;
      m_Hidden = m_action.Hidden;
      m_ActionGroup = m_action.ActionGroup;
      m_ReferencedActionIDs = m_action.ReferencedActionIDs;
      m_Id = m_action.Id;
    }

    /// <summary>
    /// Rebuilds m_action from the byte arrays already held here. When the server leaves the
    /// dictionary null, the defaults below are used.
    /// </summary>
    private void ReestablishDataObjectMember()
    {
      var dict = new Dictionary<string, object>();
      var Id = 0;
      var CreateDate = DateTime.MinValue;
      var LastModifiedDate = DateTime.MinValue;
      var UserID = 0;
      var UserInitials = "";
      var ModuleID = 0;
      var Description = "";
      var DeviceType = (short)0;
      var DataTypeCode = (short)256;
      var DataFmtStd = (short)22;
      var DataFmtExt = (short)0;
      var Removed = false;
      var Hidden = false;
      var ActionGroup = DateTime.MinValue;

      // The server may replace the dictionary through the ref parameter, including with null, so
      // it is checked before use.
      Global.g_NoahServer.ReestablishUnBoundAction(ref dict, m_PrivateData, m_PublicData);

      if (null != dict)
      {
        // Each cast is an unbox, so every key must be present and hold exactly the boxed type
        // named. A short field boxed as an int throws InvalidCastException, and a missing key
        // throws KeyNotFoundException.
        Id = (int)dict["Id"];
        CreateDate = (DateTime)dict["CreateDate"];
        LastModifiedDate = (DateTime)dict["LastModifiedDate"];
        UserID = (int)dict["UserID"];
        UserInitials = (string)dict["UserInitials"];
        ModuleID = (int)dict["ModuleID"];
        Description = (string)dict["Description"];
        DeviceType = (short)dict["DeviceType"];
        DataTypeCode = (short)dict["DataTypeCode"];
        DataFmtStd = (short)dict["DataFmtStd"];
        DataFmtExt = (short)dict["DataFmtExt"];
        Removed = (bool)dict["Removed"];
        Hidden = (bool)dict["Hidden"];
        ActionGroup = (DateTime)dict["ActionGroup"];
      }

      // The new data object carries the same private and public arrays that were sent to the
      // server.
      m_action = new Data.UnBoundAction(Id, CreateDate, LastModifiedDate, UserID, UserInitials, ModuleID, Description, DeviceType, DataTypeCode, DataFmtStd, DataFmtExt, m_PrivateData, m_PublicData, Removed, Hidden, ActionGroup);
      m_CreateDate = CreateDate;
      m_LastModifiedDate = LastModifiedDate;
      m_UserID = UserID;
      m_UserInitials = UserInitials;
      m_ModuleID = ModuleID;
      m_Description = Description;
      m_DeviceType = DeviceType;
      m_DataTypeCode = DataTypeCode;
      m_DataFmtStd = DataFmtStd;
      m_DataFmtExt = DataFmtExt;
      m_Removed = Removed;
      m_Hidden = Hidden;

      // m_Id and m_ReferencedActionIDs are left as they were.
      m_ActionGroup = ActionGroup;
    }

    /// <summary>
    /// UnBoundAction object constructor
    /// </summary>
    /// <param name="action">Underlying data object</param>
    public UnBoundAction(Data.UnBoundAction action)
    {
      SetVariables(action);
    }

    #endregion

    #region ConnectToServer

    private ClientIF.NoahVersionType GetNoahVersionType(int InstanceID)
    {
      return Global.g_Root.NoahVersionType(InstanceID);
    }

    /// <summary>
    /// Asks the server for this action by Id. Members change only when the reply holds a non-zero
    /// Id, and then they are copied from m_action, not from the dictionary. m_action must be set at
    /// that point.
    /// </summary>
    internal void UpdateAction(int InstanceID, ClientIF.NCEventType EventType, byte[] _PublicData, byte[] _PrivateData)
    {
      int Id = 0;
      DateTime CreateDate;
      DateTime LastModifiedDate;
      int UserID;
      string UserInitials;
      int ModuleID;
      string Description;
      short DeviceType;
      short DataTypeCode;
      short DataFmtStd;
      short DataFmtExt;
      byte[] PrivateData;
      byte[] PublicData;
      bool Removed;
      bool Hidden;
      DateTime ActionGroup;
      var dict = new Dictionary<string, object>();

      Global.g_NoahServer.GetUnBoundAction(ref dict, this.Id, _PrivateData, _PublicData);

      if (null != dict)
      {
        Id = (int)dict["Id"];
      }

      // A null dictionary or an Id of 0 leaves every member unchanged.
      if (Id != 0)
      {
        m_action.GetData(out Id, out CreateDate, out LastModifiedDate, out UserID, out UserInitials,
        out ModuleID, out Description, out DeviceType, out DataTypeCode,
        out DataFmtStd, out DataFmtExt, out PrivateData, out PublicData, out Removed, out Hidden, out ActionGroup);

        m_CreateDate = CreateDate;
        m_LastModifiedDate = LastModifiedDate;
        m_UserID = UserID;
        m_UserInitials = UserInitials;
        m_ModuleID = ModuleID;
        m_Description = Description;
        m_DeviceType = DeviceType;
        m_DataTypeCode = DataTypeCode;
        m_DataFmtStd = DataFmtStd;
        m_DataFmtExt = DataFmtExt;
        m_PrivateData = PrivateData;
        m_PublicData = PublicData;
        m_Removed = Removed;
        m_Hidden = Hidden;
        m_ActionGroup = ActionGroup;
      }
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets the date the unbound action was created
    /// </summary>
    public System.DateTime CreateDate(int InstanceID)
    {
      // Like the getters below, this returns the cached value without a server call.
      return m_CreateDate;
    }

    /// <summary>
    /// Gets the last modified date of the unbound action
    /// </summary>
    public System.DateTime LastModifiedDate(int InstanceID)
    {
      return m_LastModifiedDate;
    }

    /// <summary>
    /// Gets the UserID for User who created the unbound action
    /// </summary>
    public int UserID(int InstanceID)
    {
      return m_UserID;
    }

    /// <summary>
    /// Gets the Initials of the User who created the unbound action
    /// </summary>
    public string UserInitials(int InstanceID)
    {
      return m_UserInitials;
    }

    /// <summary>
    /// Gets the module Id to which the unbound action belongs.
    /// </summary>
    public int ModuleID(int InstanceID)
    {
      return m_ModuleID;
    }

    /// <summary>
    /// Gets the description of the unbound action.
    /// </summary>
    public string Description(int InstanceID)
    {
      return m_Description;
    }

    /// <summary>
    /// Get type of device/application to which the unbound belongs.	  
    /// </summary>
    public short DeviceType(int InstanceID)
    {
      return m_DeviceType;
    }

    /// <summary>
    /// Get data, type code of the device/application from where the unbound action is created.
    /// </summary>
    public short DataTypeCode(int InstanceID)
    {
      return m_DataTypeCode;
    }

    /// <summary>
    /// Get data format(standard) of the device/application from where the unbound action is created.
    /// </summary>
    public short DataFmtStd(int InstanceID)
    {
      return m_DataFmtStd;
    }

    /// <summary>
    /// Get data format(extended) of the device/application from where the unbound action is created.
    /// </summary>
    public short DataFmtExt(int InstanceID)
    {
      return m_DataFmtExt;
    }

    #endregion

    #region Getting and Putting Private and Public Data

    /// <summary>
    /// The patient lock is keyed by instance and action Id. The finally block releases it even when
    /// the refresh throws.
    /// </summary>
    private void GetPublicPrivateDataFromServer(int InstanceID)
    {
      Global.g_LockPatient.Lock(InstanceID, m_Id);
      try
      {
        Global.g_Root.UpdateUnBoundActionFromServer(InstanceID, m_Id, true);
      }
      finally
      {
        Global.g_LockPatient.Unlock(InstanceID, m_Id);
      }
    }

    /// <summary>
    /// Only m_PrivateData decides whether data counts as loaded, so an empty public array alone
    /// does not trigger the first branch.
    /// </summary>
    private byte[] GetPrivateOrPublicdata(int InstanceID, bool GetPrivate)
    {
      if ((null == m_PrivateData) || (0 == m_PrivateData.Length))
      {
        if (!String.IsNullOrEmpty(m_Description))
        {
          // A first refresh is tried when a description exists. If it fills m_PrivateData, the
          // method returns at once without a further server fetch.
          UpdateReferencedIDsFromServer(InstanceID, ClientIF.NCEventType.ncChangeActionRef);
        }
        if ((null != m_PrivateData) && (m_PrivateData.Length > 0))
          return GetPrivate ? m_PrivateData : m_PublicData;

        // This is the fallback refresh. ncChangeActionRef is passed so UpdateObject does not set
        // the removed flag.
        UpdateObject(InstanceID, ClientIF.NCEventType.ncChangeActionRef);
      }

      // This is reached both when data was already cached and after the fallback refresh. The
      // server is therefore queried on every call made with non-empty private data.
      GetPublicPrivateDataFromServer(InstanceID);

      return GetPrivate ? m_PrivateData : m_PublicData;
    }

    /// <summary>
    /// Get the private data of the unbound action
    /// </summary>
    /// <returns>
    /// An array of bytes representing the private data. See the documentation of "Noah Named Actions"
    /// for a description of the Noah data formats. 
    /// The raw data is stored in the server.  The private and public data of an action are combined in NOAH 
    /// as specified in "Noah Named Actions".  To store private data in NOAH, use
    /// the putPrivateData() method.
    /// </returns>
    /// <remarks>If the raw unbound action data has been removed, NOAH 
    /// reestablishes this data, or less.</remarks>
    public byte[] PrivateData(int InstanceID)
    {
      return GetPrivateOrPublicdata(InstanceID, true);
    }

    /// <summary>
    /// Put private data on the unbound Action
    /// </summary>
    /// <param name="Data">Private patient data to be associated with this Action </param>
    /// <remarks>The private and public data of an action are combined in NOAH 
    /// as specified in "Noah Named Actions". The total combined data size may
    /// not exceed 1 GB.</remarks>
    public void PutPrivateData(int InstanceID, byte[] Data)
    {
      // Reference equality also covers both arrays being null.
      if (m_PrivateData == Data)
        return;
      // Content is compared only when both arrays are non-null and of equal length. For example,
      // {1,2} against {1,2} returns without a write, while {1,2} against {1,2,3}, or null against
      // {1}, is written.
      if ((null != m_PrivateData) && (null != Data))
      {
        var same = true;
        if (m_PrivateData.Length == Data.Length)
        {
          for (var i = 0; i < m_PrivateData.Length; i++)
          {
            if (m_PrivateData[i] != Data[i])
            {
              same = false;
              break;
            }
          }
          if (same)
            return;
        }
      }
      // The cache is replaced before the server call, so a failing write still leaves the new data
      // cached.
      m_PrivateData = Data;
      // Both arrays are sent; the event type tells the server write which one changed.
      UnboundActionDbInterface.UpdateUnboundAction(InstanceID,
                              GetNoahVersionType(InstanceID), Id,
                              Description(InstanceID),
                              DeviceType(InstanceID),
                              ModuleID(InstanceID),
                              m_PrivateData, m_PublicData,
                              ClientIF.NCEventType.ncChangeActionPrivateData);
    }

    /// <summary>
    /// Get the public data of the unbound action
    /// </summary>
    /// <returns>
    /// An array of bytes representing the public data. See the documentation of "Noah Named Actions"
    /// for a description of the Noah data formats. 
    /// The raw data is stored in the server.  The private and public data of an action are combined in NOAH 
    /// as specified in "Noah Named Actions".  To store public data in NOAH, use
    /// the putPublicData() method.
    /// </returns>
    /// <remarks>If the raw unbound action data has been removed, NOAH 
    /// reestablishes this data, or less.</remarks>
    public byte[] PublicData(int InstanceID)
    {
      return GetPrivateOrPublicdata(InstanceID, false);
    }

    /// <summary>
    /// Put public data on the unbound action
    /// </summary>
    /// <param name="Data">Public patient data to be associated with this action object. </param>
    /// <remarks>The private and public data of an action are combined in NOAH 
    /// as specified in "Noah Named Actions". The total combined data size may
    /// not exceed 1 GB.</remarks>
    public void PutPublicData(int InstanceID, byte[] Data)
    {
      // Same rules as PutPrivateData: the reference check first, then a byte compare for
      // equal-length non-null arrays.
      if (m_PublicData == Data) return;

      if ((null != m_PublicData) && (null != Data) && (m_PublicData.Length == Data.Length))
      {
        var Same = true;
        for (var i = 0; i < m_PublicData.Length; i++)
        {
          if (m_PublicData[i] != Data[i])
          {
            Same = false;
            break;
          }
        }
        if (Same) return;
      }
      // The cache is replaced before the write, as in PutPrivateData.
      m_PublicData = Data;
      UnboundActionDbInterface.UpdateUnboundAction(InstanceID,
                              GetNoahVersionType(InstanceID), Id,
                              Description(InstanceID),
                              DeviceType(InstanceID),
                              ModuleID(InstanceID),
                              m_PrivateData, m_PublicData,
                              ClientIF.NCEventType.ncChangeActionPublicData);
    }

    #endregion

    /// <summary>
    /// Set removed flag
    /// </summary>
    /// <param name="InstanceID">Module instance</param>
    /// <param name="Removed">Removed flag</param>
    /// <remarks>This flag is used by modules like ImageManager, to mark actions that it wishes to remove</remarks>
    private void Removed(int InstanceID, bool Removed)
    {
      // An unchanged flag causes no server write.
      if (m_Removed == Removed) return;
      m_Removed = Removed;
      UnboundActionDbInterface.UpdateUnboundAction(InstanceID,
                              GetNoahVersionType(InstanceID),
                              Id,
                              Removed);
    }

    /// <summary>
    /// Get removed flag for this object
    /// </summary>
    /// <param name="InstanceID">Module instance</param>
    /// <returns>If flag has been set to true returns true otherwise returns false</returns>
    /// <remarks>This flag is used by modules like ImageManager to mark actions that it wishes to remove</remarks>
    public bool IsRemoved(int InstanceID)
    {
      return m_Removed;
    }

    /// <summary>
    /// Marks an archived action for removal.
    /// </summary>
    /// <param name="InstanceID">Module Instance</param>
    public void Remove(int InstanceID)
    {
      // A second call does nothing. The server removal runs before the flag is persisted.
      if (m_Removed) return;
      Global.g_NoahServer.Remove(this.Id);
      Removed(InstanceID, true);
    }

    /// <summary>
    /// Set removed flag to false
    /// </summary>
    /// <param name="InstanceID">Module Instance</param>
    public void Restore(int InstanceID)
    {
      // The order is the reverse of Remove: the flag is persisted first, then the server restore
      // runs.
      if (!m_Removed) return;
      Removed(InstanceID, false);
      Global.g_NoahServer.Restore(Id);
    }

    /// <summary>
    /// Get hidden flag for this object
    /// </summary>
    /// <param name="InstanceID">Module instance</param>
    /// <returns>If hidden to true returns true otherwise false</returns>
    /// <remarks>If the module generates internal unbound actions that can be identified by
    /// name themselves, these actions can be "hidden" by use of this flag.</remarks>
    public bool Hidden(int InstanceID)
    {
      return m_Hidden;
    }

    /// <summary>
    /// Get the action group created date
    /// </summary>
    /// <param name="InstanceID">Module instance</param>
    /// <remarks>This feature is used by the Messaging module to organize messages into conversations</remarks>
    public DateTime ActionGroup(int InstanceID)
    {
      return m_ActionGroup;
    }

    /// <summary>
    /// Get the namedaction ids of the unbounds referenced by this instance
    /// </summary>
    /// <param name="InstanceID">Module instance</param>
    /// <remarks>
    /// This method returns the ordered list of IDs of the named actions that the this unbound refers to. It is up to the module 
    /// to interpret the semantics of this list in the proper details. 
    /// The action reference list can only be set at the time the action is created. The NOAH Manager
    /// component does not update this list when other actions are deleted.
    /// </remarks>
    public int[] ReferencedActionIDs(int InstanceID)
    {
      // Fetches only when the action looks never loaded, meaning the modified date is MinValue and
      // the ID list is null. An action with a real date and a null list returns null without a
      // server call.
      if ((0 == m_LastModifiedDate.CompareTo(DateTime.MinValue) && null == m_ReferencedActionIDs))
      {
        Global.g_LockPatient.Lock(InstanceID, m_Id);
        try
        {
          Global.g_Root.UpdateUnBoundActionFromServer(InstanceID, m_Id, true);
        }
        finally
        {
          Global.g_LockPatient.Unlock(InstanceID, m_Id);
        }
      }
      return m_ReferencedActionIDs;
    }

    /// <summary>
    /// Sets the action ids of the unbounds referenced by this instance
    /// </summary>
    /// <param name="InstanceID">Module Instance</param>
    /// <param name="ReferencedActionIDs">Arrays of ints which represents namedaction ids</param>
    /// <remarks>
    /// This method allows setting the ordered list of IDs of the named actions that the this unbound refers to. It is up to the module 
    /// to interpret the semantics of this list in the proper details. 
    /// The action reference list can only be set at the time the action is created. The NOAH Manager
    /// component does not update this list when other actions are deleted.
    /// </remarks>
    public void ReferencedActionIDs(int InstanceID, int[] ReferencedActionIDs)
    {
      // The refresh runs before the comparisons, so they see whatever the refresh stored.
      UpdateReferencedIDsFromServer(InstanceID, ClientIF.NCEventType.ncChangeActionRef);
      // The same reference, including both null, causes no write.
      if (m_ReferencedActionIDs == ReferencedActionIDs) return;
      // Equal lists cause no write either; a changed list, or a change to or from null, reaches
      // the server.
      if ((null != m_ReferencedActionIDs) && (null != ReferencedActionIDs) && m_ReferencedActionIDs.SequenceEqual(ReferencedActionIDs)) return;
      // Old and new lists are both sent. The cache is assigned only after the write returns.
      UnboundActionDbInterface.UpdateUnboundAction(InstanceID, GetNoahVersionType(InstanceID), Id, m_ReferencedActionIDs, ReferencedActionIDs, ClientIF.NCEventType.ncChangeActionRef);
      m_ReferencedActionIDs = ReferencedActionIDs;
    }

    /// <summary>
    /// With SaveOnServer false, only the cache is set, with no checks and no server call. With
    /// true, the rules match ReferencedActionIDs(int, int[]) except that no refresh runs first.
    /// </summary>
    public void SetReferencedActionIDsNoEvent(int InstanceID, int[] RefIDs, bool SaveOnServer)
    {
      if (!SaveOnServer)
      {
        m_ReferencedActionIDs = RefIDs;
        return;
      }
      if (m_ReferencedActionIDs == RefIDs)
        return;
      if ((null != m_ReferencedActionIDs) && (null != RefIDs) && m_ReferencedActionIDs.SequenceEqual(RefIDs))
        return;
      UnboundActionDbInterface.UpdateUnboundAction(InstanceID, GetNoahVersionType(InstanceID), Id, m_ReferencedActionIDs, RefIDs, ClientIF.NCEventType.ncChangeActionRef);
      m_ReferencedActionIDs = RefIDs;
    }

    /// <summary>
    /// Updates any changed elements associated with this action
    /// </summary>
    /// <param name="InstanceID">Module instance</param>
    /// <param name="EventType">Event enumeration to describe what changes are being updated</param>
    /// <remarks>
    /// This method copies the values off the underlying object to the 
    /// member variables.
    /// </remarks>
    public void UpdateObject(int InstanceID, ClientIF.NCEventType EventType)
    {
      // Refreshes under the patient lock. For ncRemoveAction the flag is set after the refresh, so
      // it overrides whatever the refresh stored.
      Global.g_LockPatient.Lock(InstanceID, Id);
      try
      {
        Global.g_Root.UpdateUnBoundActionFromServer(InstanceID, Id);
        if (EventType == ClientIF.NCEventType.ncRemoveAction)
          m_Removed = true;
      }
      finally
      {
        Global.g_LockPatient.Unlock(InstanceID, Id);
      }
    }

    /// <summary>
    /// Updates any changed elements associated with this action
    /// </summary>
    /// <param name="InstanceID">Module Instance</param>
    /// <param name="EventType">Event enumeration to describe what changes are being updated</param>
    /// <remarks>
    /// This method is used to update the object when reference ids are changed. Needed to update the object cache
    /// as the client does not call the RetreiveObject(s) as in the other cases when client changes ref ids.
    /// </remarks>
    public void UpdateReferencedIDsFromServer(int InstanceID, ClientIF.NCEventType EventType)
    {
      // Same locking and refresh as UpdateObject, but EventType has no effect here.
      Global.g_LockPatient.Lock(InstanceID, Id);
      try
      {
        Global.g_Root.UpdateUnBoundActionFromServer(InstanceID, Id);
      }
      finally
      {
        Global.g_LockPatient.Unlock(InstanceID, Id);
      }
    }

    /// <summary>
    /// Return a list of archived unbound action objects that are associated with the current unbound.
    /// </summary>
    /// <param name="InstanceID">Module instance</param>
    /// <returns>ReadOnlyCollection of unbound Actions represented by NoahDataObjetcts.UnBoundAction</returns>
    /// <remarks>
    /// Modules may store old versions of the outgoing data of an action to keep a history of actions. Return the list of 
    /// archived actions for this action.
    /// </remarks>
    public ReadOnlyCollection<Data.UnBoundAction> GetArchivedUnBoundActions(int InstanceID)
    {
      var NoahServer = Global.g_NoahServer;
      // Returns null instead of throwing when no server has been set.
      return NoahServer != null ? NoahServer.GetArchivedUnBoundActions(Id) : null;
    }

    /// <summary>
    /// Call the Noah utility to convert the supplied block of data
    /// </summary>
    /// <param name="InstanceID">Module instance</param>
    /// <param name="toFormat">Format to convert to</param>
    /// <returns>Array of bytes</returns>
    /// <remarks>
    /// Call the Noah utility to convert the supplied block of data. If the source data format is not in the 
    /// named action's list to convert from, return an empty array.	
    /// </remarks>
    public byte[] ConvertData(int InstanceID, short toFormat)
    {
      // Reading the public data may query the server. cdFormatIdentical returns that same array
      // instance, and every other status returns null.
      var publicData = PublicData(InstanceID);
      byte[] convertedData;
      switch (Util.ConvertXferStd(InstanceID, DataTypeCode(InstanceID), DataFmtStd(InstanceID), toFormat, publicData, out convertedData))
      {
        case (short)ClientIF.ConvDataStatus.cdFormatConverted:
          return convertedData;

        case (short)ClientIF.ConvDataStatus.cdFormatIdentical:
          return publicData;

        default:
          return null;
      }
    }

    /// <summary>
    /// Convenience method to update all fields at once.
    /// </summary>
    /// <param name="InstanceID">Instance ID</param>
    /// <param name="description">Unbound description</param>
    /// <param name="devicetype">Device/Program id for which description applies</param>
    /// <param name="moduleid">The module id to which this unbound belongs/</param>
    /// <param name="publicdata">Public action data</param>
    /// <param name="privatedata">Private action data</param>
    /// <param name="refactionids">Named action IDs referenced by this unbound action, if null no named actions are referenced</param>
    /// <param name="DataTypeCode">The new data type being passed, if null it's not changed. Refer to the documentation for the type that is being passed.</param>
    /// <param name="DataFmtStd">The new data format being passed, if null it's not changed. Refer to the documentation for the type that is being passed.</param>
    /// <param name="DataFmtExt">The new extended data format being passed, if null it's not changed. Refer to the documentation for the type that is being passed.</param>
    /// <param name="Hidden">To indicate whether the function caller want NoahServer to hide this unbound action. If null, the value is not changed.</param>
    /// <param name="actionGroup">Action group create date or null</param>
    /// <remarks>
    /// This method is used to update all elements of an unbound in one call. Any existing values are 
    /// overwritten by the contents of the arguments.	
    /// </remarks>
    public void Update(int InstanceID, string description, short? devicetype, int? moduleid, byte[] publicdata, byte[] privatedata, int[] refactionids, short? DataTypeCode, short? DataFmtStd, short? DataFmtExt, bool? Hidden, DateTime? actionGroup)
    {
      // Nullable arguments use lifted comparisons, so a null argument always counts as a change;
      // for example, devicetype null against a cached 3 triggers a write. A non-null privatedata
      // always triggers a write. The arrays are compared by reference only.
      if (this.Description(InstanceID) != description ||
          m_DeviceType != devicetype ||
          moduleid != m_ModuleID ||
          m_PublicData != publicdata ||
          refactionids != m_ReferencedActionIDs ||
          null != privatedata ||
          m_DataTypeCode != DataTypeCode ||
          m_DataFmtStd != DataFmtStd ||
          m_DataFmtExt != DataFmtExt ||
          m_Hidden != Hidden || m_ActionGroup != actionGroup)
      {
        // Null nullable arguments fall back to the cached values. Description, arrays,
        // refactionids, Hidden and actionGroup are sent exactly as given.
        UnboundActionDbInterface.UpdateUnboundAction(InstanceID,
         GetNoahVersionType(InstanceID), Id, description, devicetype ?? m_DeviceType, moduleid ?? m_ModuleID,
         privatedata, publicdata, refactionids, DataTypeCode ?? m_DataTypeCode, DataFmtStd ?? m_DataFmtStd, DataFmtExt ?? m_DataFmtExt, Hidden, actionGroup);

        m_Description = description;
        m_DeviceType = devicetype ?? m_DeviceType;
        m_ModuleID = moduleid ?? m_ModuleID;
        // Description, arrays and reference IDs are overwritten even with null. Hidden and
        // ActionGroup keep the cached values when null is passed.
        m_PublicData = publicdata;
        m_PrivateData = privatedata;
        m_ReferencedActionIDs = refactionids;
        m_DataTypeCode = DataTypeCode ?? m_DataTypeCode;
        m_DataFmtStd = DataFmtStd ?? m_DataFmtStd;
        m_DataFmtExt = DataFmtExt ?? m_DataFmtExt;
        m_Hidden = Hidden ?? m_Hidden;
        m_ActionGroup = actionGroup ?? m_ActionGroup;
      }
    }

    /// <summary>
    /// Convenience method to get all values of this object
    /// </summary>
    /// <param name="InstanceID">Instance ID</param>
    /// <param name="Id">Unbound identifier</param>
    /// <param name="CreateDate">Create date</param>
    /// <param name="LastModifiedDate">Last modified date</param>
    /// <param name="UserID">Created-by user id</param>
    /// <param name="UserInitials">Created-by user initials</param>
    /// <param name="ModuleID">Module identifier</param>
    /// <param name="Description">Description</param>
    /// <param name="DeviceType">Device/Program id for which description applies</param>
    /// <param name="DataTypeCode">Key to the applicable table to identify the type of data content being passed</param>
    /// <param name="DataFmtStd">Key to the applicable table to identify the data format being passed</param>
    /// <param name="DataFmtExt">Key to the applicable table to identify the extended data format being passed</param>
    /// <param name="Removed">Removed flag</param>
    /// <param name="Hidden">Hidden flag</param>
    /// <param name="ActionGroup">Action group create date or null</param>
    /// <remarks>
    /// This method is used to get all elements of an unbound in one call. Sets the value of the passed parameters
    /// to the values of the corresponding members of this object. 
    /// </remarks>
    public void Retrieve(int InstanceID, out int Id, out DateTime CreateDate, out DateTime LastModifiedDate, out int UserID, out string UserInitials, out int ModuleID, out string Description, out short DeviceType, out short DataTypeCode, out short DataFmtStd, out short DataFmtExt, out bool Removed, out bool Hidden, out DateTime ActionGroup)
    {
      // Takes a snapshot of the cache with no server call. Private data, public data and
      // referenced IDs are not part of it.
      Id = this.Id;
      CreateDate = m_CreateDate;
      LastModifiedDate = m_LastModifiedDate;
      UserID = m_UserID;
      UserInitials = m_UserInitials;
      ModuleID = m_ModuleID;
      Description = m_Description;
      DeviceType = this.DeviceType(InstanceID);
      DataTypeCode = m_DataTypeCode;
      DataFmtStd = m_DataFmtStd;
      DataFmtExt = m_DataFmtExt;
      Removed = m_Removed;
      Hidden = m_Hidden;
      ActionGroup = m_ActionGroup;
    }

  }
}
