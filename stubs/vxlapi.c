/* A stand-in for the native XL API DLL (vxlapi64.dll, vxlapi.dll), which drives bus interface
 * hardware and is built for Windows. Written from the DllImport declarations that the build
 * writes from src/I_XLapiFunctions.cs, it is a virtual device with CHANNELS channels on hardware
 * index 0: each transmit call puts a copy of every event it sends into its port's receive queue.
 * An event is a record of EVENT_SIZE (32) bytes; so is a FlexRay or Ethernet configuration. */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>

#define CHANNELS 4
#define PORTS 8
#define QUEUE 16
#define EVENT_SIZE 32
#define APPL_CHANNELS 8

/* The numbers of XLDefine.XL_Status. */
enum { XL_SUCCESS, XL_ERR_QUEUE_IS_EMPTY, XL_ERR_INVALID_PORT, XL_ERR_WRONG_PARAMETER, XL_DLL_NOT_FOUND };
static const char *statusNames[] = { "XL_SUCCESS", "XL_ERR_QUEUE_IS_EMPTY", "XL_ERR_INVALID_PORT", "XL_ERR_WRONG_PARAMETER", "XL_DLL_NOT_FOUND" };

/* XLClass.xl_linStatPar_API */
struct linStatPar { unsigned int LINMode; int baudrate; unsigned int LINVersion; };

static struct port
{
    int open;
    uint64_t accessMask, clockStart;
    unsigned int level;
    unsigned char queue[QUEUE][EVENT_SIZE], frConfig[EVENT_SIZE], ethConfig[EVENT_SIZE];
} ports[PORTS];

static struct appl { char name[32]; unsigned int appChannel, busType, hwType, hwIndex, hwChannel; } appls[APPL_CHANNELS];
static int driverOpen, lastHandle;
static unsigned int globalTimeSync;

static struct port *port(int portHandle)
{
    return portHandle >= 0 && portHandle < PORTS && ports[portHandle].open ? &ports[portHandle] : NULL;
}

static short check(int portHandle) { return port(portHandle) ? XL_SUCCESS : XL_ERR_INVALID_PORT; }

/* Gives p the open port of portHandle, or returns the invalid-port status. */
#define OPEN_PORT struct port *p = port(portHandle); if (!p) return XL_ERR_INVALID_PORT;

/* A setting that the virtual device takes on an open port. */
#define SETTING(name, ...) short name(int portHandle, __VA_ARGS__) { return check(portHandle); }

static uint64_t now(void)
{
    struct timespec time;
    clock_gettime(CLOCK_MONOTONIC, &time);
    return time.tv_sec * 1000000000ull + time.tv_nsec;
}

/* Puts count events into the port's queue; sent gets how many fitted. */
static short put(int portHandle, unsigned int count, const unsigned char *events, unsigned int *sent)
{
    OPEN_PORT
    for (*sent = 0; *sent < count && p->level < QUEUE; ++*sent)
        memcpy(p->queue[p->level++], events + *sent * EVENT_SIZE, EVENT_SIZE);
    return XL_SUCCESS;
}

/* Takes up to *count events out of the port's queue, oldest first; *count gets how many. */
static short take(int portHandle, unsigned int *count, unsigned char *events)
{
    OPEN_PORT
    if (*count > p->level) *count = p->level;
    memcpy(events, p->queue, *count * EVENT_SIZE);
    p->level -= *count;
    memmove(p->queue, p->queue[*count], p->level * EVENT_SIZE);
    return *count ? XL_SUCCESS : XL_ERR_QUEUE_IS_EMPTY;
}

/* Stores a configuration record of the port (set) or gives it back. */
static short keep(int portHandle, size_t offset, unsigned char *config, int set)
{
    OPEN_PORT
    unsigned char *stored = (unsigned char *)p + offset;
    memcpy(set ? stored : config, set ? config : stored, EVENT_SIZE);
    return XL_SUCCESS;
}

/* Driver and application configuration */

short xlOpenDriver(void) { driverOpen = 1; return XL_SUCCESS; }

short xlCloseDriver(void) { driverOpen = 0; memset(ports, 0, sizeof ports); return XL_SUCCESS; }

short xlGetDriverConfig(unsigned char *config)
{
    unsigned int channels = CHANNELS;
    memcpy(config, &channels, sizeof channels);
    return XL_SUCCESS;
}

short xlGetRemoteDriverConfig(unsigned char *config) { return xlGetDriverConfig(config); }

static struct appl *appl(const char *appName, unsigned int appChannel, unsigned int busType)
{
    for (int i = 0; i < APPL_CHANNELS; i++)
        if (!strcmp(appls[i].name, appName) && appls[i].appChannel == appChannel && appls[i].busType == busType) return &appls[i];
    return NULL;
}

short xlSetApplConfig(const char *appName, unsigned int appChannel, unsigned int hwType, unsigned int hwIndex, unsigned int hwChannel, unsigned int busType)
{
    struct appl *a = appl(appName, appChannel, busType);
    if (!a && !(a = appl("", 0, 0))) return XL_ERR_WRONG_PARAMETER;
    snprintf(a->name, sizeof a->name, "%s", appName);
    a->appChannel = appChannel, a->busType = busType, a->hwType = hwType, a->hwIndex = hwIndex, a->hwChannel = hwChannel;
    return XL_SUCCESS;
}

short xlGetApplConfig(const char *appName, unsigned int appChannel, unsigned int *hwType, unsigned int *hwIndex, unsigned int *hwChannel, unsigned int busType)
{
    struct appl *a = appl(appName, appChannel, busType);
    if (!a) return XL_ERR_WRONG_PARAMETER;
    *hwType = a->hwType, *hwIndex = a->hwIndex, *hwChannel = a->hwChannel;
    return XL_SUCCESS;
}

int xlGetChannelIndex(int hwType, int hwIndex, int hwChannel)
{
    return hwIndex == 0 && hwChannel >= 0 && hwChannel < CHANNELS ? hwChannel : -1;
}

uint64_t xlGetChannelMask(int hwType, int hwIndex, int hwChannel)
{
    int index = xlGetChannelIndex(hwType, hwIndex, hwChannel);
    return index < 0 ? 0 : 1ull << index;
}

short xlPopupHwConfig(const char *callSign, unsigned int waitForFinish) { return XL_SUCCESS; }

short xlGetLicenseInfo(uint64_t channelMask, unsigned char *licInfo, unsigned int licInfoArraySize)
{
    memset(licInfo, 0, licInfoArraySize);
    return XL_SUCCESS;
}

/* Ports, channels and the receive queue */

short xlOpenPort(int *portHandle, const char *userName, uint64_t accessMask, uint64_t *permissionMask, unsigned int rxQueueSize, unsigned int xlInterfaceVersion, unsigned int busType)
{
    for (int i = 0; driverOpen && i < PORTS; i++)
        if (!ports[i].open)
        {
            memset(&ports[i], 0, sizeof ports[i]);
            ports[i].open = 1, ports[i].accessMask = *permissionMask = accessMask, ports[i].clockStart = now();
            *portHandle = i;
            return XL_SUCCESS;
        }
    return XL_ERR_INVALID_PORT;
}

short xlClosePort(int portHandle)
{
    OPEN_PORT
    p->open = 0;
    return XL_SUCCESS;
}

SETTING(xlActivateChannel, uint64_t accessMask, unsigned int busType, unsigned int flags)
SETTING(xlDeactivateChannel, uint64_t accessMask)

short xlSetNotification(int portHandle, int *handle, int queueLevel)
{
    if (!port(portHandle)) return XL_ERR_INVALID_PORT;
    *handle = ++lastHandle;
    return XL_SUCCESS;
}

short xlSetTimerBaseNotify(int portHandle, int *handle) { return xlSetNotification(portHandle, handle, 0); }

short xlReceive(int portHandle, unsigned int *eventCount, unsigned char *events) { return take(portHandle, eventCount, events); }

short xlGetReceiveQueueLevel(int portHandle, int *level)
{
    OPEN_PORT
    *level = p->level;
    return XL_SUCCESS;
}

short xlFlushReceiveQueue(int portHandle)
{
    OPEN_PORT
    p->level = 0;
    return XL_SUCCESS;
}

/* Time and timers: a port's clock counts nanoseconds from its opening or its last reset. */

SETTING(xlSetTimerRate, unsigned int timerRate)

short xlSetTimerRateAndChannel(int portHandle, uint64_t *timerChannelMask, unsigned int *timerRate)
{
    OPEN_PORT
    *timerChannelMask &= p->accessMask;
    if (!*timerChannelMask) *timerRate = 0;
    return XL_SUCCESS;
}

short xlResetClock(int portHandle)
{
    OPEN_PORT
    p->clockStart = now();
    return XL_SUCCESS;
}

short xlGetSyncTime(int portHandle, uint64_t *time)
{
    OPEN_PORT
    *time = now() - p->clockStart;
    return XL_SUCCESS;
}

SETTING(xlGenerateSyncPulse, uint64_t accessMask)

short xlSetGlobalTimeSync(unsigned int newValue, unsigned int *previousValue)
{
    *previousValue = globalTimeSync;
    globalTimeSync = newValue;
    return XL_SUCCESS;
}

/* Status and event text */

const char *xlGetErrorString(short status)
{
    return status >= 0 && status <= XL_DLL_NOT_FOUND ? statusNames[status] : "";
}

/* The event's bytes in hexadecimal. */
const char *xlGetEventString(const unsigned char *event)
{
    static char text[2 * EVENT_SIZE + 1];
    for (int i = 0; i < EVENT_SIZE; i++) sprintf(text + 2 * i, "%02X", event[i]);
    return text;
}

const char *xlCanGetEventString(const unsigned char *event) { return xlGetEventString(event); }

/* CAN and CAN FD */

SETTING(xlCanSetChannelOutput, uint64_t accessMask, unsigned char mode)
SETTING(xlCanSetChannelMode, uint64_t accessMask, unsigned int tx, unsigned int txRq)
SETTING(xlCanSetReceiveMode, unsigned char errorFrame, unsigned char chipState)
SETTING(xlCanSetChannelTransceiver, uint64_t accessMask, int type, int lineMode, int resNet)
SETTING(xlCanSetChannelParams, uint64_t accessMask, unsigned char *chipParams)
SETTING(xlCanSetChannelParamsC200, uint64_t accessMask, unsigned char btr0, unsigned char btr1)
SETTING(xlCanSetChannelBitrate, uint64_t accessMask, unsigned int bitrate)
SETTING(xlCanSetChannelAcceptance, uint64_t accessMask, unsigned int code, unsigned int mask, unsigned int idRange)
SETTING(xlCanAddAcceptanceRange, uint64_t accessMask, unsigned int first_id, unsigned int last_id)
SETTING(xlCanRemoveAcceptanceRange, uint64_t accessMask, unsigned int first_id, unsigned int last_id)
SETTING(xlCanResetAcceptance, uint64_t accessMask, unsigned int idRange)
SETTING(xlCanRequestChipState, uint64_t accessMask)
SETTING(xlCanFlushTransmitQueue, uint64_t accessMask)
SETTING(xlCanFdSetConfiguration, uint64_t accessMask, unsigned char *pCanFdConf)

short xlCanTransmit(int portHandle, uint64_t accessMask, unsigned int *messageCount, const unsigned char *messages)
{
    return put(portHandle, *messageCount, messages, messageCount);
}

short xlCanTransmitEx(int portHandle, uint64_t accessMask, unsigned int msgCount, unsigned int *messageCountSent, const unsigned char *messages)
{
    return put(portHandle, msgCount, messages, messageCountSent);
}

short xlCanReceive(int portHandle, unsigned char *event)
{
    unsigned int count = 1;
    return take(portHandle, &count, event);
}

/* LIN: a baud rate below one is refused. */

short xlLinSetChannelParams(int portHandle, uint64_t accessMask, struct linStatPar linStatPar)
{
    short status = check(portHandle);
    return status || linStatPar.baudrate > 0 ? status : XL_ERR_WRONG_PARAMETER;
}

SETTING(xlLinSetDLC, uint64_t accessMask, unsigned char *DLC)
SETTING(xlLinSetChecksum, uint64_t accessMask, unsigned char *checksum)
SETTING(xlLinSetSlave, uint64_t accessMask, unsigned char linId, unsigned char *data, unsigned char dlc, unsigned short checksum)
SETTING(xlLinSendRequest, uint64_t accessMask, unsigned char linId, unsigned int flags)
SETTING(xlLinWakeUp, uint64_t accessMask)
SETTING(xlLinSetSleepMode, uint64_t accessMask, unsigned int flags, unsigned char linId)
SETTING(xlLinSwitchSlave, uint64_t accessMask, unsigned char linId, unsigned int mode)

/* FlexRay */

short xlFrSetConfiguration(int portHandle, uint64_t accessMask, unsigned char *config)
{
    return keep(portHandle, offsetof(struct port, frConfig), config, 1);
}

short xlFrGetChannelConfiguration(int portHandle, uint64_t accessMask, unsigned char *config)
{
    return keep(portHandle, offsetof(struct port, frConfig), config, 0);
}

SETTING(xlFrSetMode, uint64_t accessMask, unsigned char *frMode)
SETTING(xlFrInitStartupAndSync, uint64_t accessMask, unsigned char *eventBuffer)
SETTING(xlFrSetupSymbolWindow, uint64_t accessMask, unsigned int frChannel, unsigned int symbolWindowMask)
SETTING(xlFrActivateSpy, uint64_t accessMask, unsigned int mode)
SETTING(xlFrSetTransceiverMode, uint64_t accessMask, unsigned int frChannel, unsigned int mode)
SETTING(xlFrSendSymbolWindow, uint64_t accessMask, unsigned int symbolWindow)
SETTING(xlFrSetAcceptanceFilter, uint64_t accessMask, unsigned char *pAcceptanceFilter)

short xlFrTransmit(int portHandle, uint64_t accessMask, const unsigned char *event)
{
    unsigned int sent;
    return put(portHandle, 1, event, &sent);
}

short xlFrReceive(int portHandle, unsigned char *event) { return xlCanReceive(portHandle, event); }

/* Digital and analog IO */

SETTING(xlDAIOSetAnalogParameters, uint64_t accessMask, unsigned int inputMask, unsigned int outputMask, unsigned int highRangeMask)
SETTING(xlDAIOSetAnalogOutput, uint64_t accessMask, unsigned int analogLine1, unsigned int analogLine2, unsigned int analogLine3, unsigned int analogLine4)
SETTING(xlDAIOSetAnalogTrigger, uint64_t accessMask, unsigned int triggerMask, unsigned int triggerLevel, unsigned int triggerEventMode)
SETTING(xlDAIOSetDigitalParameters, uint64_t accessMask, unsigned int inputMask, unsigned int outputMask)
SETTING(xlDAIOSetDigitalOutput, uint64_t accessMask, unsigned int outputMask, unsigned int valuePattern)
SETTING(xlDAIOSetPWMOutput, uint64_t accessMask, unsigned int frequency, unsigned int value)
SETTING(xlDAIOSetMeasurementFrequency, uint64_t accessMask, unsigned int measurementInterval)
SETTING(xlDAIORequestMeasurement, uint64_t accessMask)
SETTING(xlIoSetTriggerMode, uint64_t accessMask, unsigned char *pxlDaioTriggerMode)
SETTING(xlIoSetDigitalOutput, uint64_t accessMask, unsigned char *pxlDaioDigitalParams)
SETTING(xlIoConfigurePorts, uint64_t accessMask, unsigned char *pxlDaioSetPort)
SETTING(xlIoSetDigInThreshold, uint64_t accessMask, unsigned int level)
SETTING(xlIoSetDigOutLevel, uint64_t accessMask, unsigned int level)
SETTING(xlIoStartSampling, uint64_t accessMask, unsigned int portTypeMask)
SETTING(xlIoSetAnalogOutput, uint64_t accessMask, unsigned char *pxlDaioAnalogParams)

/* Ethernet */

SETTING(xlEthTwinkleStatusLed, uint64_t accessMask, unsigned short userHandle)
SETTING(xlEthSetBypass, uint64_t accessMask, unsigned short userHandle, unsigned int mode)

short xlEthSetConfig(int portHandle, uint64_t accessMask, unsigned short userHandle, unsigned char *config)
{
    return keep(portHandle, offsetof(struct port, ethConfig), config, 1);
}

short xlEthGetConfig(int portHandle, uint64_t accessMask, unsigned short userHandle, unsigned char *config)
{
    return keep(portHandle, offsetof(struct port, ethConfig), config, 0);
}

short xlEthTransmit(int portHandle, uint64_t accessMask, unsigned short userHandle, const unsigned char *event)
{
    return xlFrTransmit(portHandle, accessMask, event);
}

short xlEthReceive(int portHandle, unsigned char *event) { return xlCanReceive(portHandle, event); }
