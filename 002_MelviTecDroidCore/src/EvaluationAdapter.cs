/*
 * Supplies the rows of the evaluation list, one per entry in the view model's question list. Each
 * row comes from one cell layout that holds a header, a question text and all four answer
 * controls. updateView clears every control and fills and shows only the one matching the question
 * type. It also points that control's response event at the matching handler on the
 * EvaluationView. Rows may be recycled by the list, so every bind resets visibility and event
 * wiring for all controls, not only the one shown.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
    public class EvaluationAdapter : BaseAdapter
    {
        /// <summary>
        /// The screen that owns the view model and the four response handlers; it is also cast to
        /// Activity for its layout inflater.
        /// </summary>
        private EvaluationView m_evaluationActivity;

        public EvaluationAdapter(EvaluationView activity)
        {
            m_evaluationActivity = activity;
        }

        /// <summary>
        /// Read from the view model on every call rather than cached.
        /// </summary>
        public override int Count
        {
            get { return m_evaluationActivity.ViewModel.EvaluationQuestionList.Count; }
        }

        /// <summary>
        /// No item object is exposed; rows are bound by position in GetView.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// The position doubles as the row ID.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Reuses the recycled row when the list passes one, otherwise inflates the cell layout. It
        /// then looks up the child controls, binds the question at this position and tags the row
        /// with its question ID.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View rowView = convertView;

            if (rowView == null)
            {
                // The activity must be an Activity subclass or this cast throws. Passing the
                // parent with attachToRoot false gives the row the parent's layout parameters
                // without adding it; the list adds the returned view itself.
                rowView = ((Activity)m_evaluationActivity)
                    .LayoutInflater.Inflate(Resource.Layout.EvaluationLayout_Cell, parent, false);
            }

            // Construct the ViewHolder and call a function to setup the ViewHolder
            EvaluationCellViewHolder holder = new EvaluationCellViewHolder();
            // The holder is rebuilt with FindViewById on every call, because the row's Tag holds
            // the question ID rather than the holder.
            holder.InstructureQuestionTV = rowView.FindViewById<TextView>(Resource.Id.instructure_question_tv);
            holder.QuestionTV = rowView.FindViewById<TextView>(Resource.Id.question_tv);
            holder.RadiogroupAnswer = rowView.FindViewById<CustomAnswerRadioGroup>(Resource.Id.radiogroup_answer);
            holder.CheckboxAnswer = rowView.FindViewById<CustomAnswerCheckBox>(Resource.Id.checkbox_answer);
            holder.MatrixAnswer = rowView.FindViewById<CustomAnswerMatrix>(Resource.Id.matrix_answer);
            holder.EdittextAnswer = rowView.FindViewById<CustomAnswerFreeText>(Resource.Id.edittext_answer);
            // Stays null for instruction-only questions; updateView sets the question ID
            // otherwise.
            holder.EvalQuestionID = null;

            // The data for the cell
            EvaluationViewModel.EvalQuestion data = m_evaluationActivity.ViewModel.EvaluationQuestionList[position];

            // Apply the cell data
            updateView(position, data, holder);

            // Set the tag for the row view
            rowView.Tag = data.EvaluationQuestionID;

            // Return the newly constructed cell
            return rowView;
        }

        /// <summary>
        /// Binds one question to a row's controls. Clearing all four controls first matters because
        /// a recycled row may still show another question's options or text. The question model's
        /// flags pick the branch in this order: instruction-only, radio, checkbox, matrix, then
        /// everything else as text entry.
        /// </summary>
        public void updateView(int position, EvaluationViewModel.EvalQuestion data, EvaluationCellViewHolder holder)
        {
            // Clear the event handlers
            holder.RadiogroupAnswer.ClearClassView();
            holder.CheckboxAnswer.ClearClassView();
            holder.MatrixAnswer.ClearClassView();
            holder.EdittextAnswer.ClearClassView();

            // Instruction rows show only the header, hide every answer control and detach all four
            // handlers without attaching any. Removing a handler that is not attached has no
            // effect, so every branch can detach all four without knowing what the row showed
            // before.
            if (data.BaseQuestionModel.IsInstructionOnly)
            {
                // Instructional Only Text
                holder.InstructureQuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.QuestionHeaderText, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);

                //Visibility
                holder.InstructureQuestionTV.Visibility = ViewStates.Visible;
                holder.QuestionTV.Visibility = ViewStates.Gone;
                holder.RadiogroupAnswer.Visibility = ViewStates.Gone;
                holder.CheckboxAnswer.Visibility = ViewStates.Gone;
                holder.MatrixAnswer.Visibility = ViewStates.Gone;
                holder.EdittextAnswer.Visibility = ViewStates.Gone;

                // Detach the response handlers
                holder.RadiogroupAnswer.EvalRadioResponseChanged -= m_evaluationActivity.RadioButtonCell_EvalResponseChanged;
                holder.CheckboxAnswer.EvalCheckboxResponseChanged -= m_evaluationActivity.CheckboxCell_EvalResponseChanged;
                holder.MatrixAnswer.EvalMatrixResponseChanged -= m_evaluationActivity.MatrixCell_EvalResponseChanged;
                holder.EdittextAnswer.EvalFreeTextResponseChanged -= m_evaluationActivity.FreeTextCell_EvalResponseChanged;
            }
            else
            {
                // Set the instructional record's background color to indicate the question is answered or not
                if (data.IsAnswered)
                {
                    // The header's background shows whether the question is answered, using the
                    // two hex color strings from the view model.
                    holder.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(m_evaluationActivity.ViewModel.QuestionAnsweredColor));
                }
                else
                {
                    holder.InstructureQuestionTV.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(m_evaluationActivity.ViewModel.QuestionUnAnsweredColor));
                }

                holder.EvalQuestionID = data.EvaluationQuestionID;

                // The InstructureQuestionText is the Question's header 
                // The QuestionText is the Question's text 
                holder.InstructureQuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.QuestionHeaderText, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                if (data.BaseQuestionModel.IsRadio)
                {
                    holder.QuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.BaseQuestionModel.QuestionTitle, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                    // Options are set before UserAnswer because each setter rebuilds the buttons,
                    // and the saved option ID is matched against the list already set. Example:
                    // options with IDs 5 and 7 and a saved response with ID 7 leave the second
                    // button checked.
                    holder.RadiogroupAnswer.AnswerList = data.AnswerOptionList.Select(x => x.BaseAnswerOptionModel).ToList();
                    holder.RadiogroupAnswer.PositionHolder = position;
                    // FirstOrDefault gives null when no response exists for this question, which
                    // leaves all buttons unchecked.
                    holder.RadiogroupAnswer.UserAnswer = m_evaluationActivity.ViewModel.ResponseList.Where(x => x.EvaluationQuestionID == data.BaseQuestionModel.EvaluationQuestionID).FirstOrDefault();
                    holder.RadiogroupAnswer.EvalQuestionID = data.EvaluationQuestionID;

                    // Detach the response handlers on all controls
                    holder.RadiogroupAnswer.EvalRadioResponseChanged -= m_evaluationActivity.RadioButtonCell_EvalResponseChanged;
                    // Each branch detaches all four handlers and then attaches only the one for
                    // the control it shows. A row reused across question types therefore keeps no
                    // handler from its earlier type, and never holds the same handler twice.
                    holder.CheckboxAnswer.EvalCheckboxResponseChanged -= m_evaluationActivity.CheckboxCell_EvalResponseChanged;
                    holder.MatrixAnswer.EvalMatrixResponseChanged -= m_evaluationActivity.MatrixCell_EvalResponseChanged;
                    holder.EdittextAnswer.EvalFreeTextResponseChanged -= m_evaluationActivity.FreeTextCell_EvalResponseChanged;

                    // Setup the CustomAnswerRadioGroup
                    holder.RadiogroupAnswer.EvalRadioResponseChanged += m_evaluationActivity.RadioButtonCell_EvalResponseChanged;

                    // Visibility
                    holder.InstructureQuestionTV.Visibility = ViewStates.Visible;
                    holder.QuestionTV.Visibility = ViewStates.Visible;
                    holder.RadiogroupAnswer.Visibility = ViewStates.Visible;
                    holder.CheckboxAnswer.Visibility = ViewStates.Gone;
                    holder.MatrixAnswer.Visibility = ViewStates.Gone;
                    holder.EdittextAnswer.Visibility = ViewStates.Gone;
                }
                else if (data.BaseQuestionModel.IsCheckbox)
                {
                    holder.QuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.BaseQuestionModel.QuestionTitle, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                    holder.CheckboxAnswer.AnswerList = data.AnswerOptionList.Select(x => x.BaseAnswerOptionModel).ToList();
                    holder.CheckboxAnswer.PositionHolder = position;
                    // A checkbox question can hold several responses, so every response for the
                    // question is passed, not only the first.
                    holder.CheckboxAnswer.UserAnswerList = m_evaluationActivity.ViewModel.ResponseList.Where(x => x.EvaluationQuestionID == data.BaseQuestionModel.EvaluationQuestionID).ToList();
                    holder.CheckboxAnswer.EvalQuestionID = data.EvaluationQuestionID;

                    // Detach the response handlers on all controls
                    holder.RadiogroupAnswer.EvalRadioResponseChanged -= m_evaluationActivity.RadioButtonCell_EvalResponseChanged;
                    holder.CheckboxAnswer.EvalCheckboxResponseChanged -= m_evaluationActivity.CheckboxCell_EvalResponseChanged;
                    holder.MatrixAnswer.EvalMatrixResponseChanged -= m_evaluationActivity.MatrixCell_EvalResponseChanged;
                    holder.EdittextAnswer.EvalFreeTextResponseChanged -= m_evaluationActivity.FreeTextCell_EvalResponseChanged;

                    // Setup the CustomAnswerCheckBox
                    holder.CheckboxAnswer.EvalCheckboxResponseChanged += m_evaluationActivity.CheckboxCell_EvalResponseChanged;

                    // Visibility
                    holder.InstructureQuestionTV.Visibility = ViewStates.Visible;
                    holder.QuestionTV.Visibility = ViewStates.Visible;
                    holder.RadiogroupAnswer.Visibility = ViewStates.Gone;
                    holder.CheckboxAnswer.Visibility = ViewStates.Visible;
                    holder.MatrixAnswer.Visibility = ViewStates.Gone;
                    holder.EdittextAnswer.Visibility = ViewStates.Gone;
                }
                else if (data.BaseQuestionModel.IsMatrix)
                {
                    // Matrix rows show the question text instead of the model's title, and take
                    // their answers from MatrixItemRowList rather than from the response list.
                    holder.QuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.QuestionText, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                    holder.MatrixAnswer.MatrixList = data.MatrixItemRowList;
                    holder.MatrixAnswer.PositionHolder = position;
                    holder.MatrixAnswer.EvalQuestionID = data.EvaluationQuestionID;

                    // Detach the response handlers on all controls
                    holder.RadiogroupAnswer.EvalRadioResponseChanged -= m_evaluationActivity.RadioButtonCell_EvalResponseChanged;
                    holder.CheckboxAnswer.EvalCheckboxResponseChanged -= m_evaluationActivity.CheckboxCell_EvalResponseChanged;
                    holder.MatrixAnswer.EvalMatrixResponseChanged -= m_evaluationActivity.MatrixCell_EvalResponseChanged;
                    holder.EdittextAnswer.EvalFreeTextResponseChanged -= m_evaluationActivity.FreeTextCell_EvalResponseChanged;

                    // Setup the CustomAnswerMatrix
                    holder.MatrixAnswer.EvalMatrixResponseChanged += m_evaluationActivity.MatrixCell_EvalResponseChanged;

                    // Visibility
                    holder.InstructureQuestionTV.Visibility = ViewStates.Visible;
                    holder.QuestionTV.Visibility = ViewStates.Visible;
                    holder.RadiogroupAnswer.Visibility = ViewStates.Gone;
                    holder.CheckboxAnswer.Visibility = ViewStates.Gone;
                    holder.MatrixAnswer.Visibility = ViewStates.Visible;
                    holder.EdittextAnswer.Visibility = ViewStates.Gone;
                }
                else
                {
                    // Freetext, Date, Integer, and TextArea
                    holder.QuestionTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.BaseQuestionModel.QuestionTitle, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);

                    // Only integer questions get the integer response type; the other kinds in
                    // this branch all use free text.
                    if (data.BaseQuestionModel.IsInteger)
                    {
                        holder.EdittextAnswer.UserResponseType = CustomAnswerFreeText.ResponseType.Integer;
                    }
                    else
                    {
                        holder.EdittextAnswer.UserResponseType = CustomAnswerFreeText.ResponseType.FreeText;
                    }

                    holder.EdittextAnswer.PositionHolder = position;
                    holder.EdittextAnswer.EvalQuestionID = data.EvaluationQuestionID;

                    // Detach the response handlers on all controls
                    holder.RadiogroupAnswer.EvalRadioResponseChanged -= m_evaluationActivity.RadioButtonCell_EvalResponseChanged;
                    holder.CheckboxAnswer.EvalCheckboxResponseChanged -= m_evaluationActivity.CheckboxCell_EvalResponseChanged;
                    holder.MatrixAnswer.EvalMatrixResponseChanged -= m_evaluationActivity.MatrixCell_EvalResponseChanged;
                    holder.EdittextAnswer.EvalFreeTextResponseChanged -= m_evaluationActivity.FreeTextCell_EvalResponseChanged;

                    // Setup the CustomAnswerFreeText
                    holder.EdittextAnswer.EvalFreeTextResponseChanged += m_evaluationActivity.FreeTextCell_EvalResponseChanged;

                    // The stored text is looked up only for answered questions; unanswered ones
                    // get an empty box, so text from a recycled row does not show.
                    if (data.IsAnswered == true)
                    {
                        EvaluationResponse response = m_evaluationActivity.ViewModel.ResponseList
                            .Where(x => x.EvaluationQuestionID == data.BaseQuestionModel.EvaluationQuestionID)
                            .FirstOrDefault();

                        holder.EdittextAnswer.UserResponseText = response.UserTextResponse;
                    }
                    else
                    {
                        holder.EdittextAnswer.UserResponseText = "";
                    }

                    // Visibility
                    holder.InstructureQuestionTV.Visibility = ViewStates.Visible;
                    holder.QuestionTV.Visibility = ViewStates.Visible;
                    holder.RadiogroupAnswer.Visibility = ViewStates.Gone;
                    holder.CheckboxAnswer.Visibility = ViewStates.Gone;
                    holder.MatrixAnswer.Visibility = ViewStates.Gone;
                    holder.EdittextAnswer.Visibility = ViewStates.Visible;
                }
            }
        }

        //ViewHolder Pattern
        public class EvaluationCellViewHolder : Java.Lang.Object
        {
            /// <summary>
            /// Shows the question header, or the whole text for instruction-only rows; for other
            /// rows its background marks whether the question is answered.
            /// </summary>
            public TextView InstructureQuestionTV { get; set; }

            public TextView QuestionTV { get; set; }

            public CustomAnswerRadioGroup RadiogroupAnswer { get; set; }

            public CustomAnswerCheckBox CheckboxAnswer { get; set; }

            public CustomAnswerMatrix MatrixAnswer { get; set; }

            public CustomAnswerFreeText EdittextAnswer { get; set; }

            /// <summary>
            /// Null until updateView binds a question that is not instruction-only.
            /// </summary>
            public int? EvalQuestionID { get; set; }
        }
    }
}
