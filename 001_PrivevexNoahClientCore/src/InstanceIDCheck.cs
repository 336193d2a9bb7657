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
		/// <summary>
		/// Allocated is the array's capacity and Used is how many leading entries are filled; Delta
		/// is the growth step.
		/// </summary>
		private int Allocated;    // No. of entries in the array InstanceIDs;
		private int Used;         // No. of used entries in the array InstanceIDs.
		private int[] InstanceIDs;
		/// <summary>
		/// Set when the tracking state is inconsistent.
		/// </summary>
		private bool InternalError = false;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public InstanceIDCheck( bool PerformCheck )
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReAllocate()
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Add( int InstanceID )
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Delete( int InstanceID )
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Check( int InstanceID, bool ThrowException = true )
			{
			bool OK = true;

			return OK;
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dump( string CalledFrom )
			{
			}
		}
	}
