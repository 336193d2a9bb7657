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
		public void Initialize( object o ) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public short DataTypeCode( int InstanceID )
			{
			return (0);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public short[] DataFormatTypeStd( int InstanceID )
			{
			// Always returns null, so callers must handle a missing format list.
			return (null);
			}
		}
	}
