/*
 * Builds a rounded modal panel for giving feedback on one question. It stacks a title bar with a
 * close button, a single-choice list of feedback options, a text box and a submit button. A
 * QuestionFeedbackViewModel created from the question and user IDs supplies the colors, titles and
 * option list, and holds the picked index and typed text. List clicks store the index and re-check
 * whether the text box should show. Typed text reaches the view model when the box loses focus and
 * again on submit. Both the close button and the view model's close request raise
 * DoneButtonClicked.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Views;
using Android.Widget;
using Android.Text;

using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    public class QuestionFeedbackModalView : LinearLayout
    {
        private LinearLayout layoutTitleBar;
        private TextView tvWindowTitle;
        private Button btnClose;

        private ListView lvFeedback;
        private OasisEditText etFeedback;
        private Button btnSubmit;
        /// <summary>
        /// Created once per view and shared with the list adapter, so the index stored on a row
        /// click is the one the submit handler and the visibility check read.
        /// </summary>
        private QuestionFeedbackViewModel ViewModel { get; set; }

        /// <summary>
        /// Raised with this view as sender from the close button, but with btnClose as sender when
        /// the view model asks to close. Listeners should not rely on the sender.
        /// </summary>
        public event EventHandler<EventArgs> DoneButtonClicked;

        public QuestionFeedbackModalView(Context context, int aQuestionID, int aUserID) : base(context)
        {
            ViewModel = new QuestionFeedbackViewModel(aQuestionID, aUserID);

            // Forwards the view model's close request to the same event the close button raises.
            // Unlike the button path, it does not clear the text box's focus first.
            ViewModel.CloseModalRequested += (sender, e) =>
            {
                if (this.DoneButtonClicked != null)
                {
                    this.DoneButtonClicked(btnClose, EventArgs.Empty);
                }
            };

            this.Orientation = Orientation.Vertical;
            
            var containerBackgroundShape = new GradientDrawable();
            containerBackgroundShape.SetColor((int)Android.Graphics.Color.White);
            containerBackgroundShape.SetCornerRadius(AndroidUtility.ConvertDpToPixels(this, 5));
            this.Background = containerBackgroundShape;
            // The GradientDrawable background supplies the outline, so clipping keeps the title
            // bar's colored background inside the 5dp rounded corners.
            this.ClipToOutline = true;

            // Setup Title Bar
            layoutTitleBar = new LinearLayout(context);
            layoutTitleBar.Orientation = Orientation.Horizontal;
            var titleBarLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutTitleBar.LayoutParameters = titleBarLayoutParams;
            // 10dp on the left and 5dp on the other sides.
            layoutTitleBar.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5));
            layoutTitleBar.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.NavBarColor));
            this.AddView(layoutTitleBar);

            tvWindowTitle = new TextView(context);
            tvWindowTitle.TextAlignment = TextAlignment.TextStart;
            tvWindowTitle.Text = this.ViewModel.ModalTitle;
            tvWindowTitle.SetTextColor(Android.Graphics.Color.Black);
            tvWindowTitle.SetTypeface(tvWindowTitle.Typeface, TypefaceStyle.Bold);
            // Zero width with weight 1 gives the title all leftover width in the horizontal bar,
            // which pushes the weight-0 close button to the right edge.
            var txtTitleLayoutParams = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent);
            txtTitleLayoutParams.Weight = 1;
            tvWindowTitle.LayoutParameters = txtTitleLayoutParams;
            layoutTitleBar.AddView(tvWindowTitle);
            
            btnClose = new Button(context);
            btnClose.SetTextColor(AndroidUtility.ParseHexStringToColor("#0080FF"));
            btnClose.Background = null;
            btnClose.Text = this.ViewModel.CloseButtonTitle;
            btnClose.SetPadding(AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5));
            btnClose.Click += HandleButtonDoneClick;
            // Both TextView.SetMinWidth/SetMinHeight and View.SetMinimumWidth/SetMinimumHeight are
            // zeroed, so the button can shrink to its text plus 5dp padding.
            btnClose.SetMinWidth(0);
            btnClose.SetMinimumWidth(0);
            btnClose.SetMinHeight(0);
            btnClose.SetMinimumHeight(0);
            var btnCancelButtonLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            btnCancelButtonLayoutParams.Weight = 0f;
            btnClose.LayoutParameters = btnCancelButtonLayoutParams;
            layoutTitleBar.AddView(btnClose);

            lvFeedback = new ListView(context);
            lvFeedback.ChoiceMode = ChoiceMode.Single;
            lvFeedback.Adapter = new FeedbackListViewAdapter(this.ViewModel);
            // ClearChoices then SetItemChecked leaves exactly one row checked. The row's activated
            // state drives the blue background in TextViewCell. The index is stored before
            // ToggleFeedbackTextInput runs, because visibility depends on the current selection.
            lvFeedback.ItemClick += (sender, e) =>
            {
                ViewModel.FeedbackSelectedIndex = e.Position;
                lvFeedback.ClearChoices();
                lvFeedback.SetItemChecked(e.Position, true);
                ToggleFeedbackTextInput();
            };
            this.AddView(lvFeedback);

            etFeedback = new OasisEditText(context);

            var etFeedbackBackgroundShape = new GradientDrawable();
            etFeedbackBackgroundShape.SetColor(Color.White.ToArgb());
            etFeedbackBackgroundShape.SetStroke(AndroidUtility.ConvertDpToPixels(this, 1), Color.Gray);
            etFeedbackBackgroundShape.SetCornerRadius(AndroidUtility.ConvertDpToPixels(this, 5));
            etFeedback.Background = etFeedbackBackgroundShape;

            // Multi-line free text with sentence capitalisation. SetMaxLines(100) below bounds its
            // growth.
            etFeedback.InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences | InputTypes.TextFlagMultiLine;
            etFeedback.BackKeyPressed += HandleFeedbackInputBackKeyPress;
            etFeedback.FocusChange += HandleFeedbackInputFocusChange;
            etFeedback.Gravity = GravityFlags.Top;
            etFeedback.SetMaxLines(100);
            // Zero height with weight 1 lets the text box take the vertical space left after the
            // list and the fixed-height submit button.
            var etFeedbackLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0);
            etFeedbackLayoutParams.Weight = 1;
            etFeedbackLayoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));
            etFeedback.LayoutParameters = etFeedbackLayoutParams;
            this.AddView(etFeedback);

            // Must run after etFeedback exists, because it sets that view's visibility. It fixes
            // the initial state before any option is picked.
            ToggleFeedbackTextInput();

            btnSubmit = new Button(context);
            btnSubmit.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.SubmitFeedbackButtonBackgroundColor));
            // Fixed 36dp height and 10dp margins on every side.
            var btnSubmitLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 36));
            btnSubmitLayoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));
            btnSubmit.LayoutParameters = btnSubmitLayoutParams;
            btnSubmit.Text = this.ViewModel.BtnSubmitFeedbackTitle;
            btnSubmit.SetTextColor(Android.Graphics.Color.White);
            btnSubmit.Click += (sender, e) =>
            {
                // With no option picked yet the view model's own check reports it. Text is copied
                // only when the picked option requires it and is not blank, so an earlier value set
                // on focus loss can remain.
                if (this.ViewModel.FeedbackSelectedIndex.HasValue && this.ViewModel.FeedbackOptionList[this.ViewModel.FeedbackSelectedIndex.Value].DoRequireTextResponse && !String.IsNullOrWhiteSpace(etFeedback.Text))
                {
                    // Overwrites any value stored earlier by the focus-loss handler.
                    this.ViewModel.UserTextResponse = etFeedback.Text;
                }
                
                this.ViewModel.HandleSubmitFeedbackButtonClicked();
            };
            this.AddView(btnSubmit);
        }

        /// <summary>
        /// Uses Invisible rather than Gone, so the text box keeps its weighted space and the list
        /// and submit button do not shift when an option changes.
        /// </summary>
        private void ToggleFeedbackTextInput()
        {
            if (ViewModel.DoShowUserTextResponseInput)
            {
                etFeedback.Visibility = ViewStates.Visible;
            }
            else
            {
                etFeedback.Visibility = ViewStates.Invisible;
            }
        }

        private void HandleButtonDoneClick(object sender, EventArgs e)
        {
            // Clearing focus first triggers HandleFeedbackInputFocusChange, which stores the text
            // and hides the keyboard before listeners are told to close.
            etFeedback.ClearFocus();

            if (this.DoneButtonClicked != null)
            {
                this.DoneButtonClicked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turns a back key press in the text box into focus loss, so the same save-and-hide path
        /// runs.
        /// </summary>
        private void HandleFeedbackInputBackKeyPress(object sender, EventArgs e)
        {
            etFeedback.ClearFocus();
        }

        private void HandleFeedbackInputFocusChange(object sender, FocusChangeEventArgs e)
        {
            // Unlike the submit path, this stores the text even when it is empty or blank, and
            // regardless of whether the picked option requires text.
            if (!e.HasFocus)
            {
                ViewModel.UserTextResponse = etFeedback.Text;
                // Hides the soft keyboard using this view's window token, through the input method
                // service of AppDelegateBase.CurrentActivity.
                var imm = AppDelegateBase.CurrentActivity.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
                imm.HideSoftInputFromWindow(this.WindowToken, 0);
            }
        }

        public class QuestionFeedbackOptionViewHolder : Java.Lang.Object
        {
            public TextView FeedbackOptionTextView { get; private set; }
        }

        /// <summary>
        /// Row view for the options list. Its background switches on the activated state, which the
        /// ListView sets on the checked row in single-choice mode.
        /// </summary>
        public class TextViewCell : LinearLayout
        {
            public TextView FeedbackOptionTextView { get; private set; }

            public TextViewCell(Context context) : base(context)
            {
                var backgroundSelector = new StateListDrawable();
                var pressedBackground = new ColorDrawable(Color.Rgb(161, 208, 255));
                // Light blue (161, 208, 255) while the row is activated.
                backgroundSelector.AddState(new[] { Android.Resource.Attribute.StateActivated }, pressedBackground);
                var normalBackground = new ColorDrawable(Color.Transparent);
                // A negated state attribute matches when that state is absent, so unchecked rows
                // stay transparent.
                backgroundSelector.AddState(new[] { -Android.Resource.Attribute.StateActivated }, normalBackground);
                this.Background = backgroundSelector;

                this.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 5));
                this.Orientation = Orientation.Horizontal;

                FeedbackOptionTextView = new TextView(context);
                FeedbackOptionTextView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                this.AddView(FeedbackOptionTextView);
            }
        }

        /// <summary>
        /// Reads the option list straight from the view model on every call, so Count and row text
        /// follow that list as it stands.
        /// </summary>
        private class FeedbackListViewAdapter : BaseAdapter
        {
            public QuestionFeedbackViewModel m_viewModel;

            public FeedbackListViewAdapter(QuestionFeedbackViewModel aViewModel)
            {
                m_viewModel = aViewModel;
            }

            public override int Count
            {
                get
                {
                    return m_viewModel.FeedbackOptionList.Count;
                }
            }

            /// <summary>
            /// Returns no item object; each row's text comes straight from the view model in
            /// GetView.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override long GetItemId(int position)
            {
                // Row IDs are just positions. For example, the third option has ID 2.
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                TextViewCell cell = null;
                // Recycled views come from this adapter, so the cast to TextViewCell holds.
                if (convertView != null)
                {
                    cell = (TextViewCell)convertView;
                }
                else
                {
                    cell = new TextViewCell(parent.Context);
                }

                // position indexes FeedbackOptionList directly and matches FeedbackSelectedIndex
                // set on item click.
                cell.FeedbackOptionTextView.Text = m_viewModel.FeedbackOptionList[position].FeedbackText;

                return cell;
            }
        }

        /// <summary>
        /// On each touch-down anywhere inside the modal, a focused text box loses focus and the
        /// keyboard is hidden. That focus loss also stores the text in the view model. The event is
        /// still passed on through base dispatch, so the touch reaches its target.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.Action == Android.Views.MotionEventActions.Down)
            {
                View v = FindFocus();
                Console.WriteLine("Current Focus: " + v);
                // Compares the focused view's runtime type with etFeedback's type, not the
                // instance. Any focused view of the same class takes this branch.
                if(v != null && etFeedback.GetType().Equals(v.GetType())) {
                    Console.WriteLine("Current Focus: EditText");
                    v.ClearFocus();
                    var imm = AppDelegateBase.CurrentActivity.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
                    imm.HideSoftInputFromWindow(this.WindowToken, 0);
                }
                else {
                    Console.WriteLine("Current Focus: Other Type");
                }
            }
            return base.DispatchTouchEvent(e);
        }
    }
}
