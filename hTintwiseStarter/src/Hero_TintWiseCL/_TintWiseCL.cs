/*
 * Declares managed COM interop views of the TintWiseCL component: delegates for the events it
 * raises, and the _TintWiseCL interface whose calls the runtime forwards to the COM object. None
 * of the members has a managed body. Each is marked InternalCall and reached through the
 * interface's GUID, member order and DispIds, so these must keep matching the component's type
 * library. Methods that take a ref interface argument pass it in both directions, so the component
 * can read the object it receives and replace it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Hero_TintWiseCL
{

	/// <summary>
	/// The TypeIdentifier scope GUID and name let the runtime treat this delegate as equivalent to
	/// the same-named type in other assemblies. All delegates here share one scope, so changing
	/// either string breaks that match.
	/// </summary>
	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_ComponentsChangedEventHandler")]
	public delegate void __TintWiseCL_ComponentsChangedEventHandler([In] bool pIsOnMainLoad);

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_MainPageWindowStateChangedEventHandler")]
	public delegate void __TintWiseCL_MainPageWindowStateChangedEventHandler([In] short pWindowState);

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_TintWiseUIStartedEventHandler")]
	public delegate void __TintWiseCL_TintWiseUIStartedEventHandler();

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_TerminatedEventHandler")]
	public delegate void __TintWiseCL_TerminatedEventHandler();

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_ConfigurationChangedEventHandler")]
	public delegate void __TintWiseCL_ConfigurationChangedEventHandler();

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_ShowWaitWindowRequestEventHandler")]
	public delegate void __TintWiseCL_ShowWaitWindowRequestEventHandler();

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_CancelWaitWindowRequestEventHandler")]
	public delegate void __TintWiseCL_CancelWaitWindowRequestEventHandler();

	/// <summary>
	/// The flag is passed by reference in both directions, so a handler can overwrite it and the
	/// raising side sees the new value.
	/// </summary>
	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_IsBusyChangedEventHandler")]
	public delegate void __TintWiseCL_IsBusyChangedEventHandler([In] [Out] ref bool pIsBusy);

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_DispenserSettingsClickedEventHandler")]
	public delegate void __TintWiseCL_DispenserSettingsClickedEventHandler();

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_DispenserTestClickedEventHandler")]
	public delegate void __TintWiseCL_DispenserTestClickedEventHandler();

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_ComponentsClickedEventHandler")]
	public delegate void __TintWiseCL_ComponentsClickedEventHandler();

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_CanistersClickedEventHandler")]
	public delegate void __TintWiseCL_CanistersClickedEventHandler();

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_CalibrationClickedEventHandler")]
	public delegate void __TintWiseCL_CalibrationClickedEventHandler();

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_ManualCommandsClickedEventHandler")]
	public delegate void __TintWiseCL_ManualCommandsClickedEventHandler();

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_ReportsClickedEventHandler")]
	public delegate void __TintWiseCL_ReportsClickedEventHandler();

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_LicenseClickedEventHandler")]
	public delegate void __TintWiseCL_LicenseClickedEventHandler();

	[TypeIdentifier("6df8d556-9f21-44fc-8857-8a8b8e3cccb5", "Hero_TintWiseCL.__TintWiseCL_AutodiagnosticClickedEventHandler")]
	public delegate void __TintWiseCL_AutodiagnosticClickedEventHandler();

	/// <summary>
	/// ComImport with this Guid binds casts and QueryInterface calls to the component's interface.
	/// With no InterfaceType attribute it is treated as dual, so the member order fixes the vtable
	/// slots and members must not be reordered.
	/// </summary>
	[ComImport]
	[Guid("4F99E37A-2DF7-4BF4-84D1-9E914F0B3FEE")]
	[TypeIdentifier]
	public interface _TintWiseCL
	{
		/// <summary>
		/// Both accessors reuse the property's DispId, so late-bound reads and writes reach the
		/// same member.
		/// </summary>
		[DispId(1073938432)]
		bool IsBusy
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938432)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938432)]
			[param: In]
			set;
		}

		/// <summary>
		/// The short type marshals as a 16-bit integer, so it must stay short for both accessors to
		/// match the component's signature.
		/// </summary>
		[DispId(1073938433)]
		short CurrentWindowState
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938433)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938433)]
			[param: In]
			set;
		}

		/// <summary>
		/// pStartInfo is marshaled as an interface pointer in both directions, so after the call
		/// the reference may point to a different object than the one passed in.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809344)]
		bool PrepareToStart([In] [Out] [MarshalAs(UnmanagedType.Interface)] ref TintWiseStartInfo pStartInfo);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809345)]
		bool StartUI();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809352)]
		void CloseTintWise([In] bool bExitWithoutConfirmation);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809353)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Class_Config GetCurrentTintWiseConfig();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809354)]
		[return: MarshalAs(UnmanagedType.Interface)]
		NIT_DBDrv.NIT_Db GetCurrentTintWiseDBDrv();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809355)]
		[return: MarshalAs(UnmanagedType.Interface)]
		NIT_DBDrv.NIT_CustomDB GetCurrentTintWiseCustomDBDrv();

		/// <summary>
		/// UnmanagedType.Struct on an object return marshals it as a VARIANT, so the caller gets
		/// whatever boxed value, or null, the component places in it.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809356)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object SetMainPageVisible([In] bool pIsVisible);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809358)]
		bool ManageDatabaseFolderChanged();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809378)]
		bool PrintOneDispensingLabel([In] [Out] [MarshalAs(UnmanagedType.Interface)] ref TWPrintOneLabelArgs pArgs);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809379)]
		void SetExternalDriverInfo([In] [Out] [MarshalAs(UnmanagedType.Interface)] ref TWExternalDrvInfo pExternalDriverInfo);
	}
}
