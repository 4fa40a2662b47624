/*
 * Shows an exam report as a list whose first row is the participant's overall score and whose
 * remaining rows each cover one performance category, with a text summary and a two-bar chart
 * comparing the participant with the class average. ExamReportView builds its view model from the
 * UserExam handed over through AndroidStateActivity and inflates a legend header. On resume it
 * fetches class performance data in the background if that data is not yet loaded.
 * ExamReportAdapter reads the report from the activity's view model to fill each row, and
 * CUIBarChartSeries holds the name, color and per-category values of one bar series.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Content;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// This is the exam report view that will display the users' performance for each category as well as their over all score
    /// </summary>
    [Activity(Label = "ExamReportView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class ExamReportView : OasisAppCompatActivityBase
	{
		//class properties
		public ExamReportViewModel ViewModel { get; private set; }

		//class fields
		private UserExam m_userExam;

		//Widgets
		private Toolbar toolbar;
		private ListView m_examreport_listview;
		private ExamReportAdapter m_examReport_Adapter;

		/// <summary>
		/// The legend header colors match the series colors set in GenerateReportChartSeries:
		/// ScoreLegendColor for the participant and blue for the class average.
		/// </summary>
		private TextView m_yourscoreTV;
		private LinearLayout m_yourscoreColorIcon;
		private TextView m_classaverageTV;
		private LinearLayout classaverageColorIcon;

		//Class Methods
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

            // When the IsCrashEncounter flag is set, no layout is loaded and the adapter is never
            // created.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                //Create your application here
                SetContentView(Resource.Layout.ExamReport_Layout);

                toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

                if (toolbar != null)
                {

                    SetSupportActionBar(toolbar);

                    // The title is emptied and the up button is enabled; the up button reaches
                    // OnOptionsItemSelected as Home.
                    SupportActionBar.Title = "";
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_examreport_listview = FindViewById<ListView>(Resource.Id.examreport_listview);

                // The adapter reads the activity's ViewModel in its constructor, and the header
                // below reads it too, so ViewModel must already be set when this line runs.
                m_examReport_Adapter = new ExamReportAdapter(this);
                m_examreport_listview.Adapter = m_examReport_Adapter;

                // The header is inflated with the list as parent for its layout parameters but not
                // attached, and AddHeaderView below puts it as a row above the adapter's rows.
                var headerView = this.LayoutInflater.Inflate(Resource.Layout.ExamReport_Cell_Header, m_examreport_listview, false);
                m_yourscoreTV = headerView.FindViewById<TextView>(Resource.Id.yourscore_tv);
                m_yourscoreTV.Text = this.ViewModel.ScoreLabel;
                m_yourscoreColorIcon = headerView.FindViewById<LinearLayout>(Resource.Id.yourscore_color_icon);
                m_yourscoreColorIcon.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.ScoreLegendColor));
                m_classaverageTV = headerView.FindViewById<TextView>(Resource.Id.classaverage_tv);
                m_classaverageTV.Text = this.ViewModel.ClassAverageLabel;
                classaverageColorIcon = headerView.FindViewById<LinearLayout>(Resource.Id.classaverage_color_icon);
                classaverageColorIcon.SetBackgroundColor(Color.Blue);

                m_examreport_listview.AddHeaderView(headerView);
            }
		}

		/// <summary>
		/// Consumes the UserExam handed over through the shared state and clears the slot, so each
		/// handed-over exam builds one report.
		/// </summary>
		protected override void CreateViewModel() {
			base.CreateViewModel();

            if (AndroidStateActivity.Instance.UserExam != null)
            {
                this.m_userExam = AndroidStateActivity.Instance.UserExam ;
                this.ViewModel = new ExamReportViewModel(this.m_userExam);

                AndroidStateActivity.Instance.UserExam = null;
            }
            else
            {
                // Without a handed-over UserExam the report cannot be built, so creation fails
                // here instead of running with a null view model.
                throw new Exception("Need UserExam to create ExamReportViewModel");
            }
		}

		protected override void OnResume() {
			base.OnResume();

            // The server fetch is attempted on each resume until ServerDataIsLoaded is true, and
            // only when no crash is flagged.
            if (!AndroidStateActivity.Instance.IsCrashEncounter && !ViewModel.ServerDataIsLoaded)
            {
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    Android.Widget.Toast.MakeText(this, LanguageManager.LocalizedWord.FetchingPopulationData, ToastLength.Short).Show();

                    // The fetch runs on a background task so the UI thread is not blocked while
                    // waiting for the server.
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        var _isSuccessful = await ViewModel.FetchClassPerformanceCategoryReportFromServer();

                        // The result is handled on the main thread because refreshing the adapter
                        // and showing a dialog both touch views.
                        Utility.InvokeOnMainThread(delegate { 
                            if (_isSuccessful)
                            {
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
                    // When offline, no fetch is attempted and the report keeps whatever class data
                    // the view model already has.
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.NoConnection, LanguageManager.LocalizedInstruction.PopulationDataNotAvailable, LanguageManager.LocalizedButton.OK);
                }
            }
		}

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    {
                        this.OnBackPressed();
                        return true;
                    }
            }
            return base.OnOptionsItemSelected(item);
        }
	}

    /// <summary>
    /// Supplies the report rows: row 0 is the overall score and row n is category n - 1 of
    /// ReportItemList.
    /// </summary>
    public class ExamReportAdapter : BaseAdapter 
	{
		//Constructor
		public ExamReportAdapter(ExamReportView activity) {
			m_examReportActivity = activity;
			// The view model is captured once here, so the adapter keeps reading this instance
			// even if the activity's property is later replaced.
			m_viewModel = m_examReportActivity.ViewModel;
		}

		//class methods
		public override int Count {
			get {
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    // The extra row is the overall row, so 4 categories give 5 rows: position 0 is
                    // overall and positions 1 to 4 are categories 0 to 3.
                    return m_viewModel.PerformanceCategoryReport.ReportItemList.Count + 1;
                }
                else
                {
                    // On a tablet there is also one row per category plus the overall
                    // row, since GetView shows one category per row.
                    return m_viewModel.PerformanceCategoryReport.ReportItemList.Count + 1;
                }
            }
		}

		public override Java.Lang.Object GetItem(int position) {
			return null;
		}

		public override long GetItemId(int position) {
			return position;
		}

		/// <summary>
		/// Each row's text and chart are rebuilt from the view model on every call, whether or not
		/// the view is recycled.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent) {

			// A recycled row is reused when one is offered; otherwise the cell layout is inflated
			// without being attached.
			View _currentView = convertView ?? this.m_examReportActivity.LayoutInflater.Inflate(Resource.Layout.ExamReport_Cell, parent, false);

			//get the view hodler object
			var _viewHolder = new ExamReportViewHolder();

			//upate the cell 
			_viewHolder.category_tv = _currentView.FindViewById<TextView>(Resource.Id.category_tv);
			_viewHolder.participant_statistic_tv = _currentView.FindViewById<TextView>(Resource.Id.participant_statistic_tv);
			_viewHolder.chart_exam_report = _currentView.FindViewById<CustomExamReportCell>(Resource.Id.chartreport);

			// Only the overall row gets CellBackgroundColor; category rows set white explicitly,
			// so a recycled overall row does not keep its color.
			if (position == 0) {
				//the first row to display is the over all performance statistic, so pass the data to Overall Row
				_currentView.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(m_viewModel.CellBackgroundColor));

				_viewHolder.category_tv.Text = m_viewModel.OverallLabel;

                // A NaN percentage is replaced by 0 in the report itself, so the text shows 0 and
                // later reads of the value also see 0.
                if(Single.IsNaN(m_viewModel.PerformanceCategoryReport.OverallParticipantScorePct))
                {
                    m_viewModel.PerformanceCategoryReport.OverallParticipantScorePct = 0;
                }

                if (Single.IsNaN(m_viewModel.PerformanceCategoryReport.OverallParticipantScorePct))
                {
                    m_viewModel.PerformanceCategoryReport.OverallParticipantScorePct = 0;
                }


				// The "{0:P}" format renders a fraction as a percentage, so 0.75 appears as about
				// 75.00 %, depending on the culture.
				_viewHolder.participant_statistic_tv.Text = LanguageManager.LocalizedWord.ParticipatStatistic(
					m_viewModel.PerformanceCategoryReport.OverallParticipantCorrectCount.ToString(),
					m_viewModel.PerformanceCategoryReport.OverallParticipantAnsweredQuestionCount.ToString(),
					String.Format("{0:P}", m_viewModel.PerformanceCategoryReport.OverallParticipantScorePct));

				//update the chart of overall score
				UpdateReportChart(_viewHolder.chart_exam_report,
					m_viewModel.PerformanceCategoryReport.OverallParticipantScorePct * 100,
					m_viewModel.PerformanceCategoryReport.OverallClassScorePct * 100 );
					
			} else if (position <= m_viewModel.PerformanceCategoryReport.ReportItemList.Count) {
				// The offset of 1 skips the overall row, so position 1 reads ReportItemList[0].
				var _reportRowItem = m_viewModel.PerformanceCategoryReport.ReportItemList[position - 1];

				//not overall, set the bacground to white
				_currentView.SetBackgroundColor(Color.White);
                // Both category percentages are cleared of NaN in the item itself before being
                // shown as text and charted.
                if (Single.IsNaN(_reportRowItem.ParticipantCorrectPct))
                {
                    _reportRowItem.ParticipantCorrectPct = 0;
                }

                if (Single.IsNaN(_reportRowItem.ClassCorrectPct))
                {
                    _reportRowItem.ClassCorrectPct = 0;
                }

				_viewHolder.category_tv.Text = _reportRowItem.CategoryName;

				_viewHolder.participant_statistic_tv.Text = LanguageManager.LocalizedWord.ParticipatStatistic(
					_reportRowItem.ParticipantCorrectAnswerCount.ToString(),
					_reportRowItem.ParticipantAnsweredQuestionCount.ToString(),
					String.Format("{0:P}", _reportRowItem.ParticipantCorrectPct));

				//update the chart of overall score
				UpdateReportChart(
					_viewHolder.chart_exam_report,
					_reportRowItem.ParticipantCorrectPct * 100,
					_reportRowItem.ClassCorrectPct * 100);		

			} else {
				// Positions beyond the category count are rejected rather than shown as empty
				// rows.
				throw new Exception("Unrecognized row index present in the report page");
			}

			return _currentView;
		}

		/// <summary>
		/// Both scores arrive on the 0 to 100 scale; a fraction of 0.75 is charted as 75.
		/// </summary>
		private void UpdateReportChart(CustomExamReportCell aChart, float aParticipantScore, float aClassScore) {

            if (Single.IsNaN(aParticipantScore))
            {
                aParticipantScore = 0;
            }

            if (Single.IsNaN(aClassScore))
            {
                aClassScore = 0;
            }

            // The chart is regenerated after its series are replaced, so every bind redraws the
            // bars for this row.
            aChart.ChartSeries = GenerateReportChartSeries(aChart, aParticipantScore, aClassScore);
			aChart.GenerateChart();
		}
			
		/// <summary>
		/// SetupReportChart must run first, because it leaves exactly one entry in
		/// AxisCategoryNames and both series index entry 0.
		/// </summary>
		private List<CUIBarChartSeries> GenerateReportChartSeries(CustomExamReportCell aChart, float aParticipantScore, float aClassScore) {

			//chart general setup
			SetupReportChart(aChart);

			//create Object for "Your Score"
			var _yourScoreSeries = new CUIBarChartSeries();
            // The participant series uses ScoreLegendColor, the same color as the header legend
            // swatch.
            _yourScoreSeries.SeriesName = m_examReportActivity.ViewModel.ParticipantSeriesName;
            _yourScoreSeries.SeriesColor = AndroidUtility.ParseHexStringToColor(this.m_examReportActivity.ViewModel.ScoreLegendColor);

			//Setup the Data for it
			_yourScoreSeries.SeriesData.Add(aChart.AxisCategoryNames[0], aParticipantScore);

			//create Object for "Class Average "
			var _classAverageSeries = new CUIBarChartSeries();
            _classAverageSeries.SeriesName = m_examReportActivity.ViewModel.ClassSeriesName;
			_classAverageSeries.SeriesColor = Color.Blue;

			//Setup the Data for Class Average
			_classAverageSeries.SeriesData.Add(aChart.AxisCategoryNames[0], aClassScore);

			// The participant series comes first, then the class average, both keyed by the single
			// "Score" category.
			var _seriesObj = new List<CUIBarChartSeries>();
			_seriesObj.Add(_yourScoreSeries);
			_seriesObj.Add(_classAverageSeries);

			return _seriesObj;
		}

		/// <summary>
		/// The Y axis spans 0 to 100 with a tick every 20, giving marks at 0, 20, 40, 60, 80 and
		/// 100.
		/// </summary>
		private void SetupReportChart(CustomExamReportCell aChart) {
			aChart.AxisYMinimumValue = 0;
			aChart.AxisYMaximumValue = 100;
			aChart.AxisYMajorTickInterval = 20;

			// Clearing before adding keeps a single category name on a reused chart instead of one
			// more per bind.
			aChart.AxisCategoryNames.Clear();
			aChart.AxisCategoryNames.Add(LanguageManager.LocalizedWord.Score);
		}

		/// <summary>
		/// Groups the three child views of one report cell.
		/// </summary>
		public class ExamReportViewHolder : Java.Lang.Object {
			public TextView category_tv { get; set; }
			public TextView participant_statistic_tv { get; set; }

			public CustomExamReportCell chart_exam_report { get; set; }
		}

		//class fields
		private ExamReportView m_examReportActivity;
		private ExamReportViewModel m_viewModel;
	}

	//this is just a temporary class as we can not reference the iOS.Charts.BarChartSeries in Android    
	public class CUIBarChartSeries {

		/// <summary>
		/// A new series starts with an empty name, gray color and no data, and the report sets the
		/// name and color before adding values.
		/// </summary>
		public string SeriesName { get; set; }

		/// <summary>
		/// Each bar in this series is drawn in this color.
		/// </summary>
		public Android.Graphics.Color SeriesColor { get; set; }

		//A dictionary keeps the name of the category, and the age number
		public Dictionary<String, float> SeriesData { get; set; }

		/// <summary>
		/// SeriesData starts empty; Dictionary.Add throws on a duplicate category name, and the
		/// report adds one value per series.
		/// </summary>
		public CUIBarChartSeries() {
			this.SeriesName = "";
			this.SeriesColor = Android.Graphics.Color.Gray;
			this.SeriesData = new Dictionary<string, float>();
		}
	}
}
