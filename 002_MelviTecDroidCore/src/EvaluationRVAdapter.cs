/*
 * Binds each evaluation question from the parent view's view model to a recycled list cell. Each
 * cell shows either an instruction-only header or one of four answer widgets: radio group,
 * checkbox, matrix or free text. The adapter keeps the parent view and reads its question list,
 * response list and answered/unanswered colors from its view model, while answer-change events
 * from the widgets go to handlers on that parent view. Because cells are reused, each
 * non-instruction bind first detaches all four handlers and then attaches only the one for the
 * visible widget. Tapping a cell hides the keyboard and clears focus, and a cell leaving the
 * window drops focus from its text inputs.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using AuditApp.SharedResources.Utilities;
using MelviTec.BusinessModel;
using MelviTec.Utilities;
using MelviTec.ViewModel;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using static MelviTec.ViewModel.EvaluationViewModel;

namespace MelviTec.DroidCore
{
    public class EvaluationRVAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        /// <summary>
        /// Holds the same list instance as the view model's EvaluationQuestionList, captured once
        /// in the constructor. Items added to that list show up through ItemCount, but if the view
        /// model later assigns a different list, this field still refers to the old one.
        /// </summary>
        private List<EvalQuestion> mDataset;
        private EvaluationView mParentView;
        public EvaluationRVAdapter(EvaluationView aParentView)
        {
            mParentView = aParentView;
            mDataset = mParentView.ViewModel.EvaluationQuestionList;
        }

        public override int ItemCount
        {
            get { return mDataset.Count; }
        }
        /// <summary>
        /// Clears focus from a text input when its cell leaves the window. The checks run in the
        /// order radio, checkbox, free text, and only the first one that has focus is cleared. The
        /// matrix widget is not checked.
        /// </summary>
        public override void OnViewDetachedFromWindow(Java.Lang.Object holder)
        {
            base.OnViewDetachedFromWindow(holder);
            var itemHolder = holder as EvaluationRVHolder;

            if (itemHolder.RadiogroupAnswer != null && itemHolder.RadiogroupAnswer.UserTextResponse.HasFocus)
            {
                itemHolder.RadiogroupAnswer.UserTextResponse.ClearFocus();
            }
            else if (itemHolder.CheckboxAnswer != null && itemHolder.CheckboxAnswer.UserTextResponse.HasFocus)
            {
                itemHolder.CheckboxAnswer.UserTextResponse.ClearFocus();
            }
            else if (itemHolder.EdittextAnswer != null && itemHolder.EdittextAnswer.HasFocus)
            {
                itemHolder.EdittextAnswer.ClearFocus();
            }
        }
        /// <summary>
        /// Configures a recycled cell for the question at this position. Every widget's visibility,
        /// text and handler is set on each bind, so no state from the cell's previous question
        /// carries over.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as EvaluationRVHolder;
            var data = mDataset[position];

            // Each bind registers the adapter as the cell's click listener, so a tap on the cell
            // area runs OnClick and dismisses the keyboard.
            viewHolder.ItemView.SetOnClickListener(this);

            // Instruction-only rows show just the header, always in the unanswered color. All
            // answer widgets are hidden, and all four handlers are detached with none reattached,
            // so a hidden widget left over from reuse cannot report changes.
            if (mDataset[position].BaseQuestionModel.IsInstructionOnly)
            {
                viewHolder.InstructureQuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.QuestionHeaderText, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                viewHolder.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(mParentView.ViewModel.QuestionUnAnsweredColor));
                viewHolder.InstructureQuestionTV.Visibility = ViewStates.Visible;
                viewHolder.QuestionTV.Visibility = ViewStates.Gone;
                viewHolder.RadiogroupAnswer.Visibility = ViewStates.Gone;
                viewHolder.CheckboxAnswer.Visibility = ViewStates.Gone;
                viewHolder.MatrixAnswer.Visibility = ViewStates.Gone;
                viewHolder.EdittextAnswer.Visibility = ViewStates.Gone;

                viewHolder.RadiogroupAnswer.EvalRadioResponseChanged -= mParentView.RadioButtonCell_EvalResponseChanged;
                viewHolder.CheckboxAnswer.EvalCheckboxResponseChanged -= mParentView.CheckboxCell_EvalResponseChanged;
                viewHolder.MatrixAnswer.EvalMatrixResponseChanged -= mParentView.MatrixCell_EvalResponseChanged;
                viewHolder.EdittextAnswer.EvalFreeTextResponseChanged -= mParentView.FreeTextCell_EvalResponseChanged;
            }
            else
            {
                // The header's background color shows whether this question has been answered.
                if (data.IsAnswered)
                {
                    viewHolder.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(mParentView.ViewModel.QuestionAnsweredColor));
                }
                else
                {
                    viewHolder.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(mParentView.ViewModel.QuestionUnAnsweredColor));
                }

                viewHolder.InstructureQuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.QuestionHeaderText, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                // The question type is tested in the order radio, checkbox, matrix. Any question
                // that is none of these falls through to the free-text branch.
                if (data.BaseQuestionModel.IsRadio)
                {
                    viewHolder.QuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.BaseQuestionModel.QuestionTitle, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                    // Gives the widget the current position and question id. These must be
                    // reassigned on every bind because the cell may previously have shown another
                    // question.
                    viewHolder.RadiogroupAnswer.PositionHolder = position;
                    viewHolder.RadiogroupAnswer.EvalQuestionID = data.EvaluationQuestionID;
                    viewHolder.RadiogroupAnswer.AnswerList = data.AnswerOptionList.Select(x => x.BaseAnswerOptionModel).ToList();
                    // FirstOrDefault returns null when no response matches, so the radio widget
                    // receives null for an unanswered question. The lookup compares against
                    // BaseQuestionModel.EvaluationQuestionID.
                    viewHolder.RadiogroupAnswer.UserAnswer = mParentView.ViewModel.ResponseList.Where(x => x.EvaluationQuestionID == data.BaseQuestionModel.EvaluationQuestionID).FirstOrDefault();

                    // Removing a handler that is not subscribed does nothing in C#, so detaching
                    // all four unconditionally is harmless. Without this step, each rebind of a
                    // recycled cell would add another subscription, and the parent handler would
                    // run several times for one change.
                    viewHolder.RadiogroupAnswer.EvalRadioResponseChanged -= mParentView.RadioButtonCell_EvalResponseChanged;
                    viewHolder.CheckboxAnswer.EvalCheckboxResponseChanged -= mParentView.CheckboxCell_EvalResponseChanged;
                    viewHolder.MatrixAnswer.EvalMatrixResponseChanged -= mParentView.MatrixCell_EvalResponseChanged;
                    viewHolder.EdittextAnswer.EvalFreeTextResponseChanged -= mParentView.FreeTextCell_EvalResponseChanged;

                    viewHolder.RadiogroupAnswer.EvalRadioResponseChanged += mParentView.RadioButtonCell_EvalResponseChanged;
                    viewHolder.InstructureQuestionTV.Visibility = ViewStates.Visible;
                    viewHolder.QuestionTV.Visibility = ViewStates.Visible;
                    viewHolder.RadiogroupAnswer.Visibility = ViewStates.Visible;
                    viewHolder.CheckboxAnswer.Visibility = ViewStates.Gone;
                    viewHolder.MatrixAnswer.Visibility = ViewStates.Gone;
                    viewHolder.EdittextAnswer.Visibility = ViewStates.Gone;

                }
                else if (data.BaseQuestionModel.IsCheckbox)
                {
                    viewHolder.QuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.BaseQuestionModel.QuestionTitle, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                    viewHolder.CheckboxAnswer.PositionHolder = position;
                    viewHolder.CheckboxAnswer.EvalQuestionID = data.EvaluationQuestionID;
                    viewHolder.CheckboxAnswer.AnswerList = data.AnswerOptionList.Select(x => x.BaseAnswerOptionModel).ToList();
                    // The checkbox widget gets every response whose id matches, which is an empty
                    // list when the question has no responses.
                    viewHolder.CheckboxAnswer.UserAnswerList = mParentView.ViewModel.ResponseList.Where(x => x.EvaluationQuestionID == data.BaseQuestionModel.EvaluationQuestionID).ToList();

                    viewHolder.RadiogroupAnswer.EvalRadioResponseChanged -= mParentView.RadioButtonCell_EvalResponseChanged;
                    viewHolder.CheckboxAnswer.EvalCheckboxResponseChanged -= mParentView.CheckboxCell_EvalResponseChanged;
                    viewHolder.MatrixAnswer.EvalMatrixResponseChanged -= mParentView.MatrixCell_EvalResponseChanged;
                    viewHolder.EdittextAnswer.EvalFreeTextResponseChanged -= mParentView.FreeTextCell_EvalResponseChanged;

                    viewHolder.CheckboxAnswer.EvalCheckboxResponseChanged += mParentView.CheckboxCell_EvalResponseChanged;
                    viewHolder.InstructureQuestionTV.Visibility = ViewStates.Visible;
                    viewHolder.QuestionTV.Visibility = ViewStates.Visible;
                    viewHolder.RadiogroupAnswer.Visibility = ViewStates.Gone;
                    viewHolder.CheckboxAnswer.Visibility = ViewStates.Visible;
                    viewHolder.MatrixAnswer.Visibility = ViewStates.Gone;
                    viewHolder.EdittextAnswer.Visibility = ViewStates.Gone;
                }
                else if (data.BaseQuestionModel.IsMatrix)
                {
                    // Matrix rows take their title from data.QuestionText rather than
                    // BaseQuestionModel.QuestionTitle. They receive row data through
                    // MatrixItemRowList instead of a lookup in the response list.
                    viewHolder.QuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.QuestionText, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                    viewHolder.MatrixAnswer.PositionHolder = position;
                    viewHolder.MatrixAnswer.EvalQuestionID = data.EvaluationQuestionID;
                    viewHolder.MatrixAnswer.MatrixList = data.MatrixItemRowList;

                    viewHolder.RadiogroupAnswer.EvalRadioResponseChanged -= mParentView.RadioButtonCell_EvalResponseChanged;
                    viewHolder.CheckboxAnswer.EvalCheckboxResponseChanged -= mParentView.CheckboxCell_EvalResponseChanged;
                    viewHolder.MatrixAnswer.EvalMatrixResponseChanged -= mParentView.MatrixCell_EvalResponseChanged;
                    viewHolder.EdittextAnswer.EvalFreeTextResponseChanged -= mParentView.FreeTextCell_EvalResponseChanged;

                    viewHolder.MatrixAnswer.EvalMatrixResponseChanged += mParentView.MatrixCell_EvalResponseChanged;
                    viewHolder.InstructureQuestionTV.Visibility = ViewStates.Visible;
                    viewHolder.QuestionTV.Visibility = ViewStates.Visible;
                    viewHolder.RadiogroupAnswer.Visibility = ViewStates.Gone;
                    viewHolder.CheckboxAnswer.Visibility = ViewStates.Gone;
                    viewHolder.MatrixAnswer.Visibility = ViewStates.Visible;
                    viewHolder.EdittextAnswer.Visibility = ViewStates.Gone;
                }
                else
                {
                    viewHolder.QuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.BaseQuestionModel.QuestionTitle, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                    viewHolder.EdittextAnswer.PositionHolder = position;
                    viewHolder.EdittextAnswer.EvalQuestionID = data.EvaluationQuestionID;

                    // The same free-text widget can be reused for both integer and text questions.
                    // Each branch therefore sets input type and layout parameters completely, so
                    // settings from the other kind do not persist.
                    if (data.BaseQuestionModel.IsInteger)
                    {
                        viewHolder.EdittextAnswer.InputType = Android.Text.InputTypes.ClassNumber;
                        viewHolder.EdittextAnswer.ImeOptions = ImeAction.Done;
                        // Integer answers use a numeric keyboard with a Done action and a fixed
                        // width of 150dp. All margins are 10dp, converted to pixels with the
                        // parent view as context.
                        viewHolder.EdittextAnswer.LayoutParameters = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(mParentView, 150f), ViewGroup.LayoutParams.WrapContent)
                        {
                            LeftMargin = AndroidUtility.ConvertDpToPixels(mParentView, 10f),
                            TopMargin = AndroidUtility.ConvertDpToPixels(mParentView, 10f),
                            RightMargin = AndroidUtility.ConvertDpToPixels(mParentView, 10f),
                            BottomMargin = AndroidUtility.ConvertDpToPixels(mParentView, 10f)
                        };
                    }
                    else
                    {
                        // Text answers accept multiple lines and show at most three, with vertical
                        // scrolling and horizontal scrolling turned off. They span the parent's
                        // width, with 10dp padding and margins and top gravity.
                        viewHolder.EdittextAnswer.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine;
                        viewHolder.EdittextAnswer.SetMaxLines(3);
                        viewHolder.EdittextAnswer.SetSingleLine(false);
                        viewHolder.EdittextAnswer.VerticalScrollBarEnabled = true;
                        viewHolder.EdittextAnswer.SetHorizontallyScrolling(false);
                        viewHolder.EdittextAnswer.SetPadding(AndroidUtility.ConvertDpToPixels(mParentView, 10f),
                            AndroidUtility.ConvertDpToPixels(mParentView, 10f),
                            AndroidUtility.ConvertDpToPixels(mParentView, 10f),
                            AndroidUtility.ConvertDpToPixels(mParentView, 10f));
                        viewHolder.EdittextAnswer.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                        {
                            Gravity = GravityFlags.Top,
                            LeftMargin = AndroidUtility.ConvertDpToPixels(mParentView, 10f),
                            TopMargin = AndroidUtility.ConvertDpToPixels(mParentView, 10f),
                            RightMargin = AndroidUtility.ConvertDpToPixels(mParentView, 10f),
                            BottomMargin = AndroidUtility.ConvertDpToPixels(mParentView, 10f)
                        };
                    }

                    viewHolder.RadiogroupAnswer.EvalRadioResponseChanged -= mParentView.RadioButtonCell_EvalResponseChanged;
                    viewHolder.CheckboxAnswer.EvalCheckboxResponseChanged -= mParentView.CheckboxCell_EvalResponseChanged;
                    viewHolder.MatrixAnswer.EvalMatrixResponseChanged -= mParentView.MatrixCell_EvalResponseChanged;
                    viewHolder.EdittextAnswer.EvalFreeTextResponseChanged -= mParentView.FreeTextCell_EvalResponseChanged;
                    // The free-text handler is attached only after the widget's position and
                    // question id have been updated for this bind.
                    viewHolder.EdittextAnswer.EvalFreeTextResponseChanged += mParentView.FreeTextCell_EvalResponseChanged;

                    // Only answered questions look up a stored response. The text is taken from
                    // the first response whose id matches.
                    if (data.IsAnswered)
                    {
                        var response = mParentView.ViewModel.ResponseList.Where(x => x.EvaluationQuestionID == data.BaseQuestionModel.EvaluationQuestionID).FirstOrDefault();
                        viewHolder.EdittextAnswer.UserResponseText = response.UserTextResponse;
                    }
                    else
                    {
                        // Resets the text to empty so a recycled cell does not show the previous
                        // question's answer.
                        viewHolder.EdittextAnswer.UserResponseText = "";
                    }

                    viewHolder.InstructureQuestionTV.Visibility = ViewStates.Visible;
                    viewHolder.QuestionTV.Visibility = ViewStates.Visible;
                    viewHolder.RadiogroupAnswer.Visibility = ViewStates.Gone;
                    viewHolder.CheckboxAnswer.Visibility = ViewStates.Gone;
                    viewHolder.MatrixAnswer.Visibility = ViewStates.Gone;
                    viewHolder.EdittextAnswer.Visibility = ViewStates.Visible;
                }
            }
        }
        /// <summary>
        /// Runs when any bound cell is tapped. It hides the soft keyboard using the window token of
        /// the parent's MainLayout, then clears focus from whichever view in the activity holds it,
        /// if any.
        /// </summary>
        public void OnClick(View v)
        {
            var inputMethodManager = this.mParentView.GetSystemService(Context.InputMethodService) as InputMethodManager;
            inputMethodManager.HideSoftInputFromWindow(mParentView.MainLayout.WindowToken, 0);

            var currentFocus = ((Activity)this.mParentView).CurrentFocus;
            if (currentFocus != null)
            {
                // Writes the focused view to the console before its focus is cleared.
                Console.WriteLine(currentFocus);
                currentFocus.ClearFocus();
            }
        }
        /// <summary>
        /// Returns the base value, so every row shares one view type and one cell layout.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return base.GetItemViewType(position);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Inflates with attachToRoot false because the RecyclerView attaches the cell itself.
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.EvaluationLayout_Cell, parent, false);
            var viewHolder = new EvaluationRVHolder(view);

            return viewHolder;
        }
        /// <summary>
        /// Looks up the six child views once when the cell is created, so binds reuse these
        /// references instead of calling FindViewById again.
        /// </summary>
        public class EvaluationRVHolder : RecyclerView.ViewHolder
        {
            public TextView InstructureQuestionTV { get; private set; }
            public TextView QuestionTV { get; private set; }
            public CustomAnswerRadioGroup RadiogroupAnswer { get; private set; }
            public CustomAnswerCheckBox CheckboxAnswer { get; private set; }
            public CustomAnswerMatrix MatrixAnswer { get; private set; }
            public CustomAnswerFreeText EdittextAnswer { get; private set; }

            public EvaluationRVHolder(View itemView) : base(itemView)
            {
                InstructureQuestionTV = itemView.FindViewById<TextView>(Resource.Id.instructure_question_tv);
                QuestionTV = itemView.FindViewById<TextView>(Resource.Id.question_tv);
                RadiogroupAnswer = itemView.FindViewById<CustomAnswerRadioGroup>(Resource.Id.radiogroup_answer);
                CheckboxAnswer = itemView.FindViewById<CustomAnswerCheckBox>(Resource.Id.checkbox_answer);
                MatrixAnswer = itemView.FindViewById<CustomAnswerMatrix>(Resource.Id.matrix_answer);
                EdittextAnswer = itemView.FindViewById<CustomAnswerFreeText>(Resource.Id.edittext_answer);
            }
        }
    }
}
