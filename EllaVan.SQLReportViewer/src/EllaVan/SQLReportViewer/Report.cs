namespace EllaVan.SQLReportViewer
{
    using EllaVan.SQLReportViewer.Subscription;

    using Microsoft.Reporting.WinForms;
    using System;
    using System.Collections.Generic;
    using Microsoft.ManagementConsole;
    using System.Xml;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Class represent Report
    /// </summary>
    public class Report : IComparable<Report>,IReport
    {
        private string name;
        private int id;
        private string sourcePath;
        private DateTime reportDdate;
        private string description;
        private string extensioon;
        private string baseDirectory;
        private ReportSource source;
        private Status status;
        private ReportType type;
        /// <summary>
        /// Starts as an empty set, so ReportParameters is null only if a caller assigns null.
        /// </summary>
        private ReportParametersSet reportParameters = new ReportParametersSet();
        private ReportProcessor processor;
        /// <summary>
        /// Starts as an empty list. The setter replaces the whole list rather than adding to it.
        /// </summary>
        private List<IReport> linkedReports = new List<IReport>();
        private bool isOnTop;

        /// <summary>
        /// Constructor
        /// </summary>
        public Report()
        {
        }

        /// <summary>
        /// Report's id
        /// </summary>
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Report name
        /// </summary>
        [XmlElement(ElementName = "Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Report name for displaying
        /// </summary>
        [XmlElement(ElementName = "DislayName")]
        public string DisplayName
        {
            // Decodes the escaped characters in Name, e.g. "Audit_x0020_Log" becomes "Audit Log".
            // There is no setter, so change Name instead.
            get { return System.Xml.XmlConvert.DecodeName(name); }
        }

        /// <summary>
        /// Path for report
        /// </summary>
        [XmlElement(ElementName = "SourcePath")]
        public string SourcePath
        {
            get { return sourcePath; }
            set { sourcePath = value; }
        }

        /// <summary>
        ///  Report date
        /// </summary>
        [XmlElement(ElementName = "ReportDate")]
        public DateTime ReportDate
        {
            get { return reportDdate; }
            set { reportDdate = value; }
        }

        /// <summary>
        /// Report description
        /// </summary>
        [XmlElement(ElementName = "Description")]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Report extension
        /// </summary>
        [XmlElement(ElementName = "Extension")]
        public string Extension
        {
            get { return extensioon; }
            set { extensioon = value; }
        }

        /// <summary>
        /// Status of Report (Generated, NotGenerated etc.)
        /// </summary>
        [XmlIgnore]
        public Status Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Source of Report
        /// </summary>
        public ReportSource Source
        {
            get { return source; }
            set { source = value; }
        }

     
        /// <summary>
        /// Sort by name when we are using sord operations 
        /// </summary>
        /// <param name="report">Compared object</param>
        /// <returns>Less(-1), more(1), equal(0)</returns>
        public int CompareTo(Report report)
        {
            // Sorts by Name. A null Name on this report throws.
            return this.Name.CompareTo(report.Name);
        }


        /// <summary>
        /// Return object in string format
        /// </summary>
        /// <returns>Report name</returns>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Processes reports and create reportviewer control 
        /// </summary>
        [XmlIgnore]
        public ReportProcessor Processor
        {
            get
            {
                // The processor is created once, on first access. Its kind follows Type at that
                // moment, so changing Type later keeps the processor already built.
                if (this.processor == null)
                    this.processor = (type == ReportType.Snapshot) ? (new SnaphotReportProcessor()) : (new ReportProcessor());
                return this.processor;
            }
        }

        public override bool Equals(object obj)
        {
            Report report = obj as Report;
            if (report == null)
                return false;
            // Equality is by Name only, to match GetHashCode. Two reports with the same name but
            // different paths count as equal.
            return report.Name == this.Name;
        }

        public override int GetHashCode()
        {
            // Throws when Name is null, so a report needs a name before it is used as a key in a
            // hash-based collection.
            return this.Name.GetHashCode();
        }

        public string BaseDirectory
        {
            get { return this.baseDirectory; }
            set { this.baseDirectory = value; }
        }

        /// <summary>
        /// Alias of SourcePath. Both read and write the same field, so setting one changes the
        /// other.
        /// </summary>
        public string FullPath
        {
            get { return this.sourcePath; }
            set { this.sourcePath = value; }
        }

        /// <summary>
        /// Report parameters
        /// </summary>
        public ReportParametersSet ReportParameters
        {
            get { return this.reportParameters; }
            set { this.reportParameters = value; }
        }

        /// <summary>
        /// Report type (Snapshot/most reports)
        /// </summary>
        public ReportType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        /// <summary>
        /// Linked reports
        /// </summary>
        [XmlIgnore]
        public List<IReport> LinkedReports
        {
            get { return this.linkedReports; }
            set { this.linkedReports = value; }
        }

        /// <summary>
        /// Indicates whether the report is on top
        /// </summary>
        [XmlIgnore]
        public bool IsOnTop
        {
            get { return this.isOnTop; }
            set { this.isOnTop = value; }
        }
    }
}
