/*
 * Presents an evaluation's questions in a scrolling list and collects the answers into an
 * EvaluationViewModel, built from a learning activity or exam handed over once through
 * AndroidStateActivity. OnCreate wires up the toolbar, the list with its EvaluationRVAdapter, an
 * unanswered-count badge kept in step through the view model's UnansweredQuestionCountChanged
 * event, and a submit button that defers to the view model. The public response-changed handlers
 * take an edited cell's position and question ID and check the question type. They then write the
 * answer into the view model and recolour the question text to show answered or unanswered.
 * HandleGoToUnansweredQuestionClicked scrolls the list to the next unanswered question.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using V7Widget = Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using Android.Content.Res;
using Android.Content;
using MelviTec.ViewModel;
using System.Collections.Generic;
using Android.Gestures;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Util;
using Android.Text;
using Android.Text.Method;
using Android.Views.InputMethods;
using Android.Views.InputMethods;
using System.Linq;
using Android.Content.PM;
using MelviTec.BusinessModel;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// The keyboard starts hidden, and the window resizes when it opens so the focused answer field
    /// stays above it. Orientation and screen-size changes are handled in place, so rotation does
    /// not recreate the activity and ask for the consumed hand-off again.
    /// </summary>
    [Activity(Label = "EvaluationView", Theme = "@style/OasisTheme.Activity", WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class EvaluationView : OasisAppCompatActivityBase
    {
        private LinearLayout mainLayout;

        private LinearLayout iconUnansweredContainer;
        private ImageView iconUnansweredIV;
        private TextView unansweredCountTV;

        private RelativeLayout m_bottomBar;
        private Button m_submitEvaluationBtn;

        private V7Widget.Toolbar toolbar;

        private V7Widget.RecyclerView m_evaluationRV;
        private V7Widget.RecyclerView.LayoutManager m_evaluationRVLayoutManager;
        private V7Widget.RecyclerView.Adapter m_evaluationRVAdapter;


        private BusinessModel.UserLearningActivity m_userLearningActivity {get; set; }
        private BusinessModel.UserExam m_userExam {get; set; }

        public EvaluationViewModel ViewModel {get; private set;}
        public LinearLayout MainLayout {get{return this.mainLayout;}}
        private float PreferredFontSize {get; set;}

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.EvaluationLayout);

                PreferredFontSize = Utility.GetPreferredFontSize(Utility.TextType.Normal, AppSettings.TextSizePreference);

                this.toolbar = FindViewById<V7Widget.Toolbar>(Resource.Id.toolbar);
                if (this.toolbar != null)
                {
                    this.SetSupportActionBar(this.toolbar);
                    // ViewModel must already exist here; it is assigned only in CreateViewModel,
                    // which has to have run during base.OnCreate.
                    this.SupportActionBar.Title = ViewModel.Title;
                    this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);

                m_evaluationRV = FindViewById<V7Widget.RecyclerView>(Resource.Id.evaluation_rv);
                // A linear layout manager is required, because HandleGoToUnansweredQuestionClicked
                // casts the list's manager to LinearLayoutManager to find the first visible row.
                m_evaluationRVLayoutManager = new V7Widget.LinearLayoutManager(this);
                m_evaluationRV.SetLayoutManager(m_evaluationRVLayoutManager);
                m_evaluationRVAdapter = new EvaluationRVAdapter(this);
                m_evaluationRV.SetAdapter(m_evaluationRVAdapter);

                m_bottomBar = FindViewById<RelativeLayout>(Resource.Id.bottombar_layout);

                iconUnansweredContainer = FindViewById<LinearLayout>(Resource.Id.icon_unanswered_container);
                iconUnansweredIV = FindViewById<ImageView>(Resource.Id.icon_unanswered_iv);
                unansweredCountTV = FindViewById<TextView>(Resource.Id.unanswered_count_tv);
                // The badge is filled and shown from the current count once here. Afterwards
                // HandleUnansweredQuestionCountChanged keeps it updated, using the same rule that
                // a count of zero hides it.
                unansweredCountTV.SetText(ViewModel.UnansweredQuestionCount.ToString(), TextView.BufferType.Normal);
                iconUnansweredContainer.Click += HandleGoToUnansweredQuestionClicked;
                ViewModel.UnansweredQuestionCountChanged += HandleUnansweredQuestionCountChanged;
                if (ViewModel.UnansweredQuestionCount == 0)
                {
                    // Invisible rather than Gone keeps the badge's space in the bottom bar, so
                    // neighbouring items do not shift when it appears or disappears.
                    iconUnansweredContainer.Visibility = ViewStates.Invisible;
                }
                else
                {
                    iconUnansweredContainer.Visibility = ViewStates.Visible;
                }

                m_submitEvaluationBtn = FindViewById<Button>(Resource.Id.submitEvaluation_btn);
                m_submitEvaluationBtn.SetText(ViewModel.SubmitButtonTitle, TextView.BufferType.Normal);
                m_submitEvaluationBtn.Click += HandleSubmitEvaluationClicked;
            }
        }

        /// <summary>
        /// Uses the same one-shot hand-off as the intro screen: a learning activity wins over an
        /// exam, and the consumed value is cleared in AndroidStateActivity. With neither present it
        /// throws in every case, including when the activity is recreated from saved state.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel ();
            if (AndroidStateActivity.Instance.UserLearningActivity != null) {
                this.m_userLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;                
                ViewModel = new ViewModel.EvaluationViewModel(this.m_userLearningActivity);
                AndroidStateActivity.Instance.UserLearningActivity = null;
            }
            else if (AndroidStateActivity.Instance.UserExam != null) {
                this.m_userExam = AndroidStateActivity.Instance.UserExam;                
                ViewModel = new ViewModel.EvaluationViewModel(this.m_userExam);
                AndroidStateActivity.Instance.UserExam = null;
            }
            else {
                throw new Exception ("Need UserLearningActivity or UserExam  to create EvaluationViewModel");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        private void EvaluationListItemClick(Object sender, AdapterView.ItemClickEventArgs e)                   
        {
            InputMethodManager imm = (InputMethodManager)GetSystemService(Android.Content.Context.InputMethodService);
            imm.HideSoftInputFromWindow(mainLayout.WindowToken, 0);

            View currentView = this.CurrentFocus;
            if (currentView != null)
            {
                currentView.ClearFocus();
            }
        }

        public void HandleGoToUnansweredQuestionClicked(object sender, EventArgs e)
        {
            var layoutManager = (V7Widget.LinearLayoutManager)m_evaluationRV.GetLayoutManager();
            // At least one row must be visible, because FindFirstVisibleItemPosition returns -1
            // when none is, and -1 is not a valid index into EvaluationQuestionList. Adapter
            // positions are used as indexes into that list throughout this class.
            int firstVisibleItemPosition = layoutManager.FindFirstVisibleItemPosition();
            EvaluationViewModel.EvalQuestion _firstVisibleQuestion = ViewModel.EvaluationQuestionList[firstVisibleItemPosition];

            // Candidates are questions whose ID is not in the answered list, leaving out
            // instruction-only items. They are ordered with required questions first, then by
            // Sequence within each group.
            List<int> _answeredQuestionIDList = ViewModel.GetAnsweredQuestionIDList();
            List<EvaluationViewModel.EvalQuestion> _unansweredQuestionList = ViewModel.EvaluationQuestionList
                .Where(x => !_answeredQuestionIDList.Contains(x.EvaluationQuestionID) && !x.BaseQuestionModel.IsInstructionOnly)
                .OrderByDescending(x => x.BaseQuestionModel.IsRequired)
                .ThenBy(x => x.BaseQuestionModel.Sequence)
                .ToList();

            if (_unansweredQuestionList.Count == 0) // no unanswered questions
            {
                return;
            }

            // Picks the first candidate at or after the top visible question in that order, so a
            // required question beats a nearer optional one. Example: the top row has Sequence 5
            // and the candidates are required 2, required 8 and optional 6. Ordered as 2, 8, 6,
            // the filter keeps 8 and 6, and the list scrolls to 8.
            EvaluationViewModel.EvalQuestion _unansweredQuestion = _unansweredQuestionList
                .Where(x => x.BaseQuestionModel.Sequence >= _firstVisibleQuestion.BaseQuestionModel.Sequence)
                .FirstOrDefault();

            if (_unansweredQuestion == null) // wrap around to first unanswered's question
            {
                // With the top row at Sequence 9 in the example above, no candidate qualifies, so
                // the first in order, required 2, is chosen.
                _unansweredQuestion = _unansweredQuestionList[0];
            }

            // The chosen question's adapter position is found by matching IDs. It stays -1 if the
            // question is absent, and the range check below then skips the scroll.
            int _unansweredQuestionPosition = -1;
            for (int i = 0; i < ViewModel.EvaluationQuestionList.Count; i++)
            {
                EvaluationViewModel.EvalQuestion _evalQuestion = ViewModel.EvaluationQuestionList[i];
                if (_evalQuestion.EvaluationQuestionID == _unansweredQuestion.EvaluationQuestionID)
                {
                    _unansweredQuestionPosition = i;
                    break;
                }
            }

            if (_unansweredQuestionPosition < 0 || _unansweredQuestionPosition > ViewModel.EvaluationQuestionList.Count()- 1)
            {
                return;
            }

            m_evaluationRV.SmoothScrollToPosition(_unansweredQuestionPosition);
        }

        public void HandleSubmitEvaluationClicked(object sender, EventArgs e)
        {
            // The click is passed on with no arguments; what submission does is decided by the
            // view model.
            ViewModel.HandleEvaluationSubmit ();
        }

        protected override void OnDestroy()                                            
        {
            base.OnDestroy ();
            // Detaching from the view model's event stops it from calling back into the views of a
            // destroyed activity. If the crash path skipped the subscription, removing the handler
            // has no effect.
            ViewModel.UnansweredQuestionCountChanged -= HandleUnansweredQuestionCountChanged;
        }
            
        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            // The toolbar's Up arrow arrives with the platform Home id and is handled as a back
            // press.
            if (item.ItemId == Android.Resource.Id.Home) {
                this.OnBackPressed ();
                return true;
            }

            return base.OnOptionsItemSelected (item);
        }

        public override void OnBackPressed ()
        {
            base.OnBackPressed ();
        }

        /// <summary>
        /// The count text is refreshed only while the badge is visible. When the count drops to
        /// zero the badge is hidden with its last number left in place, and the next nonzero count
        /// overwrites it.
        /// </summary>
        private void HandleUnansweredQuestionCountChanged(object sender, EventArgs e) {
            if (ViewModel.UnansweredQuestionCount == 0)
            {
                iconUnansweredContainer.Visibility = ViewStates.Invisible;
            }
            else
            {
                iconUnansweredContainer.Visibility = ViewStates.Visible;
                unansweredCountTV.SetText (ViewModel.UnansweredQuestionCount.ToString(), TextView.BufferType.Normal);
            }
        }

        public void RadioButtonCell_EvalResponseChanged(object sender, CustomAnswerRadioGroup.EvalRadioResponseChangedEventArgs e) 
        {
            // FindViewHolderForAdapterPosition returns null when the row is not currently laid
            // out. In that case the whole handler does nothing, so the answer is not stored
            // either.
            var _currentView = m_evaluationRV.FindViewHolderForAdapterPosition (e.CellPosition) as EvaluationRVAdapter.EvaluationRVHolder;
            if (_currentView != null) {
                // IDs below zero are ignored, and the answer is applied only when the matching
                // question is a radio question.
                if (e.EvalQuestionID > -1) {
                    BusinessModel.EvaluationQuestion _evalQuestion = ViewModel.EvalQuestionList.Where(x => x.EvaluationQuestionID == e.EvalQuestionID).FirstOrDefault();
                    if (_evalQuestion.IsRadio)
                    {
                        // A radio question holds one answer: the selected option ID paired with
                        // any text entered with it, passed as a single-item list.
                        KeyValuePair<int,string> _answer = new KeyValuePair<int, string>(e.SelectedAnswerOptionID,e.TextResponse);
                        ViewModel.UpdateAnswerOptionBasedAnswer(e.EvalQuestionID, new List<KeyValuePair<int,string>>() { _answer });

                        // The colour change is posted to the main thread because view properties
                        // may only be changed there. A selected option ID above -1 marks the
                        // question answered; -1 marks it unanswered.
                        Utility.InvokeOnMainThread (() => {
                            if ( _currentView != null ) 
                            {
                                if (e.SelectedAnswerOptionID > -1)
                                {
                                    _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionAnsweredColor));
                                }
                                else
                                {
                                    _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionUnAnsweredColor));
                                }
                            }
                        }
                        );
                    }
                }
            }
        }

        public void CheckboxCell_EvalResponseChanged(object sender, CustomAnswerCheckBox.EvalCheckboxResponseChangedEventArgs e) 
        {
            var _currentView = m_evaluationRV.FindViewHolderForAdapterPosition (e.CellPosition) as EvaluationRVAdapter.EvaluationRVHolder;
            if (_currentView != null) {
                if (e.EvalQuestionID > -1) {
                    BusinessModel.EvaluationQuestion _evalQuestion = ViewModel.EvalQuestionList.Where(x => x.EvaluationQuestionID == e.EvalQuestionID).FirstOrDefault();
                    if (_evalQuestion.IsCheckbox)
                    {
                        // Each selected option becomes one pair. The typed text is attached only
                        // to options listed in TextResponseAnswerOptionIDList, and other options
                        // get an empty string. Example: selected 3 and 7, text options {7} and
                        // text "other" give (3, "") and (7, "other").
                        List<KeyValuePair<int,string>> _selectedAnswerList = new List<KeyValuePair<int, string>>();

                        foreach (int selectedAnswerOptionID in e.SelectedAnswerOptionIDList)
                        {
                            string _textResponse = "";
                            if (e.TextResponseAnswerOptionIDList.Contains(selectedAnswerOptionID))
                            {
                                _textResponse = e.TextResponse;                                
                            }
                            _selectedAnswerList.Add(new KeyValuePair<int, string>(selectedAnswerOptionID, _textResponse));
                        }

                        // The full current selection is sent each time, not just the box that
                        // changed. With every box cleared the list is empty, and the question is
                        // coloured unanswered.
                        ViewModel.UpdateAnswerOptionBasedAnswer(e.EvalQuestionID, _selectedAnswerList);

                        Utility.InvokeOnMainThread (() => {
                            if ( _currentView != null ) 
                            {
                                if (e.SelectedAnswerOptionIDList.Count > 0)
                                {
                                    _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionAnsweredColor));
                                }
                                else
                                {
                                    _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionUnAnsweredColor));
                                }
                            }
                        }
                        );
                    }
                }
            }
        }

        public void MatrixCell_EvalResponseChanged(object sender, CustomAnswerMatrix.EvalMatrixResponseChangedEventArgs e) 
        {
            var _currentView = m_evaluationRV.FindViewHolderForAdapterPosition (e.CellPosition) as EvaluationRVAdapter.EvaluationRVHolder;
            if (_currentView != null) {
                if (e.EvalQuestionID > -1) {
                    BusinessModel.EvaluationQuestion _evalQuestion = ViewModel.EvalQuestionList.Where(x => x.EvaluationQuestionID == e.EvalQuestionID).FirstOrDefault();
                    if (_evalQuestion.IsMatrix)
                    {
                        // A matrix answer is recorded per row: the Y item ID identifies the row,
                        // and the selected matrix item ID is the choice for that row.
                        ViewModel.UpdateMatrixBasedAnswer(e.EvalQuestionID, e.EvalQuestionMatrixItemYID,e.SelectedEvalQuestionMatrixItemID);

                        Utility.InvokeOnMainThread (() => {
                            if ( _currentView != null ) 
                            {
                                // Unlike the radio and checkbox handlers, the colour comes from
                                // the view model's IsAnswered after the update rather than from
                                // the event. The view model therefore decides when the matrix as a
                                // whole counts as answered.
                                if (ViewModel.EvaluationQuestionList[e.CellPosition].IsAnswered)
                                {
                                    _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionAnsweredColor));
                                }
                                else
                                {
                                    _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionUnAnsweredColor));
                                }
                            }
                        }
                        );
                    }
                }
            }
        }

        public void FreeTextCell_EvalResponseChanged(object sender, CustomAnswerFreeText.EvalFreeTextResponseChangedEventArgs e) 
        {
            var _currentViewHolder = m_evaluationRV.FindViewHolderForAdapterPosition (e.CellPosition) as EvaluationRVAdapter.EvaluationRVHolder;

            if (_currentViewHolder != null) {
                if (e.EvalQuestionID > -1) {
                    BusinessModel.EvaluationQuestion _evalQuestion = ViewModel.EvalQuestionList.Where(x => x.EvaluationQuestionID == e.EvalQuestionID).FirstOrDefault();
                    // Text, integer and date questions share this free-text path; only integers
                    // get extra validation here.
                    if (_evalQuestion.IsText || _evalQuestion.IsInteger || _evalQuestion.IsDate)
                    {
                        string _textResponse = e.TextResponse;
                        if (_evalQuestion.IsInteger)
                        {
                            // An empty response skips validation and is stored, so clearing a
                            // number field is accepted. Anything else must parse as a 32-bit int:
                            // "12a" or "3000000000" fails, an alert is shown, and the handler
                            // returns without storing the answer or changing the colour.
                            if (!String.IsNullOrEmpty(e.TextResponse))
                            {
                                int _x = -1;
                                bool result = int.TryParse (e.TextResponse, out _x);
                                if (!result)
                                {
                                    DialogUtility.ShowAlertDialog ("Invalid Input", "Please enter a valid number", "Ok");
                                    return;
                                }
                            }
                        }

                        // The raw text is stored, not the parsed number, so "007" is kept as
                        // typed.
                        ViewModel.UpdateTextBasedAnswer(e.EvalQuestionID, _textResponse);

                        Utility.InvokeOnMainThread (() => {
                            if ( _currentViewHolder != null ) 
                            {
                                // The answered state is read back from the view model at this
                                // cell's position, as for matrix questions.
                                if (ViewModel.EvaluationQuestionList[e.CellPosition].IsAnswered)
                                {
                                    _currentViewHolder.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionAnsweredColor));
                                }
                                else
                                {
                                    _currentViewHolder.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionUnAnsweredColor));
                                }
                            }
                        }
                        );
                    }
                }
            }
        }
    }
}
