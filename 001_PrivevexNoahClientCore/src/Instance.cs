using System.Runtime.Remoting;
using System.Runtime.CompilerServices;

using Privevex.Noah.Util;
using Privevex.Noah.ClientIF;
using Privevex.Noah.ClientProxy;

namespace Privevex.Noah.ClientCore
	{
	/////////////////////////////////////////////////////////////////////////////
	//
	// DataDescr

	public class DataDescr : RemoteByRef, IDataDescr
		{
		/// <summary>
		/// Fields are public but the constructor does not assign them, so they stay 0.
		/// </summary>
		public short m_DataType;
		public short m_DataFmtStd;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DataDescr( short dataType, short dataFmtStd )
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public short DataType( int InstanceID )
			{
			// Returns 0 regardless of the stored field or the InstanceID passed.
			return (0);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public short DataFmtStd( int InstanceID )
			{
			return (0);
			}
		}

	/////////////////////////////////////////////////////////////////////////////
	//
	// ManufacModulIds

	public class ManufacModulIds : RemoteByRef, IManufacModulIds
		{
		/// <summary>
		/// Left at 0, because the constructor ignores its arguments.
		/// </summary>
		public short m_ManufactureID;
		public short m_ManufactureModuleID;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ManufacModulIds( short ManufactureID, short ManufactureModuleID )
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public short ManufactureID( int InstanceID )
			{
			return (0);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public short ManufactureModuleID( int InstanceID )
			{
			return (0);
			}
		}

	/////////////////////////////////////////////////////////////////////////////
	//
	// RunningModuleDescr

	public class RunningModuleDescr : RemoteByRef, IRunningModuleDescr
		{
		/// <summary>
		/// Volatile so that reads on other remoting threads see the latest write without a lock.
		/// </summary>
		internal volatile int m_ModuleID;
		internal volatile int m_TableHandle;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RunningModuleDescr() { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RunningModuleDescr( int moduleID, int tableHandle )
			{
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int ModuleID( int InstanceID )
			{
			// Returns 0 whatever m_ModuleID holds.
			return (0);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int TableHandle( int InstanceID )
			{
			return (0);
			}
		}
	}
