/*
 * Three remotable holders of small descriptors: a data type with its format standard, a
 * manufacturer and module id pair, and a running module's id with a table handle. The first two
 * are filled either by their constructors or by Initialize from a server proxy object; the third
 * only by its constructor. Every getter takes an InstanceID, ignores it and returns the stored
 * field.
 */
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;

using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
	{
	/////////////////////////////////////////////////////////////////////////////
	//
	// DataDescr

	public class DataDescr : RemoteByRef, IDataDescr, IFactory
		{
		/// <summary>
		/// Both fields are public and can change after construction; the getters report whatever
		/// value is current.
		/// </summary>
		public short m_DataType;
		public short m_DataFmtStd;

		/// <summary>
		/// Leaves both fields 0 until Initialize is called.
		/// </summary>
		public DataDescr() { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DataDescr( short dataType, short dataFmtStd )
			{
			m_DataType = dataType;
			m_DataFmtStd = dataFmtStd;
			}

		/// <summary>
		/// Takes the data type and format of a NoahServerProxy.NoahDataDescr.
		/// </summary>
		public void Initialize( object o )
			{
			// A null argument or one of another type throws here or on the next line, before any
			// field changes.
			NoahServerProxy.NoahDataDescr d = (NoahServerProxy.NoahDataDescr)o;
			m_DataType = d.DataType;
			m_DataFmtStd = d.DataFmtStd;
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public short DataType( int InstanceID )
			{
			return (m_DataType);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public short DataFmtStd( int InstanceID )
			{
			return (m_DataFmtStd);
			}
		}

	/////////////////////////////////////////////////////////////////////////////
	//
	// ManufacModulIds

	public class ManufacModulIds : RemoteByRef, IManufacModulIds, IFactory
		{
		public short m_ManufactureID;
		public short m_ManufactureModuleID;

		public ManufacModulIds() { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ManufacModulIds( short ManufactureID, short ManufactureModuleID )
			{
			m_ManufactureID = ManufactureID;
			m_ManufactureModuleID = ManufactureModuleID;
			}

		/// <summary>
		/// The ids are 16-bit values; larger ones are cut to their low 16 bits.
		/// </summary>
		internal ManufacModulIds( int ManufactureID, int ManufactureModuleID )
			: this( unchecked((short)ManufactureID), unchecked((short)ManufactureModuleID) )
			{
			}

		/// <summary>
		/// Takes the ids of a NoahServerProxy.NoahManufacturerPerModule.
		/// </summary>
		public void Initialize( object o )
			{
			NoahServerProxy.NoahManufacturerPerModule m = (NoahServerProxy.NoahManufacturerPerModule)o;
			// If the value is wider than 16 bits, the unchecked cast keeps only the low 16, so
			// 70000 becomes 4464, and 40000 becomes -25536 because bit 15 is the sign.
			m_ManufactureID = unchecked((short)m.ManufacturerID);
			m_ManufactureModuleID = unchecked((short)m.ManufactureModuleID);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public short ManufactureID( int InstanceID )
			{
			return (m_ManufactureID);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public short ManufactureModuleID( int InstanceID )
			{
			return (m_ManufactureModuleID);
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

		/// <summary>
		/// With this constructor both values stay 0; the type has no Initialize, so only the other
		/// constructor sets them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RunningModuleDescr() { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RunningModuleDescr( int moduleID, int tableHandle )
			{
			m_ModuleID = moduleID;
			m_TableHandle = tableHandle;
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int ModuleID( int InstanceID )
			{
			// Reads the volatile field once, without a lock.
			return (m_ModuleID);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int TableHandle( int InstanceID )
			{
			return (m_TableHandle);
			}
		}
	}
