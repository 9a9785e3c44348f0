/*
 * Declares the COM interface used to read and write start-up settings on a start-info object. It
 * has only properties, and the getter and setter of each share one DispId. The calls go to the COM
 * object rather than to managed code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Hero_TintWiseCL
{
	[ComImport]
	[Guid("63D6EA69-5344-4D8F-90BF-2C02F4162141")]
	[TypeIdentifier]
	public interface _TintWiseStartInfo
	{
		/// <summary>
		/// Both accessors marshal the string as a BSTR, so the COM side receives a length-prefixed
		/// string and a null reference crosses as a null BSTR.
		/// </summary>
		[DispId(1073938432)]
		string LicenseKey
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938432)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938432)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1073938433)]
		bool ForceDemoMode
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938433)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938433)]
			[param: In]
			set;
		}

		[DispId(1073938434)]
		short DispenserDriverType
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938434)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938434)]
			[param: In]
			set;
		}

		[DispId(1073938435)]
		bool ExternalCommandsSilent
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938435)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938435)]
			[param: In]
			set;
		}

		[DispId(1073938439)]
		string TintWiseVersion
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938439)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1073938439)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}
}
