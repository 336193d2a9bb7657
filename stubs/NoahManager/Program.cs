// Stand-in for the Noah GUI, the user manager and the patient manager, written for this project:
// those are other programs of the product that are not here. The service starts it with
// /AppToConnect:<NoahGUI|UserManager|PatientManager|Console> (the program configured under the
// settings key Managers). It connects to the service as that application type, waits for the
// service to call back its CallbackFct with a request and answers it: the user manager makes the
// last user of GetNoahUserIDList current, the patient manager the last of the patient IDs the
// request offers; the GUI and the console only print the request. After one request, or a minute
// without one, it disconnects and ends.
using System;
using System.Collections;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using Privevex.Noah.ClientIF;

class NoahManager
{
    static INoahClient nc;
    static int InstanceID;
    static NoahAppType AppType;
    static ManualResetEvent Answered = new ManualResetEvent(false);

    static void OnRequest(NCEventType EventType, int UpdatedID, int ActionId, int SessionId, int ModuleId, int UserId, int RunningModuleHandle, string Description)
    {
        Console.WriteLine(AppType + ": request from instance " + UpdatedID + ": " + Description);
        // Answered on a thread of its own, so that the service's call returns at once.
        new Thread(() =>
        {
            if (AppType == NoahAppType.UserManager)
            {
                int[] users;
                nc.GetNoahUserIDList(InstanceID, out users);
                Console.WriteLine("UserManager: SetCurrentUser(" + users.Last() + ") = " + nc.SetCurrentUser(InstanceID, users.Last()));
            }
            else if (AppType == NoahAppType.PatientManager)
            {
                int id = int.Parse(Description.Split(',').Last()), LockedByUserID;
                Console.WriteLine("PatientManager: SetCurrentPatient(" + id + ") = " + nc.SetCurrentPatient(InstanceID, id, out LockedByUserID));
            }
            Answered.Set();
        }).Start();
    }

    static int Main(string[] args)
    {
        string type = args.Where(a => a.StartsWith("/AppToConnect:")).Select(a => a.Substring("/AppToConnect:".Length)).FirstOrDefault();
        if (type == null || !Enum.TryParse(type, out AppType))
        {
            Console.Error.WriteLine("usage: NoahManager.exe /AppToConnect:<NoahGUI|UserManager|PatientManager|Console> [/ModuleID:<id>] [/Minimized]");
            return 2;
        }

        IDictionary props = new Hashtable();
        props["portName"] = "NoahManager_" + System.Diagnostics.Process.GetCurrentProcess().Id;
        BinaryServerFormatterSinkProvider sink = new BinaryServerFormatterSinkProvider();
        sink.TypeFilterLevel = TypeFilterLevel.Full;
        ChannelServices.RegisterChannel(new IpcChannel(props, new BinaryClientFormatterSinkProvider(), sink), false);

        nc = (INoahClient)Activator.GetObject(typeof(INoahClient), "ipc://DPNET_" + Environment.UserName + "/NoahClient.rem");
        nc.Initialize(null, null, null, AppType, (NCEventDelegate)new NCEventSink(OnRequest).Fire, 0, Environment.UserName, "NoahManager.exe", out InstanceID);
        Console.WriteLine(AppType + " connected as instance " + InstanceID);
        Answered.WaitOne(60000);
        try
        {
            nc.Uninitialize(InstanceID);
        }
        catch (RemotingException e)
        {
            // The service went away first.
            Console.WriteLine(AppType + ": " + e.Message);
        }
        return 0;
    }
}
