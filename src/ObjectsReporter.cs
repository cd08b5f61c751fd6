/*
 * Holds one collector for each kind of system information, creates them all in the constructor,
 * and exposes each through a read-only property. Clear and CollectInformation pass the call to
 * every collector in the same fixed order, with modules first and the device driver scan last. The
 * fields are assigned only in the constructor, so references taken from the properties stay valid
 * across Clear and collection runs.
 */
namespace Reporter
{
    public class ObjectsReporter
    {
        private ModulesList modules;
        private COMObjectsList comObjects;
        private OSInformation osInfo;
        private FrameworksList frameworks;
        private ProcessorInformation processorInfo;
        private DiScoDriverInformation discoInfo;

        public ObjectsReporter()
        {
            modules = new ModulesList();
            comObjects = new COMObjectsList();
            osInfo = new OSInformation();
            frameworks = new FrameworksList();
            processorInfo = new ProcessorInformation();
            discoInfo = new DiScoDriverInformation();
        }

        public ModulesList Modules
        {
            get
            {
                return modules;
            }
        }

        public COMObjectsList COMObjects
        {
            get
            {
                return comObjects;
            }
        }

        public OSInformation OSInfo
        {
            get
            {
                return osInfo;
            }
        }

        public FrameworksList Frameworks
        {
            get
            {
                return frameworks;
            }
        }

        public ProcessorInformation ProcessorInfo
        {
            get
            {
                return processorInfo;
            }
        }

        public DiScoDriverInformation DiScoInfo
        {
            get
            {
                return discoInfo;
            }
        }

        /// <summary>
        /// Calls Clear on every collector. For DiScoInfo this drops the devices an earlier run
        /// added, which its CollectInformation would otherwise keep and add to.
        /// </summary>
        public void Clear()
        {
            Modules.Clear();
            COMObjects.Clear();
            OSInfo.Clear();
            Frameworks.Clear();
            ProcessorInfo.Clear();
            DiScoInfo.Clear();
        }

        /// <summary>
        /// The bool results of the collectors are ignored, so failures are seen only through each
        /// collector's own state, such as DiScoInfo.Details.
        /// </summary>
        public void CollectInformation()
        {
            // Modules and COMObjects collect only for entries already added to them, so those
            // lists must be filled before this call.
            Modules.CollectInformation();
            COMObjects.CollectInformation();
            OSInfo.CollectInformation();
            Frameworks.CollectInformation();
            ProcessorInfo.CollectInformation();
            DiScoInfo.CollectInformation();
        }

        public void LoadFromXML()
        {
        }

        public void ExportToXML()
        {
        }
    }
}
