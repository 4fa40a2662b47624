/*
 * Shows an exam report: a header with legend colours for the participant's score and the class
 * average, followed by a list of score rows. CreateViewModel builds the view model from the
 * UserExam in the shared AndroidStateActivity singleton and clears it. OnResume fetches class
 * performance data in the background when it is not loaded yet and the device is online, then, on
 * the main thread, either refreshes the list or shows an alert. ExamReportAdapter draws row 0 as
 * the overall result and each later row as one category, each with a two-bar chart on a 0–100
 * scale. CUIBarChartSeries carries one named, coloured bar series.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using Plugin.Connectivity;

using MelviTec.ViewModel;
using MelviTec.BusinessModel;

using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Locale, orientation and screen-size changes do not recreate the activity, so the consumed
    /// UserExam is not needed again.
    /// </summary>
    [Activity(Label = "ExamReportView", ConfigurationChanges = (ConfigChanges.Locale | ConfigChanges.Orientation | ConfigChanges.ScreenSize), Theme = "@style/OasisTheme.Activity")]
    public class ExamReportView : OasisAppCompatActivityBase
    {
        private UserExam m_userExam;

        private Toolbar toolbar;

        private ListView m_examreport_listview;
        private ExamReportAdapter m_examReport_Adapter;

        /// <summary>
        /// Views taken from the list header that show the legend labels and their colour swatches.
        /// </summary>
        private TextView m_yourscoreTV;
        private LinearLayout m_yourscoreColorIcon;
        private TextView m_classaverageTV;
        private LinearLayout classaverageColorIcon;

        public MelviTec.ViewModel.ExamReportViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.ExamReport_Layout);

                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // The toolbar title is left blank on this screen.
                    SupportActionBar.Title = "";
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_examreport_listview = FindViewById<ListView>(Resource.Id.examreport_listview);
                // The adapter copies ViewModel in its constructor, so it is only built after the
                // view model exists.
                m_examReport_Adapter = new ExamReportAdapter(this);
                m_examreport_listview.Adapter = m_examReport_Adapter;

                // The header is inflated against the list for its layout parameters but not
                // attached; AddHeaderView below inserts it above the adapter rows.
                View examReportCellHeaderView = this.LayoutInflater.Inflate(Resource.Layout.ExamReport_Cell_Header, m_examreport_listview, false);
                m_yourscoreTV = examReportCellHeaderView.FindViewById<TextView>(Resource.Id.yourscore_tv);
                m_yourscoreColorIcon = examReportCellHeaderView.FindViewById<LinearLayout>(Resource.Id.yourscore_color_icon);
                // This swatch colour comes from the same ScoreLegendColor string that colours the
                // participant bars, keeping legend and chart in step.
                m_yourscoreColorIcon.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.ScoreLegendColor));
                m_classaverageTV = examReportCellHeaderView.FindViewById<TextView>(Resource.Id.classaverage_tv);
                classaverageColorIcon = examReportCellHeaderView.FindViewById<LinearLayout>(Resource.Id.classaverage_color_icon);
                // Blue matches the colour given to the class-average series in
                // GenerateReportChartSeries.
                classaverageColorIcon.SetBackgroundColor(Color.Blue);

                m_examreport_listview.AddHeaderView(examReportCellHeaderView);
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            if (AndroidStateActivity.Instance.UserExam != null)
            {

                m_userExam = AndroidStateActivity.Instance.UserExam;
                ViewModel = new MelviTec.ViewModel.ExamReportViewModel(m_userExam);
                AndroidStateActivity.Instance.UserExam = null;

            }
            else
            {
                throw new System.Exception("Need UserExam to create ExamReportViewModel");
            }

        }

        protected override void OnResume()
        {
            base.OnResume();
            // OnResume runs each time the screen comes back, so the ServerDataIsLoaded check keeps
            // the fetch from being repeated once the data is in.
            if (!AndroidStateActivity.Instance.IsCrashEncounter && !ViewModel.ServerDataIsLoaded)
            {
                // Without a connection no fetch is tried; ServerDataIsLoaded is left as it is, so
                // the next resume checks again.
                if (CrossConnectivity.Current.IsConnected)
                {
                    Android.Widget.Toast.MakeText(this, LanguageManager.LocalizedWord.FetchingPopulationData, Android.Widget.ToastLength.Short).Show();
                    // The fetch runs off the UI thread; everything that touches views or dialogs
                    // is posted back through Utility.InvokeOnMainThread.
                    Task.Run(async () =>
                    {
                        var isSuccessful = await ViewModel.FetchClassPerformanceCategoryReportFromServer();
                        Utility.InvokeOnMainThread(() =>
                        {
                            if (isSuccessful)
                            {
                                // Tells the list to re-read Count and redraw each row with the
                                // fetched data.
                                m_examReport_Adapter.NotifyDataSetChanged();
                            }
                            else
                            {
                                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.CannotRetrieveClassData, LanguageManager.LocalizedInstruction.UnableToRetrievePopulationData, LanguageManager.LocalizedButton.OK);
                            }

                        });
                    });
                }
                else
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.NoConnection, LanguageManager.LocalizedInstruction.PopulationDataNotAvailable, LanguageManager.LocalizedButton.OK);
                }
            }



        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    // Handle clicking the Up button
                    this.OnBackPressed();
                    return true;


                default:
                    return base.OnOptionsItemSelected(item);
            }

        }
    }

    public class ExamReportAdapter : BaseAdapter
    {
        private ExamReportView m_examReportActivity;
        private MelviTec.ViewModel.ExamReportViewModel m_viewModel;

        public ExamReportAdapter(ExamReportView activity)
        {
            m_examReportActivity = activity;
            // The view model is cached once, so ExamReportView must set ViewModel before creating
            // the adapter.
            m_viewModel = m_examReportActivity.ViewModel;
        }

        /// <summary>
        /// One row per category plus the overall row on every device, e.g. 5 categories give 6,
        /// matching GetView, which maps one category per row.
        /// </summary>
        public override int Count
        {
            get
            {
                int rowCount = 0;
                // Both branches give the same count.
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    rowCount = m_viewModel.PerformanceCategoryReport.ReportItemList.Count + 1;
                }
                else
                {
                    rowCount = m_viewModel.PerformanceCategoryReport.ReportItemList.Count + 1;
                }
                return rowCount;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View rowView;
            // A recycled row is reused as is; otherwise a new cell is inflated.
            rowView = convertView ?? m_examReportActivity.LayoutInflater.Inflate(Resource.Layout.ExamReport_Cell, parent, false);

            var holder = new ExamReportViewHolder();
            holder.category_tv = rowView.FindViewById<TextView>(Resource.Id.category_tv);
            holder.participant_statistic_tv = rowView.FindViewById<TextView>(Resource.Id.participant_statistic_tv);
            // The holder is not stored on the row, so the three lookups run on every call.
            holder.chart_exam_report = rowView.FindViewById<CustomExamReportCell>(Resource.Id.chartreport);

            // Adapter position 0 is the first row below the header and always shows the overall
            // result.
            if (position == 0)
            {
                rowView.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(m_viewModel.CellBackgroundColor));
                holder.category_tv.Text = m_viewModel.OverallLabel;

                // A NaN overall score is overwritten with 0 in the report object itself, so both
                // the text and later reads see 0.
                if (float.IsNaN(m_viewModel.PerformanceCategoryReport.OverallParticipantScorePct))
                {
                    m_viewModel.PerformanceCategoryReport.OverallParticipantScorePct = 0;
                }
                if (float.IsNaN(m_viewModel.PerformanceCategoryReport.OverallParticipantScorePct))
                {
                    m_viewModel.PerformanceCategoryReport.OverallParticipantScorePct = 0;
                }

                // The "P" format turns a fraction into a culture-formatted percentage, e.g. 0.75
                // is shown as about 75.00 %.
                holder.participant_statistic_tv.Text = LanguageManager.LocalizedWord.ParticipatStatistic(m_viewModel.PerformanceCategoryReport.OverallParticipantCorrectCount.ToString(), m_viewModel.PerformanceCategoryReport.OverallParticipantAnsweredQuestionCount.ToString(),
                    string.Format("{0:P}", m_viewModel.PerformanceCategoryReport.OverallParticipantScorePct));

                // The stored values are fractions and the chart axis runs from 0 to 100, so both
                // are scaled by 100, e.g. 0.75 becomes a bar of 75.
                UpdateReportChart(holder.chart_exam_report, m_viewModel.PerformanceCategoryReport.OverallParticipantScorePct * 100, m_viewModel.PerformanceCategoryReport.OverallClassScorePct * 100);

            }
            else if (position <= m_viewModel.PerformanceCategoryReport.ReportItemList.Count)
            {
                var reportItem = m_viewModel.PerformanceCategoryReport.ReportItemList[position - 1];
                // Category rows are white, while the overall row uses the view model's
                // CellBackgroundColor.
                rowView.SetBackgroundColor(Color.White);

                // Both category percentages have NaN replaced by 0 in the item itself before they
                // are shown or charted.
                if (float.IsNaN(reportItem.ParticipantCorrectPct))
                {
                    reportItem.ParticipantCorrectPct = 0;
                }
                if (float.IsNaN(reportItem.ClassCorrectPct))
                {
                    reportItem.ClassCorrectPct = 0;
                }

                holder.category_tv.Text = reportItem.CategoryName;
                holder.participant_statistic_tv.Text = LanguageManager.LocalizedWord.ParticipatStatistic(reportItem.ParticipantCorrectAnswerCount.ToString(), reportItem.ParticipantAnsweredQuestionCount.ToString(),
                                                        string.Format("{0:P}", reportItem.ParticipantCorrectPct));

                UpdateReportChart(holder.chart_exam_report, reportItem.ParticipantCorrectPct * 100, reportItem.ClassCorrectPct * 100);
            }
            else
            {
                // Only reached for a position above ReportItemList.Count, which Count never offers
                // while the list is unchanged.
                throw new System.Exception("Unrecognized row index present in the report page");
            }

            return rowView;
        }       

        private void UpdateReportChart(CustomExamReportCell aChart, float aParticipantScore, float aClassScore)
        {
            // NaN times 100 is still NaN, so this catches any value that reaches the chart
            // unclean, such as an overall class percentage.
            if (float.IsNaN(aParticipantScore))
            {
                aParticipantScore = 0;
            }

            if (float.IsNaN(aClassScore))
            {
                aClassScore = 0;
            }

            // The series are assigned before GenerateChart so the chart is drawn from this row's
            // values and not a recycled row's.
            aChart.ChartSeries = GenerateReportChartSeries(aChart, aParticipantScore, aClassScore);
            aChart.GenerateChart();
        }

        private List<CUIBarChartSeries> GenerateReportChartSeries(CustomExamReportCell aChart, float aParticipantScore, float aClassScore)
        {
            // Setup has to run first because both series are keyed by AxisCategoryNames[0], which
            // SetupReportChart fills.
            SetupReportChart(aChart);

            //Student Score
            var yourScoreSeries = new CUIBarChartSeries();
            yourScoreSeries.SeriesName = m_examReportActivity.ViewModel.ParticipantSeriesName;
            yourScoreSeries.SeriesColor = AndroidUtility.ParseHexStringToColor(m_examReportActivity.ViewModel.ScoreLegendColor);
            // Each series holds one value under the single category, giving one bar per series.
            yourScoreSeries.SeriesData.Add(aChart.AxisCategoryNames[0], aParticipantScore);

            //Class Score
            var classAverageSeries = new CUIBarChartSeries();
            classAverageSeries.SeriesName = m_examReportActivity.ViewModel.ClassSeriesName;
            // Blue here matches the class-average swatch in the list header.
            classAverageSeries.SeriesColor = Android.Graphics.Color.Blue;
            classAverageSeries.SeriesData.Add(aChart.AxisCategoryNames[0], aClassScore);

            var chartSeriesList = new List<CUIBarChartSeries>();
            chartSeriesList.Add(yourScoreSeries);
            chartSeriesList.Add(classAverageSeries);

            return chartSeriesList;
        }

        private void SetupReportChart(CustomExamReportCell aChart)
        {
            // The axis spans 0 to 100 with a tick every 20, giving marks at 0, 20, 40, 60, 80 and
            // 100.
            aChart.AxisYMinimumValue = 0;
            aChart.AxisYMaximumValue = 100;
            aChart.AxisYMajorTickInterval = 20;

            // Clearing first keeps a recycled chart from piling up category names, so index 0 is
            // always this label.
            aChart.AxisCategoryNames.Clear();
            aChart.AxisCategoryNames.Add(LanguageManager.LocalizedWord.Score);
        }

        public class ExamReportViewHolder : Java.Lang.Object
        {
            public TextView category_tv { get; set; }
            public TextView participant_statistic_tv { get; set; }
            public CustomExamReportCell chart_exam_report { get; set; }
        }

    }

    /// <summary>
    /// One named, coloured bar series whose values are keyed by category name.
    /// </summary>
    public class CUIBarChartSeries
    {
        public string SeriesName { get; set; }
        public Color SeriesColor { get; set; }
        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each category can appear only once per
        /// series.
        /// </summary>
        public Dictionary<string, float> SeriesData { get; set; }

        public CUIBarChartSeries()
        {
            // The defaults give an empty name, gray bars and an empty dictionary, so
            // SeriesData.Add works right after construction.
            SeriesName = "";
            SeriesColor = Color.Gray;
            SeriesData = new Dictionary<string, float>();
        }
    }


}
