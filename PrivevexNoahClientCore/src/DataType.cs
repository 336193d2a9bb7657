/*
 * Holds a data type code and the format standards valid for it, taken from a
 * NoahDataObjects.DataType in Initialize; the getters take an InstanceID, ignore it and return the
 * stored values.
 */
using System.Runtime.CompilerServices;

using Privevex.Noah.ClientIF;
using Privevex.Noah.ClientCore;

namespace Privevex.Noah.ClientCore
	{
	/////////////////////////////////////////////////////////////////////////////
	//
	// DataType

	public class DataType : RemoteByRef, IDataType, IFactory
		{
		internal short m_DataTypeCode;
		/// <summary>
		/// Data format standards that are valid for m_DataTypeCode.
		/// </summary>
		internal short[] m_DataFormatTypeStd;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DataType() { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize( object o )
			{
			// A null argument or one of another type throws here or on the next line, before any
			// field is set.
			NoahDataObjects.DataType dt = (NoahDataObjects.DataType)o;
			m_DataTypeCode = dt.DataTypeCode;
			m_DataFormatTypeStd = dt.DataFormatTypeStd;
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public short DataTypeCode( int InstanceID )
			{
			return (m_DataTypeCode);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public short[] DataFormatTypeStd( int InstanceID )
			{
			return (m_DataFormatTypeStd);
			}
		}
	}
