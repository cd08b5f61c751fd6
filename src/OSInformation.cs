/*
 * Takes a snapshot of operating system properties from WMI Win32_OperatingSystem.
 * CollectInformation clears every field and then copies values from each returned instance; a
 * later instance would overwrite an earlier one. String properties are copied with ToString.
 * Numeric ones go through Convert, and a failed cast there is swallowed and leaves the cleared
 * zero. The method returns true once the query has been enumerated, whether or not any instance
 * came back.
 */
using System;
using System.Management;

namespace Reporter
{
    public class OSInformation
    {
        public string BuildType { get; set; }

        public string Caption { get; set; }

        public string CodeSet { get; set; }

        public string CountryCode { get; set; }

        public string CSDVersion { get; set; }

        public string Manufacturer { get; set; }

        /// <summary>
        /// Stays 0 when WMI omits the value or the conversion throws InvalidCastException.
        /// </summary>
        public uint OSLanguage { get; set; }

        public ulong TotalSwapSpaceSize { get; set; }

        public ulong TotalVirtualMemorySize { get; set; }

        public ulong TotalVisibleMemorySize { get; set; }

        public string Version { get; set; }

        public OSInformation() { }

        public bool CollectInformation()
        {
            // Clearing first means a property absent from the WMI result ends as empty or 0
            // instead of a stale value from an earlier run.
            Clear();

            ManagementObjectSearcher wmiOS = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
            if (wmiOS == null)
            {
                return false;
            }

            ManagementObjectCollection wmiOSCollection = wmiOS.Get();
            if (wmiOSCollection == null)
            {
                return false;
            }

            // The query normally yields one instance; if there were several, the fields would hold
            // the values of the last one.
            foreach (ManagementObject wmiObj in wmiOSCollection)
            {
                if (wmiObj["BuildType"] != null) { BuildType = wmiObj["BuildType"].ToString(); }
                if (wmiObj["Caption"] != null) { Caption = wmiObj["Caption"].ToString(); }
                if (wmiObj["CodeSet"] != null) { CodeSet = wmiObj["CodeSet"].ToString(); }
                if (wmiObj["CountryCode"] != null) { CountryCode = wmiObj["CountryCode"].ToString(); }
                if (wmiObj["CSDVersion"] != null) { CSDVersion = wmiObj["CSDVersion"].ToString(); }
                if (wmiObj["Manufacturer"] != null) { Manufacturer = wmiObj["Manufacturer"].ToString(); }

                if (wmiObj["OSLanguage"] != null)
                {
                    try
                    {
                        // Convert accepts a boxed number or a numeric string. Only
                        // InvalidCastException is caught, so FormatException or OverflowException
                        // would propagate to the caller.
                        OSLanguage = Convert.ToUInt32(wmiObj["OSLanguage"]);
                    }
                    catch (InvalidCastException) { }
                }

                if (wmiObj["TotalSwapSpaceSize"] != null)
                {
                    try
                    {
                        TotalSwapSpaceSize = Convert.ToUInt64(wmiObj["TotalSwapSpaceSize"]);
                    }
                    catch (InvalidCastException) { }
                }

                if (wmiObj["TotalVirtualMemorySize"] != null)
                {
                    try
                    {
                        TotalVirtualMemorySize = Convert.ToUInt64(wmiObj["TotalVirtualMemorySize"]);
                    }
                    catch (InvalidCastException) { }
                }

                if (wmiObj["TotalVisibleMemorySize"] != null)
                {
                    try
                    {
                        TotalVisibleMemorySize = Convert.ToUInt64(wmiObj["TotalVisibleMemorySize"]);
                    }
                    catch (InvalidCastException) { }
                }

                if (wmiObj["Version"] != null) { Version = wmiObj["Version"].ToString(); }
                // Each WMI object is disposed after its values are copied; the searcher and
                // collection are disposed after the loop.
                wmiObj.Dispose();
            }
            wmiOSCollection.Dispose();
            wmiOS.Dispose();

            return true;
        }

        /// <summary>
        /// Resets strings to empty and numbers to 0, matching the values a missing WMI property
        /// leaves after CollectInformation.
        /// </summary>
        public void Clear()
        {
            BuildType = String.Empty;
            Caption = String.Empty;
            CodeSet = String.Empty;
            CountryCode = String.Empty;
            CSDVersion = String.Empty;
            Manufacturer = String.Empty;
            OSLanguage = 0;
            TotalSwapSpaceSize = 0;
            TotalVirtualMemorySize = 0;
            TotalVisibleMemorySize = 0;
            Version = String.Empty;
        }
    }
}
