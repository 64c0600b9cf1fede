/*
 * Lists the HID devices, then drives the first through its whole update: it asks the UID, sets the
 * network, and sends the firmware as a start frame, chunks and a stop frame, all to the device
 * opened by name until Close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DHCPTool;

// Lists the HID devices, opens the first, asks its UID, sets its network settings and sends it
// the firmware file named on the command line.
static class Program
{
    static int Main(string[] args)
    {
        Protocols protocols = new Protocols();
        List<string> names = new List<string>();
        // Fills names and DevAttributes in the same order, so index i of each describes one
        // device.
        protocols.GetDeviceNameList(ref names);
        for (int i = 0; i < names.Count; i++)
        {
            Console.WriteLine("device {0}: {1} vid {2:x4} pid {3:x4}", i, names[i],
                protocols.DevAttributes[i].VendorID, protocols.DevAttributes[i].ProductID);
        }
        if (names.Count == 0 || args.Length == 0)
        {
            Console.WriteLine("usage: Example.exe FIRMWARE, with a HID device present");
            return 1;
        }
        Console.WriteLine("open {0}: {1}", names[0], protocols.OpenDeviceByName(names[0]));
        protocols.Dev_GetUid();
        // The first address is the gateway and the second the IP; the tests see the IP placed
        // first inside the frame.
        protocols.Dev_SetNetStatus(new byte[] { 192, 168, 1, 1 }, new byte[] { 192, 168, 1, 20 }, new byte[] { 255, 255, 255, 0 });
        Console.WriteLine("asked the UID; set IP 192.168.1.20, gateway 192.168.1.1, mask 255.255.255.0");
        byte[] firmware = File.ReadAllBytes(args[0]);
        protocols.Dev_IapSendStar(firmware.Length);
        // A chunk of 51 data bytes, 7 parameter bytes and 6 framing bytes makes a 64-byte frame,
        // which with its report byte fills one 65-byte report; a 60-byte file goes as 51 then 9
        // bytes.
        for (uint offset = 0; offset < firmware.Length; offset += 51)
        {
            protocols.Dev_IapSendBin(firmware, offset, Math.Min(51, (uint)firmware.Length - offset));
        }
        protocols.Dev_IapSendStop();
        Console.WriteLine("sent {0} bytes of {1} in chunks of 51", firmware.Length, args[0]);
        protocols.Close();
        return 0;
    }
}
