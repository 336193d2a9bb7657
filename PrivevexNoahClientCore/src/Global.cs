using System.Runtime.Remoting;
using System.Threading;
using NoahServerProxy;

namespace Privevex.Noah.ClientCore
{
  /// <summary>
  /// Process-wide state shared by the client core: the server proxy, the patient lock service, the
  /// root object and the standby lock.
  /// </summary>
  public static class Global
  {
    #region Standby

    /// <summary>
    /// notify all activities of standby, so that any subscribers are notified before the shutdown. 
    /// This eliminates the need for idle timers in Noah, as well as idle timers per module instance
    /// </summary>
    internal static volatile bool StandbyMode = false;
    internal static string StandbyLockName = "NOAH_StandbyEvent";
    private static ReaderWriterLockSlim StandbyLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    /// <summary>
    /// The lock is entered only if this thread does not already hold it for writing. A single
    /// ExitStandbyWriteLock therefore releases it however many times Enter was called.
    /// </summary>
    public static void EnterStandbyWriteLock(string Fct)
    {
      //This can cause a deadlock since the caller may already hold a read lock. Note: IsWriteLockHeld is false
      //when we are in the process of upgrading from a Read to a Write but have not received the lock (we are waiting.)
      if (!StandbyLock.IsWriteLockHeld)
        StandbyLock.EnterWriteLock();
    }

    public static void ExitStandbyWriteLock(string Fct)
    {
      //This can cause a deadlock since the caller may have acquired a Read lock with EnterStandbyReadLock().
      if (StandbyLock.IsWriteLockHeld)
        StandbyLock.ExitWriteLock();
    }

    /// <summary>
    /// Waits until no other thread holds the lock, then releases it at once. This makes the call a
    /// barrier behind current holders.
    /// </summary>
    public static void EnterExitStandbyWriteLock(string Fct)
    {
      EnterStandbyWriteLock(Fct);
      ExitStandbyWriteLock(Fct);
    }
    #endregion

    #region NoahServer

    private static NoahServerProxyManager NoahServerProxy;
    public static INoahServer NoahServer;
    public static ILockPatient LockPatient;

    /// <summary>
    /// These properties read and write the same static fields as the public fields above.
    /// </summary>
    public static NoahServerProxyManager g_NoahServerProxy
    {
      get
      {
        return NoahServerProxy;
      }
      set
      {
        NoahServerProxy = value;
      }
    }

    public static INoahServer g_NoahServer
    {
      get
      {
        return NoahServer;
      }
      set
      {
        NoahServer = value;
      }
    }

    public static ILockPatient g_LockPatient
    {
      get
      {
        return LockPatient;
      }

      set
      {
        LockPatient = value;
      }
    }

    //Debug
    private static bool LogLock = false;

    #endregion

    //Passed as cookie to NoahServer to enforce access.
    public static int g_NoahServerCookie = 0;
    public static ClientRoot g_Root = null;
  }
}
