/*
 * Builds the answer-option lists of an exam question screen and part of its question stem view.
 * Each option list is a vertical LinearLayout of full-width rows, one per entry in the item's
 * UserAnswerOptionList, with a thin separator between rows. Row i corresponds to option i, and the
 * click handlers and PopulateText depend on that. At construction each row's background and icon
 * come from whether the question is answered or graded, whether it is multiple-select, and the
 * option's IsSelected and IsCorrect flags. Taps recolor rows and raise AnswerOptionSelected, while
 * video and image taps pass a view model to a modal activity through
 * AndroidStateActivity.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Java.Interop;
using Newtonsoft.Json;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using Color = Android.Graphics.Color;

namespace MelviTec.DroidXCore
{
    public partial class ExamQuestionDetailFragment : Android.App.Fragment
    {
        private partial class QuestionStemView : LinearLayout
        {
            /// <summary>
            /// Runs on the main thread because it either starts an activity or shows a dialog. A
            /// non-empty path first pauses this view's audio players, then launches
            /// VideoQuestionModalView. A null or empty path shows a localized "cannot find video"
            /// alert and starts nothing.
            /// </summary>
            public void HandleVideoTapGesture(string aVideoPath)
            {
                Utility.InvokeOnMainThread(() => {
                    if (!string.IsNullOrEmpty(aVideoPath)) {

                        StopAllMedia();

                        VideoQuestionModalViewModel _viewModel = new VideoQuestionModalViewModel(aVideoPath);
                        Intent _videoModalActivityIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(VideoQuestionModalView));
                        // The view model is passed through the shared AndroidStateActivity
                        // instance rather than the intent. It is stored before StartActivity, so
                        // it is already set when the launch is requested.
                        AndroidStateActivity.Instance.VideoQuestionModalViewModel = _viewModel;
                        AppDelegateBase.CurrentActivity.StartActivity(_videoModalActivityIntent);
                    } else {
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.Information, LanguageManager.LocalizedWord.CannotFindVideo, LanguageManager.LocalizedButton.OK);
                    }
                });
            }
            
            /// <summary>
            /// Calls Pause on each audio view in m_audioViewList; nothing is removed from the list.
            /// </summary>
            public void StopAllMedia()
            {
                foreach (var _audioView in m_audioViewList) {
                    _audioView.Pause();
                }                
            }
            
            /// <summary>
            /// Assigns each audio view's MediaUrl back to its own current value, so the MediaUrl
            /// setter runs again for every view without changing the URL. Unlike StopAllMedia, this
            /// reads the list through the AudioViewList property.
            /// </summary>
            public void SetAllMediaURL()
            {
                foreach (var _audioView in this.AudioViewList) {
                    var _mediaUrl = _audioView.MediaUrl;
                    _audioView.MediaUrl = _mediaUrl;
                }                    
            }
                                                                                                                                                                                                
            /// <summary>
            /// Re-applies ParentViewModel.PreferredTextSize to the series title, stem and lead-in,
            /// so it can be called again after that size changes.
            /// </summary>
            public void PopulateText()
            {
                // The series title's size is updated only when the item has a QuestionSeries, and
                // its text is not set here.
                if (m_questionDetail.QuestionSeries != null)
                {
                    m_questionSeriesTitleTV.SetTextSize(ComplexUnitType.Sp, m_questionDetail.ParentViewModel.PreferredTextSize);
                }    
                
                // The stem and lead-in are rendered as HTML in WebViews. A null or empty value
                // skips the load and leaves whatever the WebView already shows.
                if (!string.IsNullOrEmpty(m_questionDetail.Question.Stem))
                {
                    string _questionStemTextFormatted = m_questionDetail.GenerateTextSizeAwareHTML(m_questionDetail.Question.Stem, ExamQuestionDetailFragment.FontFamily, m_questionDetail.ParentViewModel.PreferredTextSize);
                    // Base URL and history URL are both null, and the content is a UTF-8 HTML
                    // string from GenerateTextSizeAwareHTML, which receives the font family and
                    // preferred size as arguments.
                    m_stemWebView.LoadDataWithBaseURL(null, _questionStemTextFormatted, "text/html", "UTF-8", null);              
                    
                }

                if (!string.IsNullOrEmpty(m_questionDetail.Question.LeadIn))
                {
                    string _questionLeadInTextFormatted = m_questionDetail.GenerateTextSizeAwareHTML(m_questionDetail.Question.LeadIn, ExamQuestionDetailFragment.FontFamily, m_questionDetail.ParentViewModel.PreferredTextSize);
                    m_leadInWebView.LoadDataWithBaseURL(null, _questionLeadInTextFormatted, "text/html", "UTF-8", null);    
                }
            }                      
        }
                
        /// <summary>
        /// Text answer-option list with one AnswerLayout row per option. Grading colors and icons
        /// are shown when AnswerStatus is Answered. Otherwise the rows are tappable and show only a
        /// selected or unselected background.
        /// </summary>
        private class QuestionAnswerOptionView : LinearLayout
        {
            /// <summary>
            /// The question item the rows are built from; the order of its UserAnswerOptionList
            /// sets the row order.
            /// </summary>
            private ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetailItem;
            /// <summary>
            /// Separators between rows; for n options it holds n-1 views.
            /// </summary>
            private List<View> m_answerOptionTextSeparatorList;
            /// <summary>
            /// Rows in the same order as UserAnswerOptionList, so an index into one list is the
            /// same option in the other.
            /// </summary>
            private List<AnswerLayout> m_answerOptionAnswerLayoutList;

            public event EventHandler<AnswerOptionSelectedEventArgs> AnswerOptionSelected;

            public QuestionAnswerOptionView(Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem aQuestionDetailItem) : base(context)
            {
                m_questionDetailItem = aQuestionDetailItem;
                this.Orientation = Orientation.Vertical;
                this.SetBackgroundColor(Color.White);

                m_answerOptionTextSeparatorList = new List<View>();
                m_answerOptionAnswerLayoutList = new List<AnswerLayout>();

                // 10dp is converted to pixels once and reused for the row padding and the
                // separator side margins.
                int _padding = AndroidUtility.ConvertDpToPixels(this, 10f);

                for (int i = 0; i < m_questionDetailItem.UserAnswerOptionList.Count; i++)
                {
                    var _answerOption = m_questionDetailItem.UserAnswerOptionList[i];

                    // A separator is added only before rows after the first. Four options give
                    // row, then separator and row three times: 7 children and 3 separators.
                    if (i > 0)
                    {
                        var _separator = new View(context);
                        _separator.SetBackgroundColor(Color.Rgb(200, 200, 200));
                        // Elevation 1 with TranslationZ 0 gives the line a Z of 1, so it draws
                        // above the rows at the default Z of 0. This matters because the negative
                        // margins below make it overlap them.
                        _separator.Elevation = 1f;
                        _separator.TranslationZ = 0f;
                        var _separatorLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 1f));
                        // Side margins match the row padding, so the line lines up with the text
                        // edges. Top and bottom margins of minus half a dp each pull the
                        // neighbouring rows onto the line, so before pixel rounding the 1dp line
                        // adds no net height.
                        _separatorLayoutParams.SetMargins(_padding, AndroidUtility.ConvertDpToPixels(this, -0.5f), _padding, AndroidUtility.ConvertDpToPixels(this, -0.5f));
                        _separator.LayoutParameters = _separatorLayoutParams;
                        m_answerOptionTextSeparatorList.Add(_separator);
                        this.AddView(_separator);
                    }

                    var _answerLayout = new AnswerLayout(context);
                    _answerLayout.SetPadding(_padding, _padding, _padding, _padding);
                    // The view's Selected flag starts from the model's IsSelected; the click
                    // handler later toggles this same property.
                    _answerLayout.Selected = _answerOption.IsSelected;
                    // Full width and content height, so a long answer grows its row instead of
                    // being clipped.
                    _answerLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    m_answerOptionAnswerLayoutList.Add(_answerLayout);
                    this.AddView(_answerLayout);

                    // For other question types the icon is Invisible rather than Gone, so it still
                    // takes its space and the text column keeps the same width.
                    if (m_questionDetailItem.Question.QuestionTypeID == Constant.QuestionType.MultipleSelectXAnswers) {
                        _answerLayout.SelectedIcon.Visibility = ViewStates.Visible;
                    } else {
                        _answerLayout.SelectedIcon.Visibility = ViewStates.Invisible;
                    }

                    // Grading branch for multiple-select. A selected correct option gets the green
                    // background and a dark-green checkmark, and a selected wrong option gets the
                    // red background and a red cross. Unselected options keep a white background
                    // but show a pale checkmark or pale cross by IsCorrect.
                    if (m_questionDetailItem.AnswerStatus == ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Answered)
                    {
                        if (m_questionDetailItem.Question.QuestionTypeID == Constant.QuestionType.MultipleSelectXAnswers)
                        {
                            if (_answerOption.IsSelected) {
                                if (_answerOption.IsCorrect) {
                                    _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.CorrectAnswer;
                                    _answerLayout.AnswerState = AnswerLayout.MultipleSelectAnswerState.CorrectAnswerSelected;
                                } else {
                                    _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.IncorrectAnswer;
                                    _answerLayout.AnswerState = AnswerLayout.MultipleSelectAnswerState.IncorrectAnswerSelected;
                                }
                            } else {
                                _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.NotSelected;
                                if (_answerOption.IsCorrect) {
                                    _answerLayout.AnswerState = AnswerLayout.MultipleSelectAnswerState.CorrectAnswer;
                                } else {
                                    _answerLayout.AnswerState = AnswerLayout.MultipleSelectAnswerState.IncorrectAnswer;
                                }
                            }
                        }
                        else
                        {
                            // Single-answer grading: the chosen option turns green or red by
                            // correctness. An unchosen correct option turns green only when
                            // DoShowCorrectAnswer is set.
                            if (_answerOption.IsSelected) {
                                if (_answerOption.IsCorrect) {
                                    _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.CorrectAnswer;
                                } else {
                                    _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.IncorrectAnswer;
                                }
                            } else if (_answerOption.IsCorrect && m_questionDetailItem.DoShowCorrectAnswer) {
                                _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.CorrectAnswer;
                            } else {
                                _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.NotSelected;
                            }
                            // Unanswer clears any icon, so single-answer rows never show one even
                            // though the icon view exists.
                            _answerLayout.AnswerState = AnswerLayout.MultipleSelectAnswerState.Unanswer;
                        }
                    }
                    else
                    {
                        // Not answered yet: only the selection is shown, blue for selected and
                        // white otherwise, with no icon.
                        if (_answerOption.IsSelected) {
                            _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.Selected;
                        } else {
                            _answerLayout.DisplayState = AnswerLayout.AnswerOptionDisplayState.NotSelected;
                        }
                        _answerLayout.AnswerState = AnswerLayout.MultipleSelectAnswerState.Unanswer;
                    }

                    // Click handlers are attached only while the question is unanswered, so rows
                    // built for an answered question never respond to taps.
                    if (m_questionDetailItem.AnswerStatus != ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Answered) {
                        _answerLayout.Click += HandleAnswerOptionViewClicked;
                    }
                }

                // Text is filled after all rows exist because PopulateText indexes
                // m_answerOptionAnswerLayoutList by option position.
                PopulateText();
            }

            /// <summary>
            /// Updates the row appearance for a tap, then raises AnswerOptionSelected with the
            /// UserAnswerOptionDetail at the tapped row's index. The model's IsSelected flags are
            /// not changed here.
            /// </summary>
            private void HandleAnswerOptionViewClicked(object sender, EventArgs e)
            {
                // Status is read again at tap time, so taps are ignored if the item became
                // Answered after the handler was attached.
                if (m_questionDetailItem.AnswerStatus == ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Answered) {
                    return;
                }

                AnswerLayout _answerLayout = sender as AnswerLayout;
                var _answerOptionIndex = m_answerOptionAnswerLayoutList.IndexOf(_answerLayout);

                // Multiple-select toggles only the tapped row and leaves the others alone, so any
                // number of rows can be on. The break stops the scan once the tapped row is found.
                if (m_questionDetailItem.Question.QuestionTypeID == Constant.QuestionType.MultipleSelectXAnswers)
                {
                    foreach (var _layout in m_answerOptionAnswerLayoutList) {
                        if (_layout == _answerLayout) {
                            if (_layout.Selected) {
                                _layout.Selected = false;
                                _layout.DisplayState = AnswerLayout.AnswerOptionDisplayState.NotSelected;
                            } else {
                                _layout.Selected = true;
                                _layout.DisplayState = AnswerLayout.AnswerOptionDisplayState.Selected;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // Single-answer: the tapped row becomes selected and every other row is
                    // cleared, so exactly one stays selected. Tapping the row that is already
                    // selected keeps it selected and still raises the event.
                    foreach (var _layout in m_answerOptionAnswerLayoutList) {
                        if (_layout == _answerLayout) {
                            _layout.Selected = true;
                            _layout.DisplayState = AnswerLayout.AnswerOptionDisplayState.Selected;
                        } else {
                            _layout.Selected = false;
                            _layout.DisplayState = AnswerLayout.AnswerOptionDisplayState.NotSelected;
                        }
                    }
                }

                // Fires once per accepted tap, including a toggle-off in multiple-select. The args
                // carry only the option, not whether it was turned on or off.
                if (AnswerOptionSelected != null) {
                    AnswerOptionSelected(this, new AnswerOptionSelectedEventArgs(m_questionDetailItem.UserAnswerOptionList[_answerOptionIndex]));
                }
            }

            /// <summary>
            /// Sets each row's text from the option's FormattedAnswerOptionTextDisplay, parsed as
            /// HTML in compact mode into a Spannable, and sets its size from PreferredTextSize.
            /// Calling it again re-applies both. It relies on the row list being as long as the
            /// option list, which the constructor ensures.
            /// </summary>
            public void PopulateText()
            {
                for (int i = 0; i < m_questionDetailItem.UserAnswerOptionList.Count; i++)
                {
                    var _answerOption = m_questionDetailItem.UserAnswerOptionList[i];
                    var _answerLayout = m_answerOptionAnswerLayoutList[i];
                    _answerLayout.AnswerText.SetText(AndroidUtility.ConvertHTMLtoSpanned(_answerOption.FormattedAnswerOptionTextDisplay, FromHtmlOptions.ModeCompact), TextView.BufferType.Spannable);
                    // The unit here is Dip, while the series title uses Sp, so answer text does
                    // not follow the system font scale setting.
                    _answerLayout.AnswerText.SetTextSize(ComplexUnitType.Dip, m_questionDetailItem.ParentViewModel.PreferredTextSize);
                }
            }
                         
            /// <summary>
            /// Payload of AnswerOptionSelected: the option model behind the tapped row.
            /// </summary>
            public class AnswerOptionSelectedEventArgs : EventArgs
            {
                public UserAnswerOptionDetail SelectedUserAnswerOption { get; set; }
                
                public AnswerOptionSelectedEventArgs(UserAnswerOptionDetail selectedUserAsnwerOption)
                {
                    this.SelectedUserAnswerOption = selectedUserAsnwerOption;
                }
            }
            
            /// <summary>
            /// One option row with the answer text on the left and a square icon at the right edge,
            /// both vertically centered. DisplayState sets the background color and AnswerState
            /// sets the icon.
            /// </summary>
            private class AnswerLayout : RelativeLayout
            {
                /// <summary>
                /// Background states; setting DisplayState recolors the row immediately.
                /// </summary>
                public enum AnswerOptionDisplayState
                {
                    NotSelected,
                    Selected,
                    CorrectAnswer,
                    IncorrectAnswer
                }
                
                /// <summary>
                /// Icon states used for multiple-select grading; Unanswer means no icon.
                /// </summary>
                public enum MultipleSelectAnswerState
                {
                    Unanswer,
                    CorrectAnswer,
                    IncorrectAnswer,
                    CorrectAnswerSelected,
                    IncorrectAnswerSelected
                }
                                                
                private TextView m_answerText;                                                
                private ImageView m_selectedIcon;
                private Context m_context;
                
                /// <summary>
                /// These default to the first members, NotSelected and Unanswer, but no color or
                /// icon is applied until a setter runs.
                /// </summary>
                private AnswerOptionDisplayState m_displayState;
                private MultipleSelectAnswerState m_answerState;
                
                public AnswerOptionDisplayState DisplayState
                {
                    get 
                    { 
                        return m_displayState; 
                    }
                    set 
                    {
                        // The value is stored first, then applied. The switch has no default, so a
                        // value outside the four members is stored without changing the
                        // background.
                        m_displayState = value;
                        switch (m_displayState)
                        {
                            case AnswerOptionDisplayState.NotSelected:
                                this.SetBackgroundColor(Color.White);
                                break;
                            case AnswerOptionDisplayState.Selected:
                                this.SetBackgroundColor(Color.Rgb(135, 195, 255));
                                break;
                            case AnswerOptionDisplayState.CorrectAnswer:
                                this.SetBackgroundColor(Color.Rgb(204, 230, 204));
                                break;
                                case AnswerOptionDisplayState.IncorrectAnswer:
                                this.SetBackgroundColor(Color.Rgb(230, 204, 204));
                                break;
                        }   
                    }
                }
                
                public MultipleSelectAnswerState AnswerState
                {
                    get 
                    { 
                        return m_answerState; 
                    } 
                    set 
                    {
                        // Each graded case loads a fresh drawable and tints it. CorrectAnswer and
                        // IncorrectAnswer use pale tints for options that were not picked. The two
                        // Selected variants use strong green and red for options that were picked.
                        m_answerState = value;
                        switch (m_answerState)
                        {
                            case MultipleSelectAnswerState.Unanswer:
                                if (m_selectedIcon != null) {
                                    m_selectedIcon.SetImageDrawable(null);
                                }
                                break;
                            case MultipleSelectAnswerState.CorrectAnswer:
                                if (m_selectedIcon != null) {
                                    var _iconDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_checkmark);
                                    // Mutate is called so the tint applies to this drawable and is
                                    // not shared with other drawables loaded from the same
                                    // resource. SrcIn keeps the icon's shape and replaces its
                                    // color.
                                    _iconDrawable.Mutate();
                                    _iconDrawable.SetColorFilter(Color.Rgb(179, 230, 179), PorterDuff.Mode.SrcIn);
                                    m_selectedIcon.SetImageDrawable(_iconDrawable);
                                }
                                break;
                            case MultipleSelectAnswerState.IncorrectAnswer:
                                if (m_selectedIcon != null) {
                                    var _iconDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_failed);
                                    _iconDrawable.Mutate();
                                    _iconDrawable.SetColorFilter(Color.Rgb(230, 204, 204), PorterDuff.Mode.SrcIn);
                                    m_selectedIcon.SetImageDrawable(_iconDrawable);
                                }
                                break;
                            case MultipleSelectAnswerState.CorrectAnswerSelected:
                                if (m_selectedIcon != null) {
                                    var _iconDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_checkmark);
                                    _iconDrawable.Mutate();                                
                                    _iconDrawable.SetColorFilter(Color.Rgb(26, 179, 51), PorterDuff.Mode.SrcIn);
                                    m_selectedIcon.SetImageDrawable(_iconDrawable);
                                }
                                break;
                            case MultipleSelectAnswerState.IncorrectAnswerSelected:
                                if (m_selectedIcon != null) {
                                    var _iconDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_failed);
                                    _iconDrawable.Mutate();
                                    _iconDrawable.SetColorFilter(Color.Rgb(204, 26, 26), PorterDuff.Mode.SrcIn);
                                    m_selectedIcon.SetImageDrawable(_iconDrawable);
                                }
                                break;
                        }
                    }
                }

                /// <summary>
                /// Exposed so the owning list can set the text, its size and the icon's visibility.
                /// </summary>
                public TextView AnswerText { get { return m_answerText; } }
                public ImageView SelectedIcon { get { return m_selectedIcon; } }
                
                /// <summary>
                /// Children are created in a set order: the icon first so it has an id for the
                /// text's LeftOf rule, then the text, and the icon's size last because it is taken
                /// from the text's LineHeight.
                /// </summary>
                public AnswerLayout(Context context) : base(context)
                {
                    m_context = context;
                    
                    m_selectedIcon = new ImageView(context);
                    // Generated ids are needed because RelativeLayout rules refer to siblings by
                    // id.
                    m_selectedIcon.Id = View.GenerateViewId();
                    m_selectedIcon.SetScaleType(ImageView.ScaleType.FitCenter);
                    this.AddView(m_selectedIcon);
                    
                    m_answerText = new TextView(context);
                    m_answerText.Id = View.GenerateViewId();
                    m_answerText.SetTextColor(Color.Black);
                    var _answerTextLayoutParams = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent);
                    _answerTextLayoutParams.AddRule(LayoutRules.AlignParentLeft);
                    // The text is anchored between the left edge and the icon, so long answers
                    // wrap before the icon instead of running under it.
                    _answerTextLayoutParams.AddRule(LayoutRules.LeftOf, m_selectedIcon.Id);
                    _answerTextLayoutParams.AddRule(LayoutRules.CenterVertical);
                    m_answerText.LayoutParameters = _answerTextLayoutParams;
                    this.AddView(m_answerText);
                                        
                    // A square icon sized to one line of text as measured now, before PopulateText
                    // sets the preferred size; later size changes do not resize it.
                    var _iconLayoutParams = new RelativeLayout.LayoutParams(m_answerText.LineHeight, m_answerText.LineHeight);
                    _iconLayoutParams.AddRule(LayoutRules.AlignParentRight);
                    _iconLayoutParams.AddRule(LayoutRules.CenterVertical);
                    m_selectedIcon.LayoutParameters = _iconLayoutParams;                 
                }
            }
        }
        
        private partial class SingleColumnQuestionImageAnswerOptionView : LinearLayout
        {
            private ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetailItem;
            private List<ImageAnswerOptionView> m_answerOptionAnswerLayoutList;
            private List<View> m_answerOptionTextSeparatorList;

            public event EventHandler<AnswerOptionSelectedEventArgs> AnswerOptionSelected;
                         
            /// <summary>
            /// Image answer-option list, built like the text list but with ImageAnswerOptionView
            /// rows. Grading is shown when HasGradedQuestion is true, while taps are wired by
            /// AnswerStatus. The two flags decide separately what is shown and whether rows
            /// respond.
            /// </summary>
            public SingleColumnQuestionImageAnswerOptionView(Context context, ExamQuestionDetailViewModel.ExamQuestionDetailItem aQuestionDetailItem) : base(context)
            {
                m_questionDetailItem = aQuestionDetailItem;
                this.Orientation = Orientation.Vertical;
                this.SetBackgroundColor(Color.White);

                m_answerOptionAnswerLayoutList = new List<ImageAnswerOptionView>();
                m_answerOptionTextSeparatorList = new List<View>();

                // One padding value in pixels is shared by the row padding and the separator side
                // margins, as in the text list.
                int _padding = AndroidUtility.ConvertDpToPixels(this, 10f);

                for (int i = 0; i < m_questionDetailItem.UserAnswerOptionList.Count; i++)
                {
                    var _answerOption = m_questionDetailItem.UserAnswerOptionList[i];

                    if (i > 0)
                    {
                        var _separator = new View(context);
                        _separator.SetBackgroundColor(Color.Rgb(200, 200, 200));
                        _separator.Elevation = 1f;
                        _separator.TranslationZ = 0f;
                        var _separatorLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 1f));
                        _separatorLayoutParams.SetMargins(_padding, AndroidUtility.ConvertDpToPixels(this, -0.5f), _padding, AndroidUtility.ConvertDpToPixels(this, -0.5f));
                        _separator.LayoutParameters = _separatorLayoutParams;
                        m_answerOptionTextSeparatorList.Add(_separator);
                        this.AddView(_separator);
                    }

                    var _answerLayout = new ImageAnswerOptionView(context);
                    _answerLayout.SetPadding(_padding, _padding, _padding, _padding);
                    _answerLayout.Selected = _answerOption.IsSelected;
                    _answerLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    m_answerOptionAnswerLayoutList.Add(_answerLayout);
                    this.AddView(_answerLayout);

                    // The icon is visible only for graded multiple-select questions, whereas the
                    // text list shows it for every multiple-select question.
                    if (m_questionDetailItem.Question.QuestionTypeID == Constant.QuestionType.MultipleSelectXAnswers && m_questionDetailItem.HasGradedQuestion) {
                        _answerLayout.AnswerOptionSelectedIcon.Visibility = ViewStates.Visible;
                    } else {
                        _answerLayout.AnswerOptionSelectedIcon.Visibility = ViewStates.Invisible;
                    }

                    // Same grading rules as the text rows. Selected options are green or red by
                    // IsCorrect, and unselected multiple-select options get a pale check or cross.
                    // In single-answer questions an unselected correct option is green only when
                    // DoShowCorrectAnswer is set.
                    if (m_questionDetailItem.HasGradedQuestion)
                    {
                        if (m_questionDetailItem.Question.QuestionTypeID == Constant.QuestionType.MultipleSelectXAnswers)
                        {
                            if (_answerOption.IsSelected) {
                                if (_answerOption.IsCorrect) {
                                    _answerLayout.DisplayState = ImageAnswerOptionView.AnswerOptionDisplayState.CorrectAnswer;
                                    _answerLayout.AnswerState = ImageAnswerOptionView.MultipleSelectAnswerState.CorrectAnswerSelected;
                                } else {
                                    _answerLayout.DisplayState = ImageAnswerOptionView.AnswerOptionDisplayState.IncorrectAnswer;
                                    _answerLayout.AnswerState = ImageAnswerOptionView.MultipleSelectAnswerState.IncorrectAnswerSelected;
                                }
                            } else {
                                _answerLayout.DisplayState = ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                                if (_answerOption.IsCorrect) {
                                    _answerLayout.AnswerState = ImageAnswerOptionView.MultipleSelectAnswerState.CorrectAnswer;
                                } else {
                                    _answerLayout.AnswerState = ImageAnswerOptionView.MultipleSelectAnswerState.IncorrectAnswer;
                                }
                            }
                        }
                        else
                        {
                            if (_answerOption.IsSelected) {
                                if (_answerOption.IsCorrect) {
                                    _answerLayout.DisplayState = ImageAnswerOptionView.AnswerOptionDisplayState.CorrectAnswer;
                                } else {
                                    _answerLayout.DisplayState = ImageAnswerOptionView.AnswerOptionDisplayState.IncorrectAnswer;
                                }
                            } else if (_answerOption.IsCorrect && m_questionDetailItem.DoShowCorrectAnswer) {
                                _answerLayout.DisplayState = ImageAnswerOptionView.AnswerOptionDisplayState.CorrectAnswer;
                            } else {
                                _answerLayout.DisplayState = ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                            }
                            _answerLayout.AnswerState = ImageAnswerOptionView.MultipleSelectAnswerState.Unanswer;
                        }
                    }
                    else
                    {
                        if (_answerOption.IsSelected) {
                            _answerLayout.DisplayState = ImageAnswerOptionView.AnswerOptionDisplayState.Selected;
                        } else {
                            _answerLayout.DisplayState = ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                        }
                        _answerLayout.AnswerState = ImageAnswerOptionView.MultipleSelectAnswerState.Unanswer;
                    }

                    // Taps are wired by AnswerStatus rather than HasGradedQuestion, so a row can
                    // be clickable while graded colors are shown.
                    if (m_questionDetailItem.AnswerStatus != ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Answered) {
                        _answerLayout.Click += HandleAnswerOptionViewClicked;
                    }
                    // Zoom is wired on every row regardless of answer status, so images can still
                    // be enlarged after answering.
                    _answerLayout.ZoomImageViewSelected += HandleZoomImageAnswerOptionViewClicked;
                }

                // Text and images are filled only once every row exists.
                PopulateTextAndImage();
            }

            /// <summary>
            /// Same tap logic as the text list: multiple-select toggles the tapped row,
            /// single-answer selects it and clears the rest. AnswerOptionSelected then carries the
            /// option at the tapped index.
            /// </summary>
            private void HandleAnswerOptionViewClicked(object sender, EventArgs e)
            {
                if (m_questionDetailItem.AnswerStatus == ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Answered) {
                    return;
                }

                ImageAnswerOptionView _answerLayout = sender as ImageAnswerOptionView;
                var _answerOptionIndex = m_answerOptionAnswerLayoutList.IndexOf(_answerLayout);

                if (m_questionDetailItem.Question.QuestionTypeID == Constant.QuestionType.MultipleSelectXAnswers)
                {
                    foreach (var _layout in m_answerOptionAnswerLayoutList) {
                        if (_layout == _answerLayout) {
                            if (_layout.Selected) {
                                _layout.Selected = false;
                                _layout.DisplayState = ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                            } else {
                                _layout.Selected = true;
                                _layout.DisplayState = ImageAnswerOptionView.AnswerOptionDisplayState.Selected;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var _layout in m_answerOptionAnswerLayoutList) {
                        if (_layout == _answerLayout) {
                            _layout.Selected = true;
                            _layout.DisplayState = ImageAnswerOptionView.AnswerOptionDisplayState.Selected;
                        } else {
                            _layout.Selected = false;
                            _layout.DisplayState = ImageAnswerOptionView.AnswerOptionDisplayState.NotSelected;
                        }
                    }
                }

                if (AnswerOptionSelected != null) {
                    AnswerOptionSelected(this, new AnswerOptionSelectedEventArgs(m_questionDetailItem.UserAnswerOptionList[_answerOptionIndex]));
                }
            }
            
            /// <summary>
            /// Opens the image modal at the tapped option. Tapping the third of four rows gives
            /// index 2 and a list of four pairs. Each pair is an option's ImageFilePath with the
            /// caption "Option " followed by its AnswerOptionLetter.
            /// </summary>
            private void HandleZoomImageAnswerOptionViewClicked(object sender, EventArgs e)
            {
                ImageAnswerOptionView _answerLayout = sender as ImageAnswerOptionView;
                var _answerOptionIndex = m_answerOptionAnswerLayoutList.IndexOf(_answerLayout);
                
                // The list covers every option in row order, so the index taken from the row list
                // points at the tapped option's entry.
                var _answerList =  m_questionDetailItem.UserAnswerOptionList.Select(x => new KeyValuePair<string, string>(x.ImageFilePath, "Option " + x.AnswerOptionLetter ))
                        .ToList();
                    
                ImageModalViewModel _currentViewModel = new ImageModalViewModel(_answerOptionIndex, _answerList);
                
                // Only the view model is built on the calling thread. Storing it on
                // AndroidStateActivity.Instance and starting ImageModalView happen on the main
                // thread, in that order, so the model is set before the activity is requested.
                Utility.InvokeOnMainThread(() => { 
                                            
                var _imageModalActivityIntent = new Intent(AppDelegateBase.CurrentActivity, typeof(ImageModalView));
                AndroidStateActivity.Instance.ImageModalViewModel = _currentViewModel;
                AppDelegateBase.CurrentActivity.StartActivity(_imageModalActivityIntent);
                });
            }
        }
    }
}
