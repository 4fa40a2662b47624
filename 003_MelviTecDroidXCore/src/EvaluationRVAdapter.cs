/*
 * Feeds an Android RecyclerView with the evaluation questions of the parent view's view model, one
 * row per question. OnCreateViewHolder inflates a single cell layout, and the holder looks up the
 * heading, the question text and five answer controls once per cell. OnBindViewHolder then reads
 * the question model flags to pick which of those controls is visible, fills it with answer
 * options or stored responses from the view model, and connects its change event to a handler on
 * the parent view. The dataset is the view model's list, read through a reference taken at
 * construction, so ItemCount and binding follow whatever that list holds. Tapping any row hides
 * the soft keyboard and clears focus, and detaching a row drops focus from its text input.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using System;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;
using System.Linq;
using System.Collections.Generic;
using static MelviTec.ViewModel.EvaluationViewModel;
using Android.Text;
using Newtonsoft.Json.Linq;
using static Android.Views.View;
using Java.Lang;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Adapter for the entity list recycler view
    /// </summary>
    public class EvaluationRVAdapter : RecyclerView.Adapter, IOnClickListener
    {
        /// <summary>
        /// Holds the list object taken from the view model at construction; if the view model later
        /// assigns a different list instance, the adapter keeps reading this one.
        /// </summary>
        List<EvalQuestion> mDataset;
        /// <summary>
        /// Parent activity view, used as the Context for dp conversion and system services, as the
        /// source of the view model and colors, and as the owner of the response-changed handlers.
        /// </summary>
        EvaluationView mParentView;

        /// <summary>
        /// The parent view's ViewModel and its EvaluationQuestionList must already be set, because
        /// the list is read here only once.
        /// </summary>
        public EvaluationRVAdapter(EvaluationView aParentView)
        {
            mParentView = aParentView;
            mDataset = mParentView.ViewModel.EvaluationQuestionList;
        }

        /// <summary>
        /// Looks up the controls of one inflated cell once; RecyclerView reuses the holder across
        /// many rows, so every bind must reset whatever the previous row changed.
        /// </summary>
        public class EvaluationRVHolder : RecyclerView.ViewHolder
        {
            public TextView InstructureQuestionTV { get; private set; }
            public TextView QuestionTV { get; private set; }
            public CustomAnswerRadioGroup RadiogroupAnswer { get; private set; }
            public CustomAnswerCheckBox CheckboxAnswer { get; private set; }
            public CustomAnswerMatrix MatrixAnswer { get; private set; }
            public CustomAnswerFreeText EdittextAnswer { get; private set; }
            public CustomAnswerDateText DateEdittextAnswer { get; private set; }

            /// <summary>
            /// Constructor. It will find all the controls
            /// </summary>
            /// <param name="itemView"></param>
            public EvaluationRVHolder(View itemView) : base(itemView)
            {
                // Every row in the layout carries all five answer controls; binding shows one and
                // hides the rest instead of inflating a different layout per question type.
                InstructureQuestionTV = itemView.FindViewById<TextView>(Resource.Id.instructure_question_tv);
                QuestionTV = itemView.FindViewById<TextView>(Resource.Id.question_tv);
                // The text color is set once when the cell is created, so binds do not need to
                // repeat it.
                QuestionTV.SetTextColor(Android.Graphics.Color.Black);
                RadiogroupAnswer = itemView.FindViewById<CustomAnswerRadioGroup>(Resource.Id.radiogroup_answer);
                CheckboxAnswer = itemView.FindViewById<CustomAnswerCheckBox>(Resource.Id.checkbox_answer);
                MatrixAnswer = itemView.FindViewById<CustomAnswerMatrix>(Resource.Id.matrix_answer);
                EdittextAnswer = itemView.FindViewById<CustomAnswerFreeText>(Resource.Id.edittext_answer);
                DateEdittextAnswer = itemView.FindViewById<CustomAnswerDateText>(Resource.Id.date_edittext_answer);
            }
        }

        /// <summary>
        /// Get the number of rows
        /// </summary>
        public override int ItemCount
        {
            // The count is read from the shared list on each call; after the list changes, the
            // adapter still has to be notified before the RecyclerView redraws.
            get { return mDataset.Count; }
        }

        /// <summary>
        /// When a viewholder is being detached
        /// </summary>
        /// <param name="holder"></param>
        public override void OnViewDetachedFromWindow(Java.Lang.Object holder)
        {
            // The base handler runs first, then focus is dropped from the row's editable field as
            // the existing note describes.
            base.OnViewDetachedFromWindow(holder);
            /*
             * This is a bug fix for having free text and a radio button at the same time. When I click the radio button, 
             * the geometry changes slightly because the free text area is visible. Then because of recyclerview the Free Text 
             * default Focus triggers the geometry change a bit and it causes the recyclerrview to adjust the position of the items. 
             * This causes the OnBindViewHolder to be triggered. To get around this issue, I clear the Free Text focus, when this view holder gets detached.
             */
            EvaluationRVHolder holderInstance = holder as EvaluationRVHolder;
            // Only one view in a window can hold focus at a time, so returning after the first
            // focused field is cleared leaves nothing else to clear.
            if (holderInstance.RadiogroupAnswer != null && holderInstance.RadiogroupAnswer.UserTextResponse.HasFocus)
            {
                holderInstance.RadiogroupAnswer.UserTextResponse.ClearFocus();
                return;
            }
            else if (holderInstance.CheckboxAnswer != null && holderInstance.CheckboxAnswer.UserTextResponse.HasFocus)
            {
                holderInstance.CheckboxAnswer.UserTextResponse.ClearFocus();
                return;
            }
            else if (holderInstance.EdittextAnswer != null && holderInstance.EdittextAnswer.HasFocus)
            {
                // The free-text control is itself the editable view, while the radio and checkbox
                // controls expose their text field through UserTextResponse.
                holderInstance.EdittextAnswer.ClearFocus();
            }
        }

        /// <summary>
        /// When a view holder is being bind to a row
        /// </summary>
        /// <param name="holder"></param>
        /// <param name="position"></param>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The cast holds because OnCreateViewHolder only ever creates EvaluationRVHolder
            // instances.
            var holderInstance = holder as EvaluationRVHolder;
            // The click listener set on the whole row below sends every tap on the row to OnClick,
            // which hides the keyboard.
            var data = mDataset[position];

            // Handle hidden keyboard
            holderInstance.ItemView.SetOnClickListener(this);

            // Instruction Only.
            if (mDataset[position].BaseQuestionModel.IsInstructionOnly)
            {
                // Instruction rows show only the header text, always on the unanswered color
                // whatever IsAnswered says, and hide the question title and every answer control.
                holderInstance.InstructureQuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.QuestionHeaderText, Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                holderInstance.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(mParentView.ViewModel.QuestionUnAnsweredColor));
                holderInstance.InstructureQuestionTV.Visibility = ViewStates.Visible;
                holderInstance.QuestionTV.Visibility = ViewStates.Gone;
                holderInstance.RadiogroupAnswer.Visibility = ViewStates.Gone;
                holderInstance.CheckboxAnswer.Visibility = ViewStates.Gone;
                holderInstance.MatrixAnswer.Visibility = ViewStates.Gone;
                holderInstance.EdittextAnswer.Visibility = ViewStates.Gone;
                holderInstance.DateEdittextAnswer.Visibility = ViewStates.Gone;

                // Handlers are detached so a recycled holder that last showed an answer question
                // stops reporting to the parent; removing a delegate that was never added is a
                // no-op in C#, so this also works on freshly created holders.
                holderInstance.RadiogroupAnswer.EvalRadioResponseChanged -= mParentView.RadioButtonCell_EvalResponseChanged;
                holderInstance.CheckboxAnswer.EvalCheckboxResponseChanged -= mParentView.CheckboxCell_EvalResponseChanged;
                holderInstance.MatrixAnswer.EvalMatrixResponseChanged -= mParentView.MatrixCell_EvalResponseChanged;
                holderInstance.EdittextAnswer.EvalFreeTextResponseChanged -= mParentView.FreeTextCell_EvalResponseChanged;
                // Returning here skips the header coloring and the answer setup that follow.
                return;
            }

            // The header color reflects IsAnswered at bind time only; a change to it shows once
            // the row is bound again.
            if (data.IsAnswered)
            {
                holderInstance.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(mParentView.ViewModel.QuestionAnsweredColor));
            }
            else
            {
                holderInstance.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(mParentView.ViewModel.QuestionUnAnsweredColor));
            }
            holderInstance.InstructureQuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.QuestionHeaderText, Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);

            // Radio Button
            if (data.BaseQuestionModel.IsRadio)
            {
                // Radio, checkbox, date and text rows take their title from
                // BaseQuestionModel.QuestionTitle, while matrix rows use data.QuestionText.
                holderInstance.QuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.BaseQuestionModel.QuestionTitle, Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                // Position and question ID are written on every bind because the same control may
                // last have shown a different row.
                holderInstance.RadiogroupAnswer.PositionHolder = position;
                holderInstance.RadiogroupAnswer.EvalQuestionID = data.EvaluationQuestionID;

                // The control receives the base answer option models unwrapped from the row's
                // option list, as a new list built on each bind.
                holderInstance.RadiogroupAnswer.AnswerList = data.AnswerOptionList.Select(x => x.BaseAnswerOptionModel).ToList();
                // A radio question takes the first stored response with a matching question ID, or
                // null when the user has not answered yet.
                holderInstance.RadiogroupAnswer.UserAnswer = mParentView.ViewModel.ResponseList.Where(x => x.EvaluationQuestionID == data.BaseQuestionModel.EvaluationQuestionID).FirstOrDefault();

                // Remove the event
                holderInstance.RadiogroupAnswer.EvalRadioResponseChanged -= mParentView.RadioButtonCell_EvalResponseChanged;
                // Every one of the five handlers is detached before the one this type needs is
                // attached, so a holder carries at most one subscription per control; binding the
                // same holder three times as a radio row still leaves exactly one RadioButtonCell
                // handler.
                holderInstance.CheckboxAnswer.EvalCheckboxResponseChanged -= mParentView.CheckboxCell_EvalResponseChanged;
                holderInstance.MatrixAnswer.EvalMatrixResponseChanged -= mParentView.MatrixCell_EvalResponseChanged;
                holderInstance.EdittextAnswer.EvalFreeTextResponseChanged -= mParentView.FreeTextCell_EvalResponseChanged;
                holderInstance.DateEdittextAnswer.EvalFreeTextResponseChanged -= mParentView.DateTextCell_EvalResponseChanged;

                // Add the event listener
                holderInstance.RadiogroupAnswer.EvalRadioResponseChanged += mParentView.RadioButtonCell_EvalResponseChanged;

                // Show or Hide the proper components
                holderInstance.InstructureQuestionTV.Visibility = ViewStates.Visible;
                // Each branch sets all seven visibilities, because a recycled holder may arrive
                // with a different control showing.
                holderInstance.QuestionTV.Visibility = ViewStates.Visible;
                holderInstance.RadiogroupAnswer.Visibility = ViewStates.Visible;
                holderInstance.CheckboxAnswer.Visibility = ViewStates.Gone;
                holderInstance.MatrixAnswer.Visibility = ViewStates.Gone;
                holderInstance.EdittextAnswer.Visibility = ViewStates.Gone;
                holderInstance.DateEdittextAnswer.Visibility = ViewStates.Gone;
            }
            // Question is checkbox
            else if (data.BaseQuestionModel.IsCheckbox)
            {
                holderInstance.QuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.BaseQuestionModel.QuestionTitle, Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                holderInstance.CheckboxAnswer.PositionHolder = position;
                holderInstance.CheckboxAnswer.EvalQuestionID = data.EvaluationQuestionID;
                holderInstance.CheckboxAnswer.AnswerList = data.AnswerOptionList.Select(x => x.BaseAnswerOptionModel).ToList();
                // A checkbox question may have several stored responses, so it gets every matching
                // one as a list, which is empty when nothing is answered.
                holderInstance.CheckboxAnswer.UserAnswerList = mParentView.ViewModel.ResponseList.Where(x => x.EvaluationQuestionID == data.BaseQuestionModel.EvaluationQuestionID).ToList();

                // Remove the event
                holderInstance.RadiogroupAnswer.EvalRadioResponseChanged -= mParentView.RadioButtonCell_EvalResponseChanged;
                holderInstance.CheckboxAnswer.EvalCheckboxResponseChanged -= mParentView.CheckboxCell_EvalResponseChanged;
                holderInstance.MatrixAnswer.EvalMatrixResponseChanged -= mParentView.MatrixCell_EvalResponseChanged;
                holderInstance.EdittextAnswer.EvalFreeTextResponseChanged -= mParentView.FreeTextCell_EvalResponseChanged;
                holderInstance.DateEdittextAnswer.EvalFreeTextResponseChanged -= mParentView.DateTextCell_EvalResponseChanged;

                // Add the event listener
                holderInstance.CheckboxAnswer.EvalCheckboxResponseChanged += mParentView.CheckboxCell_EvalResponseChanged;

                // Show or Hide the proper components
                holderInstance.InstructureQuestionTV.Visibility = ViewStates.Visible;
                holderInstance.QuestionTV.Visibility = ViewStates.Visible;
                holderInstance.RadiogroupAnswer.Visibility = ViewStates.Gone;
                holderInstance.CheckboxAnswer.Visibility = ViewStates.Visible;
                holderInstance.MatrixAnswer.Visibility = ViewStates.Gone;
                holderInstance.EdittextAnswer.Visibility = ViewStates.Gone;
                holderInstance.DateEdittextAnswer.Visibility = ViewStates.Gone;
            }
            // Question is matrix
            else if (data.BaseQuestionModel.IsMatrix)
            {
                // Matrix rows use QuestionText from the row itself rather than the base model's
                // title.
                holderInstance.QuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.QuestionText, Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                holderInstance.MatrixAnswer.PositionHolder = position;
                holderInstance.MatrixAnswer.EvalQuestionID = data.EvaluationQuestionID;

                // The matrix control gets the row list from the question; no entries from
                // ResponseList are passed to it here.
                holderInstance.MatrixAnswer.MatrixList = data.MatrixItemRowList;

                // Remove the event
                holderInstance.RadiogroupAnswer.EvalRadioResponseChanged -= mParentView.RadioButtonCell_EvalResponseChanged;
                holderInstance.CheckboxAnswer.EvalCheckboxResponseChanged -= mParentView.CheckboxCell_EvalResponseChanged;
                holderInstance.MatrixAnswer.EvalMatrixResponseChanged -= mParentView.MatrixCell_EvalResponseChanged;
                holderInstance.EdittextAnswer.EvalFreeTextResponseChanged -= mParentView.FreeTextCell_EvalResponseChanged;
                holderInstance.DateEdittextAnswer.EvalFreeTextResponseChanged -= mParentView.DateTextCell_EvalResponseChanged;

                // Add the event listener
                holderInstance.MatrixAnswer.EvalMatrixResponseChanged += mParentView.MatrixCell_EvalResponseChanged;

                // Show or Hide the proper components
                holderInstance.InstructureQuestionTV.Visibility = ViewStates.Visible;
                holderInstance.QuestionTV.Visibility = ViewStates.Visible;
                holderInstance.RadiogroupAnswer.Visibility = ViewStates.Gone;
                holderInstance.CheckboxAnswer.Visibility = ViewStates.Gone;
                holderInstance.MatrixAnswer.Visibility = ViewStates.Visible;
                holderInstance.EdittextAnswer.Visibility = ViewStates.Gone;
                holderInstance.DateEdittextAnswer.Visibility = ViewStates.Gone;
            }
            // Question is date
            else if (data.BaseQuestionModel.IsDate)
            {
                holderInstance.QuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.BaseQuestionModel.QuestionTitle, Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                holderInstance.DateEdittextAnswer.PositionHolder = position;
                holderInstance.DateEdittextAnswer.EvalQuestionID = data.EvaluationQuestionID;
                // InputTypes.Null gives the field no text input class for the keyboard, and
                // SetLines(1) keeps it one line high.
                holderInstance.DateEdittextAnswer.InputType = InputTypes.Null;
                holderInstance.DateEdittextAnswer.SetLines(1);

                // A 150dp wide, wrap-content field with 10dp margins on all four sides, converted
                // to pixels with the parent view as the context.
                LinearLayout.LayoutParams dateTextParams = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(mParentView, 150), ViewGroup.LayoutParams.WrapContent);
                dateTextParams.SetMargins(AndroidUtility.ConvertDpToPixels(mParentView, 10), AndroidUtility.ConvertDpToPixels(mParentView, 10), AndroidUtility.ConvertDpToPixels(mParentView, 10), AndroidUtility.ConvertDpToPixels(mParentView, 10));
                // The layout parameters are replaced on every bind; for date rows they are the
                // same values each time.
                holderInstance.DateEdittextAnswer.LayoutParameters = dateTextParams;

                // Remove the event
                holderInstance.RadiogroupAnswer.EvalRadioResponseChanged -= mParentView.RadioButtonCell_EvalResponseChanged;
                holderInstance.CheckboxAnswer.EvalCheckboxResponseChanged -= mParentView.CheckboxCell_EvalResponseChanged;
                holderInstance.MatrixAnswer.EvalMatrixResponseChanged -= mParentView.MatrixCell_EvalResponseChanged;
                holderInstance.EdittextAnswer.EvalFreeTextResponseChanged -= mParentView.FreeTextCell_EvalResponseChanged;
                holderInstance.DateEdittextAnswer.EvalFreeTextResponseChanged -= mParentView.DateTextCell_EvalResponseChanged;

                // The date text is restored from the stored response, or cleared, while no listener
                // is attached.
                var dateAnswer = mParentView.ViewModel.ResponseList.Where(x => x.EvaluationQuestionID == data.BaseQuestionModel.EvaluationQuestionID).FirstOrDefault();
                // When no stored response exists, or its text is null, the field is set to an
                // empty string so text from a previous row does not remain.
                holderInstance.DateEdittextAnswer.Text = dateAnswer?.UserTextResponse ?? "";

                // Add the event listener
                holderInstance.DateEdittextAnswer.EvalFreeTextResponseChanged += mParentView.DateTextCell_EvalResponseChanged;

                // Show or Hide the proper components
                holderInstance.InstructureQuestionTV.Visibility = ViewStates.Visible;
                holderInstance.QuestionTV.Visibility = ViewStates.Visible;
                holderInstance.RadiogroupAnswer.Visibility = ViewStates.Gone;
                holderInstance.CheckboxAnswer.Visibility = ViewStates.Gone;
                holderInstance.MatrixAnswer.Visibility = ViewStates.Gone;
                holderInstance.EdittextAnswer.Visibility = ViewStates.Gone;
                holderInstance.DateEdittextAnswer.Visibility = ViewStates.Visible;
            }
            // Question is text
            else
            {
                // This branch handles any question that is not instruction-only, radio, checkbox,
                // matrix or date, and splits it into integer and free-text input.
                holderInstance.QuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.BaseQuestionModel.QuestionTitle, Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                holderInstance.EdittextAnswer.PositionHolder = position;
                holderInstance.EdittextAnswer.EvalQuestionID = data.EvaluationQuestionID;

                // Integer
                if (data.BaseQuestionModel.IsInteger)
                {
                    // Integer answers get a numeric keyboard with a Done action and a fixed 150dp
                    // width with 10dp margins.
                    holderInstance.EdittextAnswer.InputType = InputTypes.ClassNumber;
                    holderInstance.EdittextAnswer.ImeOptions = ImeAction.Done;

                    LinearLayout.LayoutParams freeTextParams = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(mParentView, 150), ViewGroup.LayoutParams.WrapContent);
                    freeTextParams.SetMargins(AndroidUtility.ConvertDpToPixels(mParentView, 10), AndroidUtility.ConvertDpToPixels(mParentView, 10), AndroidUtility.ConvertDpToPixels(mParentView, 10), AndroidUtility.ConvertDpToPixels(mParentView, 10));
                    holderInstance.EdittextAnswer.LayoutParameters = freeTextParams;
                }
                // Free Text
                else
                {
                    // Both sub-branches set the input type and layout parameters, because the same
                    // control may last have been configured for the other kind of text row.
                    holderInstance.EdittextAnswer.InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine;
                    // Free text wraps onto several lines, shows at most three at once and scrolls
                    // vertically beyond that instead of scrolling sideways.
                    holderInstance.EdittextAnswer.SetMaxLines(3);
                    holderInstance.EdittextAnswer.SetSingleLine(false);
                    holderInstance.EdittextAnswer.VerticalScrollBarEnabled = true;
                    holderInstance.EdittextAnswer.SetHorizontallyScrolling(false);
                    holderInstance.EdittextAnswer.SetPadding(AndroidUtility.ConvertDpToPixels(mParentView, 10), AndroidUtility.ConvertDpToPixels(mParentView, 10), AndroidUtility.ConvertDpToPixels(mParentView, 10), AndroidUtility.ConvertDpToPixels(mParentView, 10));

                    // Free text fills the parent's width and is aligned to the top, with 10dp
                    // margins.
                    LinearLayout.LayoutParams freeTextParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    freeTextParams.Gravity = GravityFlags.Top;
                    freeTextParams.SetMargins(AndroidUtility.ConvertDpToPixels(mParentView, 10), AndroidUtility.ConvertDpToPixels(mParentView, 10), AndroidUtility.ConvertDpToPixels(mParentView, 10), AndroidUtility.ConvertDpToPixels(mParentView, 10));
                    holderInstance.EdittextAnswer.LayoutParameters = freeTextParams;
                }
                
                // Remove the event
                holderInstance.RadiogroupAnswer.EvalRadioResponseChanged -= mParentView.RadioButtonCell_EvalResponseChanged;
                holderInstance.CheckboxAnswer.EvalCheckboxResponseChanged -= mParentView.CheckboxCell_EvalResponseChanged;
                holderInstance.MatrixAnswer.EvalMatrixResponseChanged -= mParentView.MatrixCell_EvalResponseChanged;
                holderInstance.EdittextAnswer.EvalFreeTextResponseChanged -= mParentView.FreeTextCell_EvalResponseChanged;
                holderInstance.DateEdittextAnswer.EvalFreeTextResponseChanged -= mParentView.DateTextCell_EvalResponseChanged;

                // Add the event listener
                holderInstance.EdittextAnswer.EvalFreeTextResponseChanged += mParentView.FreeTextCell_EvalResponseChanged;

                // Stored text is shown only when the question is marked answered; otherwise the
                // control is cleared so a recycled field does not show another row's answer.
                if (data.IsAnswered)
                {
                    var answer = mParentView.ViewModel.ResponseList.Where(x => x.EvaluationQuestionID == data.BaseQuestionModel.EvaluationQuestionID).FirstOrDefault();
                    holderInstance.EdittextAnswer.UserResponseText = answer.UserTextResponse;
                }
                else
                {
                    holderInstance.EdittextAnswer.UserResponseText = "";
                }
                
                // Show or Hide the proper components
                holderInstance.InstructureQuestionTV.Visibility = ViewStates.Visible;
                holderInstance.QuestionTV.Visibility = ViewStates.Visible;
                holderInstance.RadiogroupAnswer.Visibility = ViewStates.Gone;
                holderInstance.CheckboxAnswer.Visibility = ViewStates.Gone;
                holderInstance.MatrixAnswer.Visibility = ViewStates.Gone;
                holderInstance.EdittextAnswer.Visibility = ViewStates.Visible;
                holderInstance.DateEdittextAnswer.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Runs for taps on any row, since every bind registers this adapter as the row's click
        /// listener.
        /// </summary>
        public void OnClick(View v)
        {
            // Hide soft keyboard.
            InputMethodManager inputMethodManager = mParentView.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // The soft keyboard is hidden using the window token of the parent's main layout, with
            // no extra flags; any view in the same window would give the same token.
            inputMethodManager.HideSoftInputFromWindow(mParentView.MainLayout.WindowToken, 0);

            // CurrentFocus is null when no view in the activity holds focus, in which case there
            // is nothing to clear.
            View view = mParentView.CurrentFocus;
            if (view != null)
            {
                System.Console.WriteLine(view);
                view.ClearFocus();
            }
        }

        /// <summary>
        /// The base implementation returns the default type for every position, so all rows share
        /// one view type and one pool of recycled holders.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return base.GetItemViewType(position);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The viewType is ignored and every row uses the same cell layout; the parent is
            // passed so the layout's own parameters are resolved against it, and attachToRoot
            // stays false because RecyclerView adds the view itself.
            return new EvaluationRVHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.EvaluationLayout_Cell, parent, attachToRoot: false));
        }
    }
}
