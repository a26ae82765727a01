/*
 * Shows up to ten line charts, one per numbered slot; slot N gets its header on tfieldN and its
 * chart in LayoutRootN. Each setChartN copies one series, its time range and its value range into
 * shared fields, then calls CreateChart, which reads them back to build a Visifire chart. Because
 * CreateChart reads only those fields, one setChartN call must finish before another sets them,
 * and the last call's values stay behind. A null head leaves a slot untouched, and an exception is
 * swallowed, leaving the slot empty or with a chart built only partway.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Visifire.Charts;
using System.Windows.Resources;



namespace obrovik
{
    /// <summary>
    /// datasee.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class datasee : Window 
    {

        /// <summary>
        /// Series for the chart being built, as X timestamp and Y value pairs added to the series
        /// in list order; written by setChartN and read by CreateChart.
        /// </summary>
        List<System.Collections.Generic.KeyValuePair<DateTime, double>> points;
        /// <summary>
        /// start and end bound the X axis, and their difference picks the tick unit in CreateChart.
        /// </summary>
        DateTime start;
        DateTime end;
        /// <summary>
        /// min and max bound the Y axis, each widened by 1 in CreateChart.
        /// </summary>
        double min;
        double max;
        int count;

        public datasee()
        {
            InitializeComponent();
        }





        /// <summary>
        /// Builds a line chart from points using start, end, min and max, so those fields must be
        /// set first. On any exception it returns the chart as built so far, possibly with no axes or
        /// series.
        /// </summary>
        public Visifire.Charts.Chart CreateChart(String titlestr)
        {
            Visifire.Charts.Chart chart = new Visifire.Charts.Chart();

            try
            {
                // A line series whose X values are DateTime, so each point's XValue takes the
                // pair's timestamp as is.
                DataSeries ds = new DataSeries();
                ds.RenderAs = RenderAs.Line;
                ds.LineThickness = 2;
                ds.XValueType = ChartValueTypes.DateTime;




                // An empty points list gives a series with no points, while the axes are still set
                // from start, end, min and max. A null list throws here, and the empty chart is
                // returned.
                foreach (KeyValuePair<DateTime, double> temp in points)
                {
                    DataPoint dp = new DataPoint();
                    dp.XValue = temp.Key;
                    dp.YValue = temp.Value;
                    ds.DataPoints.Add(dp);
                }


                chart.ScrollingEnabled = false;
                chart.View3D = false;



                Title t = new Title();
                t.Text = titlestr;
                chart.Titles.Add(t);

                Axis AxisX = new Axis();


                // The tick unit comes from the first threshold the span falls under. For example,
                // 30 s gives ticks every 10 seconds, 2700 s every 10 minutes, 5 hours every 2
                // hours, 10 days every day, 90 days every month, and a year or more every year.
                // Exactly 60 s falls to minutes, and an end before start gives a negative span and
                // so seconds.
                TimeSpan span = end - start;
                double spanseconds = span.TotalSeconds;
                if (spanseconds < 60)
                {

                    AxisX.IntervalType = IntervalTypes.Seconds;
                    AxisX.Interval = 10;
                }
                else if (spanseconds < 60 * 60)
                {

                    AxisX.IntervalType = IntervalTypes.Minutes;
                    AxisX.Interval = 10;
                }
                else if (spanseconds < 60 * 60 * 24)
                {

                    AxisX.IntervalType = IntervalTypes.Hours;
                    AxisX.Interval = 2;
                }
                else if (spanseconds < 60 * 60 * 24 * 30)
                {

                    AxisX.IntervalType = IntervalTypes.Days;
                    AxisX.Interval = 1;
                }
                else if (spanseconds < 60 * 60 * 24 * 365)
                {

                    AxisX.IntervalType = IntervalTypes.Months;
                    AxisX.Interval = 1;
                }
                else
                {

                    AxisX.IntervalType = IntervalTypes.Years;
                    AxisX.Interval = 1;
                }



                AxisX.AxisMinimum = start;
                // The axis runs from start to one second past end, so a point stamped exactly at
                // end lies inside the range rather than on its upper limit.
                AxisX.AxisMaximum = end.AddSeconds(1);

                chart.AxesX.Add(AxisX);


                Axis AxisY = new Axis();

                // The Y range is padded by 1 on each side: min 20 and max 30 give 19 to 31, and
                // min equal to max still gives a range 2 wide.
                AxisY.AxisMinimum = min - 1;
                AxisY.AxisMaximum = max + 1;

                chart.AxesY.Add(AxisY);



                // Added last, so a throw anywhere above leaves the returned chart without a
                // series.
                chart.Series.Add(ds);

                return chart;
            }
            catch (Exception)
            {

                return chart;
            }

        }




        /// <summary>
        /// Fills slot 1: it puts head on the tab header, stores the series and ranges in the shared
        /// fields and adds a chart to LayoutRoot1. Each call adds another chart there without
        /// removing earlier ones.
        /// </summary>
        public void setChart1(List<System.Collections.Generic.KeyValuePair<DateTime, double>> data, DateTime pstart, DateTime pend, double pmin, double pmax, int pcount, String head)
        {
            try
            {
                // A null head returns before any field changes, so the slot stays empty and the
                // fields keep the previous call's values.
                if (head == null)
                {
                    return;
                }

                this.tfield1.Header = head;

                this.points = data;
                this.start = pstart;
                this.end = pend;
                this.min = pmin;
                this.max = pmax;
                this.count = pcount + 1;
                // The chart title is always the fixed text field1, while head appears only on the
                // tab header.
                this.LayoutRoot1.Children.Add(CreateChart("field1"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same steps as setChart1 for slot 2: header on tfield2, chart titled field2 added to
        /// LayoutRoot2.
        /// </summary>
        public void setChart2(List<System.Collections.Generic.KeyValuePair<DateTime, double>> data, DateTime pstart, DateTime pend, double pmin, double pmax, int pcount, String head)
        {
            try
            {
                if (head == null)
                {
                    return;
                }

                this.tfield2.Header = head;

                this.points = data;
                this.start = pstart;
                this.end = pend;
                this.min = pmin;
                this.max = pmax;
                this.count = pcount + 1;
                this.LayoutRoot2.Children.Add(CreateChart("field2"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same steps as setChart1 for slot 3: header on tfield3, chart titled field3 added to
        /// LayoutRoot3.
        /// </summary>
        public void setChart3(List<System.Collections.Generic.KeyValuePair<DateTime, double>> data, DateTime pstart, DateTime pend, double pmin, double pmax, int pcount, String head)
        {
            try
            {
                if (head == null)
                {
                    return;
                }

                this.tfield3.Header = head;

                this.points = data;
                this.start = pstart;
                this.end = pend;
                this.min = pmin;
                this.max = pmax;
                this.count = pcount + 1;
                this.LayoutRoot3.Children.Add(CreateChart("field3"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same steps as setChart1 for slot 4: header on tfield4, chart titled field4 added to
        /// LayoutRoot4.
        /// </summary>
        public void setChart4(List<System.Collections.Generic.KeyValuePair<DateTime, double>> data, DateTime pstart, DateTime pend, double pmin, double pmax, int pcount, String head)
        {
            try
            {
                if (head == null)
                {
                    return;
                }

                this.tfield4.Header = head;

                this.points = data;
                this.start = pstart;
                this.end = pend;
                this.min = pmin;
                this.max = pmax;
                this.count = pcount + 1;
                this.LayoutRoot4.Children.Add(CreateChart("field4"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same steps as setChart1 for slot 5: header on tfield5, chart titled field5 added to
        /// LayoutRoot5.
        /// </summary>
        public void setChart5(List<System.Collections.Generic.KeyValuePair<DateTime, double>> data, DateTime pstart, DateTime pend, double pmin, double pmax, int pcount, String head)
        {
            try
            {
                if (head == null)
                {
                    return;
                }

                this.tfield5.Header = head;

                this.points = data;
                this.start = pstart;
                this.end = pend;
                this.min = pmin;
                this.max = pmax;
                this.count = pcount + 1;
                this.LayoutRoot5.Children.Add(CreateChart("field5"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same steps as setChart1 for slot 6: header on tfield6, chart titled field6 added to
        /// LayoutRoot6.
        /// </summary>
        public void setChart6(List<System.Collections.Generic.KeyValuePair<DateTime, double>> data, DateTime pstart, DateTime pend, double pmin, double pmax, int pcount, String head)
        {
            try
            {
                if (head == null)
                {
                    return;
                }

                this.tfield6.Header = head;

                this.points = data;
                this.start = pstart;
                this.end = pend;
                this.min = pmin;
                this.max = pmax;
                this.count = pcount + 1;
                this.LayoutRoot6.Children.Add(CreateChart("field6"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same steps as setChart1 for slot 7: header on tfield7, chart titled field7 added to
        /// LayoutRoot7.
        /// </summary>
        public void setChart7(List<System.Collections.Generic.KeyValuePair<DateTime, double>> data, DateTime pstart, DateTime pend, double pmin, double pmax, int pcount, String head)
        {
            try
            {
                if (head == null)
                {
                    return;
                }

                this.tfield7.Header = head;

                this.points = data;
                this.start = pstart;
                this.end = pend;
                this.min = pmin;
                this.max = pmax;
                this.count = pcount + 1;
                this.LayoutRoot7.Children.Add(CreateChart("field7"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same steps as setChart1 for slot 8: header on tfield8, chart titled field8 added to
        /// LayoutRoot8.
        /// </summary>
        public void setChart8(List<System.Collections.Generic.KeyValuePair<DateTime, double>> data, DateTime pstart, DateTime pend, double pmin, double pmax, int pcount, String head)
        {
            try
            {
                if (head == null)
                {
                    return;
                }

                this.tfield8.Header = head;

                this.points = data;
                this.start = pstart;
                this.end = pend;
                this.min = pmin;
                this.max = pmax;
                this.count = pcount + 1;
                this.LayoutRoot8.Children.Add(CreateChart("field8"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same steps as setChart1 for slot 9: header on tfield9, chart titled field9 added to
        /// LayoutRoot9.
        /// </summary>
        public void setChart9(List<System.Collections.Generic.KeyValuePair<DateTime, double>> data, DateTime pstart, DateTime pend, double pmin, double pmax, int pcount, String head)
        {
            try
            {
                if (head == null)
                {
                    return;
                }

                this.tfield9.Header = head;

                this.points = data;
                this.start = pstart;
                this.end = pend;
                this.min = pmin;
                this.max = pmax;
                this.count = pcount + 1;
                this.LayoutRoot9.Children.Add(CreateChart("field9"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same steps as setChart1 for slot 10: header on tfield10, chart titled field10 added to
        /// LayoutRoot10.
        /// </summary>
        public void setChart10(List<System.Collections.Generic.KeyValuePair<DateTime, double>> data, DateTime pstart, DateTime pend, double pmin, double pmax, int pcount, String head)
        {
            try
            {
                if (head == null)
                {
                    return;
                }

                this.tfield10.Header = head;

                this.points = data;
                this.start = pstart;
                this.end = pend;
                this.min = pmin;
                this.max = pmax;
                this.count = pcount + 1;
                this.LayoutRoot10.Children.Add(CreateChart("field10"));
            }
            catch (Exception)
            {
            }
        }

    }

}
