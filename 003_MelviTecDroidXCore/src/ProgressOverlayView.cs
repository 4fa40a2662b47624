/*
 * A loading panel: an optional full backdrop with a rounded card centred on it. The card holds a
 * 100 dp icon above up to three lines of text, and the card content pulses in and out. The style
 * chosen in the constructor sets the colors of the backdrop, card and text. The icon comes from a
 * file path when that file exists and from the default drawable otherwise. ChangeLoadingText later
 * swaps the text and restarts the pulse, posting the work to the main thread.
 */
using System;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using static MelviTec.DialogUtility;

namespace MelviTec.DroidXCore
{
	public class ProgressOverlayView : RelativeLayout
	{
		RelativeLayout layoutContentProgress;
		AndroidX.CardView.Widget.CardView contentProgressCard;

		ImageView ivProgressImage;
		TextView tvProgressText;

		Context m_context;
		/// <summary>
		/// Fixed at construction and read only by the constructor.
		/// </summary>
		LoadingProgressOverlayStyle m_ProgressOverlayStyle = LoadingProgressOverlayStyle.SolidBackground;

		public ProgressOverlayView(Context context, LoadingProgressOverlayStyle aLoadingProgressOverlayStyle = LoadingProgressOverlayStyle.SolidBackground, string aLoadingText = null, string aPathLoadingIcon = null) : base(context)
		{
			//Set contexnt
			m_context = context;
			m_ProgressOverlayStyle = aLoadingProgressOverlayStyle;

			//Set Background
			if (m_ProgressOverlayStyle == LoadingProgressOverlayStyle.SolidBackground)
			{
				// The SolidBackground style gives a light gray full backdrop; other styles leave it
				// transparent and rely on the card color.
				this.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#E6E6E6"));
			}
			else
			{
				this.SetBackgroundColor(Color.Transparent);
			}

			//Add ContentProgressCard
			contentProgressCard = new AndroidX.CardView.Widget.CardView(context);
			contentProgressCard.Radius = AndroidUtility.ConvertDpToPixels(this, 10);
			// Clipping keeps the content inside the 10 dp rounded corners.
			contentProgressCard.SetClipChildren(true);

			//ContentProgressCard Layout Params
			RelativeLayout.LayoutParams cardParams = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			// Wrap-content and centred, the card is only as large as the icon plus text, and stays
			// at least 15 dp from each edge.
			cardParams.AddRule(LayoutRules.CenterInParent);
			cardParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 15), AndroidUtility.ConvertDpToPixels(this, 15), AndroidUtility.ConvertDpToPixels(this, 15), AndroidUtility.ConvertDpToPixels(this, 15));
			contentProgressCard.LayoutParameters = cardParams;


			//Set ContentProgressCard background color
			if (m_ProgressOverlayStyle == LoadingProgressOverlayStyle.SemiTransparentBackground)
			{
				// Only SemiTransparentBackground gets a colored card; with SolidBackground the card is transparent
				// over the light backdrop.
				contentProgressCard.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#E6AAAAAA"));
			}
			else
			{
				contentProgressCard.SetBackgroundColor(Color.Transparent);
			}

			this.AddView(contentProgressCard);

			//Add ContentProgrssLayout
			layoutContentProgress = new RelativeLayout(context);
			layoutContentProgress.SetBackgroundColor(Color.Transparent);
			// Generated IDs let RelativeLayout rules refer to these children; the text is placed
			// below the image by its ID.
			layoutContentProgress.Id = GenerateViewId();
			layoutContentProgress.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));

			//Set ContentProgressLayout Layout Params
			RelativeLayout.LayoutParams layoutContentParams = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			layoutContentParams.AddRule(LayoutRules.CenterInParent);
			layoutContentProgress.LayoutParameters = layoutContentParams;

			//Add LayoutContentProgressLayout To ContentProgressCard
			contentProgressCard.AddView(layoutContentProgress);


			//Add ProgressImageView
			ivProgressImage = new ImageView(context);
			ivProgressImage.Id = GenerateViewId();

			// A blank or whitespace-only path, or one whose resolved file does not exist, falls
			// back to the default icon. A found file is loaded through GenerateResizedImage at 100
			// by 100 dp.
			if (!string.IsNullOrEmpty(aPathLoadingIcon) && !string.IsNullOrWhiteSpace(aPathLoadingIcon))
			{
				//Use Custom Loading Icon
				string _absoluteLoadingIconPath = FileUtility.GetAbsoluteFilePath(aPathLoadingIcon);
				if (File.Exists(_absoluteLoadingIconPath))
				{
					Bitmap _loadingIconImage = AndroidUtility.GenerateResizedImage(_absoluteLoadingIconPath, AndroidUtility.ConvertDpToPixels(this, 100), AndroidUtility.ConvertDpToPixels(this, 100));
					ivProgressImage.SetImageBitmap(_loadingIconImage);
				}
				else
				{
					//Use Default Loading Icon
					ivProgressImage.SetImageResource(Resource.Drawable.webview_loading_icon);
				}
			}
			else
			{
				//Use Default Loading Icon
				ivProgressImage.SetImageResource(Resource.Drawable.webview_loading_icon);
			}


			//Add Layout Params To Progress Image
			LayoutParams imageParam = new LayoutParams(AndroidUtility.ConvertDpToPixels(this, 100), AndroidUtility.ConvertDpToPixels(this, 100));
			imageParam.AddRule(LayoutRules.CenterHorizontal);
			ivProgressImage.LayoutParameters = imageParam;

			//Add ProgressImageView To layoutContentProgress
			layoutContentProgress.AddView(ivProgressImage);


			//Add TextViewProgressText
			tvProgressText = new TextView(context);
			tvProgressText.Id = GenerateViewId();
			// Text longer than three lines is cut, and it is centred under the icon.
			tvProgressText.SetMaxLines(3);
			tvProgressText.TextAlignment = TextAlignment.Gravity;
			tvProgressText.Gravity = GravityFlags.CenterHorizontal;

			// Blank or whitespace-only text falls back to the localized Loading word.
			if (!string.IsNullOrEmpty(aLoadingText) && !string.IsNullOrWhiteSpace(aLoadingText))
			{
				tvProgressText.Text = aLoadingText;
			}
			else
			{
				tvProgressText.Text = LanguageManager.LocalizedWord.Loading;
			}

			// The text is dark gray on the light solid backdrop and black for every other style.
			if (m_ProgressOverlayStyle == LoadingProgressOverlayStyle.SolidBackground)
			{
				tvProgressText.SetTextColor(Color.DarkGray);
			}
			else
			{
				tvProgressText.SetTextColor(Color.Black);
			}
			tvProgressText.SetTextSize(ComplexUnitType.Sp, 22);
			tvProgressText.SetTypeface(tvProgressText.Typeface, TypefaceStyle.Normal);

			//Add Layout Params To TextViewProgressText
			RelativeLayout.LayoutParams textParam = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			textParam.AddRule(LayoutRules.CenterHorizontal);
			textParam.AddRule(LayoutRules.Below, ivProgressImage.Id);
			tvProgressText.LayoutParameters = textParam;

			//Add TextViewProgressText To Progress Layout
			layoutContentProgress.AddView(tvProgressText);




			//Animate LoadingLayout
			Animation fadeInAnimation = AnimationUtils.LoadAnimation(m_context, Resource.Animation.abc_fade_in);
			// A 1000 ms fade-in that repeats forever in reverse gives a pulse of one second in and
			// one second out; a RepeatCount of -1 is Android's infinite repeat.
			fadeInAnimation.Duration = 1000;
			fadeInAnimation.RepeatMode = RepeatMode.Reverse;
			fadeInAnimation.RepeatCount = -1;
			// The animation is set on the content layout only, so the card background and backdrop
			// stay steady.
			layoutContentProgress.Animation = fadeInAnimation;
		}

		public void ChangeLoadingText(string aNewLoadingText)
		{
			Utility.InvokeOnMainThread(() =>
			{
				// The new text keeps the style's color, and empty text is shown as is, without the
				// Loading fallback.
				tvProgressText.Text = aNewLoadingText;

				// A fresh animation is assigned so the pulse starts over with the new text.
				Animation fadeInAnimation = AnimationUtils.LoadAnimation(m_context, Resource.Animation.abc_fade_in);
				fadeInAnimation.Duration = 1000;
				fadeInAnimation.RepeatMode = RepeatMode.Reverse;
				fadeInAnimation.RepeatCount = -1;
				layoutContentProgress.Animation = fadeInAnimation;
			});
		}
	}
}
