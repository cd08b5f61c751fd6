using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Reporter;
using Xunit;

namespace Reporter.Tests
{
    public class CollectorsTests
    {
        [Fact]
        public void OSInformationGivesThisMachine()
        {
            // /proc/meminfo reports MemTotal in kB, so the collector is expected to report the
            // same number in the same unit.
            string memTotal = File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
            OSInformation os = new OSInformation();

            Assert.True(os.CollectInformation());
            Assert.NotEmpty(os.Caption);
            // Splitting on spaces and dropping empties leaves the label, the number and the unit,
            // so "MemTotal:   16318412 kB" gives index 1 = 16318412.
            Assert.Equal(UInt64.Parse(memTotal.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]), os.TotalVisibleMemorySize);
        }

        [Fact]
        public void ProcessorInformationGivesNameAndCores()
        {
            ProcessorInformation processor = new ProcessorInformation();

            Assert.True(processor.CollectInformation());
            Assert.NotEmpty(processor.Name);
            Assert.True(processor.NumberOfCores >= 1);
        }

        [Fact]
        public void COMObjectFindsRegistrationDirectOrThroughFallback()
        {
            string server = typeof(COMObject).Assembly.Location;
            // The CLSID is built in the braced, upper-case form, which is the same form the lookup
            // is given.
            string clsid = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            string wowClsid = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            try
            {
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey("CLSID\\" + clsid))
                {
                    key.SetValue("", "Тестовый объект");
                    key.CreateSubKey("InprocServer32").SetValue("", server);
                }
                // This CLSID exists only under Wow6432Node, so it can be found only through the
                // fallback, not the direct CLSID key.
                Registry.ClassesRoot.CreateSubKey("Wow6432Node\\CLSID\\" + wowClsid).CreateSubKey("InprocServer32").SetValue("", server);
                // A Module for the same server file gives the Details that a registered COM object
                // is expected to repeat.
                Module module = new Module(server);
                module.CollectInformation();

                COMObject registered = new COMObject("ScriptAPI", clsid);
                Assert.True(registered.CollectInformation());
                Assert.Equal("Зарегистрирован", registered.Status);
                Assert.Equal("Тестовый объект", registered.Description);
                Assert.Equal(module.Details, registered.Details);

                COMObject wow = new COMObject("PortAPI", wowClsid);
                Assert.True(wow.CollectInformation());
                Assert.Equal("Зарегистрирован", wow.Status);
                Assert.Equal(module.Details, wow.Details);
            }
            finally
            {
                // The false argument keeps cleanup from throwing when a key was never created
                // because setup failed part way.
                Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\" + clsid, false);
                Registry.ClassesRoot.DeleteSubKeyTree("Wow6432Node\\CLSID\\" + wowClsid, false);
            }

            // This GUID is never registered. CollectInformation still returns true, because "not
            // registered" is a result and not a failure.
            COMObject unknown = new COMObject("ClubKey", "{" + Guid.NewGuid() + "}");
            Assert.True(unknown.CollectInformation());
            Assert.Equal("Незарегистрирован", unknown.Status);
        }

        [Fact]
        public void ReporterListsInstalledFrameworksOnly()
        {
            const string uninstall = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";
            // The "B" format wraps the GUID in braces, like real Uninstall subkeys.
            string framework = Guid.NewGuid().ToString("B");
            string other = Guid.NewGuid().ToString("B");
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(uninstall + framework))
                {
                    // The GUID in the display name lets the test single out its own entry among
                    // frameworks really installed on the machine.
                    key.SetValue("DisplayName", "Microsoft .NET Framework 4.8 " + framework);
                    key.SetValue("DisplayVersion", "4.8.04084");
                    key.SetValue("Publisher", "Microsoft Corporation");
                }
                // An entry that is not a framework, which the list must leave out.
                Registry.LocalMachine.CreateSubKey(uninstall + other).SetValue("DisplayName", "Microsoft Visual C++ " + other);
                ObjectsReporter reporter = new ObjectsReporter();

                reporter.CollectInformation();
                FrameworkInformation found = Assert.Single(reporter.Frameworks.Frameworks, f => f.Name.Contains(framework));
                Assert.Equal("4.8.04084", found.Version);
                Assert.Equal("Microsoft Corporation", found.Vendor);
                Assert.DoesNotContain(reporter.Frameworks.Frameworks, f => f.Name.Contains(other));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(uninstall + framework, false);
                Registry.LocalMachine.DeleteSubKeyTree(uninstall + other, false);
            }
        }
    }
}
