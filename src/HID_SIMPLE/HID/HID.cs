using System;
using System.Collections.Generic;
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
        public IntPtr reserved;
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

    /// <summary>
    /// Results of the Hid calls.
    /// </summary>
    public enum HID_RETURN
    {
        SUCCESS = 0,
        DEVICE_NOT_FIND,
        DEVICE_NOT_OPENED,
        WRITE_FAILED,
    }

    /// <summary>
    /// One output report: its id, then the data bytes written behind it.
    /// </summary>
    public class report
    {
        public readonly byte reportID;
        public readonly byte[] reportBuff;

        public report(byte id, byte[] arrayBuff)
        {
            reportID = id;
            reportBuff = arrayBuff;
        }
    }

    /**
     * Summary:
     *      A HID device reached through the Windows setup and HID APIs; one device is open at a
     *      time, named by its device path.
     */
    public class Hid
    {
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private const uint GENERIC_READ = 0x80000000, GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ_WRITE = 3, OPEN_EXISTING = 3;

        private IntPtr device = INVALID_HANDLE_VALUE;

        [DllImport("hid.dll")]
        private static extern void HidD_GetHidGuid(ref Guid HidGuid);
        [DllImport("hid.dll")]
        private static extern bool HidD_GetAttributes(IntPtr HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, IntPtr Enumerator, IntPtr HwndParent, DIGCF Flags);
        [DllImport("setupapi.dll")]
        private static extern bool SetupDiEnumDeviceInterfaces(IntPtr DeviceInfoSet, IntPtr DeviceInfoData, ref Guid InterfaceClassGuid, int MemberIndex, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr DeviceInfoSet, ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData, IntPtr DeviceInterfaceDetailData, int DeviceInterfaceDetailDataSize, out int RequiredSize, IntPtr DeviceInfoData);
        [DllImport("setupapi.dll")]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr CreateFile(string FileName, uint DesiredAccess, uint ShareMode, IntPtr SecurityAttributes, uint CreationDisposition, uint FlagsAndAttributes, IntPtr TemplateFile);
        [DllImport("kernel32.dll")]
        private static extern bool WriteFile(IntPtr File, byte[] Buffer, uint NumberOfBytesToWrite, out uint NumberOfBytesWritten, IntPtr Overlapped);
        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr Object);

        /// <summary>
        /// Adds the device path and the attributes of each present HID device, index i of one
        /// list matching index i of the other.
        /// </summary>
        public void GetHidDevNameList(ref List<string> DevNames, ref List<HIDD_ATTRIBUTES> DevAttributes)
        {
            Guid hidGuid = Guid.Empty;
            HidD_GetHidGuid(ref hidGuid);
            IntPtr devInfo = SetupDiGetClassDevs(ref hidGuid, IntPtr.Zero, IntPtr.Zero, DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_DEVICEINTERFACE);
            if (devInfo == INVALID_HANDLE_VALUE)
            {
                return;
            }
            SP_DEVICE_INTERFACE_DATA interfaceData = new SP_DEVICE_INTERFACE_DATA();
            interfaceData.cbSize = Marshal.SizeOf(interfaceData);
            int pathOffset = (int)Marshal.OffsetOf(typeof(SP_DEVICE_INTERFACE_DETAIL_DATA), "devicePath");
            for (int i = 0; SetupDiEnumDeviceInterfaces(devInfo, IntPtr.Zero, ref hidGuid, i, ref interfaceData); i++)
            {
                int size;
                SetupDiGetDeviceInterfaceDetail(devInfo, ref interfaceData, IntPtr.Zero, 0, out size, IntPtr.Zero);
                IntPtr detail = Marshal.AllocHGlobal(size);
                // Windows checks cbSize against the fixed part as its own build lays it out.
                Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : 6);
                string path = SetupDiGetDeviceInterfaceDetail(devInfo, ref interfaceData, detail, size, out size, IntPtr.Zero)
                    ? Marshal.PtrToStringAuto(detail + pathOffset) : null;
                Marshal.FreeHGlobal(detail);
                IntPtr handle = path == null ? INVALID_HANDLE_VALUE
                    : CreateFile(path, 0, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                if (handle == INVALID_HANDLE_VALUE)
                {
                    continue;
                }
                HIDD_ATTRIBUTES attributes = new HIDD_ATTRIBUTES();
                attributes.Size = Marshal.SizeOf(attributes);
                if (HidD_GetAttributes(handle, ref attributes))
                {
                    DevNames.Add(path);
                    DevAttributes.Add(attributes);
                }
                CloseHandle(handle);
            }
            SetupDiDestroyDeviceInfoList(devInfo);
        }

        /// <summary>
        /// Opens the first present device with these ids for reading and writing, in place of the
        /// device opened before.
        /// </summary>
        public HID_RETURN OpenDevice(UInt16 vID, UInt16 pID)
        {
            CloseDevice();
            List<string> names = new List<string>();
            List<HIDD_ATTRIBUTES> attributes = new List<HIDD_ATTRIBUTES>();
            GetHidDevNameList(ref names, ref attributes);
            int i = attributes.FindIndex(a => a.VendorID == vID && a.ProductID == pID);
            if (i >= 0)
            {
                device = CreateFile(names[i], GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            }
            return device == INVALID_HANDLE_VALUE ? HID_RETURN.DEVICE_NOT_FIND : HID_RETURN.SUCCESS;
        }

        public void CloseDevice()
        {
            if (device != INVALID_HANDLE_VALUE)
            {
                CloseHandle(device);
                device = INVALID_HANDLE_VALUE;
            }
        }

        /// <summary>
        /// Writes the report id and the report's data bytes to the open device in one write.
        /// </summary>
        public HID_RETURN Write(report r)
        {
            if (device == INVALID_HANDLE_VALUE)
            {
                return HID_RETURN.DEVICE_NOT_OPENED;
            }
            byte[] buffer = new byte[r.reportBuff.Length + 1];
            buffer[0] = r.reportID;
            Array.Copy(r.reportBuff, 0, buffer, 1, r.reportBuff.Length);
            uint written;
            return WriteFile(device, buffer, (uint)buffer.Length, out written, IntPtr.Zero) ? HID_RETURN.SUCCESS : HID_RETURN.WRITE_FAILED;
        }
    }

}
