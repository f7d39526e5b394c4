/*
 * Native structures and COM interfaces of the directory object picker (objsel.h) and of the data
 * object it returns the selection in.
 */
using System;
using System.Runtime.InteropServices;

namespace Cyleno.Common.UI.Internals
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct dsopUplevelFilterFlags
	{
		public int flBothModes;
		public int flMixedModeOnly;
		public int flNativeModeOnly;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct dsopFilterFlags
	{
		public dsopUplevelFilterFlags Uplevel;
		public int flDownlevel;
	}

	/// <summary>
	/// DSOP_SCOPE_INIT_INFO. hr receives the picker's result for this scope.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct dsopScopeInitInfo
	{
		public int cbSize;
		public int flType;
		public int flScope;
		public dsopFilterFlags FilterFlags;
		public char* pwzDcName;
		public char* pwzADsPath;
		public int* hr;
	}

	/// <summary>
	/// DSOP_INIT_INFO. apwzAttributeNames points to cAttributesToFetch names; only null is passed.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct dsopInitInfo
	{
		public int cbSize;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string pwzTargetComputer;
		public int cDsScopeInfos;
		public dsopScopeInitInfo* aDsScopeInfos;
		public int flOptions;
		public int cAttributesToFetch;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string apwzAttributeNames;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct formatetc
	{
		public int cfFormat;
		public IntPtr ptd;
		public int dwAspect;
		public int lindex;
		public int tymed;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct stgMedium
	{
		public int tymed;
		public IntPtr hGlobal;
		public IntPtr pUnk;
	}

	[ComImport, Guid("0c87e64e-3b7a-11d2-b9e0-00c04fd8dbf7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IDSObjectPicker
	{
		void Initialize(ref dsopInitInfo pInitInfo);
		void InvokeDialog(IntPtr hwndParent, ref IDataObject ppdoSelections);
	}

	/// <summary>
	/// The first method of the OLE IDataObject; the later ones are not called.
	/// </summary>
	[ComImport, Guid("0000010e-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IDataObject
	{
		void GetData(ref formatetc pformatetcIn, ref stgMedium pmedium);
	}
}
