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
		/// Currently every string is accepted as valid.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsGUID(string s)
			{
			bool valid = true;

			return valid;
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
			// Always returns 0 here, so callers get the same module ID for every pair.
			return 0;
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

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string NoahAppTypeFormat(NoahAppType at)
			{
			return null;
			}

		#region Hash functions

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool CompareSHA1(byte[] s1, byte[] s2)
			{
			// Always false, so no two hashes compare equal here.
			return false;
			}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] CalculateSHA1(byte[] Input)
			{
			// Always returns null for any input.
			return null;
			}
		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Util()
			{
			}
		}
	}
