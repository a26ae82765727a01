// Stand-in for the Visifire charting library (not served by any registry here): a chart that holds
// the titles, axes, series and points it is given and draws nothing.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Visifire.Charts
{
    public enum RenderAs
    {
        /// <summary>
        /// Only Line exists here, while Visifire's RenderAs also has other chart kinds such as
        /// Column, Bar and Pie.
        /// </summary>
        Line
    }

    public enum ChartValueTypes
    {
        DateTime
    }

    public enum IntervalTypes
    {
        Seconds,
        Minutes,
        Hours,
        Days,
        Months,
        Years
    }

    public class Chart : Control
    {
        public bool ScrollingEnabled { get; set; }
        public bool View3D { get; set; }
        public Collection<Title> Titles { get; } = new Collection<Title>();
        public Collection<Axis> AxesX { get; } = new Collection<Axis>();
        public Collection<Axis> AxesY { get; } = new Collection<Axis>();
        public Collection<DataSeries> Series { get; } = new Collection<DataSeries>();
    }

    public class DataSeries
    {
        public RenderAs RenderAs { get; set; }
        public double LineThickness { get; set; }
        public ChartValueTypes XValueType { get; set; }
        public Collection<DataPoint> DataPoints { get; } = new Collection<DataPoint>();
    }

    public class DataPoint
    {
        public object XValue { get; set; }
        public double YValue { get; set; }
    }

    public class Title
    {
        public string Text { get; set; }
    }

    public class Axis
    {
        public IntervalTypes IntervalType { get; set; }
        public double Interval { get; set; }
        public object AxisMinimum { get; set; }
        public object AxisMaximum { get; set; }
    }
}
