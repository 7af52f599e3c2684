using System;
using System.Runtime.InteropServices;

namespace vxlapi_NET
{
    /**
     * \ingroup group_vxlapi_dotnet
     * \internal 
     * Holds the structures that the hardware interface functions pass.
     */
    internal class XLClass
    {
        ///<summary>
        /// The static LIN parameters a channel is set up with; passed by value.
        ///<summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct xl_linStatPar_API
        {
            public UInt32 LINMode;
            public Int32 baudrate;
            public UInt32 LINVersion;
        }
    }
}
