namespace Reporter
{
    /// <summary>
    /// Base description for Drive Level adapters
    /// </summary>
    public class DiScoDevice
    {
        /// <summary>
        /// Adapter Device Name (ID)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Adapter GUID
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// Actual firmware version
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Every text field starts empty rather than null, so the report never gets a null value.
        /// </summary>
        public DiScoDevice() : this("", "", "") { }

        public DiScoDevice(string name, string guid, string firmwareVersion)
        {
            this.Name = name;
            this.GUID = guid;
            this.FirmwareVersion = firmwareVersion;
        }
    }
}
