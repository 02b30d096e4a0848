using System;
using Xunit;

// The stand-in driver keeps its state for the whole run: the tests of this one class run in turn
// and close what they open.
public class HRTTests
{
	[Fact]
	public void DeviceSearchListsBothModemsInOrder()
	{
		var info = new HRT.DeviceInfo_type();
		Assert.Equal(HRT.HART_NO_ERROR, HRT.isHART_AttachedDevices(HRT.FIND_ALL_DEVICES, info));
		Assert.Equal((HRT.DEVTYPE_USB, 4711u, true), (info.DeviceType, info.DeviceID, info.bAttached));
		Assert.Equal(HRT.HART_NO_ERROR, HRT.isHART_AttachedDevices((byte)(HRT.FIND_ALL_DEVICES | HRT.FIND_NEXT), info));
		Assert.Equal((HRT.DEVTYPE_PCI, 0u, true), (info.DeviceType, info.DeviceID, info.bAttached));
		Assert.Equal(HRT.HART_DEVICE_NOT_FOUND, HRT.isHART_AttachedDevices((byte)(HRT.FIND_ALL_DEVICES | HRT.FIND_NEXT), info));
	}

	[Fact]
	public void NotifyPnPTakesOnlyItsFlags()
	{
		Assert.Equal(HRT.HART_NO_ERROR, HRT.isHART_NotifyPnP(new IntPtr(1), HRT.NOTIFY_SET));
		Assert.Equal(HRT.HART_INVALID_PARAMETER, HRT.isHART_NotifyPnP(new IntPtr(1), 4));
		Assert.Equal(HRT.HART_NO_ERROR, HRT.isHART_NotifyPnP(IntPtr.Zero, HRT.NOTIFY_END));
	}

	[Fact]
	public void CallsOnAWrongOrUnusedDeviceNrFail()
	{
		byte primitive = 0, length = 4;
		Assert.Equal(HRT.HART_INVALID_PARAMETER, HRT.isHART_DeviceInit(HRT.MAX_NR_OF_CARDS, true));
		Assert.Equal(HRT.HART_DEVICE_NOT_FOUND, HRT.isHART_DeviceInit(15, true));
		Assert.Equal(HRT.HART_DEVICE_NOT_INITIALIZED, HRT.isHART_Receive(15, ref primitive, ref length, new byte[4]));
	}
}
