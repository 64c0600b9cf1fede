/*
 * Checks Protocols against devices that are plain files in a fresh temporary folder: every test
 * lists them, opens one and reads back the bytes written to its file. Each written report is 65
 * bytes, a 0x00 report byte and then a frame of 0xfb 0xff, a little-endian total length, a
 * command, its parameters and a checksum, padded out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DHCPTool;
using HID_SIMPLE.HID;
using Xunit;

// Each test runs Protocols and Hid on the stand-in in stubs/, with one device in a folder of its own.
public class ProtocolsTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly string device;
    readonly Protocols protocols = new Protocols();
    List<string> names = new List<string>();

    public ProtocolsTests()
    {
        Directory.CreateDirectory(dir);
        // Set before the Protocols calls, so device listing and opening look in this test's
        // folder, as the listing test expects.
        Environment.SetEnvironmentVariable("HID_STUB_DIR", dir);
        device = AddDevice("hid#vid_1234&pid_5678#1");
        protocols.GetDeviceNameList(ref names);
    }

    public void Dispose()
    {
        protocols.Close();
        Directory.Delete(dir, true);
    }

    string AddDevice(string name)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllBytes(path, new byte[0]);
        return path;
    }

    // Opens the device, runs send and returns the frames that the device got, checksum left out,
    // after checking that each came as report 0x00 and adds to zero with its checksum.
    List<byte[]> Sent(Action send)
    {
        Assert.Equal(HID_RETURN.SUCCESS, protocols.OpenDeviceByName(device));
        send();
        // Reading the whole file collects every report written since the test began.
        byte[] got = File.ReadAllBytes(device);
        Assert.Equal(0, got.Length % 65);
        List<byte[]> frames = new List<byte[]>();
        for (int i = 0; i < got.Length; i += 65)
        {
            Assert.Equal(0x00, got[i]);
            // The length field sits at the frame's bytes 2 and 3, report bytes i+3 and i+4, and
            // counts the checksum too, so the padding is left out.
            byte[] frame = got.Skip(i + 1).Take(got[i + 3] | got[i + 4] << 8).ToArray();
            Assert.Equal(0, frame.Sum(b => b) % 256);
            frames.Add(frame.Take(frame.Length - 1).ToArray());
        }
        return frames;
    }

    static byte[] Frame(byte command, params byte[] parameters)
    {
        // Six covers the five header bytes and the checksum, so one parameter gives a length of 7.
        int length = parameters.Length + 6;
        return new byte[] { 0xfb, 0xff, (byte)length, (byte)(length >> 8), command }.Concat(parameters).ToArray();
    }

    [Fact]
    public void ListsEachDeviceWithItsIds()
    {
        string other = AddDevice("hid#vid_abcd&pid_0001#2");
        protocols.GetDeviceNameList(ref names);
        Assert.Equal(new[] { device, other }, names.OrderBy(n => n));
        Assert.Equal(names.Select(n => n == device ? "1234 5678" : "abcd 0001"),
            protocols.DevAttributes.Select(a => a.VendorID.ToString("x4") + " " + a.ProductID.ToString("x4")));
    }

    [Fact]
    public void FindsIdsByNameAndLeavesThemForAnUnknownName()
    {
        // An unknown name leaves both values as they were; note that pid is passed before vid.
        UInt16 pid = 7, vid = 9;
        protocols.GetDeviceIdByName("unknown", ref pid, ref vid);
        Assert.Equal(new[] { 7, 9 }, new int[] { pid, vid });
        protocols.GetDeviceIdByName(device, ref pid, ref vid);
        Assert.Equal(new[] { 0x5678, 0x1234 }, new int[] { pid, vid });
    }

    [Fact]
    public void OpensByNameUntilClosed()
    {
        Assert.Equal(HID_RETURN.SUCCESS, protocols.OpenDeviceByName(device));
        Assert.True(protocols.HasOpenPort);
        protocols.Dev_GetUid();
        Assert.Equal(65, new FileInfo(device).Length);
        protocols.Close();
        Assert.False(protocols.HasOpenPort);
        // Once closed, sends write nothing, so the file stays at the single 65-byte report.
        protocols.Dev_GetUid();
        Assert.Equal(65, new FileInfo(device).Length);
    }

    [Fact]
    public void UnknownOrRemovedDeviceIsNotFound()
    {
        Assert.Equal(HID_RETURN.DEVICE_NOT_FIND, protocols.OpenDeviceByName("unknown"));
        Assert.False(protocols.HasOpenPort);
        File.Delete(device);
        // A deleted file is not found, even though it was listed when the test began.
        Assert.Equal(HID_RETURN.DEVICE_NOT_FIND, protocols.OpenDeviceByName(device));
        Assert.False(protocols.HasOpenPort);
    }

    [Fact]
    public void ChecksumMakesTheFrameAddToZero()
    {
        byte[] frame = { 0xfb, 0xff, 0x07, 0x00, 0x0c, 0x00 };
        byte crc = protocols.GetCrcVal(frame, 6);
        // The header and parameter sum to 0x20d, 0x0d modulo 256, and 0x100 minus 0x0d is 0xf3.
        Assert.Equal(0xf3, crc);
        Assert.Equal(0, (frame.Sum(b => b) + crc) % 256);
    }

    [Fact]
    public void AsksTheUid()
    {
        Assert.Equal(new[] { Frame(0x0c, 0x00) }, Sent(protocols.Dev_GetUid));
    }

    [Fact]
    public void ReadsAndSetsTheClockToThisMachinesTime()
    {
        // Day of week counts Sunday as 1, and the year is sent as its offset from 2000 in one
        // byte.
        Func<DateTime, byte[]> clock = t => Frame(0x14, (byte)t.Second, (byte)t.Minute, (byte)t.Hour,
            (byte)t.Day, (byte)t.Month, (byte)(1 + (int)t.DayOfWeek), (byte)(t.Year - 2000));
        DateTime before = DateTime.Now;
        List<byte[]> frames = Sent(() => { protocols.Dev_GetRTCTime(); protocols.Dev_SetRTCTime(); });
        DateTime after = DateTime.Now;
        Assert.Equal(Frame(0x15), frames[0]);
        // The clock may tick during the send, so the frame may match either the time before or the
        // time after.
        Assert.Contains(frames[1], new[] { clock(before), clock(after) });
    }

    [Fact]
    public void ReadsAndSetsTheNetworkAsIpGatewayMask()
    {
        List<byte[]> frames = Sent(() =>
        {
            protocols.Dev_GetNetStatus();
            protocols.Dev_SetNetStatus(new byte[] { 192, 168, 3, 1 }, new byte[] { 10, 1, 2, 20 }, new byte[] { 255, 255, 254, 0 });
        });
        // The IP comes first, then the gateway, then the mask, after three fixed leading bytes.
        Assert.Equal(new[] { Frame(0x21), Frame(0x20, 0, 0, 2, 10, 1, 2, 20, 192, 168, 3, 1, 255, 255, 254, 0) }, frames);
    }

    [Fact]
    public void SendsFirmwareChunksAtTheirOffsetsAndRetransmitsTheLastFrame()
    {
        byte[] firmware = Enumerable.Range(1, 60).Select(i => (byte)i).ToArray();
        Func<byte, int, byte[]> chunk = (offset, length) =>
            Frame(0x11, new byte[] { 0, 0, 0, offset, 0, 0, 0 }.Concat(firmware.Skip(offset).Take(length)).ToArray());
        List<byte[]> frames = Sent(() =>
        {
            protocols.Dev_IapSendStar(0x12345);
            protocols.Dev_IapSendBin(firmware, 0, 51);
            protocols.Dev_IapSendBin(firmware, 51, 9);
            protocols.Dev_ReTransmit();
            protocols.Dev_IapSendStop();
        });
        // The start frame carries the size 0x12345 as 45 23 01 00, and the retransmit repeats the
        // last chunk exactly.
        Assert.Equal(new[] { Frame(0x10, 0, 0, 0, 0x45, 0x23, 0x01, 0x00), chunk(0, 51), chunk(51, 9), chunk(51, 9), Frame(0x12) }, frames);
    }
}
