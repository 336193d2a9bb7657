/*
 * Wraps one server patient record as a client object that reads and writes its data through
 * Global.g_NoahServer. The constructor copies the record's fields, seeds per-module hash slots and
 * loads the patient's sessions. Refresh reloads the record by ID and clears the root's current
 * patient when the server no longer has it. Setup reads and writes are keyed by the patient GUID
 * and a module ID, and each write first stores a SHA1 of its bytes in a PatientSetupSHA1Inf slot.
 * Sessions sit in a collection that Update rebuilds, and session and action lookups return null
 * when nothing matches.
 */
using System;
using System.Collections.Generic;

using Privevex.Noah.ClientIF;
using PrivevexEQATECLog;
using NOAHErrorHandling;
using NoahServerProxy;

namespace Privevex.Noah.ClientCore {
/// <summary>
/// Pairs a module ID with the hash of the last patient setup written for it; SHA1 stays null until
/// a write.
/// </summary>
class PatientSetupSHA1Inf {
	#region Constructor/Destructor
	// -----------------------------------------------------------------------------
	internal PatientSetupSHA1Inf(int moduleID, byte[] sHA1) {
		// Stores the reference it is given; a null SHA1 marks a module with no recorded write.
		ModuleID = moduleID ;
		SHA1 = sHA1 ;
	}
	#endregion Constructor/Destructor

    #region inner members
	/// <summary>
	/// Both fields are mutable: UpdatePatientSetupSHA1List replaces SHA1 on the existing list entry
	/// rather than adding a new one.
	/// </summary>
	internal int ModuleID;
	internal byte[] SHA1;
    #endregion inner members
}

// ===============================================================================
public class Patient : BaseObject , IPatient , IChainOfResponsibility {
	#region Constructor/Destructor

	// -----------------------------------------------------------------------------
	public void Log(int InstanceID, string Blancs) {
        // Builds a single log line by calling each accessor, with no separator between fields, as
        // in ActivePatient=1Address1=...; Blancs is prepended as given. Null strings print as
        // empty, and DateTime and Guid values use their default ToString.
        EQATECLog.Log.DoLog(Blancs
                          + "Patient("
                          + "ActivePatient=" + ActivePatient(InstanceID)
                          + "Address1=" + Address1(InstanceID)
                          + "Address2=" + Address2(InstanceID)
                          + "Address3=" + Address3(InstanceID)
                          + "BirthDate=" + BirthDate(InstanceID)
                          + "City=" + City(InstanceID)
                          + "PatientNo=" + PatientNo(InstanceID)
                          + "Country=" + Country(InstanceID)
                          + "CreatedBy=" + CreatedBy(InstanceID)
                          + "CreateDate=" + CreateDate(InstanceID)
                          + "EMail=" + EMail(InstanceID)
                          + "FirstName=" + FirstName(InstanceID)
                          + "LastName=" + LastName(InstanceID)
                          + "Gender=" + Gender(InstanceID)
                          + "HomeTelephone=" + HomeTelephone(InstanceID)
                          + "Insurance1=" + Insurance1(InstanceID)
                          + "Insurance2=" + Insurance2(InstanceID)
                          + "MiddleName=" + MiddleName(InstanceID)
                          + "MobilePhone=" + MobilePhone(InstanceID)
                          + "PatientGUID=" + PatientGUID(InstanceID)
                          + "PostalCode=" + PostalCode(InstanceID)
                          + "Province=" + Province(InstanceID)
                          + "Physician=" + Physician(InstanceID)
                          + "Referral=" + Referral(InstanceID)
                          + "Salutation=" + Salutation(InstanceID)
                          + "SessionCount=" + SessionCount(InstanceID)
                          + "SSNumber=" + SSNumber(InstanceID)
                          + "Title=" + Title(InstanceID)
                          + "WorkTelephone=" + WorkTelephone(InstanceID)
                          + "Other1=" + Other1(InstanceID)
                          + "Other2=" + Other2(InstanceID)
                          + ")"
                          );
    }

	// -----------------------------------------------------------------------------
	public Patient(int InstanceID, NoahDataObjects.Patient patient) {
		// Must come first: Update below asks the server for sessions by m_ID, which this call
		// sets.
		SetPatientMembers(patient);

        // Sessions is created before Update() so anything it touches finds the collection in
        // place.
        Sessions = new NoahObjectsCollectionWithChain<Session, Patient>(this);

		// Seeded with module IDs 0, 1 and 2 and null hashes, a null meaning no write yet; any
		// other module ID gets a slot on its first write.
		PatientSetupSHA1 = new List<PatientSetupSHA1Inf>();
		// suites at the moment
		PatientSetupSHA1.Add(new PatientSetupSHA1Inf(0, null));
		PatientSetupSHA1.Add(new PatientSetupSHA1Inf(1, null));
		PatientSetupSHA1.Add(new PatientSetupSHA1Inf(2, null));

		// Makes a server call from inside the constructor, so a server failure propagates out of
		// new Patient and no object is returned.
		Update();
	}
	#endregion Constructor/Destructor


    #region Setup hashes and sessions
    // -----------------------------------------------------------------------------
    private int GetIndexPatientSetupSHA1List(int ModuleID) {
        // Linear search for the first entry with this module ID; on a miss the loop leaves i equal
        // to Count, which becomes the index of the appended entry. Example: with IDs 0, 1, 2 and
        // ModuleID 5, i ends at 3, an entry for 5 is added at index 3, and 3 is returned.
        int i;
        for (i = 0; i < PatientSetupSHA1.Count; i++) {
            if (PatientSetupSHA1[i].ModuleID == ModuleID) {
                break;
            }
        }
        // A module not in the list yet gets its own entry.
        if (i == PatientSetupSHA1.Count) {
            PatientSetupSHA1.Add(new PatientSetupSHA1Inf(ModuleID, null));
        }
        return i;
    }


    // -----------------------------------------------------------------------------
    private void UpdatePatientSetupSHA1List(int ModuleID, byte[] PatientSetup) {

        System.Security.Cryptography.SHA1 sha1;
        // A fresh SHA1 object for each call, disposed once the hash is taken.
        sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();

        byte[] thisSHA1;
        // A null setup is stored as an empty array, which differs from the null of a slot never
        // written.
        if (PatientSetup == null) {
            thisSHA1 = new byte[0];
        }
        else {
            // ComputeHash gives 20 bytes for any input, an empty array included, so an empty setup
            // and a null setup leave different hashes.
            thisSHA1 = sha1.ComputeHash(PatientSetup);
        }
        sha1.Dispose();

        // Hash is updated before the server write, so it changes even if that write fails.
        PatientSetupSHA1[GetIndexPatientSetupSHA1List(ModuleID)].SHA1 = thisSHA1;
    }

	// -----------------------------------------------------------------------------
	bool IChainOfResponsibility.HandleRequest(Notification nt) {
		// Accepts every notification without acting on it; the result is true whatever nt holds.
		return true;
	}

	// -----------------------------------------------------------------------------
	/// <summary>
	/// Loads the patient's sessions from the server.
	/// </summary>
	private void Update() {
		// Uses the root's InstanceID, not a caller's. Clear runs only after GetSessions returns,
		// so if that call throws, the old session list stays intact.
		NoahDataObjects.Session[] sessions = Global.g_NoahServer.GetSessions(Global.g_Root.InstanceID, m_ID);
		Sessions.ObjectList.Clear();
		foreach (NoahDataObjects.Session s in sessions) {
			// Each server record becomes a new Session object, so Session references taken before
			// an Update are no longer the ones in the list.
			Sessions.Add(new Session(s));
		}
	}

	#endregion Setup hashes and sessions

    #region inner members
	internal short      m_ActivePatient;	                        // enCfg
	internal string		m_Address1;			                        // enCfg
	internal string		m_Address2;			                        // enCfg
	internal string		m_Address3;			                        // enCfg
	/// <summary>
	/// BirthDate and CreateDate are non-nullable DateTime values, copied from the record as they
	/// are.
	/// </summary>
	internal DateTime	m_BirthDate;		                        // enCfg
	internal string		m_City;				                        // enCfg
	/// <summary>
	/// Held as a string, while HIPAALogRec and FormatPatient carry the patient number as an int.
	/// </summary>
	internal string		m_PatientNo;		                        // system generated
	internal string		m_Country;			                        // enCfg
	internal string		m_CreatedBy;		                        // Initials
	internal DateTime	m_CreateDate;   			                // System generated
	internal string		m_EMail;			                        // enCfg
	internal string		m_FirstName;		                        // enCfg
	internal short		m_Gender;			                        // enCfg
	internal string		m_HomeTelephone;	                        // enCfg
	internal string		m_Insurance1;		                        // enCfg
	internal string		m_Insurance2;		                        // enCfg
	internal string		m_LastName;			                        // enCfg
	internal string		m_MiddleName;		                        // enCfg
	internal string		m_MobilePhone;		                        // enCfg
    internal Guid   	m_PatientGUID;   			                // System generated, primary key for session/actions
	internal string		m_Referral;			                        // enCfg
	internal string		m_Salutation;		                        // enCfg
	internal int		m_SessionCount;		                        // DB
	internal string		m_SSNumber;			                        // enCfg
	internal string		m_Title;			                        // enCfg
	internal string		m_PostalCode	;	                        // enCfg
	internal string		m_Physician;		                        // enCfg
	internal string		m_Province;			                        // enCfg
	internal string		m_WorkTelephone;	                        // enCfg
	internal string		m_Other1;			                        // enCfg
	internal string		m_Other2;			                        // enCfg

	/// <summary>
	/// One entry per module ID, found by linear search; entries are added by the constructor and
	/// GetIndexPatientSetupSHA1List and never removed in this class.
	/// </summary>
	private List<PatientSetupSHA1Inf> PatientSetupSHA1;
	/// <summary>
	/// Created with this patient passed in; Update refills it, and the session methods below read
	/// and change it.
	/// </summary>
	internal NoahObjectsCollectionWithChain<Session, Patient> Sessions ;
	private List<ISession> ISessions;
	#endregion inner members

	#region Properties
	// -----------------------------------------------------------------------------
	public short ActivePatient(int InstanceID) { return(m_ActivePatient); }

	// -----------------------------------------------------------------------------
	public string Address1(int InstanceID) { return(m_Address1); }

	// -----------------------------------------------------------------------------
	public string Address2(int InstanceID) { return(m_Address2); }

	// -----------------------------------------------------------------------------
	public string Address3(int InstanceID) { return(m_Address3); }

	// -----------------------------------------------------------------------------
	public DateTime BirthDate(int InstanceID) { return(m_BirthDate); }

	// -----------------------------------------------------------------------------
	public string City(int InstanceID) { return(m_City); }

	// -----------------------------------------------------------------------------
	public string PatientNo(int InstanceID) { return(m_PatientNo); }

	// -----------------------------------------------------------------------------
	public string Country(int InstanceID) { return(m_Country); }

	// -----------------------------------------------------------------------------
	public string CreatedBy(int InstanceID) { return(m_CreatedBy); }

	// -----------------------------------------------------------------------------
	public DateTime CreateDate(int InstanceID) { return(m_CreateDate); }

	// -----------------------------------------------------------------------------
	public string EMail(int InstanceID) { return(m_EMail); }

	// -----------------------------------------------------------------------------
	public string FirstName(int InstanceID) { return(m_FirstName); }

	// -----------------------------------------------------------------------------
	public short Gender(int InstanceID) { return(m_Gender); }

	// -----------------------------------------------------------------------------
	public string HomeTelephone(int InstanceID) { return(m_HomeTelephone); }

	// -----------------------------------------------------------------------------
	public string Insurance1(int InstanceID) { return(m_Insurance1); }

	// -----------------------------------------------------------------------------
	public string Insurance2(int InstanceID) { return(m_Insurance2); }

	// -----------------------------------------------------------------------------
	public string LastName(int InstanceID) { return(m_LastName); }

	// -----------------------------------------------------------------------------
	public string MiddleName(int InstanceID) { return(m_MiddleName); }

	// -----------------------------------------------------------------------------
	public string MobilePhone(int InstanceID) { return(m_MobilePhone); }

	// -----------------------------------------------------------------------------
	public Guid PatientGUID(int InstanceID) { return(m_PatientGUID); }

	// -----------------------------------------------------------------------------
	public string PostalCode(int InstanceID) { return(m_PostalCode); }

	// -----------------------------------------------------------------------------
	public string Province(int InstanceID) { return(m_Province); }

	// -----------------------------------------------------------------------------
	public string Physician(int InstanceID) { return(m_Physician); }

	// -----------------------------------------------------------------------------
	public string Referral(int InstanceID) { return(m_Referral); }

	// -----------------------------------------------------------------------------
	public string Salutation(int InstanceID) { return(m_Salutation); }

	// -----------------------------------------------------------------------------
	public int SessionCount(int InstanceID) { return(m_SessionCount); }

	// -----------------------------------------------------------------------------
	public string SSNumber(int InstanceID) { return(m_SSNumber); }

	// -----------------------------------------------------------------------------
	public string Title(int InstanceID) { return(m_Title); }

	// -----------------------------------------------------------------------------
	public string WorkTelephone(int InstanceID) { return(m_WorkTelephone); }

	// -----------------------------------------------------------------------------
	public string Other1(int InstanceID) { return(m_Other1); }

	// -----------------------------------------------------------------------------
	public string Other2(int InstanceID) { return(m_Other2); }


	// -----------------------------------------------------------------------------
	public void Refresh(int InstanceID, int patientId) {
		// A patient that no longer exists clears the current patient when it is the current one and
		// leaves this object's fields as they were; else it stays current and locked.
		Global.g_NoahServer.GetPatient(InstanceID, patientId, out NoahDataObjects.Patient patient);
		if (patient == null) {
            if (Global.g_Root.CurrentPatientID == patientId)
                Global.g_Root.ClearPatient();
		}
		else {
            // Sessions refresh before the fields are replaced, under the patient state as it
            // stood.
            Update();
            // Replaces every field, m_ID included, with the reloaded record; the PatientSetupSHA1
            // hashes are left as they were.
            SetPatientMembers(patient);
			CheckPatientSetupChanged(false); // avoid event rising
		}
	}


	// -----------------------------------------------------------------------------
	private void SetPatientMembers(NoahDataObjects.Patient patient) {
		// Plain field copy with no checks; a null record throws NullReferenceException here,
		// before any field changes.
		this.m_ID					= patient.ID;
		this.m_ActivePatient		= patient.ActivePatient;
		this.m_Address1				= patient.Address1;
		this.m_Address2				= patient.Address2;
		this.m_Address3				= patient.Address3;
		this.m_BirthDate			= patient.BirthDate;
		this.m_City					= patient.City;
		this.m_PatientNo			= patient.PatientNo;
		this.m_Country				= patient.Country;
		this.m_CreatedBy			= patient.CreatedBy;
		this.m_CreateDate			= patient.CreateDate;
		this.m_EMail				= patient.EMail;
		this.m_FirstName			= patient.FirstName;
		this.m_Gender				= patient.Gender;
		this.m_HomeTelephone		= patient.HomeTelephone;
		this.m_Insurance1			= patient.Insurance1;
		this.m_Insurance2			= patient.Insurance2;
		this.m_LastName				= patient.LastName;
		this.m_MiddleName			= patient.MiddleName;
		this.m_MobilePhone			= patient.MobilePhone;
		// Setup reads and writes key the server by this GUID rather than by m_ID.
		this.m_PatientGUID			= patient.PatientGUID;
		this.m_Referral				= patient.Referral;
		this.m_Salutation			= patient.Salutation;
		this.m_SessionCount			= patient.SessionCount;
		this.m_SSNumber				= patient.SSNumber;
		this.m_Title				= patient.Title;
		this.m_PostalCode		    = patient.PostalCode;
		this.m_Physician			= patient.Physician;
		this.m_Province				= patient.Province;
		this.m_WorkTelephone		= patient.WorkTelephone;
		this.m_Other1				= patient.Other1;
		this.m_Other2				= patient.Other2;
	}


	// -----------------------------------------------------------------------------
	public byte[] GetPatientSetup(int InstanceID, int moduleID) {
        // Any non-SUCCESS result is returned as null, so callers cannot tell a missing setup from
        // a failed call.
        short result = Global.g_NoahServer.GetPatientSetup(InstanceID, this.m_PatientGUID, moduleID, out byte[] patientSetup);
        if (result == NoahServerProxy.Constants.SUCCESS) {
            return patientSetup;
        }

        return null;
    }


	// -----------------------------------------------------------------------------
	public void CheckPatientSetupChanged(bool FireEvent) {
		System.Diagnostics.Debug.Assert(false, "Shall I implement this method ?");
	}

	// -----------------------------------------------------------------------------
	public void SetPatientSetup(int InstanceID, int moduleID, byte[] clientSetup) {
		// The hash is taken from clientSetup before it is sent, so both see the same bytes.
		UpdatePatientSetupSHA1List(moduleID, clientSetup);
		// The bytes are sent as given, a null setup included; a module ID other than 0, 1 or 2
		// already got its hash slot in the call above.
		Global.g_NoahServer.UpdatePatientSetup(InstanceID, this.m_PatientGUID, moduleID, clientSetup);
	}

	// -----------------------------------------------------------------------------
	public void Refresh(int InstanceID) {
        // Reloads the patient that the root holds as current, which may differ from the patient
        // this object was built for; Refresh then overwrites this object's fields with that
        // record.
        Refresh(InstanceID, Global.g_Root.CurrentPatientID);
    }
	#endregion Methods

	// -----------------------------------------------------------------------------
	private ISession ConvertToI(Session s) {
		// Session converts to ISession implicitly, so this returns the same object with no copy.
		return s;
	}

	// -----------------------------------------------------------------------------
	public List<ISession> SessionsIF(int InstanceID) {
        // A new list on each call, holding the same session objects; adding to it or removing from
        // it leaves Sessions unchanged.
        var iSessions = new List<ISession>();
        foreach (var session in Sessions) {
            iSessions.Add( ConvertToI(session));
        }
        return iSessions ;
    }

	// -----------------------------------------------------------------------------
	public ISession GetSession(int InstanceID,int SessionId) {
        // A null session means no session with that ID under this instance; callers get null, not
        // an exception.
        Session session = Sessions.getObject(SessionId);

        if (session == null)
            return null;
        else
            return ConvertToI(session);
    }

	// -----------------------------------------------------------------------------
	public void AddSession(int InstanceID, Session s) {
        // Adds only to the local collection; no server call is made.
        this.Sessions.Add(s);
    }

	// -----------------------------------------------------------------------------
	public bool RemoveSession(int InstanceID, int SessionID) {
		// Looking up first means a missing ID returns false without calling remove; only the local
		// collection changes, and the server is not told.
		ISession ISes = GetSession(InstanceID, SessionID);
		if (ISes != null) {
            // remove is given the ID, not the ISession found above.
            Sessions.remove(SessionID);
			return true;
        }
        return false ;
    }

#region Actions
	/// <summary>
	/// Searches only the root's current session, not all of this patient's sessions, so an action
	/// in another session of the same patient gives null.
	/// </summary>
	public IAction GetAction(int InstanceID, int ActionID) {
        ISession ISes ;
        // A NoahException here means there is no current session; it is treated like a missing
        // session and gives null.
        try {
            // The session ID comes from Global.g_Root for this InstanceID, so ActionID is looked
            // up under whichever session is current there.
            ISes = this.GetSession(InstanceID, Global.g_Root.CurrentSessionID(InstanceID));
        }
        catch (NoahException) {
            // no session available
            return null;
        }

        if (ISes == null) {
            return null;
        }

		// The result passes straight through from the session, null included.
		return ISes.GetAction(InstanceID, ActionID);
    }

	#endregion Actions
}
}
