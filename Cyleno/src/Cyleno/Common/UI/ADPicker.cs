/*
 * Wraps the native directory object picker as a Windows Forms common dialog and reads the user's
 * selection back as names, paths, classes, principal names or bound directory objects. The
 * constructors fill one init-info structure and one scope structure. The properties and Reset edit
 * those structures and set m_MustInit, so the next RunDialog passes them to the picker's
 * Initialize before showing it. RunDialog keeps the returned data object, and GetValues later
 * unpacks it from global memory. The static helpers turn the first returned value into a user name
 * and a domain.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Drawing;
using Cyleno.Common.UI.Internals;
using System.Runtime.InteropServices;

namespace Cyleno.Common.UI
{
	[ToolboxBitmap(typeof(ADPicker))]
	public class ADPicker:CommonDialog
	{
		/// <summary>
		/// Clipboard format name under which the picker's data object exposes the selection; the
		/// constructors register it and GetValues uses the resulting id as cfFormat.
		/// </summary>
		private const string CFSTR_DSOP_DS_SELECTION_LIST = "CFSTR_DSOP_DS_SELECTION_LIST";
		private System.ComponentModel.Container components = null;
		private dsopInitInfo m_Options;
		private dsopScopeInitInfo m_Scope;
		/// <summary>
		/// Set whenever m_Options or m_Scope change, so RunDialog calls Initialize again before the
		/// next display; it is cleared once Initialize returns.
		/// </summary>
		private bool m_MustInit;
		private IDSObjectPicker m_Picker;
		/// <summary>
		/// Registered clipboard format id; it stays zero in design mode because registration is
		/// skipped there.
		/// </summary>
		private int m_Clipboard;
		/// <summary>
		/// Data object from the last dialog run; GetValues returns null while it is null.
		/// </summary>
		private Cyleno.Common.UI.Internals.IDataObject m_nativeValue;

		/// <summary>
		/// Designer constructor: it adds the dialog to the container, then builds the same defaults
		/// as the parameterless constructor.
		/// </summary>
		public ADPicker(System.ComponentModel.IContainer container)
		{
			///
			// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();

			m_MustInit = true;
			m_Options = new dsopInitInfo();
			m_Options.cbSize = Marshal.SizeOf(m_Options);
			// Exactly one scope entry is described, the m_Scope field pointed to below, and no
			// extra attributes are fetched.
			m_Options.cDsScopeInfos = 1;
			m_Options.cAttributesToFetch = 0;
			m_Options.apwzAttributeNames = null;
			unsafe
			{
				m_Scope = new dsopScopeInitInfo();
				m_Scope.cbSize = Marshal.SizeOf(m_Scope);
				m_Scope.pwzADsPath = null;
				m_Scope.pwzDcName = null;
				m_Scope.hr = null;
				// When the user's domain name equals the machine name, as it does for a local
				// account, the starting scope is the target computer; otherwise it is the uplevel
				// joined domain.
				if (Environment.UserDomainName == Environment.MachineName)
					m_Scope.flType = (int) adPickerScopeType.DSOP_SCOPE_TYPE_TARGET_COMPUTER;
				else
					m_Scope.flType = (int) adPickerScopeType.DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN;
				m_Scope.flScope = (int) adPickerScopeFormat.DSOP_SCOPE_FLAG_STARTING_SCOPE;
				m_Scope.FilterFlags.flDownlevel = unchecked((int) 0x80000001);
				// The same user filter is applied for all three domain modes, and UplevelFilter
				// keeps them in step later.
				m_Scope.FilterFlags.Uplevel.flBothModes = (int) adPickerUplevelFilter.DSOP_FILTER_USERS;
				m_Scope.FilterFlags.Uplevel.flMixedModeOnly = (int) adPickerUplevelFilter.DSOP_FILTER_USERS;
				m_Scope.FilterFlags.Uplevel.flNativeModeOnly = (int) adPickerUplevelFilter.DSOP_FILTER_USERS;

				// Stores the address of the m_Scope field as the options' single scope entry,
				// which matches cDsScopeInfos = 1; RunDialog stores it again while the field is
				// pinned, as the object may have moved since.
				fixed(dsopScopeInitInfo *ptr = &m_Scope)
					m_Options.aDsScopeInfos = ptr;

				if ( !this.DesignMode )
					m_Clipboard = UnmanagedCode.RegisterClipboardFormat( CFSTR_DSOP_DS_SELECTION_LIST );
			}
		}
		public ADPicker()
		{
			InitializeComponent();

			m_MustInit = true;
			m_Options = new dsopInitInfo();
			m_Options.cbSize = Marshal.SizeOf(m_Options);
			m_Options.cDsScopeInfos = 1;
			m_Options.cAttributesToFetch = 0;
			m_Options.apwzAttributeNames = null;
			unsafe
			{
				m_Scope = new dsopScopeInitInfo();
				m_Scope.cbSize = Marshal.SizeOf(m_Scope);
				m_Scope.pwzADsPath = null;
				m_Scope.pwzDcName = null;
				m_Scope.hr = null;
				if (Environment.UserDomainName == Environment.MachineName)
					m_Scope.flType = (int) adPickerScopeType.DSOP_SCOPE_TYPE_TARGET_COMPUTER;
				else
					m_Scope.flType = (int) adPickerScopeType.DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN;
				m_Scope.flScope = (int) adPickerScopeFormat.DSOP_SCOPE_FLAG_STARTING_SCOPE;
				m_Scope.FilterFlags.flDownlevel = unchecked((int) 0x80000001);
				m_Scope.FilterFlags.Uplevel.flBothModes = (int) adPickerUplevelFilter.DSOP_FILTER_USERS;
				m_Scope.FilterFlags.Uplevel.flMixedModeOnly = (int) adPickerUplevelFilter.DSOP_FILTER_USERS;
				m_Scope.FilterFlags.Uplevel.flNativeModeOnly = (int) adPickerUplevelFilter.DSOP_FILTER_USERS;

				fixed(dsopScopeInitInfo *ptr = &m_Scope)
					m_Options.aDsScopeInfos = ptr;

				if ( !this.DesignMode )
					m_Clipboard = UnmanagedCode.RegisterClipboardFormat( CFSTR_DSOP_DS_SELECTION_LIST );
			}
		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Restores the scope type, filters and target computer and forces re-initialization;
		/// flOptions and the scope pointer are left as they are.
		/// </summary>
		public override void Reset()
		{
			m_Scope.flType = (int) (adPickerScopeType.DSOP_SCOPE_TYPE_TARGET_COMPUTER | adPickerScopeType.DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN);
			m_Scope.flScope = (int) adPickerScopeFormat.DSOP_SCOPE_FLAG_STARTING_SCOPE;
			m_Scope.FilterFlags.flDownlevel = unchecked((int) 0x80000001);
			m_Scope.FilterFlags.Uplevel.flBothModes = (int) adPickerUplevelFilter.DSOP_FILTER_USERS;
			m_Scope.FilterFlags.Uplevel.flMixedModeOnly = (int) adPickerUplevelFilter.DSOP_FILTER_USERS;
			m_Scope.FilterFlags.Uplevel.flNativeModeOnly = (int) adPickerUplevelFilter.DSOP_FILTER_USERS;
			m_Options.pwzTargetComputer = "";
			m_MustInit = true;
		}
		/// <summary>
		/// Shows the picker for hwndOwner and returns false when the user cancels it, as no data
		/// object comes back then. COM failures while creating or showing the picker are rethrown
		/// as ApplicationException, with a resource-formatted message and the original exception
		/// as the inner one.
		/// </summary>
		protected override bool RunDialog( IntPtr hwndOwner )
		{
			if ( m_Picker == null )
			{
				try
				{
					// CoCreateInstance takes the ids by reference, so they are copied into locals
					// first.
					Guid clsid = CLSID;
					Guid iid = IID;

					m_Picker = (IDSObjectPicker) UnmanagedCode.CoCreateInstance( ref clsid, null, UnmanagedCode.InprocServer | UnmanagedCode.LocalServer, ref iid );
				}
				catch ( COMException ex )
				{
					throw new ApplicationException( 
						String.Format( ResourcesController.GetMessageString( "Err_COMError" ), "ADPicker", ex.Message ), ex );
				}
			}

			// Initialize runs only on first use or after a settings change, and its COM errors are
			// not wrapped.
			if ( m_MustInit )
			{
				unsafe
				{
					fixed(dsopScopeInitInfo *ptr = &m_Scope)
					{
						m_Options.aDsScopeInfos = ptr;
						m_Picker.Initialize( ref m_Options );
					}
				}
				m_MustInit = false;
			}
			try
			{
				m_Picker.InvokeDialog( hwndOwner, ref m_nativeValue );
			}
			catch(COMException ex)
			{
				throw new ApplicationException( 
					String.Format( ResourcesController.GetMessageString( "Err_COMError" ), "ADPicker", ex.Message ), ex );
			}

			return m_nativeValue != null;
		}
		/// <summary>
		/// The first 32-bit value of the locked block is the item count. Each item occupies 24
		/// bytes, with string pointers at a fixed offset for each format. Returns null when no data
		/// object exists, when the block cannot be locked, or when any step throws.
		/// </summary>
		public object[] GetValues( adPickerReturnFormat format )
		{
			object[] result = null;

			if ( m_nativeValue != null )
			{
				try
				{
					formatetc formatEtc = new formatetc();
					stgMedium stgmedium = new stgMedium();

					stgmedium.hGlobal = IntPtr.Zero;
					stgmedium.tymed = UnmanagedCode.TYMED_HGLOBAL;
					stgmedium.pUnk = IntPtr.Zero;

					formatEtc.cfFormat = m_Clipboard;
					formatEtc.ptd = IntPtr.Zero;
					formatEtc.lindex = -1;
					formatEtc.dwAspect = UnmanagedCode.DVASPECT_CONTENT;
					formatEtc.tymed = UnmanagedCode.TYMED_HGLOBAL;

					m_nativeValue.GetData( ref formatEtc, ref stgmedium );
					IntPtr pMem = UnmanagedCode.GlobalLock(stgmedium.hGlobal);
					if ( pMem != IntPtr.Zero )
					{
						// Example: with count 2, Name reads the pointer at offset 8 for the first
						// item and at 32 (8 + 24) for the second.
						int count = Marshal.ReadInt32(pMem);
						result = new object[count];
						for ( int i = 0 ; i < count ; ++i )
						{
							switch ( format )
							{
								case adPickerReturnFormat.ADsPath :
									result[i] = Marshal.PtrToStringUni( Marshal.ReadIntPtr( pMem, 3*sizeof(int)+i*24 ) );
									break;
								case adPickerReturnFormat.Class :
									result[i] = Marshal.PtrToStringUni( Marshal.ReadIntPtr( pMem, 4*sizeof(int)+i*24 ) );
									break;
								case adPickerReturnFormat.Name :
									result[i] = Marshal.PtrToStringUni( Marshal.ReadIntPtr( pMem, 2*sizeof(int)+i*24 ) );
									break;
								case adPickerReturnFormat.Object :
									// Object starts from the ADsPath string and replaces it with
									// the bound directory object; if binding throws, the path
									// string stays in the result.
									result[i] = Marshal.PtrToStringUni( Marshal.ReadIntPtr( pMem, 3*sizeof(int)+i*24 ) );
									try
									{
										Guid iid = UnmanagedCode.IID_IADs;
										object oValue;
										UnmanagedCode.ADsOpenObject( (string) result[i], null, null, UnmanagedCode.ADS_AUTHENTICATION_SECURE, ref iid, out oValue );
										result[i] = oValue;
									}
									catch{}
									break;
								case adPickerReturnFormat.UPN :
									result[i] = Marshal.PtrToStringUni( Marshal.ReadIntPtr( pMem, 5*sizeof(int)+i*24 ) );
									break;
							}
						}
					}
					UnmanagedCode.GlobalUnlock(stgmedium.hGlobal);
					UnmanagedCode.ReleaseStgMedium(ref stgmedium);
				}
				catch
				{
					// Any failure discards partial results, so callers never get a half-filled
					// array.
					result = null;
				}
			}

			return result;
		}
		/// <summary>
		/// Only drops the managed reference to the picker; a later RunDialog creates a new one.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				m_Picker = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Class id passed to CoCreateInstance in RunDialog, together with the interface id below.
		/// </summary>
		protected static Guid CLSID
		{
			get
			{
				return new Guid("17d6ccd8-3b7b-11d2-b9e0-00c04fd8dbf7");
			}
		}
		protected static Guid IID 
		{
			get 
			{
				return new Guid("0c87e64e-3b7a-11d2-b9e0-00c04fd8dbf7");
			}
		}

		/////////////////////////
		///Properties
		/////////////////////////
		[EditorAttribute(typeof(FlagsUIEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue(typeof(adPickerOptions), "0")]
		[Description("The object picker options")]
		public adPickerOptions Options
		{
			get 
			{
				return (adPickerOptions) m_Options.flOptions;
			}
			set
			{
				// Every setter marks the settings dirty so that the next RunDialog reinitializes
				// the picker.
				m_MustInit = true;
				m_Options.flOptions = (int) value;
			}
		}

		[Description("Target computer")]
		[DefaultValue("")]
		public string TargetComputer
		{
			get
			{
				return m_Options.pwzTargetComputer;
			}
			set
			{
				m_MustInit = true;
				m_Options.pwzTargetComputer = value;
			}
		}

		[DefaultValue(adPickerUplevelFilter.DSOP_FILTER_USERS)]
		[EditorAttribute(typeof(FlagsUIEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Description("Flags that indicate the filters to use for an uplevel scope")]
		public adPickerUplevelFilter UplevelFilter
		{
			get
			{
				// The getter reads only the both-modes field, while the setter writes the value to
				// all three mode fields.
				return (adPickerUplevelFilter) m_Scope.FilterFlags.Uplevel.flBothModes;
			}
			set
			{
				m_MustInit = true;
				m_Scope.FilterFlags.Uplevel.flBothModes = (int) value;
				m_Scope.FilterFlags.Uplevel.flMixedModeOnly = (int) value;
				m_Scope.FilterFlags.Uplevel.flNativeModeOnly = (int) value;
			}
		}

		[EditorAttribute(typeof(FlagsUIEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Description("Filter flags to use for downlevel scopes")]
		[DefaultValue(adPickerDownlevelFilter.DSOP_DOWNLEVEL_FILTER_USERS)]
		public adPickerDownlevelFilter DownlevelFilter
		{
			get
			{
				// The stored value and the enum value differ by 0x80000000. The constructor's
				// stored 0x80000001 reads back as 1, and setting 1 stores 1 - 0x80000000, which is
				// 0x80000001 again as an int.
				return (adPickerDownlevelFilter) (m_Scope.FilterFlags.flDownlevel + 0x80000000);
			}
			set
			{
				m_MustInit = true;
				m_Scope.FilterFlags.flDownlevel = (int) ( (int) value - 0x80000000 );
			}
		}

		[Description("A scope is an entry in the \"Look In\" dropdown list of the Object Picker\tdialog" )]
		[EditorAttribute(typeof(FlagsUIEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue( adPickerScopeType.DSOP_SCOPE_TYPE_TARGET_COMPUTER | adPickerScopeType.DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN )]
		public adPickerScopeType ScopeType
		{
			get
			{
				// Scope type and format map directly onto flType and flScope of the single scope
				// entry.
				return (adPickerScopeType) m_Scope.flType;
			}
			set
			{
				m_MustInit = true;
				m_Scope.flType = (int) value;
			}
		}

		/// <summary>
		/// Flags that indicate the format used to return ADs paths for 
		/// objects selected from this scope. The flScope member can also 
		/// indicate the initial scope displayed in the Look in drop-down list.
		/// </summary>
		[DefaultValue(adPickerScopeFormat.DSOP_SCOPE_FLAG_STARTING_SCOPE)]
		[EditorAttribute(typeof(FlagsUIEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Description("Flags that indicate the format used to return ADs paths for objects selected from this scope. The flScope member can also indicate the initial scope displayed in the Look in drop-down list.")]
		public adPickerScopeFormat ScopeFormat
		{
			get
			{
				return (adPickerScopeFormat) m_Scope.flScope;
			}
			set
			{
				m_MustInit = true;
				m_Scope.flScope = (int) value;
			}
		}

		/// <summary>
		/// Takes the first returned value as the user name and pairs it with the current user's
		/// domain. Returns false and leaves both refs untouched for a null or empty array or an
		/// empty first string. A null first element throws NullReferenceException, and a non-string
		/// one throws InvalidCastException.
		/// </summary>
		public static bool GetCredentialsFromNames(
			object[] values, ref string userName, ref string domainName )
		{
			if ( values != null && values.Length > 0 )
			{
				string sName = (string) values[0];
				if ( sName.Length > 0 )
				{
					userName = sName;
					domainName = Environment.UserDomainName;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Splits the first returned value at its first '@': 'user@domain' gives 'user' and
		/// 'domain', and 'a@b@c' gives 'a' and 'b@c'. Without '@' it returns false and leaves the
		/// refs unchanged.
		/// </summary>
		public static bool GetCredentialsFromUPN(
			object[] values, ref string userName, ref string domainName )
		{
			if ( values != null && values.Length > 0 )
			{
				string sName = (string) values[0];
				if ( sName.Length > 0 )
				{
					int at = sName.IndexOf('@');
					if ( at != -1 )
					{
						userName = sName.Substring( 0, at );
						domainName = sName.Substring( at + 1, sName.Length - at - 1 );
						return true;
					}
				}
			}
			return false;
		}
	}
}
