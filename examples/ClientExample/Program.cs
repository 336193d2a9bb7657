using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using Privevex.Noah.ClientIF;

/// <summary>
/// A client application of the running NoahClient service: it connects over IPC, initializes,
/// asks whether the database server is alive and disconnects.
/// </summary>
class ClientExample
{
    static void OnEvent(NCEventType EventType, int UpdatedID, int ActionId, int SessionId, int ModuleId, int UserId, int RunningModuleHandle, string Description)
    {
        Console.WriteLine("Event " + EventType + " " + Description);
    }

    static int Main(string[] args)
    {
        // A channel of our own, so that the service can call our event delegate back.
        IDictionary props = new Hashtable();
        props["portName"] = "ClientExample_" + System.Diagnostics.Process.GetCurrentProcess().Id;
        BinaryServerFormatterSinkProvider sink = new BinaryServerFormatterSinkProvider();
        sink.TypeFilterLevel = TypeFilterLevel.Full;
        ChannelServices.RegisterChannel(new IpcChannel(props, new BinaryClientFormatterSinkProvider(), sink), false);

        INoahClient nc = (INoahClient)Activator.GetObject(typeof(INoahClient), "ipc://DPNET_" + Environment.UserName + "/NoahClient.rem");
        int InstanceID;
        nc.Initialize(new NCEventSink(OnEvent).Fire, null, null, NoahAppType.WindowsApp, null, 0, Environment.UserName, "ClientExample.exe", out InstanceID);
        Console.WriteLine("InstanceID = " + InstanceID);
        Console.WriteLine("IsNoahAlive = " + nc.IsNoahAlive(InstanceID));
        nc.Uninitialize(InstanceID);
        return 0;
    }
}
