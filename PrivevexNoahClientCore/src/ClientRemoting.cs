using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Services;
using System.Diagnostics;               // For Debug.Assert
using System.Security.Principal;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters;

namespace Privevex.Noah.ClientCore
	{
	/// <summary>
	/// Hosts the per-user IPC server channel and registers the remotable types clients activate
	/// through it.
	/// </summary>
	public class ClientRemoting
		{
		const string ChannelText = ".NET IPC channel";
		const string ObjectActivationText = "server activated objects";

		IpcChannel channel;

		bool InitCalled = false;

		[ MethodImpl(MethodImplOptions.NoInlining) ]
		public void Initialize()
			{
			// Create the channel with a port name that is based on the current user's name.
			String userName = WindowsIdentity.GetCurrent().Name;
			String channelName =
				String.Concat("DPNET_", userName);

			// Repeat calls do nothing, so the channel and service types are registered at most
			// once per instance.
			if (!InitCalled)
				{
				// Only the current user may connect to the port, and the port
				// may not be taken over by another process.
				IDictionary channelProperties = new Hashtable();
				channelProperties["portName"] = channelName;
				// Only the user the port name is built from is authorized, so one user's clients
				// never reach another user's service.
				channelProperties["authorizedGroup"] = userName;
				channelProperties["exclusiveAddressUse"] = true;

				// The channel also calls client applications back (their event delegates), and
				// its server side accepts the references they hand in.
				BinaryServerFormatterSinkProvider serverSinks = new BinaryServerFormatterSinkProvider();
				serverSinks.TypeFilterLevel = TypeFilterLevel.Full;
				channel = new IpcChannel(channelProperties, new BinaryClientFormatterSinkProvider(), serverSinks);

				// Register the channel with ChannelServices.
				ChannelServices.RegisterChannel(channel,false);

				// Register this type as available for activation by clients. This  
				// uses RemotingConfiguration.RegisterWellKnownServiceType which is 
				// more flexible than using the channel's object property.
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(NoahClient), "NoahClient.rem",
					WellKnownObjectMode.Singleton);

				// Both types use Singleton mode, so every client shares one server object per URI.
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(NoahClientSingleton), "NoahClientSingleton.rem",
					WellKnownObjectMode.Singleton);

				// If testing, register a client tracking handler to
				// observe activation of remote objects.
				if (RegistryBrowser.TrackRemoteObjects)
					{
					TrackingServices.RegisterTrackingHandler(new NCTrackingHandler());
					}

				InitCalled = true;
				}
			}

		[ MethodImpl(MethodImplOptions.NoInlining) ]
		public void Uninitialize()
			{
			// Unregistering only happens after a successful Initialize; InitCalled stays true
			// afterwards.
			if (channel != null && InitCalled)
				ChannelServices.UnregisterChannel(channel);
			}
		}
	}
