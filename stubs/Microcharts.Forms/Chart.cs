// Stand-in for the Microcharts package: the chart data the app builds; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    /// <summary>
    /// One value of a chart.
    /// </summary>
    public class Entry
    {
        public Entry(float value)
        {
            Value = value;
        }

        public float Value { get; }

        public string Label { get; set; }

        public string ValueLabel { get; set; }

        public SKColor Color { get; set; }
    }

    public enum LineMode
    {
        Spline
    }

    public enum PointMode
    {
        None,
        Circle
    }

    /// <summary>
    /// The entries and the look of a chart. MinValue and MaxValue come from the entries and zero
    /// unless set.
    /// </summary>
    public abstract class Chart
    {
        private float? minValue;
        private float? maxValue;

        public IEnumerable<Entry> Entries { get; set; } = new List<Entry>();

        public SKColor BackgroundColor { get; set; }

        public float Margin { get; set; }

        public float LabelTextSize { get; set; }

        // An unset bound takes in the chart's zero line as well as the entries: StatisticsPage
        // labels its axis with these bounds and plots zero session counts on the same axis.
        public float MinValue
        {
            get => minValue ?? System.Math.Min(0, Entries.Any() ? Entries.Min(e => e.Value) : 0);
            set => minValue = value;
        }

        public float MaxValue
        {
            get => maxValue ?? System.Math.Max(0, Entries.Any() ? Entries.Max(e => e.Value) : 0);
            set => maxValue = value;
        }
    }

    /// <summary>
    /// A chart whose entries are joined by a line.
    /// </summary>
    public class LineChart : Chart
    {
        public LineMode LineMode { get; set; }

        public float LineSize { get; set; }

        public byte LineAreaAlpha { get; set; }

        public PointMode PointMode { get; set; }

        public float PointSize { get; set; }
    }
}
