/*
 * Hardware facts for the log header: the processors and the physical memory size. Windows answers
 * from the registry and GlobalMemoryStatusEx, Unix from /proc/cpuinfo and /proc/meminfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace CommonTools
{
    public class CpuInfo
    {
        private string _name;

        public CpuInfo(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }

    public class EnvironmentEx
    {
        /// <summary>
        /// Sequential layout keeps the fields in the native order that GlobalMemoryStatusEx fills
        /// in; dwLength has to be set to the structure's size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

        /// <summary>
        /// Both Unix and MacOSX platform ids take the /proc branch in GetCpuInfo and
        /// GetPhysicalMemorySize.
        /// </summary>
        private static bool IsUnix
        {
            get { return Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX; }
        }

        public static CpuInfo[] GetCpuInfo()
        {
            List<CpuInfo> result = new List<CpuInfo>();
            if (IsUnix)
            {
                foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
                {
                    // Each "model name" line is one processor; the trimmed text after the first
                    // colon is its name, and a line without a colon is kept whole, because IndexOf
                    // gives -1 and Substring(0) follows.
                    if (line.StartsWith("model name"))
                    {
                        result.Add(new CpuInfo(line.Substring(line.IndexOf(':') + 1).Trim()));
                    }
                }
                return result.ToArray();
            }
            // On Windows each subkey of CentralProcessor is one processor, and Convert.ToString
            // turns a missing ProcessorNameString into an empty name.
            using (RegistryKey cpus = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor"))
            {
                foreach (string id in cpus.GetSubKeyNames())
                {
                    using (RegistryKey cpu = cpus.OpenSubKey(id))
                    {
                        result.Add(new CpuInfo(Convert.ToString(cpu.GetValue("ProcessorNameString")).Trim()));
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Physical memory size in bytes.
        /// </summary>
        public static long GetPhysicalMemorySize()
        {
            if (IsUnix)
            {
                foreach (string line in File.ReadAllLines("/proc/meminfo"))
                {
                    if (line.StartsWith("MemTotal:"))
                    {
                        // "MemTotal:" is nine characters and the first word after it is the size
                        // in kB, so "MemTotal:   16318644 kB" gives 16318644 * 1024 = 16710291456
                        // bytes.
                        return long.Parse(line.Substring(9).Trim().Split(' ')[0]) * 1024;
                    }
                }
                // A meminfo without a MemTotal line yields 0.
                return 0;
            }
            MEMORYSTATUSEX status = new MEMORYSTATUSEX();
            // Two uints and seven ulongs make 64 bytes, the value the API expects in dwLength.
            status.dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            GlobalMemoryStatusEx(ref status);
            return (long)status.ullTotalPhys;
        }
    }
}
