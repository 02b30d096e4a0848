/*
 * Stand-in for the HART modem driver isHARTdrv.dll and its modem hardware, which can't be had here.
 * It simulates two attached modems, a USB modem with serial 4711 and a PCI card with index 0, and
 * a field device that answers a frame whose last byte is the XOR of the bytes before it (the HART
 * check byte) with that frame. stubs/isHARTdrv.targets builds it under the name HRT.cs imports.
 */
#include <string.h>

typedef unsigned char byte;
typedef struct __attribute__((packed)) { byte DeviceType; unsigned int DeviceID; byte bAttached, bInUse; } DeviceInfo_type;
typedef void (*pMessageHandler)(byte DeviceNr, void *pContext);

enum { HART_NO_ERROR = 0, HART_DEVICE_NOT_FOUND = 2, HART_INVALID_PARAMETER = 4, HART_TRANSMIT_BUFFER_BUSY = 7,
	HART_RECEIVE_BUFFER_EMPTY = 8, HART_THREAD_NOT_STARTED = 9, HART_THREAD_ALREADY_STARTED = 10,
	HART_BUFFER_OVERRUN = 11, HART_DEVICE_NOT_INITIALIZED = 12, HART_DEVICE_ALREADY_IN_USE = 15 };
enum { MAX_NR_OF_CARDS = 16, NR_MODEMS = 2, DEVTYPE_USB = 1, DEVTYPE_PCI = 2, FIND_UNCONFIGURED = 32, FIND_CONFIGURED = 64,
	FIND_NEXT = 128, NOTIFY_SET = 1, NOTIFY_PULSE = 2, NOTIFY_END = 3, HAMA_PRIM_TRANSMIT_CON_POS = 64,
	HAMA_PRIM_TRANSMIT_CON_NEG = 192 };

static const DeviceInfo_type modems[NR_MODEMS] = { { DEVTYPE_USB, 4711, 1, 0 }, { DEVTYPE_PCI, 0, 1, 0 } };
static int assigned[MAX_NR_OF_CARDS];		/* modem number + 1 assigned to a DeviceNr, 0 for none */
static int opened[MAX_NR_OF_CARDS];			/* modem number + 1 opened on a DeviceNr, 0 for none */
static byte retries[MAX_NR_OF_CARDS];
static int waiting[MAX_NR_OF_CARDS];		/* a message is not read yet */
static byte primitive[MAX_NR_OF_CARDS], length[MAX_NR_OF_CARDS], message[MAX_NR_OF_CARDS][255];
static pMessageHandler handler[MAX_NR_OF_CARDS];
static void *context[MAX_NR_OF_CARDS];
static int lastFound = -1;
static void *pnpEvent;

#define CHECK_NR(nr)	if (nr >= MAX_NR_OF_CARDS) return HART_INVALID_PARAMETER
#define CHECK_OPEN(nr)	CHECK_NR(nr); if (!opened[nr]) return HART_DEVICE_NOT_INITIALIZED

static int inUse(int modem)
{
	for (int nr = 0; nr < MAX_NR_OF_CARDS; nr++)
		if (opened[nr] == modem + 1) return 1;
	return 0;
}

static void fill(int modem, DeviceInfo_type *pInfo)
{
	memset(pInfo, 0, sizeof *pInfo);
	if (modem < 0) return;
	*pInfo = modems[modem];
	pInfo->bInUse = inUse(modem);
}

byte isHART_AttachedDevices(byte flag, DeviceInfo_type *pInfo)
{
	for (int m = (flag & FIND_NEXT) ? lastFound + 1 : 0; m < NR_MODEMS; m++)
		if (flag & (inUse(m) ? FIND_CONFIGURED : FIND_UNCONFIGURED)) {
			fill(m, pInfo);
			lastFound = m;
			return HART_NO_ERROR;
		}
	fill(-1, pInfo);
	return HART_DEVICE_NOT_FOUND;
}

byte isHART_SetDriverConfiguration(byte DeviceNr, DeviceInfo_type *pInfo, void *pData)
{
	CHECK_NR(DeviceNr);
	for (int m = 0; m < NR_MODEMS; m++)
		if (modems[m].DeviceType == pInfo->DeviceType && modems[m].DeviceID == pInfo->DeviceID) {
			assigned[DeviceNr] = m + 1;
			return HART_NO_ERROR;
		}
	return HART_DEVICE_NOT_FOUND;
}

byte isHART_GetDriverConfiguration(byte DeviceNr, DeviceInfo_type *pInfo)
{
	CHECK_NR(DeviceNr);
	fill(assigned[DeviceNr] - 1, pInfo);
	return HART_NO_ERROR;
}

byte isHART_DeviceInit(byte DeviceNr, int bPrimary)
{
	CHECK_NR(DeviceNr);
	if (!assigned[DeviceNr]) return HART_DEVICE_NOT_FOUND;
	if (inUse(assigned[DeviceNr] - 1)) return HART_DEVICE_ALREADY_IN_USE;
	opened[DeviceNr] = assigned[DeviceNr];
	return HART_NO_ERROR;
}

byte isHART_CloseDevice(byte DeviceNr)
{
	CHECK_OPEN(DeviceNr);
	opened[DeviceNr] = waiting[DeviceNr] = 0;
	handler[DeviceNr] = 0;
	return HART_NO_ERROR;
}

byte isHART_SetParam(byte DeviceNr, byte nNrOfRetries)
{
	CHECK_OPEN(DeviceNr);
	retries[DeviceNr] = nNrOfRetries;
	return HART_NO_ERROR;
}

byte isHART_GetParam(byte DeviceNr, byte *pNrOfRetries)
{
	CHECK_OPEN(DeviceNr);
	*pNrOfRetries = retries[DeviceNr];
	return HART_NO_ERROR;
}

byte isHART_Send(byte DeviceNr, byte nrOfPreambles, byte nLength, byte *pSendBuffer)
{
	byte check = 0;
	CHECK_OPEN(DeviceNr);
	if (!nLength) return HART_INVALID_PARAMETER;
	if (waiting[DeviceNr]) return HART_TRANSMIT_BUFFER_BUSY;
	for (int i = 0; i < nLength - 1; i++) check ^= pSendBuffer[i];
	length[DeviceNr] = check == pSendBuffer[nLength - 1] ? nLength : 0;
	primitive[DeviceNr] = length[DeviceNr] ? HAMA_PRIM_TRANSMIT_CON_POS : HAMA_PRIM_TRANSMIT_CON_NEG;
	memcpy(message[DeviceNr], pSendBuffer, length[DeviceNr]);
	waiting[DeviceNr] = 1;
	if (handler[DeviceNr]) handler[DeviceNr](DeviceNr, context[DeviceNr]);
	return HART_NO_ERROR;
}

byte isHART_Receive(byte DeviceNr, byte *pEvtPrimitive, byte *pLength, byte *pReceiveBuffer)
{
	CHECK_OPEN(DeviceNr);
	if (!waiting[DeviceNr]) return HART_RECEIVE_BUFFER_EMPTY;
	if (length[DeviceNr] > *pLength) return HART_BUFFER_OVERRUN;
	memcpy(pReceiveBuffer, message[DeviceNr], length[DeviceNr]);
	*pEvtPrimitive = primitive[DeviceNr];
	*pLength = length[DeviceNr];
	waiting[DeviceNr] = 0;
	return HART_NO_ERROR;
}

byte isHART_StartMessageHandler(byte DeviceNr, pMessageHandler CallbackFunc, void *pContext)
{
	CHECK_OPEN(DeviceNr);
	if (handler[DeviceNr]) return HART_THREAD_ALREADY_STARTED;
	handler[DeviceNr] = CallbackFunc;
	context[DeviceNr] = pContext;
	return HART_NO_ERROR;
}

byte isHART_StopMessageHandler(byte DeviceNr)
{
	CHECK_OPEN(DeviceNr);
	if (!handler[DeviceNr]) return HART_THREAD_NOT_STARTED;
	handler[DeviceNr] = 0;
	return HART_NO_ERROR;
}

byte isHART_NotifyPnP(void *hEvent, byte flag)
{
	if (flag == NOTIFY_END) hEvent = 0;
	else if (flag != NOTIFY_SET && flag != NOTIFY_PULSE) return HART_INVALID_PARAMETER;
	pnpEvent = hEvent;
	return HART_NO_ERROR;
}
