// Stand-in for Microsoft.Reporting.WinForms (Microsoft.ReportViewer.WinForms 10.0), which no
// registry here serves: a plain renderer with only the members FormReport calls. RefreshReport
// reads the report definition at ReportPath and shows, for each DataSet it declares, the items of
// the data source of that name with the values of the DataSet's fields, as read-only text.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public enum ProcessingMode
    {
        Local,
        Remote
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    public class LocalReport
    {
        private Collection<ReportDataSource> dataSources = new Collection<ReportDataSource>();

        public string ReportPath { get; set; }

        public bool EnableHyperlinks { get; set; }

        public Collection<ReportDataSource> DataSources
        {
            get { return dataSources; }
        }

        /// <summary>
        /// Builds the report text; where the real viewer shows a message instead of a report, the
        /// message is the text.
        /// </summary>
        internal string Render()
        {
            if (String.IsNullOrEmpty(ReportPath) || !File.Exists(ReportPath))
            {
                return String.Format("Ошибка при обработке локального отчета: не найдено определение отчета {0}", ReportPath);
            }

            XElement report = XElement.Load(ReportPath);
            XNamespace ns = report.Name.Namespace;
            StringBuilder text = new StringBuilder();
            foreach (XElement dataSet in report.Descendants(ns + "DataSet"))
            {
                string name = (string) dataSet.Attribute("Name");
                ReportDataSource source = DataSources.FirstOrDefault(s => s.Name == name);
                if (source == null)
                {
                    return String.Format("Ошибка при обработке локального отчета: не указан источник данных для набора данных {0}", name);
                }

                text.AppendLine(String.Format("[{0}]", name));
                foreach (object item in (IEnumerable) source.Value)
                {
                    foreach (XElement field in dataSet.Descendants(ns + "Field"))
                    {
                        PropertyInfo property = item.GetType().GetProperty((string) field.Element(ns + "DataField"));
                        object value = property != null ? property.GetValue(item, null) : "#Error";
                        text.AppendLine(String.Format("{0}: {1}", field.Attribute("Name").Value, value));
                    }
                    text.AppendLine();
                }
            }
            return text.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }
    }

    public class ReportViewer : UserControl
    {
        private LocalReport localReport = new LocalReport();
        private TextBox page = new TextBox();

        public ReportViewer()
        {
            page.Multiline = true;
            page.ReadOnly = true;
            page.ScrollBars = ScrollBars.Both;
            page.Dock = DockStyle.Fill;
            Controls.Add(page);
        }

        public ProcessingMode ProcessingMode { get; set; }

        public LocalReport LocalReport
        {
            get { return localReport; }
        }

        public void RefreshReport()
        {
            page.Text = LocalReport.Render();
        }
    }
}
