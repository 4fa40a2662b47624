/*
 * Builds the answer-option area of an exam question out of Android views: one image option per row
 * in the single-column view, two per row in the dual-column view, and a relative layout that pairs
 * answer text with a tinted status icon. Each constructor walks the question item's
 * UserAnswerOptionList in order, adds a thin divider before every row but the first, and sets each
 * option's display state and answer-state icon. Those states depend on whether the question is
 * graded, whether it is a Match question, and the option's IsSelected and IsCorrect flags. Rows
 * are kept in the same order as the options, so a row's index is used to find its option when a
 * tap arrives. Selection taps are wired only while the question is not graded, zoom taps always,
 * and each constructor ends by calling PopulateTextAndImage once every row exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Oasis.Utilities;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using Android.Content.Res;
using Android.Text;
using System.Text.RegularExpressions;

namespace MelviTec.DroidCore
{
	public partial class ExamQuestionDetailFragment : Fragment
	{
        private partial class QuestionAnswerOptionView : LinearLayout
        {
            private partial class AnswerLayout : RelativeLayout
            {
                /// <summary>
                /// Coarse visual state of one option: not picked, picked by the user before
                /// grading, or marked correct or incorrect after grading.
                /// </summary>
                public enum AnswerOptionDisplayState
                {
                    NotSelected,
                    Selected,
                    CorrectAnswer,
                    IncorrectAnswer
                }

                /// <summary>
                /// Icon state for one answer. The AnswerState setter maps Unanswer to no icon and
                /// every other value to a tinted checkmark or failed icon, pale for options the
                /// user did not pick and strongly coloured for options they did.
                /// </summary>
                public enum MultipleSelectAnswerState
                {
                    Unanswer,
                    CorrectAnswer,
                    IncorrectAnswer,
                    CorrectAnswerSelected,
                    IncorrectAnswerSelected
                }

                /// <summary>
                /// Exposes the text view created in the constructor; it is set for the whole life
                /// of the layout.
                /// </summary>
                public TextView AnswerText
                {
                    get { return m_answerText; }
                }

                /// <summary>
                /// Exposes the status icon view created in the constructor; its drawable is managed
                /// by the AnswerState setter.
                /// </summary>
                public ImageView SelectedIcon
                {
                    get { return m_selectedIcon; }
                }

                /// <summary>
                /// Setting the value also redraws the icon at once, so assigning the same state
                /// twice reloads and re-tints the drawable each time; the getter only returns the
                /// stored value.
                /// </summary>
                public MultipleSelectAnswerState AnswerState
                {
                    get
                    {
                        return m_answerState;
                    }
                    set
                    {
                        // The state is stored before any null check, so it is kept even when no
                        // icon view exists.
                        m_answerState = value;

                        switch (m_answerState)
                        {                            
                            case MultipleSelectAnswerState.Unanswer:
                                // Clearing the drawable leaves the icon view and its size in
                                // place, so the text keeps its position beside an empty slot.
                                if (m_selectedIcon != null)
                                {
                                    m_selectedIcon.SetImageDrawable(null);
                                }                                
                                break;
                            case MultipleSelectAnswerState.CorrectAnswer:
                                if (m_selectedIcon != null)
                                {
                                    // Each case loads a fresh drawable from resources. Mutate
                                    // gives it its own state, so the colour filter does not tint
                                    // other users of the same resource.
                                    Android.Graphics.Drawables.Drawable exclamationDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_checkmark);
                                    exclamationDrawable.Mutate();
                                    // SrcIn keeps the icon's shape and replaces its colour, here
                                    // with the pale green used for a correct option the user did
                                    // not pick.
                                    exclamationDrawable.SetColorFilter(Android.Graphics.Color.Rgb(179, 230, 179), Android.Graphics.PorterDuff.Mode.SrcIn);
                                    m_selectedIcon.SetImageDrawable(exclamationDrawable);
                                }                                
                                break;
                            case MultipleSelectAnswerState.IncorrectAnswer:
                                if (m_selectedIcon != null)
                                {
                                    Android.Graphics.Drawables.Drawable exclamationDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_failed);
                                    exclamationDrawable.Mutate();
                                    // Pale red marks an incorrect option the user did not pick.
                                    exclamationDrawable.SetColorFilter(Android.Graphics.Color.Rgb(230, 204, 204), Android.Graphics.PorterDuff.Mode.SrcIn);
                                    m_selectedIcon.SetImageDrawable(exclamationDrawable);
                                }                            
                                break;
                            case MultipleSelectAnswerState.CorrectAnswerSelected:
                                if (m_selectedIcon != null)
                                {
                                    Android.Graphics.Drawables.Drawable exclamationDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_checkmark);
                                    exclamationDrawable.Mutate();
                                    // Strong green marks a correct option the user picked.
                                    exclamationDrawable.SetColorFilter(Android.Graphics.Color.Rgb(26, 179, 51), Android.Graphics.PorterDuff.Mode.SrcIn);
                                    m_selectedIcon.SetImageDrawable(exclamationDrawable);
                                }
                                break;
                            case MultipleSelectAnswerState.IncorrectAnswerSelected:
                                if (m_selectedIcon != null)
                                {
                                    Android.Graphics.Drawables.Drawable exclamationDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_failed);
                                    exclamationDrawable.Mutate();
                                    // Strong red marks an incorrect option the user picked.
                                    exclamationDrawable.SetColorFilter(Android.Graphics.Color.Rgb(204, 26, 26), Android.Graphics.PorterDuff.Mode.SrcIn);
                                    m_selectedIcon.SetImageDrawable(exclamationDrawable);
                                }                                
                                break;
                        }
                    }
                }

                /// <summary>
                /// Builds a layout with two children: the status icon pinned to the right edge and
                /// centred vertically, and the answer text running from the left edge up to the
                /// icon. The icon has no drawable until AnswerState is set.
                /// </summary>
                public AnswerLayout(Context context) : base(context)
                {
                    m_context = context;

                    m_selectedIcon = new ImageView(context);
                    // The icon needs an id before the text's LeftOf rule can refer to it.
                    // GenerateViewId gives an id that no other generated view uses.
                    m_selectedIcon.Id = View.GenerateViewId();
                    m_selectedIcon.SetScaleType(ImageView.ScaleType.FitCenter);
                    AddView(m_selectedIcon);

                    m_answerText = new TextView(context);
                    m_answerText.Id = View.GenerateViewId();
                    // A wrap-content width bounded by AlignParentLeft and LeftOf stops long text
                    // from running under the icon. MatchParent height with CenterVertical centres
                    // the lines in the row.
                    var textParams = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
                    textParams.AddRule(LayoutRules.AlignParentLeft);
                    textParams.AddRule(LayoutRules.LeftOf, m_selectedIcon.Id);
                    textParams.AddRule(LayoutRules.CenterVertical);

                    m_answerText.LayoutParameters = textParams;
                    AddView(m_answerText);

                    // The icon params are built only after the text view exists because the icon
                    // is a square one text line high, so it follows the text's font. For example,
                    // a LineHeight of 48 px gives a 48 x 48 px icon.
                    var iconParams = new RelativeLayout.LayoutParams(m_answerText.LineHeight, m_answerText.LineHeight);
                    iconParams.AddRule(LayoutRules.AlignParentRight);
                    iconParams.AddRule(LayoutRules.CenterVertical);

                    m_selectedIcon.LayoutParameters = iconParams;
                }
            }
        }

        /// <summary>
        /// Vertical stack of image answer options, one row per entry in the item's
        /// UserAnswerOptionList, shown in a single column.
        /// </summary>
        private class SingleColumnQuestionImageAnswerOptionView : LinearLayout
        {

            /// <summary>
            /// Carries the option object from UserAnswerOptionList whose row was tapped.
            /// </summary>
            public class AnswerOptionSelectedEventArgs : EventArgs
            {
                public UserAnswerOptionDetail SelectedUserAnswerOption { get; set; }

                public AnswerOptionSelectedEventArgs(UserAnswerOptionDetail selectedUserAsnwerOption)
                {
                    SelectedUserAnswerOption = selectedUserAsnwerOption;
                }
            }

            /// <summary>
            /// Raised after a tap on a row has updated the rows' selection. It is not raised for
            /// zoom taps, and not for taps once the status is Graded.
            /// </summary>
            public event EventHandler<AnswerOptionSelectedEventArgs> AnswerOptionSelected;

            /// <summary>
            /// Source of the options, question type, grading flags and preferred text size. The
            /// constructor, both tap handlers and PopulateTextAndImage read it.
            /// </summary>
            private ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetailItem;

            /// <summary>
            /// Rows in the same order as UserAnswerOptionList, so index i here is option i there.
            /// The tap handler and PopulateTextAndImage both rely on this.
            /// </summary>
            private List<ImageAnswerOption> m_answerOptionAnswerLayoutList;
            /// <summary>
            /// Divider views: one fewer than the number of rows when there is at least one option.
            /// </summary>
            private List<View> m_answerOptionTextSeparatorList;

            public SingleColumnQuestionImageAnswerOptionView(Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem aQuestionDetailItem) : base(context)
            {
                m_questionDetailItem = aQuestionDetailItem;

                // Rows and dividers stack top to bottom in option order on a white background.
                this.Orientation = Orientation.Vertical;
                this.SetBackgroundColor(Android.Graphics.Color.White);

                m_answerOptionAnswerLayoutList = new List<ImageAnswerOption>();
                m_answerOptionTextSeparatorList = new List<View>();

                // 10 dp converted to pixels. It is used as the padding on every side of each row
                // and as the divider's side margins.
                int viewPadding = AndroidUtility.ConvertDpToPixels(this, 10);

                for (int i = 0; i < m_questionDetailItem.UserAnswerOptionList.Count; i++)
                {
                    var userAnswerOption = m_questionDetailItem.UserAnswerOptionList[i];

                    // Dividers go only between rows, so n options yield n - 1 dividers, and an
                    // empty list yields none.
                    if (i > 0)
                    {
                        // add the dividers
                        View separator = new View(context);
                        separator.SetBackgroundColor(Android.Graphics.Color.Rgb(200, 200, 200));
                        // Elevation 1 with TranslationZ 0 draws the line above the neighbouring
                        // rows, which matters because its negative margins make it overlap them.
                        separator.Elevation = 1;
                        separator.TranslationZ = 0;
                        LayoutParams separatorLayoutParam = new LayoutParams(LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 1));
                        // Negative half-dp top and bottom margins pull the adjacent rows onto the
                        // 1 dp line, so it takes roughly no vertical space of its own.
                        separatorLayoutParam.SetMargins(viewPadding, AndroidUtility.ConvertDpToPixels(this, -0.5f), viewPadding, AndroidUtility.ConvertDpToPixels(this, -0.5f));
                        separator.LayoutParameters = separatorLayoutParam;
                        m_answerOptionTextSeparatorList.Add(separator);

                        AddView(separator);
                    }

                    var answerOptionLayout = new ImageAnswerOption(context);
                    answerOptionLayout.SetPadding(viewPadding, viewPadding, viewPadding, viewPadding);
                    // Selected starts from the stored answer, so the tap handler's toggle and
                    // single-choice logic begin from the user's previous choice.
                    answerOptionLayout.Selected = userAnswerOption.IsSelected;
                    LayoutParams layoutParam = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                    answerOptionLayout.LayoutParameters = layoutParam;

                    m_answerOptionAnswerLayoutList.Add(answerOptionLayout);
                    AddView(answerOptionLayout);

                    // The status icon is shown only for Match questions once HasGradedQuestion is
                    // set. In every other case it is Invisible rather than Gone, so it still
                    // reserves its space in the row.
                    if (m_questionDetailItem.Question.QuestionTypeID == (int)Question.eQuestionType.Match && m_questionDetailItem.HasGradedQuestion)
                    {
                        answerOptionLayout.AnswerOptionSelectedIcon.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        answerOptionLayout.AnswerOptionSelectedIcon.Visibility = ViewStates.Invisible;
                    }

                    // Graded Match questions are treated as multi-select. DisplayState marks
                    // picked options as correct or incorrect, and AnswerState gives every option
                    // an icon. For example, a picked wrong option gets IncorrectAnswer with
                    // IncorrectAnswerSelected, and an unpicked right one gets NotSelected with
                    // CorrectAnswer.
                    if (m_questionDetailItem.HasGradedQuestion)
                    {
                        if (m_questionDetailItem.Question.QuestionTypeID == (int)Question.eQuestionType.Match)
                        {
                            // multi-select question

                            if (userAnswerOption.IsSelected)
                            {
                                if (userAnswerOption.IsCorrect)
                                {
                                    answerOptionLayout.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.CorrectAnswer;
                                    answerOptionLayout.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.CorrectAnswerSelected;
                                }
                                else
                                {
                                    answerOptionLayout.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.IncorrectAnswer;
                                    answerOptionLayout.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.IncorrectAnswerSelected;
                                }
                            }
                            else
                            {
                                answerOptionLayout.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;

                                if (userAnswerOption.IsCorrect)
                                {
                                    answerOptionLayout.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.CorrectAnswer;
                                }
                                else
                                {
                                    answerOptionLayout.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.IncorrectAnswer;
                                }
                            }
                        }
                        else
                        {
                            // other question

                            if (userAnswerOption.IsSelected)
                            {
                                // For other question types, a picked option shows whether it was
                                // right, and no answer-state icon is used.
                                if (userAnswerOption.IsCorrect)
                                {
                                    answerOptionLayout.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.CorrectAnswer;
                                }
                                else
                                {
                                    answerOptionLayout.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.IncorrectAnswer;
                                }
                            }
                            else if (userAnswerOption.IsCorrect && m_questionDetailItem.DoShowCorrectAnswer) {
                                // A right answer the user did not pick is highlighted only when
                                // DoShowCorrectAnswer is set; otherwise it stays NotSelected.
                                answerOptionLayout.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.CorrectAnswer;
                            }
                            else
                            {
                                answerOptionLayout.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;
                            }

                            // Other question types never show an answer-state icon, so the state
                            // is reset to Unanswer.
                            answerOptionLayout.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.Unanswer;
                        }
                    }
                    else
                    {
                        // Before grading, rows show only whether the user picked them, and no
                        // correctness is revealed.
                        if (userAnswerOption.IsSelected)
                        {
                            answerOptionLayout.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.Selected;
                        }
                        else
                        {
                            answerOptionLayout.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;
                        }

                        answerOptionLayout.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.Unanswer;
                    }

                    // Tap handling is attached only while the status is not Graded, and the
                    // handler checks the same status again.
                    if (m_questionDetailItem.AnswerStatus != ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Graded)
                    {
                        answerOptionLayout.Click += HandleAnswerOptionViewClicked;
                    }

                    // Zoom taps are wired in every state, so images can be enlarged after grading
                    // too.
                    answerOptionLayout.AnswerOptionZoomImageView.Click += HandleZoomImageAnswerOptionViewClicked;
                }

                // Runs after the loop because it indexes the row list by option position, so every
                // row must exist first.
                PopulateTextAndImage();
            }

            /// <summary>
            /// Applies a tap to the rows and reports the tapped option. Match questions toggle only
            /// the tapped row, so any number can be chosen; every other type selects the tapped row
            /// and clears the rest, like radio buttons. Only the row views change here, and the
            /// option object is handed to subscribers as it is.
            /// </summary>
            private void HandleAnswerOptionViewClicked(object sender, EventArgs e)
            {
                // Repeats the constructor's graded check, so a tap handled after the status
                // becomes Graded changes nothing and raises no event.
                if (m_questionDetailItem.AnswerStatus == ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Graded)
                {
                    return;
                }

                // The sender is the row itself, because Click was subscribed on the row view.
                var selectedAnswerOption = sender as ImageAnswerOption;
                // The tapped row's position, which equals its option's position in
                // UserAnswerOptionList because both lists are built in the same order.
                int selectedAnswerOptionIndex = m_answerOptionAnswerLayoutList.IndexOf(selectedAnswerOption);


                if (m_questionDetailItem.Question.QuestionTypeID == (int)QuestionDetail.eQuestionType.Match)
                {
                    // multi-select question 
                    foreach (var answerOptionLayout in m_answerOptionAnswerLayoutList)
                    {
                        if (answerOptionLayout == selectedAnswerOption)
                        {
                            // Toggle: tapping a chosen row unchooses it. For example, with rows A
                            // and C chosen, tapping C leaves only A chosen.
                            if (answerOptionLayout.Selected)
                            {
                                answerOptionLayout.Selected = false;
                                answerOptionLayout.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;
                            }
                            else
                            {
                                answerOptionLayout.Selected = true;
                                answerOptionLayout.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.Selected;
                            }
                        }
                    }
                }
                else
                {
                    // Single choice: with B chosen and D tapped, D becomes Selected and every
                    // other row, B included, becomes NotSelected. Tapping the already chosen row
                    // keeps it chosen.
                    foreach (var answerOptionLayout in m_answerOptionAnswerLayoutList)
                    {
                        if (answerOptionLayout == selectedAnswerOption)
                        {
                            answerOptionLayout.Selected = true;
                            answerOptionLayout.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.Selected;

                        }
                        else
                        {
                            answerOptionLayout.Selected = false;
                            answerOptionLayout.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;
                        }
                    }
                }

                // Raised only when there is a subscriber. The argument is the option at the tapped
                // row's index.
                if (AnswerOptionSelected != null)
                {
                    AnswerOptionSelected(this, new AnswerOptionSelectedEventArgs(m_questionDetailItem.UserAnswerOptionList[selectedAnswerOptionIndex]));
                }
            }

            /// <summary>
            /// Opens the image modal at the tapped option's image. Every option's image is passed
            /// in list order, so the modal can move between them.
            /// </summary>
            private void HandleZoomImageAnswerOptionViewClicked(object sender, EventArgs e)
            {
                // The sender is a zoom image view, not a row, so the row is found by comparing
                // each row's zoom view by reference. If none matches, FirstOrDefault gives null
                // and IndexOf then returns -1.
                var selectedAnswerOption = m_answerOptionAnswerLayoutList.FirstOrDefault(x => (object)x.AnswerOptionZoomImageView == sender);
                int selectedAnswerOptionIndex = m_answerOptionAnswerLayoutList.IndexOf(selectedAnswerOption);

                // Pairs each option's stored image path with its caption; for example, letter B
                // gives the caption "Option B".
                var listImage = m_questionDetailItem.UserAnswerOptionList.Select(x => new KeyValuePair<string, string>(x.ImageFilePath, "Option " + x.AnswerOptionLetter)).ToList();

                var _currentViewModel = new ImageModalViewModel(selectedAnswerOptionIndex, listImage);

                // Both steps run on the main thread. The intent carries only the target type, so
                // the modal's view model is handed over through the shared AndroidStateActivity
                // instance, which is set before StartActivity.
                Utility.InvokeOnMainThread(() =>
                {
                    var activity2 = new Intent(AppDelegateBase.CurrentActivity, typeof(ImageModalView));

                    AndroidStateActivity.Instance.ImageModalViewModel = _currentViewModel;

                    AppDelegateBase.CurrentActivity.StartActivity(activity2);
                });
                
            }

            /// <summary>
            /// Fills each row's label and image from the option at the same index, so the row list
            /// must hold at least as many rows as there are options. Calling it again replaces each
            /// image and reapplies the preferred text size.
            /// </summary>
            public void PopulateTextAndImage()
            {
                for (int i = 0; i < m_questionDetailItem.UserAnswerOptionList.Count; i++)
                {
                    var userAnswerOption = m_questionDetailItem.UserAnswerOptionList[i];
                    var imageAnswerOption = m_answerOptionAnswerLayoutList[i];


                    imageAnswerOption.AnswerOptionLabel.Text = userAnswerOption.FormattedAnswerOptionTextDisplay;
                    // The size is in dip, taken from the parent view model's PreferredTextSize, so
                    // it follows the display density.
                    imageAnswerOption.AnswerOptionLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, m_questionDetailItem.ParentViewModel.PreferredTextSize);


                    // Releases any drawable left from an earlier call before clearing the view and
                    // loading the new bitmap.
                    if (imageAnswerOption.AnswerOptionImageView.Drawable != null)
                    {
                        imageAnswerOption.AnswerOptionImageView.Drawable.Dispose();
                        imageAnswerOption.AnswerOptionImageView.SetImageDrawable(null);
                    }

                    // The first decode reads only the file's dimensions into OutWidth and
                    // OutHeight, without allocating pixels, so the scale can be worked out before
                    // the full decode.
                    var bounds = new Android.Graphics.BitmapFactory.Options();
                    bounds.InJustDecodeBounds = true;

                    Android.Graphics.BitmapFactory.DecodeFile(FileUtility.GetAbsoluteFilePath(userAnswerOption.ImageFilePath), bounds);

                    // Scales every image to 65% of the screen width, whatever its own size. On a
                    // 1080 px wide screen, a 400 x 300 image gives 0.65 * 1080 / 400 = 1.755, so
                    // 702 x 526 after truncation to int; a 2000 px wide image is scaled by 0.351
                    // instead.
                    float scaleRatio = 0.65f * AndroidUtility.GetCurrentDisplaySize(AppDelegateBase.CurrentActivity).WidthPixels / bounds.OutWidth;
                    Android.Graphics.Bitmap fullImageBitmap = Android.Graphics.BitmapFactory.DecodeFile(FileUtility.GetAbsoluteFilePath(userAnswerOption.ImageFilePath));

                    // The image may be scaled up as well as down. Filter false skips bilinear
                    // filtering. The full decode is released once the scaled copy exists.
                    Android.Graphics.Bitmap imageBitmap = Android.Graphics.Bitmap.CreateScaledBitmap(fullImageBitmap, (int)(bounds.OutWidth * scaleRatio), (int)(bounds.OutHeight * scaleRatio), false);
                    // CreateScaledBitmap can return the source bitmap itself when the size is
                    // unchanged, so recycling is skipped in that case to keep the displayed bitmap
                    // usable.
                    if (!fullImageBitmap.Equals(imageBitmap))
                    {
                        fullImageBitmap.Recycle();
                    }

                    imageAnswerOption.AnswerOptionImageView.SetImageBitmap(imageBitmap);
                }
            }

            
        }

        private partial class DualColumnQuestionImageAnswerOptionView : LinearLayout
        {
            /// <summary>
            /// Declared with the same argument type as the single-column view's event, for this
            /// view's options.
            /// </summary>
            public event EventHandler<AnswerOptionSelectedEventArgs> AnswerOptionSelected;

            private ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetailItem;

            /// <summary>
            /// One entry per row; row i holds options 2i and 2i + 1 of UserAnswerOptionList.
            /// </summary>
            private List<DualColumnImageAnswerOption> m_answerOptionAnswerLayoutList;
            /// <summary>
            /// Dividers between rows only, not between the two columns of a row.
            /// </summary>
            private List<View> m_answerOptionTextSeparatorList;
            /// <summary>
            /// Half the current screen width in pixels, handed to every row as its column width.
            /// </summary>
            private int m_columnWidth;


            public DualColumnQuestionImageAnswerOptionView(Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem aQuestionDetailItem) : base(context)
            {
                m_questionDetailItem = aQuestionDetailItem;

                this.Orientation = Orientation.Vertical;
                this.SetBackgroundColor(Android.Graphics.Color.White);

                m_answerOptionAnswerLayoutList = new List<DualColumnImageAnswerOption>();
                m_answerOptionTextSeparatorList = new List<View>();

                int viewPadding = AndroidUtility.ConvertDpToPixels(this, 10);

                // The cast truncates: a 1080 px screen gives 540, and a 1081 px screen also gives
                // 540.
                m_columnWidth = (int)(0.5f * AndroidUtility.GetCurrentDisplaySize(AppDelegateBase.CurrentActivity).WidthPixels);

                // The row count is the option count divided by 2, rounded up. For example, 5
                // options give 3 rows pairing (0,1), (2,3) and (4, none), and an empty list gives
                // no rows.
                for (int i = 0; i < Math.Ceiling(m_questionDetailItem.UserAnswerOptionList.Count / 2f); i++)
                {
                    // The left option always exists, because 2i stays below the count for every
                    // row. The right one is the default, null here, past the end of the list, as
                    // in the last row of an odd count.
                    var userAnswerOption1 = m_questionDetailItem.UserAnswerOptionList.ElementAtOrDefault(2 * i);
                    var userAnswerOption2 = m_questionDetailItem.UserAnswerOptionList.ElementAtOrDefault(2 * i + 1);

                    if (i > 0)
                    {
                        // add the dividers
                        View separator = new View(context);
                        separator.SetBackgroundColor(Android.Graphics.Color.Rgb(200, 200, 200));
                        separator.Elevation = 1;
                        separator.TranslationZ = 0;
                        LayoutParams separatorLayoutParam = new LayoutParams(LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 1));
                        separatorLayoutParam.SetMargins(viewPadding, AndroidUtility.ConvertDpToPixels(this, -0.5f), viewPadding, AndroidUtility.ConvertDpToPixels(this, -0.5f));
                        separator.LayoutParameters = separatorLayoutParam;
                        m_answerOptionTextSeparatorList.Add(separator);

                        AddView(separator);
                    }

                    // The second argument tells the row whether it has a right option. Every later
                    // right-column access is guarded by IsDualColumn, so the null second option is
                    // never read.
                    var answerOptionLayout = new DualColumnImageAnswerOption(context, userAnswerOption2 != null, m_columnWidth);
                    answerOptionLayout.SetPadding(viewPadding, viewPadding, viewPadding, viewPadding);
                    // The left option's Selected comes from the stored answer, and the right one's
                    // only when the row has it.
                    answerOptionLayout.LeftColumnImage.Selected = userAnswerOption1.IsSelected;
                    if (answerOptionLayout.IsDualColumn)
                    {
                        answerOptionLayout.RightColumnImage.Selected = userAnswerOption2.IsSelected;
                    }
                    LayoutParams layoutParam = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                    answerOptionLayout.LayoutParameters = layoutParam;

                    m_answerOptionAnswerLayoutList.Add(answerOptionLayout);
                    AddView(answerOptionLayout);

                    // Here the icons are shown for Match questions only when AnswerStatus is
                    // Graded, which is tested directly rather than through HasGradedQuestion as in
                    // the single-column view.
                    if (m_questionDetailItem.Question.QuestionTypeID == (int)Question.eQuestionType.Match && m_questionDetailItem.AnswerStatus == ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Graded)
                    {
                        answerOptionLayout.LeftColumnImage.AnswerOptionSelectedIcon.Visibility = ViewStates.Visible;
                        if (answerOptionLayout.IsDualColumn)
                        {
                            answerOptionLayout.RightColumnImage.AnswerOptionSelectedIcon.Visibility = ViewStates.Visible;
                        }
                    }
                    else
                    {
                        answerOptionLayout.LeftColumnImage.AnswerOptionSelectedIcon.Visibility = ViewStates.Invisible;
                        if (answerOptionLayout.IsDualColumn)
                        {
                            answerOptionLayout.RightColumnImage.AnswerOptionSelectedIcon.Visibility = ViewStates.Invisible;
                        }
                    }

                    // The same grading rules as the single-column view, applied to the left option
                    // and, when present, the right one.
                    if (m_questionDetailItem.HasGradedQuestion)
                    {
                        if (m_questionDetailItem.Question.QuestionTypeID == (int)Question.eQuestionType.Match)
                        {
                            // multi-select question

                            if (userAnswerOption1.IsSelected)
                            {
                                if (userAnswerOption1.IsCorrect)
                                {
                                    answerOptionLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.CorrectAnswer;
                                    answerOptionLayout.LeftColumnImage.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.CorrectAnswerSelected;
                                }
                                else
                                {
                                    answerOptionLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.IncorrectAnswer;
                                    answerOptionLayout.LeftColumnImage.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.IncorrectAnswerSelected;
                                }
                            }
                            else
                            {
                                answerOptionLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;

                                if (userAnswerOption1.IsCorrect)
                                {
                                    answerOptionLayout.LeftColumnImage.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.CorrectAnswer;
                                }
                                else
                                {
                                    answerOptionLayout.LeftColumnImage.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.IncorrectAnswer;
                                }
                            }

                            // The right option is styled only when this row has one.
                            if (answerOptionLayout.IsDualColumn)
                            {
                                if (userAnswerOption2.IsSelected)
                                {
                                    if (userAnswerOption2.IsCorrect)
                                    {
                                        answerOptionLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.CorrectAnswer;
                                        answerOptionLayout.RightColumnImage.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.CorrectAnswerSelected;
                                    }
                                    else
                                    {
                                        answerOptionLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.IncorrectAnswer;
                                        answerOptionLayout.RightColumnImage.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.IncorrectAnswerSelected;
                                    }
                                }
                                else
                                {
                                    answerOptionLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;

                                    if (userAnswerOption2.IsCorrect)
                                    {
                                        answerOptionLayout.RightColumnImage.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.CorrectAnswer;
                                    }
                                    else
                                    {
                                        answerOptionLayout.RightColumnImage.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.IncorrectAnswer;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // other question

                            if (userAnswerOption1.IsSelected)
                            {
                                if (userAnswerOption1.IsCorrect)
                                {
                                    answerOptionLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.CorrectAnswer;
                                }
                                else
                                {
                                    answerOptionLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.IncorrectAnswer;
                                }
                            }
                            else if (userAnswerOption1.IsCorrect && m_questionDetailItem.DoShowCorrectAnswer) {
                                answerOptionLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.CorrectAnswer;
                            }
                            else
                            {
                                answerOptionLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;
                            }

                            answerOptionLayout.LeftColumnImage.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.Unanswer;

                            if (answerOptionLayout.IsDualColumn)
                            {
                                if (userAnswerOption2.IsSelected)
                                {
                                    if (userAnswerOption2.IsCorrect)
                                    {
                                        answerOptionLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.CorrectAnswer;
                                    }
                                    else
                                    {
                                        answerOptionLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.IncorrectAnswer;
                                    }
                                }
                                else if (userAnswerOption2.IsCorrect && m_questionDetailItem.DoShowCorrectAnswer)
                                {
                                    answerOptionLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.CorrectAnswer;
                                }
                                else
                                {
                                    answerOptionLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;
                                }

                                answerOptionLayout.RightColumnImage.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.Unanswer;
                            }

                        }
                    }
                    else
                    {
                        // Before grading, both columns show only the user's picks and carry no
                        // answer-state icon.
                        if (userAnswerOption1.IsSelected)
                        {
                            answerOptionLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.Selected;
                        }
                        else
                        {
                            answerOptionLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;
                        }

                        if (answerOptionLayout.IsDualColumn)
                        {
                            if (userAnswerOption2.IsSelected)
                            {
                                answerOptionLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.Selected;
                            }
                            else
                            {
                                answerOptionLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;
                            }
                        }


                        answerOptionLayout.LeftColumnImage.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.Unanswer;
                        if (answerOptionLayout.IsDualColumn)
                        {
                            answerOptionLayout.RightColumnImage.AnswerState = ImageAnswerOption.MultipleSelectAnswerState.Unanswer;
                        }
                    }

                    // Selection taps arrive through the row's ImageItemSelected event and are
                    // wired only before grading; zoom taps come through ImageZoomSelected in every
                    // state.
                    if (m_questionDetailItem.AnswerStatus != ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Graded)
                    {
                        answerOptionLayout.ImageItemSelected += HandleImageAnswerOptionViewClicked;
                    }

                    answerOptionLayout.ImageZoomSelected += HandleZoomImageAnswerOptionViewClicked;
                }

                // Runs after the loop so that every row is in place before labels and images are
                // filled.
                PopulateTextAndImage();
            }
        }

	}
}
