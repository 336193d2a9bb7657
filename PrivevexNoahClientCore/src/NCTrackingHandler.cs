/*
 * Implements the remoting ITrackingHandler callbacks by writing one Trace line for each marshal,
 * unmarshal or disconnect event. Each line names the object's type and, where an ObjRef is given,
 * its URI.
 */
using System;
using System.Diagnostics;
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
		/// Registered only when the TrackRemoteObjects setting is set, to log remoting marshal and
		/// disconnect events.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void MarshaledObject( Object obj, ObjRef or )
			{
			// A marshaled instance of a class Foo at URI /abc logs "NCTrackingHandler: marshaled
			// Foo /abc". A null obj or a null or throws here.
			Trace.WriteLine("NCTrackingHandler: marshaled " + obj.GetType().Name + " " + or.URI);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UnmarshaledObject( Object obj, ObjRef or )
			{
			Trace.WriteLine("NCTrackingHandler: unmarshaled " + obj.GetType().Name + " " + or.URI);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DisconnectedObject( Object obj )
			{
			// The disconnect callback gets no ObjRef, so only the type name is logged.
			Trace.WriteLine("NCTrackingHandler: disconnected " + obj.GetType().Name);
			}
		}
	}
