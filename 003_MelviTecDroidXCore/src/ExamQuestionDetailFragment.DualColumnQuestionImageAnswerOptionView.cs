/*
 * Builds the answer-option area of an exam question whose options are images, laid out two per
 * row, and also supplies the image-loading routine and selection event arguments for the
 * single-column variant. The dual-column constructor creates one row per pair of options, sets
 * each cell's selection, display and answer state, wires tap and zoom events, then calls
 * PopulateTextAndImage to fill labels and scaled bitmaps. Taps travel from a cell through the
 * row's events into this view's handlers, which update the cells and raise AnswerOptionSelected or
 * open an image modal. Every part relies on option index = 2 × row, plus 1 for the right column.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;
using System.Linq;
using Android.Graphics;

namespace MelviTec.DroidXCore
{
	public partial class ExamQuestionDetailFragment : Android.App.Fragment
	{
        private partial class SingleColumnQuestionImageAnswerOptionView : LinearLayout
        {
            /// <summary>
            /// Refreshes every option's label and image in place, pairing UserAnswerOptionList with
            /// m_answerOptionAnswerLayoutList by the same index, so both lists must be the same
            /// length and in the same order before this runs. It can be called again to reapply the
            /// preferred text size or reload images, because any drawable already shown is disposed
            /// first.
            /// </summary>
            public void PopulateTextAndImage()
            {
                // One pass per answer option; an empty option list leaves the layouts untouched.
                for (int answerOptionIndex = 0; answerOptionIndex < m_questionDetailItem.UserAnswerOptionList.Count; answerOptionIndex++)
                {
                    var answerOption = m_questionDetailItem.UserAnswerOptionList[answerOptionIndex];
                    var answerOptionAnswerLayout = m_answerOptionAnswerLayoutList[answerOptionIndex];

                    answerOptionAnswerLayout.AnswerOptionLabel.Text = answerOption.FormattedAnswerOptionTextDisplay;
                    // The size is given in scaled pixels, so the user's font-scale setting is
                    // applied on top of PreferredTextSize.
                    answerOptionAnswerLayout.AnswerOptionLabel.SetTextSize(Android.Util.ComplexUnitType.Sp, m_questionDetailItem.ParentViewModel.PreferredTextSize);

                    // Releases the previous drawable before a new bitmap is set, so repeated calls
                    // do not keep old image memory alive.
                    if (answerOptionAnswerLayout.AnswerOptionImageView.Drawable != null)
                    {
                        answerOptionAnswerLayout.AnswerOptionImageView.Drawable.Dispose();
                        answerOptionAnswerLayout.AnswerOptionImageView.SetImageDrawable(null);
                    }

                    // load the image

                    // first decode just get image size
                    BitmapFactory.Options options = new BitmapFactory.Options();
                    // With InJustDecodeBounds set, DecodeFile reads only the image header into
                    // OutWidth and OutHeight and returns no pixels, which gives the size cheaply
                    // before the full decode.
                    options.InJustDecodeBounds = true;
                    BitmapFactory.DecodeFile(FileUtility.GetAbsoluteFilePath(answerOption.ImageFilePath), options);

                    // Scale factor that makes the image 65% of the screen width, keeping its
                    // aspect ratio. Example: a 1080 px wide screen targets 702 px; a 540 × 400
                    // image gives ratio 1.3 and is drawn at 702 × 520.
                    float ratio = (float)(AndroidUtility.GetCurrentDisplaySize(AppDelegateBase.CurrentActivity).WidthPixels * 0.65) / options.OutWidth;

                    // decode file with proper size
                    Bitmap fullImageBitmap = BitmapFactory.DecodeFile(FileUtility.GetAbsoluteFilePath(answerOption.ImageFilePath));

                    // scale to proper frame with proper ratio; the full decode is released once the scaled copy exists
                    Bitmap imageBitmap = Bitmap.CreateScaledBitmap(fullImageBitmap, (int)(options.OutWidth * ratio), (int)(options.OutHeight * ratio), false);
                    // CreateScaledBitmap can hand back the source bitmap itself when the size does
                    // not change; recycling it then would also free the bitmap about to be
                    // displayed, so it is recycled only when a separate copy was made.
                    if (!fullImageBitmap.Equals(imageBitmap))
                    {
                        fullImageBitmap.Recycle();
                    }

                    // finally set the decoded bitmap to image view
                    answerOptionAnswerLayout.AnswerOptionImageView.SetImageBitmap(imageBitmap);
                }
            }

            /// <summary>
            /// Event payload carrying the option the user tapped, for subscribers to the
            /// single-column view's selection event.
            /// </summary>
            public class AnswerOptionSelectedEventArgs : EventArgs
            {
                public UserAnswerOptionDetail SelectedUserAnswerOption { get; set; }

                public AnswerOptionSelectedEventArgs(UserAnswerOptionDetail selectedUserAsnwerOption)
                {
                    this.SelectedUserAnswerOption = selectedUserAsnwerOption;
                }
            }
        }

		private partial class DualColumnQuestionImageAnswerOptionView : LinearLayout
		{
            /// <summary>
            /// Question being shown; its UserAnswerOptionList order decides which option sits in
            /// which row and column.
            /// </summary>
            private ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetailItem;
            /// <summary>
            /// One entry per row, in row order; row r holds options 2r on the left and 2r+1 on the
            /// right, which both click handlers use to turn a row back into an option index.
            /// </summary>
            private List<DualColumnImageAnswerOption> m_answerOptionAnswerLayoutList;
            /// <summary>
            /// Horizontal rules added between rows, so it holds one fewer entry than there are rows
            /// (none for a single row).
            /// </summary>
            private List<View> m_answerOptionTextSeparatorList;

            /// <summary>
            /// Raised after a tap changes the selection, with the tapped option from the question
            /// item.
            /// </summary>
            public event EventHandler<AnswerOptionSelectedEventArgs> AnswerOptionSelected;

            /// <summary>
            /// Half the display width in pixels, fixed at construction; PopulateTextAndImage sizes
            /// every image from it, so a later change of display width is not picked up.
            /// </summary>
            private int m_columnWidth;

            /// <summary>
            /// Builds all rows at once and loads their images before returning, so the view is
            /// complete as soon as it is constructed.
            /// </summary>
            public DualColumnQuestionImageAnswerOptionView(Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem aQuestionDetailItem)
                : base(context)
			{
				m_questionDetailItem = aQuestionDetailItem;

                Orientation = Android.Widget.Orientation.Vertical;

                this.SetBackgroundColor(Android.Graphics.Color.White);

                m_answerOptionAnswerLayoutList = new List<DualColumnImageAnswerOption>();
                m_answerOptionTextSeparatorList = new List<View>();
                var seperatorMargin = AndroidUtility.ConvertDpToPixels(this, 10);

                m_columnWidth = (int) (AndroidUtility.GetCurrentDisplaySize(AppDelegateBase.CurrentActivity).WidthPixels * 0.5f);

                // Row count is the option count divided by two, rounded up; dividing by 2f keeps
                // the fraction so an odd last option still gets a row. Example: 5 options give
                // 2.5, so 3 rows, with the last row holding only option 4. No options means no
                // rows.
                for (int rowIndex = 0; rowIndex < Math.Ceiling(m_questionDetailItem.UserAnswerOptionList.Count / 2f); rowIndex++)
                {
                    // The loop bound guarantees 2 × rowIndex is a valid index, so the left option
                    // always exists; only the right one can be missing.
                    var leftAnswerOption = m_questionDetailItem.UserAnswerOptionList.ElementAtOrDefault(2 * rowIndex);
                    // ElementAtOrDefault returns null past the end instead of throwing, and that
                    // null is what marks a row as single-column.
                    var rightAnswerOption = m_questionDetailItem.UserAnswerOptionList.ElementAtOrDefault(2 * rowIndex + 1);

                    DualColumnImageAnswerOption answerOptionAnswerLayout;

                    // A separator precedes every row after the first, so rules appear only between
                    // rows.
                    if (rowIndex > 0)
                    {     // do not add seperator before first row
                        var answerOptionAnswerLayoutSeparator = new View(context);
                        answerOptionAnswerLayoutSeparator.SetBackgroundColor(Android.Graphics.Color.Rgb(200, 200, 200));
                        answerOptionAnswerLayoutSeparator.Elevation = 1f; // for api>=21
                        answerOptionAnswerLayoutSeparator.TranslationZ = 0f; // for api>=21
                        var separatorParam = new LayoutParams(LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 1));
                        // The negative half-dp top and bottom margins pull the 1 dp rule into the
                        // neighbouring rows, so it takes up no vertical space of its own, while
                        // the 10 dp side margins inset it from the edges.
                        separatorParam.SetMargins(seperatorMargin, AndroidUtility.ConvertDpToPixels(this, -0.5f), seperatorMargin, AndroidUtility.ConvertDpToPixels(this, -0.5f));
                        answerOptionAnswerLayoutSeparator.LayoutParameters = separatorParam;
                        m_answerOptionTextSeparatorList.Add(answerOptionAnswerLayoutSeparator);
                        this.AddView(answerOptionAnswerLayoutSeparator);
                    }

                    // Whether the row gets a right cell is decided here from the right option's
                    // presence; all later right-column access is guarded by IsDualColumn, because
                    // RightColumnImage is not created for a single row.
                    answerOptionAnswerLayout = new DualColumnImageAnswerOption(context, rightAnswerOption != null, m_columnWidth);
                    answerOptionAnswerLayout.SetPadding(seperatorMargin, seperatorMargin, seperatorMargin, seperatorMargin);
                    // Cell selection starts from the model's IsSelected, so a question shown again
                    // keeps earlier choices.
                    answerOptionAnswerLayout.LeftColumnImage.Selected = leftAnswerOption.IsSelected;

                    if (answerOptionAnswerLayout.IsDualColumn)
                    {
                        answerOptionAnswerLayout.RightColumnImage.Selected = rightAnswerOption.IsSelected;
                    }

                    var layoutParams = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                    answerOptionAnswerLayout.LayoutParameters = layoutParams;
                    // Rows are added to the list in the same order as to the layout, which keeps
                    // list position equal to row number.
                    m_answerOptionAnswerLayoutList.Add(answerOptionAnswerLayout);

                    this.AddView(answerOptionAnswerLayout);

                    // show icon if choose more than 1
                    if (m_questionDetailItem.Question.QuestionTypeID == Constant.QuestionType.MultipleSelectXAnswers
                        && m_questionDetailItem.AnswerStatus == ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Answered)
                    {
                        answerOptionAnswerLayout.LeftColumnImage.AnswerOptionSelectedIcon.Visibility = ViewStates.Visible;
                        if (answerOptionAnswerLayout.IsDualColumn)
                        {
                            answerOptionAnswerLayout.RightColumnImage.AnswerOptionSelectedIcon.Visibility = ViewStates.Visible;
                        }
                    }
                    else {
                        answerOptionAnswerLayout.LeftColumnImage.AnswerOptionSelectedIcon.Visibility = ViewStates.Invisible;

                        if (answerOptionAnswerLayout.IsDualColumn)
                        {
                            answerOptionAnswerLayout.RightColumnImage.AnswerOptionSelectedIcon.Visibility = ViewStates.Invisible;
                        }
                    }

                    // State is chosen in three cases: graded multiple-select, graded
                    // single-choice, and ungraded. Only graded multiple-select sets an AnswerState
                    // other than Unanswer.
                    if (m_questionDetailItem.HasGradedQuestion)
                    {
                        // For multiple-select, DisplayState reflects what the user picked while
                        // AnswerState records both picked and correctness. Example: a correct
                        // option the user did not pick gets NotSelected with AnswerState
                        // CorrectAnswer.
                        if (m_questionDetailItem.Question.QuestionTypeID == Constant.QuestionType.MultipleSelectXAnswers)
                        {   // multipe choice, must determine the choice state
                            if (leftAnswerOption.IsSelected)
                            {
                                if (leftAnswerOption.IsCorrect)
                                {
                                    answerOptionAnswerLayout.LeftColumnImage.DisplayState =
                                        ImageAnswerOptionView.AnswerOptionDisplayState.CorrectAnswer;
                                    answerOptionAnswerLayout.LeftColumnImage.AnswerState =
                                        ImageAnswerOptionView.MultipleSelectAnswerState.CorrectAnswerSelected;
                                }
                                else
                                {
                                    answerOptionAnswerLayout.LeftColumnImage.DisplayState =
                                        ImageAnswerOptionView.AnswerOptionDisplayState.IncorrectAnswer;
                                    answerOptionAnswerLayout.LeftColumnImage.AnswerState =
                                        ImageAnswerOptionView.MultipleSelectAnswerState.IncorrectAnswerSelected;
                                }
                            }
                            else
                            {
                                answerOptionAnswerLayout.LeftColumnImage.DisplayState =
                                    ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;

                                if (leftAnswerOption.IsCorrect)
                                {
                                    answerOptionAnswerLayout.LeftColumnImage.AnswerState =
                                        ImageAnswerOptionView.MultipleSelectAnswerState.CorrectAnswer;
                                }
                                else
                                {
                                    answerOptionAnswerLayout.LeftColumnImage.AnswerState =
                                        ImageAnswerOptionView.MultipleSelectAnswerState.IncorrectAnswer;
                                }
                            }

                            // Same four-way mapping as the left cell, applied only when the row
                            // has a right option.
                            if (answerOptionAnswerLayout.IsDualColumn)
                            {
                                if (rightAnswerOption.IsSelected)
                                {
                                    if (rightAnswerOption.IsCorrect)
                                    {
                                        answerOptionAnswerLayout.RightColumnImage.DisplayState =
                                            ImageAnswerOptionView.AnswerOptionDisplayState.CorrectAnswer;
                                        answerOptionAnswerLayout.RightColumnImage.AnswerState =
                                            ImageAnswerOptionView.MultipleSelectAnswerState.CorrectAnswerSelected;
                                    }
                                    else
                                    {
                                        answerOptionAnswerLayout.RightColumnImage.DisplayState =
                                            ImageAnswerOptionView.AnswerOptionDisplayState.IncorrectAnswer;
                                        answerOptionAnswerLayout.RightColumnImage.AnswerState =
                                            ImageAnswerOptionView.MultipleSelectAnswerState.IncorrectAnswerSelected;
                                    }
                                }
                                else
                                {
                                    answerOptionAnswerLayout.RightColumnImage.DisplayState =
                                        ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;

                                    if (rightAnswerOption.IsCorrect)
                                    {
                                        answerOptionAnswerLayout.RightColumnImage.AnswerState =
                                            ImageAnswerOptionView.MultipleSelectAnswerState.CorrectAnswer;
                                    }
                                    else
                                    {
                                        answerOptionAnswerLayout.RightColumnImage.AnswerState =
                                            ImageAnswerOptionView.MultipleSelectAnswerState.IncorrectAnswer;
                                    }
                                }
                            }
                        }
                        else
                        {   // single choice
                            // Single choice marks the picked option as correct or incorrect; an
                            // unpicked correct option is shown as correct only when
                            // DoShowCorrectAnswer is set, otherwise it looks unselected.
                            if (leftAnswerOption.IsSelected)
                            {
                                if (leftAnswerOption.IsCorrect)
                                {   // correct answer
                                    answerOptionAnswerLayout.LeftColumnImage.DisplayState =
                                        ImageAnswerOptionView.AnswerOptionDisplayState.CorrectAnswer;
                                }
                                else
                                {   // incorrect answer
                                    answerOptionAnswerLayout.LeftColumnImage.DisplayState =
                                        ImageAnswerOptionView.AnswerOptionDisplayState.IncorrectAnswer;
                                }
                            }
                            else if (leftAnswerOption.IsCorrect && m_questionDetailItem.DoShowCorrectAnswer)
                            {   // not selected, but is correct and the question just answered
                                answerOptionAnswerLayout.LeftColumnImage.DisplayState =
                                    ImageAnswerOptionView.AnswerOptionDisplayState.CorrectAnswer;
                            }
                            else
                            {
                                answerOptionAnswerLayout.LeftColumnImage.DisplayState =
                                    ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                            }

                            answerOptionAnswerLayout.LeftColumnImage.AnswerState =
                                        ImageAnswerOptionView.MultipleSelectAnswerState.Unanswer;

                            // Right cell gets the same single-choice mapping as the left.
                            if (answerOptionAnswerLayout.IsDualColumn)
                            {
                                if (rightAnswerOption.IsSelected)
                                {
                                    if (rightAnswerOption.IsCorrect)
                                    {   // correct answer
                                        answerOptionAnswerLayout.RightColumnImage.DisplayState =
                                            ImageAnswerOptionView.AnswerOptionDisplayState.CorrectAnswer;
                                    }
                                    else
                                    {   // incorrect answer
                                        answerOptionAnswerLayout.RightColumnImage.DisplayState =
                                            ImageAnswerOptionView.AnswerOptionDisplayState.IncorrectAnswer;
                                    }
                                }
                                else if (rightAnswerOption.IsCorrect && m_questionDetailItem.DoShowCorrectAnswer)
                                {   // not selected, but is correct and the question just answered
                                    answerOptionAnswerLayout.RightColumnImage.DisplayState =
                                        ImageAnswerOptionView.AnswerOptionDisplayState.CorrectAnswer;
                                }
                                else
                                {
                                    answerOptionAnswerLayout.RightColumnImage.DisplayState =
                                        ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                                }

                                answerOptionAnswerLayout.RightColumnImage.AnswerState =
                                        ImageAnswerOptionView.MultipleSelectAnswerState.Unanswer;
                            }
                        }
                    }
                    else
                    {
                        // Before grading, cells show only whether they are picked.
                        if (leftAnswerOption.IsSelected)
                        {   // selected
                            answerOptionAnswerLayout.LeftColumnImage.DisplayState =
                                ImageAnswerOptionView.AnswerOptionDisplayState.Selected;
                        }
                        else
                        {   // not selected
                            answerOptionAnswerLayout.LeftColumnImage.DisplayState =
                                ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                        }

                        if (answerOptionAnswerLayout.IsDualColumn)
                        {
                            if (rightAnswerOption.IsSelected)
                            {   // selected
                                answerOptionAnswerLayout.RightColumnImage.DisplayState =
                                    ImageAnswerOptionView.AnswerOptionDisplayState.Selected;
                            }
                            else
                            {
                                answerOptionAnswerLayout.RightColumnImage.DisplayState =
                                    ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                            }
                        }
                        answerOptionAnswerLayout.LeftColumnImage.AnswerState =
                            ImageAnswerOptionView.MultipleSelectAnswerState.Unanswer;
                        if (answerOptionAnswerLayout.IsDualColumn)
                        {
                            answerOptionAnswerLayout.RightColumnImage.AnswerState =
                                ImageAnswerOptionView.MultipleSelectAnswerState.Unanswer;
                        }
                    }

                    // Tap handling is wired only while the question is unanswered, so an answered
                    // question's cells do not react; the handler repeats this check at tap time.
                    if (m_questionDetailItem.AnswerStatus != ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Answered) { 
                        answerOptionAnswerLayout.ImageItemSelected += HandleImageAnswerOptionViewClicked;
                    }

                    // Zoom is wired in every state, so images can be enlarged even after answering
                    // or grading.
                    answerOptionAnswerLayout.ImageZoomSelected += HandleZoomImageAnswerOptionViewClicked;

                }

                // Must follow the loop, since PopulateTextAndImage indexes
                // m_answerOptionAnswerLayoutList by row.
                PopulateTextAndImage();
            }

            /// <summary>
            /// Turns a tap on a row cell into a selection change and then notifies
            /// AnswerOptionSelected. It changes only the views' Selected and DisplayState; the
            /// option's IsSelected is not written here, so the subscriber receives the option and
            /// has to act on it.
            /// </summary>
            void HandleImageAnswerOptionViewClicked(object sender, DualColumnImageAnswerOption.ImageItemSelectedEventArgs e)
			{
                // Checked again at tap time because the answer status can change after the handler
                // was attached in the constructor.
                if (m_questionDetailItem.AnswerStatus == ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Answered)
                {
                    return;
                }

				// The sender is the row view, and its list position is the row number.
				var selectedOptionView = sender as DualColumnImageAnswerOption;

                // find selected option, if rightColumn is selected
                int selectedAnswerOptionIndex;
                // Only RightColumnIsSelected is read; a false value means the left cell. Example:
                // the right cell of row 1 gives index 1 × 2 + 1 = 3.
                if (e.RightColumnIsSelected)
                {
                    selectedAnswerOptionIndex = (m_answerOptionAnswerLayoutList.IndexOf(selectedOptionView) * 2) + 1;
                }else{
                    selectedAnswerOptionIndex = (m_answerOptionAnswerLayoutList.IndexOf(selectedOptionView) * 2);
                }

                // update UI state
                if (m_questionDetailItem.Question.QuestionTypeID == Constant.QuestionType.MultipleSelectXAnswers)
                {   // multipe choice. toggle state
                    foreach (DualColumnImageAnswerOption answerOptionView in m_answerOptionAnswerLayoutList)
                    {
                        if (answerOptionView == selectedOptionView)
                        {
                            if (e.RightColumnIsSelected)
                            {
                                if (answerOptionView.RightColumnImage.Selected)
                                {
                                    answerOptionView.RightColumnImage.Selected = false;
                                    answerOptionView.RightColumnImage.DisplayState =
                                            ExamQuestionDetailFragment.ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                                }
                                else
                                {
                                    answerOptionView.RightColumnImage.Selected = true;
                                    answerOptionView.RightColumnImage.DisplayState =
                                            ExamQuestionDetailFragment.ImageAnswerOptionView.AnswerOptionDisplayState.Selected;
                                }
                            }
                            else
                            {
                                if (answerOptionView.LeftColumnImage.Selected)
                                {
                                    answerOptionView.LeftColumnImage.Selected = false;
                                    answerOptionView.LeftColumnImage.DisplayState =
                                            ExamQuestionDetailFragment.ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                                }
                                else
                                {
                                    answerOptionView.LeftColumnImage.Selected = true;
                                    answerOptionView.LeftColumnImage.DisplayState =
                                            ExamQuestionDetailFragment.ImageAnswerOptionView.AnswerOptionDisplayState.Selected;
                                }
                            }
                            // Only one row can match the sender, so the search stops there.
                            break;
                        }
                    }
                }
                else
                {   // single choice

                    // Single choice walks every row: the tapped cell is set, its neighbour in the
                    // same row is cleared, and every cell in all other rows is cleared, leaving
                    // exactly one cell selected.
                    foreach (DualColumnImageAnswerOption answerOptionView in m_answerOptionAnswerLayoutList)
                    {
                        if (answerOptionView == selectedOptionView)
                        {
                            if (e.RightColumnIsSelected)
                            {
                                // A right-cell tap can only come from a row that has a right cell,
                                // so its left cell can be cleared without an IsDualColumn check.
                                answerOptionView.RightColumnImage.Selected = true;
                                answerOptionView.LeftColumnImage.Selected = false;

                                answerOptionView.RightColumnImage.DisplayState =
                                            ImageAnswerOptionView.AnswerOptionDisplayState.Selected;
                                answerOptionView.LeftColumnImage.DisplayState =
                                            ExamQuestionDetailFragment.ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                            }
                            else
                            {
                                answerOptionView.LeftColumnImage.Selected = true;
                                answerOptionView.LeftColumnImage.DisplayState =
                                            ExamQuestionDetailFragment.ImageAnswerOptionView.AnswerOptionDisplayState.Selected;

                                if (answerOptionView.IsDualColumn)
                                {
                                    answerOptionView.RightColumnImage.Selected = false;
                                    answerOptionView.RightColumnImage.DisplayState =
                                            ExamQuestionDetailFragment.ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                                }    
                            }
                        }
                        else
                        {
                            answerOptionView.LeftColumnImage.Selected = false;
                            answerOptionView.LeftColumnImage.DisplayState =
                                            ExamQuestionDetailFragment.ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;

                            if (answerOptionView.IsDualColumn)
                            {
                                answerOptionView.RightColumnImage.Selected = false;
                                answerOptionView.RightColumnImage.DisplayState =
                                            ExamQuestionDetailFragment.ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                            }
                        }

                    }
                }

                // Raised on every accepted tap, including a multiple-select tap that turned the
                // option off.
                if (AnswerOptionSelected != null)
                {
                    AnswerOptionSelected(this, new AnswerOptionSelectedEventArgs(m_questionDetailItem.UserAnswerOptionList[selectedAnswerOptionIndex]));
                }
			}

            /// <summary>
            /// Opens the full-screen image modal on the tapped option, letting the user page
            /// through every option's image.
            /// </summary>
            void HandleZoomImageAnswerOptionViewClicked(object sender, DualColumnImageAnswerOption.ImageItemSelectedEventArgs e)
            {
                var selectedOptionView = sender as DualColumnImageAnswerOption;

                // find selected option, if rightColumn is selected
                int selectedAnswerOptionIndex;
                // Same row-to-option mapping as the tap handler: 2 × row, plus 1 for the right
                // cell.
                if (e.RightColumnIsSelected)
                {
                    selectedAnswerOptionIndex = (m_answerOptionAnswerLayoutList.IndexOf(selectedOptionView) * 2) + 1;
                }
                else
                {
                    selectedAnswerOptionIndex = (m_answerOptionAnswerLayoutList.IndexOf(selectedOptionView) * 2);
                }

                // Pairs every option's image path with an "Option X" caption, in list order, so
                // the computed index points at the tapped image within this list.
                var imagePath = m_questionDetailItem.UserAnswerOptionList.Select(x => new KeyValuePair<string, string>(x.ImageFilePath, "Option " + x.AnswerOptionLetter)).ToList();

                // The start index and the image list travel together in this view model.
                ImageModalViewModel _currentViewModel = 
                    new MelviTec.ViewModel.ImageModalViewModel(selectedAnswerOptionIndex, imagePath);

                // The activity start is posted to the main thread, as UI work must run there.
                Utility.InvokeOnMainThread(() =>
                    {
                        var intent = new Intent(AppDelegateBase.CurrentActivity, typeof(ImageModalView));
                        // The modal activity gets its data through this shared instance rather
                        // than the intent, so it must be assigned before StartActivity.
                        AndroidStateActivity.Instance.ImageModalViewModel = _currentViewModel;
                        AppDelegateBase.CurrentActivity.StartActivity(intent);
                    });
            }

            /// <summary>
            /// Dual-column counterpart of the single-column routine: fills each row's label text,
            /// text size and scaled image for the left cell and, when the row has one, the right
            /// cell. It relies on m_answerOptionAnswerLayoutList already holding one row per option
            /// pair, and can be rerun to refresh text size or images.
            /// </summary>
            public void PopulateTextAndImage()
            {

                // Same row count as the constructor, so every rowIndex has a matching entry in
                // m_answerOptionAnswerLayoutList.
                for (int rowIndex = 0; rowIndex < Math.Ceiling(m_questionDetailItem.UserAnswerOptionList.Count / 2f); rowIndex++)
                {

                    // Always present, because 2 × rowIndex is below the option count for every row
                    // in range.
                    var leftAnswerOption = m_questionDetailItem.UserAnswerOptionList.ElementAtOrDefault(2 * rowIndex);


                    var answerOptionAnswerLayout = m_answerOptionAnswerLayoutList[rowIndex];

                    answerOptionAnswerLayout.LeftColumnImage.AnswerOptionLabel.Text = leftAnswerOption.FormattedAnswerOptionTextDisplay;
                    answerOptionAnswerLayout.LeftColumnImage.AnswerOptionLabel.SetTextSize(Android.Util.ComplexUnitType.Sp, m_questionDetailItem.ParentViewModel.PreferredTextSize);
                    // Old drawable is disposed and cleared before loading, so refreshing does not
                    // keep the previous image in memory.
                    if (answerOptionAnswerLayout.LeftColumnImage.AnswerOptionImageView.Drawable != null)
                    {
                        answerOptionAnswerLayout.LeftColumnImage.AnswerOptionImageView.Drawable.Dispose();
                        answerOptionAnswerLayout.LeftColumnImage.AnswerOptionImageView.SetImageDrawable(null);
                    }

                    // load the image

                    // first decode just get image size
                    BitmapFactory.Options options = new BitmapFactory.Options();
                    // A header-only decode supplies OutWidth and OutHeight without loading pixels.
                    options.InJustDecodeBounds = true;
                    BitmapFactory.DecodeFile(FileUtility.GetAbsoluteFilePath(leftAnswerOption.ImageFilePath), options);

                    // Images are sized to 55% of a column. Example: a 1080 px screen gives a 540
                    // px column and a 297 px target; a 600 × 400 image gets ratio 0.495 and
                    // becomes 297 × 198.
                    float ratio = (float)(m_columnWidth * 0.55) / options.OutWidth;

                    // decode file with proper size
                    Bitmap fullImageBitmap = BitmapFactory.DecodeFile(FileUtility.GetAbsoluteFilePath(leftAnswerOption.ImageFilePath));

                    // scale to proper frame with proper ratio; the full decode is released once the scaled copy exists
                    Bitmap imageBitmap = Bitmap.CreateScaledBitmap(fullImageBitmap, (int)(options.OutWidth * ratio), (int)(options.OutHeight * ratio), false);
                    // The source is recycled only when scaling produced a separate bitmap; if
                    // CreateScaledBitmap returned the source itself, it is still in use.
                    if (!fullImageBitmap.Equals(imageBitmap))
                    {
                        fullImageBitmap.Recycle();
                    }

                    // finally set the decoded bitmap to image view
                    answerOptionAnswerLayout.LeftColumnImage.AnswerOptionImageView.SetImageBitmap(imageBitmap);

                    // The right cell exists only in dual rows, so its label and image are filled
                    // only then.
                    if (answerOptionAnswerLayout.IsDualColumn)

                    {
                        // Not null inside this branch, because IsDualColumn was set from this same
                        // option being present.
                        var rightAnswerOption = m_questionDetailItem.UserAnswerOptionList.ElementAtOrDefault(2 * rowIndex + 1);


                        answerOptionAnswerLayout.RightColumnImage.AnswerOptionLabel.Text = rightAnswerOption.FormattedAnswerOptionTextDisplay;
                        answerOptionAnswerLayout.RightColumnImage.AnswerOptionLabel.SetTextSize(Android.Util.ComplexUnitType.Sp, m_questionDetailItem.ParentViewModel.PreferredTextSize);

                        if (answerOptionAnswerLayout.RightColumnImage.AnswerOptionImageView.Drawable != null)
                        {
                            answerOptionAnswerLayout.RightColumnImage.AnswerOptionImageView.Drawable.Dispose();
                            answerOptionAnswerLayout.RightColumnImage.AnswerOptionImageView.SetImageDrawable(null);
                        }

                        // load the image

                        // first decode just get image size
                        BitmapFactory.Options rightOption = new BitmapFactory.Options();
                        rightOption.InJustDecodeBounds = true;
                        BitmapFactory.DecodeFile(FileUtility.GetAbsoluteFilePath(rightAnswerOption.ImageFilePath), rightOption);

                        // Right image is scaled against the same column width as the left, so both
                        // cells get images of equal width.
                        float rightRatio = (float)(m_columnWidth * 0.55) / rightOption.OutWidth;

                        // decode file with proper size
                        Bitmap rightFullImageBitmap = BitmapFactory.DecodeFile(FileUtility.GetAbsoluteFilePath(rightAnswerOption.ImageFilePath));

                        // scale to proper frame with proper ratio; the full decode is released once the scaled copy exists
                        Bitmap rightImageBitmap = Bitmap.CreateScaledBitmap(rightFullImageBitmap, (int)(rightOption.OutWidth * rightRatio), (int)(rightOption.OutHeight * rightRatio), false);
                        if (!rightFullImageBitmap.Equals(rightImageBitmap))
                        {
                            rightFullImageBitmap.Recycle();
                        }

                        // finally set the decoded bitmap to image view
                        answerOptionAnswerLayout.RightColumnImage.AnswerOptionImageView.SetImageBitmap(rightImageBitmap);

                        // Minimum height follows the right cell's current Height, which Android
                        // reports as zero until that cell has been laid out; the 5 dp minimum
                        // width applies whatever the height.
                        answerOptionAnswerLayout.Separator.SetMinimumHeight(answerOptionAnswerLayout.RightColumnImage.Height);
                        answerOptionAnswerLayout.Separator.SetMinimumWidth(AndroidUtility.ConvertDpToPixels(answerOptionAnswerLayout.Context, 5));
                    }
                }

            }

            /// <summary>
            /// Event payload for AnswerOptionSelected, carrying the option from the question's list
            /// at the tapped position.
            /// </summary>
            public class AnswerOptionSelectedEventArgs : EventArgs
            {
                public UserAnswerOptionDetail SelectedUserAnswerOption { get; set; }

                public AnswerOptionSelectedEventArgs(UserAnswerOptionDetail selectedUserAsnwerOption)
                {
                    this.SelectedUserAnswerOption = selectedUserAsnwerOption;
                }
            }

            private partial class DualColumnImageAnswerOption : LinearLayout
            {

                /// <summary>
                /// Left cell, created in every row.
                /// </summary>
                private ImageAnswerOptionView m_leftColumnImage;
                public ImageAnswerOptionView LeftColumnImage { get { return m_leftColumnImage; } }
                /// <summary>
                /// Right cell; stays null in a single-column row.
                /// </summary>
                private ImageAnswerOptionView m_rightColumnImage;
                public ImageAnswerOptionView RightColumnImage { get { return m_rightColumnImage; } }
                /// <summary>
                /// Vertical rule between the cells; stays null in a single-column row.
                /// </summary>
                private View m_separator;
                public View Separator { get { return m_separator; } }

                /// <summary>
                /// Fixed at construction and guards every use of the right cell and separator.
                /// </summary>
                private bool m_isDualColumn;

                public bool IsDualColumn
                {
                    get { return m_isDualColumn;  }
                }

                /// <summary>
                /// Builds one row as a horizontal strip with WeightSum 2 and forwards each cell's
                /// tap and zoom as this row's own events, with the row as sender and flags saying
                /// which column fired.
                /// </summary>
                public DualColumnImageAnswerOption(Context context, bool isDualColumn, int acolumnWidth) : base(context)
                {
                    Orientation = Orientation.Horizontal;
                    // With a weight sum of 2 and weight 1 per cell, each cell gets half the row
                    // width whether or not there is a right cell, so a lone cell lines up with
                    // left cells in full rows.
                    WeightSum = 2;
                    m_isDualColumn = isDualColumn;

                    m_leftColumnImage = new ImageAnswerOptionView(context);
                    m_leftColumnImage.Id = View.GenerateViewId();
                    // The delegate reads ImageItemSelected when the tap happens, so subscribers
                    // added after construction still receive it.
                    m_leftColumnImage.Click += delegate
                        {
                            if (ImageItemSelected != null)
                            {
                                ImageItemSelected(this, new ImageItemSelectedEventArgs(true, false));
                            }
                        };

                    // Zoom requests from the cell are forwarded the same way, through
                    // ImageZoomSelected.
                    m_leftColumnImage.ZoomImageViewSelected += delegate
                    {
                        if (ImageZoomSelected != null)
                        {
                            ImageZoomSelected(this, new ImageItemSelectedEventArgs(true, false));
                        }
                    };
                    if (m_isDualColumn)
                    {
                        m_leftColumnImage.SetPadding(
                            AndroidUtility.ConvertDpToPixels(context, 15),
                            AndroidUtility.ConvertDpToPixels(context, 15),
                            AndroidUtility.ConvertDpToPixels(context, 15),
                            AndroidUtility.ConvertDpToPixels(context, 15));
                        // Width 0 with weight 1 lets the weights alone decide the width, so the
                        // two cells share the space left after the fixed-width separator equally.
                        var leftColumnParam = new LayoutParams(0, LayoutParams.MatchParent);
                        leftColumnParam.Weight = 1;
                        m_leftColumnImage.LayoutParameters = leftColumnParam;

                        this.AddView(m_leftColumnImage);

                        m_separator = new View(context);
                        m_separator.Id = View.GenerateViewId();
                        m_separator.SetBackgroundColor(Color.Rgb(200,200,200));
                        // The separator is 2 dp wide with weight 0, so it keeps a fixed width and
                        // takes no share of the weighted space.
                        var separatorParam = new LayoutParams(AndroidUtility.ConvertDpToPixels(context, 2), LayoutParams.MatchParent);
                        separatorParam.Weight = 0;
                        m_separator.LayoutParameters = separatorParam;
                        this.AddView(m_separator);

                        m_rightColumnImage = new ImageAnswerOptionView(context);
                        m_rightColumnImage.Id = View.GenerateViewId();
                        // The right cell reports its taps with the right-column flag, which the
                        // parent's handlers turn into index 2 × row + 1.
                        m_rightColumnImage.Click += delegate
                        {
                            if (ImageItemSelected != null)
                            {
                                ImageItemSelected(this, new ImageItemSelectedEventArgs(false, true));
                            }
                        };

                        m_rightColumnImage.ZoomImageViewSelected += delegate
                        {
                            if (ImageZoomSelected != null)
                            {
                                ImageZoomSelected(this, new ImageItemSelectedEventArgs(false, true));
                            }
                        };
                        m_rightColumnImage.SetPadding(
                            AndroidUtility.ConvertDpToPixels(context, 15),
                            AndroidUtility.ConvertDpToPixels(context, 15),
                            AndroidUtility.ConvertDpToPixels(context, 15),
                            AndroidUtility.ConvertDpToPixels(context, 15));
                        var rightColumnParam = new LayoutParams(0, LayoutParams.MatchParent);
                        rightColumnParam.Weight = 1;
                        m_rightColumnImage.LayoutParameters = rightColumnParam;
                        this.AddView(m_rightColumnImage);
                    }
                    else
                    {
                        // A single cell gets 5 dp padding instead of the 15 dp used in dual rows;
                        // the right cell and separator are not created.
                        m_leftColumnImage.SetPadding(
                            AndroidUtility.ConvertDpToPixels(context, 5),
                            AndroidUtility.ConvertDpToPixels(context, 5),
                            AndroidUtility.ConvertDpToPixels(context, 5),
                            AndroidUtility.ConvertDpToPixels(context, 5));
                        // Centre gravity places the lone left cell within the row.
                        var leftColumnParam = new LayoutParams(0, LayoutParams.MatchParent);
                        leftColumnParam.Weight = 1;
                        leftColumnParam.Gravity = GravityFlags.Center;
                        m_leftColumnImage.LayoutParameters = leftColumnParam;
                        this.AddView(m_leftColumnImage);
                    }

                }

                /// <summary>
                /// Raised when either cell is tapped; the sender is this row view and the arguments
                /// say which column.
                /// </summary>
                public event EventHandler<ImageItemSelectedEventArgs> ImageItemSelected;
                /// <summary>
                /// Raised when either cell requests zoom, with the same sender and column flags as
                /// ImageItemSelected.
                /// </summary>
                public event EventHandler<ImageItemSelectedEventArgs> ImageZoomSelected;

                public partial class ImageItemSelectedEventArgs : EventArgs
                {
                    /// <summary>
                    /// Set alongside RightColumnIsSelected, but the handlers in this view decide
                    /// the column from RightColumnIsSelected alone.
                    /// </summary>
                    public bool LeftColumnIsSelected {get;set;}
                    public bool RightColumnIsSelected {get;set;}
                }
            }
        }
	}
}
