// A program's use of HRT, in the order the driver wants: list the modems, open the first, set the
// retries, send two frames to a message handler, close the device. Each call prints its return code.
using System;
using static HRT;

var info = new DeviceInfo_type();
byte rc = isHART_AttachedDevices(FIND_ALL_DEVICES, info);
for (; rc == HART_NO_ERROR; rc = isHART_AttachedDevices((byte)(FIND_ALL_DEVICES | FIND_NEXT), info))
	Console.WriteLine($"isHART_AttachedDevices: {rc}, type {info.DeviceType}, ID {info.DeviceID}, in use {info.bInUse}");
Print("isHART_AttachedDevices", rc);

isHART_AttachedDevices(FIND_ALL_DEVICES, info);
Print("isHART_SetDriverConfiguration", isHART_SetDriverConfiguration(0, info, IntPtr.Zero));
Print("isHART_DeviceInit", isHART_DeviceInit(0, true));
Print("isHART_SetParam", isHART_SetParam(0, 3));
Print("isHART_GetParam", isHART_GetParam(0, out byte retries));
Console.WriteLine($"retries: {retries}");

// kept in a variable until the handler is stopped, so the collector does not free it
pMessageHandler handler = (DeviceNr, pContext) =>
{
	byte primitive = 0, length = 255;
	var buffer = new byte[length];
	Print("isHART_Receive", isHART_Receive(DeviceNr, ref primitive, ref length, buffer));
	var kind = primitive == HAMA_PRIM_TRANSMIT_CON_POS ? "positive" : primitive == HAMA_PRIM_TRANSMIT_CON_NEG ? "negative" : "other";
	Console.WriteLine($"  primitive {primitive} ({kind}), bytes [{Convert.ToHexString(buffer, 0, length)}]");
};
Print("isHART_StartMessageHandler", isHART_StartMessageHandler(0, handler, IntPtr.Zero));
// HART command 0 (read unique identifier) to polling address 0, with its check byte, then a wrong one
Print("isHART_Send", isHART_Send(0, 5, 5, new byte[] { 0x02, 0x80, 0x00, 0x00, 0x82 }));
Print("isHART_Send", isHART_Send(0, 5, 5, new byte[] { 0x02, 0x80, 0x00, 0x00, 0x00 }));
Print("isHART_StopMessageHandler", isHART_StopMessageHandler(0));
GC.KeepAlive(handler);
Print("isHART_CloseDevice", isHART_CloseDevice(0));

static void Print(string call, byte rc) => Console.WriteLine($"{call}: {rc}");
