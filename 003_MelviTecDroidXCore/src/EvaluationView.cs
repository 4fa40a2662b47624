/*
 * Shows an evaluation as a scrolling list of questions, records the user's answers in an
 * EvaluationViewModel, and offers a badge that jumps to the next unanswered question and a submit
 * button. CreateViewModel builds the view model from a UserLearningActivity or UserExam left on
 * the shared AndroidStateActivity instance and then clears that slot. OnCreate reads ViewModel for
 * the title, button text and unanswered count, so it relies on the view model existing by then.
 * The public *_EvalResponseChanged handlers take answer changes from the answer cells, push them
 * into the view model and recolour that question's header on the main thread. The unanswered-count
 * badge is kept in step through an event that OnCreate subscribes and OnDestroy removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Graphics.Drawable;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using MelviTec.BusinessModel;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace MelviTec.DroidXCore;

/// <summary>
/// Because orientation and screen-size changes are declared as handled, rotating the device does
/// not recreate the activity, so the view model and fields survive rotation; AdjustResize shrinks
/// the window for the keyboard and StateHidden keeps the keyboard closed on entry.
/// </summary>
[Activity(Label = "EvaluationView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden)]
public class EvaluationView : OasisAppCompatActivityBase
{
    #region UI

    private LinearLayout mainLayout;
    private LinearLayout iconUnansweredContainer;
    private ImageView iconUnansweredIV;
    private TextView unansweredCountTV;

    private RelativeLayout m_bottomBar;
    private Button m_submitEvaluationBtn;
    private Toolbar toolbar;
    private RecyclerView m_evaluationRV;
    private RecyclerView.LayoutManager m_evaluationRVLayoutManager;
    private RecyclerView.Adapter m_evaluationRVAdapter;

    #endregion

    #region Properties
    /// <summary>
    /// Assigned only in CreateViewModel; every handler below dereferences it without a null check.
    /// </summary>
    public MelviTec.ViewModel.EvaluationViewModel ViewModel { get; private set; }

    public LinearLayout MainLayout
    {
        get { return mainLayout; }
    }

    /// <summary>
    /// At most one of these two is set by CreateViewModel, depending on which source was waiting in
    /// AndroidStateActivity.
    /// </summary>
    private UserLearningActivity m_userLearningActivity { get; set; }
    private UserExam m_userExam { get; set; }

    private float PreferredFontSize { get; set; }
    #endregion

    #region Lifecycle events
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // When a crash has been flagged, the whole view setup is skipped and every UI field stays
        // null.
        if (!AndroidStateActivity.Instance.IsCrashEncounter)
        {
            SetContentView(Resource.Layout.EvaluationLayout);

            PreferredFontSize = Utility.GetPreferredFontSize(Utility.TextType.NormalControl, AppSettings.TextSizePreference);

            toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                // Reads ViewModel here, so the view model must already be built when this line
                // runs.
                SupportActionBar.Title = ViewModel.Title;

                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }

            mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);

            #region Evaluation Recycler View
            m_evaluationRV = FindViewById<RecyclerView>(Resource.Id.evaluation_rv);
            // A LinearLayoutManager is required: HandleGoToUnansweredQuestionClicked casts the
            // layout manager to this type to find the first visible row.
            m_evaluationRVLayoutManager = new LinearLayoutManager(this);
            m_evaluationRV.SetLayoutManager(m_evaluationRVLayoutManager);

            m_evaluationRVAdapter = new EvaluationRVAdapter(this);
            m_evaluationRV.SetAdapter(m_evaluationRVAdapter);
            #endregion

            #region Bottom Bar

            m_bottomBar = FindViewById<RelativeLayout>(Resource.Id.bottombar_layout);

            iconUnansweredContainer = FindViewById<LinearLayout>(Resource.Id.icon_unanswered_container);
            iconUnansweredIV = FindViewById<ImageView>(Resource.Id.icon_unanswered_iv);
            unansweredCountTV = FindViewById<TextView>(Resource.Id.unanswered_count_tv);

            // The count text is set even when it is zero; the badge is then hidden just below.
            unansweredCountTV.SetText(ViewModel.UnansweredQuestionCount.ToString(), TextView.BufferType.Normal);
            iconUnansweredContainer.Click += HandleGoToUnansweredQuestionClicked;
            // Paired with the unsubscription in OnDestroy.
            ViewModel.UnansweredQuestionCountChanged += HandleUnansweredQuestionCountChanged;

            if (ViewModel.UnansweredQuestionCount == 0)
            {
                // Invisible rather than Gone keeps the badge's space in the bottom bar, so the bar
                // layout does not shift as the count reaches zero.
                iconUnansweredContainer.Visibility = ViewStates.Invisible;
            }
            else
            {
                iconUnansweredContainer.Visibility = ViewStates.Visible;
            }

            m_submitEvaluationBtn = FindViewById<Button>(Resource.Id.submitEvaluation_btn);
            m_submitEvaluationBtn.SetText(ViewModel.SubmitButtonTitle, TextView.BufferType.Normal);
            m_submitEvaluationBtn.Click += HandleSubmitEvaluationClicked;

            #endregion

        }
    }

    /// <summary>
    /// A learning activity wins over an exam when both are set. The consumed value is nulled on the
    /// shared instance so a later screen does not pick it up again; with neither set the method
    /// throws.
    /// </summary>
    protected override void CreateViewModel()
    {
        base.CreateViewModel();
        if (AndroidStateActivity.Instance.UserLearningActivity != null)
        {
            m_userLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;
            ViewModel = new MelviTec.ViewModel.EvaluationViewModel(m_userLearningActivity);

            AndroidStateActivity.Instance.UserLearningActivity = null;
        }
        else if (AndroidStateActivity.Instance.UserExam != null)
        {
            m_userExam = AndroidStateActivity.Instance.UserExam;
            ViewModel = new MelviTec.ViewModel.EvaluationViewModel(m_userExam);

            AndroidStateActivity.Instance.UserExam = null;
        }
        else throw new Exception("Need UserLearningActivity or UserExam  to create EvaluationViewModel");
    }

    protected override void OnResume()
    {
        base.OnResume();
    }
    #endregion

    #region Events

    /// <summary>
    /// Hides the soft keyboard for this window and drops focus from whichever view holds it.
    /// </summary>
    private void EvaluationListItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        var imm = (InputMethodManager)GetSystemService(InputMethodService);
        imm.HideSoftInputFromWindow(mainLayout.WindowToken, 0);

        var view = this.CurrentFocus;

        if (view != null)
        {
            view.ClearFocus();
        }
    }

    /// <summary>
    /// Unanswered, non-instruction questions are ordered required first, then by Sequence; the
    /// first of them at or after the top visible question's Sequence is chosen, else the first
    /// overall. Example: top visible Sequence 5, unanswered optional 6, required 9, required 2
    /// sorts as 2, 9, 6; filtering Sequence &gt;= 5 gives 9, 6, so the required question 9 is
    /// chosen over the nearer optional 6. With top Sequence 10 nothing passes the filter and
    /// question 2 is chosen.
    /// </summary>
    public void HandleGoToUnansweredQuestionClicked(object sender, EventArgs e)
    {
        // find the topmost visible question; we will go the next unanswered one from this
        var firstVisibleIndex = ((LinearLayoutManager)m_evaluationRV.GetLayoutManager()).FindFirstVisibleItemPosition();
        // Treats the RecyclerView position as an index into EvaluationQuestionList, so adapter
        // positions must match list order.
        var _firstVisibleQuestion = ViewModel.EvaluationQuestionList[firstVisibleIndex];
        var _answeredQuestionIDList = ViewModel.GetAnsweredQuestionIDList();
        var unansweredEvalQuestionList = ViewModel.EvaluationQuestionList
                                                  .Where(x => !_answeredQuestionIDList.Contains(x.EvaluationQuestionID) && !x.BaseQuestionModel.IsInstructionOnly)
                                                  .OrderByDescending(x => x.BaseQuestionModel.IsRequired)
                                                  .ThenBy(x => x.BaseQuestionModel.Sequence)
                                                  .ToList();
        if (unansweredEvalQuestionList.Count == 0)
        {
            // no unanswered question
            return;
        }

        // starting at the first visible question, find the next unanswered question
        var nextQuestion = unansweredEvalQuestionList.Where(x => x.BaseQuestionModel.Sequence >= _firstVisibleQuestion.BaseQuestionModel.Sequence).FirstOrDefault();
        if (nextQuestion == null)
        {
            // if there are no more we want to go back to the first unanswered question
            nextQuestion = unansweredEvalQuestionList[0];
        }

        // find the position of the next question
        int nextQuestionIndex = -1;
        // Linear search by ID, because the chosen item came from the sorted list and its index
        // there differs from its row position.
        for (int i = 0; i < ViewModel.EvaluationQuestionList.Count; i++)
        {
            if (ViewModel.EvaluationQuestionList[i].EvaluationQuestionID == nextQuestion.EvaluationQuestionID)
            {
                nextQuestionIndex = i;
                break;
            }
        }
        // nextQuestionIndex stays -1 if the ID is not found, and then no scroll happens.
        if (nextQuestionIndex < 0 || nextQuestionIndex > ViewModel.EvaluationQuestionList.Count() - 1)
        {
            return;
        }

        m_evaluationRV.SmoothScrollToPosition(nextQuestionIndex);
    }

    public void HandleSubmitEvaluationClicked(object sender, EventArgs e)
    {
        // Submission and any validation are handled entirely by the view model.
        ViewModel.HandleEvaluationSubmit();
    }
    #endregion

    // Cleanup any event listeners
    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Detaches from the view model so it no longer calls back into this activity's views after
        // destruction.
        ViewModel.UnansweredQuestionCountChanged -= HandleUnansweredQuestionCountChanged;
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        switch (item.ItemId)
        {
            // The home id is the toolbar's up arrow enabled in OnCreate; it behaves like the back
            // button.
            case Android.Resource.Id.Home:
                OnBackPressed();
                return true;
            default:
                return base.OnOptionsItemSelected(item);
        }

    }

    public override void OnBackPressed()
    {
        base.OnBackPressed();
    }

    /// <summary>
    /// The count text is only refreshed when non-zero, because the badge is hidden at zero.
    /// </summary>
    private void HandleUnansweredQuestionCountChanged(object sender, EventArgs e)
    {
        if (ViewModel.UnansweredQuestionCount == 0)
        {
            iconUnansweredContainer.Visibility = ViewStates.Invisible;
        }
        else
        {
            iconUnansweredContainer.Visibility = ViewStates.Visible;
            unansweredCountTV.SetText(ViewModel.UnansweredQuestionCount.ToString(), TextView.BufferType.Normal);
        }
    }
    public void RadioButtonCell_EvalResponseChanged(object sender, CustomAnswerRadioGroup.EvalRadioResponseChangedEventArgs e)
    {
        // FindViewHolderForAdapterPosition gives null when that row is not currently laid out; the
        // whole handler, including saving the answer, is then skipped.
        var _currentView = m_evaluationRV.FindViewHolderForAdapterPosition(e.CellPosition) as EvaluationRVAdapter.EvaluationRVHolder;

        if (_currentView != null &&
           e.EvalQuestionID > -1 &&
           ViewModel.EvalQuestionList.Where(x => x.EvaluationQuestionID == e.EvalQuestionID).FirstOrDefault().IsRadio)
        {
            // A radio question holds one selected option, so a one-entry list is passed; an option
            // ID of -1 marks a cleared selection and produces the unanswered colour below.
            var selectedAnswerOptions = new KeyValuePair<int, string>(e.SelectedAnswerOptionID, e.TextResponse);
            ViewModel.UpdateAnswerOptionBasedAnswer(e.EvalQuestionID, new List<KeyValuePair<int, string>> { selectedAnswerOptions });

            Utility.InvokeOnMainThread(() =>
            {
                if (_currentView != null)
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
            });
        }
    }

    public void CheckboxCell_EvalResponseChanged(object sender, CustomAnswerCheckBox.EvalCheckboxResponseChangedEventArgs e)
    {
        var _currentView = m_evaluationRV.FindViewHolderForAdapterPosition(e.CellPosition) as EvaluationRVAdapter.EvaluationRVHolder;

        if (_currentView != null &&
           e.EvalQuestionID > -1 &&
           ViewModel.EvalQuestionList.Where(x => x.EvaluationQuestionID == e.EvalQuestionID).FirstOrDefault().IsCheckbox)
        {
            // Free text is attached only to options listed in TextResponseAnswerOptionIDList;
            // other options get an empty string. Example: selected IDs [3, 7], text option IDs
            // [7], text "other" gives (3, "") and (7, "other").
            var selectedAnswerOptionIDList = e.SelectedAnswerOptionIDList;
            var selectedAnswerOptions = new List<KeyValuePair<int, string>>();

            foreach (var item in selectedAnswerOptionIDList)
            {
                var textResponse = "";
                if (e.TextResponseAnswerOptionIDList.Contains(item))
                {
                    textResponse = e.TextResponse;
                }
                selectedAnswerOptions.Add(new KeyValuePair<int, string>(item, textResponse));
            }

            ViewModel.UpdateAnswerOptionBasedAnswer(e.EvalQuestionID, selectedAnswerOptions);
            Utility.InvokeOnMainThread(() =>
            {
                if (_currentView != null)
                {
                    // An empty selection list counts as unanswered.
                    if (e.SelectedAnswerOptionIDList.Count > 0)
                    {
                        _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionAnsweredColor));
                    }
                    else
                    {
                        _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionUnAnsweredColor));
                    }
                }
            });
        }
    }

    public void MatrixCell_EvalResponseChanged(object sender, CustomAnswerMatrix.EvalMatrixResponseChangedEventArgs e)
    {
        var _currentView = m_evaluationRV.FindViewHolderForAdapterPosition(e.CellPosition) as EvaluationRVAdapter.EvaluationRVHolder;

        if (_currentView != null &&
           e.EvalQuestionID > -1 &&
           ViewModel.EvalQuestionList.Where(x => x.EvaluationQuestionID == e.EvalQuestionID).FirstOrDefault().IsMatrix)
        {
            // Stores the choice for a single matrix row identified by its Y item ID.
            ViewModel.UpdateMatrixBasedAnswer(e.EvalQuestionID, e.EvalQuestionMatrixItemYID, e.SelectedEvalQuestionMatrixItemID);
            Utility.InvokeOnMainThread(() =>
            {
                if (_currentView != null)
                {
                    // Colour follows the view model's IsAnswered for the whole question at this
                    // position, so it reflects every matrix row rather than just the one changed.
                    if (ViewModel.EvaluationQuestionList[e.CellPosition].IsAnswered)
                    {
                        _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionAnsweredColor));
                    }
                    else
                    {
                        _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionUnAnsweredColor));
                    }
                }
            });
        }
    }

    public void DateTextCell_EvalResponseChanged(object sender, CustomAnswerDateText.EvalFreeTextResponseChangedEventArgs e)
    {
        var _currentView = m_evaluationRV.FindViewHolderForAdapterPosition(e.CellPosition) as EvaluationRVAdapter.EvaluationRVHolder;

        if (_currentView != null &&
            e.EvalQuestionID > -1)
        {
            var currentEvaluationQuestion = ViewModel.EvalQuestionList.Where(x => x.EvaluationQuestionID == e.EvalQuestionID).FirstOrDefault();
            if (currentEvaluationQuestion.IsDate)
            {
                var textResponse = e.TextResponse;

                DateTime dateValue;

                // An empty response skips parsing and is saved as empty, clearing the stored
                // answer; DateTime.TryParse uses the current culture's date formats.
                if (currentEvaluationQuestion.IsDate && !string.IsNullOrEmpty(e.TextResponse))
                {
                    // On an unparsable date the user is alerted, the field is blanked and the
                    // method returns before UpdateTextBasedAnswer, so the previously stored answer
                    // is left unchanged.
                    if (!DateTime.TryParse(e.TextResponse, out dateValue))
                    {
                        DialogUtility.ShowAlertDialog("Invalid Input", "Please enter a valid date", "Ok");
                        textResponse = "";
                        _currentView.DateEdittextAnswer.Text = "";
                        return;
                    }
                }
                ViewModel.UpdateTextBasedAnswer(e.EvalQuestionID, textResponse);
                Utility.InvokeOnMainThread(() =>
                {
                    if (_currentView != null)
                    {
                        if (ViewModel.EvaluationQuestionList[e.CellPosition].IsAnswered)
                        {
                            _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionAnsweredColor));
                        }
                        else
                        {
                            _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionUnAnsweredColor));
                        }
                    }
                });
            }
        }
    }

    public void FreeTextCell_EvalResponseChanged(object sender, CustomAnswerFreeText.EvalFreeTextResponseChangedEventArgs e)
    {
        var _currentView = m_evaluationRV.FindViewHolderForAdapterPosition(e.CellPosition) as EvaluationRVAdapter.EvaluationRVHolder;

        if (_currentView != null &&
            e.EvalQuestionID > -1)
        {
            var currentEvaluationQuestion = ViewModel.EvalQuestionList.Where(x => x.EvaluationQuestionID == e.EvalQuestionID).FirstOrDefault();
            // Handles both plain text and integer questions; other question types are ignored
            // here.
            if (currentEvaluationQuestion.IsText || currentEvaluationQuestion.IsInteger)
            {
                var textResponse = e.TextResponse;

                int intValue = -1;

                if (currentEvaluationQuestion.IsInteger && !string.IsNullOrEmpty(e.TextResponse))
                {
                    // Integers are validated with int.TryParse, so "42" passes while "4.2" or
                    // "12a" fail; on failure the alert shows and the method returns without
                    // saving, and unlike the date handler the field text is not cleared.
                    if (!int.TryParse(e.TextResponse, out intValue))
                    {
                        DialogUtility.ShowAlertDialog("Invalid Input", "Please enter a valid number", "Ok");
                        textResponse = "";

                        return;
                    }
                }
                // The original text string is stored, not the parsed intValue.
                ViewModel.UpdateTextBasedAnswer(e.EvalQuestionID, textResponse);

                Utility.InvokeOnMainThread(() =>
                {
                    if (_currentView != null)
                    {
                        if (ViewModel.EvaluationQuestionList[e.CellPosition].IsAnswered)
                        {
                            _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionAnsweredColor));
                        }
                        else
                        {
                            _currentView.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.QuestionUnAnsweredColor));
                        }
                    }
                });
            }
        }
    }
}
