/*
 * Builds command frames for a device reached over HID, sends them as output reports, and finds and
 * opens that device by its path from a list of present HID devices. Each Dev_ method fills the one
 * shared data buffer with a frame and writes it with report id 0x00 through the base Write. A
 * frame is 0xfb 0xff, then a length, a command byte and its arguments, then a GetCrcVal checksum
 * at index length-1. Write's result is not passed back to callers. GetDeviceNameList must run
 * first: it fills deviceList and DevAttributes in step, and the lookup and open methods search
 * them by index.
 */
using System;
using System.Collections.Generic;
using HID_SIMPLE.HID;
using System.Windows.Forms;

namespace DHCPTool
{
    public class Protocols : Hid
    {
        //
        // Summary:
        //     The HID devices on the computer
        public List<HIDD_ATTRIBUTES> DevAttributes;
        public HIDD_ATTRIBUTES SelDevAttrbutes;
        //
        // Summary:
        //     Busy wait time before the time out of a HID read
        public int retry_times;
        //
        // Summary:
        //     The list of the HID devices,in string format
        private List<string> deviceList;

        /// <summary>
        /// The lists start empty, so name lookups and opens find nothing until GetDeviceNameList
        /// has run.
        /// </summary>
        public Protocols()
            : base()
        {
            DevAttributes = new List<HIDD_ATTRIBUTES>();
            SelDevAttrbutes = new HIDD_ATTRIBUTES();
            deviceList = new List<string>();
        }

        /// <summary>
        /// Returns the negated byte sum of the first len bytes, so all bytes of a frame, checksum
        /// included, add to zero modulo 256. For fb ff 07 00 0c 00 the sum is 525, which is 13
        /// modulo 256, so the checksum is 0xf3.
        /// </summary>
        public byte GetCrcVal(byte[] data, UInt16 len)
        {
            byte crc = 0;
            for (int i = 0; i < len; i++)
            {
                crc += data[i];
            }
            return (byte)(0-crc);
        }

        private  byte[] buf = new byte[64];
        /// <summary>
        /// Frame buffer reused by every Dev_ method. All 64 bytes are sent each time, so bytes past
        /// a short frame's checksum keep whatever an earlier, longer frame left there.
        /// </summary>
        private  byte[] data = new byte[64];
        public void Dev_GetUid()
        {
            data[0] = 0xfb;
            data[1] = 0xff;
            // data[2] and data[3] hold the frame length, low byte first, counting from the header
            // through the checksum; 7 puts the checksum at data[6].
            data[2] = 0x0007;
            data[3] = 0x00;
            data[4] = 0x0c;
            data[5] = 0x00;

            // The checksum covers bytes 0 to length-2 and fills the last byte of the frame.
            data[data[2] - 1] = GetCrcVal(data, (UInt16)(data[2] - 1));
            Write(new report(0x00, data));
        }

        public  void Dev_GetDevType()
        {
            data[0] = 0xfb;
            data[1] = 0xff;
            data[2] = 0x0007;
            data[3] = 0x00;
            data[4] = 0x0e;
            data[5] = 0x00;

            data[data[2] - 1] = GetCrcVal(data, (UInt16)(data[2] - 1));
            Write(new report(0x00, data));
        }

        public  void Dev_GetDevSoftVersion()
        {
            data[0] = 0xfb;
            data[1] = 0xff;
            data[2] = 0x0007;
            data[3] = 0x00;
            data[4] = 0x0e;
            data[5] = 0x01;

            data[data[2] - 1] = GetCrcVal(data, (UInt16)(data[2] - 1));
            Write(new report(0x00, data));
        }

        public  void Dev_GetDevSoftLinkTime()
        {
            data[0] = 0xfb;
            data[1] = 0xff;
            data[2] = 0x0007;
            data[3] = 0x00;
            data[4] = 0x0e;
            data[5] = 0x02;

            data[data[2] - 1] = GetCrcVal(data, (UInt16)(data[2] - 1));
            Write(new report(0x00, data));
        }

        public  void Dev_GetDevSoftExtinfo()
        {
            data[0] = 0xfb;
            data[1] = 0xff;
            data[2] = 0x0007;
            data[3] = 0x00;
            data[4] = 0x0e;
            data[5] = 0x03;

            data[data[2] - 1] = GetCrcVal(data, (UInt16)(data[2] - 1));
            Write(new report(0x00, data));
        }

        public  void Dev_GetRTCTime()
        {
            data[0] = 0xfb;
            data[1] = 0xff;
            // Length 6 puts the checksum at data[5], so this command carries no sub-command byte.
            data[2] = 0x0006;
            data[3] = 0x00;
            data[4] = 0x15;

            data[data[2] - 1] = GetCrcVal(data, (UInt16)(data[2] - 1));
            Write(new report(0x00, data));
        }

        public  void Dev_SetRTCTime()
        {
            DateTime now = DateTime.Now;
            data[0] = 0xfb;
            data[1] = 0xff;
            data[2] = 0x000d;
            data[3] = 0x00;
            data[4] = 0x14;
            data[5] = (byte)now.Second;
            data[6] = (byte)now.Minute;
            data[7] = (byte)now.Hour;
            data[8] = (byte)now.Day;
            data[9] = (byte)now.Month;
            // DayOfWeek counts Sunday as 0, so the device gets 1 for Sunday through 7 for
            // Saturday.
            data[10] = (byte)(1 + (int)now.DayOfWeek);
            // The year is sent in one byte as its offset from 2000.
            data[11] = (byte)(now.Year - 2000);

            data[data[2] - 1] = GetCrcVal(data, (UInt16)(data[2] - 1));
            Write(new report(0x00, data));
        }

        public  void Dev_GetNetStatus()
        {
            data[0] = 0xfb;
            data[1] = 0xff;
            data[2] = 0x0006;
            data[3] = 0x00;
            data[4] = 0x21;

            data[data[2] - 1] = GetCrcVal(data, (UInt16)(data[2] - 1));
            Write(new report(0x00, data));
        }

        public  void Dev_SetNetStatus(byte[] GateWay, byte[] Ip, byte[] mask)
        {
            data[0] = 0xfb;
            data[1] = 0xff;
            // Length 21 puts the checksum at data[20], after three four-byte addresses; each array
            // argument needs at least four elements.
            data[2] = 0x0015;
            data[3] = 0x00;
            data[4] = 0x20;
            data[5] = 0x00;
            data[6] = 0x00;

            data[7] = 0x02;
            // The frame holds the address, then the gateway, then the mask, which is not the order
            // of the parameters.
            data[8] = Ip[0];
            data[9] = Ip[1];
            data[10] = Ip[2];
            data[11] = Ip[3];

            data[12] = GateWay[0];
            data[13] = GateWay[1];
            data[14] = GateWay[2];
            data[15] = GateWay[3];


            data[16] = mask[0];
            data[17] = mask[1];
            data[18] = mask[2];
            data[19] = mask[3];

            data[data[2] - 1] = GetCrcVal(data, (UInt16)(data[2] - 1));
            Write(new report(0x00, data));
        }


        public  void Dev_IapSendStar(long FileSize)
        {
            data[0] = 0xfb;
            data[1] = 0xff;
            data[2] = 0x000d;
            data[3] = 0x00;
            data[4] = 0x10;
            data[5] = 0x00;
            data[6] = 0x00;
            data[7] = 0x00;

            // The file size is sent low byte first, and only its low 32 bits go out.
            data[8] = (byte)((FileSize >> 0) & 0xff);
            data[9] = (byte)((FileSize >> 8) & 0xff);
            data[10] = (byte)((FileSize >> 16) & 0xff);
            data[11] = (byte)((FileSize >> 24) & 0xff);

            data[data[2] - 1] = GetCrcVal(data, (UInt16)(data[2] - 1));
            Write(new report(0x00, data));
        }

        public  void Dev_IapSendStop()
        {
            data[0] = 0xfb;
            data[1] = 0xff;
            data[2] = 0x0006;
            data[3] = 0x00;
            data[4] = 0x12;

            data[data[2] - 1] = GetCrcVal(data, (UInt16)(data[2] - 1));
            Write(new report(0x00, data));
        }

        public  void Dev_IapSendBin(Byte[] payload, UInt32 HexOffset, UInt32 HexLen)
        {
            data[0] = 0xfb;
            data[1] = 0xff;
            // The length is HexLen plus 12 header bytes plus the checksum byte, stored low byte
            // first.
            data[2] = (byte)(((HexLen + 13) >> 0) & 0xff);
            data[3] = (byte)(((HexLen + 13) >> 8) & 0xff);
            data[4] = 0x11;
            data[5] = 0x00;
            data[6] = 0x00;
            data[7] = 0x00;
            data[8] = (byte)((HexOffset >> 0) & 0xff);
            data[9] = (byte)((HexOffset >> 8) & 0xff);
            data[10] = (byte)((HexOffset >> 16) & 0xff);
            data[11] = (byte)((HexOffset >> 24) & 0xff);
            // HexOffset indexes into payload and is also sent in the frame, so payload is the
            // whole image. The checksum sits at index HexLen+12 of the 64-byte buffer, so HexLen
            // can be at most 51; Array.Copy throws for a larger value.
            Array.Copy(payload, HexOffset, data, 12, HexLen);

            data[data[2] - 1] = GetCrcVal(data, (UInt16)(data[2] - 1));
            Write(new report(0x00, data));
        }

        public  void Dev_ReTransmit()
        {
            // Sends the buffer unchanged, so it repeats whichever Dev_ frame was built last.
            Write(new report(0x00, data));
        }

        public void GetDeviceNameList(ref List<string> DevList)
        {
            // All three lists are cleared first, so index i of deviceList and index i of
            // DevAttributes stay paired for the lookups below.
            deviceList.Clear();
            this.DevAttributes.Clear();
            DevList.Clear();
            base.GetHidDevNameList(ref deviceList, ref DevAttributes);
            foreach (string item in deviceList)
            {
                // The names are copied, so the caller's list is a separate list from the one the
                // lookups search.
                DevList.Add(item);
            }
        }


        /// <summary>
        /// Matches the exact path, and the first match wins; if none matches, pid and vid keep the
        /// values they came in with.
        /// </summary>
        public void GetDeviceIdByName(string Name, ref UInt16 pid, ref UInt16 vid)
        {
            for (int i = 0; i < deviceList.Count; i++)
            {
                if (deviceList[i].Equals(Name))
                {
                    pid = this.DevAttributes[i].ProductID;
                    vid = this.DevAttributes[i].VendorID;
                    return;
                }
            }
        }

        bool hasOpenPort = false;
        public bool HasOpenPort
        {
            get { return hasOpenPort; }
            set { hasOpenPort = value; }
        }

        public void Close()
        {
            try
            {
                base.CloseDevice();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Reached only when CloseDevice returns normally.
            hasOpenPort = false;
        }

        public HID_RETURN OpenDeviceByName(string name)
        {
            // Stays DEVICE_NOT_FIND when the name is not in the list from the last
            // GetDeviceNameList call.
            HID_RETURN ret = HID_RETURN.DEVICE_NOT_FIND;

            for (int i = 0; i < deviceList.Count; i++)
            {
                if (deviceList[i].Equals(name))
                {
                    try
                    {
                        // OpenDevice closes any open device first, so none is open if it throws.
                        hasOpenPort = false;
                        // OpenDevice enumerates again and opens the first present device with
                        // these ids, so when two devices share them, the one opened may not be the
                        // path named.
                        ret = base.OpenDevice(this.DevAttributes[i].VendorID, this.DevAttributes[i].ProductID);
                        hasOpenPort = ret == HID_RETURN.SUCCESS;
                    }
                    catch (Exception e)
                    {
                        throw e;

                    }
                    break;
                }
            }
            return ret;
        }

    }
}
