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
struct linStatPar { uint32_t LINMode; int baudrate; uint32_t LINVersion; };

static struct port
{
    int open;
    uint64_t accessMask, clockStart;
    uint32_t level;
    uint8_t queue[QUEUE][EVENT_SIZE], frConfig[EVENT_SIZE], ethConfig[EVENT_SIZE];
} ports[PORTS];

static struct appl { char name[32]; uint32_t appChannel, busType, hwType, hwIndex, hwChannel; } appls[APPL_CHANNELS];
static int driverOpen, lastHandle;
static uint32_t globalTimeSync;

static struct port *port(int portHandle)
{
    return portHandle >= 0 && portHandle < PORTS && ports[portHandle].open ? &ports[portHandle] : NULL;
}

static short check(int portHandle) { return port(portHandle) ? XL_SUCCESS : XL_ERR_INVALID_PORT; }

/* Gives p the open port of portHandle, or returns the invalid-port status. */
#define OPEN_PORT struct port *p = port(portHandle); if (!p) return XL_ERR_INVALID_PORT;

/* A setting that the virtual device takes on an open port: its parameters follow the access mask. */
#define SETTING(name, ...) short name(int portHandle, uint64_t accessMask, ##__VA_ARGS__) { return check(portHandle); }

static uint64_t now(void)
{
    struct timespec time;
    clock_gettime(CLOCK_MONOTONIC, &time);
    return time.tv_sec * 1000000000ull + time.tv_nsec;
}

/* Puts count events into the port's queue; sent gets how many fitted. */
static short put(int portHandle, uint32_t count, const uint8_t *events, uint32_t *sent)
{
    OPEN_PORT
    for (*sent = 0; *sent < count && p->level < QUEUE; ++*sent)
        memcpy(p->queue[p->level++], events + *sent * EVENT_SIZE, EVENT_SIZE);
    return XL_SUCCESS;
}

/* Takes up to *count events out of the port's queue, oldest first; *count gets how many. */
static short take(int portHandle, uint32_t *count, uint8_t *events)
{
    OPEN_PORT
    if (*count > p->level) *count = p->level;
    memcpy(events, p->queue, *count * EVENT_SIZE);
    p->level -= *count;
    memmove(p->queue, p->queue[*count], p->level * EVENT_SIZE);
    return *count ? XL_SUCCESS : XL_ERR_QUEUE_IS_EMPTY;
}

/* Stores a configuration record of the port (set) or gives it back. */
static short keep(int portHandle, size_t offset, uint8_t *config, int set)
{
    OPEN_PORT
    uint8_t *stored = (uint8_t *)p + offset;
    memcpy(set ? stored : config, set ? config : stored, EVENT_SIZE);
    return XL_SUCCESS;
}

/* Driver and application configuration */

short xlOpenDriver(void) { driverOpen = 1; return XL_SUCCESS; }

short xlCloseDriver(void) { driverOpen = 0; memset(ports, 0, sizeof ports); return XL_SUCCESS; }

short xlGetDriverConfig(uint8_t *config)
{
    uint32_t channels = CHANNELS;
    memcpy(config, &channels, sizeof channels);
    return XL_SUCCESS;
}

short xlGetRemoteDriverConfig(uint8_t *config) { return xlGetDriverConfig(config); }

static struct appl *appl(const char *appName, uint32_t appChannel, uint32_t busType)
{
    for (int i = 0; i < APPL_CHANNELS; i++)
        if (!strcmp(appls[i].name, appName) && appls[i].appChannel == appChannel && appls[i].busType == busType) return &appls[i];
    return NULL;
}

short xlSetApplConfig(const char *appName, uint32_t appChannel, uint32_t hwType, uint32_t hwIndex, uint32_t hwChannel, uint32_t busType)
{
    struct appl *a = appl(appName, appChannel, busType);
    if (!a && !(a = appl("", 0, 0))) return XL_ERR_WRONG_PARAMETER;
    snprintf(a->name, sizeof a->name, "%s", appName);
    a->appChannel = appChannel, a->busType = busType, a->hwType = hwType, a->hwIndex = hwIndex, a->hwChannel = hwChannel;
    return XL_SUCCESS;
}

short xlGetApplConfig(const char *appName, uint32_t appChannel, uint32_t *hwType, uint32_t *hwIndex, uint32_t *hwChannel, uint32_t busType)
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

short xlPopupHwConfig(const char *callSign, uint32_t waitForFinish) { return XL_SUCCESS; }

short xlGetLicenseInfo(uint64_t channelMask, uint8_t *licInfo, uint32_t licInfoArraySize)
{
    memset(licInfo, 0, licInfoArraySize);
    return XL_SUCCESS;
}

/* Ports, channels and the receive queue */

short xlOpenPort(int *portHandle, const char *userName, uint64_t accessMask, uint64_t *permissionMask, uint32_t rxQueueSize, uint32_t xlInterfaceVersion, uint32_t busType)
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

SETTING(xlActivateChannel, uint32_t busType, uint32_t flags)
SETTING(xlDeactivateChannel)

short xlSetNotification(int portHandle, int *handle, int queueLevel)
{
    if (!port(portHandle)) return XL_ERR_INVALID_PORT;
    *handle = ++lastHandle;
    return XL_SUCCESS;
}

short xlSetTimerBaseNotify(int portHandle, int *handle) { return xlSetNotification(portHandle, handle, 0); }

short xlReceive(int portHandle, uint32_t *eventCount, uint8_t *events) { return take(portHandle, eventCount, events); }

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

short xlSetTimerRate(int portHandle, uint32_t timerRate) { return check(portHandle); }

short xlSetTimerRateAndChannel(int portHandle, uint64_t *timerChannelMask, uint32_t *timerRate)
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

SETTING(xlGenerateSyncPulse)

short xlSetGlobalTimeSync(uint32_t newValue, uint32_t *previousValue)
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
const char *xlGetEventString(const uint8_t *event)
{
    static char text[2 * EVENT_SIZE + 1];
    for (int i = 0; i < EVENT_SIZE; i++) sprintf(text + 2 * i, "%02X", event[i]);
    return text;
}

const char *xlCanGetEventString(const uint8_t *event) { return xlGetEventString(event); }

/* CAN and CAN FD */

SETTING(xlCanSetChannelOutput, uint8_t mode)
SETTING(xlCanSetChannelMode, uint32_t tx, uint32_t txRq)
SETTING(xlCanSetChannelTransceiver, int type, int lineMode, int resNet)
SETTING(xlCanSetChannelParams, uint8_t *chipParams)
SETTING(xlCanSetChannelParamsC200, uint8_t btr0, uint8_t btr1)
SETTING(xlCanSetChannelBitrate, uint32_t bitrate)
SETTING(xlCanSetChannelAcceptance, uint32_t code, uint32_t mask, uint32_t idRange)
SETTING(xlCanAddAcceptanceRange, uint32_t first_id, uint32_t last_id)
SETTING(xlCanRemoveAcceptanceRange, uint32_t first_id, uint32_t last_id)
SETTING(xlCanResetAcceptance, uint32_t idRange)
SETTING(xlCanRequestChipState)
SETTING(xlCanFlushTransmitQueue)
SETTING(xlCanFdSetConfiguration, uint8_t *pCanFdConf)

short xlCanSetReceiveMode(int portHandle, uint8_t errorFrame, uint8_t chipState) { return check(portHandle); }

short xlCanTransmit(int portHandle, uint64_t accessMask, uint32_t *messageCount, const uint8_t *messages)
{
    return put(portHandle, *messageCount, messages, messageCount);
}

short xlCanTransmitEx(int portHandle, uint64_t accessMask, uint32_t msgCount, uint32_t *messageCountSent, const uint8_t *messages)
{
    return put(portHandle, msgCount, messages, messageCountSent);
}

short xlCanReceive(int portHandle, uint8_t *event)
{
    uint32_t count = 1;
    return take(portHandle, &count, event);
}

/* LIN: a baud rate below one is refused. */

short xlLinSetChannelParams(int portHandle, uint64_t accessMask, struct linStatPar linStatPar)
{
    short status = check(portHandle);
    return status || linStatPar.baudrate > 0 ? status : XL_ERR_WRONG_PARAMETER;
}

SETTING(xlLinSetDLC, uint8_t *DLC)
SETTING(xlLinSetChecksum, uint8_t *checksum)
SETTING(xlLinSetSlave, uint8_t linId, uint8_t *data, uint8_t dlc, uint16_t checksum)
SETTING(xlLinSendRequest, uint8_t linId, uint32_t flags)
SETTING(xlLinWakeUp)
SETTING(xlLinSetSleepMode, uint32_t flags, uint8_t linId)
SETTING(xlLinSwitchSlave, uint8_t linId, uint32_t mode)

/* FlexRay */

short xlFrSetConfiguration(int portHandle, uint64_t accessMask, uint8_t *config)
{
    return keep(portHandle, offsetof(struct port, frConfig), config, 1);
}

short xlFrGetChannelConfiguration(int portHandle, uint64_t accessMask, uint8_t *config)
{
    return keep(portHandle, offsetof(struct port, frConfig), config, 0);
}

SETTING(xlFrSetMode, uint8_t *frMode)
SETTING(xlFrInitStartupAndSync, uint8_t *eventBuffer)
SETTING(xlFrSetupSymbolWindow, uint32_t frChannel, uint32_t symbolWindowMask)
SETTING(xlFrActivateSpy, uint32_t mode)
SETTING(xlFrSetTransceiverMode, uint32_t frChannel, uint32_t mode)
SETTING(xlFrSendSymbolWindow, uint32_t symbolWindow)
SETTING(xlFrSetAcceptanceFilter, uint8_t *pAcceptanceFilter)

short xlFrTransmit(int portHandle, uint64_t accessMask, const uint8_t *event)
{
    uint32_t sent;
    return put(portHandle, 1, event, &sent);
}

short xlFrReceive(int portHandle, uint8_t *event) { return xlCanReceive(portHandle, event); }

/* Digital and analog IO */

SETTING(xlDAIOSetAnalogParameters, uint32_t inputMask, uint32_t outputMask, uint32_t highRangeMask)
SETTING(xlDAIOSetAnalogOutput, uint32_t analogLine1, uint32_t analogLine2, uint32_t analogLine3, uint32_t analogLine4)
SETTING(xlDAIOSetAnalogTrigger, uint32_t triggerMask, uint32_t triggerLevel, uint32_t triggerEventMode)
SETTING(xlDAIOSetDigitalParameters, uint32_t inputMask, uint32_t outputMask)
SETTING(xlDAIOSetDigitalOutput, uint32_t outputMask, uint32_t valuePattern)
SETTING(xlDAIOSetPWMOutput, uint32_t frequency, uint32_t value)
SETTING(xlDAIOSetMeasurementFrequency, uint32_t measurementInterval)
SETTING(xlDAIORequestMeasurement)
SETTING(xlIoSetTriggerMode, uint8_t *pxlDaioTriggerMode)
SETTING(xlIoSetDigitalOutput, uint8_t *pxlDaioDigitalParams)
SETTING(xlIoConfigurePorts, uint8_t *pxlDaioSetPort)
SETTING(xlIoSetDigInThreshold, uint32_t level)
SETTING(xlIoSetDigOutLevel, uint32_t level)
SETTING(xlIoStartSampling, uint32_t portTypeMask)
SETTING(xlIoSetAnalogOutput, uint8_t *pxlDaioAnalogParams)

/* Ethernet */

SETTING(xlEthTwinkleStatusLed, uint16_t userHandle)
SETTING(xlEthSetBypass, uint16_t userHandle, uint32_t mode)

short xlEthSetConfig(int portHandle, uint64_t accessMask, uint16_t userHandle, uint8_t *config)
{
    return keep(portHandle, offsetof(struct port, ethConfig), config, 1);
}

short xlEthGetConfig(int portHandle, uint64_t accessMask, uint16_t userHandle, uint8_t *config)
{
    return keep(portHandle, offsetof(struct port, ethConfig), config, 0);
}

short xlEthTransmit(int portHandle, uint64_t accessMask, uint16_t userHandle, const uint8_t *event)
{
    return xlFrTransmit(portHandle, accessMask, event);
}

short xlEthReceive(int portHandle, uint8_t *event) { return xlCanReceive(portHandle, event); }
