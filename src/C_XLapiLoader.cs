using System;
using System.IO;
using System.Reflection;

namespace vxlapi_NET
{
    ///<summary>
    /// This class is used to realize the vxlapi.dll link.
    ///<summary>	
    class C_XLapiLoader
    {
        ///<summary>
        /// This is a constant holding the name of the 32bit XL Memory-API DLL.
        ///<summary>	
        internal const String VXLAPI32_FILENAME = "vxlapi.dll";

        ///<summary>
        /// This is a constant holding the name of the 64bit XL Memory-API DLL.
        ///<summary>	
        internal const String VXLAPI64_FILENAME = "vxlapi64.dll";

        ///<summary>
        /// This interface object is used in the marshalling functions to speak
        /// with the vxlapi.dll which is platform dependent.
        ///<summary>
        public I_XLapiFunctions interfaceMarshalling = null;

        /// <summary>
        /// Uses the entry assembly's folder, not the working directory, so the DLL must sit beside
        /// the executable.
        /// </summary>
        string exeDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        
        ///<summary>
        /// The standard constructor of the XLapiLoader. It will determine whether
        /// the used operating system is a 64-bit system or not.
        /// Then the fitting interface object is used.
        ///<summary>
        internal C_XLapiLoader()
        {
            // IntPtr.Size is 8 only in a 64-bit process, so this follows the process bitness, not
            // the OS; a 32-bit process on 64-bit Windows loads vxlapi.dll.
            if (IntPtr.Size == 8)
            {
                if (!File.Exists(exeDirectory + "\\" + VXLAPI64_FILENAME))
                {
                    this.interfaceMarshalling = new C_XLapiFunctions_DLL_NOT_FOUND();
                    return;
                }
                this.interfaceMarshalling = new C_XLapiFunctions64();
            }
            else
            {
                if (!File.Exists(exeDirectory + "\\" + VXLAPI32_FILENAME))
                {
                    this.interfaceMarshalling = new C_XLapiFunctions_DLL_NOT_FOUND();
                    return;
                }
                this.interfaceMarshalling = new C_XLapiFunctions32();
            }
        }
    }
}
