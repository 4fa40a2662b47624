/*
 * Builds a white, rounded modal panel in code. A title bar holds the title and a Done button, and
 * below it sits a multi-line notes editor prefilled from the user question's notes. Edited text
 * goes to the view model only when the editor loses focus. Both the Done button and the editor's
 * back-key event clear focus, which triggers that save. Done also hides the soft keyboard and then
 * raises DoneButtonClicked for whoever hosts the panel.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    public class QuestionNotesModalView : LinearLayout
    {
        LinearLayout layoutTitleBar;
        TextView tvWindowTitle;
        Button btnDone;
        OasisEditText etQuestionNotes;

        public event EventHandler<EventArgs> DoneButtonClicked;

        /// <summary>
        /// Created from the user question in the constructor. It supplies the title, title bar
        /// colour and button text, and receives note updates.
        /// </summary>
        private QuestionNotesModalViewModel ViewModel { get; set; }

        public QuestionNotesModalView(Context context, UserQuestion aUserQuestion) : base(context)
        {
            ViewModel = new QuestionNotesModalViewModel(aUserQuestion);

            Orientation = Android.Widget.Orientation.Vertical;

            GradientDrawable containerStyle = new GradientDrawable();
            containerStyle.SetColor((int)Color.White);
            containerStyle.SetCornerRadius(AndroidUtility.ConvertDpToPixels(this, 5));
            this.Background = containerStyle;
            // With the rounded GradientDrawable as background, clipping to the outline also rounds
            // the coloured title bar's top corners instead of letting them poke out square.
            this.ClipToOutline = true;

            layoutTitleBar = new LinearLayout(context);
            layoutTitleBar.Orientation = Android.Widget.Orientation.Horizontal;
            LinearLayout.LayoutParams layoutTitleBarLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            layoutTitleBar.LayoutParameters = layoutTitleBarLayoutParams;
            layoutTitleBar.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5));
            layoutTitleBar.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.ModalTitleBarColor));

            AddView(layoutTitleBar);

            tvWindowTitle = new TextView(context);
            tvWindowTitle.TextAlignment = TextAlignment.TextStart;
            tvWindowTitle.Text = ViewModel.ModalTitle;
            tvWindowTitle.SetTextColor(Color.Black);
            tvWindowTitle.SetTypeface(tvWindowTitle.Typeface, TypefaceStyle.Bold);
            // Zero width with weight 1 gives the title all space the Done button leaves, which
            // keeps the button at the right end.
            LinearLayout.LayoutParams tvWindowTitleLayoutParams = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent);
            tvWindowTitleLayoutParams.Weight = 1;
            tvWindowTitle.LayoutParameters = tvWindowTitleLayoutParams;
            layoutTitleBar.AddView(tvWindowTitle);

            btnDone = new Button(context);
            btnDone.SetTextColor(AndroidUtility.ParseHexStringToColor("#0080FF"));
            btnDone.Text = ViewModel.CloseButtonTitle;
            btnDone.SetPadding(AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5));
            // Removing the default button background and zeroing both the TextView and View
            // minimum sizes lets the button shrink to its text plus 5dp padding.
            btnDone.Background = null;
            btnDone.Click += HandleButtonDoneClick;
            btnDone.SetMinWidth(0);
            btnDone.SetMinimumWidth(0);
            btnDone.SetMinHeight(0);
            btnDone.SetMinimumHeight(0);
            LinearLayout.LayoutParams btnDoneLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            btnDoneLayoutParams.Weight = 0;
            btnDone.LayoutParameters = btnDoneLayoutParams;
            layoutTitleBar.AddView(btnDone);

            etQuestionNotes = new OasisEditText(context);
            GradientDrawable etQuestionNotesDrawable = new GradientDrawable();
            etQuestionNotesDrawable.SetColor(Color.White.ToArgb());
            etQuestionNotesDrawable.SetStroke(AndroidUtility.ConvertDpToPixels(this, 1), Color.Gray);
            etQuestionNotesDrawable.SetCornerRadius(AndroidUtility.ConvertDpToPixels(this, 5));
            etQuestionNotes.Background = etQuestionNotesDrawable;
            // Allows several lines of text and capitalises the start of each sentence.
            etQuestionNotes.InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences | InputTypes.TextFlagMultiLine;
            etQuestionNotes.BackKeyPressed += HandleQuestionNoteBackKeyPress;
            etQuestionNotes.FocusChange += HandleQuestionNoteInputFocusChange;
            etQuestionNotes.Gravity = GravityFlags.Top;
            etQuestionNotes.SetMaxLines(100);
            // The editor has a fixed height of 200dp and 10dp margins on all sides, independent of
            // how much text it holds.
            LinearLayout.LayoutParams paramQuestionNotes = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 200));
            paramQuestionNotes.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));
            etQuestionNotes.LayoutParameters = paramQuestionNotes;
            // Prefills the editor with the question's existing notes, so closing without edits
            // leaves them unchanged.
            etQuestionNotes.Text = ViewModel.SelectedUserQuestion.UserNotes;
            AddView(etQuestionNotes);
        }

        /// <summary>
        /// Clearing focus fires HandleQuestionNoteInputFocusChange with HasFocus false, so the note
        /// is saved before DoneButtonClicked subscribers run. If the editor had no focus, its text
        /// was already saved when it last lost focus.
        /// </summary>
        void HandleButtonDoneClick(object sender, EventArgs e)
        {
            ((InputMethodManager)etQuestionNotes.Context.GetSystemService(Context.InputMethodService)).HideSoftInputFromWindow(etQuestionNotes.WindowToken, 0);
            etQuestionNotes.ClearFocus();

            if (DoneButtonClicked != null)
            {
                DoneButtonClicked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clearing focus here saves the note through the focus handler but does not raise
        /// DoneButtonClicked.
        /// </summary>
        void HandleQuestionNoteBackKeyPress(object sender, EventArgs e)
        {
            etQuestionNotes.ClearFocus();
        }

        void HandleQuestionNoteInputFocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            // Gaining focus is ignored. Typed text reaches the view model only when focus is lost,
            // not on each keystroke.
            if (!e.HasFocus)
            {
                ViewModel.UpdateUserQuestionNote(etQuestionNotes.Text);
            }
        }
    }
}
