/*
 * Runs one port through its whole life on whichever implementation the loader picks. It opens the
 * driver, opens and activates a port on two channels, and transmits two events. It then reads the
 * queue back one event at a time and tears down in reverse order, and the last receive status
 * becomes the exit code.
 */
using System;
using System.Runtime.InteropServices;
using vxlapi_NET;

// Sends two CAN events on channels 0 and 1 and reads them back until the receive queue is empty.
class Program
{
    static int Main()
    {
        I_XLapiFunctions api = new C_XLapiLoader().interfaceMarshalling;
        Console.WriteLine("Implementation: " + api.GetType().Name);
        api.internal_dll_xlOpenDriver();

        // Both single-channel masks are ORed. With channel n giving bit n, as the tests expect,
        // this is 1 | 2 = 3.
        ulong accessMask = api.internal_dll_xlGetChannelMask(0, 0, 0) | api.internal_dll_xlGetChannelMask(0, 0, 1), permissionMask = 0;
        int portHandle = -1;
        api.internal_dll_xlOpenPort(ref portHandle, "Example", accessMask, ref permissionMask, 256, 3, 1);
        api.internal_dll_xlActivateChannel(portHandle, accessMask, 1, 0);

        // The two outgoing events are 32 bytes each, filled 0..63; xlEvent has room for one event
        // per receive.
        byte[] events = new byte[2 * 32], xlEvent = new byte[32];
        for (int i = 0; i < events.Length; i++) events[i] = (byte)i;
        uint messageCount = 2, eventCount = 1;
        api.internal_dll_xlCanTransmit(portHandle, accessMask, ref messageCount, events);

        XLDefine.XL_Status status;
        while ((status = api.internal_dll_xlReceive(portHandle, ref eventCount, xlEvent)) == XLDefine.XL_Status.XL_SUCCESS)
            Console.WriteLine("Received: " + Marshal.PtrToStringAnsi(api.internal_dll_xlGetEventString(xlEvent)));
        Console.WriteLine("Then: status " + (Int16)status + ", " + Marshal.PtrToStringAnsi(api.internal_dll_xlGetErrorString((Int16)status)));

        api.internal_dll_xlDeactivateChannel(portHandle, accessMask);
        api.internal_dll_xlClosePort(portHandle);
        api.internal_dll_xlCloseDriver();
        // Returns 0 only when the loop ended on an empty queue; any other stopping status, such as
        // XL_DLL_NOT_FOUND, gives 1.
        return status == XLDefine.XL_Status.XL_ERR_QUEUE_IS_EMPTY ? 0 : 1;
    }
}
