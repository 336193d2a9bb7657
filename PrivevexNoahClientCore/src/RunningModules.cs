using System;
using System.Collections.Generic;
using System.Diagnostics;
using ClientIF = Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
  /// <summary>
  /// Table of connected module instances and of registered IMC servers. Table handles identify
  /// rows, and instance IDs identify the callers.
  /// </summary>
  internal class RunningModules
  {
    #region Private Classes

    private class RunningModule
    {
      public int m_TableHandle;
      public State m_State;
      public int m_InstanceID;
      public ClientIF.NoahVersionType m_NoahVersionType;
      public int m_ModuleId;
      public int m_ModuleCategory;
      public bool m_IsPrintHandler;
      public bool m_IsIMCServer;

      public RunningModule(int TableHandle, int InstanceID, State State,
        ClientIF.NoahVersionType ExeType, int ModuleId, int ModuleCategory,
        bool IsPrintHandler, bool IsIMCServer)
      {
        m_TableHandle = TableHandle;
        m_State = State;
        m_InstanceID = InstanceID;
        m_NoahVersionType = ExeType;
        m_ModuleId = ModuleId;
        m_ModuleCategory = ModuleCategory;
        m_IsPrintHandler = IsPrintHandler;
        m_IsIMCServer = IsIMCServer;
      }
    }

    private class IMCServerRequest
    {
      public int m_IMCServerID;
      public int m_IMCClientID;
      //The IMC Callback object. We should be able to pass an object or a interface ref. We will return what we are given.
      public Object m_IMCClient;

      public IMCServerRequest(int IMCServerID, int IMCClientID, Object IMCClient)
      {
        m_IMCServerID = IMCServerID;
        m_IMCClientID = IMCClientID;
        m_IMCClient = IMCClient;
      }
    }

    #endregion
    #region State

    private enum State
    {
      Idle, //Was OutGoing or Incoming
      Launching,
      LauchRegistered,
      OnlyRegistered //Was Incoming
    };

    #endregion

    #region Private Members

    private List<RunningModule> m_RunningModules;
    private List<IMCServerRequest> m_IMCServerRequests;

    /// <summary>
    /// Incremented before each use, so the first handle is 1. It is never decremented, and
    /// Uninitialize does not reset it, so handles keep rising.
    /// </summary>
    private int m_TableHandles;
    /// <summary>
    /// Handed back as the out handle whenever no row is added.
    /// </summary>
    static readonly int m_TableHandleNull;

    #endregion

    #region Category Count

    private int NoOfModuleCategory(int Category)
    {
      var Count = 0;

      m_RunningModules.ForEach(delegate(RunningModule r)
                                 {
                                   if (r.m_ModuleCategory == Category)
                                     ++Count;
                                 });

      return Count;
    }

    #endregion

    #region Private Methods

    private void LogRunningModule(string Txt, RunningModule rm)
    {
      Caller.Log(Txt + " InstID:" + rm.m_InstanceID.ToString() +
        " ModID:" + rm.m_ModuleId.ToString() +
        " ModCat:" + rm.m_ModuleCategory +
        " PrnHrd:" + rm.m_IsPrintHandler +
        " IMC:" + rm.m_IsIMCServer +
        " Handle:" + rm.m_TableHandle);
    }

    /// <summary>
    /// Checks run in order: legality, then cardinality, then handle allocation. Denied requests
    /// leave TableHandle at -1 and use up no handle.
    /// </summary>
    private ClientIF.NCRCode AddToTable(State St, int InstanceID, 
      int ModuleID, bool IsPrintHandler, bool IsIMCServer, 
      out int TableHandle)
    {
      TableHandle = m_TableHandleNull;

      Module m;
      var Ret = LegalToStartModule(InstanceID, ModuleID, IsPrintHandler, IsIMCServer, out m); 

      if (ClientIF.NCRCode.ncSuccess != Ret)
        return Ret;

      if (null != m)
      {
        var ModuleCategory = m.ModuleCategory(InstanceID);

        var NoOfInstances = NoOfModuleCategory(ModuleCategory);

        // The running count excludes the new module. With cardinality 1 and one module of the
        // category running, the count is 1 >= 1 and the request is denied.
        if (NoOfInstances >= m.Cardinality(InstanceID))
        {
          return ClientIF.NCRCode.ncNewModuleOfCategoryDeniedByNoah;
        }

        var t = ++m_TableHandles;
        TableHandle = t;

        var NewModule = new RunningModule(t, InstanceID, St, 
          m.ExeType(InstanceID), ModuleID, 
          ModuleCategory, IsPrintHandler, IsIMCServer);
        LogRunningModule("AddToTable: ", NewModule);
        m_RunningModules.Add(NewModule);
        return ClientIF.NCRCode.ncSuccess;
      }

      // Reached when the lookup succeeded but returned no module.
      return ClientIF.NCRCode.ncModuleRefDoesNotExist;
    }

    /// <summary>
    /// Check it the passed tablehandle is ok and if not, make a diagnostic 
    /// message to help the user to abort the calling FCT
    /// </summary>
    /// <param name="FctName">the calling fctname</param>
    /// <param name="TableHandle">the table handle to be verified</param>
    private void CheckTableHandle(int InstanceID, string FctName, int TableHandle)
    {
      // GetInstanceID throws on an unknown handle before this comparison runs. This branch catches
      // a handle that belongs to another instance. Trace.Fail reports to the trace listeners
      // before the throw.
      if (GetInstanceID(TableHandle) != InstanceID)
      {
        Trace.Fail(FctName + ":NCCMREWM " + TableHandle + " " + InstanceID);
        throw new Exception(FctName + ":NCCMREWM " + TableHandle + " " + InstanceID);
      }
    }

    #endregion

    #region IAPI Implement.

    /// <summary>
    /// Initialize
    /// </summary>
    /// <param name="InstanceID">Module instance</param>
    /// <returns>bool</returns>
    /// <remarks>
    /// Nothing has to be set up here; always succeeds.
    /// </remarks>
    public bool Initialize(int InstanceID)
    {
      return true;
    }

    /// <summary>
    /// Register IMC instance
    /// </summary>
    /// <param name="InstanceID">Module Instance </param>
    /// <param name="IMCServerID">IMC module ID</param>
    /// <param name="IMCClientID">IMC communication channel</param>
    /// <param name="IMCClient">IMC callback object</param>
    /// <returns>NCRCode</returns>
    /// <remarks>
    /// Register the module instance, ModuleID, with NOAH so that other modules can establish
    /// IMC connections using ConnectWithModule().
    /// If an error occurs, the method raises a NoahException.
    /// If a legal module instance ID is supplied, NOAH remembers it until the client calls the revoke method, or
    /// exits NOAH cleanly, with the disconnect method. All modules that are
    /// currently IMC connected to moduleID the will be notified.
    /// </remarks>
    public ClientIF.NCRCode IMCRequest(int InstanceID, int IMCServerID, int IMCClientID, Object IMCClient)
    {
      // Registers an IMC server. The request is checked like a module start with the IMC flag set.
      Module m;
      var Ret = LegalToStartModule(InstanceID, IMCServerID, false, true, out m);

      if (ClientIF.NCRCode.ncSuccess == Ret)
      {
        if (null != m)
        {
          //There can be only one IMC server of a certain category. 
          //Check for this and cleanup old server request if not cleaned up...unexpectedly.  	
          var Count = 0;
          var Category = m.ModuleCategory(InstanceID);
          m_IMCServerRequests.ForEach(delegate(IMCServerRequest req)
                                         {
                                           Module ModuleInList;
                                           Global.g_Root.GetModule(InstanceID, req.m_IMCServerID, out ModuleInList);

                                           if (ModuleInList != null && ModuleInList.ModuleCategory(InstanceID) == Category)
                                           {
                                             //Disallow server registration if there is already an active one.
                                             ++Count;
                                           }
                                         }
            );

          // At most one registered request per category. A second request gets ncModuleExists and
          // the list is left unchanged.
          if (Count >= 1)
            Ret = ClientIF.NCRCode.ncModuleExists;
          else
          {
            m_IMCServerRequests.Add(new IMCServerRequest(IMCServerID, IMCClientID, IMCClient));
          }

          {
            // On success, activeClientID is set on the registering module once for each running
            // module of its category. Every running instance except the server's own is notified.
            if (ClientIF.NCRCode.ncSuccess == Ret)
            {
							foreach(var rm in m_RunningModules)
              {
                if (Category == rm.m_ModuleCategory)
                {
                 m.activeClientID = IMCClientID; //IMC client id
                }

                if (InstanceID != rm.m_InstanceID)
                {
                  // The caller receives the result of the first notification that failed.
                  var NotifyRet = Util.NotifyModule(rm.m_InstanceID,
                    ClientIF.Client.NCEventType.ncStartIMCServer,
                    new ClientIF.Client.ModuleIDEvent(IMCServerID, IMCClientID));
                  if (ClientIF.NCRCode.ncSuccess == Ret) Ret = NotifyRet;
                }
              }
            }
          }

          return Ret;
        }
      }

      return Ret;
    }

    /// <summary>
    /// Revoke IMC request
    /// </summary>
    /// <param name="InstanceID">Module Instance</param>
    /// <param name="ModuleID">IMC module Id</param>
    /// <remarks>
    /// Announce that ModuleID will no longer be available for IMC connection. Any modules that currently have an IMC connection after this
    /// method is called will be disconnected with a ncClosingIMCServer message by NOAH Manager	
    /// </remarks>
    public void RevokeIMCRequest(int InstanceID, int ModuleID)
    {
      // Matches are collected before removal so their client IDs are still available for the
      // notifications.
      var RemovedRequests = m_IMCServerRequests.FindAll(delegate(IMCServerRequest r) { return r.m_IMCServerID == ModuleID; });

      m_IMCServerRequests.RemoveAll(delegate(IMCServerRequest r) { return r.m_IMCServerID == ModuleID; });

			// Every running instance, including the server's own, receives one ncClosingIMCServer
			// per removed request. Nothing is sent when no request matched.
			foreach (var rm in m_RunningModules)
      {
				foreach (var r in RemovedRequests)
        {
          Util.NotifyModule(rm.m_InstanceID,
            ClientIF.Client.NCEventType.ncClosingIMCServer,
            new ClientIF.Client.ModuleIDEvent(ModuleID, 
            r.m_IMCClientID));
        }
      }
    }

    /// <summary>
    /// Connect a module instance
    /// </summary>
    /// <param name="ModuleID">The module id</param>
    /// <param name="InstanceID">The module instance</param>
    /// <param name="PrintHandler">If this function comes from PrintHandler</param>
    /// <param name="IMCModuleRef">The IMC module ref, may be null</param>
    /// <param name="TableHandle">The table handle in the RunningModule list</param>
    /// <remarks>The NOAH Module DLL calls this method to connect a Module instance before
    /// executing this module's initialize method. This lets NOAH Manager identify the components of the program 
    /// and their process id's. This data is used by NOAH Manager to control the execution of each component and to
    /// establish connection between components, as well as bookkeeping.	
    /// </remarks>
    public ClientIF.NCRCode Connect(int ModuleID, int InstanceID, bool PrintHandler, out object IMCModuleRef, out int TableHandle)
    {
      IMCModuleRef = null;

      // An instance that is already connected gets its existing handle back, and ModuleID and
      // PrintHandler are ignored.
      foreach (var rm in m_RunningModules)
      {
        if (rm.m_InstanceID == InstanceID)
        {
            TableHandle = rm.m_TableHandle;
            return ClientIF.NCRCode.ncSuccess;
        }
      }

      // New rows are OnlyRegistered and never IMC servers.
      return AddToTable(State.OnlyRegistered, InstanceID, ModuleID, PrintHandler, false, out TableHandle);
    }

    /// <summary>
    /// Disconnect from Noah
    /// </summary>
    /// <param name="InstanceID">Current Module Instance</param>
    /// <param name="TableHandle">Table Handle</param>
    /// <param name="ModuleID">Module ID</param>
    /// <remarks>The NOAH Module DLL calls this method when the module is unloaded through the
    /// finalize method. Running modules must call this method since NOAH Manager keeps a 
    /// table of all running modules, and uses this table for launching modules.
    /// This method cleans up any entries establish by transient modules and performs automatic 
    /// unmapping of downsize column definitions mapped by the disconnecting module.	
    /// </remarks>
    public void Disconnect(int InstanceID, int TableHandle, out int ModuleID)
    {
      // Throws before any change when the handle does not belong to this instance.
      CheckTableHandle(InstanceID, "Disconnect", TableHandle);

      ModuleID = 0;

			// The module ID is read before removal so it can be returned and logged.
			foreach (var rm in m_RunningModules)
      {
			  if (rm.m_TableHandle != TableHandle) continue;
			  ModuleID = rm.m_ModuleId;
			  break;
			}

      Caller.Log("ModModHandler.Disconnect(Module=" + ModuleID + 
        "Instance=" + InstanceID + ")");

      // The module's IMC requests end with it.
      RevokeIMCRequest(InstanceID, ModuleID);

      var M = ModuleID;
    	// Removal matches by instance, not by handle, so every row of this instance goes. The
    	// logging runs for every row examined. Removing nothing is only logged.
    	if (0 == m_RunningModules.RemoveAll(delegate(RunningModule rm)
    		{
    			Caller.Log("Disconnect(Module=" + M + 
    			           "Instance=" + InstanceID + ")" +
    			           " Handle:" + TableHandle + " " +
    			           " RM.Handle:" + rm.m_TableHandle + " " +
    			           " RM.InstID:" + rm.m_InstanceID + " " +
    			           " RM.ModuleID:" + rm.m_ModuleId + " " +
    			           " RM.Category:" + rm.m_ModuleCategory + " " +
    			           " rm.m_IsPrintHandler:" + rm.m_IsPrintHandler + " " +
    			           " rm.m_IsIMCServer:" + rm.m_IsIMCServer);

    			return rm.m_InstanceID == InstanceID;
    		}))
    	{
    		Caller.Log("Disconnect:Failed to disconnect ModuleID:" + ModuleID + " InstanceID:" + InstanceID + " TableHandle:" + TableHandle);
    	}
    }

    /// <summary>
    /// Disconnect from NOAH, typically for error recovery
    /// </summary>
    /// <param name="InstanceID">Module instance</param>
    /// <param name="ModuleID">Module Id</param>
    /// <param name="TableHandle">Table Handle</param>
    /// <remarks>
    /// Disconnect is normally called by a module instance when it is shutting down. DisconnectForce, on
    /// the other hand, can be called by any module instance, and is intended for error recovery. If a module instance 
    /// does not shut down properly and eventually terminates it must call DisconnectForce to identify which
    /// module instance the removed instance represents.
    /// </remarks>
    public void DisconnectForce(int InstanceID, out int ModuleID, out int TableHandle)
    {
			foreach (var rm in m_RunningModules)
			{
				if (rm.m_InstanceID != InstanceID)
					continue;
				TableHandle = rm.m_TableHandle;
				// Returns right after Disconnect has modified the list. Continuing the loop would
				// make the enumerator throw.
				Disconnect(InstanceID, TableHandle, out ModuleID);
				return;
			}
    	Trace.Fail("DisconnectForce#ModuleInstance not found");
    	throw new Exception("DisconnectForce#ModuleInstance not found");
    }

    /// <summary>
    /// Get collection of the connected module categories
    /// </summary>
    /// <returns>IRunningModuleDescr array</returns>
    /// <remarks>
    /// This API returns an array, for the currently connected modules, of collection of connected modules
    /// </remarks>
    public List<ClientIF.IRunningModuleDescr> GetRunningModules()
    {
      var Running = new List<ClientIF.IRunningModuleDescr>();

			foreach (var rm in m_RunningModules)
      {
        Running.Add(new RunningModuleDescr(rm.m_ModuleId, rm.m_TableHandle));
      }

      return Running;
    }

    /// <summary>
    /// Get the module id of a passed instance
    /// </summary>
    /// <param name="InstanceID">Module instance</param>
    /// <param name="ModuleID">Module Instance</param>
    /// <returns>Returns true if found otherwise returns false</returns>
    /// <remarks>
    /// In some cases, a module must know the module ID if another module instance. You can not discover this
    /// using GetRunningModules, because it does not give Instance IDs. This function lets a module turn
    /// an instance ID into a module ID.
    /// </remarks>
    public bool GetModuleID(int InstanceID, out int ModuleID)
    {
      ModuleID = GetModuleID(InstanceID);
    	// Because 0 means not found, a module ID of 0 reads as failure.
    	return (0 < ModuleID);
    }

    /// <summary>
    /// Given a table handle return the InstanceID; fails if the table handle is not found
    /// </summary>
    public int GetInstanceID(int TableHandle)
    {
			foreach (var rm in m_RunningModules)
      {
        if (rm.m_TableHandle == TableHandle)
        {
            return rm.m_InstanceID;
        }
      }

      Trace.Fail("GetInstanceID#TableHandle not found");
      throw new Exception("GetInstanceID#TableHandle not found");
    }

    /// <summary>
    /// Given the instance, return its ModuleID or 0 if the instance is not found
    /// </summary>
    /// <param name="InstanceID">Instance ID for which to get the ModuleID</param>
    /// <returns>ModuleID</returns>
    public int GetModuleID(int InstanceID)
    {
			foreach (var rm in m_RunningModules)
      {
        if (rm.m_InstanceID == InstanceID)
        {
            return rm.m_ModuleId;
        }
      }
      // 0 means the instance is not in the table.
      return 0;
    }

    /// <summary>
    /// Get Module Category for Table Handle
    /// </summary>
    /// <param name="TableHandle">Table handle</param>
    /// <returns>Module Category</returns>
    public int GetModuleCategory(int TableHandle)
    {
			foreach (var rm in m_RunningModules)
      {
        if (rm.m_TableHandle == TableHandle)
        {
            return rm.m_ModuleCategory;
        }
      }

      // 0 means the handle is not in the table.
      return 0;
    }

    #region Is it legal to start module?

    /// <summary>
    /// Is it legal to start this module?
    /// </summary>
    /// <param name="InstanceID">Module Instance</param>
    /// <param name="ModuleID">ModuleID of Module to analyze</param>
    /// <param name="IsPrintHandler">Run as PrintHandler</param>
    /// <param name="IsIMCServer">Run as IMC Server</param>
    /// <param name="m">The Module interface</param>
    /// <returns>See NCRCode</returns>
    private ClientIF.NCRCode LegalToStartModule(int InstanceID, int ModuleID, bool IsPrintHandler, 
      bool IsIMCServer, out Module m)
    {
      var Ret = Global.g_Root.GetModule(InstanceID, ModuleID, out m);

      if (ClientIF.NCRCode.ncSuccess != Ret) return Ret;

      if (null != m)
      {
        var NoOfRunning = NoOfRunningModules();

        // With a maximum of 10 and 10 running the start is denied.
        if (NoOfRunning >= Info.MaximumNoOfModules)
        {
          Caller.Log("LegalToStartModule-too many running modules: (" +
            NoOfRunning.ToString() + " >= " + Info.MaximumNoOfModules.ToString() +")");

          return ClientIF.NCRCode.ncTooManyRunningModules;
        }

        // Starts at 1 to count the module being started. With cardinality 2 and two of the
        // category running, the count is 3 > 2 and the start is denied.
        var NoOfInstances = 1;
        var Category = m.ModuleCategory(InstanceID);
        var ModuleAlreadyRunning = false;

        m_RunningModules.ForEach(delegate(RunningModule r)
        {
          // A module registering as IMC server is running already; its own row is not counted.
          if (IsIMCServer && r.m_InstanceID == InstanceID && r.m_ModuleId == ModuleID) return;
          // A second instance of the same module is refused unless it is the module excepted below.
          if (r.m_ModuleId == ModuleID) ModuleAlreadyRunning = true;
          if (r.m_ModuleCategory == Category) ++NoOfInstances;
        });

				//IMC Reader may be instantiated multiple times
				if (ModuleAlreadyRunning && ModuleID != 101125 /*IMC Reader*/)
				{
					Caller.Log("LegalToStartModule-module running already: (" + ModuleID.ToString()  +" category=" 
					           + Category + ")");
					Caller.Log("LegNumModuleAlreadyRunning=" + ClientIF.NCRCode.ncModuleAlreadyRunning);

          return ClientIF.NCRCode.ncModuleAlreadyRunning;
        }

        if (NoOfInstances > m.Cardinality(InstanceID))
        {
          return ClientIF.NCRCode.ncNewModuleOfCategoryDeniedByNoah;
        }

        // Only the first returned interface is checked, and an empty result throws on indexing. A
        // wrong category is reported through Trace.Fail but does not stop the start.
        if (IsPrintHandler)
        {
          var I = m.Interfaces(InstanceID, ClientIF.Client.SDKInterfaceCategory.nciPrintHandlerLink, 
            String.Empty, true);

          if (ClientIF.Client.SDKInterfaceCategory.nciPrintHandlerLink != I[0].category)
          {
            Trace.Fail("Running as PrintHandler and no PrintHandler interface registered");
          }
        }

        if (IsIMCServer)
        {
          var I = m.Interfaces(InstanceID, ClientIF.Client.SDKInterfaceCategory.nciIMCLink, 
            String.Empty, true);

          if (ClientIF.Client.SDKInterfaceCategory.nciIMCLink != I[0].category)
          {
            Trace.Fail("Running as IMC Server and no IMC interface registered");
          }
        }
      }

      return Ret;
    }

    #endregion

    /// <summary>
    /// Gets the number of runnings modules
    /// </summary>
    /// <returns></returns>
    public int NoOfRunningModules()
    {
      return m_RunningModules.Count;
    }

    /// <summary>
    /// Returns true if it's ok to start the module.
    /// It's ok to start a module if it's in the list of available modules and
    /// the start-up criteria for the module has been meet
    /// </summary>
    public ClientIF.NCRCode LegalToStartModule(int InstanceID, int ModuleID, bool IsPrintHandler, out Module m)
    {
      // This overload never asks for the IMC server checks.
      return LegalToStartModule(InstanceID, ModuleID, IsPrintHandler, false, out m);
    }

    /// <summary>
    /// Getting a module by category
    /// </summary>
    public List<int> GetInstanceIDsOfCategory(int ModuleCategory)
    {
      var List = new List<int>();

      m_RunningModules.ForEach(delegate(RunningModule r)
      {
        if (r.m_ModuleCategory == ModuleCategory)
          List.Add(r.m_InstanceID);
      });

      return List;
    }

    /// <summary>
    /// Gets a list of module instance ID's
    /// </summary>
    /// <returns>Arra of ints</returns>
    public List<int> GetInstanceIDs()
    {
      var List = new List<int>();

      m_RunningModules.ForEach(delegate(RunningModule r)
      {
        List.Add(r.m_InstanceID);
      });

      return List;
    }

    /// <summary>
    /// Dumps the table to a debug window
    /// </summary>
    public void DumpTable()
    {
      Caller.Log("*** RunningModules.DumpTable ***");

      m_RunningModules.ForEach(delegate(RunningModule r)
      {
        LogRunningModule("RunningModule:", r);
      });

      Caller.Log("********************");
    }

    #endregion
    #region Initialize and UnInitialize

    static RunningModules()
    {
      m_TableHandleNull = -1;
    }

    public RunningModules()
    {
      m_RunningModules = new List<RunningModule>();
      m_IMCServerRequests = new List<IMCServerRequest>();
    }

    /// <summary>
    /// Uninitialize
    /// </summary>
    /// <remarks>
    /// Clears the table of running modules
    /// </remarks>
    public void Uninitialize()
    {
      // Only the running modules are cleared. IMC requests and the handle counter remain.
      m_RunningModules.Clear();
    }

    #endregion
  }
}
