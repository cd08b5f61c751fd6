/*
 * Reads processor properties from WMI Win32_Processor. As with the operating system snapshot,
 * CollectInformation clears everything and then copies each returned instance over the same
 * fields. On a machine with several processor instances only the last one's values remain.
 */
using System;
using System.Management;

namespace Reporter
{
    public class ProcessorInformation
    {
        public string Caption { get; set; }

        public string Manufacturer { get; set; }

        public string Name { get; set; }
       
        /// <summary>
        /// Holds the count reported by the last processor instance read, not a total across
        /// sockets; it stays 0 if missing or if the cast fails.
        /// </summary>
        public uint NumberOfCores { get; set; }

        public string SocketDesignation { get; set; }

        public string Status { get; set; }


        public ProcessorInformation() { }

        public bool CollectInformation()
        {
            // Clearing first keeps values from an earlier run from surviving when WMI omits a
            // property.
            Clear();

            ManagementObjectSearcher wmiProc = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");
            if (wmiProc == null)
            {
                return false;
            }

            ManagementObjectCollection wmiProcCollection = wmiProc.Get();
            if (wmiProcCollection == null)
            {
                return false;
            }

            // Each iteration overwrites the fields, so the loop's result is the last instance
            // returned.
            foreach (ManagementObject wmiObj in wmiProcCollection)
            {
                if (wmiObj["Caption"] != null) { Caption = wmiObj["Caption"].ToString(); }
                if (wmiObj["Manufacturer"] != null) { Manufacturer = wmiObj["Manufacturer"].ToString(); }
                if (wmiObj["Name"] != null) { Name = wmiObj["Name"].ToString(); }

                if (wmiObj["NumberOfCores"] != null) 
                {
                    try
                    {
                        // Only InvalidCastException is swallowed; other Convert failures propagate
                        // to the caller.
                        NumberOfCores = Convert.ToUInt32(wmiObj["NumberOfCores"]);
                    }
                    catch (InvalidCastException) { }
                }

                if (wmiObj["SocketDesignation"] != null) { SocketDesignation = wmiObj["SocketDesignation"].ToString(); }
                if (wmiObj["Status"] != null) { Status = wmiObj["Status"].ToString(); }
                wmiObj.Dispose();
            }
            wmiProcCollection.Dispose();
            wmiProc.Dispose();

            return true;
        }

        /// <summary>
        /// Strings become empty and the core count 0, the same values a missing WMI property
        /// leaves.
        /// </summary>
        public void Clear()
        {
            Caption = String.Empty;
            Manufacturer = String.Empty;
            Name = String.Empty;
            NumberOfCores = 0;
            SocketDesignation = String.Empty;
            Status = String.Empty;
        }
    }
}
