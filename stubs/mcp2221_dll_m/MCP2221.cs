// Stand-in for the MCP2221A USB/I2C adapters and Microchip's managed DLL that drives them, which need
// Windows and the device. It acts as MCP2221_ADAPTERS attached adapters (1 where unset), gives each open a
// handle above 32 bits, as a 64-bit process's addresses are, keeps what each open handle is told, prints
// each change to standard output, and reads the three ADC channels from MCP2221_ADC ("c1,c2,c3").
using System;
using System.Collections.Generic;
using System.Linq;

namespace mcp2221_dll_m
{
    public static class MCP2221
    {
        private const UInt32 adapterVid = 0x04d8;
        private const UInt32 adapterPid = 0x00dd;
        private const int NotOpen = -1;
        private const int NoSuchDevice = -2;
        private static int lastError = 0;
        private static long nextHandle = 0x180000000;
        private static Dictionary<IntPtr, Adapter> open = new Dictionary<IntPtr, Adapter>();

        class Adapter
        {
            public byte[] functions = new byte[4];
            public byte[] directions = new byte[4];
            public byte[] outputs = new byte[4];
            public byte[] gpio = new byte[4];
            public Dictionary<byte, byte> dacVref = new Dictionary<byte, byte>();
            public Dictionary<byte, byte> dacValue = new Dictionary<byte, byte>();
            public Dictionary<byte, byte> adcVref = new Dictionary<byte, byte>();
        }

        public static int M_Mcp2221_GetConnectedDevices(UInt32 vid, UInt32 pid, ref UInt32 count)
        {
            count = Count(vid, pid);
            return 0;
        }

        public static IntPtr M_Mcp2221_OpenByIndex(UInt32 vid, UInt32 pid, UInt32 index)
        {
            if (index >= Count(vid, pid))
            {
                lastError = NoSuchDevice;
                return new IntPtr(NoSuchDevice);
            }
            IntPtr handle = new IntPtr(nextHandle++);
            open[handle] = new Adapter();
            lastError = 0;
            Changed(handle);
            return handle;
        }

        public static int M_Mcp2221_GetLastError()
        {
            return lastError;
        }

        public static int M_Mcp2221_Close(IntPtr handle)
        {
            if (!open.Remove(handle)) return NotOpen;
            Console.WriteLine("MCP2221 " + handle + ": closed");
            return 0;
        }

        /// <summary>
        /// storage is ignored here, so flash and SRAM settings share one copy; the library writes
        /// only to the storage it is given.
        /// </summary>
        public static int M_Mcp2221_SetGpioSettings(IntPtr handle, byte storage, byte[] functions, byte[] directions, byte[] outputs)
        {
            Adapter a = Find(handle);
            if (a == null) return NotOpen;
            Keep(functions, a.functions);
            Keep(directions, a.directions);
            Keep(outputs, a.outputs);
            return Changed(handle);
        }

        public static int M_Mcp2221_SetGpioValues(IntPtr handle, byte[] values)
        {
            Adapter a = Find(handle);
            if (a == null) return NotOpen;
            Keep(values, a.gpio);
            return Changed(handle);
        }

        public static int M_Mcp2221_SetDacVref(IntPtr handle, byte storage, byte vref)
        {
            Adapter a = Find(handle);
            if (a == null) return NotOpen;
            a.dacVref[storage] = vref;
            return Changed(handle);
        }

        public static int M_Mcp2221_SetDacValue(IntPtr handle, byte storage, byte value)
        {
            Adapter a = Find(handle);
            if (a == null) return NotOpen;
            a.dacValue[storage] = value;
            return Changed(handle);
        }

        public static int M_Mcp2221_SetAdcVref(IntPtr handle, byte storage, byte vref)
        {
            Adapter a = Find(handle);
            if (a == null) return NotOpen;
            a.adcVref[storage] = vref;
            return Changed(handle);
        }

        public static int M_Mcp2221_GetDacVref(IntPtr handle, byte storage, ref byte vref)
        {
            Adapter a = Find(handle);
            if (a == null) return NotOpen;
            a.dacVref.TryGetValue(storage, out vref);
            return 0;
        }

        public static int M_Mcp2221_GetDacValue(IntPtr handle, byte storage, ref byte value)
        {
            Adapter a = Find(handle);
            if (a == null) return NotOpen;
            a.dacValue.TryGetValue(storage, out value);
            return 0;
        }

        public static int M_Mcp2221_GetAdcData(IntPtr handle, UInt32[] values)
        {
            if (Find(handle) == null) return NotOpen;
            string[] channels = (Environment.GetEnvironmentVariable("MCP2221_ADC") ?? "").Split(',');
            for (int i = 0; i < 3; i++)
            {
                values[i] = (i < channels.Length && channels[i] != "") ? UInt32.Parse(channels[i]) : 0;
            }
            return 0;
        }

        private static Adapter Find(IntPtr handle)
        {
            Adapter a = null;
            open.TryGetValue(handle, out a);
            return a;
        }

        private static UInt32 Count(UInt32 uvid, UInt32 upid)
        {
            if (uvid != adapterVid || upid != adapterPid) return 0;
            return UInt32.Parse(Environment.GetEnvironmentVariable("MCP2221_ADAPTERS") ?? "1");
        }

        // A 255 leaves that pin as it was.
        private static void Keep(byte[] from, byte[] to)
        {
            for (int i = 0; i < 4; i++)
            {
                if (from[i] != 255) to[i] = from[i];
            }
        }

        private static int Changed(IntPtr handle)
        {
            Adapter a = open[handle];
            Console.WriteLine("MCP2221 " + handle + ": functions " + string.Join(",", a.functions)
                + " directions " + string.Join(",", a.directions) + " outputs " + string.Join(",", a.outputs)
                + " gpio " + string.Join(",", a.gpio) + " dac vref " + Join(a.dacVref)
                + " dac value " + Join(a.dacValue) + " adc vref " + Join(a.adcVref));
            return 0;
        }

        // storage:value pairs
        private static string Join(Dictionary<byte, byte> bystorage)
        {
            return string.Join(",", bystorage.Select(p => p.Key + ":" + p.Value));
        }
    }
}
