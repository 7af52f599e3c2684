using System;

namespace vxlapi_NET
{
    /**
     * \ingroup group_vxlapi_dotnet
     * \internal 
     * Holds the values that the hardware interface functions use.
     */
    internal class XLDefine
    {
        ///<summary>
        /// The status of a call. Int16 underneath, as internal_dll_xlGetErrorString takes it.
        ///<summary>
        internal enum XL_Status : Int16
        {
            XL_SUCCESS = 0,
            XL_ERR_QUEUE_IS_EMPTY = 1,
            XL_ERR_INVALID_PORT = 2,
            XL_ERR_WRONG_PARAMETER = 3,
            XL_DLL_NOT_FOUND = 4,
        }
    }
}
