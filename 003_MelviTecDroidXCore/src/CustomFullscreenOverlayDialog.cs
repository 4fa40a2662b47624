/*
 * Shows a modal message over a caller-supplied view group. It builds a dimmed full-screen layer
 * with a centred white card that holds a bold title, an HTML-formatted body, a divider and a
 * transparent dismiss button. The constructor builds the view tree once, and ShowOverlay fills in
 * the text and attaches the overlay to its parent. DismissOverlay, which the button also calls,
 * detaches it again, so one instance can be shown repeatedly.
 */
using System;
using AndroidX.CardView.Widget;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Util;
using Android.App;
using Android.Gms.Common.Apis;
using Android.Text;
using Android.Text.Method;
using Java.Lang;
using AndroidX.Core.View;

namespace MelviTec.DroidXCore
{
    public class CustomFullscreenOverlayDialog : FrameLayout
    {
        /// <summary>
        /// Fills the whole overlay and centres the card inside it, so the area around the card is
        /// the dimmed backdrop.
        /// </summary>
        RelativeLayout m_rootRelativeLayout;
        CardView m_messageContainerCV;
        LinearLayout m_messageContainerRootLayoutLL;
        TextView m_messageTitleTV;
        TextView m_messageContentTV;
        View m_dividerVW;
        Button m_dismissBtn;

        /// <summary>
        /// Set from the constructor argument and replaced by the activity's base context in the
        /// Activity overload of ShowOverlay.
        /// </summary>
        Context m_context;

        public CustomFullscreenOverlayDialog(Context context) : base(context)
        {
            m_context = context;
            SetLayoutParams(new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));

            m_rootRelativeLayout = new RelativeLayout(m_context);
            m_rootRelativeLayout.SetLayoutParams(new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            AddView(m_rootRelativeLayout);

            m_messageContainerCV = new CardView(m_context);
            // A 50 dp corner radius on a 270 dp wide card gives strongly rounded corners, and
            // clipping keeps the children inside that rounded shape.
            m_messageContainerCV.Radius = AndroidUtility.ConvertDpToPixels(m_context, 50);
            m_messageContainerCV.SetClipChildren(true);
            m_messageContainerCV.SetCardBackgroundColor(Color.White.ToArgb());
            m_messageContainerCV.SetContentPadding(AndroidUtility.ConvertDpToPixels(m_context, 10), AndroidUtility.ConvertDpToPixels(m_context, 10), AndroidUtility.ConvertDpToPixels(m_context, 10), AndroidUtility.ConvertDpToPixels(m_context, 10)); // l, t, r, b
            // Fixed 270 dp width with wrap-content height, so the card grows with the text but not
            // wider than this.
            var messageContainerCVLp = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(context, 270), RelativeLayout.LayoutParams.WrapContent);
            messageContainerCVLp.AddRule(LayoutRules.CenterInParent);
            m_messageContainerCV.SetLayoutParams(messageContainerCVLp);
            m_rootRelativeLayout.AddView(m_messageContainerCV);

            m_messageContainerRootLayoutLL = new LinearLayout(m_context);
            m_messageContainerRootLayoutLL.Orientation = Orientation.Vertical;
            m_messageContainerRootLayoutLL.SetLayoutParams(new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
            m_messageContainerCV.AddView(m_messageContainerRootLayoutLL);

            m_messageTitleTV = new TextView(m_context);
            m_messageTitleTV.SetTextColor(Color.Black);
            m_messageTitleTV.Typeface = Typeface.DefaultBold;
            m_messageTitleTV.SetTextSize(ComplexUnitType.Sp, 18);
            m_messageTitleTV.TextAlignment = TextAlignment.Center;
            var messageTitleTvLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            messageTitleTvLp.Weight = 1;
            m_messageTitleTV.SetLayoutParams(messageTitleTvLp);
            m_messageContainerRootLayoutLL.AddView(m_messageTitleTV);

            m_messageContentTV = new TextView(m_context);
            m_messageContentTV.SetTextColor(Color.Black);
            m_messageContentTV.TextAlignment = TextAlignment.Center;
            m_messageContentTV.SetTextSize(ComplexUnitType.Sp, 14);
            // Caps the body at 25 lines so long content cannot push the divider and button far
            // down the screen.
            m_messageContentTV.SetMaxLines(25);
            var messageContentTvLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            messageContentTvLp.SetMargins(0, AndroidUtility.ConvertDpToPixels(m_context, 5), 0, 0);
            messageContentTvLp.Weight = 0;
            m_messageContentTV.SetLayoutParams(messageContentTvLp);
            m_messageContainerRootLayoutLL.AddView(m_messageContentTV);

            // Gets its light-gray colour only in ShowOverlay, together with the overlay's dim
            // backdrop.
            m_dividerVW = new View(m_context);
            var dividerVwLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(m_context, 2));
            dividerVwLp.SetMargins(0, AndroidUtility.ConvertDpToPixels(m_context, 10), 0, AndroidUtility.ConvertDpToPixels(m_context, 10));
            dividerVwLp.Weight = 1;
            m_dividerVW.LayoutParameters = dividerVwLp;
            m_messageContainerRootLayoutLL.AddView(m_dividerVW);

            m_dismissBtn = new Button(m_context);
            // The button only detaches the overlay; callers get no separate notification that the
            // dialog was closed.
            m_dismissBtn.Click += M_dismissBtn_Click;
            m_dismissBtn.SetBackgroundColor(Color.Transparent);
            var dismissBtnLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(m_context, 36));
            dismissBtnLp.Weight = 1;
            m_dismissBtn.SetLayoutParams(dismissBtnLp);
            m_messageContainerRootLayoutLL.AddView(m_dismissBtn);
        }

        void M_dismissBtn_Click(object sender, EventArgs e)
        {
            DismissOverlay();
        }

        public void ShowOverlay(Activity activity, string aMessageTitle, string aMessageContent, string aDismissButtonTitle)
        {
            // Uses the activity's content frame as the host, so the overlay covers the app's
            // content area rather than one nested view.
            m_context = activity.BaseContext;
            var rootParentLayout = activity.FindViewById<ViewGroup>(Android.Resource.Id.Content); // This will show over the whole content area
            ShowOverlay(rootParentLayout, aMessageTitle, aMessageContent, aDismissButtonTitle);
        }

        public void ShowOverlay(ViewGroup parentLayout, string aMessageTitle, string aMessageContent, string aDismissButtonTitle)
        {
            // Sets the semi-transparent black backdrop on each show, behind the white card.
            SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#8A000000"));
            m_dividerVW.SetBackgroundColor(Color.LightGray);

            m_messageTitleTV.Text = aMessageTitle;
            // The body is parsed as compact-mode HTML, and LinkMovementMethod below makes any
            // links in it respond to taps.
            m_messageContentTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(aMessageContent, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
            m_messageContentTV.MovementMethod = LinkMovementMethod.Instance;
            m_dismissBtn.Text = aDismissButtonTitle;

            // Add to parent layout only once (in case this function is called multiple times to display dialog)
            if (Parent == null || Parent != parentLayout)
            {
                // If the overlay is already shown under another parent, it is removed there first,
                // because a view can only have one parent at a time.
                if (Parent != null)
                {
                    ((ViewGroup)Parent).RemoveView(this);
                }
                // Calling again with the same parent only updates the texts and colours and does
                // not add the view a second time.
                parentLayout.AddView(this);
            }
        }

        /// <summary>
        /// Safe to call when not shown: with no parent there is nothing to remove.
        /// </summary>
        public void DismissOverlay()
        {
            if (Parent != null)
            {
                ((ViewGroup)Parent).RemoveView(this);
            }
        }

        /// <summary>
        /// Consumes every touch while the overlay is visible, so taps on the backdrop never reach
        /// the views underneath; only the card's button closes it.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (Visibility == ViewStates.Visible)
            {
                // consume touch event if dialog is displayed
                return true;
            }
            return base.OnTouchEvent(e);
        }
    }
}
