using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using Reporter;
using Xunit;

// The tests share the environment, the registry and the driver, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Reporter.Tests
{
    public class FormReportTests
    {
        [Fact]
        public void WindowShowsReportWithCollectedValues()
        {
            // The form loads Report.rdlc from the program folder, which in the test host is the
            // host's own folder, so it is put there as an install puts it beside Reporter.exe.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Report.rdlc"),
                      Path.Combine(Application.StartupPath, "Report.rdlc"), true);
            string report = null;
            // The form needs an STA thread with its own message loop, so it runs off the test
            // thread.
            Thread thread = new Thread(() =>
            {
                FormReport form = new FormReport();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 100;
                // The timer polls every 100 ms until the viewer exists. Closing the form ends
                // Application.Run and so the thread.
                timer.Tick += (sender, e) =>
                {
                    ReportViewer viewer = form.Controls.OfType<ReportViewer>().FirstOrDefault();
                    if (viewer != null)
                    {
                        report = viewer.Controls[0].Text;
                        timer.Stop();
                        form.Close();
                    }
                };
                form.Shown += (sender, e) => timer.Start();
                Application.Run(form);
            });
            // As a background thread, a form that never closes cannot keep the test process alive.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // If the join times out, report is still null and the asserts below cannot be reached.
            Assert.True(thread.Join(TimeSpan.FromMinutes(1)), "the report was not shown");
            foreach (string section in new[] { "Module", "COMObject", "OSInformation", "ProcessorInformation", "FrameworkInformation", "DiScoDriver", "DiScoDevice" })
            {
                Assert.Contains(String.Format("[MotorLoader_{0}]", section), report);
            }
            foreach (string module in new[] { "Express\\mtexpr.exe", "Application\\usb_osc2.exe", "MotorScan\\MotorScan.exe", "Reporter\\Reporter.exe" })
            {
                Assert.Contains(module, report);
            }
            foreach (string name in new[] { "DiScoAPI", "CarAPI", "OscAPI", "CarExchangeStorage", "CarParser", "ECUConfigurator", "ScriptAPI", "PortAPI", "EcuAPI", "ScanTester", "TestMaster", "ClubKey" })
            {
                // The trailing newline makes each name match in full rather than as the prefix of
                // a longer one.
                Assert.Contains(String.Format("Name: {0}{1}", name, Environment.NewLine), report);
            }
            Assert.Contains("Status: Незарегистрирован", report);
        }
    }
}
