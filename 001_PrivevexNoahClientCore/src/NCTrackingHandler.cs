using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Services;
using System.Runtime.CompilerServices;

using Privevex.Noah.ClientCore;

namespace Privevex.Noah.ClientCore
	{
	/////////////////////////////////////////////////////////////////////////////
	//
	// NCTrackingHandler

	public class NCTrackingHandler : ITrackingHandler
		{
		/// <summary>
		/// Registered only when TempDeb.Use is set, to observe remoting marshal and disconnect
		/// events.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void MarshaledObject( Object obj, ObjRef or )
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UnmarshaledObject( Object obj, ObjRef or )
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DisconnectedObject( Object obj )
			{
			}
		}
	}
