using System;
using System.Management;

namespace WinControls
{
    /// <summary>
    /// 通过WMI获取U盘序列号
    /// </summary>
    public class USBSerialNumber
    {
        /// <summary>
        /// Returns the serial number of the USB disk that holds the drive ("E:"), taken from its
        /// PNPDeviceID (USBSTOR\DISK&amp;VEN_...\SERIAL&amp;0); "" for a drive on any other disk.
        /// </summary>
        public string getSerialNumberFromDriveLetter(string driveLetter)
        {
            foreach (ManagementObject link in new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition").Get())
            {
                // Dependent ends with Win32_LogicalDisk.DeviceID="E:", Antecedent with
                // Win32_DiskPartition.DeviceID="Disk #1, Partition #0".
                if (!link["Dependent"].ToString().EndsWith("DeviceID=\"" + driveLetter + "\"", StringComparison.OrdinalIgnoreCase))
                    continue;
                string partition = link["Antecedent"].ToString();
                int start = partition.IndexOf("Disk #") + "Disk #".Length;
                string diskIndex = partition.Substring(start, partition.IndexOf(',', start) - start);
                foreach (ManagementObject disk in new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive").Get())
                {
                    if (disk["Index"].ToString() == diskIndex && "USB".Equals(disk["InterfaceType"]))
                    {
                        string pnpDeviceId = disk["PNPDeviceID"].ToString();
                        return pnpDeviceId.Substring(pnpDeviceId.LastIndexOf('\\') + 1).Split('&')[0];
                    }
                }
            }
            return "";
        }
    }
}
