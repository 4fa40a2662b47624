/*
 * Lays out a vertical answer cell: the image on top, and below it a row where the label takes the
 * width left beside a square grading icon. DisplayState and AnswerState are independent setters
 * that each store their value and then repaint. DisplayState changes only the background, and
 * AnswerState changes only the icon, so a cell can show a selected background and a grading icon
 * at the same time. The image's own click handler means a tap on the image raises
 * ZoomImageViewSelected instead of the cell's Click.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Color = Android.Graphics.Color;

namespace MelviTec.DroidXCore
{
    public partial class ExamQuestionDetailFragment : Android.App.Fragment
    {
        /// <summary>
        /// One image answer option: the option's image, its label under it and the grading icon.
        /// The states paint the cell the way AnswerLayout paints a text option. A tap on the image
        /// raises ZoomImageViewSelected; a tap elsewhere is the view's own Click.
        /// </summary>
        private class ImageAnswerOptionView : LinearLayout
        {
            /// <summary>
            /// These are the background states for single-answer display: white, blue, pale green
            /// and pale red, in the order listed.
            /// </summary>
            public enum AnswerOptionDisplayState
            {
                NotSelected,
                Selected,
                CorrectAnswer,
                IncorrectAnswer
            }

            /// <summary>
            /// Unanswer clears the icon. The other four values combine whether the option is
            /// correct with whether the user chose it.
            /// </summary>
            public enum MultipleSelectAnswerState
            {
                Unanswer,
                CorrectAnswer,
                IncorrectAnswer,
                CorrectAnswerSelected,
                IncorrectAnswerSelected
            }

            private AnswerOptionDisplayState m_displayState;
            /// <summary>
            /// Both fields start at their first enum members, NotSelected and Unanswer. The
            /// constructor calls neither setter, so no background or icon is painted until a state
            /// is assigned.
            /// </summary>
            private MultipleSelectAnswerState m_answerState;

            public ImageView AnswerOptionImageView { get; private set; }
            public TextView AnswerOptionLabel { get; private set; }
            public ImageView AnswerOptionSelectedIcon { get; private set; }

            public event EventHandler ZoomImageViewSelected;

            public AnswerOptionDisplayState DisplayState
            {
                get { return m_displayState; }
                set
                {
                    // The value is stored before painting, so the getter always returns the last
                    // value that was set.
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

            /// <summary>
            /// Grading icon of a multiple-select option: a tick for a correct option, a cross for
            /// a wrong one, pale when the user did not choose it and strong when the user did.
            /// </summary>
            public MultipleSelectAnswerState AnswerState
            {
                get { return m_answerState; }
                set
                {
                    m_answerState = value;
                    // Unanswer returns before any drawable is loaded, leaving the icon empty.
                    if (m_answerState == MultipleSelectAnswerState.Unanswer)
                    {
                        AnswerOptionSelectedIcon.SetImageDrawable(null);
                        return;
                    }

                    bool _isCorrect = m_answerState == MultipleSelectAnswerState.CorrectAnswer || m_answerState == MultipleSelectAnswerState.CorrectAnswerSelected;
                    // For example, IncorrectAnswerSelected gives _isCorrect false and _isSelected
                    // true, so the cross is tinted Rgb(204, 26, 26). CorrectAnswer gives a tick in
                    // pale Rgb(179, 230, 179).
                    bool _isSelected = m_answerState == MultipleSelectAnswerState.CorrectAnswerSelected || m_answerState == MultipleSelectAnswerState.IncorrectAnswerSelected;
                    var _iconDrawable = Context.Resources.GetDrawable(_isCorrect ? Resource.Drawable.icon_checkmark : Resource.Drawable.icon_failed);
                    // Mutate gives this drawable its own state, so the colour filter does not tint
                    // other places that use the same resource drawable.
                    _iconDrawable.Mutate();
                    Color _iconColor = _isCorrect ? (_isSelected ? Color.Rgb(26, 179, 51) : Color.Rgb(179, 230, 179)) : (_isSelected ? Color.Rgb(204, 26, 26) : Color.Rgb(230, 204, 204));
                    // SrcIn keeps the icon's shape from its alpha channel and replaces its colours
                    // with _iconColor.
                    _iconDrawable.SetColorFilter(_iconColor, PorterDuff.Mode.SrcIn);
                    AnswerOptionSelectedIcon.SetImageDrawable(_iconDrawable);
                }
            }

            public ImageAnswerOptionView(Context context) : base(context)
            {
                this.Orientation = Orientation.Vertical;

                AnswerOptionImageView = new ImageView(context);
                AnswerOptionImageView.SetScaleType(ImageView.ScaleType.FitCenter);
                AnswerOptionImageView.Click += (sender, e) => ZoomImageViewSelected?.Invoke(this, EventArgs.Empty);
                this.AddView(AnswerOptionImageView);

                var _labelRow = new LinearLayout(context);
                _labelRow.Orientation = Orientation.Horizontal;
                AnswerOptionLabel = new TextView(context);
                AnswerOptionLabel.SetTextColor(Color.Black);
                // A zero width with a weight of 1 makes the label take all the row's width left
                // over after the icon.
                AnswerOptionLabel.LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1);
                _labelRow.AddView(AnswerOptionLabel);
                AnswerOptionSelectedIcon = new ImageView(context);
                AnswerOptionSelectedIcon.SetScaleType(ImageView.ScaleType.FitCenter);
                // The icon is a square as high as one label line. LineHeight is read here, at the
                // label's default text size, so a later text size change does not resize the icon.
                AnswerOptionSelectedIcon.LayoutParameters = new LinearLayout.LayoutParams(AnswerOptionLabel.LineHeight, AnswerOptionLabel.LineHeight);
                _labelRow.AddView(AnswerOptionSelectedIcon);
                this.AddView(_labelRow);
            }
        }
    }
}
