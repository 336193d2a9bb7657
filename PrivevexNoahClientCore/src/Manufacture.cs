/*
 * Turns server-side data records into remotable client objects and renders HIPAA log entries as
 * text. Manufacture holds a code and a name, copied either from a NoahDataObjects.Manufacture or
 * from two arguments. HIPAALogRec holds the values of one log entry, set by its internal
 * constructor. HIPAALogFmt maps the activity enums between the client interface and
 * NoahDataObjects by member name, and builds log text for dates, patients, activity kinds, data
 * type codes and versions. ConvertNoahAction wraps a built-in converter in a chain, converts a
 * byte array, then writes a log entry through Global.g_Root. Accessors take an InstanceID that
 * these classes ignore.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore {

// ===============================================================================
public class Manufacture : RemoteByRef, IManufacture, IFactory {
	#region Constructor/Destructor

	// -----------------------------------------------------------------------------
	public Manufacture() {
		// Default state is code 0 with an empty name until one of the Initialize overloads runs.
		this.m_Code		= 0;
		this.m_Name 	= "";
	}
	#endregion

    #region IFactory implementation
	// -----------------------------------------------------------------------------
	public void Initialize(Object o) {
		// Throws InvalidCastException unless o is a NoahDataObjects.Manufacture; only Code and
		// Name are copied.
		NoahDataObjects.Manufacture m = (NoahDataObjects.Manufacture)o;
		// A null o passes the cast, since null converts to any class type, and then throws
		// NullReferenceException when Code is read.
		this.m_Code		= m.Code;
		this.m_Name 	= m.Name;
	}

	// -----------------------------------------------------------------------------
	public void Initialize(int code, string name) {
		// Stores the values as given, with no check; a null name stays null, unlike the
		// empty-string default the constructor sets.
		this.m_Code		= code;
		this.m_Name 	= name;
	}
    #endregion IFactory implementation

    #region inner members
	/// <summary>
	/// Internal, so code elsewhere in this assembly can read or set these directly; the public
	/// accessors below only return them.
	/// </summary>
	internal int		m_Code;
	internal string		m_Name;
    #endregion inner members

	#region Properties
	// -----------------------------------------------------------------------------
	public int Code(int InstanceID) {
		// InstanceID is not read; every caller gets the same stored code, whichever instance it
		// names.
		return m_Code;
	}

	// -----------------------------------------------------------------------------
	public string Name(int InstanceID) {
		return m_Name;
	}
	#endregion Properties
}

// ===============================================================================
public class HIPAALogRec : RemoteByRef, IHIPAALogRec {
    #region Constructor/Destructor

	// -----------------------------------------------------------------------------
    internal HIPAALogRec(
        long DateTime,
		string UserInitials,
		string ComputerName,
		string PatientFirstName,
		string PatientLastName,
		int PatientNo,
		HIPAAActivityType ActivityType,
		HIPAAActivityInf ActivityInf,
        short ActionDataTypeCode,
        int NoahVersionMajorPart,
        int NoahVersionMinorPart,
        int NoahVersionBuildPart,
        int NoahVersionPrivatePart,
        string Notes,
        object ProprietaryData
     ) {

		// Every argument is stored as passed, with no check or conversion. Null strings stay null,
		// enum values outside the named members are kept, and ProprietaryData keeps the caller's
		// object reference rather than a copy.
		this.m_DateTime  	= DateTime;
		this.m_UserInitials = UserInitials;
		this.m_ComputerName = ComputerName;
		this.m_PatientFirstName = PatientFirstName;
		this.m_PatientLastName = PatientLastName;
		this.m_PatientNo = PatientNo;
		this.m_ActivityType = ActivityType;
		this.m_ActivityInf  = ActivityInf ;
		this.m_ActionDataTypeCode       = ActionDataTypeCode ;
		this.m_NoahVersionMajorPart     = NoahVersionMajorPart ;
		this.m_NoahVersionMinorPart     = NoahVersionMinorPart ;
		this.m_NoahVersionBuildPart     = NoahVersionBuildPart ;
		this.m_NoahVersionPrivatePart   = NoahVersionPrivatePart ;
		this.m_Notes                    = Notes ;
		this.m_ProprietaryData          = ProprietaryData ;
	}
	#endregion Constructor/Destructor

    #region inner members
	/// <summary>
	/// A long timestamp; HIPAALogFmt.FormatDate turns such a long into text by reading it as
	/// DateTime ticks.
	/// </summary>
	internal long       		m_DateTime;
	internal string			    m_UserInitials;
	internal string             m_ComputerName ;
	internal string             m_PatientFirstName ;
	internal string             m_PatientLastName ;
	internal int                m_PatientNo ;
	internal HIPAAActivityType  m_ActivityType ;
	internal HIPAAActivityInf   m_ActivityInf ;
	/// <summary>
	/// Short code that HIPAALogFmt.FormatActionTypeCode matches against the
	/// NoahDataObjects.Constants codes; FormatActivityInf passes it there for most activity info
	/// values.
	/// </summary>
	internal short              m_ActionDataTypeCode ;
	/// <summary>
	/// Four version parts kept as separate ints; FormatVersion joins four such parts into one
	/// V-prefixed string.
	/// </summary>
	internal int                m_NoahVersionMajorPart ;
	internal int                m_NoahVersionMinorPart ;
	internal int                m_NoahVersionBuildPart ;
	internal int                m_NoahVersionPrivatePart ;
	internal string             m_Notes ;
	internal object             m_ProprietaryData ;
    #endregion inner members

	#region Properties
	// -----------------------------------------------------------------------------
	public long DateTime(int InstanceID) 		{ return m_DateTime; }
	// -----------------------------------------------------------------------------
	public string UserInitials(int InstanceID) 	{ return m_UserInitials; }
	// -----------------------------------------------------------------------------
	public string ComputerName(int InstanceID) 	{ return m_ComputerName; }
	// -----------------------------------------------------------------------------
	public string PatientFirstName(int InstanceID) { return m_PatientFirstName; }
	// -----------------------------------------------------------------------------
	public string PatientLastName(int InstanceID) 	{ return m_PatientLastName; }
	// -----------------------------------------------------------------------------
	public int PatientNo(int InstanceID) 		{ return m_PatientNo; }
	// -----------------------------------------------------------------------------
	public HIPAAActivityType ActivityType(int InstanceID) { return m_ActivityType; }
	// -----------------------------------------------------------------------------
	public HIPAAActivityInf ActivityInf(int InstanceID) { return m_ActivityInf; }
	// -----------------------------------------------------------------------------
	public short ActionDataTypeCode(int InstanceID) { return m_ActionDataTypeCode; }
	// -----------------------------------------------------------------------------
	public int NoahVersionMajorPart(int InstanceID) { return m_NoahVersionMajorPart; }
	// -----------------------------------------------------------------------------
	public int NoahVersionMinorPart(int InstanceID) { return m_NoahVersionMinorPart; }
	// -----------------------------------------------------------------------------
	public int NoahVersionBuildPart(int InstanceID) { return m_NoahVersionBuildPart; }
	// -----------------------------------------------------------------------------
	public int NoahVersionPrivatePart(int InstanceID) { return m_NoahVersionPrivatePart; }
	// -----------------------------------------------------------------------------
	public string Notes(int InstanceID) 		{ return m_Notes; }
	// -----------------------------------------------------------------------------
	public object ProprietaryData(int InstanceID) 	{ return m_ProprietaryData; }
	#endregion Properties
}

// ===============================================================================
public static class HIPAALogFmt {
    // -----------------------------------------------------------------------------
    internal static NoahDataObjects.HIPAAActivityType ToNDOActivityType(
        HIPAAActivityType at
     ) {
        // The switch has no arm that falls through, so ndoAt is definitely assigned before the
        // return below.
        NoahDataObjects.HIPAAActivityType ndoAt ;

        // Maps by member name, case by case, rather than by casting the number, so the two enums
        // may number their members differently without breaking the mapping. Example:
        // HIPAAActivityType.PatientLoaded becomes NoahDataObjects.HIPAAActivityType.PatientLoaded,
        // whatever integer each stands for.
        switch (at) {
            case HIPAAActivityType.ActivityNotSpecified :
                ndoAt = NoahDataObjects.HIPAAActivityType.ActivityNotSpecified;
                break ;

            case HIPAAActivityType.ApplicationInitialized :
                ndoAt = NoahDataObjects.HIPAAActivityType.ApplicationInitialized;
                break ;

            case HIPAAActivityType.InternalApplicationUsage :
                ndoAt = NoahDataObjects.HIPAAActivityType.InternalApplicationUsage;
                break ;

            case HIPAAActivityType.PatientCreated  :
                ndoAt = NoahDataObjects.HIPAAActivityType.PatientCreated;
                break ;

            case HIPAAActivityType.PatientLoaded  :
                ndoAt = NoahDataObjects.HIPAAActivityType.PatientLoaded;
                break ;

            case HIPAAActivityType.AccessPHIWhenApplicationIdle:
                ndoAt = NoahDataObjects.HIPAAActivityType.AccessPHIWhenApplicationIdle;
                break ;

            case HIPAAActivityType.AccessPHIOnRequest:
                ndoAt = NoahDataObjects.HIPAAActivityType.AccessPHIOnRequest;
                break ;

            case HIPAAActivityType.AccessPHIOnStart:
                ndoAt = NoahDataObjects.HIPAAActivityType.AccessPHIOnStart;
                break ;

            case HIPAAActivityType.CloseApplication :
                ndoAt = NoahDataObjects.HIPAAActivityType.CloseApplication;
                break ;

            case HIPAAActivityType.AccessTerminalIdle :
                ndoAt = NoahDataObjects.HIPAAActivityType.AccessTerminalIdle;
                break ;

            // Any value added to the interface enum later must get a case here, or logging that
            // type throws instead of mapping.
            default :
                // The message uses the enum's ToString, which prints the member name, or only the
                // number for a value that names no member.
                throw new Exception("Unhandled activity type : " + at.ToString());
            }

        return ndoAt ;
    }

	// -----------------------------------------------------------------------------
	internal static NoahDataObjects.HIPAAActivityInf ToNDOActivityInf(
        HIPAAActivityInf ai
     ) {
		// Same by-name mapping for the eight activity info members; any other value reaches the
		// default and throws, so a record with an unmapped info value cannot be converted.
		NoahDataObjects.HIPAAActivityInf ndoAi ;
		switch (ai) {
			case HIPAAActivityInf.ActivityInfNotSpecified :
				ndoAi = NoahDataObjects.HIPAAActivityInf.ActivityInfNotSpecified;
				break ;

			case HIPAAActivityInf.AddActionData__ActionDataProvided :
				ndoAi = NoahDataObjects.HIPAAActivityInf.AddActionData__ActionDataProvided ;
				break ;

			case HIPAAActivityInf.AddActionData__InputAAXML :
				ndoAi = NoahDataObjects.HIPAAActivityInf.AddActionData__InputAAXML;
				break ;

			case HIPAAActivityInf.GetActionData__PublicData :
				ndoAi = NoahDataObjects.HIPAAActivityInf.GetActionData__PublicData;
				break ;

            case HIPAAActivityInf.GetActionData__PrivateData :
				ndoAi = NoahDataObjects.HIPAAActivityInf.GetActionData__PrivateData ;
				break ;

            case HIPAAActivityInf.GetActionData__OutputAAString :
				ndoAi = NoahDataObjects.HIPAAActivityInf.GetActionData__OutputAAString ;
				break ;

            case HIPAAActivityInf.GetActionData__OutputNAAString :
				ndoAi = NoahDataObjects.HIPAAActivityInf.GetActionData__OutputNAAString ;
				break ;

            case HIPAAActivityInf.GetActionImage__Image :
				ndoAi = NoahDataObjects.HIPAAActivityInf.GetActionImage__Image ;
				break ;

			// Same rule as for activity types: a new interface value throws here until a case is
			// added.
			default :
				throw new Exception("Unhandled activity info type : " + ai.ToString());
			}

		return ndoAi ;
	}

	// -----------------------------------------------------------------------------
	internal static HIPAAActivityType FromNDOActivityType(
        NoahDataObjects.HIPAAActivityType at
    ) {
		HIPAAActivityType ifAt ;

		// Reverse of ToNDOActivityType, case for case, so each of the ten listed members comes
		// back unchanged when converted one way and then back.
		switch (at) {
			case NoahDataObjects.HIPAAActivityType.ActivityNotSpecified :
				ifAt = HIPAAActivityType.ActivityNotSpecified;
				break ;

			case NoahDataObjects.HIPAAActivityType.ApplicationInitialized :
				ifAt = HIPAAActivityType.ApplicationInitialized;
				break ;

			case NoahDataObjects.HIPAAActivityType.InternalApplicationUsage :
				ifAt = HIPAAActivityType.InternalApplicationUsage;
				break ;

			case NoahDataObjects.HIPAAActivityType.PatientCreated  :
				ifAt = HIPAAActivityType.PatientCreated;
				break ;

			case NoahDataObjects.HIPAAActivityType.PatientLoaded  :
				ifAt = HIPAAActivityType.PatientLoaded;
				break ;

			case NoahDataObjects.HIPAAActivityType.AccessPHIWhenApplicationIdle:
				ifAt = HIPAAActivityType.AccessPHIWhenApplicationIdle;
				break ;

			case NoahDataObjects.HIPAAActivityType.AccessPHIOnRequest:
				ifAt = HIPAAActivityType.AccessPHIOnRequest;
				break ;

			case NoahDataObjects.HIPAAActivityType.AccessPHIOnStart:
				ifAt = HIPAAActivityType.AccessPHIOnStart;
				break ;

			case NoahDataObjects.HIPAAActivityType.CloseApplication :
				ifAt = HIPAAActivityType.CloseApplication;
				break ;

			case NoahDataObjects.HIPAAActivityType.AccessTerminalIdle :
				ifAt = HIPAAActivityType.AccessTerminalIdle ;
				break ;

			// This is the reverse of ToNDOActivityType; both switches must list the same members
			// or a round trip throws.
			default :
				throw new Exception(string.Format("Unimplemnted mapping type : {0}" , at) );
			}

		return ifAt ;
	}

    // -----------------------------------------------------------------------------
	internal static HIPAAActivityInf FromNDOActivityInf(
        NoahDataObjects.HIPAAActivityInf ai
    ) {
		HIPAAActivityInf ifAi ;

		// Reverse of ToNDOActivityInf over the same eight members; together the two methods
		// round-trip each listed value.
		switch (ai) {
			case NoahDataObjects.HIPAAActivityInf.ActivityInfNotSpecified :
				ifAi = HIPAAActivityInf.ActivityInfNotSpecified;
				break ;

			case NoahDataObjects.HIPAAActivityInf.AddActionData__ActionDataProvided :
				ifAi = HIPAAActivityInf.AddActionData__ActionDataProvided ;
				break ;

			case NoahDataObjects.HIPAAActivityInf.AddActionData__InputAAXML :
				ifAi = HIPAAActivityInf.AddActionData__InputAAXML;
				break ;

			case NoahDataObjects.HIPAAActivityInf.GetActionData__PublicData :
				ifAi = HIPAAActivityInf.GetActionData__PublicData;
				break ;

            case NoahDataObjects.HIPAAActivityInf.GetActionData__PrivateData :
				ifAi = HIPAAActivityInf.GetActionData__PrivateData ;
				break ;

            case NoahDataObjects.HIPAAActivityInf.GetActionData__OutputAAString :
				ifAi = HIPAAActivityInf.GetActionData__OutputAAString ;
				break ;

            case NoahDataObjects.HIPAAActivityInf.GetActionData__OutputNAAString :
				ifAi = HIPAAActivityInf.GetActionData__OutputNAAString ;
				break ;

            case NoahDataObjects.HIPAAActivityInf.GetActionImage__Image :
				ifAi = HIPAAActivityInf.GetActionImage__Image ;
				break ;

			// Keep in step with ToNDOActivityInf so every value maps both ways.
			default :
				throw new Exception(string.Format("Unimplemnted mapping info : {0}" , ai) );
			}

		return ifAi ;
	}

	// -----------------------------------------------------------------------------
	private static string nullToEmptyStr(string s) {
		// Turns null into an empty string and returns any other string, an empty one included, as
		// it is.
		return (s == null) ? "" : s;
	}

	// -----------------------------------------------------------------------------
	private static string Concat(string s, string t) {
		// Each side goes through nullToEmptyStr first, so Concat(null, null) returns an empty
		// string and Concat("a", null) returns "a".
		return nullToEmptyStr(s) + nullToEmptyStr(t);
	}

	// -----------------------------------------------------------------------------
	internal static string FormatDate(long ldt)  {
		// The long is read as a tick count with DateTimeKind.Unspecified, so no time zone
		// conversion happens; a negative value, or one above DateTime.MaxValue.Ticks, makes the
		// constructor throw ArgumentOutOfRangeException. Example: a time of 14:05:09.120 prints as
		// 02:05:09.120 PM after the month/day/year part.
		System.DateTime dt = new System.DateTime(ldt);
		// A 12-hour clock: "t" is the first letter of the AM/PM marker, the quoted M literal text.
		return(dt.ToString("M/d/yyyy hh:mm:ss.fff t\"M\"", System.Globalization.CultureInfo.InvariantCulture));
	}

	// -----------------------------------------------------------------------------
	internal static string FormatPatient(string FirstName, string LastName, int PatientNo) {
		// Builds Name=first/last[number]; a null name part is left out but its slash stays.
		// Example: ("A", "B", 7) gives Name=A/B[7], and (null, null, 0) gives Name=/[0].
		string rv;

		rv = "Name=" ;

		if (FirstName != null) {
			rv += FirstName ;
		}

		rv += '/' ;

		if (LastName != null) {
			rv += LastName ;
		}

		rv += "[" + PatientNo + "]" ;

		return rv ;
	}

	// -----------------------------------------------------------------------------
	internal static string FormatActivityType(HIPAAActivityType at)  {
		// Gives each of the ten named activity types a fixed AT_ label; any other value prints its
		// number, so a value cast from 42 that names no member gives AT_Unknown(42). Unlike
		// ToNDOActivityType this does not throw on an unknown value, so log text can still be
		// built.
		switch (at) {
		case HIPAAActivityType.ActivityNotSpecified : return("AT_NotSpecified");
		case HIPAAActivityType.ApplicationInitialized : return("AT_Initialized");
		case HIPAAActivityType.InternalApplicationUsage : return("AT_InternalUse");
		case HIPAAActivityType.PatientCreated : return("AT_PatientCreated");
		case HIPAAActivityType.PatientLoaded  : return("AT_PatientLoaded");
		case HIPAAActivityType.AccessPHIWhenApplicationIdle : return("AT_IdleAccess");
		case HIPAAActivityType.AccessPHIOnRequest : return("AT_UserRequestAccess");
		case HIPAAActivityType.AccessPHIOnStart : return("AT_StartupAccess");
		case HIPAAActivityType.CloseApplication : return("AT_Closing");
		case HIPAAActivityType.AccessTerminalIdle : return("AT_TerminalIdle");
		default : return(string.Format("AT_Unknown({0})", (int)at) ) ;
		}
	}

	// -----------------------------------------------------------------------------
	internal static string FormatActionTypeCode(int ActionDataTypeCode) {
		NoahDataObjects.AType ndoat ;

		// Only the public and private data codes look up a name; an unknown code is printed rather
		// than thrown, so log formatting never fails on it.
		switch (ActionDataTypeCode) {
			// Case labels must be compile-time constants, so these Constants members are constant
			// values; if any two shared a value, the switch would not compile.
			case (int)NoahDataObjects.Constants.ActionDataTypeCodeZero :
				return ("ATC_NoData");

			case (int)NoahDataObjects.Constants.ActionDataTypeCodeNoahPublicData :
				{
					// Indexes ActionDataTypes by the code itself, so that table must hold an entry
					// at this index; a null entry is reported as INVALID.
					ndoat = NoahDataObjects.Constants.ActionDataTypes[ActionDataTypeCode] ;
					if (ndoat == null) {
						return "ATC_ActionPublicData(INVALID)" ;
					}
					// Example: an entry whose Name is X gives ATC_ActionPublicData('X').
					return "ATC_ActionPublicData('" + ndoat.Name + "')" ;
				}

			case (int)NoahDataObjects.Constants.ActionDataTypeCodeNoahPrivateData :
				{
					// Same lookup as in the public case, at the private data code's own index,
					// with its own INVALID text for a null entry.
					ndoat = NoahDataObjects.Constants.ActionDataTypes[ActionDataTypeCode] ;
					if (ndoat == null) {
						return "ATC_ActionPrivateData(INVALID)" ;
					}
					return "ATC_ActionPrivateData('" + ndoat.Name + "')" ;
				}

			// The remaining known codes map to fixed labels with no table lookup.
			case (int)NoahDataObjects.Constants.ActionDataTypeCodeAnnotationFormatAAString :
				return ("ATC_AAString");

			case (int)NoahDataObjects.Constants.ActionDataTypeCodeNAAString :
				return ("ATC_NAAString");

			case (int)NoahDataObjects.Constants.ActionDataTypeCodeImageApp_BMP :
				return ("ATC_ImageAppBMP");

			case (int)NoahDataObjects.Constants.ActionDataTypeCodeImageApp_TIF :
				return ("ATC_ImageAppTIF");

			// The code is printed as a plain number; no lookup in ActionDataTypes is tried for it.
			default :
				return(string.Format("ATC_Unknown({0})", ActionDataTypeCode ));
		}
	}

	// -----------------------------------------------------------------------------
	internal static string FormatActivityInf(HIPAAActivityInf ai, int ActionDataTypeCode) {
		// Joins the info label and the type code text with a colon. Example:
		// GetActionData__PublicData with code ActionDataTypeCodeZero gives
		// AINF_GetActionDataPublic:ATC_NoData.
		switch(ai) {
			case HIPAAActivityInf.ActivityInfNotSpecified :
				return("AINF_NotSpecified") ;

			case HIPAAActivityInf.AddActionData__InputAAXML :
				// The AddActionData and GetActionData values all append the same type code text;
				// only the label before the colon differs.
				return("AINF_AddActionDataAAXML:"+  FormatActionTypeCode(ActionDataTypeCode));

			case HIPAAActivityInf.AddActionData__ActionDataProvided :
				return("AINF_ActionDataProvided:" +  FormatActionTypeCode(ActionDataTypeCode)) ;

			case HIPAAActivityInf.GetActionData__PublicData :
				return("AINF_GetActionDataPublic:"+  FormatActionTypeCode(ActionDataTypeCode)) ;

            case HIPAAActivityInf.GetActionData__PrivateData :
				return("AINF_GetActionDataPrivate:"+  FormatActionTypeCode(ActionDataTypeCode)) ;

            case HIPAAActivityInf.GetActionData__OutputAAString :
				return("AINF_GetActionDataOutputAAS:"+  FormatActionTypeCode(ActionDataTypeCode)) ;

            case HIPAAActivityInf.GetActionData__OutputNAAString :
				return("AINF_GetActionDataOutputNAA:"+  FormatActionTypeCode(ActionDataTypeCode)) ;

            case HIPAAActivityInf.GetActionImage__Image :
				// Image requests print no type code, unlike the other data requests.
				return("AINF_GetActionImage") ;

			default :
				// No colon here: an info value that names no member, say 9, prints as its number,
				// so with the zero code the result is AINF_Unknown(9)ATC_NoData.
				return("AINF_Unknown(" +  ai + ")" +  FormatActionTypeCode(ActionDataTypeCode)) ;
			}
	}

	// -----------------------------------------------------------------------------
	internal static string FormatVersion(int Major, int Minor, int Build, int Private) {
		return "V" + Major + "." + Minor + "." + Build + "." + Private ;
	}
}

// ===============================================================================
public class ConvertNoahAction : MarshalByRefObject {
    #region inner members
    /// <summary>
    /// Rebuilt at the start of every Convert call, so between calls it holds the chain built by the
    /// latest one.
    /// </summary>
    private NoahDataInterfaces.IConvert m_TheN4Converter ;
    #endregion inner members

	#region Remoting Support

	// -----------------------------------------------------------------------------
	public override object InitializeLifetimeService() {
		// Under .NET Remoting a null lease means the lease never expires, so the lease manager
		// does not release this object while a proxy refers to it.
		return null ;
	}
	#endregion Remoting Support

    // -----------------------------------------------------------------------------
	public byte[] Convert(int InstanceID
						, List<IActionConverter> converters
						, short dataTypeCode
						, short fromFormat 
						, short toFormat
						, byte[] publicData) {

        // The built-in converter sits at the end of the chain; each supplied converter wraps the
        // previous one, so the last in the list is called first. An empty list converts with the
        // built-in one alone.
        m_TheN4Converter = new ActionConverter.ActionConverter();
        // Example: with the list [A, B], A's NextConverterInChain receives the built-in converter
        // and B's receives what A returned, so the object B returned gets the Convert call. A null
        // list throws here before any conversion happens.
        foreach (IActionConverter ac in converters) {
            m_TheN4Converter = ac.NextConverterInChain(m_TheN4Converter);
        }
		// An exception from any converter in the chain propagates from here, and then no log entry
		// is written, since logging comes after.
		byte[] rv = m_TheN4Converter.Convert(
                            dataTypeCode
                          , fromFormat
                          , toFormat
                          , publicData
                         );

		// The log entry records the input bytes, not the result, and uses activity type
		// ApplicationInitialized with data type code 0.
		Global.g_Root.AddHIPAALog(InstanceID,
            HIPAAActivityType.ApplicationInitialized
          , HIPAAActivityInf.ActivityInfNotSpecified
          , 0
          , publicData
          , "Convert Noah Action Library [InstanceID=" + InstanceID + "]"
          ) ;

        // The result is returned only after AddHIPAALog, so an exception from logging reaches the
        // caller even though the conversion itself succeeded.
        return rv;
    }
}
}
