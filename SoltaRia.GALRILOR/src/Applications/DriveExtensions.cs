/*
 * Reads a drive's volume serial number through the Win32 GetVolumeInformation call and returns it
 * as a decimal string, or an empty string when the drive is not ready or an exception is thrown,
 * which is logged.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace SoltaRia.GALRILOR.Applications
{
    public static class DriveExtensions
    {
        [DllImport("kernel32.dll")]
        public static extern long GetVolumeInformation(
    string pathName,
    StringBuilder volumeNameBuffer,
    uint volumeNameSize,
    ref uint volumeSerialNumber,
    ref uint maximumComponentLength,
    ref uint fileSystemFlags,
    StringBuilder fileSystemNameBuffer,
    uint fileSystemNameSize);

        public static string GetSerial(this DriveInfo drive)
        {
            try
            {
                if (!drive.IsReady) return string.Empty;

                uint serialNum = 0;

                uint maxCompLength = 0;

                StringBuilder volLabel = new StringBuilder(256); // Label
                uint volFlags = 0;
                StringBuilder fsName = new StringBuilder(256); // File System Name

                // Both buffers pass their 256-character capacity as their size; only the serial is
                // kept, formatted as an unsigned decimal number.
                GetVolumeInformation(drive.Name, volLabel, (uint)volLabel.Capacity, ref serialNum, ref maxCompLength, ref volFlags, fsName, (uint)fsName.Capacity);
                return serialNum.ToString();
            }
            catch (System.Exception e)
            {
                Log.Logger.Error(e);
            }
            return string.Empty;
        }

    }
}
