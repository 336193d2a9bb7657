using System.ServiceProcess;

namespace Privevex.Noah.ClientCore
	{
	/////////////////////////////////////////////////////////////////////////////
	//
	// Constants

	public static class Constants
		{
		// Event names used by Noah Client Service and clients:
		public const string StandbyEventName = "StandbyEvent";
		/// <summary>
		/// Shared names of the power-state events exchanged between the service and its clients.
		/// </summary>
		public const string ResumeEventName = "ResumeEvent";

		// Client-Server protocol related constants:
		//
		// NOAHClientDLL (client) to ClientService (server):
		internal const string LocalHost = "localhost";
		/// <summary>
		/// Fixed TCP port the client DLL uses to reach the service on localhost.
		/// </summary>
		internal const int DefaultServerTCPPort = 8200;

		public const int S_OK = 0;

		/// <summary>
		/// Name of the settings lock the client service processes share.
		/// </summary>
		public static string MMFPath = "PRIVEVEX_NoahClient_Settings";
		public static string clientUserName = System.Environment.UserName;
		public static string NoahPath = System.AppDomain.CurrentDomain.BaseDirectory;
		}
	}
