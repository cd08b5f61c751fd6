/*
 * Loads SiUSBXp.dll from the Windows system directory, reads the driver and DLL versions through
 * its exported functions, and lists attached devices with a name, GUID and firmware version for
 * each. CollectInformation binds every export it needs through GetProcAddress and the delegate
 * types below before it enumerates any device. A missing export or a failed call stops it with
 * false and a message in Details. The read and write delegates are kept in fields so WriteData and
 * ReadData can use them for the exchange with each device. Results build up in devices until Clear
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace Reporter
{
    public class DiScoDriverInformation
    {
        #region Delegates

        /// <summary>
        /// Each delegate matches one export called with the stdcall convention. A return of 0 is
        /// treated as success everywhere below, and the ref parameters receive the outputs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Int32 GetDriverVersion(ref UInt32 hv, ref UInt32 lv);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Int32 GetDLLVersion(ref UInt32 hv, ref UInt32 lv);
        
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Int32 GetNumDevices(ref UInt32 dn);
        
        /// <summary>
        /// The native call fills lpBuffer up to the capacity the caller gives it; op is passed as 0
        /// below.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Int32 GetProductString(UInt32 dn, StringBuilder lpBuffer, UInt32 op);
        
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Int32 DeviceOpen(UInt32 dn, ref UInt32 handle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Int32 DeviceClose(UInt32 handle);

        /// <summary>
        /// Both move nb bytes through lpBuffer and report the count actually moved in nbr; ov is
        /// always passed as 0 here.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Int32 DeviceRead(UInt32 handle, Byte[] lpBuffer, int nb, ref int nbr, int ov);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Int32 DeviceWrite(UInt32 handle, Byte[] lpBuffer, int nb, ref int nbr, int ov);

        #endregion // Delegates

        #region Imports

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr GetModuleHandle(string moduleName);
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);
        /// <summary>
        /// ExactSpelling with ANSI means the export names below are looked up exactly as written.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        #endregion // Imports

        #region Internal delegates

        /// <summary>
        /// Null until CollectInformation binds them; before that, WriteData returns false and
        /// ReadData returns null.
        /// </summary>
        private DeviceRead deviceRead;
        private DeviceWrite deviceWrite;

        #endregion //  Internal delegates
        
        #region Properties

        /// <summary>
        /// Not cleared at the start of CollectInformation, so a second run appends the same devices
        /// again unless Clear is called first.
        /// </summary>
        protected List<DiScoDevice> devices;

        public string DriverVersion { get; set; }
        public string DLLVersion { get; set; }
        public string Details { get; set; }

        #endregion //  Properties

        #region ctor

        /// <summary>
        /// Starts with an empty device list and empty strings, the same state that Clear restores.
        /// </summary>
        public DiScoDriverInformation()
        {
            devices = new List<DiScoDevice>();
            DriverVersion = String.Empty;
            DLLVersion = String.Empty;
            Details = String.Empty;
        }

        #endregion //  ctor

        #region Methods

        /// <summary>
        /// Returns true once the device count has been read, even when some devices fail to open or
        /// answer. DriverVersion and DLLVersion may already be set when a later step returns false.
        /// </summary>
        public Boolean CollectInformation()
        {
            // Only the system directory is searched; a missing file sets Details and returns false
            // before anything is loaded.
            String filepath = String.Format("{0}\\SiUSBXp.dll", Environment.SystemDirectory);
            if (!File.Exists(filepath))
            {
                Details = String.Format("Файл {0} не найден", filepath);
                return false;
            }

            // 1. load module

            IntPtr handle = LoadLibrary(filepath);
            if (IntPtr.Zero == handle)
            {
                Details = String.Format("Модуль {0} не загружен", filepath);
                return false;
            }

            // 2. get driver version

            IntPtr pfun = GetProcAddress(handle, "SI_GetDriverVersion");
            if (IntPtr.Zero == pfun)
            {
                Details = String.Format("Сбой при обращении к модулю {0} (SI_GetDriverVersion)", filepath);
                return false;
            }

            GetDriverVersion driverVersion = (GetDriverVersion)Marshal.GetDelegateForFunctionPointer(pfun, typeof(GetDriverVersion));
            UInt32 hv = 0, lv = 0;
            Int32 result = driverVersion(ref hv, ref lv);
            if (0 != result)
            {
                Details = String.Format("Сбой при обращении к модулю {0} (GetDriverVersion)", filepath);
                return false;
            }

            DriverVersion = String.Format("{0}.{1}.{2}.{3}", ((hv >> 0x10) & 0xFFFF), ((hv >> 0x00) & 0xFFFF),
                                                                ((lv >> 0x10) & 0xFFFF), ((lv >> 0x00) & 0xFFFF));

            // 3. get dll version

            pfun = GetProcAddress(handle, "SI_GetDLLVersion");
            if (IntPtr.Zero == pfun)
            {
                Details = String.Format("Сбой при обращении к модулю {0} (SI_GetDLLVersion)", filepath);
                return false;
            }

            GetDLLVersion dllVersion = (GetDLLVersion)Marshal.GetDelegateForFunctionPointer(pfun, typeof(GetDLLVersion));
            hv = 0;
            lv = 0;
            result = dllVersion(ref hv, ref lv);
            if (0 != result)
            {
                Details = String.Format("Сбой при обращении к модулю {0} (GetDLLVersion)", filepath);
                return false;
            }

            // Uses the same split as the driver version, applied to the values the DLL reports for
            // itself.
            DLLVersion = String.Format("{0}.{1}.{2}.{3}", ((hv >> 0x10) & 0xFFFF), ((hv >> 0x00) & 0xFFFF),
                                                                ((lv >> 0x10) & 0xFFFF), ((lv >> 0x00) & 0xFFFF));

            // 4. get number of devices

            pfun = GetProcAddress(handle, "SI_GetNumDevices");
            if (IntPtr.Zero == pfun)
            {
                Details = String.Format("Сбой при обращении к модулю {0} (SI_GetNumDevices)", filepath);
                return false;
            }

            // Bound here but not called until every export below has also been found.
            GetNumDevices numDevices = (GetNumDevices)Marshal.GetDelegateForFunctionPointer(pfun, typeof(GetNumDevices));

            // 5. get product string

            pfun = GetProcAddress(handle, "SI_GetProductString");
            if (IntPtr.Zero == pfun)
            {
                Details = String.Format("Сбой при обращении к модулю {0} (SI_GetProductString)", filepath);
                return false;
            }

            GetProductString productString = (GetProductString)Marshal.GetDelegateForFunctionPointer(pfun, typeof(GetProductString));

            // 6. open device

            pfun = GetProcAddress(handle, "SI_Open");
            if (IntPtr.Zero == pfun)
            {
                Details = String.Format("Сбой при обращении к модулю {0} (SI_Open)", filepath);
                return false;
            }

            DeviceOpen devOpen = (DeviceOpen)Marshal.GetDelegateForFunctionPointer(pfun, typeof(DeviceOpen));

            // 7. close device

            pfun = GetProcAddress(handle, "SI_Close");
            if (IntPtr.Zero == pfun)
            {
                Details = String.Format("Сбой при обращении к модулю {0} (SI_Close)", filepath);
                return false;
            }

            DeviceClose devClose = (DeviceClose)Marshal.GetDelegateForFunctionPointer(pfun, typeof(DeviceClose));

            // 8. device read

            pfun = GetProcAddress(handle, "SI_Read");
            if (IntPtr.Zero == pfun)
            {
                Details = String.Format("Сбой при обращении к модулю {0} (SI_Read)", filepath);
                return false;
            }

            // Kept in a field rather than a local because WriteData and ReadData call it for each
            // device.
            deviceRead = (DeviceRead)Marshal.GetDelegateForFunctionPointer(pfun, typeof(DeviceRead));

            // 9. device write

            pfun = GetProcAddress(handle, "SI_Write");
            if (IntPtr.Zero == pfun)
            {
                Details = String.Format("Сбой при обращении к модулю {0} (SI_Write)", filepath);
                return false;
            }

            deviceWrite = (DeviceWrite)Marshal.GetDelegateForFunctionPointer(pfun, typeof(DeviceWrite));

            // 4. get number of devices

            UInt32 deviceCount = 0;
            // On 0, Details reports the count. Any code other than 0 or 0xFF sets an error message
            // and returns false with no devices added.
            result = numDevices(ref deviceCount);
            // 0xFF is not a failure. It reports zero devices and still returns true; deviceCount is
            // used as left by the call.
            switch (result)
            {
                case 0x00:  // SI_SUCCESS                   
                    Details = String.Format("Подключенных устройств: {0}", deviceCount);
                    break;

                case 0xFF:  // SI_DEVICE_NOT_FOUND
                    Details = String.Format("Подключенных устройств не обнаружено");
                    break;

                default:
                    Details = String.Format("Сбой при обращении к модулю {0} (GetNumDevices)", filepath);
                    return false;
            }

            // Device indices run from 0 to deviceCount - 1; each index is queried, opened and
            // closed on its own.
            for (UInt32 dn = 0; dn < deviceCount; dn++)
            {
                // The driver writes up to 256 characters, with the ending zero, into the buffer.
                StringBuilder sb = new StringBuilder(256);
                // Name gets "?" when the product string call fails. GUID and firmware get "?" when
                // the device cannot be opened, and "-" when its reply cannot be read.
                DiScoDevice device = new DiScoDevice();
                
                // product name

                UInt32 option = 0;
                result = productString(dn, sb, option);
                if (0 != result)
                {
                    device.Name = "?";
                }
                else
                {
                    String caption = String.Empty;
                    // The tests run in this order and the first substring found wins, so a string
                    // holding both "dfull" and "smusb" is named by "dfull". The raw product string
                    // is kept in parentheses either way.
                    if (-1 < sb.ToString().IndexOf("dfull"))
                        caption = "Осциллограф DiSco";
                    else if (-1 < sb.ToString().IndexOf("dltde"))
                        caption = "Осциллограф ВМ8020";
                    else if (-1 < sb.ToString().IndexOf("dsco2"))
                        caption = "Осциллограф DiSco2";
                    else if (-1 < sb.ToString().IndexOf("smusb"))
                        caption = "ScanMasterUSB";
                    else if (-1 < sb.ToString().IndexOf("smust"))
                        caption = "ScanMasterUSB модифицированный";
                    else if (-1 < sb.ToString().IndexOf("mmkey"))
                        caption = "Ключ MMKey";
                    else
                        caption = "Неопознанное устройство";
                    // A leading '~' marks a device in firmware-update mode.
                    if (!sb.ToString().StartsWith("~"))
                        device.Name = String.Format("{0} ({1})", caption, sb);
                    else
                        device.Name = String.Format("{0} в режиме обновления прошивки ({1})", caption, sb);                    
                }
                
                // open device

                UInt32 deviceHandle = 0;
                // A device that fails to open gets "?" for GUID and firmware; every device is added
                // to devices, opened or not.
                result = devOpen(dn, ref deviceHandle);
                if (0 != result)
                {
                    device.GUID = "?";
                    device.FirmwareVersion = "?";
                }
                else
                {
                    Byte[] buffer;
                    // The seven command bytes are sent first, and the 16-byte reply is read only
                    // if all seven were written. If the write fails, GUID is not assigned here.
                    if (WriteData(deviceHandle, new Byte[] { 0x25, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }))
                    {
                        buffer = ReadData(deviceHandle, 16);
                        if (null != buffer)
                        {
                            // Guid(byte[]) needs exactly 16 bytes. ReadData returns a buffer only
                            // when all 16 arrived, so this never gets a short array.
                            Guid guid = new Guid(buffer);
                            device.GUID = guid.ToString();
                        }
                        else
                            device.GUID = "-";
                        buffer = ReadData(deviceHandle, 16);
                    }

                    // This command runs even when the first write failed, because its check is
                    // separate.
                    if (WriteData(deviceHandle, new Byte[] { 0x0A, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }))
                    {
                        // The five reply bytes are printed as decimals: {2, 7, 15, 3, 21} gives
                        // "2.7 (15/3/21)".
                        buffer = ReadData(deviceHandle, 5);
                        if (null != buffer)
                            device.FirmwareVersion = String.Format("{0}.{1} ({2}/{3}/{4})", buffer[0], buffer[1],
                                                                                            buffer[2], buffer[3], buffer[4]);
                        else
                            device.FirmwareVersion = "-";
                    }

                    // close device
                    
                    result = devClose(deviceHandle);
                }                
                devices.Add(device);
            }

            return true;
        }

        /// <summary>
        /// Succeeds only when the export is bound, the call returns 0 and every byte of data was
        /// written; a partial write counts as failure.
        /// </summary>
        private Boolean WriteData(UInt32 handle, Byte[] data)
        {
            if (null == data)
                return false;
            if (null == deviceWrite)
                return false;

            int nw = 0;
            int ov = 0;
            int result = deviceWrite(handle, data, data.Length, ref nw, ov);
            if (0 != result)
                return false;
            else if (nw != data.Length)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Returns a new array of exactly count bytes, or null when the export is unbound, the call
        /// fails or fewer than count bytes arrived. Callers never see a partly filled buffer.
        /// </summary>
        private Byte[] ReadData(UInt32 handle, Int32 count)
        {
            if (null == deviceRead)
                return null;
            int nr = 0;
            int ov = 0;
            Byte[] buffer = new Byte[count];
            int result = deviceRead(handle, buffer, count, ref nr, ov);
            if (0 != result)
                return null;
            else if (count != nr)
                return null;
            else
                return buffer;
        }

        /// <summary>
        /// Returns the live list, not a copy; callers that change it change this object's results.
        /// </summary>
        public List<DiScoDevice> Devices
        {
            get
            {
                return devices;
            }
        }        
        
        /// <summary>
        /// Resets to the constructor's state. It is needed before a repeat CollectInformation, or
        /// the devices are listed twice.
        /// </summary>
        public void Clear()
        {
            if (null != devices)
                devices.Clear();
            DriverVersion = String.Empty;
            DLLVersion = String.Empty;
            Details = String.Empty;
        }

        #endregion // Methods
    }
}
