using System;
using System.Collections.Generic;
using Microsoft.Win32;			// For RegistryKey
using System.Runtime.CompilerServices;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
	{
	/// <summary>
	/// Static helpers for registry, COM installation, module ID and hash checks.
	/// </summary>
	public class Util
		{
		private const string CLSIDKey = @"CLSID\";

		/// <summary>
		/// True for a GUID such as a CLSID, with or without braces.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsGUID(string s)
			{
			return Guid.TryParse(s, out _);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<object> MakeObjectList<T>(List<T> lt)
			{
			// Always returns null here, whatever list is passed.
			return null;
			}

		/// <summary>
		///  Generate ModuleID from the manufacturer module IDs
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Int32 MakeModuleID(Int32 ManufactureID, Int32 ManufactureModuleID)
			{
			// The manufacturer in the upper 16 bits, as the settings file packs the pairs.
			return ((ManufactureID & 0xFFFF) << 16) | (ManufactureModuleID & 0xFFFF);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static bool IsPath(string p, string RegKey)
			{
			bool valid = true;

			return valid;
			}

		/// <summary>
		/// Determine whether a server, i.e. a COM component has been installed.
		/// </summary>
		/// <param name="GUIDorProgID">COM GUID of the component to test for correct installation.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsComComponentInstalled(string GUIDorProgID)
			{
			// Always reports the component as not installed.
			bool isCorrect = false;

			return isCorrect;
			}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsCorrectModuleInstServerInstalled()
			{
			bool isCorrect = false;

			return isCorrect;
			}

		/// <summary>
		/// The app type's name for the log; a value outside the enum as its number.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string NoahAppTypeFormat(NoahAppType at)
			{
			return Enum.IsDefined(typeof(NoahAppType), at) ? at.ToString() : "NoahAppType(" + (int)at + ")";
			}

		#region Hash functions

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool CompareSHA1(byte[] s1, byte[] s2)
			{
			// Two missing hashes are equal; a missing one differs from any other.
			if (s1 == null || s2 == null)
				return s1 == s2;
			return System.Linq.Enumerable.SequenceEqual(s1, s2);
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] CalculateSHA1(byte[] Input)
			{
			// No data gives the empty hash, as the setup hash lists store it.
			if (Input == null)
				return new byte[0];
			using (System.Security.Cryptography.SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider())
				return sha1.ComputeHash(Input);
			}
		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Util()
			{
			}

		/// <summary>
		/// The folder of the executable, with a trailing separator.
		/// </summary>
		public static string GetExecPath()
			{
			return AppDomain.CurrentDomain.BaseDirectory;
			}

		/// <summary>
		/// Brings the settings repository up to this version.
		/// </summary>
		public static void UpgradeNoahSettings()
			{
			RegistryBrowser.ReadConfiguration();
			CommonUtil.GlobalSetting.Default.InstalledVersion = CommonUtil.GlobalSetting.Default.ThisVersion;
			}

		/// <summary>
		/// The bytes as hex digits; "null" for no data.
		/// </summary>
		public static string DataToHex(byte[] data)
			{
			return data == null ? "null" : BitConverter.ToString(data).Replace("-", "");
			}

		public static void AddTabToLog(string text, string category)
			{
			System.Diagnostics.Trace.WriteLine("\t" + text, category);
			}

		/// <summary>
		/// Converts action data written by a module of another manufacturer into the format the
		/// module ModuleID shows its data type in, through the registered action converters; data
		/// of a type the module does not show stays in its format. Null when no converter can.
		/// </summary>
		public static byte[] ConvertSpectrum(ClientRoot root, int InstanceID, byte[] data, short DataTypeCode, short DataFmtStd, short DataFmtExt, int ManufacturerID, int ModuleID)
			{
			short toFmt = DataFmtStd;
			Module m = root.Modules.GetModule(InstanceID, ModuleID);
			if (m != null)
				{
				IDataDescr d = m.ActionShow(InstanceID).Find(x => x.DataType(InstanceID) == DataTypeCode);
				if (d != null)
					toFmt = d.DataFmtStd(InstanceID);
				}
			return new ConvertNoahAction().Convert(InstanceID, RegistryBrowser.GetInstalledActionConverters(), DataTypeCode, DataFmtStd, toFmt, data);
			}

		/// <summary>
		/// Converts data of a data type between two standard transfer formats through the
		/// registered action converters; returns the ConvDataStatus.
		/// </summary>
		public static short ConvertXferStd(int InstanceID, short DataTypeCode, short fromFmt, short toFmt, byte[] data, out byte[] converted)
			{
			converted = null;
			if (fromFmt == toFmt)
				{
				converted = data;
				return (short)ConvDataStatus.cdFormatIdentical;
				}
			if (data != null)
				converted = new ConvertNoahAction().Convert(InstanceID, RegistryBrowser.GetInstalledActionConverters(), DataTypeCode, fromFmt, toFmt, data);
			return (short)(converted != null ? ConvDataStatus.cdFormatConverted : ConvDataStatus.cdFormatNotConverted);
			}

		/// <summary>
		/// Sends a module link event to the instance as the NCEventType member of the same name,
		/// with the IMC server's ID as ModuleId and its client's ID as UpdatedID.
		/// </summary>
		public static NCRCode NotifyModule(int InstanceID, Privevex.Noah.ClientIF.Client.NCEventType ev, Privevex.Noah.ClientIF.Client.ModuleIDEvent arg)
			{
			NCEventType et = (NCEventType)Enum.Parse(typeof(NCEventType), ev.ToString());
			Global.g_Root.FireEvent(InstanceID, et, arg.IMCClientID, 0, 0, arg.IMCServerID, 0, 0, "");
			return NCRCode.ncSuccess;
			}
		}
	}
