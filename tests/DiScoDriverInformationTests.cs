using System;
using Reporter;
using Xunit;

namespace Reporter.Tests
{
    public class DiScoDriverInformationTests
    {
        [Fact]
        public void ListsEveryAttachedDevice()
        {
            // Devices are separated by ';' and their fields by ','. The third entry has no commas,
            // so its GUID and firmware are expected as "?".
            Environment.SetEnvironmentVariable("SIUSBXP_DEVICES",
                "dsco2,00112233445566778899aabbccddeeff,2.5.14.3.21;~smusb,ffeeddccbbaa99887766554433221100,1.2.3.4.5;mmkey-0123456789abcdef-0123456789abcdef");
            try
            {
                DiScoDriverInformation disco = new DiScoDriverInformation();

                Assert.True(disco.CollectInformation());
                Assert.Equal("1.0.0.1", disco.DriverVersion);
                Assert.Equal("1.0.0.1", disco.DLLVersion);
                Assert.Equal("Подключенных устройств: 3", disco.Details);
                Assert.Equal(3, disco.Devices.Count);
                Assert.Equal("Осциллограф DiSco2 (dsco2)", disco.Devices[0].Name);
                // The first 4 bytes are reversed, then 2, then 2, and the last 8 stay in order:
                // 00112233… becomes 33221100-5544-7766-8899-aabbccddeeff.
                Assert.Equal("33221100-5544-7766-8899-aabbccddeeff", disco.Devices[0].GUID);
                // The first two firmware parts form the version and the last three go in
                // parentheses: 2.5.14.3.21 becomes "2.5 (14/3/21)".
                Assert.Equal("2.5 (14/3/21)", disco.Devices[0].FirmwareVersion);
                Assert.Equal("ScanMasterUSB в режиме обновления прошивки (~smusb)", disco.Devices[1].Name);
                Assert.Equal("ccddeeff-aabb-8899-7766-554433221100", disco.Devices[1].GUID);
                Assert.Equal("1.2 (3/4/5)", disco.Devices[1].FirmwareVersion);
                Assert.Equal("Ключ MMKey (mmkey-0123456789abcdef-0123456789abcdef)", disco.Devices[2].Name);
                Assert.Equal("?", disco.Devices[2].GUID);
                Assert.Equal("?", disco.Devices[2].FirmwareVersion);
            }
            finally
            {
                // Clearing the variable matters because ReportsNoDevices relies on it being unset.
                Environment.SetEnvironmentVariable("SIUSBXP_DEVICES", null);
            }
        }

        [Fact]
        public void ReportsNoDevices()
        {
            DiScoDriverInformation disco = new DiScoDriverInformation();

            Assert.True(disco.CollectInformation());
            Assert.Equal("Подключенных устройств не обнаружено", disco.Details);
            Assert.Empty(disco.Devices);
        }
    }
}
