/*
 * Native entry points and constants for creating COM objects, registering clipboard formats,
 * locking global memory, releasing storage mediums and binding directory-service objects, all
 * called through platform invoke.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Diagnostics.CodeAnalysis;

namespace Cyleno.Common.UI.Internals
{
	/// <summary>
	/// Wrappers for UnManaged API functions
	/// </summary>
	internal class UnmanagedCode
	{
        /// <summary>
        /// Context values for CoCreateInstance; they are separate bits and can be combined with OR.
        /// </summary>
        public const int InprocServer = 1;
        public const int LocalServer = 4;

        public const int TYMED_HGLOBAL = 1;
        public const int DVASPECT_CONTENT = 1;

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into an exception and makes the returned
        /// interface pointer the method's return value.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        public static extern object CoCreateInstance(
            [In] ref Guid clsid, 
            [MarshalAs(UnmanagedType.IUnknown)] object punkOuter,
            int context,
            [In] ref Guid iid
            );
        
        [DllImport("User32.Dll", EntryPoint = "RegisterClipboardFormatA", CharSet = CharSet.Ansi)]
        public static extern int RegisterClipboardFormat(string lpszFormat);

        /// <summary>
        /// Each GlobalLock must be balanced by a GlobalUnlock on the same handle.
        /// </summary>
        [DllImport("kernel32.Dll")]        
        public static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        public static extern int GlobalUnlock(IntPtr hMem);

        [DllImport("ole32.dll")]
        public static extern void ReleaseStgMedium(ref stgMedium medium);

        [DllImport("ActiveDS.dll", PreserveSig = false, CharSet = CharSet.Unicode)]
        public static extern void ADsOpenObject(
                string lpszPath, 
				string UserName, 
				string Password, 
				int dwReserved, 
				ref Guid refIID,
				[MarshalAs(UnmanagedType.IUnknown)]out object ppObject
                );

        public static Guid IID_IADs 
        {
            get { 
                // Builds a new Guid from the fixed string on every read.
                return new Guid("fd8256d0-fd15-11ce-abc4-02608c9e7553");
                }
        }

        public const int ADS_AUTHENTICATION_SECURE = 0x00000001;

	}
}
