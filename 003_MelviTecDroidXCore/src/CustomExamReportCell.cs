/*
 * Shows a horizontal bar chart inside a vertical LinearLayout. Each bar is a child view for one
 * series and category pair, while the axes, value ticks and labels are painted on the canvas.
 * GenerateChart rebuilds every bar from AxisCategoryNames and ChartSeries, and UpdateChartData
 * reconciles the existing bars with new series data; both share m_chartDataPointViewList with the
 * drawing code. On each draw, OnDraw paints the value axis along the bottom, then DrawBar resizes
 * every bar through its layout parameters, so bar lengths follow the data as of the latest draw.
 * Categories and series must be set before GenerateChart runs and before the view draws.
 */
using MelviTec.BusinessModel;
using MelviTec.Constant;
using AndroidX.RecyclerView.Widget;
using Android.Graphics;
using Android.Widget;
using AndroidX.AppCompat.App;
using System.Collections.Generic;
using System.Linq;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MelviTec.DroidXCore
{
    public class CustomExamReportCell : LinearLayout
    {
        private Context m_context;
        /// <summary>
        /// Horizontal inset in dp on both sides of the plot; on phones the label text size also
        /// reuses this value, as sp.
        /// </summary>
        private const float m_axisXPadding = 10;
        /// <summary>
        /// Space in dp kept below the value axis for tick marks and labels; each label's baseline
        /// sits this far below the axis line.
        /// </summary>
        private const float m_axisBotomPadding = 24;
        /// <summary>
        /// Fraction of each category's vertical band kept as gap: a 166 px band leaves 24.9 px gap
        /// and 141.1 px for the series.
        /// </summary>
        private const float m_chartInterCategoryPadding = 0.15f;
        /// <summary>
        /// Fraction of each series slot kept as padding, split evenly above and below the bar.
        /// </summary>
        private const float m_chartInterSeriesPadding = 0.12f;
        /// <summary>
        /// Bar views the chart currently owns, in the order they were added as children; DrawBar
        /// finds each bar here by series name and category key.
        /// </summary>
        private List<ChartDataView> m_chartDataPointViewList;

        /// <summary>
        /// Bar view for one data point; the chart identifies it by SeriesName plus PointDataKey and
        /// sizes it from PointDataValue.
        /// </summary>
        class ChartDataView : LinearLayout
        {
            private Context m_context;
            public string SeriesName { get; set; }

            public string PointDataKey { get; set; }

            public float PointDataValue { get; set; }

            public ChartDataView(Context context) : base(context)
            {
                m_context = context;
                LayoutTransition = new Android.Animation.LayoutTransition();
            }

            public ChartDataView(Context context, IAttributeSet attrs) : base(context, attrs)
            {
                m_context = context;
                LayoutTransition = new Android.Animation.LayoutTransition();
            }

            public ChartDataView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
            {
                m_context = context;
                LayoutTransition = new Android.Animation.LayoutTransition();
            }

            public ChartDataView(Context context, string aSeriesName, string aPointDataKey, float aPointDataValue) : base(context)
            {
                m_context = context;
                SeriesName = aSeriesName;
                PointDataKey = aPointDataKey;
                PointDataValue = aPointDataValue;
                LayoutTransition = new Android.Animation.LayoutTransition();
                // Scales the bar horizontally from zero to full width over 1000 ms with its height
                // fixed, and FillAfter holds the full-size end state. The default pivot is the
                // left edge, so the bar grows rightward.
                var animation = new Android.Views.Animations.ScaleAnimation(0, 1, 1, 1) { Duration = 1000, FillAfter = true };
                Animation = animation;
            }
        }

        public List<string> AxisCategoryNames { get; set; }
        public List<CUIBarChartSeries> ChartSeries { get; set; }
        public float? AxisYMinimumValue { get; set; }
        public float? AxisYMaximumValue { get; set; }
        public float? AxisYMajorTickInterval { get; set; }

        public CustomExamReportCell(Context context) : base(context)
        {
            // ViewGroups skip OnDraw by default; clearing this flag is what lets the axes be
            // painted and the bars be laid out.
            SetWillNotDraw(false);
            Orientation = Orientation.Vertical;
            m_context = context;
            AxisCategoryNames = new List<string>();
            ChartSeries = new List<CUIBarChartSeries>();
            m_chartDataPointViewList = new List<ChartDataView>();
        }

        public CustomExamReportCell(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetWillNotDraw(false);
            Orientation = Orientation.Vertical;
            m_context = context;
            AxisCategoryNames = new List<string>();
            ChartSeries = new List<CUIBarChartSeries>();
            m_chartDataPointViewList = new List<ChartDataView>();
        }

        /// <summary>
        /// Rebuilds the bars from scratch in category-major order, so children stack category by
        /// category. A series lacking a category gets no bar there: categories A and B with series
        /// S1 {A} and S2 {A, B} yield S1/A, S2/A, S2/B.
        /// </summary>
        public void GenerateChart()
        {
            foreach (var _view in m_chartDataPointViewList)
            {
                RemoveView(_view);
            }
            m_chartDataPointViewList.Clear();

            foreach (string _categoryName in AxisCategoryNames)
            {
                foreach (var _serie in ChartSeries)
                {
                    if (_serie.SeriesData.ContainsKey(_categoryName))
                    {
                        ChartDataView _pointView = new ChartDataView(m_context, _serie.SeriesName, _categoryName, _serie.SeriesData[_categoryName]);
                        _pointView.SetBackgroundColor(_serie.SeriesColor);
                        m_chartDataPointViewList.Add(_pointView);
                    }
                }
            }

            // Views are attached only after the whole list is built, so the child order matches
            // the list order.
            foreach (var _view in m_chartDataPointViewList)
            {
                AddView(_view);
            }
        }

        /// <summary>
        /// Drops bars whose series/category pair is not in the new data, then adds or updates bars
        /// from it and stores it as ChartSeries. aIsAnimated is not read.
        /// </summary>
        public void UpdateChartData(List<CUIBarChartSeries> aNewSeriesData, bool aIsAnimated)
        {
            // Removals are collected first because a List cannot be modified while it is being
            // enumerated.
            List<ChartDataView> _viewToRemoved = new List<ChartDataView>();
            foreach (var _view in m_chartDataPointViewList)
            {
                // A bar survives only if some new series has its name and still contains its
                // category key.
                CUIBarChartSeries _series = aNewSeriesData.Where(x => (x.SeriesName == _view.SeriesName && x.SeriesData.ContainsKey(_view.PointDataKey))).FirstOrDefault();
                if (_series == null)
                {
                    _viewToRemoved.Add(_view);
                }
            }

            foreach (var _view in _viewToRemoved)
            {
                RemoveView(_view);
                m_chartDataPointViewList.Remove(_view);
            }
            ChartSeries = aNewSeriesData;

            foreach (var _newSerie in aNewSeriesData)
            {
                // This series' existing bars are looked up once, so a matching key updates that
                // view in place instead of adding a duplicate.
                List<ChartDataView> _currentSerieViewList = m_chartDataPointViewList.Where(x => x.SeriesName == _newSerie.SeriesName).ToList();
                foreach (var _serieDataPoint in _newSerie.SeriesData)
                {
                    ChartDataView _pointView = _currentSerieViewList.Where(x => x.PointDataKey == _serieDataPoint.Key).FirstOrDefault();
                    if (_pointView == null)
                    {
                        // New bars are appended after the existing children, so after an update
                        // the child order can differ from GenerateChart's category-major order.
                        _pointView = new ChartDataView(m_context, _newSerie.SeriesName, _serieDataPoint.Key, _serieDataPoint.Value);
                        AddView(_pointView);
                        m_chartDataPointViewList.Add(_pointView);
                    }
                    else
                    {
                        // Only the stored value changes; the bar's width is recomputed from it on
                        // the next DrawBar.
                        _pointView.PointDataValue = _serieDataPoint.Value;
                    }
                    _pointView.SetBackgroundColor(_newSerie.SeriesColor);
                }
            }
        }

        /// <summary>
        /// Uses AxisYMinimumValue when set, otherwise the smallest value across all series. With no
        /// series it returns Single.MaxValue, and a series with no points makes Min throw
        /// InvalidOperationException.
        /// </summary>
        private float CalculateAxisYStartValue()
        {
            if (AxisYMinimumValue != null)
            {
                return (float)AxisYMinimumValue;
            }
            else
            {
                float _minimumValue = Single.MaxValue;
                foreach (var _serie in ChartSeries)
                {
                    float _serieMinimumValue = _serie.SeriesData.Select(x => x.Value).Min();
                    if (_minimumValue > _serieMinimumValue)
                    {
                        _minimumValue = _serieMinimumValue;
                    }
                }
                return _minimumValue;
            }
        }

        /// <summary>
        /// Mirrors the start value: AxisYMaximumValue when set, otherwise the largest value in any
        /// series, float.MinValue with no series, and a Max exception for a series with no points.
        /// </summary>
        private float CalculateAxisYEndValue()
        {
            if (AxisYMaximumValue != null)
            {
                return (float)AxisYMaximumValue;
            }
            else
            {
                float _maximumValue = float.MinValue;
                foreach (var _serie in ChartSeries)
                {
                    float _serieMaximumValue = _serie.SeriesData.Select(x => x.Value).Max();
                    if (_maximumValue < _serieMaximumValue)
                    {
                        _maximumValue = _serieMaximumValue;
                    }
                }
                return _maximumValue;
            }
        }

        /// <summary>
        /// ViewGroup children are drawn after OnDraw, so the axes end up beneath the bar views.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            if (canvas != null)
            {
                DrawChart(canvas);
            }
                
        }

        /// <summary>
        /// Paints both axis lines inside the clip bounds, then tick marks and labels along the
        /// bottom value axis, then lays out the bars. The vertical line stands at the left inset,
        /// and the baseline sits m_axisBotomPadding above the bottom.
        /// </summary>
        private void DrawChart(Canvas rect)
        {
            Path path = new Path();
            Canvas _graphicsContext = rect;

            Android.Graphics.Point _axisYStartLocation = new Android.Graphics.Point(_graphicsContext.ClipBounds.Left + AndroidUtility.ConvertDpToPixels(m_context, m_axisXPadding), _graphicsContext.ClipBounds.Top);
            Android.Graphics.Point _axisYEndLocation = new Android.Graphics.Point(_graphicsContext.ClipBounds.Left + AndroidUtility.ConvertDpToPixels(m_context, m_axisXPadding), _graphicsContext.ClipBounds.Bottom - AndroidUtility.ConvertDpToPixels(m_context, m_axisBotomPadding));
            
            // Usable axis length: the right edge minus one inset, minus the baseline start, which
            // is the width between the two insets.
            float _axisXWidth = _graphicsContext.ClipBounds.Right - AndroidUtility.ConvertDpToPixels(m_context, m_axisXPadding) - _axisYEndLocation.X;

            Paint _aPaint = new Paint();
            _aPaint.Color = AndroidUtility.ParseHexStringToColor("#1A1A1A");
            _aPaint.StrokeWidth = AndroidUtility.ConvertDpToPixels(m_context, 1);

            Paint _majorTextPaint = new Paint();
            _majorTextPaint.Color = AndroidUtility.ParseHexStringToColor("#FF0000");
            _majorTextPaint.StrokeWidth = AndroidUtility.ConvertDpToPixels(m_context, 1);

            _graphicsContext.DrawLine(_axisYStartLocation.X, _axisYStartLocation.Y, _axisYEndLocation.X, _axisYEndLocation.Y, _aPaint);
            _graphicsContext.DrawLine(_axisYEndLocation.X, _axisYEndLocation.Y, _graphicsContext.ClipBounds.Right - AndroidUtility.ConvertDpToPixels(m_context, m_axisXPadding), _axisYEndLocation.Y, _aPaint);

            float _axisYStartValue = CalculateAxisYStartValue();
            float _axisYEndValue = CalculateAxisYEndValue();
                 
            // Value span mapped onto _axisXWidth; for example, start 0 and end 100 over 400 px
            // gives 4 px per unit.
            float _axisYValues = _axisYEndValue - _axisYStartValue;

            float _majorTickInterval;
            if (AxisYMajorTickInterval != null)
            {
                _majorTickInterval = (float)AxisYMajorTickInterval;
            }
            else
            {
                // One tick per 40 px, so 400 px gives 10 ticks and a 0 to 100 range steps by 10.
                // Below 40 px the count is 0 and the interval becomes infinite, or NaN on a zero
                // span, so only the first tick is drawn.
                var _tickCount = Math.Floor(_axisXWidth / 40);
                _majorTickInterval = (float)((_axisYEndValue - _axisYStartValue) / _tickCount);
            }

            float i = _axisYStartValue;
            Paint _textPaint = new Paint();
            _textPaint.SetStyle(Paint.Style.Fill);

            if (Utility.GetUserInterfaceIdiomIsPhone())
            {
                _textPaint.TextSize = AndroidUtility.ConvertSpToPixels(m_context, m_axisXPadding);
            }
            else
            {
                _textPaint.TextSize = AndroidUtility.ConvertSpToPixels(m_context, 14);
            } 

            // Float steps can build up rounding error, so the final tick may be skipped when i
            // lands just above the end value. A zero or negative interval stops after the first tick.
            while (i <= _axisYEndValue)
            {
                // Maps the value linearly onto the axis: with start 0, end 100 and width 400, i =
                // 50 lands 200 px right of the baseline start.
                float _majorTickXLocation = _axisYEndLocation.X + (i - _axisYStartValue) / _axisYValues * _axisXWidth;
                _graphicsContext.DrawLine(_majorTickXLocation, _axisYEndLocation.Y, _majorTickXLocation, _axisYEndLocation.Y + AndroidUtility.ConvertDpToPixels(m_context, 5), _aPaint);

                float _textXLocation = _majorTickXLocation - _textPaint.TextSize / 2 - 5;
                // The end label is pulled 10 px further left than the others, keeping it back from
                // the right edge.
                if (i == _axisYEndValue)
                {
                    _textXLocation = _majorTickXLocation - _textPaint.TextSize / 2 - 15;
                }
                // Labels show at most two decimals, so 12.345 prints as 12.35 and 10 prints as 10.
                _graphicsContext.DrawText(i.ToString("0.##"), _textXLocation, _axisYEndLocation.Y+ AndroidUtility.ConvertDpToPixels(m_context, m_axisBotomPadding), _textPaint);
                if (_majorTickInterval <= 0)
                {
                    break;
                }
                i += _majorTickInterval;
            }
            Console.WriteLine("DrawChart");
            DrawBar(rect);
        }

        /// <summary>
        /// Sizes bars through their LayoutParams instead of painting them: bar width follows the
        /// value, and bar thickness follows the split of the plot height by category and series.
        /// </summary>
        public void DrawBar(Canvas rect)
        {
            // Plot area in pixels, from the left inset to the right edge less two insets, and from
            // the top to the baseline.
            Rect _clientArea = new Rect(AndroidUtility.ConvertDpToPixels(m_context, m_axisXPadding), 0, rect.ClipBounds.Right - 2 * AndroidUtility.ConvertDpToPixels(m_context, m_axisXPadding), rect.ClipBounds.Bottom - AndroidUtility.ConvertDpToPixels(m_context, m_axisBotomPadding));

            // Categories split the vertical space. Integer division truncates, and with no
            // categories there are no bars to lay out.
            if (AxisCategoryNames.Count == 0)
            {
                return;
            }
            // Height() is an int, so the division truncates: 500 px over 3 categories gives 166,
            // not 166.67.
            float _eachCategoryWidth = _clientArea.Height() / AxisCategoryNames.Count();
            float _categoryPadding = _eachCategoryWidth * m_chartInterCategoryPadding;
            float _categoryWidth = _eachCategoryWidth - _categoryPadding;

            // Each series gets an equal slot in the category band: 141.1 px and 2 series give a
            // 70.55 px slot, 4.23 px padding per side and a 62.08 px bar.
            float _eachSerieWidth = _categoryWidth / ChartSeries.Count;
            float _barPadding = _eachSerieWidth * m_chartInterSeriesPadding / 2;

            float _barWidth = _eachSerieWidth - _barPadding * 2;

            float _axisYStartValue = CalculateAxisYStartValue();
            float _axisYValue = CalculateAxisYEndValue() - _axisYStartValue;

            for (int _categoryidnex = 0; _categoryidnex < AxisCategoryNames.Count; _categoryidnex++)
            {
                string _categoryName = AxisCategoryNames[_categoryidnex];
                Console.WriteLine(_categoryName);
                for (int _serieindex = 0; _serieindex < ChartSeries.Count; _serieindex++)
                {
                    CUIBarChartSeries _serie = ChartSeries[_serieindex];
                    ChartDataView _serieDataPointView = m_chartDataPointViewList.Where(x => x.SeriesName == _serie.SeriesName && x.PointDataKey == _categoryName).FirstOrDefault();
                    if (_serieDataPointView != null)
                    {
                        // Only bars of the first series have their animation cleared here; bars of
                        // other series keep the scale animation set at construction.
                        if (_serieindex == 0)
                        {
                            _serieDataPointView.ClearAnimation();
                        }
                        // Fraction of the value span the bar covers: value 75 with start 0 and
                        // span 100 gives 0.75, which times a 700 px right edge makes a 525 px wide
                        // bar.
                        float _barTopPosition = (_serieDataPointView.PointDataValue - _axisYStartValue) / _axisYValue;
                        Console.WriteLine("Height:" + _barTopPosition);
                        LayoutParams _fromLayout = new LinearLayout.LayoutParams((int)(_barTopPosition * _clientArea.Right), (int)_barWidth);
                        // The left margin is the axis inset; the top margin converts _barPadding
                        // as dp and separates consecutive bars in the vertical stack.
                        _fromLayout.SetMargins(AndroidUtility.ConvertDpToPixels(m_context, m_axisXPadding), AndroidUtility.ConvertDpToPixels(m_context, _barPadding), 0, 0);
                        _serieDataPointView.LayoutParameters = _fromLayout;
                       
                    }
                }
            }
            Console.WriteLine("DrawBar");
        }
    }
}
