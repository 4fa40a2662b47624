/*
 * Builds a loading overlay entirely in code. The overlay itself and a centered rounded card are
 * colored according to the LoadingProgressOverlayStyle. Inside the card, an inner layout stacks a
 * 100dp image above up to three lines of text, and the whole inner layout pulses with a fade
 * animation. The loading text and icon path are optional; without them the text falls back to the
 * localized Loading word and the image to a bundled drawable. ChangeLoadingText updates the text
 * later through the main thread.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

namespace MelviTec.DroidCore
{
    // To use this class, instantiate ProgressOverlayView, and play with the components from there (either set spinner or custom animation, set text, etc.)
    public class ProgressOverlayView : RelativeLayout
    {
        /// <summary>
        /// Inner container for the image and text; the pulsing animation is attached to it.
        /// </summary>
        RelativeLayout layoutContentProgress;
        CardView contentProgressCard;
        ImageView ivProgressImage;
        TextView tvProgressText;
        Android.Content.Context m_context;

        DialogUtility.LoadingProgressOverlayStyle m_ProgressOverlayStyle;

        /// <summary>
        /// The style picks the backgrounds and text color. A loading text or icon path that is null
        /// or whitespace falls back to the defaults further down.
        /// </summary>
        public ProgressOverlayView(Context context, DialogUtility.LoadingProgressOverlayStyle aLoadingProgressOverlayStyle = DialogUtility.LoadingProgressOverlayStyle.Default, string aLoadingText = null, string aPathLoadingIcon = null) : base(context)
        {
            m_context = context;
            m_ProgressOverlayStyle = aLoadingProgressOverlayStyle;
            // Only the Default style fills the overlay itself; every other style leaves it
            // transparent, so whatever is behind it stays visible.
            if (m_ProgressOverlayStyle == DialogUtility.LoadingProgressOverlayStyle.Default)
            {
                this.SetBackgroundColor(MelviTec.DroidCore.AndroidUtility.ParseHexStringToColor("#E6E6E6"));
            }
            else
            {
                this.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }

            contentProgressCard = new CardView(context);
            // The corner radius and margins are given as 10 and 15 and passed through
            // ConvertDpToPixels before use.
            contentProgressCard.Radius = AndroidUtility.ConvertDpToPixels(this, 10);
            contentProgressCard.SetClipChildren(true);
            RelativeLayout.LayoutParams cardLayoutParam = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            cardLayoutParam.AddRule(LayoutRules.CenterInParent);
            cardLayoutParam.SetMargins(AndroidUtility.ConvertDpToPixels(this, 15), AndroidUtility.ConvertDpToPixels(this, 15), AndroidUtility.ConvertDpToPixels(this, 15), AndroidUtility.ConvertDpToPixels(this, 15));
            contentProgressCard.LayoutParameters = cardLayoutParam;
            // Only GreyBackground colors the card. So Default colors the outer view,
            // GreyBackground colors the card, and any other style colors neither.
            if (m_ProgressOverlayStyle == DialogUtility.LoadingProgressOverlayStyle.GreyBackground)
            {
                contentProgressCard.SetBackgroundColor(MelviTec.DroidCore.AndroidUtility.ParseHexStringToColor("#E6AAAAAA"));
            }
            else
            {
                contentProgressCard.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
            this.AddView(contentProgressCard);

            layoutContentProgress = new RelativeLayout(context);
            layoutContentProgress.SetBackgroundColor(Android.Graphics.Color.Transparent);
            // Generated ids let RelativeLayout rules refer to these views; the text is placed
            // Below ivProgressImage.Id.
            layoutContentProgress.Id = View.GenerateViewId();
            layoutContentProgress.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));
            LayoutParams layoutLayoutParam = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutLayoutParam.AddRule(LayoutRules.CenterInParent);
            layoutContentProgress.LayoutParameters = layoutLayoutParam;
            contentProgressCard.AddView(layoutContentProgress);

            ivProgressImage = new ImageView(context);
            ivProgressImage.Id = View.GenerateViewId();
            // The custom icon path is used only when it is not null, empty or whitespace.
            if ((!string.IsNullOrEmpty(aPathLoadingIcon) && !string.IsNullOrWhiteSpace(aPathLoadingIcon)))
            {
                //Set Custom image loading icon
                string absoluteFilePath = FileUtility.GetAbsoluteFilePath(aPathLoadingIcon);
                // A path that resolves to no existing file falls back to the bundled drawable
                // instead of leaving the image empty.
                if (System.IO.File.Exists(absoluteFilePath))
                {
                    // The bitmap is sized to the same 100 by 100 dp box that the image's layout
                    // parameters use.
                    Bitmap imgLoadingIcon = MelviTec.DroidCore.AndroidUtility.GenerateResizedImage(absoluteFilePath, AndroidUtility.ConvertDpToPixels(this, 100), AndroidUtility.ConvertDpToPixels(this, 100));
                    ivProgressImage.SetImageBitmap(imgLoadingIcon);
                }
                else
                {
                    ivProgressImage.SetImageResource(Resource.Drawable.webview_loading_icon);
                }
            }
            else
            {
                //Set Default image loading custom icon
                ivProgressImage.SetImageResource(Resource.Drawable.webview_loading_icon);
            }

            RelativeLayout.LayoutParams imgLayoutParam = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 100), AndroidUtility.ConvertDpToPixels(this, 100));
            imgLayoutParam.AddRule(LayoutRules.CenterHorizontal);
            ivProgressImage.LayoutParameters = imgLayoutParam;
            layoutContentProgress.AddView(ivProgressImage);

            tvProgressText = new TextView(context);
            tvProgressText.Id = View.GenerateViewId();
            // Text longer than three lines is cut off at three lines.
            tvProgressText.SetMaxLines(3);
            tvProgressText.TextAlignment = TextAlignment.Gravity;
            tvProgressText.Gravity = GravityFlags.CenterHorizontal;
            if ((!string.IsNullOrEmpty(aLoadingText) && !string.IsNullOrWhiteSpace(aLoadingText)))
            {
                tvProgressText.Text = aLoadingText;
            }
            else
            {
                tvProgressText.Text = LanguageManager.LocalizedWord.Loading;
            }
            // Default style uses dark gray text on its filled background; every other style uses
            // black.
            if (m_ProgressOverlayStyle == DialogUtility.LoadingProgressOverlayStyle.Default)
            {
                tvProgressText.SetTextColor(Android.Graphics.Color.DarkGray);
            }
            else
            {
                tvProgressText.SetTextColor(Android.Graphics.Color.Black);
            }
            tvProgressText.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);
            tvProgressText.SetTypeface(tvProgressText.Typeface, Android.Graphics.TypefaceStyle.Normal);

            RelativeLayout.LayoutParams tvLayoutParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            tvLayoutParam.AddRule(LayoutRules.CenterHorizontal);
            tvLayoutParam.AddRule(LayoutRules.Below, ivProgressImage.Id);
            tvProgressText.LayoutParameters = tvLayoutParam;
            layoutContentProgress.AddView(tvProgressText);

            // With a 1000 ms duration, Reverse mode and an infinite repeat count, the content
            // fades in over one second and back out over the next, without end.
            Animation animation = AnimationUtils.LoadAnimation(m_context, MelviTec.DroidCore.Resource.Animation.abc_fade_in);
            animation.Duration = 1000;
            animation.RepeatMode = RepeatMode.Reverse;
            animation.RepeatCount = Animation.Infinite;
            layoutContentProgress.Animation = animation;
        }

        /// <summary>
        /// This function is use to change Loading Text on the progressOverlayView. 
        /// </summary>
        /// <param name="aNewLoadingText">String: Please insert your text</param>
        public void ChangeLoadingText(string aNewLoadingText)
        {
            // Android views may only be changed on the UI thread, so wrapping the change here lets
            // background work call this method directly.
            MelviTec.DroidCore.Utility.InvokeOnMainThread(() =>
            {
                tvProgressText.Text = aNewLoadingText;
            });
        }

    }
}
