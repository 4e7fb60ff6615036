/*
 * Reads the baseboard serial number through a WMI query on Win32_BaseBoard and returns it as a
 * string, or an empty string if nothing is found.
 */
using System;
using System.Management;
namespace Peltania.Electronics
{
    public class HardwareInfo
    {
        private string motherboardId;

        public string MotherboardId
        {
            get
            {
                this.motherboardId = "";
                try
                {
                    var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");
                    var collection = searcher.Get();
                    foreach (var o in collection)
                    {
                        var wmi = (ManagementObject)o;
                        // With several boards reported, the last serial read wins.
                        this.motherboardId = wmi["SerialNumber"].ToString();
                       
                    }
                    return this.motherboardId;
                }
                catch (Exception)
                {
                    // On any WMI failure the value read so far is returned, which is empty unless
                    // a board was already read.
                    return this.motherboardId;
                }
            }
        }
    }
}
