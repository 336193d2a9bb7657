/*
 * Starts and stops the client core, and wraps a server-side user whose per-module setups are read
 * and written through the global server proxy. Start reads the command-line switches and counts
 * this process among the connected clients in settings shared through a memory-mapped file. It
 * then brings up remoting, tracking and the client interface, and may start a thread that copies
 * the settings file about once a week. Stop takes the client back out of the count, ends that
 * thread, unregisters from the server and shuts remoting down. User keeps a SHA-1 hash of the last
 * setup it saw or wrote for each module.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;

using CommonUtil;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore {
// ===============================================================================
public class ClientApp {
	#region Private static members
	public static bool TrackRemoteObjects = false ;
	#endregion Private static members

	#region Private fields
	private NCTrackingHandler	TrackHandler ;
	private ClientRemoting	Remoting ;
    private INoahClient ClientIF;
    private int InstanceID ;

	/// <summary>
	/// Static, so Stop on any instance can wake the backup thread's wait early; being auto-reset,
	/// one Set releases one wait.
	/// </summary>
	private static AutoResetEvent ThreadStopEvent = new AutoResetEvent(false) ;
	/// <summary>
	/// 7*24*60 = 10080 minutes, used two ways: as a wait of 10080*60*1000 = 604,800,000 ms (fits in
	/// int) and as a FILETIME offset of 10080*600,000,000 = 6.048e12 ticks.
	/// </summary>
	private static double BackupWaitTimeMinutes = 7 * 24 * 60 ;	// one week
	private static object SettingsFileBackupLock = new object();
	/// <summary>
	/// Only Stop sets this, and nothing in this file resets it; the loop reads it both before and
	/// after each wait.
	/// </summary>
	private static bool SettingsThreadMustStop = false;
	#endregion Private fields

	#region Construction/Destruction
	// -----------------------------------------------------------------------------
	public ClientApp() {
	}
	#endregion Construction/Destruction

	#region private methods
	// -----------------------------------------------------------------------------
	private void Cleanup() {
	}

	// -----------------------------------------------------------------------------
	private static void MyUnhandledExceptionHandler(Object sender, UnhandledExceptionEventArgs args) {
        Trace.WriteLine("Unhandled exception in ClientApp execution: " + args.ExceptionObject);

	}

	// -----------------------------------------------------------------------------
	private static void SettingsBackupThread() {
		// Hi, you may be frustrated by this code but there is
		// a good reason behind it. Suppose an habitual hard disk 
		// profiler that switch noah off when it's not use, then
		// avoid attempt to do a backup for ever.
		MemoryMappedFile.Instance.Lock() ;		// wait indefinitely
		// If the shared schedule is still in the future, the thread returns here and never enters
		// the loop, so that process makes no backup for its whole run.
		try {
			if (GlobalSetting.Default.NextSettingsBackupSchedule > DateTime.UtcNow.ToFileTimeUtc()) {
				return;
			}
		}
		finally {
			MemoryMappedFile.Instance.Unlock() ;
		}

		// Held for the whole loop; Stop takes the same lock after setting the flag, so it waits
		// here until the loop ends.
		lock (SettingsFileBackupLock) {
			// Each pass waits a full week or until Stop signals, so even an overdue backup happens
			// only after the first wait.
			while (!SettingsThreadMustStop) {
				
				try {
					// An interrupt ends the wait the same way a Set does, and the flag is checked
					// again below.
					ThreadStopEvent.WaitOne((int)(BackupWaitTimeMinutes * 60 * 1000), true);	// wait for the next backup time
				}
				catch (ThreadInterruptedException ) {
				}

				if (!SettingsThreadMustStop) {
					// backup
					MemoryMappedFile.Instance.Lock() ;		// wait indefinitely
					try {
						// Checked again under the lock because another process sharing these
						// settings may already have made the backup and moved the schedule
						// forward; this pass then does nothing.
						if ( GlobalSetting.Default.NextSettingsBackupSchedule <= DateTime.UtcNow.ToFileTimeUtc()) {
							// ok from a timestamp point of view

                            string FileName = Util.GetExecPath() + @"settings.config";
                            // Plain concatenation, so GetExecPath and BackupPath must end with a
                            // directory separator.
                            string DestinationFileName = GlobalSetting.Default.BackupPath + @"settings.config" ;

							if (File.Exists(FileName)) {
								// A copy that fails (folder missing, file in use) waits for the next period.
								try {
									File.Copy(FileName , DestinationFileName, true );
								}
								catch (Exception e) {
									Trace.WriteLine("ClientApp.SettingsBackupThread: " + e.Message);
								}
							}
							// Moved a week ahead even when the source is missing or the copy
							// failed; for example, now T gives T + 6.048e12 ticks.
							GlobalSetting.Default.NextSettingsBackupSchedule 
								= DateTime.UtcNow.ToFileTimeUtc() + (long)(BackupWaitTimeMinutes * TimeSpan.TicksPerMinute) ;
						}
					}
					finally {
						MemoryMappedFile.Instance.Unlock() ;
					}
				}
			}
		}
	}

	// -----------------------------------------------------------------------------
	public bool Start(string[] args, out INoahClient ClientCoreIF, out int IID) {

        // Nothing here changes this afterwards, so the IID handed out is 0.
        this.InstanceID = 0 ;
        this.ClientIF = null ;

		// Each call to Start adds the handler again; it only traces the exception.
		AppDomain.CurrentDomain.UnhandledException +=
			new UnhandledExceptionEventHandler(MyUnhandledExceptionHandler);

		// [/c] - Generate missing client configuration
		// [/g] - Use Guest Account

        if (args != null) {
            // Switches are compared case-insensitively and unknown ones are ignored; the two flags
            // are only ever set to true here.
            foreach (string Arg in args) {
                if (Arg.ToLower() == "/c") {
                    NoahDataObjects.Constants.CreateMissingSetup = true;
                }
                if (Arg.ToLower() == "/g") {
                    NoahDataObjects.Constants.GuestAccount = true;
                }
            }
        }

		// Create returning false leads to Open on the existing mapping; either way the block below
		// ends with Unlock.
		if (!MemoryMappedFile.Instance.Create(Constants.MMFPath)) {
			MemoryMappedFile.Instance.Open(Constants.MMFPath) ;
		}
		try {
			// True means no other client holds the cookie, so any stale count is cleared before
			// this client adds itself.
			if (NoahDataObjects.Session.CreateApplicationCookie()) {
                // no one is running, reset the new application cookie
				GlobalSetting.Default.ConnectedClients = 0 ;
			}
			else {
				// some body is running, do nothing
			}
		}
		finally {					/* whatever 1 is running or 2 fails to get the cookie */
			GlobalSetting.Default.ConnectedClients += 1 ;

			// Only the first client upgrades settings when the installed version differs; later
			// clients just record this version as the previous one.
			if (GlobalSetting.Default.ConnectedClients == 1) {

				if (GlobalSetting.Default.InstalledVersion != GlobalSetting.Default.ThisVersion) {
					Util.UpgradeNoahSettings() ;
				}
			}
			else if (GlobalSetting.Default.PreviousVersion != GlobalSetting.Default.ThisVersion) {
				GlobalSetting.Default.PreviousVersion = GlobalSetting.Default.ThisVersion ;
			}

			MemoryMappedFile.Instance.Unlock() ;
		}

        // Copied into the data-object constants before remoting is initialized.
        NoahDataObjects.Constants.MMFPath = Constants.MMFPath;
        NoahDataObjects.Constants.clientUserName = Constants.clientUserName;
        Remoting = new ClientRemoting() ;
        Remoting.Initialize();
        TrackHandler = new NCTrackingHandler();

        ClientIF = new NoahClient();
        ClientCoreIF = this.ClientIF;

        IID = this.InstanceID;

		// The thread is not marked background, so Stop is what ends it; without a scheduled
		// backup, the next time is a week ahead only if Settings.config exists in NoahPath, and
		// otherwise the largest DateTime, so it never becomes due.
		if (GlobalSetting.Default.BackupIsScheduled) {
            Thread backupThread = new Thread(SettingsBackupThread);
			backupThread.Start();
        } else {
			// backup only if fish environment havent been setup ...
			// it would erase settings from a previous installation
			// case 31102
			GlobalSetting.Default.NextSettingsBackupSchedule =
				File.Exists(Path.Combine(Constants.NoahPath, "Settings.config")) ?
					DateTime.UtcNow.ToFileTimeUtc() + (long)(BackupWaitTimeMinutes * TimeSpan.TicksPerMinute)
					: DateTime.MaxValue.ToFileTimeUtc() ;
        }

		// With /c the current client settings are written out.
		if (NoahDataObjects.Constants.CreateMissingSetup) {
            RegistryBrowser.ClientSettingsSave();
		}

		// Every path that gets this far returns true; failures above come out as exceptions.
		return true ;
	}

	// -----------------------------------------------------------------------------
	public void Stop() {
		// The decrement takes the same lock as the other updates to the shared settings.
		MemoryMappedFile.Instance.Lock() ;
		try {
			GlobalSetting.Default.ConnectedClients -= 1 ;
		}
		finally {
			MemoryMappedFile.Instance.Unlock() ;
		}


		if (GlobalSetting.Default.BackupIsScheduled) {
			// The flag and the event end the thread's wait; taking the backup lock then waits out
			// a backup in progress.
			SettingsThreadMustStop = true ;
			ThreadStopEvent.Set() ;
			// The empty block acquires the lock only after the backup thread has released it, that
			// is, after its loop ends or a copy in progress finishes; if the thread returned
			// early, this acquires at once.
			lock (SettingsFileBackupLock) {
			}
		}

		// Leaving the server releases the patient locks of this client core.
		try {
			// Errors are traced and swallowed, so Uninitialize still runs.
			if (Global.g_NoahServer != null)
				Global.g_NoahServer.UnregisterClient(Global.g_NoahServerCookie);
		}
		catch (Exception e) {
			Trace.WriteLine("ClientApp.Stop: " + e.Message);
		}
        // Remoting is created in Start, so Stop needs a prior Start.
        Remoting.Uninitialize();
    }
	#endregion private methods
}

// ===============================================================================
class UserSetupSHA1Inf {
	#region Constructor/Destructor
	// -----------------------------------------------------------------------------
	internal UserSetupSHA1Inf(int moduleID, byte[] sHA1) {
		ModuleID = moduleID ;
		SHA1 = sHA1 ;
	}
	#endregion Constructor/Destructor

    #region inner members
	/// <summary>
	/// Key of the entry. A null SHA1 means no hash has been taken yet, and an empty array means the
	/// setup was recorded as absent.
	/// </summary>
	internal int ModuleID;
	internal byte[] SHA1;
    #endregion inner members
}

// ===============================================================================
public class User : BaseObject, IUser {

	#region inner members
	internal string      m_UserInitials ;
	internal string      m_UserName ;
	internal DateTime    m_CreateDate ;

	#endregion inner members


	#region Constructor/Destructor
	// -----------------------------------------------------------------------------
	public User(NoahDataObjects.User user) {

        this.m_ID               = user.ID ;
        this.m_UserInitials     = user.UserInitials ;
        this.m_UserName         = user.UserName ;
        this.m_CreateDate       = user.CreateDate;

		// One entry for each module ID from 0 to ActionsModuleId inclusive; were that constant 3,
		// the entries would be 0, 1, 2 and 3, each with a null hash.
		UserSetupSHA1 = new List<UserSetupSHA1Inf>();
		// actions only at the moment
		for (int i = 0; i < NoahDataObjects.Constants.ActionsModuleId + 1; i++) {
			UserSetupSHA1.Add(new UserSetupSHA1Inf(i, null));
		}
	}
	#endregion Constructor/Destructor

	#region properties
	// -----------------------------------------------------------------------------
	public string UserInitials(int InstanceID) { return(this.m_UserInitials); }
	// -----------------------------------------------------------------------------
	public string UserName(int InstanceID) { return(m_UserName); }
	// -----------------------------------------------------------------------------
	public DateTime CreateDate(int InstanceID) { return(m_CreateDate); }
	#endregion properties
        
	#region User Setup
	private List<UserSetupSHA1Inf> UserSetupSHA1 ;

	// -----------------------------------------------------------------------------
	private int GetIndexUserSetupSHA1List(int ModuleID) {
		int i ;
		// Linear search where the first match wins; i ends at Count if nothing matches.
		for (i = 0; i < UserSetupSHA1.Count; i++) {
			if(UserSetupSHA1[i].ModuleID == ModuleID) {
				break ;
			}
		}
		// A module not in the list yet gets its own entry.
		if (i == UserSetupSHA1.Count) {
			// The index of the new entry equals the old Count, so i is still correct; with 4
			// entries and module 9, i = 4 and the entry is added at index 4.
			UserSetupSHA1.Add(new UserSetupSHA1Inf(ModuleID, null));
		}
		return i ;
	}

	// -----------------------------------------------------------------------------
	private void UpdateUserSetupSHA1List(int ModuleID, byte[] UserSetup) {

        System.Security.Cryptography.SHA1 sha1;
        sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider(); 
        byte[] thisSHA1 ;
        if (UserSetup == null) {
			// A missing setup gets an empty hash, kept apart from the null hash of an entry that
			// was never updated.
			thisSHA1 = new byte[0] ;
		}
		else {
            thisSHA1 = sha1.ComputeHash(UserSetup);
		}
		sha1.Dispose();

		UserSetupSHA1[GetIndexUserSetupSHA1List(ModuleID)].SHA1 = thisSHA1 ;
	}


	// -----------------------------------------------------------------------------
	public void CheckUseretupChanged(bool FireEvent) {
		System.Diagnostics.Debug.Assert(false, "Shall I implement this method");
	}

	// -----------------------------------------------------------------------------
	public byte[] GetUserSetup(int InstanceID, int ModuleID)  {
        byte[] userSetup;
        // A result other than SUCCESS becomes null, the same as a missing setup.
        var res = Global.g_NoahServer.GetUserSetup(InstanceID, this.m_UserInitials, ModuleID, out userSetup);
        if (res == NoahServerProxy.Constants.SUCCESS) {
            return userSetup;
        }
        return null;
    }

	// -----------------------------------------------------------------------------
	public void DeleteUserSetup(int InstanceID, int ModuleId)  {
        Global.g_NoahServer.DeleteUserSetup(InstanceID, this.m_UserInitials, ModuleId);
    }

	// -----------------------------------------------------------------------------
	public void PutUserSetup(int InstanceID, int ModuleID, byte[] newVal) {
        // The hash is updated before the server write, so it holds the new value even if the write
        // throws.
        UpdateUserSetupSHA1List(ModuleID, newVal);
		Global.g_NoahServer.PutUserSetup(InstanceID, this.m_UserInitials, ModuleID, newVal);
	}

	// -----------------------------------------------------------------------------
	public void UserUpdated(int InstanceID)  {
        NoahDataObjects.User u;
		// Only name and create date are refreshed; the initials are the lookup key and stay as
		// they are.
		Global.g_NoahServer.GetUser(InstanceID, this.m_UserInitials, out u);
        this.m_UserName = u.UserName;
        this.m_CreateDate = u.CreateDate;
    }

	// -----------------------------------------------------------------------------
	public void UserSetupDeleted(int InstanceID, int ModuleID) {
        // A deleted setup is hashed as no setup, as a failed read is in UserSetupUpdated.
        this.UpdateUserSetupSHA1List(ModuleID, null);
        this.CheckUseretupChanged(true);
	}

	// -----------------------------------------------------------------------------
	public void UserSetupUpdated(int InstanceID, int ModuleID) {

        byte[] setup ;
        // A failed read is hashed as no setup, the same way a deletion is.
        if (Global.g_NoahServer.GetUserSetup(InstanceID, this.m_UserInitials, ModuleID, out setup) != NoahServerProxy.Constants.SUCCESS) {
            setup = null;
        }
        this.UpdateUserSetupSHA1List(ModuleID, setup);
        this.CheckUseretupChanged(true);
	}
#endregion User Setup
}
}
