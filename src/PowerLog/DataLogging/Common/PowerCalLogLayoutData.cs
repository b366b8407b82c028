/*
 * Defines the XmlSerializer model for a saved log layout. The root element pcal_log_layout holds
 * the selected pid names, a list of tabs and a layout string. Derived types are told apart by
 * element name through XmlArrayItem mappings on each list, and by XmlInclude where a plain PidData
 * is declared. Pid serial numbers are written as text through the virtual SerialText, and two
 * subclasses back it with a parsed nullable long.
 */
using DataAcquisition.Models;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataLogging.Common
{
    [XmlRoot("pcal_log_layout")]
    public class PowerCalLogLayout
    {
        /// <summary>
        /// Written as selected_pid_list with one default-named string element per pid name.
        /// </summary>
        [XmlArray("selected_pid_list")]
        public List<string> SelectedStreamingPids { get; set; }

        /// <summary>
        /// Only StripChartTabData is mapped to an item element, so every tab in the list must be
        /// that type for serialization to succeed.
        /// </summary>
        [XmlArray("log_tabs"), XmlArrayItem("strip_chart_tab", typeof(StripChartTabData))]
        public List<LogTabData> Tabs { get; set; } = new List<LogTabData>();

        public string InfragisticXamDockManagerLayout { get; set; }
    }

    public class LogTabData
    {
        [XmlAttribute]
        public bool IsActive { get; set; }

        [XmlAttribute]
        public int Index { get; set; }

        [XmlAttribute]
        public string ParentName { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Header { get; set; }
    }

    public class StripChartTabObject
    {
        [XmlAttribute]
        public int Column { get; set; }

        [XmlAttribute]
        public int Row { get; set; }

        /// <summary>
        /// NaN marks that no size was requested, and XmlSerializer writes it as the attribute text
        /// "NaN".
        /// </summary>
        [XmlAttribute]
        public double DesiredHeight { get; set; } = double.NaN;

        [XmlAttribute]
        public double DesiredWidth { get; set; } = double.NaN;
    }

    public class StripChartTabData : LogTabData
    {
        /// <summary>
        /// The concrete type picks the element: a StripChartData becomes strip_chart and a
        /// GaugeZoneData becomes gauge_zone, and reading maps each back. List&lt;object&gt; lets
        /// both kinds share one ordered list.
        /// </summary>
        [XmlArray("strip_charts"), XmlArrayItem("strip_chart", typeof(StripChartData)), XmlArrayItem("gauge_zone", typeof(GaugeZoneData))]
        public List<object> ObjectCollection { get; set; } = new List<object>();
    }

    public class GaugeZoneData : StripChartTabObject
    {
        /// <summary>
        /// Only GaugeZoneGroupData is mapped, so each item in this object list must be that type.
        /// </summary>
        [XmlArray("gauge_zone_groups"), XmlArrayItem("gauge_zone_group", typeof(GaugeZoneGroupData))]
        public List<object> GaugeZoneGroups { get; set; } = new List<object>();
    }

    public class GaugeZoneGroupData : StripChartTabObject
    {
        /// <summary>
        /// Each pid type gets its own element name, so the concrete type survives a round trip: a
        /// LorsatixPidData is written as lorsatix_pid and read back as one.
        /// </summary>
        [XmlArray("pids"), XmlArrayItem("pid", typeof(PidData)), XmlArrayItem("lorsatix_pid", typeof(LorsatixPidData)), XmlArrayItem("pritatia_pid", typeof(PritatiaPidData))]
        public List<PidData> Pids { get; set; } = new List<PidData>();
    }

    public class StripChartData : StripChartTabObject
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool IsSingleYAxis { get; set; }

        /// <summary>
        /// Written as a child element because it is a complex type, while the plain values above
        /// become attributes.
        /// </summary>
        public StripChartAxisData SingleYAxis { get; set; }

        [XmlArray("serieses"), XmlArrayItem("series", typeof(StripChartSeriesData))]
        public StripChartSeriesData[] Serieses { get; set; }
    }

    public class StripChartSeriesData
    {
        public PidData Pid { get; set; }

        public StripChartAxisData YAxis { get; set; }
    }

    public class StripChartAxisData
    {
        [XmlAttribute]
        public double Min { get; set; }

        [XmlAttribute]
        public double Max { get; set; }

        [XmlAttribute]
        public int MinorTick { get; set; }

        [XmlAttribute]
        public int MajorTick { get; set; }

        [XmlAttribute]
        public int NumDecimals { get; set; }
    }

    /// <summary>
    /// XmlInclude lets derived pids appear where a plain PidData is declared, such as
    /// StripChartSeriesData.Pid, where XmlSerializer marks them with an xsi:type attribute.
    /// </summary>
    [XmlInclude(typeof(PritatiaPidData)), XmlInclude(typeof(LorsatixPidData))]
    public class PidData
    {
        public enum ChartTypes
        {
            None,
            StripChart,
            DigitalGauge,
            LegacyDigitalGauge,
            LorsatixPid,
        }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Virtual so that subclasses can store the serial as a number while the XML keeps one
        /// attribute named Serial.
        /// </summary>
        [XmlAttribute("Serial")]
        public virtual string SerialText { get; set; }

        [XmlAttribute]
        public string ColorHex { get; set; }

        [XmlAttribute]
        public ChartTypes ChartType { get; set; }
    }

    public class PritatiaPidData : PidData
    {
        [XmlAttribute]
        public long ChannelId { get; set; }

        [XmlAttribute]
        public string Source { get; set; }

        /// <summary>
        /// Kept out of the XML, since SerialText carries the same value as text.
        /// </summary>
        [XmlIgnore]
        public long? Serial { get; set; }

        [XmlAttribute("Serial")]
        public override string SerialText
        {
            get => Serial.HasValue ? Serial.ToString() : null;
            // Empty or missing text gives null and "123" gives 123. Text that is not a valid long
            // makes long.Parse throw, which fails the whole deserialization.
            set => Serial = string.IsNullOrEmpty(value) ? (long?)null : long.Parse(value);
        }
    }

    public class LorsatixPidData : PidData
    {
        [XmlIgnore]
        public long? Serial { get; set; }

        /// <summary>
        /// Same text-to-number mapping as the other subclass, so both pid kinds share one attribute
        /// format.
        /// </summary>
        [XmlAttribute("Serial")]
        public override string SerialText
        {
            get => Serial.HasValue ? Serial.ToString() : null;
            set => Serial = string.IsNullOrEmpty(value) ? (long?)null : long.Parse(value);
        }

        /// <summary>
        /// Written as a decimal attribute.
        /// </summary>
        [XmlAttribute]
        public long Address { get; set; }

        [XmlAttribute]
        public string SetName { get; set; }
    }
}
