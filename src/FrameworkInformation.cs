/*
 * Lists installed .NET Framework products by running a WMI query on Win32_Product for names
 * beginning with "Microsoft .NET Framework". FrameworksList.CollectInformation creates one
 * FrameworkInformation per matching product, copies five string properties into it and appends it
 * to the list that Frameworks exposes. Collecting does not empty the list first, so repeated calls
 * add duplicates unless Clear runs in between.
 */
using System;
using System.Management;
using System.Collections.Generic;

namespace Reporter
{
    public class FrameworkInformation
    {
        public string Name { get; set; }

        public string Caption { get; set; }

        public string Description { get; set; }

        public string Version { get; set; }

        public string Vendor { get; set; }

        /// <summary>
        /// All properties stay null until set; Clear sets them to empty strings.
        /// </summary>
        public FrameworkInformation() { }

        public void Clear()
        {
            Name = String.Empty;
            Caption = String.Empty;
            Description = String.Empty;
            Version = String.Empty;
            Vendor = String.Empty;
        }
    }

    public class FrameworksList
    {
        /// <summary>
        /// The constructor creates this list and the class never replaces it, so Frameworks returns
        /// the same list object for the instance's lifetime.
        /// </summary>
        protected List<FrameworkInformation> frameworks;

        public FrameworksList()
        {
            frameworks = new List<FrameworkInformation>();
        }

        public bool CollectInformation()
        {
            // In WQL, % is the wildcard, so any product name starting with the quoted prefix
            // matches.
            ManagementObjectSearcher wmiFrameworks = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Product WHERE Name LIKE \"Microsoft .NET Framework%\"");
            if (wmiFrameworks == null)
            {
                return false;
            }

            ManagementObjectCollection wmiFrameworksCollection = wmiFrameworks.Get();
            if (wmiFrameworksCollection == null)
            {
                return false;
            }

            FrameworkInformation frameworkInfo;

            foreach (ManagementObject wmiFramework in wmiFrameworksCollection)
            {
                frameworkInfo = new FrameworkInformation();

                // A property missing from the WMI result leaves the matching field null, not
                // empty.
                if (wmiFramework["Name"] != null) { frameworkInfo.Name = wmiFramework["Name"].ToString(); }
                if (wmiFramework["Caption"] != null) { frameworkInfo.Caption = wmiFramework["Caption"].ToString(); }
                if (wmiFramework["Description"] != null) { frameworkInfo.Description = wmiFramework["Description"].ToString(); }
                if (wmiFramework["Version"] != null) { frameworkInfo.Version = wmiFramework["Version"].ToString(); }
                if (wmiFramework["Vendor"] != null) { frameworkInfo.Vendor = wmiFramework["Vendor"].ToString(); }
                // Each WMI object is disposed once its values have been copied, since only the
                // copied strings are kept.
                wmiFramework.Dispose();

                if (Frameworks != null)
                {
                    Frameworks.Add(frameworkInfo);
                }
            }
            wmiFrameworksCollection.Dispose();
            wmiFrameworks.Dispose();
            return true;
        }

        public List<FrameworkInformation> Frameworks 
        { 
            get { return frameworks; } 
        }

        /// <summary>
        /// The list is emptied in place, so any holder of the same list, such as a bound report
        /// source, also sees it empty.
        /// </summary>
        public void Clear()
        {
            if (Frameworks != null)
            {
                Frameworks.Clear();
            }
        }
    }

}
