using System.Threading;
using log4net;



using System.Runtime.CompilerServices;

namespace Privevex.Noah.ClientCore
{
	/////////////////////////////////////////////////////////////////////////////
	//
	// Lock
	
	public class Lock : ReaderWriterLockSlim
		{
		/// <summary>
		/// Shared logger for every lock, so acquire and release entries from dl and el appear in
		/// one log.
		/// </summary>
		public static ILog LogLock = LogManager.GetLogger("<unreadable 1>");
		/// <summary>
		/// Milliseconds an Enter call waits before the timeout path is taken; 15000 means 15
		/// seconds.
		/// </summary>
		public static int LockTimeout = 15000;

		#region Data lock object
		
		private static string DataLockName = "<unreadable 2>";
		/// <summary>
		/// Recursion support lets a thread that holds the data lock enter it again without
		/// deadlocking.
		/// </summary>
		public static Lock dl = new Lock(DataLockName, LockRecursionPolicy.SupportsRecursion);
		#endregion

		#region Event lock object

		private static string EventLockName = "<unreadable 3>";
		/// <summary>
		/// Separate lock for events, so event handling does not contend with data access.
		/// </summary>
		public static Lock el = new Lock(EventLockName, LockRecursionPolicy.SupportsRecursion);
		#endregion

		// Members:
		private string LockName;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Lock() { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Lock( string name ) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Lock( string name, LockRecursionPolicy lrp ) { }

		#region Logging 

		/// <summary>
		/// InstanceID and FctName tag every log line, letting a stuck lock be traced to its caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void ThrowAndLogTimeoutError( int InstanceID, string LockFctName, string FctName ) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		void LogEnter( int InstanceID, string LockFctName, string FctName ) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		void LogExit( int InstanceID, string LockFctName, string FctName ) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		void LogSynchronizationLockException( int InstanceID, string LockFctName, string FctName ) { }
		#endregion

		#region Lock/unlock functions
		
		/// <summary>
		/// These overloads take caller context for logging instead of the base parameterless calls.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void EnterReadLock( int InstanceID, string FctName )
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void EnterUpgradeableReadLock( int InstanceID, string FctName )
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void EnterWriteLock( int InstanceID, string FctName )
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ExitReadLock( int InstanceID, string FctName )
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ExitUpgradeableReadLock( int InstanceID, string FctName )
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ExitWriteLock( int InstanceID, string FctName )
			{
			}
		#endregion
		}
	}
