/*
 * Decides whether a COM class with a given CLSID is registered and, if it is, inspects the file of
 * its in-process server. CollectInformation first asks WMI for the Win32_ClassicCOMClassSetting
 * instance with that CLSID. If that lookup throws ManagementException, it falls back to
 * HKEY_CLASSES_ROOT\CLSID and then to the Wow6432Node branch. Status starts as the not-registered
 * text and changes to the registered text once either source finds the class. The owned Module
 * takes the InprocServer32 path as its Name and runs its own CollectInformation, and Details
 * passes the Module's text through.
 */
using System;
using Microsoft.Win32;
using System.Management;

namespace Reporter
{
    public class COMObject
    {
        public Module ExecutableModule
        {
            get { return executableModule; }
            set { executableModule = value; }
        }
        
        /// <summary>
        /// Both constructors create a Module, so this stays non-null unless a caller assigns null
        /// through the public setter.
        /// </summary>
        private Module executableModule;
        
        public string CLSID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Status { get; set; }

        public string TypeLibraryID { get; set; }
        
        /// <summary>
        /// Status, Description and TypeLibraryID stay null until CollectInformation or Clear
        /// assigns them.
        /// </summary>
        public COMObject()
            : this("", "")
        {  }

        public COMObject(string name, string clsID)
        {
            this.Name = name;
            this.CLSID = clsID;
            this.ExecutableModule = new Module();
        }

        /// <summary>
        /// The result reports whether the lookup ran without error, not whether the class exists. A
        /// class absent from WMI and both registry branches still returns true, so callers must
        /// read Status for registration.
        /// </summary>
        public bool CollectInformation()
        {
            // This is set before any lookup, so every early return leaves the not-registered
            // status unless a source has found the class.
            Status = "Незарегистрирован";

            // The CLSID is placed inside quotes in the WMI object path, so it is passed in the
            // braced form the constructor callers use.
            using (ManagementObject wmiCOMObject = new ManagementObject("Win32_ClassicCOMClassSetting.ComponentID=\"" + CLSID + "\""))
            {
                if (wmiCOMObject == null)
                {
                    return false;
                }

                try
                {
                    // Get binds the object and throws ManagementException when no instance has
                    // this CLSID; only that exception type switches to the registry path.
                    wmiCOMObject.Get();
                }
                catch (ManagementException)
                {
                    RegistryKey rootKey = null;

                    try
                    {
                        rootKey = Registry.ClassesRoot.OpenSubKey("CLSID\\" + CLSID);

                        if (rootKey == null)
                        {
                            //Попытка чтения в 32-битном разделе реестра
                            rootKey = Registry.ClassesRoot.OpenSubKey("Wow6432Node\\CLSID\\" + CLSID);
                            
                            // The class is in neither registry branch, so the method reports
                            // success and Status keeps the not-registered text.
                            if (rootKey == null)
                            {
                                return true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }

                    // The registry path fills only Status and the module, so Description and
                    // TypeLibraryID keep whatever values they already held.
                    Status = "Зарегистрирован";


                    RegistryKey inprocKey = null;
                    try
                    {
                        inprocKey = rootKey.OpenSubKey("InprocServer32");
                        if (inprocKey != null)
                        {
                            // GetValue("") reads the key's default value, which this code takes as
                            // the server file path.
                            object moduleName = inprocKey.GetValue("");
                            inprocKey.Close();
                            // The Module's own success flag is not checked here; a failed file
                            // read shows up later as the Module's not-collected Details text.
                            ExecutableModule.Name = moduleName.ToString();
                            ExecutableModule.CollectInformation();
                        }
                        rootKey.Close();
                    }
                    catch (Exception)
                    {
                        rootKey.Close();
                        return false;
                    }

                    return true;
                }

                Status = "Зарегистрирован";
                if (wmiCOMObject["Description"] != null)
                {
                    Description = wmiCOMObject["Description"].ToString();
                }

                if (wmiCOMObject["TypeLibraryId"] != null)
                {
                    TypeLibraryID = wmiCOMObject["TypeLibraryId"].ToString();
                }

                if (ExecutableModule == null)
                {
                    return false;
                }

                // When a class has no InprocServer32 value, the Module keeps an empty Name and
                // Details later returns its not-collected message.
                if (wmiCOMObject["InprocServer32"] != null)
                {
                    ExecutableModule.Name = wmiCOMObject["InprocServer32"].ToString();
                    ExecutableModule.CollectInformation();
                }
            }

            return true;
        }

        public string Details
        {
            get 
            {
                if (ExecutableModule == null)
                {
                    return "";
                }

                return ExecutableModule.Details; 
            }
        }

        /// <summary>
        /// The Module object is reset in place rather than replaced, so ExecutableModule stays
        /// non-null after Clear.
        /// </summary>
        public void Clear()
        {
            if (ExecutableModule != null)
            {
                ExecutableModule.Clear();
            }

            Name = String.Empty;
            Description = String.Empty;
            CLSID = String.Empty;
            Status = String.Empty;
            TypeLibraryID = String.Empty;
        }
    }
}
