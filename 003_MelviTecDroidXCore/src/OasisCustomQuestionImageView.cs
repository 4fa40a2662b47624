/*
 * Builds a vertical image block: a fixed-height image, a bold, centred black title beneath it, and
 * a centred caption at the bottom. The view sets no content itself; callers fill all three
 * children through the read-only properties. Both constructors store the context before calling
 * ConstructView, because the children are created from m_context.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MelviTec.DroidXCore
{
	public class OasisCustomQuestionImageView : LinearLayout
	{
		ImageView questionImageView;
		TextView questionImageTitleTV;
		TextView questionImageCaptionTV;

		Context m_context;

		public ImageView QuestionImageView
		{
			get
			{
				return questionImageView;
			}
		}

		public TextView QuestionImageTitleTV
		{
			get
			{
				return questionImageTitleTV;
			}
		}

		public TextView QuestionImageCaptionTV
		{
			get
			{
				return questionImageCaptionTV;
			}
		}

		/// <summary>
		/// The margin size in dp, applied above and below the image only.
		/// </summary>
		float paddingSize = 5f;

		public OasisCustomQuestionImageView(Context context) : base(context)
		{
			m_context = context;
			ConstructView();
		}

		public OasisCustomQuestionImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			m_context = context;
			ConstructView();
		}

		private void ConstructView()
		{
			this.Orientation = Orientation.Vertical;

			this.RemoveView(questionImageView);
			this.RemoveView(questionImageTitleTV);
			this.RemoveView(questionImageCaptionTV);

			//IMAGE
			questionImageView = new ImageView(m_context);
			questionImageView.SetScaleType(ImageView.ScaleType.FitCenter);
			// Height is fixed at 240 dp and width fills the parent. FitCenter scales the picture
			// to fit within that box, keeping its aspect ratio.
			LayoutParams imageLp = new LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 240));
			imageLp.SetMargins(0, AndroidUtility.ConvertDpToPixels(this, paddingSize), 0, AndroidUtility.ConvertDpToPixels(this, paddingSize));
			questionImageView.LayoutParameters = imageLp;
			this.AddView(questionImageView);

			//TITLE
			questionImageTitleTV = new TextView(m_context);
			questionImageTitleTV.Gravity = GravityFlags.CenterHorizontal;
			questionImageTitleTV.SetTextColor(Color.Black);
			// Only the title is bold and forced to black, while the caption keeps the theme's
			// default text style.
			questionImageTitleTV.Typeface = Typeface.DefaultBold;
			LayoutParams titleLp = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			questionImageTitleTV.LayoutParameters = titleLp;
			this.AddView(questionImageTitleTV);

			//CAPTION
			questionImageCaptionTV = new TextView(m_context);
			questionImageCaptionTV.Gravity = GravityFlags.CenterHorizontal;
			LayoutParams captionLp = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			questionImageCaptionTV.LayoutParameters = captionLp;
			this.AddView(questionImageCaptionTV);
		}
	}
}
