/*
 * Exercises every group of I_XLapiFunctions through the implementation the loader picks, checking
 * the values the DLL writes back and the statuses it returns. Each test gets a fresh instance: the
 * constructor opens the driver and a port on channels 0 and 1, and Dispose closes the driver.
 * TakenOnAnOpenPortOnly covers setter-style members by reflection. It calls them once on the open
 * port, expecting success, and again after closing it, expecting XL_ERR_INVALID_PORT.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using vxlapi_NET;
using Xunit;
using static vxlapi_NET.XLDefine.XL_Status;

// The functions of I_XLapiFunctions, group by group, as the library joins them: through
// C_XLapiLoader, on the stand-in for the native DLL, with the driver open and a port open on
// channels 0 and 1.
public class XLapiFunctionsTests : IDisposable
{
    /// <summary>
    /// Bits 0 and 1, so channels 0 and 1.
    /// </summary>
    const ulong Mask = 3;
    /// <summary>
    /// Every event, configuration and frame buffer in these tests is this many bytes.
    /// </summary>
    const int EventSize = 32;
    readonly I_XLapiFunctions api = new C_XLapiLoader().interfaceMarshalling;
    /// <summary>
    /// Stays -1 until the constructor's xlOpenPort writes the handle; a readonly field may still be
    /// passed by ref inside the constructor.
    /// </summary>
    readonly int port = -1;

    public XLapiFunctionsTests()
    {
        ulong permissionMask = 0;
        api.internal_dll_xlOpenDriver();
        // A failed open fails every test at construction, before its body runs.
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlOpenPort(ref port, "XLapiFunctionsTests", Mask, ref permissionMask, 256, 3, 1));
    }

    public void Dispose() => api.internal_dll_xlCloseDriver();

    /// <summary>
    /// Builds count events of 32 bytes whose values count up from first and wrap at 256 through the
    /// byte cast. For example, Events(2) is the bytes 1..64, and Events(1, 0xA0) is A0..BF.
    /// </summary>
    static byte[] Events(int count, int first = 1) => Enumerable.Range(first, count * EventSize).Select(i => (byte)i).ToArray();

    // Each member named is taken on the open port, then refused once the port is closed; the
    // arguments after the port handle are zero or an empty event.
    void TakenOnAnOpenPortOnly(string members)
    {
        // Each name gets the internal_dll_ prefix and is looked up on the interface, so a misspelt
        // name gives a null entry.
        var calls = members.Split(' ').Select(name => typeof(I_XLapiFunctions).GetMethod("internal_dll_" + name)).ToList();
        // The first pass expects success. Then the port is closed, so the second pass expects
        // XL_ERR_INVALID_PORT; the second close at the end is not checked.
        foreach (var status in new[] { XL_SUCCESS, XL_ERR_INVALID_PORT })
        {
            // The port handle goes first, byte arrays get an empty 32-byte event, and value-type
            // parameters get their default of zero. The boxed status that comes back compares
            // equal by value.
            foreach (var call in calls)
                Assert.Equal(status, call.Invoke(api, call.GetParameters().Select(parameter => parameter.Position == 0 ? port
                    : parameter.ParameterType == typeof(byte[]) ? new byte[EventSize] : Activator.CreateInstance(parameter.ParameterType)).ToArray()));
            api.internal_dll_xlClosePort(port);
        }
    }

    [Fact]
    public void DriverAndApplicationConfiguration()
    {
        // Channel 1 on hardware type 0, index 0 has index 1, while channel 9 is unknown and gives
        // -1.
        Assert.Equal(1, api.internal_dll_xlGetChannelIndex(0, 0, 1));
        Assert.Equal(-1, api.internal_dll_xlGetChannelIndex(0, 0, 9));
        Assert.Equal(2UL, api.internal_dll_xlGetChannelMask(0, 0, 1));
        // Hardware index 1 has no channel 0, so the mask is empty.
        Assert.Equal(0UL, api.internal_dll_xlGetChannelMask(0, 1, 0));

        // hwIndex starts at 7 so that reading back 0 proves the call overwrote it.
        uint hwType = 0, hwIndex = 7, hwChannel = 0;
        api.internal_dll_xlSetApplConfig("XLapiFunctionsTests", 1, 5, 0, 1, 1);
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlGetApplConfig("XLapiFunctionsTests", 1, ref hwType, ref hwIndex, ref hwChannel, 1));
        Assert.Equal(new uint[] { 5, 0, 1 }, new[] { hwType, hwIndex, hwChannel });

        // licence starts non-zero, so reading back three zero bytes shows the DLL wrote the whole
        // buffer.
        byte[] config = new byte[64], remoteConfig = new byte[64], licence = { 1, 2, 3 };
        api.internal_dll_xlGetDriverConfig(config);
        api.internal_dll_xlGetRemoteDriverConfig(remoteConfig);
        Assert.Equal(4u, BitConverter.ToUInt32(config, 0));
        // The remote configuration is expected to match the local one byte for byte.
        Assert.Equal(config, remoteConfig);
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlPopupHwConfig(null, 0));
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlGetLicenseInfo(Mask, licence, 3));
        Assert.Equal(new byte[3], licence);
    }

    [Fact]
    public void PortsChannelsAndTheReceiveQueue()
    {
        int other = -1, notification = 0, timerNotification = 0, level = 0;
        ulong permissionMask = 0;
        uint count = 2, received = 1;
        // A second port on channel 2 only gets its own handle and the full permission it asked
        // for, 4.
        api.internal_dll_xlOpenPort(ref other, "XLapiFunctionsTests", 4, ref permissionMask, 256, 3, 1);
        Assert.NotEqual(port, other);
        Assert.Equal(4UL, permissionMask);
        api.internal_dll_xlSetNotification(port, ref notification, 1);
        api.internal_dll_xlSetTimerBaseNotify(port, ref timerNotification);
        // Both handles come back non-zero and different from each other.
        Assert.NotEqual(0, notification);
        Assert.NotEqual(notification, timerNotification);

        Assert.Equal(XL_SUCCESS, api.internal_dll_xlActivateChannel(port, Mask, 1, 0));
        api.internal_dll_xlCanTransmit(port, Mask, ref count, Events(2));
        // Two events were sent and one is read, so one stays queued until the flush.
        api.internal_dll_xlReceive(port, ref received, new byte[EventSize]);
        api.internal_dll_xlGetReceiveQueueLevel(port, ref level);
        Assert.Equal(1, level);
        api.internal_dll_xlFlushReceiveQueue(port);
        api.internal_dll_xlGetReceiveQueueLevel(port, ref level);
        Assert.Equal(0, level);
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlDeactivateChannel(port, Mask));
    }

    [Fact]
    public void TimeAndTimers()
    {
        ulong timerChannelMask = 5, noChannel = 4, before = 0, after = 0;
        uint timerRate = 100, otherRate = 100, previous = 7;
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlSetTimerRate(port, 100));
        // Mask 5 asks for channels 0 and 2; only channel 0 belongs to this port, so the mask comes
        // back as 1.
        api.internal_dll_xlSetTimerRateAndChannel(port, ref timerChannelMask, ref timerRate);
        // Channel 2 alone is not on this port, so its rate comes back as 0.
        api.internal_dll_xlSetTimerRateAndChannel(port, ref noChannel, ref otherRate);
        Assert.Equal(new ulong[] { 1, 100, 0 }, new ulong[] { timerChannelMask, timerRate, otherRate });

        // Each call returns the previous setting, so after setting 1 and then 0, previous holds 1.
        api.internal_dll_xlSetGlobalTimeSync(1, ref previous);
        api.internal_dll_xlSetGlobalTimeSync(0, ref previous);
        Assert.Equal(1u, previous);

        // The sleep lets the clock advance before the reset, so a value after the reset that is no
        // larger than the one before it shows the reset happened.
        Thread.Sleep(10);
        api.internal_dll_xlGetSyncTime(port, ref before);
        api.internal_dll_xlResetClock(port);
        api.internal_dll_xlGetSyncTime(port, ref after);
        // The time after the reset must lie between 0 and the smaller of the time before it and
        // 10,000,000.
        Assert.InRange(after, 0UL, Math.Min(before, 10_000_000UL));
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlGenerateSyncPulse(port, Mask));
    }

    [Fact]
    public void StatusAndEventText()
    {
        byte[] xlEvent = Events(1, 0xA0);
        // The expected event text is the 32 bytes as 64 uppercase hex digits, A0A1...BF.
        string text = string.Concat(xlEvent.Select(b => b.ToString("X2")));
        // The error text is expected to be the status's enum name.
        Assert.Equal("XL_ERR_QUEUE_IS_EMPTY", Marshal.PtrToStringAnsi(api.internal_dll_xlGetErrorString((Int16)XL_ERR_QUEUE_IS_EMPTY)));
        Assert.Equal(text, Marshal.PtrToStringAnsi(api.internal_dll_xlGetEventString(xlEvent)));
        Assert.Equal(text, Marshal.PtrToStringAnsi(api.internal_dll_xlCanGetEventString(xlEvent)));
    }

    [Fact]
    public void CanEventsSentComeBackInOrder()
    {
        byte[] events = Events(2), buffer = new byte[3 * EventSize];
        // eventCount asks for up to 3 events; the DLL lowers it to the 2 actually queued.
        uint messageCount = 2, eventCount = 3;
        api.internal_dll_xlCanTransmit(port, Mask, ref messageCount, events);
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlReceive(port, ref eventCount, buffer));
        Assert.Equal(2u, eventCount);
        // Both events come back whole and in the order sent.
        Assert.Equal(events, buffer.Take(2 * EventSize));
        TakenOnAnOpenPortOnly("xlCanSetChannelOutput xlCanSetChannelMode xlCanSetReceiveMode xlCanSetChannelTransceiver xlCanSetChannelParams " +
            "xlCanSetChannelParamsC200 xlCanSetChannelBitrate xlCanSetChannelAcceptance xlCanAddAcceptanceRange xlCanRemoveAcceptanceRange " +
            "xlCanResetAcceptance xlCanRequestChipState xlCanFlushTransmitQueue");
    }

    [Fact]
    public void CanFdEventsSentComeBackThroughCanReceive()
    {
        byte[] events = Events(2), received = new byte[2 * EventSize];
        uint messageCountSent = 0;
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlCanFdSetConfiguration(port, Mask, new byte[EventSize]));
        // messageCountSent starts at 0, and the DLL writes back how many of the 2 events it
        // accepted.
        api.internal_dll_xlCanTransmitEx(port, Mask, 2, ref messageCountSent, events);
        Assert.Equal(2u, messageCountSent);
        foreach (int i in new[] { 0, 1 })
        {
            // Each xlCanReceive yields one event, in the order sent.
            Assert.Equal(XL_SUCCESS, api.internal_dll_xlCanReceive(port, received));
            Assert.Equal(events.Skip(i * EventSize).Take(EventSize), received.Take(EventSize));
        }
    }

    [Fact]
    public void LinParametersReachTheDllByValue()
    {
        var linStatPar = new XLClass.xl_linStatPar_API { LINMode = 1, baudrate = 19200, LINVersion = 2 };
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlLinSetChannelParams(port, Mask, linStatPar));
        // The struct is passed by value, so changing the local copy and calling again sends the
        // new baud rate; 0 is refused.
        linStatPar.baudrate = 0;
        Assert.Equal(XL_ERR_WRONG_PARAMETER, api.internal_dll_xlLinSetChannelParams(port, Mask, linStatPar));
        TakenOnAnOpenPortOnly("xlLinSetDLC xlLinSetChecksum xlLinSetSlave xlLinSendRequest xlLinWakeUp xlLinSetSleepMode xlLinSwitchSlave");
    }

    [Fact]
    public void FlexRayConfigurationAndEvents()
    {
        // config counts up from 7 so it differs from the event bytes, which count up from 1, and a
        // mix-up between the two buffers would show.
        byte[] xlEvent = Events(1), config = Events(1, 7), channelConfig = new byte[EventSize], received = new byte[EventSize];
        api.internal_dll_xlFrSetConfiguration(port, Mask, config);
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlFrGetChannelConfiguration(port, Mask, channelConfig));
        // The channel configuration read back is exactly what was set.
        Assert.Equal(config, channelConfig);
        api.internal_dll_xlFrTransmit(port, Mask, xlEvent);
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlFrReceive(port, received));
        Assert.Equal(xlEvent, received);
        TakenOnAnOpenPortOnly("xlFrSetMode xlFrInitStartupAndSync xlFrSetupSymbolWindow xlFrActivateSpy xlFrSetTransceiverMode " +
            "xlFrSendSymbolWindow xlFrSetAcceptanceFilter");
    }

    [Fact]
    public void DigitalAndAnalogIo()
    {
        // These members are checked only for accepting the open port and refusing the closed one.
        TakenOnAnOpenPortOnly("xlDAIOSetAnalogParameters xlDAIOSetAnalogOutput xlDAIOSetAnalogTrigger xlDAIOSetDigitalParameters " +
            "xlDAIOSetDigitalOutput xlDAIOSetPWMOutput xlDAIOSetMeasurementFrequency xlDAIORequestMeasurement xlIoSetTriggerMode " +
            "xlIoSetDigitalOutput xlIoConfigurePorts xlIoSetDigInThreshold xlIoSetDigOutLevel xlIoStartSampling xlIoSetAnalogOutput");
    }

    [Fact]
    public void EthernetConfigurationAndFrames()
    {
        // As in the FlexRay test, config starts at 7 so it cannot be confused with the frame
        // bytes.
        byte[] frame = Events(1), config = Events(1, 7), readBack = new byte[EventSize], received = new byte[EventSize];
        api.internal_dll_xlEthSetConfig(port, Mask, 1, config);
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlEthGetConfig(port, Mask, 1, readBack));
        Assert.Equal(config, readBack);
        api.internal_dll_xlEthTransmit(port, Mask, 1, frame);
        Assert.Equal(XL_SUCCESS, api.internal_dll_xlEthReceive(port, received));
        Assert.Equal(frame, received);
        TakenOnAnOpenPortOnly("xlEthTwinkleStatusLed xlEthSetBypass");
    }

    [Fact]
    public void APortNotOpenIsRefused()
    {
        uint count = 1;
        int otherPort = -1;
        ulong permissionMask = 0;
        // Handle 99 was never opened.
        Assert.Equal(XL_ERR_INVALID_PORT, api.internal_dll_xlReceive(99, ref count, new byte[EventSize]));
        api.internal_dll_xlClosePort(port);
        // A port already closed cannot be closed again.
        Assert.Equal(XL_ERR_INVALID_PORT, api.internal_dll_xlClosePort(port));
        api.internal_dll_xlCloseDriver();
        // Once the driver is closed, opening a port is refused with the same status as a bad
        // handle.
        Assert.Equal(XL_ERR_INVALID_PORT, api.internal_dll_xlOpenPort(ref otherPort, "XLapiFunctionsTests", Mask, ref permissionMask, 256, 3, 1));
    }

    [Fact]
    public void AnEmptyQueueAndAnApplicationChannelNeverSetAreReported()
    {
        uint count = 1, hwType = 0, hwIndex = 0, hwChannel = 0;
        Assert.Equal(XL_ERR_QUEUE_IS_EMPTY, api.internal_dll_xlReceive(port, ref count, new byte[EventSize]));
        // An empty queue also sets the event count to 0.
        Assert.Equal(0u, count);
        // An application name never registered is refused instead of returning zeros.
        Assert.Equal(XL_ERR_WRONG_PARAMETER, api.internal_dll_xlGetApplConfig("never set", 0, ref hwType, ref hwIndex, ref hwChannel, 1));
    }
}
