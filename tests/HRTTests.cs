/*
 * These tests drive the HRT calls and check each return code. Open finds an unconfigured modem,
 * assigns it to a device number and initialises it. The other tests use it to check device search,
 * configuration, sending and receiving frames, the message handler and the retry setting. Each
 * test that opens a modem closes it again, so the next call to Open finds it unconfigured.
 */
using System;
using System.Collections.Generic;
using Xunit;
using static HRT;

// The stand-in driver keeps its state for the whole run: the tests of this one class run in turn,
// each on a DeviceNr of its own, and close what they open.
public class HRTTests
{
	// HART command 0 to polling address 0 from the primary master, with its check byte
	static readonly byte[] Command0 = { 0x02, 0x80, 0x00, 0x00, 0x82 };

	/// <summary>
	/// Configuration must come before DeviceInit. Open takes the first unconfigured modem found, so
	/// it depends on earlier tests having closed theirs.
	/// </summary>
	static DeviceInfo_type Open(byte DeviceNr)
	{
		var info = new DeviceInfo_type();
		Assert.Equal(HART_NO_ERROR, isHART_AttachedDevices(FIND_UNCONFIGURED, info));
		Assert.Equal(HART_NO_ERROR, isHART_SetDriverConfiguration(DeviceNr, info, IntPtr.Zero));
		Assert.Equal(HART_NO_ERROR, isHART_DeviceInit(DeviceNr, true));
		return info;
	}

	[Fact]
	public void DeviceSearchListsBothModemsInOrder()
	{
		var info = new DeviceInfo_type();
		Assert.Equal(HART_NO_ERROR, isHART_AttachedDevices(FIND_ALL_DEVICES, info));
		// The search lists the USB modem with ID 4711 first, then the PCI modem with ID 0, then
		// reports not found.
		Assert.Equal((DEVTYPE_USB, 4711u, true), (info.DeviceType, info.DeviceID, info.bAttached));
		Assert.Equal(HART_NO_ERROR, isHART_AttachedDevices((byte)(FIND_ALL_DEVICES | FIND_NEXT), info));
		Assert.Equal((DEVTYPE_PCI, 0u, true), (info.DeviceType, info.DeviceID, info.bAttached));
		Assert.Equal(HART_DEVICE_NOT_FOUND, isHART_AttachedDevices((byte)(FIND_ALL_DEVICES | FIND_NEXT), info));
	}

	[Fact]
	public void NotifyPnPTakesOnlyItsFlags()
	{
		Assert.Equal(HART_NO_ERROR, isHART_NotifyPnP(new IntPtr(1), NOTIFY_SET));
		// A flag value of 4, which is neither NOTIFY_SET nor NOTIFY_END here, is rejected as an
		// invalid parameter.
		Assert.Equal(HART_INVALID_PARAMETER, isHART_NotifyPnP(new IntPtr(1), 4));
		Assert.Equal(HART_NO_ERROR, isHART_NotifyPnP(IntPtr.Zero, NOTIFY_END));
	}

	[Fact]
	public void CallsOnAWrongOrUnusedDeviceNrFail()
	{
		byte primitive = 0, length = 4;
		// MAX_NR_OF_CARDS is past the valid range and gives a parameter error, while 15 is
		// accepted as a number but has no modem assigned.
		Assert.Equal(HART_INVALID_PARAMETER, isHART_DeviceInit(MAX_NR_OF_CARDS, true));
		Assert.Equal(HART_DEVICE_NOT_FOUND, isHART_DeviceInit(15, true));
		Assert.Equal(HART_DEVICE_NOT_INITIALIZED, isHART_Receive(15, ref primitive, ref length, new byte[4]));
	}

	[Fact]
	public void ConfigurationAssignsOnlyAnAttachedModem()
	{
		DeviceInfo_type found = new DeviceInfo_type(), read = new DeviceInfo_type();
		Assert.Equal(HART_NO_ERROR, isHART_AttachedDevices(FIND_ALL_DEVICES, found));
		// DeviceNr 2 is only configured and read back, never initialised.
		Assert.Equal(HART_NO_ERROR, isHART_SetDriverConfiguration(2, found, IntPtr.Zero));
		Assert.Equal(HART_NO_ERROR, isHART_GetDriverConfiguration(2, read));
		Assert.Equal((DEVTYPE_USB, 4711u, true), (read.DeviceType, read.DeviceID, read.bAttached));
		// No PCMCIA modem with ID 1 is attached, so it cannot be assigned.
		var absent = new DeviceInfo_type { DeviceType = DEVTYPE_PCMCIA, DeviceID = 1 };
		Assert.Equal(HART_DEVICE_NOT_FOUND, isHART_SetDriverConfiguration(2, absent, IntPtr.Zero));
	}

	[Fact]
	public void OpenModemIsInUseUntilClosed()
	{
		var info = Open(1);
		// After Open(1) the USB modem is the configured one and in use, which leaves the PCI modem
		// as the only unconfigured one.
		Assert.Equal(HART_NO_ERROR, isHART_AttachedDevices(FIND_CONFIGURED, info));
		Assert.Equal((DEVTYPE_USB, true), (info.DeviceType, info.bInUse));
		Assert.Equal(HART_NO_ERROR, isHART_AttachedDevices(FIND_UNCONFIGURED, info));
		Assert.Equal((DEVTYPE_PCI, false), (info.DeviceType, info.bInUse));
		Assert.Equal(HART_DEVICE_NOT_FOUND, isHART_AttachedDevices((byte)(FIND_UNCONFIGURED | FIND_NEXT), info));
		Assert.Equal(HART_DEVICE_ALREADY_IN_USE, isHART_DeviceInit(1, true));
		Assert.Equal(HART_NO_ERROR, isHART_CloseDevice(1));
		// After closing, the device number no longer accepts frames.
		Assert.Equal(HART_DEVICE_NOT_INITIALIZED, isHART_Send(1, 5, 5, Command0));
	}

	[Fact]
	public void FrameComesBackOnlyWithARightCheckByte()
	{
		Open(3);
		byte[] buffer = new byte[8];
		byte primitive = 0, length = 8, small = 4;
		// The check byte is 0x02 XOR 0x80 XOR 0x00 XOR 0x00 = 0x82.
		Assert.Equal(HART_NO_ERROR, isHART_Send(3, 5, 5, Command0));
		// A 4-byte buffer is too small for the 5-byte frame. The frame stays queued, because the
		// next receive, with room for 8 bytes, still gets it.
		Assert.Equal(HART_BUFFER_OVERRUN, isHART_Receive(3, ref primitive, ref small, buffer));
		Assert.Equal(HART_NO_ERROR, isHART_Receive(3, ref primitive, ref length, buffer));
		Assert.Equal((HAMA_PRIM_TRANSMIT_CON_POS, (byte)5), (primitive, length));
		Assert.Equal(Command0, buffer[..5]);
		Assert.Equal(HART_RECEIVE_BUFFER_EMPTY, isHART_Receive(3, ref primitive, ref length, buffer));
		// Changing the third argument from 5 to 4 gives a negative confirmation with no data
		// bytes.
		Assert.Equal(HART_NO_ERROR, isHART_Send(3, 5, 4, Command0));
		Assert.Equal(HART_NO_ERROR, isHART_Receive(3, ref primitive, ref length, buffer));
		Assert.Equal((HAMA_PRIM_TRANSMIT_CON_NEG, (byte)0), (primitive, length));
		Assert.Equal(HART_NO_ERROR, isHART_CloseDevice(3));
	}

	[Fact]
	public void MessageHandlerIsCalledOnSendUntilStopped()
	{
		Open(4);
		var calls = new List<(byte, IntPtr, byte)>();
		pMessageHandler handler = (DeviceNr, pContext) =>
		{
			byte primitive = 0, length = 8;
			Assert.Equal(HART_NO_ERROR, isHART_Receive(DeviceNr, ref primitive, ref length, new byte[8]));
			calls.Add((DeviceNr, pContext, primitive));
		};
		// The context 42 is handed back to the handler unchanged. A second start while the handler
		// is running is refused.
		Assert.Equal(HART_NO_ERROR, isHART_StartMessageHandler(4, handler, new IntPtr(42)));
		Assert.Equal(HART_THREAD_ALREADY_STARTED, isHART_StartMessageHandler(4, handler, new IntPtr(42)));
		Assert.Equal(HART_NO_ERROR, isHART_Send(4, 5, 5, Command0));
		Assert.Equal(HART_NO_ERROR, isHART_StopMessageHandler(4));
		GC.KeepAlive(handler);
		Assert.Equal(HART_NO_ERROR, isHART_Send(4, 5, 5, Command0));
		// Only the first send produced a call, because the second send came after the handler was
		// stopped.
		Assert.Equal(new[] { ((byte)4, new IntPtr(42), HAMA_PRIM_TRANSMIT_CON_POS) }, calls);
		Assert.Equal(HART_NO_ERROR, isHART_CloseDevice(4));
	}

	[Fact]
	public void RetriesAreKeptOnAnOpenDevice()
	{
		Open(5);
		Assert.Equal(HART_NO_ERROR, isHART_SetParam(5, 3));
		Assert.Equal(HART_NO_ERROR, isHART_GetParam(5, out byte retries));
		Assert.Equal(3, retries);
		Assert.Equal(HART_NO_ERROR, isHART_CloseDevice(5));
		// Closing drops the device, so the retry setting can no longer be changed.
		Assert.Equal(HART_DEVICE_NOT_INITIALIZED, isHART_SetParam(5, 3));
	}
}
