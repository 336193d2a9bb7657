using System;
using System.Collections.Generic;
using ClientIF = Privevex.Noah.ClientIF;
using Data = NoahDataObjects;

namespace Privevex.Noah.ClientCore
{
  public class Session : BaseObject, ClientIF.ISession, IChainOfResponsibility
  {
    #region Private Members

    internal NoahObjectsCollectionWithChain<Action, Session> Actions;
    private DateTime m_CreateDate;
    private bool CalledFromPurge;
    #endregion

    #region Constructor

    /// <summary>
    /// Session object constructor
    /// </summary>
    /// <remarks>
    /// New object - does not reference an underlying server data object</remarks>
    public Session()
    {
    }

    private void GetActions()
    {
      Actions = new NoahObjectsCollectionWithChain<Action, Session>(this);
      try
      {
        var colActions = Global.g_NoahServer.GetActionCollection(Id);
        if (null != colActions)
        {
          foreach (var a in colActions)
          {
            var action = new Action(a);
#if DEBUG
            Util.AddTabToLog("Action cr:" +
                                action.CreateDate(Global.g_Root.InstanceID).ToLongDateString() +
                                " mod:" + action.LastModifiedDate(Global.g_Root.InstanceID), "Session");
#endif
            Actions.Add(action);
            Global.g_Root.RegisterAction(action);
          }
        }
      }
      catch (Exception e)
      {
        // A session whose actions cannot be loaded is not handed out with a partial list.
        System.Diagnostics.Trace.WriteLine("Session.GetActions: " + e.Message);
        throw;
      }
    }

    /// <summary>
    /// Session object constructor
    /// </summary>
    /// <param name="OldSession"></param>
    /// <remarks></remarks>
    public Session(Session OldSession)
    {
      SetMembers(ref OldSession, false);
      GetActions();
    }

    /// <summary>
    /// Session object constructor
    /// </summary>
    /// <param name="session"></param>
    public Session(Data.Session session)
    {
      SetMembers(ref session, false);
    }

    #endregion

    #region Logging

    public void Log(int InstanceID, string Blancs)
    {
      foreach (Action a in Actions) a.Log(Blancs);
    }

    #endregion

    /// <summary>
    /// Offers the notification to the session's actions. An action added through this core is
    /// in the session already (ClientRoot.AddActions holds the lock until it is), so the server's
    /// Add of it adds nothing; an action another core added is loaded from the server.
    /// </summary>
    internal bool HandleRequest(Notification nt)
    {
      if (Actions == null)
        return false;
      lock (Actions.ObjectList)
      {
        if (nt.EventType == ClientIF.NCEventType.Add)
        {
          if (Actions.getObject(nt.ID) == null)
            AddAction(nt.InstanceId, new Action(Global.g_NoahServer.GetAction(nt.ID)));
          return true;
        }
      }
      return Actions.HandleRequest(nt);
    }

    bool IChainOfResponsibility.HandleRequest(Notification nt)
    {
      return HandleRequest(nt);
    }

    #region ISession Members


    public System.DateTime CreateDate(int InstanceID)
    {
      return m_CreateDate;
    }

    /// <summary>
    /// Gets the number of actions that the session has
    /// </summary>
    /// <returns>Count</returns>
    /// <remarks>
    /// Count of actions for this session 
    /// </remarks>
    public int ActionCount(int InstanceID)
    {
      return Actions.Count;
    }

    private ClientIF.IAction ConvertToI(Action a)
    {
      return a;
    }

    /// <summary>
    /// Gets the actions that the session has
    /// </summary>
    /// <returns>IAction array</returns>
    /// <remarks>
    /// Returns a list of the actions in this session as a read-only array of namedaction, which can then be used 
    /// to open a list of actions that the info button is connected to.
    /// </remarks>
    public List<ClientIF.IAction> ActionsIF(int InstanceID)
    {
      return Actions.ObjectList.ConvertAll<ClientIF.IAction>(ConvertToI);
    }

    /// <summary>
    /// Gets an action by ID/
    /// </summary>
    /// <param name="InstanceID"></param>
    /// <param name="actionID">The object ID /</param>
    /// <returns>Action object</returns>
    /// <remarks>
    /// Returns the action object for the given action ID.
    /// </remarks>
    public ClientIF.IAction GetAction(int InstanceID, int actionID)
    {
      return Actions.ObjectList.Find(delegate(Action a) { return a.Id == actionID; });
    }

    /// <summary>
    /// Purges this object
    /// </summary>
    /// <remarks>
    /// Clears out the runtime cached elements. The current reference
    /// to the session becomes invalid
    /// </remarks>
    public void Purge(int InstanceID)
    {
      CalledFromPurge = true;
      Actions.ObjectList.Clear();
      Global.g_Root.m_CurrentPatient?.RemoveSession(InstanceID, Id);
    }

    #endregion

    #region Member methods

    /// <summary>
    /// Adds the specified Action to the
    /// collection of actions associated with this Session.
    /// </summary>
    internal void AddAction(int InstanceID, Action a)
    {
      Actions.Add(a);
      Global.g_Root.RegisterAction(a);
    }

    /// <summary>
    /// Removes an action from the session given the action ID
    /// </summary>
    /// <param name="ActionID">Action Id</param>
    /// <returns>bool</returns>
    /// <remarks>
    /// This method actually removes the action from the system. The
    /// caller has to make sure that the session conditions are met 
    /// before calling this method.
    /// </remarks>
    public bool RemoveAction(int InstanceID, int ActionID)
    {
      var action = Actions.ObjectList.Find(delegate(Action a) { return a.Id == ActionID; });
      if (action != null)
      {
        Actions.remove(action);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Copies the members of another Session object.
    /// </summary>
    private void SetMembers(ref Session session, bool FireEvent)
    {
      m_ID = session.m_ID;
      m_CreateDate = session.m_CreateDate;
    }

    /// <summary>
    /// Copies the members of the server's data object and loads the session's actions.
    /// </summary>
    private void SetMembers(ref Data.Session session, bool FireEvent)
    {
      m_ID = session.ID;
      m_CreateDate = session.CreateDate;
      GetActions();
    }

    #endregion
  }
}
