/*
 * Keeps a set of registered integer IDs in a growable array guarded by one lock object. Add
 * registers an ID, Delete removes it while keeping the order of the rest, and Check tests
 * membership and by default throws ArgumentException for an unknown ID. A duplicate Add or an
 * unknown Delete does not throw: it sets InternalError and writes a trace line, which Dump later
 * reports. When built without the check, the array stays null, Add and Delete do nothing, and
 * Check accepts any ID.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using Privevex.Noah.ClientCore;

namespace Privevex.Noah.ClientCore
	{
	/////////////////////////////////////////////////////////////////////////////
	//
	// InstanceIDCheck

	public class InstanceIDCheck
		{
		// Consts:
		private const int Delta = 5;

		// Members:
		private object Locker;    // For locking...
		private int Allocated;    // No. of entries in the array InstanceIDs;
		private int Used;         // No. of used entries in the array InstanceIDs.
		private int[] InstanceIDs;
		private bool InternalError = false;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public InstanceIDCheck( bool PerformCheck )
			{
			Locker = new object();
			// Without the check no array is kept, and every InstanceID passes.
			if (PerformCheck)
				ReAllocate();
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReAllocate()
			{
			// Grows by Delta and copies only the used part; the first call from the constructor
			// gives 5 slots, and a sixth Add grows the array to 10.
			int[] NewIDs = new int[Allocated + Delta];
			if (InstanceIDs != null)
				Array.Copy(InstanceIDs, NewIDs, Used);
			InstanceIDs = NewIDs;
			Allocated = NewIDs.Length;
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Add( int InstanceID )
			{
			lock (Locker)
				{
				if (InstanceIDs == null)
					return;
				// The search covers only the first Used slots, because later slots hold zeros or
				// stale IDs that must not count as registered.
				if (Array.IndexOf(InstanceIDs, InstanceID, 0, Used) >= 0)
					{
					InternalError = true;
					Trace.WriteLine("InstanceIDCheck.Add: InstanceID " + InstanceID + " is already known");
					return;
					}
				if (Used == Allocated)
					ReAllocate();
				InstanceIDs[Used++] = InstanceID;
				}
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Delete( int InstanceID )
			{
			lock (Locker)
				{
				if (InstanceIDs == null)
					return;
				int i = Array.IndexOf(InstanceIDs, InstanceID, 0, Used);
				if (i < 0)
					{
					InternalError = true;
					Trace.WriteLine("InstanceIDCheck.Delete: InstanceID " + InstanceID + " is not known");
					return;
					}
				// Shifts the tail left over the removed slot; with Used 4 and i 1, two entries
				// move from index 2 to index 1 and Used becomes 3.
				Array.Copy(InstanceIDs, i + 1, InstanceIDs, i, Used - i - 1);
				Used--;
				}
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Check( int InstanceID, bool ThrowException = true )
			{
			bool OK = true;

			lock (Locker)
				{
				if (InstanceIDs != null)
					OK = Array.IndexOf(InstanceIDs, InstanceID, 0, Used) >= 0;
				}
			// The exception is thrown after the lock is released.
			if (!OK && ThrowException)
				throw new ArgumentException("Unknown InstanceID " + InstanceID, "InstanceID");
			return OK;
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dump( string CalledFrom )
			{
			lock (Locker)
				{
				// Every slot is converted, but Join takes only the first Used strings, so stale
				// slots never appear.
				if (InstanceIDs == null)
					Trace.WriteLine(CalledFrom + ": InstanceIDCheck is off");
				else
					Trace.WriteLine(CalledFrom + ": InstanceIDCheck " + Used + " of " + Allocated + " used: " +
						String.Join(", ", Array.ConvertAll(InstanceIDs, id => id.ToString()), 0, Used) + (InternalError ? " (internal error seen)" : ""));
				}
			}
		}
	}
