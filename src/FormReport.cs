/*
 * Shows a small wait window, collects system data on a BackgroundWorker once the form loads, and
 * then replaces the labels with a local ReportViewer. DoWork clears the shared ObjectsReporter,
 * adds fixed executable paths relative to the startup folder and a fixed list of COM classes, and
 * calls its CollectInformation. RunWorkerCompleted runs after the work ends. It either shows the
 * error or binds the collected data to Report.rdlc, one data source per dataset name. It then
 * enlarges the window and centres it. The reporter is written only by the worker and read only
 * after it finishes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Reporter.Properties;

using Microsoft.Reporting.WinForms;

namespace Reporter
{
    public class FormReport : Form
    {
        /// <summary>
        /// Shared by the worker and the UI thread; BackgroundWorker orders the two handlers, so
        /// DoWork's writes are complete before RunWorkerCompleted reads them.
        /// </summary>
        ObjectsReporter MMReporter = new ObjectsReporter();
        System.ComponentModel.BackgroundWorker backgroundWorker;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The wait layout is 234 by 122 pixels; the completion handler later resizes the form. The
        /// Load handler wired here is what starts the worker.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormReport));
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)204);
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(210, 27);
            this.label1.TabIndex = 0;
            this.label1.Text = "Пожалуйста, подождите";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)204);
            this.label2.Location = new System.Drawing.Point(12, 45);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(210, 43);
            this.label2.TabIndex = 1;
            this.label2.Text = "Запущен процесс сбора информации о системе";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FormReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(234, 122);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
            this.Name = "FormReport";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Отчет о системе";
            this.Load += new System.EventHandler(this.FormReport_Load);
            this.ResumeLayout(false);

        }
        
        public FormReport()
        {
            InitializeComponent();            
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private void FormReport_Load(object sender, EventArgs e)
        {
            // RunWorkerAsync throws InvalidOperationException when the worker is already running,
            // so this guard keeps a repeated Load from failing.
            if (!backgroundWorker.IsBusy)
            {
                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends, so the collected data is complete before any
        /// data source is bound. If DoWork failed, the labels show the error and no report is built.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (null != e.Error)
            {
                label1.Text = "Сбой при сборе информации о системе";
                label2.Text = e.Error.Message;
                return;
            }

            label1.Visible = false;
            label2.Visible = false;
            
            // The viewer is created only on success, so a failed run leaves the wait labels
            // showing the error instead.
            ReportViewer reportViewer = new ReportViewer();
            reportViewer.ProcessingMode = ProcessingMode.Local;
            // The report definition is loaded from the startup folder, so Report.rdlc has to sit
            // beside the executable.
            reportViewer.LocalReport.ReportPath = String.Format("{0}\\Report.rdlc", Application.StartupPath);
            reportViewer.LocalReport.EnableHyperlinks = true;
            // Each data source name must match a dataset name defined in Report.rdlc for the
            // report to find its rows.
            reportViewer.LocalReport.DataSources.Add(new ReportDataSource("MotorLoader_Module", MMReporter.Modules.Components));
            reportViewer.LocalReport.DataSources.Add(new ReportDataSource("MotorLoader_COMObject", MMReporter.COMObjects.Components));
            // Single objects are wrapped in one-element lists so the report can bind them like any
            // other row set.
            List<OSInformation> osInfo = new List<OSInformation>();
            osInfo.Add(MMReporter.OSInfo);
            reportViewer.LocalReport.DataSources.Add(new ReportDataSource("MotorLoader_OSInformation", osInfo));
            List<ProcessorInformation> procInfo = new List<ProcessorInformation>();
            procInfo.Add(MMReporter.ProcessorInfo);
            reportViewer.LocalReport.DataSources.Add(new ReportDataSource("MotorLoader_ProcessorInformation", procInfo));
            reportViewer.LocalReport.DataSources.Add(new ReportDataSource("MotorLoader_FrameworkInformation", MMReporter.Frameworks.Frameworks));
            List<DiScoDriverInformation> discoDriverInfo = new List<DiScoDriverInformation>();
            discoDriverInfo.Add(MMReporter.DiScoInfo);
            reportViewer.LocalReport.DataSources.Add(new ReportDataSource("MotorLoader_DiScoDriver", discoDriverInfo));
            // DiScoInfo is bound twice: once as a one-row driver set and once through its Devices
            // collection as a row set.
            reportViewer.LocalReport.DataSources.Add(new ReportDataSource("MotorLoader_DiScoDevice", MMReporter.DiScoInfo.Devices));
            reportViewer.Dock = DockStyle.Fill;

            Controls.Add(reportViewer);

            this.SuspendLayout();
            this.Size = new System.Drawing.Size(648, 480);
            // For example, a 1920 by 1040 working area and the 648 by 480 form give the position
            // (636, 280).
            Location = new System.Drawing.Point((Screen.PrimaryScreen.WorkingArea.Width - Width) / 2, (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2);
            this.ResumeLayout();

            // Rendering happens only now, after every data source has been added.
            reportViewer.RefreshReport();
        }

        /// <summary>
        /// Runs on a worker thread, so it must not touch the labels. Any exception ends up in
        /// e.Error for the completion handler. The reporter is cleared first so a second run does
        /// not duplicate entries. The paths point to folders that are siblings of the startup
        /// folder.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            //Clear reporter
            MMReporter.Clear();

            //Get version and data about MT executable modules
            MMReporter.Modules.Add(new Module(String.Format("{0}\\..\\Express\\mtexpr.exe", Application.StartupPath)));
            MMReporter.Modules.Add(new Module(String.Format("{0}\\..\\Application\\usb_osc2.exe", Application.StartupPath)));
            MMReporter.Modules.Add(new Module(String.Format("{0}\\..\\MotorScan\\MotorScan.exe", Application.StartupPath)));
            MMReporter.Modules.Add(new Module(String.Format("{0}\\..\\Reporter\\Reporter.exe", Application.StartupPath)));

            //Get information about MT COM objects and their binary modules
            MMReporter.COMObjects.Add(new COMObject("DiScoAPI", "{91AEAEB1-CB8B-4bae-8300-14C6F73A6D89}"));
            // Each pair is a display name and a braced CLSID; COMObject builds its WMI object path
            // and registry key names from that CLSID.
            MMReporter.COMObjects.Add(new COMObject("CarAPI", "{307C88D4-D4AE-4541-9F2A-869DA276F7E5}"));
            MMReporter.COMObjects.Add(new COMObject("OscAPI", "{5F72CCDD-DF8A-494C-BBF9-710FDFE068A4}"));
            MMReporter.COMObjects.Add(new COMObject("CarExchangeStorage", "{87E5854B-3E02-470B-AD02-9A379F678879}"));
            MMReporter.COMObjects.Add(new COMObject("CarParser", "{7611D3A4-4AAE-40E8-91F0-CF52EC023711}"));
            MMReporter.COMObjects.Add(new COMObject("ECUConfigurator", "{B0D51B31-C121-4D02-83B6-4C8FF747F221}"));
            MMReporter.COMObjects.Add(new COMObject("ScriptAPI", "{9DD039C5-A973-493F-B841-1773CACE94A9}"));
            MMReporter.COMObjects.Add(new COMObject("PortAPI", "{D6701E06-1583-4485-9A54-61E4719EFD83}"));
            MMReporter.COMObjects.Add(new COMObject("EcuAPI", "{C8431C32-1133-4EDD-B42F-3DC0EA25151B}"));
            MMReporter.COMObjects.Add(new COMObject("ScanTester", "{C8D238DA-5004-4F11-BD50-65859368B7B7}"));
            MMReporter.COMObjects.Add(new COMObject("TestMaster", "{C325D5CA-269E-48C2-99CD-897EADCC1C31}"));
            MMReporter.COMObjects.Add(new COMObject("ClubKey", "{90383EF7-AF41-4774-AE4A-083F2D60DF18}"));

            // All collection happens inside this call, and the worker completes when it returns.
            MMReporter.CollectInformation();
        }

    }
}
