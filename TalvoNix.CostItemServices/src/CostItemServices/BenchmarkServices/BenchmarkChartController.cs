/*
 * Drives a benchmark chart for the current selection of business objects. When exactly one object
 * is selected and it implements IBenchmarkedObject with ShowBenchmark on, RefreshData asks the
 * data point factory to load benchmark points, and EndLoadBenchmarkDataPoints stores them and
 * calls ResetChart on the GUI thread. ResetChart builds the average, as-built, as-estimated and
 * current series, pads the axis ranges and computes coloured Y bands around the average; the
 * chart's PrePaint handler then fills those bands behind the series. The shared fields
 * mDataPoints, mChartStatus, mClassPositions and mClassColors pass state between loading,
 * rebuilding, the status title and painting. Selection changes, updates to the object or its job,
 * currency and unit-of-measure changes, and a paint after the control becomes visible all trigger
 * a rebuild or a reload, and Dispose detaches the handlers registered on the job factory and
 * application configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Reflection;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices.BenchmarkServices
{
    public class BenchmarkChartController
    {
        /// <summary>
        /// Static, so one subscriber list is shared by every controller; btnPrint_Click raises it
        /// with the clicked controller as sender.
        /// </summary>
        public static EventHandler Print;
        private BenchmarkChartControl mControl;
        private BenchmarkFactory mBenchmarkFactory;
        private BenchmarkChartControl.ChartEx mChart;
        private ChartArea mChartArea;

        /// <summary>
        /// Seven ascending upper bounds of the Y bands, filled by UpdateClassPositions. Band i
        /// spans from entry i-1 (or unbounded for i = 0) to entry i. Null means no bands are
        /// painted.
        /// </summary>
        private double[] mClassPositions;
        /// <summary>
        /// Parallel to mClassPositions: the fill colour of each band. The middle entry is
        /// transparent, so the band around the average is left unshaded.
        /// </summary>
        private Color[] mClassColors;

        /// <summary>
        /// Written by RefreshData and EndLoadBenchmarkDataPoints, and read by UpdateStatusLabel to
        /// choose the title text.
        /// </summary>
        private BenchmarkChartStatus mChartStatus;
        private string mChartStatusError;
        /// <summary>
        /// Set by ResetChart when the padded axis limits exceed the decimal range. The series are
        /// then cleared and the status title reports it.
        /// </summary>
        private bool mIsDataOutOfRange;

        // Chart visibility
        private bool mIsVisibilityRefreshNeeded;

        /// <summary>
        /// The whole selection. mBenchmarkedObject below is set only when this list holds exactly
        /// one item; otherwise it is null.
        /// </summary>
        private ArrayList mBenchmarkedObjects;
        private BusinessObject mBenchmarkedObject;
        /// <summary>
        /// The last successfully loaded point set. It is null before a load completes, after a
        /// failure and while a new load is pending.
        /// </summary>
        private BenchmarkDataPointSet mDataPoints;

        /// <summary>
        /// The delegates are kept in fields so the same instances can be removed later and reused
        /// as BeginInvoke targets when marshalling to the GUI thread.
        /// </summary>
        private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mJobsUpdatedHandler;
        private BusinessObject.BusinessObjectUpdatedEventHandler mBenchmarkedObjectsUpdatedHandler;
        private EventHandler<CurrentDisplayCurrencyChangedEventArgs> mCurrentDisplayCurrencyChangedHandler;
        private EventHandler<UnitOfMeasureViewModeUpdatedEventArgs> mUnitOfMeasureViewModeUpdatedHandler;

        public BenchmarkChartController(BenchmarkChartControl control, BenchmarkFactory benchmarkFactory)
        {
            mControl = control;
            mChart = control.chart;
            // The chart on the control must contain a chart area named "Default"; every axis
            // setting below goes through it.
            mChartArea = mChart.ChartAreas["Default"];
            mBenchmarkFactory = benchmarkFactory;

            mJobsUpdatedHandler = HandleJobsUpdated;
            JobFactory.GetFactory().BusinessObjectsUpdated += mJobsUpdatedHandler;

            // Only created here. It is attached to the single selected object in
            // SetBenchmarkedObjects and moved whenever the selection changes.
            mBenchmarkedObjectsUpdatedHandler = HandleBenchmarkedObjectsUpdated;
            mCurrentDisplayCurrencyChangedHandler = HandleCurrentDisplayCurrencyChanged;
            AppConfiguration.Instance.CurrentDisplayCurrencyChanged += mCurrentDisplayCurrencyChangedHandler;
            mUnitOfMeasureViewModeUpdatedHandler = HandleUnitOfMeasureViewModeUpdated;
            AppConfiguration.Instance.UnitOfMeasureViewModeUpdated += mUnitOfMeasureViewModeUpdatedHandler;

            mControl.btnSettings.Click += btnBenchmarkSettings_Click;
            mControl.btnResetZoom.Click += btnResetZoom_Click;
            mControl.btnPrint.Click += btnPrint_Click;

            // Setup chart area
            mChartArea.CursorX.IsUserEnabled = true;
            // User selection on both cursors lets the user drag out a zoom range.
            // btnResetZoom_Click undoes it by rebuilding the chart, which clears the scale views.
            mChartArea.CursorX.IsUserSelectionEnabled = true;
            mChartArea.CursorX.LineDashStyle = ChartDashStyle.NotSet;
            mChartArea.CursorY.IsUserEnabled = true;
            mChartArea.CursorY.IsUserSelectionEnabled = true;
            mChartArea.CursorY.LineDashStyle = ChartDashStyle.NotSet;

            mChart.PrePaint += HandleChartPrePaint;

            mChartArea.AxisX.IsMarginVisible = false;
            mChartArea.AxisY.IsMarginVisible = false;

            mChartArea.AxisX.MajorGrid.Enabled = false;
            mChartArea.AxisY.MajorGrid.Enabled = false;

            mChartArea.AxisX.LabelAutoFitMaxFontSize = 8;
            mChartArea.AxisY.LabelAutoFitMaxFontSize = 8;

            // These settings apply to the chart's original legend, the one the series name as
            // "Default". It moves to index 1 once the class legend is inserted below.
            mChart.Legends[0].BackColor = Color.Transparent;
            mChart.Legends[0].Docking = Docking.Bottom;
            mChart.Legends[0].Alignment = StringAlignment.Center;
            // An empty DockedToChartArea docks the legend to the chart as a whole rather than
            // inside the plot area.
            mChart.Legends[0].DockedToChartArea = string.Empty;

            // Legend for benchmark classes
            Legend classLegend = new Legend("BenchmarkClasses");
            classLegend.Alignment = StringAlignment.Center;
            classLegend.Docking = Docking.Bottom;
            classLegend.TextWrapThreshold = 100;
            classLegend.TitleFont = classLegend.Font;
            // Inserting at index 0 makes Legends[0] the band legend that UpdateClassLegend fills.
            // The series still find their own legend by the name "Default".
            mChart.Legends.Insert(0, classLegend);

            // Gives a deferred refresh, requested while the control was hidden, a chance to run
            // once the control paints again.
            mControl.Paint += HandleControlPaint;
        }

        /// <summary>
        /// Detaches every handler attached by this controller, including the one on the currently
        /// selected object. The control itself is not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (mBenchmarkedObject != null)
            {
                mBenchmarkedObject.BusinessObjectUpdated -= mBenchmarkedObjectsUpdatedHandler;
            }
            mBenchmarkedObject = null;

            JobFactory.GetFactory().BusinessObjectsUpdated -= mJobsUpdatedHandler;
            AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= mCurrentDisplayCurrencyChangedHandler;
            AppConfiguration.Instance.UnitOfMeasureViewModeUpdated -= mUnitOfMeasureViewModeUpdatedHandler;
        }

        public void SetBenchmarkedObjects(ArrayList benchmarkedObjects)
        {
            SetBenchmarkedObjects(benchmarkedObjects, true);
        }

        /// <summary>
        /// Changes the selection and reloads. The update handler is moved from the previous single
        /// object to the new one before the fields change. The invoke flag is passed through
        /// RefreshData to the data point factory.
        /// </summary>
        public void SetBenchmarkedObjects(ArrayList benchmarkedObjects, bool invoke)
        {
            BusinessObject benchmarkedObject = null;
            if (benchmarkedObjects != null && benchmarkedObjects.Count == 1)
            {
                benchmarkedObject = (BusinessObject)benchmarkedObjects[0];
            }

            if (mBenchmarkedObject != null)
            {
                mBenchmarkedObject.BusinessObjectUpdated -= mBenchmarkedObjectsUpdatedHandler;
            }

            mBenchmarkedObjects = benchmarkedObjects;
            mBenchmarkedObject = benchmarkedObject;

            if (mBenchmarkedObject != null)
            {
                mBenchmarkedObject.BusinessObjectUpdated += mBenchmarkedObjectsUpdatedHandler;
            }

            // Settings are enabled only for a single selected object that implements
            // IBenchmarkedObject and reports CanBenchmark.
            mControl.btnSettings.Enabled = benchmarkedObject is IBenchmarkedObject && ((IBenchmarkedObject)benchmarkedObject).CanBenchmark;

            RefreshData(invoke);
        }

        public BusinessObject GetBusinessObject()
        {
            return mBenchmarkedObject;
        }

        public ArrayList GetBusinessObjects()
        {
            return mBenchmarkedObjects;
        }

        /// <summary>
        /// Returns null when there is no single selection or when the selected object does not
        /// implement the interface.
        /// </summary>
        public IBenchmarkedObject GetBenchmarkedObject()
        {
            // The cast goes through object because BusinessObject and the interface are unrelated
            // types. It yields null if the object does not implement IBenchmarkedObject.
            return (object)mBenchmarkedObject as IBenchmarkedObject;
        }

        public BenchmarkChartStatus GetChartStatus()
        {
            return mChartStatus;
        }

        #region Data

        public void RefreshData()
        {
            RefreshData(true);
        }

        /// <summary>
        /// Starts a reload when the control can be seen, and otherwise defers it to the next paint.
        /// The finally block rebuilds the chart straight away unless the data point factory reports
        /// that it has taken the load (BeginLoadBenchmarkDataPoints returns true); in that case the
        /// rebuild comes from the callback.
        /// </summary>
        public void RefreshData(bool invoke)
        {
            if (!CheckVisibility())
            {
                mIsVisibilityRefreshNeeded = true;
                ResetChart();
                return;
            }
            mIsVisibilityRefreshNeeded = false;

            bool resetChart = true;

            try
            {
                // Clearing state first means the early return below leaves status NotShown with no
                // points, and the finally block then draws an empty chart.
                mDataPoints = null;
                mChartStatus = BenchmarkChartStatus.NotShown;
                mChartStatusError = null;

                IBenchmarkedObject benchmarkedObject = GetBenchmarkedObject();

                if (benchmarkedObject == null || !benchmarkedObject.ShowBenchmark)
                {
                    return;
                }

                if (mBenchmarkFactory.GetDataPointFactory().
                    BeginLoadBenchmarkDataPoints(benchmarkedObject, EndLoadBenchmarkDataPoints, invoke))
                {
                    resetChart = false;
                }
                else
                {
                    // When the factory does not take the load and invoke is set, the rebuild in
                    // finally shows the loading title.
                    if (invoke)
                    {
                        mChartStatus = BenchmarkChartStatus.Loading;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is shown in the chart title through mChartStatusError once finally
                // calls ResetChart.
                mChartStatus = BenchmarkChartStatus.NotAvailable;
                mChartStatusError = ex.Message;
                LogManager.Log(ex);
                ErrorHandler.HandleExceptionStatic(ex);
            }
            finally
            {
                if (resetChart)
                {
                    ResetChart();
                }
            }
        }

        /// <summary>
        /// Callback from the data point factory. It may arrive off the GUI thread, so it posts
        /// itself to the GUI thread with the same arguments and returns.
        /// </summary>
        private void EndLoadBenchmarkDataPoints(BenchmarkDataPointSet dataPoints, Exception ex)
        {
            if (GuiThreadInvoker.InvokeRequired)
            {
                GuiThreadInvoker.BeginInvoke((Action<BenchmarkDataPointSet, Exception>)EndLoadBenchmarkDataPoints, new object[] { dataPoints, ex });
                return;
            }

            // If the primary object has changed, don't refresh
            if (dataPoints != null && dataPoints.Current != null && dataPoints.Current.BenchmarkedBusinessObject != mBenchmarkedObject)
            {
                return;
            }

            // Set status
            if (ex != null)
            {
                mChartStatus = BenchmarkChartStatus.NotAvailable;
                mChartStatusError = ex.Message;
            }
            else
            {
                mChartStatus = BenchmarkChartStatus.Loaded;
                mDataPoints = dataPoints;
            }

            ResetChart();
        }

        /// <summary>
        /// Rebuilds the whole chart from the already loaded mDataPoints without reloading.
        /// Currency, unit, job flag and zoom-reset events all come through here.
        /// </summary>
        public void ResetChart()
        {
            try
            {
                mIsDataOutOfRange = false;

                // Reset series
                mChart.Series.Clear();
                mChartArea.AxisX.IntervalType = DateTimeIntervalType.Auto;
                // NaN size and position clear any zoom on each axis.
                mChartArea.AxisX.ScaleView.Size = double.NaN;
                mChartArea.AxisX.ScaleView.Position = double.NaN;
                mChartArea.AxisY.ScaleView.Size = double.NaN;
                mChartArea.AxisY.ScaleView.Position = double.NaN;
                mChartArea.AxisY2.ScaleView.Size = double.NaN;
                mChartArea.AxisY2.ScaleView.Position = double.NaN;

                // Printing is allowed for a multi-object selection even though no chart is drawn
                // for it. It is enabled for any chart that gets fully built further down.
                mControl.btnPrint.Enabled = mBenchmarkedObjects != null && mBenchmarkedObjects.Count > 1;
                mControl.btnResetZoom.Enabled = false;

                // Called before the early returns so the title always reflects the current status,
                // even when nothing is plotted.
                UpdateStatusLabel();

                IBenchmarkedObject benchmarkedObject = GetBenchmarkedObject();
                if (benchmarkedObject == null || !benchmarkedObject.ShowBenchmark || mDataPoints == null)
                {
                    mControl.lblLastUpdated.Text = string.Empty;
                    return;
                }

                object dateTimeObj = ((BusinessObject)benchmarkedObject).GetDisplayColumnValue("BenchmarkLastUpdated");
                mControl.lblLastUpdated.Text = dateTimeObj == null ? string.Empty : dateTimeObj.ToString();

                string xAxisField = benchmarkedObject.BenchmarkXAxisField;
                string yAxisField = benchmarkedObject.BenchmarkYAxisField;

                // An object that names no X or Y field shows only the status title and the
                // last-updated label.
                if (string.IsNullOrEmpty(xAxisField) || string.IsNullOrEmpty(yAxisField))
                {
                    return;
                }

                // The column metadata drives the axis titles, the label formats and whether the
                // bound property name needs a suffix.
                ColumnInfo xCol = mBenchmarkFactory.GetDataPointFactory().GetColumnInfo(xAxisField);
                ColumnInfo yCol = mBenchmarkFactory.GetDataPointFactory().GetColumnInfo(yAxisField);

                mChartArea.AxisX.Title = xCol.CleanCaption;
                mChartArea.AxisY.Title = yCol.CleanCaption;

                // Set up axes
                if (xCol.mDotNetType == typeof(DateTime))
                {
                    // Date columns use the short date pattern. Every other X column is a number
                    // with the configured quantity precision.
                    mChartArea.AxisX.LabelStyle.Format = "d";
                }
                else
                {
                    mChartArea.AxisX.LabelStyle.Format = "N" + AppConfiguration.Instance.QuantityPrecision;
                    // Quantity axes get a caption that includes the unit name. For the secondary
                    // quantity this is done only when the object's secondary unit column holds a
                    // non-empty Guid.
                    if (xAxisField == "PrimaryQuantity")
                    {
                        mChartArea.AxisX.Title = string.Format(UIContent.BenchmarkChartAxisPrimaryQuantity,
                            mBenchmarkedObject.DisplayedUnitOfMeasure.Name);
                    }
                    else if (xAxisField == "SecondaryQuantity")
                    {
                        object secondaryUOM = mBenchmarkedObject.GetDisplayColumnValue("SecondaryUnitOfMeasureUID");
                        if (secondaryUOM is Guid)
                        {
                            if (!Guid.Empty.Equals(secondaryUOM))
                            {
                                UnitOfMeasure uom = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(
                                    mBenchmarkedObject.JobAttachedTo, (Guid)secondaryUOM);
                                mChartArea.AxisX.Title = string.Format(UIContent.BenchmarkChartAxisSecondaryQuantity, uom.Name);
                            }
                        }
                    }
                }

                NumberFormatInfo currencyFormatProvider = null;
                // For currency columns, a format provider is built from the object's displayed
                // currency and the label format comes from the column's decimal precision.
                if (yCol.mIsCurrencyDependentColumn)
                {
                    currencyFormatProvider = (NumberFormatInfo)CurrencyUtils.CreateCurrencyFormatProvider(
                        ((BusinessObject)benchmarkedObject).DisplayedCurrency);
                    mChartArea.AxisY.LabelStyle.Format =
                        DecimalPrecisionController.GetFormatString(yCol.DecimalPrecision, FieldFormat.Currency);
                }
                else
                {
                    mChartArea.AxisY.LabelStyle.Format = "N" + AppConfiguration.Instance.QuantityPrecision;
                }

                // View-dependent columns are bound through the point property named field +
                // "Value" rather than the field itself.
                if (xCol.IsViewDependentColumn)
                {
                    xAxisField += "Value";
                }

                if (yCol.IsViewDependentColumn)
                {
                    yAxisField += "Value";
                }

                CultureInfo culture = null;
                if (currencyFormatProvider != null)
                {
                    // The current culture is cloned with the currency number format swapped in, so
                    // the axis labels use the displayed currency. A null PaintCulture is assigned
                    // when the Y column is not a currency column.
                    culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
                    culture.NumberFormat = currencyFormatProvider;
                }

                mChart.PaintCulture = culture;

                // Reset the x and y views
                mChartArea.AxisX.Minimum = double.NaN;
                mChartArea.AxisX.Maximum = double.NaN;
                mChartArea.AxisY.Minimum = double.NaN;
                mChartArea.AxisY.Maximum = double.NaN;

                // The as-built and as-estimated series are drawn only when an average exists and
                // the job enables them. The current point is drawn on its own whenever it exists.
                if (mDataPoints.Average != null)
                {
                    CreateSeries("Average", UIContent.Benchmark_DataPointType_Average,
                        xAxisField, yAxisField, Color.Orange, MarkerStyle.Square,
                        new BenchmarkDataPoint[] { mDataPoints.Average });
                    if (mBenchmarkedObject.JobAttachedTo.IsBenchmarkAsBuilt)
                    {
                        CreateSeries("AsBuilt", UIContent.Benchmark_DataPointType_Actual,
                            xAxisField, yAxisField, Color.DarkBlue, MarkerStyle.Triangle, mDataPoints.AsBuilt);
                    }

                    if (mBenchmarkedObject.JobAttachedTo.IsBenchmarkAsEstimated)
                    {
                        CreateSeries("AsEstimated", UIContent.Benchmark_DataPointType_Estimate,
                            xAxisField, yAxisField, Color.Turquoise, MarkerStyle.Circle, mDataPoints.AsEstimated);
                    }
                }

                if (mDataPoints.Current != null)
                {
                    CreateSeries("Current", UIContent.Benchmark_DataPointType_Current,
                        xAxisField, yAxisField, Color.White, MarkerStyle.Diamond,
                        new BenchmarkDataPoint[] { mDataPoints.Current });
                }

                // Each axis is padded by a tenth of its range on both sides. For example, Y from
                // 100 to 300 gives a padding of 20 and an axis of 80 to 320. A single point (zero
                // range) is padded by 1.
                double originalYMaximum = mChartArea.AxisY.Maximum;
                double originalYMinimum = mChartArea.AxisY.Minimum;
                double yVariance = Math.Abs(originalYMaximum - originalYMinimum) < 1e-8 ? 1.0 : (originalYMaximum - originalYMinimum) / 10.0;
                mChartArea.AxisY.Maximum += yVariance;
                mChartArea.AxisY.Minimum -= yVariance;

                double originalXMaximum = mChartArea.AxisX.Maximum;
                double originalXMinimum = mChartArea.AxisX.Minimum;
                double xVariance = Math.Abs(originalXMaximum - originalXMinimum) < 1e-8 ? 1.0 : (originalXMaximum - originalXMinimum) / 10.0;
                mChartArea.AxisX.Maximum += xVariance;
                mChartArea.AxisX.Minimum -= xVariance;

                // Check for values that don't fit in range.
                // Double.MaxValue does not work with interval calculation.
                const double max = 79228162514264337593543950335.0; // Decimal.MaxValue
                if (mChartArea.AxisY.Minimum < -max || mChartArea.AxisX.Minimum < -max ||
                    mChartArea.AxisY.Maximum > max || mChartArea.AxisX.Maximum > max)
                {
                    mChart.Series.Clear();
                    mIsDataOutOfRange = true;
                    UpdateStatusLabel();
                    return;
                }

                // Two transparent, markerless points are added to the first series, one padding
                // step beyond the padded limits. With the example above they sit at Y 60 and 340.
                if (mChart.Series.Count > 0)
                {
                    DataPoint dataPoint = new DataPoint(mChartArea.AxisX.Minimum - xVariance,
                        mChartArea.AxisY.Minimum - yVariance);
                    dataPoint.Color = Color.Transparent;
                    dataPoint.MarkerStyle = MarkerStyle.None;
                    mChart.Series[0].Points.Add(dataPoint);
                    dataPoint = new DataPoint(mChartArea.AxisX.Maximum + xVariance,
                        mChartArea.AxisY.Maximum + yVariance);
                    dataPoint.Color = Color.Transparent;
                    dataPoint.MarkerStyle = MarkerStyle.None;
                    mChart.Series[0].Points.Add(dataPoint);
                }

                // Bands and the band legend are computed only once series have been drawn.
                // mBenchmarkedObject is non-null here because benchmarkedObject was obtained from
                // it.
                UpdateClassPositions();

                mControl.btnPrint.Enabled = true;
                mControl.btnResetZoom.Enabled = true;
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                ErrorHandler.HandleExceptionStatic(ex);
            }
        }

        /// <summary>
        /// Adds one series for the given points and widens the shared axis limits to cover them. A
        /// null or empty array adds nothing.
        /// </summary>
        private void CreateSeries(string seriesName, string label,
            string xAxisField, string yAxisField, Color color, MarkerStyle markerStyle,
            BenchmarkDataPoint[] dataPoints)
        {
            if (dataPoints == null || dataPoints.Length == 0)
            {
                return;
            }

            Series series = mChart.Series.Add(seriesName);
            series.BorderColor = color;
            series.BorderWidth = 1;
            series.ChartType = SeriesChartType.Line;
            series.Color = color;
            series.LegendText = label;
            series.Legend = "Default";
            series.MarkerBorderColor = Color.Black;
            series.MarkerBorderWidth = 1;
            // The diamond used for the current point is drawn larger than the other markers.
            series.MarkerSize = markerStyle == MarkerStyle.Diamond ? 12 : 10;
            series.MarkerStyle = markerStyle;
            // Binds X and Y by the named BenchmarkDataPoint properties and fills each point's
            // tooltip from its ToolTipValue property.
            series.Points.DataBind(dataPoints, xAxisField, yAxisField, "Tooltip=ToolTipValue");

            // For any X field other than Date, the border style is set to NotSet, so the points
            // show as markers without a connecting line.
            if (xAxisField != "Date")
            {
                series.BorderDashStyle = ChartDashStyle.NotSet;
            }

            // The series is sorted by Y to read its extremes and then by X, which leaves the
            // points in ascending X order.
            series.Sort(PointSortOrder.Ascending, "Y");
            double minY = series.Points[0].YValues[0];
            double maxY = series.Points[series.Points.Count - 1].YValues[0];

            series.Sort(PointSortOrder.Ascending, "X");
            double minX = series.Points[0].XValue;
            double maxX = series.Points[series.Points.Count - 1].XValue;

            // Limits only ever grow, so after all series are added they span the union of every
            // series.
            if (double.IsNaN(mChartArea.AxisX.Maximum) || maxX > mChartArea.AxisX.Maximum)
            {
                mChartArea.AxisX.Maximum = maxX;
            }

            if (double.IsNaN(mChartArea.AxisX.Minimum) || minX < mChartArea.AxisX.Minimum)
            {
                mChartArea.AxisX.Minimum = minX;
            }

            if (double.IsNaN(mChartArea.AxisY.Maximum) || maxY > mChartArea.AxisY.Maximum)
            {
                mChartArea.AxisY.Maximum = maxY;
            }

            if (double.IsNaN(mChartArea.AxisY.Minimum) || minY < mChartArea.AxisY.Minimum)
            {
                mChartArea.AxisY.Minimum = minY;
            }
        }

        private void HandleChartAxisViewChanged(object sender, ViewEventArgs e)
        {
        }

        #endregion

        #region Classes

        /// <summary>
        /// Fills the Y bands behind the series when the chart area is painted. Each band is clipped
        /// to the visible Y range and spans the visible X range, so the bands follow the user's
        /// zoom.
        /// </summary>
        private void HandleChartPrePaint(object sender, ChartPaintEventArgs e)
        {
            try
            {
                if (mBenchmarkedObject == null || e.ChartElement != mChartArea || mChart.Series.Count == 0 ||
                    mClassPositions == null)
                {
                    return;
                }

                ChartGraphics graphics = e.ChartGraphics;
                double viewMinimum = mChartArea.AxisY.ScaleView.ViewMinimum;
                double viewMaximum = mChartArea.AxisY.ScaleView.ViewMaximum;

                RectangleF relativeRectangle = new RectangleF();
                // GetPositionFromAxis returns chart-relative coordinates; GetAbsoluteRectangle
                // below converts them to pixels for drawing.
                relativeRectangle.X = (float)graphics.GetPositionFromAxis(mChartArea.Name, AxisName.X,
                    mChartArea.AxisX.ScaleView.ViewMinimum);
                relativeRectangle.Width = (float)graphics.GetPositionFromAxis(mChartArea.Name, AxisName.X,
                    mChartArea.AxisX.ScaleView.ViewMaximum) - relativeRectangle.X;

                for (int classPosition = 0; classPosition < mClassPositions.Length; classPosition++)
                {
                    if (mClassColors[classPosition] == Color.Transparent)
                    {
                        continue;
                    }

                    // The first band is open below, and the last band reaches double.MaxValue
                    // through the seventh position.
                    double minY = Double.MinValue;
                    double maxY = Double.MaxValue;
                    if (classPosition > 0)
                    {
                        minY = mClassPositions[classPosition - 1];
                    }

                    if (classPosition < mClassPositions.Length)
                    {
                        maxY = mClassPositions[classPosition];
                    }

                    // Bands entirely outside the visible range are skipped, and the rest are
                    // clamped to it. For example, with a view of 150 to 250 the band 140 to 160 is
                    // drawn from 150 to 160.
                    if (maxY < viewMinimum || minY > viewMaximum)
                    {
                        continue;
                    }

                    if (minY < viewMinimum)
                    {
                        minY = viewMinimum;
                    }

                    if (maxY > viewMaximum)
                    {
                        maxY = viewMaximum;
                    }

                    // The top edge is taken from maxY because higher values sit nearer the top of
                    // the plot.
                    relativeRectangle.Y = (float)graphics.GetPositionFromAxis(mChartArea.Name, AxisName.Y, maxY);
                    relativeRectangle.Height =
                        (float)graphics.GetPositionFromAxis(mChartArea.Name, AxisName.Y, minY) - relativeRectangle.Y;
                    RectangleF absoluteRectangle = graphics.GetAbsoluteRectangle(relativeRectangle);

                    using (SolidBrush brush = new SolidBrush(mClassColors[classPosition]))
                    {
                        graphics.Graphics.FillRectangle(brush, absoluteRectangle);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
        }

        /// <summary>
        /// Builds the band bounds and colours from the attached job's thresholds and calls
        /// UpdateClassLegend. The colours mirror around the average: high, medium, low, none, low,
        /// medium, high.
        /// </summary>
        private void UpdateClassPositions()
        {
            Color colorLow = Color.FromArgb(mBenchmarkedObject.JobAttachedTo.BenchmarkFlagColorLow);
            Color colorMed = Color.FromArgb(mBenchmarkedObject.JobAttachedTo.BenchmarkFlagColorMed);
            Color colorHigh = Color.FromArgb(mBenchmarkedObject.JobAttachedTo.BenchmarkFlagColorHigh);
            mClassColors = new Color[] { colorHigh, colorMed, colorLow, Color.Transparent, colorLow, colorMed, colorHigh };

            double[] classPositions = new double[7];
            double averageYValue = 0;
            if (mDataPoints == null || mDataPoints.Average == null)
            {
                classPositions = null;
            }
            else
            {
                IBenchmarkedObject benchmarkedObject = GetBenchmarkedObject();

                // The suffix is always appended here, whereas ResetChart appends it only for
                // view-dependent columns. The reflected property must hold a double for the
                // unboxing cast.
                string yAxisFieldValue = benchmarkedObject.BenchmarkYAxisField + "Value";

                averageYValue = (double)typeof(BenchmarkDataPoint)
                    .GetProperty(yAxisFieldValue)
                    .GetValue(mDataPoints.Average, null);

                // In standard-deviation mode the bounds are average ± flag × deviation. For
                // example, an average of 200, deviation 10 and flags 1, 2, 3 give 170, 180, 190,
                // 210, 220, 230, then MaxValue.
                bool isStdDev = mBenchmarkedObject.JobAttachedTo.IsBenchmarkFlagStandardDeviation;
                double benchmarkFlagLow = isStdDev ? mBenchmarkedObject.JobAttachedTo.BenchmarkFlagStdDevLow : mBenchmarkedObject.JobAttachedTo.BenchmarkFlagPercentLow;
                double benchmarkFlagMed = isStdDev ? mBenchmarkedObject.JobAttachedTo.BenchmarkFlagStdDevMed : mBenchmarkedObject.JobAttachedTo.BenchmarkFlagPercentMed;
                double benchmarkFlagHigh = isStdDev ? mBenchmarkedObject.JobAttachedTo.BenchmarkFlagStdDevHigh : mBenchmarkedObject.JobAttachedTo.BenchmarkFlagPercentHigh;

                if (isStdDev)
                {
                    // The deviation comes from the Benchmark object's field + "StdDev" column.
                    // Secondary fields use the raw property value; other fields use the display
                    // value of the column quantity, converted to the displayed currency for
                    // currency columns.
                    string yAxisStdDevField = benchmarkedObject.BenchmarkYAxisField + "StdDev";
                    double stdDev = 0;
                    if (benchmarkedObject.Benchmark != null)
                    {
                        if (benchmarkedObject.BenchmarkYAxisField.IndexOf("Secondary") > -1)
                        {
                            stdDev = (double)((BusinessObject)benchmarkedObject.Benchmark).GetPropertyValue(
                                    mBenchmarkFactory.GetColumnInfo(yAxisStdDevField));
                        }
                        else
                        {
                            stdDev = ((BusinessObject)benchmarkedObject.Benchmark).GetColumnQuantity(yAxisStdDevField).DisplayValue;
                            if (((BusinessObject)benchmarkedObject.Benchmark).Factory.GetColumnInfo(yAxisStdDevField).mIsCurrencyDependentColumn)
                            {
                                stdDev = CurrencyValue.GetDisplayValue(stdDev, ((BusinessObject)benchmarkedObject.Benchmark).DisplayedCurrency);
                            }
                        }
                    }

                    // A missing Benchmark leaves the deviation at 0, and any zero deviation
                    // produces no bands.
                    if (Math.Abs(stdDev) < 1e-8)
                    {
                        classPositions = null;
                    }
                    else
                    {
                        classPositions[0] = averageYValue - (benchmarkFlagHigh * stdDev);
                        classPositions[1] = averageYValue - (benchmarkFlagMed * stdDev);
                        classPositions[2] = averageYValue - (benchmarkFlagLow * stdDev);
                        classPositions[3] = averageYValue + (benchmarkFlagLow * stdDev);
                        classPositions[4] = averageYValue + (benchmarkFlagMed * stdDev);
                        classPositions[5] = averageYValue + (benchmarkFlagHigh * stdDev);
                        classPositions[6] = double.MaxValue;
                    }
                }
                else
                {
                    // In percent mode the bounds are the average ± average × flag / 100. For
                    // example, an average of 200 and flags 10, 20, 30 give 140, 160, 180, 220,
                    // 240, 260, then MaxValue. A zero average produces no bands.
                    if (Math.Abs(averageYValue) < 1e-8)
                    {
                        classPositions = null;
                    }
                    else
                    {
                        classPositions[0] = averageYValue - (averageYValue * benchmarkFlagHigh / 100);
                        classPositions[1] = averageYValue - (averageYValue * benchmarkFlagMed / 100);
                        classPositions[2] = averageYValue - (averageYValue * benchmarkFlagLow / 100);
                        classPositions[3] = averageYValue + (averageYValue * benchmarkFlagLow / 100);
                        classPositions[4] = averageYValue + (averageYValue * benchmarkFlagMed / 100);
                        classPositions[5] = averageYValue + (averageYValue * benchmarkFlagHigh / 100);
                        classPositions[6] = double.MaxValue;
                    }
                }
            }

            // The legend is rebuilt even when there are no bands.
            mClassPositions = classPositions;

            UpdateClassLegend();
        }

        /// <summary>
        /// Refills the band legend, Legends[0] since the constructor inserted it there: one
        /// transparent caption entry, then one entry per threshold colour. The legend branch is
        /// chosen by IsBenchmarkFlagPercent, not by the standard-deviation flag.
        /// </summary>
        private void UpdateClassLegend()
        {
            Job job = mBenchmarkedObject.JobAttachedTo;
            Legend classLegend = mChart.Legends[0];
            classLegend.CustomItems.Clear();

            if (job.IsBenchmarkFlagPercent)
            {
                classLegend.CustomItems.Add(Color.Transparent, "% variance from average");
                // Only the upper bound of each range goes through P0 after dividing by 100. For
                // example, low 10 and medium 20 read "10-20%".
                classLegend.CustomItems.Add(Color.FromArgb(job.BenchmarkFlagColorLow),
                    String.Format("{0}-{1:P0}", job.BenchmarkFlagPercentLow, job.BenchmarkFlagPercentMed / 100.0));
                classLegend.CustomItems.Add(Color.FromArgb(job.BenchmarkFlagColorMed),
                    String.Format("{0}-{1:P0}", job.BenchmarkFlagPercentMed, job.BenchmarkFlagPercentHigh / 100.0));
                classLegend.CustomItems.Add(Color.FromArgb(job.BenchmarkFlagColorHigh),
                    String.Format(">{0:P0}", job.BenchmarkFlagPercentHigh / 100.0));
            }
            else
            {
                classLegend.CustomItems.Add(Color.Transparent, "Standard deviations from norm");
                classLegend.CustomItems.Add(Color.FromArgb(job.BenchmarkFlagColorLow),
                    String.Format("{0}-{1}", job.BenchmarkFlagStdDevLow, (double)job.BenchmarkFlagStdDevMed));
                classLegend.CustomItems.Add(Color.FromArgb(job.BenchmarkFlagColorMed),
                    String.Format("{0}-{1}", job.BenchmarkFlagStdDevMed, (double)job.BenchmarkFlagStdDevHigh));
                classLegend.CustomItems.Add(Color.FromArgb(job.BenchmarkFlagColorHigh),
                    String.Format(">{0}", (double)job.BenchmarkFlagStdDevHigh));
            }

            // Only the transparent caption entry gets the NotSet border style.
            classLegend.CustomItems[0].BorderDashStyle = ChartDashStyle.NotSet;
        }

        #endregion

        #region Status

        /// <summary>
        /// Uses the first chart title, creating it if the chart has none, docked over the plot
        /// area. Loading takes priority over a load error, which takes priority over out-of-range
        /// data, and the title is hidden when none applies.
        /// </summary>
        private void UpdateStatusLabel()
        {
            if (mChart.Titles.Count == 0)
            {
                mChart.Titles.Add("");
            }
            Title title = mChart.Titles[0];

            title.Alignment = ContentAlignment.MiddleCenter;
            title.DockedToChartArea = mChartArea.Name;
            title.Text = string.Empty;
            if (mChartStatus == BenchmarkChartStatus.Loading)
            {
                title.Text = UIContent.BenchmarkLoading;
            }
            else if (mChartStatus == BenchmarkChartStatus.NotAvailable && mChartStatusError != null)
            {
                title.Text = mChartStatusError;
            }
            else if (mIsDataOutOfRange)
            {
                title.Text = UIContent.BenchmarkDataOutOfRange;
            }
            title.Visible = title.Text != string.Empty;
        }

        #endregion

        #region Jobs

        /// <summary>
        /// Handles refreshing of benchmarked job and benchmarks, if any of them have been updated.
        /// </summary>
        private void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs arg)
        {
            if (mBenchmarkedObject == null)
            {
                return;
            }

            if (GuiThreadInvoker.InvokeRequired)
            {
                // Re-posts the same handler with the same arguments so the chart is touched only
                // on the GUI thread.
                GuiThreadInvoker.BeginInvoke(mJobsUpdatedHandler, new object[] { arg });
                return;
            }

            foreach (BusinessObjectUpdatedEventArgs updatedArgs in arg.UpdatedArgsList)
            {
                // Refresh if benchmarked job or benchmarks has changed
                if (updatedArgs.UpdatedObject == mBenchmarkedObject.JobAttachedTo)
                {
                    foreach (string columnName in updatedArgs.ColumnNames)
                    {
                        if (columnName.StartsWith("BenchmarkFlag") || columnName == "IsBenchmarkFlagStandardDeviation")
                        {
                            // Returning after the first match limits a batch of updates to one
                            // rebuild.
                            ResetChart();
                            return;
                        }
                    }
                }
            }
        }

        #endregion

        #region Benchmarked objects

        /// <summary>
        /// When the benchmarked object is changed, check if the current column
        /// is one that we're interested in from a benchmarking perspective. If it is,
        /// refresh the data.
        /// </summary>
        private void HandleBenchmarkedObjectsUpdated(BusinessObjectUpdatedEventArgs arg)
        {
            if (mBenchmarkedObject == null
                || ! (arg.Contains("BenchmarkLastUpdated") || arg.Contains("BenchmarkJobFilterOverrideAsEstimated")
                || arg.Contains("BenchmarkJobFilterOverrideAsBuilt")
                || arg.Contains(mBenchmarkFactory.GetDataPointFactory().CurrentDataPointFields)))
            {
                return;
            }

            if (GuiThreadInvoker.InvokeRequired)
            {
                GuiThreadInvoker.BeginInvoke(mBenchmarkedObjectsUpdatedHandler, new object[] { arg });
                return;
            }

            RefreshData();
        }

        #endregion

        #region Currency and UOM

        /// <summary>
        /// Both handlers rebuild from the loaded points, so the axis formats, titles and bound
        /// values are reapplied for the new display setting.
        /// </summary>
        private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
        {
            ResetChart();
        }

        private void HandleUnitOfMeasureViewModeUpdated(object sender, UnitOfMeasureViewModeUpdatedEventArgs e)
        {
            ResetChart();
        }

        #endregion

        #region Settings/Controls

        /// <summary>
        /// Opens the settings dialog on the first selected object's job, passing the full selection
        /// and initialising the dialog with the benchmark factory. RefreshData runs once
        /// ShowRecordDialog returns.
        /// </summary>
        private void btnBenchmarkSettings_Click(object sender, EventArgs e)
        {
            if (mBenchmarkedObjects != null && mBenchmarkedObjects.Count > 0)
            {
                DialogManager.Instance.ShowRecordDialog(
                    ((BusinessObject)mBenchmarkedObjects[0]).JobAttachedTo,
                    typeof(GUI.BenchmarkSettingsDialog),
                    mBenchmarkedObjects,
                    (INavigator)null,
                    false,
                    true,
                    true,
                    (object[])null, x => ((GUI.BenchmarkSettingsDialog)x).Initialize(mBenchmarkFactory));
                RefreshData();
            }
        }

        /// <summary>
        /// Resetting the zoom rebuilds the entire chart, which also clears the scale views.
        /// </summary>
        private void btnResetZoom_Click(object sender, EventArgs e)
        {
            ResetChart();
        }

        private void HandleControlPaint(object sender, PaintEventArgs e)
        {
            if (mIsVisibilityRefreshNeeded)
            {
                RefreshData();
            }
        }

        /// <summary>
        /// Returns false when the control is disposed, not Visible, has no handle, lies on no
        /// monitor, or sits under a dock panel that is not Visible. Only the nearest dock panel
        /// ancestor is checked. An exception is logged at information level and counts as visible.
        /// </summary>
        private bool CheckVisibility()
        {
            try
            {
                if (mControl == null || mControl.IsDisposed || !mControl.Visible || !mControl.IsHandleCreated)
                {
                    return false;
                }

                const uint defaultToNull = 0;
                // With the flag value 0, MonitorFromWindow returns a null handle when the window
                // intersects no display monitor.
                IntPtr currentDisplayMonitorHandle = Win32.MonitorFromWindow(new System.Runtime.InteropServices.HandleRef(null, mControl.Handle), defaultToNull);
                if (IntPtr.Zero.Equals(currentDisplayMonitorHandle))
                {
                    return false;
                }

                Control ancestor = mControl;
                while (ancestor != null)
                {
                    ancestor = ancestor.Parent;
                    DevExpress.XtraBars.Docking.DockPanel dockPanel = ancestor as DevExpress.XtraBars.Docking.DockPanel;
                    if (dockPanel != null)
                    {
                        if (dockPanel.Visibility == DevExpress.XtraBars.Docking.DockVisibility.Visible)
                        {
                            break;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(Level.Information, ex);
            }

            return true;
        }

        /// <summary>
        /// Gets the image of the chart. This image can be resized to any dimensions.
        /// </summary>
        /// <param name="size">The size.</param>
        public Image GetChartImage(Size size)
        {
            Bitmap bitmap = new Bitmap(size.Width, size.Height);
            Graphics printGraphics = Graphics.FromImage(bitmap);
            mChart.Printing.PrintPaint(printGraphics, new Rectangle(0, 0, size.Width, size.Height));
            return bitmap;
        }

        /// <summary>
        /// Gets the data points that are plotted on the graph.  Includes as-built, as-estimated,
        /// average and current data points (if present).
        /// </summary>
        public List<BenchmarkDataPoint> GetDataPoints()
        {
            List<BenchmarkDataPoint> dataPoints = new List<BenchmarkDataPoint>();
            if (mDataPoints.AsBuilt != null)
                dataPoints.AddRange(mDataPoints.AsBuilt);
            if (mDataPoints.AsEstimated != null)
                dataPoints.AddRange(mDataPoints.AsEstimated);
            if (mDataPoints.Average != null)
                dataPoints.Add(mDataPoints.Average);
            if (mDataPoints.Current != null)
                dataPoints.Add(mDataPoints.Current);

            return dataPoints;
        }

        /// <summary>
        /// Exceptions thrown by Print subscribers are logged and handed to the error handler
        /// instead of propagating out of the click.
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {
            try
            {
                if (Print != null)
                {
                    Print(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                ErrorHandler.Instance.HandleException(ex);
            }
        }

        #endregion

        #region Nested type: BenchmarkChartStatus

        /// <summary>
        /// NotShown is the default, set when nothing is benchmarked. NotAvailable carries the error
        /// text in mChartStatusError. Loading and Loaded follow the data point load.
        /// </summary>
        public enum BenchmarkChartStatus
        {
            NotShown,
            NotAvailable,
            Loading,
            Loaded
        }

        #endregion
    }
}
