using System;
using System.IO;
using Reporter;
using Xunit;

namespace Reporter.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void DetailsGiveVersionLengthAndCreationTime()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.Copy(typeof(Module).Assembly.Location, path, true);
                // A write time unlike the creation time tells which of the two Details shows.
                File.SetLastWriteTime(path, new DateTime(2031, 1, 2));
                FileInfo file = new FileInfo(path);
                Module module = new Module(path);

                Assert.True(module.CollectInformation());
                // Length and CreationTime are joined with a literal "\r\n", not
                // Environment.NewLine.
                Assert.Equal(module.FileVersionInformation + "Length:    " + file.Length + " bytes\r\nCreationTime:    " + file.CreationTime, module.Details);
                Assert.Contains("Reporter", module.Details);
                Assert.DoesNotContain("2031", module.Details);
            }
            finally
            {
                File.Delete(path);
            }

            // A missing file makes CollectInformation return false and sets Details to a fixed
            // text.
            Module missing = new Module(Path.Combine(Path.GetTempPath(), "missing", "mtexpr.exe"));
            Assert.False(missing.CollectInformation());
            Assert.Equal("Информация о модуле не получена", missing.Details);
        }

        [Fact]
        public void ListsFindAndRemoveByTheirRules()
        {
            ComponentsList<int> numbers = new ComponentsList<int>();
            numbers.Add(7);
            // Both the getter and the setter check the range, negative indexes included, and the
            // message gives the count.
            IndexOutOfRangeException error = Assert.Throws<IndexOutOfRangeException>(() => numbers[1]);
            Assert.Contains("Components count is 1", error.Message);
            Assert.Throws<IndexOutOfRangeException>(() => numbers[-1] = 0);

            COMObjectsList comObjects = new COMObjectsList();
            comObjects.Add("CarAPI", "{1}");
            comObjects.Add("OscAPI", "{2}");
            // A duplicate CLSID is accepted. A lookup by an unknown name returns null rather than
            // throwing.
            comObjects.Add("CarParser", "{1}");
            Assert.Equal("{2}", comObjects["OscAPI"].CLSID);
            Assert.Null(comObjects["PortAPI"]);
            // Only the first entry with this CLSID is removed, so CarParser stays and the order is
            // kept.
            comObjects.Remove("{1}");
            Assert.Equal(new[] { "OscAPI", "CarParser" }, comObjects.Components.ConvertAll(c => c.Name));

            string collected = typeof(Module).Assembly.Location;
            ModulesList modules = new ModulesList();
            modules.Add("mtexpr.exe");
            modules.Add(collected);
            modules.Add("MotorScan.exe");
            modules.CollectInformation();
            // Remove matches the name exactly as it was added, before or after collecting.
            modules.Remove("mtexpr.exe");
            modules.Remove(collected);
            Assert.Equal(new[] { "MotorScan.exe" }, modules.Components.ConvertAll(m => m.Name));
        }
    }
}
