using System;

// The enums, the event delegate and the small data classes the client core passes to client
// applications.
namespace Privevex.Noah.ClientIF
{
    /// <summary>
    /// What happened to an object; the first six drive the HandleRequest chains of the object
    /// classes, the others are the events delivered to client applications.
    /// </summary>
    public enum NCEventType
    {
        Add,
        Load,
        NoUpdate,
        Remove,
        Update,
        PurgeFromDataServer,
        ncChangeActionRef,
        ncRemoveAction,
        ncChangeActionPrivateData,
        ncChangeActionPublicData,
        ncStartIMCServer,
        ncClosingIMCServer,
        ncModuleInstalled,
        ncModuleUninstalled,
        ncCloseModuleRequest,
        ncCloseModuleAccept,
        ncCloseModuleDeny,
        ncCloseModule,
        ncUserChanged,
        ncPatientChanged,
        ncLanguageChanged,
        ncRegionChanged,
        ncMessage,
        ncRequestDisconnect,
        ncTest
    }

    /// <summary>
    /// The event delegate a client application hands to Initialize and NCEventAdd; the arguments
    /// are those of NoahClient.EventTest.
    /// </summary>
    public delegate void NCEventDelegate(NCEventType EventType, int UpdatedID, int ActionId, int SessionId, int ModuleId, int UserId, int RunningModuleHandle, string Description);

    /// <summary>
    /// Forwards the service's events to a client application's handler. The service can load this
    /// type, so a delegate to Fire crosses the IPC link where a delegate to a method of the
    /// application could not.
    /// </summary>
    public class NCEventSink : MarshalByRefObject
    {
        private NCEventDelegate m_Handler;

        public NCEventSink(NCEventDelegate Handler)
        {
            m_Handler = Handler;
        }

        public void Fire(NCEventType EventType, int UpdatedID, int ActionId, int SessionId, int ModuleId, int UserId, int RunningModuleHandle, string Description)
        {
            m_Handler(EventType, UpdatedID, ActionId, SessionId, ModuleId, UserId, RunningModuleHandle, Description);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public enum NoahVersionType
    {
        Undefined,
        Normal,
        Dummy,
        Legacy,
        Pure,
        Native
    }

    public enum NoahAppType
    {
        Unknown,
        Legacy,
        ExportOrPreview,
        PredefinedTestReport,
        WindowsApp,
        NoahGUI,
        UserManager,
        PatientManager,
        Console,
        Module
    }

    public enum NCRCode
    {
        ncSuccess,
        ncNewModuleOfCategoryDeniedByNoah,
        ncModuleRefDoesNotExist,
        ncModuleExists,
        ncTooManyRunningModules,
        ncModuleAlreadyRunning
    }

    public enum NOAHConnectionState
    {
        NotConnected,
        Connected
    }

    public enum TestType
    {
        RunningModules,
        Connections,
        Instances
    }

    public enum ConvDataStatus
    {
        cdFormatConverted,
        cdFormatIdentical,
        cdFormatNotConverted
    }

    public enum NoahConsoleAction
    {
        NoahConsolActionUserMan,
        NoahConsolActionPatientMan,
        NoahConsolActionShowMessage
    }

    public enum NoahConsoleActionIcon
    {
        NoahConsolActionIconNone,
        NoahConsolActionIconInformation,
        NoahConsolActionIconWarning,
        NoahConsolActionIconError
    }

    public enum HIPAAActivityType
    {
        ActivityNotSpecified,
        ApplicationInitialized,
        InternalApplicationUsage,
        PatientCreated,
        PatientLoaded,
        AccessPHIWhenApplicationIdle,
        AccessPHIOnRequest,
        AccessPHIOnStart,
        CloseApplication,
        AccessTerminalIdle
    }

    public enum HIPAAActivityInf
    {
        ActivityInfNotSpecified,
        AddActionData__ActionDataProvided,
        AddActionData__InputAAXML,
        GetActionData__PublicData,
        GetActionData__PrivateData,
        GetActionData__OutputAAString,
        GetActionData__OutputNAAString,
        GetActionImage__Image
    }

    /// <summary>
    /// One module's setup of one patient.
    /// </summary>
    [Serializable]
    public class PatientSetup
    {
        public int PatientID;
        public int ModuleID;
        public byte[] Setup;
    }

    [Serializable]
    public class NoahVersion
    {
        public int Major;
        public int Minor;
        public int Build;
        public int Private;
    }

    /// <summary>
    /// How many data blocks the database holds and their size in bytes.
    /// </summary>
    [Serializable]
    public class DatabaseBlobs
    {
        public int Count;
        public long Size;
    }
}

namespace Privevex.Noah.ClientIF.Client
{
    /// <summary>
    /// The events of the module-to-module (IMC) link that RunningModules sends to modules.
    /// </summary>
    public enum NCEventType
    {
        ncStartIMCServer,
        ncClosingIMCServer
    }

    /// <summary>
    /// The kinds of interface a module registers.
    /// </summary>
    public enum SDKInterfaceCategory
    {
        nciNone,
        nciPrintHandlerLink,
        nciIMCLink
    }

    [Serializable]
    public class ModuleIDEvent
    {
        public int IMCServerID;
        public int IMCClientID;

        public ModuleIDEvent(int IMCServerID, int IMCClientID)
        {
            this.IMCServerID = IMCServerID;
            this.IMCClientID = IMCClientID;
        }
    }
}
