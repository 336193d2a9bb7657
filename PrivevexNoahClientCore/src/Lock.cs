/*
 * Wraps ReaderWriterLockSlim with named Enter and Exit methods that log and enforce a timeout.
 * Each Enter waits at most LockTimeout milliseconds; if the wait fails, it logs an error and
 * throws TimeoutException, so the caller never proceeds without the lock. Each Exit logs and
 * rethrows SynchronizationLockException when the calling thread does not hold that mode.
 * InstanceID and FctName appear only in log text. Two shared recursive instances, dl and el, are
 * created statically, and each Enter must be matched by the same mode's Exit on the same thread,
 * since ReaderWriterLockSlim tracks ownership per thread.
 */
using System;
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
		public static ILog LogLock = LogManager.GetLogger("<unreadable 1>");
		/// <summary>
		/// Each Enter reads this value in milliseconds, so changing it affects later waits on every
		/// instance.
		/// </summary>
		public static int LockTimeout = 15000;

		#region Data lock object
		
		private static string DataLockName = "<unreadable 2>";
		/// <summary>
		/// SupportsRecursion lets a thread enter again while it already holds the lock, for example
		/// taking a read lock while holding the write lock.
		/// </summary>
		public static Lock dl = new Lock(DataLockName, LockRecursionPolicy.SupportsRecursion);
		#endregion

		#region Event lock object

		private static string EventLockName = "<unreadable 3>";
		public static Lock el = new Lock(EventLockName, LockRecursionPolicy.SupportsRecursion);
		#endregion

		// Members:
		private string LockName;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Lock() { }

		/// <summary>
		/// This overload keeps the base default policy, NoRecursion, so a recursive Enter on such
		/// an instance throws LockRecursionException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Lock( string name ) { LockName = name; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Lock( string name, LockRecursionPolicy lrp ) : base( lrp ) { LockName = name; }

		#region Logging 

		[MethodImpl(MethodImplOptions.NoInlining)]
		void ThrowAndLogTimeoutError( int InstanceID, string LockFctName, string FctName )
			{
			string Msg = LockName + " " + LockFctName + " timed out after " + LockTimeout + " ms: InstanceID " + InstanceID + " " + FctName;
			LogLock.Error(Msg);
			throw new TimeoutException(Msg);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void LogEnter( int InstanceID, string LockFctName, string FctName )
			{
			if (LogLock.IsDebugEnabled)
				LogLock.Debug(LockName + " " + LockFctName + " entered: InstanceID " + InstanceID + " " + FctName);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void LogExit( int InstanceID, string LockFctName, string FctName )
			{
			if (LogLock.IsDebugEnabled)
				LogLock.Debug(LockName + " " + LockFctName + " left: InstanceID " + InstanceID + " " + FctName);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void LogSynchronizationLockException( int InstanceID, string LockFctName, string FctName )
			{
			LogLock.Error(LockName + " " + LockFctName + " without holding the lock: InstanceID " + InstanceID + " " + FctName);
			}
		#endregion

		#region Lock/unlock functions
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void EnterReadLock( int InstanceID, string FctName )
			{
			// TryEnterReadLock returns false when the wait runs out, and the helper always throws,
			// so the debug line below runs only once the lock is held.
			if (!TryEnterReadLock(LockTimeout))
				ThrowAndLogTimeoutError(InstanceID, "EnterReadLock", FctName);
			LogEnter(InstanceID, "EnterReadLock", FctName);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void EnterUpgradeableReadLock( int InstanceID, string FctName )
			{
			if (!TryEnterUpgradeableReadLock(LockTimeout))
				ThrowAndLogTimeoutError(InstanceID, "EnterUpgradeableReadLock", FctName);
			LogEnter(InstanceID, "EnterUpgradeableReadLock", FctName);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void EnterWriteLock( int InstanceID, string FctName )
			{
			if (!TryEnterWriteLock(LockTimeout))
				ThrowAndLogTimeoutError(InstanceID, "EnterWriteLock", FctName);
			LogEnter(InstanceID, "EnterWriteLock", FctName);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ExitReadLock( int InstanceID, string FctName )
			{
			try
				{
				// Calls the inherited parameterless overload, not this method.
				ExitReadLock();
				}
			catch (SynchronizationLockException)
				{
				LogSynchronizationLockException(InstanceID, "ExitReadLock", FctName);
				// A bare throw keeps the original stack trace after the error has been logged.
				throw;
				}
			LogExit(InstanceID, "ExitReadLock", FctName);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ExitUpgradeableReadLock( int InstanceID, string FctName )
			{
			try
				{
				ExitUpgradeableReadLock();
				}
			catch (SynchronizationLockException)
				{
				LogSynchronizationLockException(InstanceID, "ExitUpgradeableReadLock", FctName);
				throw;
				}
			LogExit(InstanceID, "ExitUpgradeableReadLock", FctName);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ExitWriteLock( int InstanceID, string FctName )
			{
			try
				{
				ExitWriteLock();
				}
			catch (SynchronizationLockException)
				{
				LogSynchronizationLockException(InstanceID, "ExitWriteLock", FctName);
				throw;
				}
			LogExit(InstanceID, "ExitWriteLock", FctName);
			}
		#endregion
		}
	}
