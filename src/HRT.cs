/*
 * Declares bindings to a native HART driver library, along with the record, callback type and byte
 * constants its functions exchange. Each import returns a status byte that callers compare against
 * the HART_* codes. Per-device calls take a DeviceNr byte, and no managed wrapping or checking
 * happens between the caller and the native code.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Holds only static members and nested types, so instances carry no state.
/// </summary>
public class HRT

   // C# Import of isHARTdrv.dll (DotNet 1.1 Version)
{
	// -----------------------------------------------------------------------------
	// include of dll
	// -----------------------------------------------------------------------------
	const string DLL_LOCATION = "isHARTdrv.dll";

	// -----------------------------------------------------------------------------
	// structure decleration
	// -----------------------------------------------------------------------------
	[StructLayout(LayoutKind.Explicit, Pack=4, Size=7)] public class DeviceInfo_type 
	{
		/// <summary>
		/// Explicit offsets pack the fields with no padding: the type byte at 0, the four-byte ID
		/// at 1 to 4, and the two flag bytes at 5 and 6, which gives Size 7. Changing any field
		/// means recomputing every later offset and the Size.
		/// </summary>
		[FieldOffset(0) ,MarshalAs(UnmanagedType.U1)]			public byte	DeviceType;					/* DT_USB, DT_PCI, DT_PCMCIA */
		[FieldOffset(1) ,MarshalAs(UnmanagedType.U4)]			public uint DeviceID;					/* generic -> serial, id -> PCI index */
		/// <summary>
		/// U1 marshals each Boolean as a single byte rather than the default four-byte form,
		/// matching the one-byte slots at offsets 5 and 6.
		/// </summary>
		[FieldOffset(5) ,MarshalAs(UnmanagedType.U1)]			public Boolean	 bAttached;					/* one or more cards attached */
		[FieldOffset(6) ,MarshalAs(UnmanagedType.U1)]			public Boolean	 bInUse; 						/* device is in use by driver */
	};

	// -----------------------------------------------------------------------------
	// Marker attribute used to define delegate signature in dll export
	// look at the delegate declaration below
	// -----------------------------------------------------------------------------
	[AttributeUsage(AttributeTargets.Delegate)]
	class MarkerForInjectionAttribute : Attribute { }
	/// <summary>
	/// The native side gets a function pointer to this delegate, which is valid only while the
	/// managed delegate object stays reachable, so keep a reference for as long as the handler
	/// runs.
	/// </summary>
	[MarkerForInjection]
	public delegate void pMessageHandler([MarshalAs(UnmanagedType.U1)] byte DeviceNr, IntPtr pContext);

	// -----------------------------------------------------------------------------
	//  Import DLL
	// -----------------------------------------------------------------------------
	[DllImport(DLL_LOCATION)]		public static extern byte isHART_DeviceInit(byte DeviceNr, Boolean bPrimary);
	/// <summary>
	/// Cdecl has the caller clean the stack, while imports without it use the platform default.
	/// Because nLength is a byte, one call sends at most 255 bytes.
	/// </summary>
	[DllImport(DLL_LOCATION,
				CallingConvention=CallingConvention.Cdecl)]		public static extern byte isHART_Send([In]	byte	DeviceNr, [In]	byte	nrOfPreambles,
						[In] byte	nLength, [In]	byte[]	pSendBuffer);
	[DllImport(DLL_LOCATION)]		public static extern byte isHART_SetParam(byte DeviceNr, byte nNrOfRetries);
	/// <summary>
	/// The out byte receives the driver's retry count; its value means nothing unless the returned
	/// status is HART_NO_ERROR.
	/// </summary>
	[DllImport(DLL_LOCATION,
				CallingConvention=CallingConvention.Cdecl)]		public static extern byte isHART_GetParam(byte DeviceNr, out byte pNrOfRetries);
	/// <summary>
	/// ref lets the driver read and overwrite both the primitive and length bytes. [In, Out] copies
	/// the driver's writes back into the array. SetLastError allows Marshal.GetLastWin32Error right
	/// after the call.
	/// </summary>
	[DllImport( DLL_LOCATION,
				CallingConvention=CallingConvention.Cdecl,
				SetLastError=true)]		public static extern byte isHART_Receive(byte	DeviceNr, ref byte pEvtPrimitive, 
						ref byte pLength, [In, Out] byte[]	pReceiveBuffer);
	[DllImport(DLL_LOCATION)]		public static extern byte isHART_CloseDevice(byte DeviceNr);
	/// <summary>
	/// DeviceInfo_type is a class, so it travels as a pointer; the caller must allocate it, and
	/// [Out] copies the filled fields back.
	/// </summary>
	[DllImport(DLL_LOCATION,
				CallingConvention=CallingConvention.Cdecl)]		public static extern byte isHART_GetDriverConfiguration(byte	DeviceNr, [Out] DeviceInfo_type pInfo);
	[DllImport(DLL_LOCATION)]		public static extern byte isHART_SetDriverConfiguration(byte DeviceNr,DeviceInfo_type pInfo, IntPtr pData);
	/// <summary>
	/// The flag combines FIND_* bits; for example, FIND_ALL_DEVICES | FIND_NEXT is 96 + 128 = 224.
	/// </summary>
	[DllImport(DLL_LOCATION,
				CallingConvention=CallingConvention.Cdecl)]		public static extern byte isHART_AttachedDevices(byte flag, [Out] DeviceInfo_type pInfo);
	/// <summary>
	/// The flag takes one of the NOTIFY_* values below.
	/// </summary>
	[DllImport(DLL_LOCATION)]		public static extern byte isHART_NotifyPnP(IntPtr hEvent, byte flag);
	[DllImport(DLL_LOCATION,
				CallingConvention=CallingConvention.Cdecl)]		public static extern byte isHART_StopMessageHandler(byte DeviceNr);
	[DllImport(DLL_LOCATION,
				CallingConvention=CallingConvention.Cdecl)]		public static extern byte isHART_StartMessageHandler(byte DeviceNr, pMessageHandler CallbackFunc, [In, Out] IntPtr pContext);

	// -----------------------------------------------------------------------------
	// Constant decleration
	// -----------------------------------------------------------------------------
	public static readonly byte	MAX_NR_OF_CARDS						=	(byte)16;
	/// <summary>
	/// These are static readonly fields rather than const, so they cannot serve as switch case
	/// labels; compare with if instead.
	/// </summary>
	public static readonly byte	HART_NO_ERROR						=	(byte)0;
	public static readonly byte	HART_OPEN_ERROR						=	(byte)1;
	public static readonly byte	HART_DEVICE_NOT_FOUND				=	(byte)2;
	public static readonly byte	HART_DRIVER_ERROR					=	(byte)3;
	public static readonly byte	HART_INVALID_PARAMETER				=	(byte)4;
	public static readonly byte	HART_STATE_ERROR					=	(byte)5;
	public static readonly byte	HART_DEVICE_TIMEOUT					=	(byte)6;
	public static readonly byte	HART_TRANSMIT_BUFFER_BUSY			=	(byte)7;
	public static readonly byte	HART_RECEIVE_BUFFER_EMPTY			=	(byte)8;
	public static readonly byte	HART_THREAD_NOT_STARTED				=	(byte)9;
	public static readonly byte	HART_THREAD_ALREADY_STARTED			=	(byte)10;
	public static readonly byte	HART_BUFFER_OVERRUN					=	(byte)11;
	public static readonly byte	HART_DEVICE_NOT_INITIALIZED			=	(byte)12;
	public static readonly byte	HART_DEVICE_REMOVED					=	(byte)13;
	public static readonly byte	HART_DEVICE_ALREADY_IN_USE			=	(byte)15;
	public static readonly byte	HART_FIRMWARE_FATAL_ERROR			=	(byte)17;
	public static readonly byte HART_THREAD_IS_BLOCKED				=	(byte)35;
	public static readonly byte	HART_DEVICE_NOT_LICENCED			=	(byte)40;

	/// <summary>
	/// The defined primitives 0, 64, 128 and 192 differ only in bits 6 and 7, while 255 sets every
	/// bit.
	/// </summary>
	public static readonly byte	HAMA_PRIM_TRANSMIT_REQ				=	(byte)0;
	public static readonly byte	HAMA_PRIM_TRANSMIT_CON_POS			=	(byte)64;
	public static readonly byte	HAMA_PRIM_TRANSMIT_CON_NEG			=	(byte)192;
	public static readonly byte	HAMA_PRIM_BURST_IND					=	(byte)128;
	public static readonly byte	HAMA_PRIM_UNKNOWN					=	(byte)255;

	/* ******  Device Type ******* */
	public static readonly byte	DEVTYPE_NO_DEV						=	(byte)0;
	/// <summary>
	/// These values are meant for the DeviceType byte of DeviceInfo_type.
	/// </summary>
	public static readonly byte	DEVTYPE_USB							=	(byte)1;
	public static readonly byte	DEVTYPE_PCI							=	(byte)2;
	public static readonly byte	DEVTYPE_PCMCIA						=	(byte)3;
	public static readonly byte	NR_DEVTYPES							=	(byte)2;

	/* *****  ISHART_AttachedDevice flags  ******** */
	public static readonly byte	FIND_UNCONFIGURED					=	(byte)32;				// include unconfigured (not opened) devices in search
	/// <summary>
	/// FIND_UNCONFIGURED (32) and this flag (64) OR together to 96, which equals FIND_ALL_DEVICES.
	/// </summary>
	public static readonly byte	FIND_CONFIGURED						=	(byte)64;				// include configured (already opened) devices in search (returns all, even those
	// that were open to driver but removed from device)
	public static readonly byte	FIND_ALL_DEVICES					=	(byte)96;				// include all devices found in search & list them in order of type
	public static readonly byte	FIND_NEXT							=	(byte)128;				// step to next device (otherwise first device is reported)

	/* *******  notification message parameters  ******* */
	public static readonly byte	NOTIFY_SET							=	(byte)1;				// set event to signalled
	/// <summary>
	/// These are passed as the flag argument of isHART_NotifyPnP.
	/// </summary>
	public static readonly byte	NOTIFY_PULSE						=	(byte)2;				// pulse event (reset event after message was read by owner)
	public static readonly byte	NOTIFY_END							=	(byte)3;

}
