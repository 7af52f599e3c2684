/*
 * Checks which I_XLapiFunctions implementation C_XLapiLoader hands out, depending on whether the
 * 64-bit DLL file sits in the test output folder. The DLL is renamed for one test and restored
 * afterwards. The other tests then check that each real implementation answers an open-driver call
 * and a channel-mask call from the DLL.
 */
using System;
using System.IO;
using vxlapi_NET;
using Xunit;

// The stand-in DLL and the loader's choice are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LoaderTests
{
    /// <summary>
    /// The full path of the 64-bit DLL file, next to the test assembly, where the loader is
    /// expected to look.
    /// </summary>
    static readonly string Dll64 = Path.Combine(AppContext.BaseDirectory, C_XLapiLoader.VXLAPI64_FILENAME);

    [Fact]
    public void WithoutTheDllEveryCallReportsItMissing()
    {
        // The rename is undone only if it was done, so a run without the file neither fails here
        // nor creates one.
        bool moved = File.Exists(Dll64);
        if (moved) File.Move(Dll64, Dll64 + ".aside");
        try
        {
            I_XLapiFunctions api = new C_XLapiLoader().interfaceMarshalling;

            // With the file gone, the loader must fall back to the not-found implementation, which
            // answers with fixed values: a status, -1, 0 and a null pointer.
            Assert.IsType<C_XLapiFunctions_DLL_NOT_FOUND>(api);
            Assert.Equal(XLDefine.XL_Status.XL_DLL_NOT_FOUND, api.internal_dll_xlOpenDriver());
            Assert.Equal(-1, api.internal_dll_xlGetChannelIndex(0, 0, 0));
            Assert.Equal(0UL, api.internal_dll_xlGetChannelMask(0, 0, 0));
            Assert.Equal(IntPtr.Zero, api.internal_dll_xlGetErrorString(0));
        }
        finally
        {
            // Restored in finally so a failed assertion does not leave the later tests without
            // their DLL.
            if (moved) File.Move(Dll64 + ".aside", Dll64);
        }
    }

    [Fact]
    public void WithTheDllBesideTheExeThe64BitImplementationReachesIt()
    {
        I_XLapiFunctions api = new C_XLapiLoader().interfaceMarshalling;

        Assert.IsType<C_XLapiFunctions64>(api);
        ReachesTheDll(api);
    }

    [Fact]
    public void The32BitImplementationReachesItsDll()
    {
        ReachesTheDll(new C_XLapiFunctions32());
    }

    static void ReachesTheDll(I_XLapiFunctions api)
    {
        Assert.Equal(XLDefine.XL_Status.XL_SUCCESS, api.internal_dll_xlOpenDriver());
        // Channel 2 is expected to map to bit 2, so the value 4 shows the call went through to the
        // DLL.
        Assert.Equal(1UL << 2, api.internal_dll_xlGetChannelMask(0, 0, 2));
    }
}
