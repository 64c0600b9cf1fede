using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Security.Principal;

namespace HID_SIMPLE.HID
{
    /**
     * Summary:
     *      @if English
     *      Enum for DIGCF, some parameter requested by Setup API
     *      @else
     *      定义一枚举，为SetupDixGetClassDevs函数使用
     *      @endif
     */
    public enum DIGCF
    {
        /// <summary>
        /// These flags can be combined with bitwise OR.
        /// </summary>
        DIGCF_DEFAULT = 0x00000001,  // only valid with DIGCF_DEVICEINTERFACE
        DIGCF_PRESENT = 0x00000002,
        DIGCF_ALLCLASSES = 0x00000004,
        DIGCF_PROFILE = 0x00000008,
        DIGCF_DEVICEINTERFACE = 0x00000010,
    }


    /**
     * Summary:
     *      @if English
     *      Structure to get the information of the Device
     *      @else
     *      定义一个结构体，为了接收设备详细信息
     *      @endif
     */
    public struct SP_DEVICE_INTERFACE_DATA
    {
        public int cbSize;
        public Guid interfaceClassGuid;
        public int flags;
        public int reserved;
    }

    /**
     * Summary:
     *      @if English
     *      Structure for HIDD_ATTRIBUTES IOTCONTROL
     *      @else
     *      定义结构体将要使用HIDD_GetAttributes，该函数用来得到HID属性
     *      @endif
     */
    public struct HIDD_ATTRIBUTES
    {
        /// <summary>
        /// Size must be set to the structure's byte size before the structure is passed to the HID
        /// attribute query.
        /// </summary>
        public int Size;
        public UInt16 VendorID;
        public UInt16 ProductID;
        public UInt16 VersionNumber;
    }

    // 设备信息结构体
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal struct SP_DEVICE_INTERFACE_DETAIL_DATA
    {
        /// <summary>
        /// cbSize describes the fixed part only; the device path is a variable-length string
        /// starting at devicePath.
        /// </summary>
        internal int cbSize;
        /// <summary>
        /// Pack = 2 keeps the path offset at 4 for both 32-bit and 64-bit processes.
        /// </summary>
        internal short devicePath;// 为了兼容32/64，采用2字节对齐
    }

    public struct DEV_BROADCAST_HDR
    {
        /// <summary>
        /// dbcc_size gives the full message size, which may be larger than this header.
        /// </summary>
        public int dbcc_size;
        public int dbcc_devicetype;
        public int dbcc_reserved;
    }

}
