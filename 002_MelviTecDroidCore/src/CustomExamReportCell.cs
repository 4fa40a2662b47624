/*
 * Draws a horizontal bar chart inside a vertical LinearLayout: each data point is a child view
 * whose width shows its value, while the axes, tick marks and value labels are painted directly on
 * the canvas. GenerateChart builds one child per category and series pair from AxisCategoryNames
 * and ChartSeries, and UpdateChartData matches those children against new series data by series
 * name and category key. On each draw, DrawChart paints the axes and then DrawBar sizes every
 * child through its layout parameters, so categories, series and children should be in place
 * before the view is drawn. The value range comes from the optional minimum and maximum properties
 * or, when these are unset, from the data.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AuditApp.Android.Constants;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.DroidCore {
    public class CustomExamReportCell : LinearLayout {

        private Context m_context;

        /// <summary>
        /// Horizontal margin in dp on both sides of the plot, converted to pixels wherever it is
        /// used.
        /// </summary>
        private const float m_axisXPadding = 10;
        private const float m_axisBotomPadding = 24;
        /// <summary>
        /// Fraction of each category slot left empty, split half above and half below the
        /// category's group of bars.
        /// </summary>
        private const float m_chartInterCategoryPadding = 0.15f;
        private const float m_chartInterSeriesPadding = 0.12f;

        public List<string> AxisCategoryNames { get; set; }
        public List<CUIBarChartSeries> ChartSeries { get; set; }
        public float? AxisYMinimumValue { get; set; }
        public float? AxisYMaximumValue { get; set; }
        public float? AxisYMajorTickInterval { get; set; }

        /// <summary>
        /// Child views for the data points, each identified by its series name and category key;
        /// DrawBar looks bars up here, so every entry must also be a child of this layout.
        /// </summary>
        List<ChartDataView> m_chartDataPointViewList;

        public CustomExamReportCell(Context context) : base(context) {
            // A LinearLayout does not run OnDraw by default, so drawing must be enabled for the
            // axes to appear.
            SetWillNotDraw(false);
            this.Orientation = Orientation.Vertical;
            m_context = context;
            AxisCategoryNames = new List<string>();
            ChartSeries = new List<CUIBarChartSeries>();
            m_chartDataPointViewList = new List<ChartDataView>();
        }

        public CustomExamReportCell(Context context, IAttributeSet attrs) : base(context, attrs) {
            SetWillNotDraw(false);
            this.Orientation = Orientation.Vertical;
            m_context = context;
            AxisCategoryNames = new List<string>();
            ChartSeries = new List<CUIBarChartSeries>();
            m_chartDataPointViewList = new List<ChartDataView>();
        }

        /// <summary>
        /// Old point views are removed from the layout before the list is cleared, so repeated
        /// calls do not leave stale bars behind.
        /// </summary>
        public void GenerateChart() {
            foreach(var _subView in m_chartDataPointViewList) {
                this.RemoveView(_subView);
            }
            m_chartDataPointViewList.Clear();

            // Views are created category by category and, within a category, in series order; a
            // series with no value for a category gets no view there.
            foreach (var _category in AxisCategoryNames){
                foreach (var _serie in ChartSeries) {
                    if(_serie.SeriesData.ContainsKey(_category)) {
                        var _dataView = new ChartDataView(m_context, _serie.SeriesName, _category, _serie.SeriesData[_category]);
                        _dataView.SetBackgroundColor(_serie.SeriesColor);
                        m_chartDataPointViewList.Add(_dataView);
                    }
                }
            }

            foreach(var _dataView in m_chartDataPointViewList){
                this.AddView(_dataView);
            }
        }

        /// <summary>
        /// Views whose series or key no longer appear are removed, matching views keep their object
        /// and only take the new value, and points without a view get a new one appended after the
        /// existing children.
        /// </summary>
        public void UpdateChartData(List<CUIBarChartSeries> aNewSeriesData, bool aIsAnimated) {
            List<ChartDataView> _viewForDel = new List<ChartDataView>(); ;
            foreach(var _view in m_chartDataPointViewList){
                // A view is kept only while the new series data still has a series of the same
                // name containing its key.
                var _newSerie = aNewSeriesData.Where(x => x.SeriesName == _view.SeriesName && x.SeriesData.ContainsKey(_view.PointDataKey)).FirstOrDefault();
                if(_newSerie == null){
                    _viewForDel.Add(_view);
                }
            }
            foreach(var _viewToDel in _viewForDel){
                this.RemoveView(_viewToDel);
                m_chartDataPointViewList.Remove(_viewToDel);
            }
            // Replacing ChartSeries here means the next draw computes the axis range and bar slots
            // from the new data.
            this.ChartSeries = aNewSeriesData;
            foreach(var _newSerie in aNewSeriesData){
                var _seriePointViewArray = m_chartDataPointViewList.Where(x => x.SeriesName == _newSerie.SeriesName).ToList();
                foreach(var _serieDataPoint in _newSerie.SeriesData){
                    var _pointViewArray = _seriePointViewArray.Where(x => x.PointDataKey == _serieDataPoint.Key).FirstOrDefault();
                    if(_pointViewArray == null ){
                        _pointViewArray = new ChartDataView(this.m_context, _newSerie.SeriesName, _serieDataPoint.Key, _serieDataPoint.Value);
                        this.AddView(_pointViewArray);
                        m_chartDataPointViewList.Add(_pointViewArray);
                    }
                    else {
                        _pointViewArray.PointDataValue = _serieDataPoint.Value;
                    }
                    // The colour is set again on kept views as well, so a series whose colour
                    // changed is redrawn in its new colour.
                    _pointViewArray.SetBackgroundColor(_newSerie.SeriesColor);
                }
            }
        }
        
        /// <summary>
        /// Returns the fixed minimum when set, otherwise the smallest value across all series; for
        /// series {2, 5} and {1, 7} this gives 1. Min on a series with no data points throws
        /// InvalidOperationException, and with no series at all the result stays float.MaxValue.
        /// </summary>
        float CalculateAxisYStartValue() {
            if (this.AxisYMinimumValue != null)
                return this.AxisYMinimumValue.Value;
            float _left = float.MaxValue;
            foreach (var series in this.ChartSeries) {
                var _minVal = series.SeriesData.Select(x => x.Value).Min();
                if (_left > _minVal)
                    _left = _minVal;
            }
            return _left;
        }

        /// <summary>
        /// Mirror of the start value: the fixed maximum, otherwise the largest value across all
        /// series, giving 7 for series {2, 5} and {1, 7}.
        /// </summary>
        float CalculateAxisYEndValue() {
            if (this.AxisYMaximumValue != null)
                return this.AxisYMaximumValue.Value;
            float _right = float.MinValue;
            foreach (var series in this.ChartSeries) {
                var _maxVal = series.SeriesData.Select(x => x.Value).Max();
                if (_right < _maxVal)
                    _right = _maxVal;
            }
            return _right;
        }

        protected override void OnDraw(Canvas canvas) {
            base.OnDraw(canvas);

            if (canvas != null){
                this.DrawChart(canvas);
            }
        }

        void DrawChart(Canvas rect) {
            var _path = new Path();


            var _canvas = rect;
            // The vertical axis runs from the top of the clip bounds down to the origin, which
            // sits the bottom padding above the bottom edge.
            var _axisTopLocation = new Point(_canvas.ClipBounds.Left + AndroidUtility.ConvertDpToPixels(m_context,m_axisXPadding), _canvas.ClipBounds.Top);
            var _axisOriginLocation = new Point(_canvas.ClipBounds.Left + AndroidUtility.ConvertDpToPixels(m_context,m_axisXPadding), _canvas.ClipBounds.Bottom - AndroidUtility.ConvertDpToPixels(m_context, m_axisBotomPadding));
            // Plot width from the origin to the right edge minus the right padding.
            float axisActualWidth = _canvas.ClipBounds.Right - AndroidUtility.ConvertDpToPixels(m_context, m_axisXPadding) - _axisOriginLocation.X;



            var _axisLinePaint = new Paint();
            _axisLinePaint.Color = AndroidUtility.ParseHexStringToColor("#1A1A1A"); 
            _axisLinePaint.StrokeWidth = AndroidUtility.ConvertDpToPixels(m_context, 1);

            var tickMarkPaint = new Paint();
            tickMarkPaint.Color = AndroidUtility.ParseHexStringToColor("#FF0000");
            tickMarkPaint.StrokeWidth = AndroidUtility.ConvertDpToPixels(m_context, 1);

            rect.DrawLine(_axisTopLocation.X, _axisTopLocation.Y, _axisOriginLocation.X, _axisOriginLocation.Y, _axisLinePaint);
            rect.DrawLine(_axisOriginLocation.X, _axisOriginLocation.Y, _canvas.ClipBounds.Right - AndroidUtility.ConvertDpToPixels(m_context, m_axisXPadding), _axisOriginLocation.Y, _axisLinePaint);
            

            var startValue = CalculateAxisYStartValue();
            var endValue = CalculateAxisYEndValue();
            var valueRange = endValue - startValue;
            float _tickMarkInterval;
            if (this.AxisYMajorTickInterval != null)
                _tickMarkInterval = this.AxisYMajorTickInterval.Value;
            else {
                // Without a fixed interval, about one tick per 40 pixels is used: a 400 px wide
                // plot gives 10 ticks, so a range of 0 to 50 gets an interval of 5.
                double _numOfAxisTickMark = Math.Floor(axisActualWidth / 40f);
                _tickMarkInterval = (float)((endValue - startValue) / _numOfAxisTickMark);
            }

            float _smallestAxisValue = startValue;


           var _labelFont = new Paint();
            _labelFont.SetStyle(Paint.Style.Fill);
            // Labels use 10 sp on phones and 14 sp otherwise.
            if(Utility.GetUserInterfaceIdiomIsPhone()){
                _labelFont.TextSize = AndroidUtility.ConvertSpToPixels(m_context, m_axisXPadding);
            } else {
                _labelFont.TextSize = AndroidUtility.ConvertSpToPixels(m_context, 14);
            }


            // Each tick is placed by its fraction of the value range across the plot width; with
            // range 0 to 50 and width 400, the value 25 lands 200 px right of the origin.
            while (_smallestAxisValue <= endValue) {
                var _tickOffset = _axisOriginLocation.X + ((_smallestAxisValue - startValue) / valueRange) * axisActualWidth;
                rect.DrawLine(_tickOffset, _axisOriginLocation.Y, _tickOffset, _axisOriginLocation.Y + AndroidUtility.ConvertDpToPixels(m_context,5), _axisLinePaint);

                var _labelMargin = 5;
                var _tickMarkPointX = _tickOffset - _labelFont.TextSize/2 - _labelMargin;
                // A tick that lands exactly on the end value gets a wider margin, moving its label
                // further left than the others.
                if (_smallestAxisValue == endValue) {
                    _labelMargin = 15;
                    _tickMarkPointX = _tickOffset - _labelFont.TextSize/2 - _labelMargin;
                }
                var _label = _smallestAxisValue.ToString("0.##");
                rect.DrawText(_label, _tickMarkPointX, _axisOriginLocation.Y + AndroidUtility.ConvertDpToPixels(m_context,m_axisBotomPadding), _labelFont);

                // A zero interval would never advance the value, so the loop stops after the first
                // tick.
                if (_tickMarkInterval == 0)
                    break;
                _smallestAxisValue = _smallestAxisValue + _tickMarkInterval;
            }
            System.Console.WriteLine("DrawChart");


            // Bars are sized after the axes are painted, using the same start and end values.
            DrawBar(rect);


        }

        public void DrawBar(Canvas rect) {
            // Frame for the bars: its left edge is the axis padding and its bottom is the bottom
            // padding above the canvas bottom.
            var _chartFrame = new Rect(AndroidUtility.ConvertDpToPixels(m_context, m_axisXPadding), 0, rect.ClipBounds.Right - 2 * AndroidUtility.ConvertDpToPixels(m_context, m_axisXPadding), rect.ClipBounds.Bottom - AndroidUtility.ConvertDpToPixels(m_context, m_axisBotomPadding));

            if (this.AxisCategoryNames.Count == 0)
                return;
            // Each category gets an equal slice of the frame height, and this integer division
            // drops any remainder. With a height of 300 and 3 categories the slot is 100, the
            // padding is 7.5 on each side and 85 is left for the bars.
            var separatorWidth = _chartFrame.Height() / this.AxisCategoryNames.Count();
            var interCategoryPadding = separatorWidth * m_chartInterCategoryPadding / 2;
            var _categoryActualHeight = separatorWidth - 2 * interCategoryPadding;

            // The category's bar space is shared equally between series: 85 split over 2 series
            // gives 42.5 each, with 2.55 padding on each side, leaving a bar 37.4 high.
            var _singleBarHeight = _categoryActualHeight / this.ChartSeries.Count;
            var _interSeriesPadding = _singleBarHeight * m_chartInterSeriesPadding / 2;
            var _barActualHeight = _singleBarHeight - 2 * _interSeriesPadding;

            var startValue = CalculateAxisYStartValue();
            var endValue = CalculateAxisYEndValue();
            var valueRange = endValue - startValue;

            for (var _categoryIndex = 0; _categoryIndex < this.AxisCategoryNames.Count; _categoryIndex++) {
                var _categoryName = this.AxisCategoryNames[_categoryIndex];
                Console.WriteLine(_categoryName);
                for (var _seriesIndex = 0; _seriesIndex < this.ChartSeries.Count; _seriesIndex++) {
                    var _serie = this.ChartSeries[_seriesIndex];
                    // Bars are found by series name and category key; a pair with no view is
                    // skipped and takes no space of its own.
                    var pointView = m_chartDataPointViewList.Where(x => x.SeriesName == _serie.SeriesName && x.PointDataKey == _categoryName).FirstOrDefault();
                    if (pointView != null) {
                        // Any running animation is cleared only on the first series' view in each
                        // category.
                        if (_seriesIndex == 0) {
                            pointView.ClearAnimation();
                        }

                        var _barYPosition = _chartFrame.Top + _categoryIndex * separatorWidth + interCategoryPadding + _seriesIndex * _singleBarHeight + _interSeriesPadding;
                        // The value's fraction of the range is multiplied by the frame's right
                        // edge: 30 in a range of 0 to 60 gives half of it.
                        var _normalizedBarWidth = (pointView.PointDataValue - startValue) / valueRange;
                        Console.WriteLine("Height:" + _normalizedBarWidth.ToString());
                        var _barWidth = _normalizedBarWidth * _chartFrame.Right;


                        LinearLayout.LayoutParams LP = new LinearLayout.LayoutParams((int)_barWidth, (int)_barActualHeight);

            

                        // The top margin takes the inter-series padding in dp, and the vertical
                        // LinearLayout stacks the bars in child order, so their positions follow
                        // that order.
                        LP.SetMargins(AndroidUtility.ConvertDpToPixels(m_context,m_axisXPadding), AndroidUtility.ConvertDpToPixels(m_context,_interSeriesPadding), 0, 0);

                        // Assigning layout parameters makes the layout measure and place the bar
                        // again with its new width and height.
                        pointView.LayoutParameters = LP;
                    }
                }
            }

            System.Console.WriteLine("DrawBar");
        }

        /// <summary>
        /// One bar in the chart, holding the series name, category key and value that the chart
        /// uses to match it with the data.
        /// </summary>
        class ChartDataView : LinearLayout {
            Context m_context;

            public string SeriesName { get; set; }
            public string PointDataKey { get; set; }
            public float PointDataValue { get; set; }

            public ChartDataView(Context context) : base(context) {
                m_context = context;
                this.LayoutTransition = new LayoutTransition();
            }
            public ChartDataView(Context context, IAttributeSet attrs) : base(context, attrs) {
                m_context = context;
                this.LayoutTransition = new LayoutTransition();
            }
            public ChartDataView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
                m_context = context;
                this.LayoutTransition = new LayoutTransition();
            }

            public ChartDataView(Context context, string aSeriesName, string aPointDataKey, float aPointDataValue) : base(context){
                m_context = context;
                this.SeriesName = aSeriesName;
                this.PointDataKey = aPointDataKey;
                this.PointDataValue = aPointDataValue;
                this.LayoutTransition = new LayoutTransition();

                // Scales only the width from zero to full size over one second, so the bar grows
                // out from its left edge, and it keeps its final size once the animation ends.
                ScaleAnimation fade_in = new ScaleAnimation(0.0f, 1.0f, 1.0f, 1.0f);
                fade_in.Duration = 1000;
                fade_in.FillAfter=(true);
                this.Animation = fade_in;
            }
        }
    }
}
