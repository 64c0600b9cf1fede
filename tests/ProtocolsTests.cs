using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DHCPTool;
using HID_SIMPLE.HID;
using Xunit;

public class ProtocolsTests
{
    [Fact]
    public void J4_ChecksumMakesTheFrameAddToZero()
    {
        byte[] frame = { 0xfb, 0xff, 0x07, 0x00, 0x0c, 0x00 };
        byte crc = new Protocols().GetCrcVal(frame, 6);
        Assert.Equal(0xf3, crc);
        Assert.Equal(0, (frame.Sum(b => b) + crc) % 256);
    }
}
