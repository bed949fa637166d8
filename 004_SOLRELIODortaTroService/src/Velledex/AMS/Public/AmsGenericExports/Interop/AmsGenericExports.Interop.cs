/*
 * Declares a COM interface, identified by its GUID, whose GetDeviceList method takes a destination
 * variant and an optional XML parameter string and returns a variant.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Velledex.AMS.Public.AmsGenericExports.Interop
{
    [TypeIdentifier(), Guid("9195E57B-69F5-4DB8-A8DA-E85ACF38FE5D")]
	[ComImport()]
    public interface _DeviceParams : IAbortableOperation
	{
        [DispId(1)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		object GetDeviceList([MarshalAs(UnmanagedType.Struct), In()] object Dest, [MarshalAs(UnmanagedType.BStr), In()] string sXMLParams = "");
	}
    
}
