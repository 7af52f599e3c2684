/*
 * Declares the low-level calls for driver setup, ports, timing, notification and the Can, CanFd,
 * Lin, Fr, DAIO, Io and Eth groups, as a contract with no behavior of its own. Most members take
 * an Int32 port handle and a UInt64 access mask, and report an XLDefine.XL_Status. Structured
 * inputs and outputs travel as raw byte arrays, and scalar results come back through ref
 * parameters. The interface holds no state and enforces no call order, so sequencing is left to
 * implementations and their callers.
 */
using System;
using vxlapi_NET;

namespace vxlapi_NET
{
    /**
     * \ingroup group_vxlapi_dotnet
     * \internal 
     * Specifies internal hardware interface functions.
     */
    internal interface I_XLapiFunctions
    {
        XLDefine.XL_Status internal_dll_xlCanSetChannelOutput(int portHandle, UInt64 accessMask, byte mode);

        XLDefine.XL_Status internal_dll_xlCanSetChannelMode(int portHandle, UInt64 accessMask, UInt32 tx, UInt32 txRq);

        XLDefine.XL_Status internal_dll_xlCanSetReceiveMode(int portHandle, byte errorFrame, byte chipState);
        
        XLDefine.XL_Status internal_dll_xlCanSetChannelTransceiver(int portHandle, UInt64 accessMask, Int32 type, Int32 lineMode, Int32 resNet);
        
        /// <summary>
        /// chipParams is an untyped byte array, and the signature fixes neither its length nor its
        /// layout, so the caller's packing and the implementation's reading have to match.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlCanSetChannelParams(int portHandle, UInt64 accessMask, byte[] chipParams);
        
        XLDefine.XL_Status internal_dll_xlCanSetChannelParamsC200(int portHandle, UInt64 accessMask, byte btr0, byte btr1);
        
        XLDefine.XL_Status internal_dll_xlCanSetChannelBitrate(int portHandle, UInt64 accessMask, UInt32 bitrate);
        
        XLDefine.XL_Status internal_dll_xlCanSetChannelAcceptance(int portHandle, UInt64 accessMask, UInt32 code, UInt32 mask, UInt32 idRange);

        XLDefine.XL_Status internal_dll_xlCanAddAcceptanceRange(int portHandle, UInt64 accessMask, UInt32 first_id, UInt32 last_id);

        XLDefine.XL_Status internal_dll_xlCanRemoveAcceptanceRange(int portHandle, UInt64 accessMask, UInt32 first_id, UInt32 last_id);

        XLDefine.XL_Status internal_dll_xlCanResetAcceptance(int portHandle, UInt64 accessMask, UInt32 idRange);

        XLDefine.XL_Status internal_dll_xlCanRequestChipState(int portHandle, UInt64 accessMask);

        /// <summary>
        /// messageCount is passed by ref, so the implementation may overwrite the caller's count.
        /// All messages share the one packed byte array.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlCanTransmit(int portHandle, UInt64 accessMask, ref UInt32 messageCount, byte[] messages_byteArray);

        XLDefine.XL_Status internal_dll_xlCanFlushTransmitQueue(Int32 portHandle, UInt64 accessMask);

        /// <summary>
        /// Unlike most structured arguments in this interface, the Lin parameters arrive as a typed
        /// XLClass object rather than as a byte array.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlLinSetChannelParams(Int32 portHandle, UInt64 accessMask, XLClass.xl_linStatPar_API linStatPar);

        XLDefine.XL_Status internal_dll_xlLinSetDLC(Int32 portHandle, UInt64 accessMask, byte[] DLC);

        XLDefine.XL_Status internal_dll_xlLinSetChecksum(Int32 portHandle, UInt64 accessMask, byte[] checksum);

        /// <summary>
        /// data and dlc are passed separately, and nothing in the signature ties dlc to
        /// data.Length.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlLinSetSlave(Int32 portHandle, UInt64 accessMask, byte linId, byte[] data, byte dlc, UInt16 checksum);

        XLDefine.XL_Status internal_dll_xlLinSendRequest(Int32 portHandle, UInt64 accessMask, byte linId, UInt32 flags);
        
        XLDefine.XL_Status internal_dll_xlLinWakeUp(Int32 portHandle, UInt64 accessMask);
        
        XLDefine.XL_Status internal_dll_xlLinSetSleepMode(Int32 portHandle, UInt64 accessMask, UInt32 flags, byte linId);
        
        XLDefine.XL_Status internal_dll_xlLinSwitchSlave(Int32 portHandle, UInt64 accessMask, byte linId, UInt32 mode);

        XLDefine.XL_Status internal_dll_xlFrSetConfiguration(Int32 portHandle, UInt64 accessMask, byte[] pxlClusterConfig);

        XLDefine.XL_Status internal_dll_xlFrGetChannelConfiguration(Int32 portHandle, UInt64 accessMask, byte[] pxlFrChannelConfig);

        XLDefine.XL_Status internal_dll_xlFrSetMode(Int32 portHandle, UInt64 accessMask, byte[] frMode);

        /// <summary>
        /// EventBuffer is a reference-type array, so the implementation can both read the caller's
        /// contents and write results back into the same buffer.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlFrInitStartupAndSync(Int32 portHandle, UInt64 accessMask, byte[] EventBuffer);

        XLDefine.XL_Status internal_dll_xlFrSetupSymbolWindow(Int32 portHandle, UInt64 accessMask, UInt32 frChannel, UInt32 symbolWindowMask);

        XLDefine.XL_Status internal_dll_xlFrActivateSpy(Int32 portHandle, UInt64 accessMask, UInt32 mode);

        /// <summary>
        /// This uses int where its neighbours use Int32. The two are the same type, as are ulong
        /// and UInt64 further down, so the mixed spellings do not change any signature. pHandle is
        /// ref and can be replaced.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlSetTimerBaseNotify(int portHandle, ref int pHandle);

        XLDefine.XL_Status internal_dll_xlFrReceive(Int32 portHandle, byte[] EventBuffer);

        XLDefine.XL_Status internal_dll_xlFrTransmit(Int32 portHandle, UInt64 accessMask, byte[] EventBuffer);
        
        XLDefine.XL_Status internal_dll_xlFrSetTransceiverMode(Int32 portHandle, UInt64 accessMask, UInt32 frChannel, UInt32 mode);

        XLDefine.XL_Status internal_dll_xlFrSendSymbolWindow(Int32 portHandle, UInt64 accessMask, UInt32 symbolWindow);

        XLDefine.XL_Status internal_dll_xlFrSetAcceptanceFilter(Int32 portHandle, UInt64 accessMask, byte[] pAcceptanceFilter);
                       
        XLDefine.XL_Status internal_dll_xlDAIOSetAnalogParameters(Int32 portHandle, UInt64 accessMask, UInt32 inputMask, UInt32 outputMask, UInt32 highRangeMask);
        
        XLDefine.XL_Status internal_dll_xlDAIOSetAnalogOutput(Int32 portHandle, UInt64 accessMask, UInt32 analogLine1, UInt32 analogLine2, UInt32 analogLine3, UInt32 analogLine4);
        
        XLDefine.XL_Status internal_dll_xlDAIOSetAnalogTrigger(Int32 portHandle, UInt64 accessMask, UInt32 triggerMask, UInt32 triggerLevel, UInt32 triggerEventMode);
        
        XLDefine.XL_Status internal_dll_xlDAIOSetDigitalParameters(Int32 portHandle, UInt64 accessMask, UInt32 inputMask, UInt32 outputMask);
        
        XLDefine.XL_Status internal_dll_xlDAIOSetDigitalOutput(Int32 portHandle, UInt64 accessMask, UInt32 outputMask, UInt32 valuePattern);
        
        XLDefine.XL_Status internal_dll_xlDAIOSetPWMOutput(Int32 portHandle, UInt64 accessMask, UInt32 frequency, UInt32 val);
        
        XLDefine.XL_Status internal_dll_xlDAIOSetMeasurementFrequency(Int32 portHandle, UInt64 accessMask, UInt32 measurementInterval);
        
        XLDefine.XL_Status internal_dll_xlDAIORequestMeasurement(Int32 portHandle, UInt64 accessMask);
        
        XLDefine.XL_Status internal_dll_xlIoSetTriggerMode(Int32 portHandle, UInt64 accessMask, byte[] pxlDaioTriggerMode);
        
        XLDefine.XL_Status internal_dll_xlIoSetDigitalOutput(Int32 portHandle, UInt64 accessMask, byte[] pxlDaioDigitalParams);
        
        XLDefine.XL_Status internal_dll_xlIoConfigurePorts(Int32 portHandle, UInt64 accessMask, byte[] pxlDaioSetPort);
        
        XLDefine.XL_Status internal_dll_xlIoSetDigInThreshold(Int32 portHandle, UInt64 accessMask, UInt32 level);
        
        XLDefine.XL_Status internal_dll_xlIoSetDigOutLevel(Int32 portHandle, UInt64 accessMask, UInt32 level);
        
        XLDefine.XL_Status internal_dll_xlIoStartSampling(Int32 portHandle, UInt64 accessMask, UInt32 portTypeMask);
        
        XLDefine.XL_Status internal_dll_xlIoSetAnalogOutput(Int32 portHandle, UInt64 accessMask, byte[] pxlDaioAnalogParams);

        /// <summary>
        /// The ushort userHandle appears on every Eth call that also takes an access mask. It is
        /// passed by value, so it identifies the call rather than returning anything.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlEthTwinkleStatusLed(Int32 portHandle,  UInt64 accessMask, ushort userHandle);

        XLDefine.XL_Status internal_dll_xlEthSetBypass(Int32 portHandle, UInt64 accessMask, ushort userHandle, UInt32 mode);

        XLDefine.XL_Status internal_dll_xlEthSetConfig(Int32 portHandle, UInt64 accessMask, ushort userHandle, byte[] config);

        XLDefine.XL_Status internal_dll_xlEthGetConfig(Int32 portHandle, UInt64 accessMask, ushort userHandle, byte[] config);

        XLDefine.XL_Status internal_dll_xlEthTransmit(Int32 portHandle, UInt64 accessMask, ushort userHandle, byte[] data);

        XLDefine.XL_Status internal_dll_xlEthReceive(Int32 portHandle, byte[] eventBuffer);

        XLDefine.XL_Status internal_dll_xlOpenDriver();
        
        XLDefine.XL_Status internal_dll_xlCloseDriver();
        
        /// <summary>
        /// The three hardware coordinates are ref here so the lookup can fill them, while busType
        /// stays by value. The matching setter below takes all of them by value.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlGetApplConfig(String appName, UInt32 appChannel, ref UInt32 hwType, ref UInt32 hwIndex, ref UInt32 hwChannel, UInt32 busType);
        
        XLDefine.XL_Status internal_dll_xlSetApplConfig(String appName, UInt32 appChannel, UInt32 hwType, UInt32 hwIndex, UInt32 hwChannel, UInt32 busType);
        
        /// <summary>
        /// This returns the index directly as an Int32 instead of an XL_Status, so callers get no
        /// status code from it.
        /// </summary>
        Int32 internal_dll_xlGetChannelIndex(Int32 hwType, Int32 hwIndex, Int32 hwChannel);
        
        /// <summary>
        /// The result has the same UInt64 type as every accessMask parameter in this interface.
        /// </summary>
        UInt64 internal_dll_xlGetChannelMask(Int32 hwType, Int32 hwIndex, Int32 hwChannel);
        
        /// <summary>
        /// portHandle and permissionMask are both ref, so one call can hand back a new handle and a
        /// possibly changed mask. The queue size, interface version and bus type are inputs only.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlOpenPort(ref Int32 portHandle, String userName, UInt64 accessMask, ref UInt64 permissionMask, UInt32 rxQueueSize, UInt32 xlInterfaceVersion, UInt32 busType);
        
        XLDefine.XL_Status internal_dll_xlSetTimerRate(Int32 portHandle, UInt32 timerRate);

        /// <summary>
        /// Both arguments are ref, so the implementation can report back the mask and rate it
        /// actually applied in place of the requested ones.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlSetTimerRateAndChannel(Int32 portHandle, ref UInt64 timerChannelMask, ref UInt32 timerRate);

        XLDefine.XL_Status internal_dll_xlResetClock(Int32 portHandle);

        /// <summary>
        /// handle is ref, so a notification handle can be returned to the caller, while queueLevel
        /// is an input only.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlSetNotification(Int32 portHandle, ref Int32 handle, Int32 queueLevel);
        
        XLDefine.XL_Status internal_dll_xlFlushReceiveQueue(Int32 portHandle);
        
        XLDefine.XL_Status internal_dll_xlGetReceiveQueueLevel(Int32 portHandle, ref Int32 level);
        
        XLDefine.XL_Status internal_dll_xlActivateChannel(Int32 portHandle, UInt64 accessMask, UInt32 busType, UInt32 flags);
        
        /// <summary>
        /// EventCount is ref, so it can go in as a request and come back changed. The events share
        /// one byte array.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlReceive(Int32 portHandle, ref UInt32 EventCount, byte[] messages_byteArray);
        
        /// <summary>
        /// This returns a raw IntPtr, so the caller has to marshal the text itself. The signature
        /// expresses no ownership of the pointed-to memory.
        /// </summary>
        IntPtr internal_dll_xlGetEventString(byte[] xlEvent);
        
        /// <summary>
        /// The status is taken as an Int16 rather than as XLDefine.XL_Status, so callers holding an
        /// XL_Status must convert it first.
        /// </summary>
        IntPtr internal_dll_xlGetErrorString(Int16 status);
                        
        XLDefine.XL_Status internal_dll_xlGetSyncTime(Int32 portHandle, ref UInt64 time);

        XLDefine.XL_Status internal_dll_xlGenerateSyncPulse(Int32 portHandle, UInt64 accessMask);

        XLDefine.XL_Status internal_dll_xlPopupHwConfig(String callSign, UInt32 waitForFinish);
                
        /// <summary>
        /// The caller allocates the byte array, and the implementation can fill it in place, since
        /// no size or ref parameter accompanies it.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlGetDriverConfig(byte[] byteArray);
        
        XLDefine.XL_Status internal_dll_xlGetRemoteDriverConfig(byte[] byteArray);
        
        XLDefine.XL_Status internal_dll_xlDeactivateChannel(int portHandle, ulong accessMask);
        
        XLDefine.XL_Status internal_dll_xlClosePort(int portHandle);

        /// <summary>
        /// licInfoArraySize is passed alongside the array, so the implementation receives a size
        /// that is independent of the array's own Length.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlGetLicenseInfo(ulong channelMask, byte[] byteArray, uint licInfoArraySize);

        /// <summary>
        /// previousValue is ref, so one call both installs newValue and hands back the setting it
        /// replaced.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlSetGlobalTimeSync(uint newValue, ref uint previousValue);

        XLDefine.XL_Status internal_dll_xlCanFdSetConfiguration(int portHandle, ulong accessMask, byte[] pCanFdConf);

        /// <summary>
        /// Unlike xlCanTransmit, which uses a single ref count, this splits the count into msgCount
        /// as input and messageCountSent as output, so the caller can compare requested and sent
        /// counts.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlCanTransmitEx(int portHandle, ulong accessMask, uint msgCount, ref uint messageCountSent, byte[] messages_byteArray);

        /// <summary>
        /// Unlike xlReceive, this takes neither an access mask nor a count, so any size information
        /// has to travel inside the byte array itself.
        /// </summary>
        XLDefine.XL_Status internal_dll_xlCanReceive(int portHandle, byte[] messages_byteArray);

        /// <summary>
        /// Like xlGetEventString, this returns an unmanaged pointer that the caller must convert to
        /// a managed string.
        /// </summary>
        IntPtr internal_dll_xlCanGetEventString(byte[] messages_byteArray);
    }
}
