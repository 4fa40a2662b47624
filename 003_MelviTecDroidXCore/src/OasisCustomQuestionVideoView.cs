/*
 * Builds a vertical question video block entirely in code: a cover on top, then a black, centred
 * title and a centred caption. The cover in use is VideoCoverPartConstraint, a black
 * ConstraintLayout that stacks a cover image, a translucent white wash and a play icon, all placed
 * by one ConstraintSet. Callers reach each piece through the exposed properties and set the texts
 * and the cover path themselves. VideoCoverPart is a second cover built on
 * FixedAspectRatioRelativeLayout; it forces a 1.78 ratio and rebuilds its children whenever its
 * cover path changes.
 */
using System.IO;

using Android.Content;
using Android.Views;
using Android.Graphics;
using Android.Widget;
using Android.Util;

using AndroidX.ConstraintLayout.Widget;

namespace MelviTec.DroidXCore
{
	public class OasisCustomQuestionVideoView : LinearLayout
	{
		/// <summary>
		/// Child order sets drawing order: the cover image is added first, the wash is drawn over
		/// it, and the play icon comes last, on top.
		/// </summary>
		public class VideoCoverPartConstraint : AndroidX.ConstraintLayout.Widget.ConstraintLayout
		{
			public string ImageCoverPath
			{
				get { return m_imageCoverPath; }
				// Every set reloads the image. The path goes through
				// FileUtility.GetAbsoluteFilePath before the existence check and the decode. A
				// null or empty path, a missing file, or a file for which CreateFromPath returns
				// null all end on the icon_movie drawable, so this setter never leaves the image
				// view without a drawable.
				set
				{
					m_imageCoverPath = value;

					// Update the cover image based on the file.
					Android.Graphics.Drawables.Drawable coverImageDrawable = null;
					if (!string.IsNullOrEmpty(m_imageCoverPath) && File.Exists(FileUtility.GetAbsoluteFilePath(m_imageCoverPath)))
					{
						coverImageDrawable = Android.Graphics.Drawables.Drawable.CreateFromPath(FileUtility.GetAbsoluteFilePath(m_imageCoverPath));
					}
					if (coverImageDrawable == null)
					{
						// No cover available, use the generic cover.
						coverImageDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_movie, null);
					}
					ivCoverImage.SetImageDrawable(coverImageDrawable);
				}
			}

			public ImageView CoverImageView
			{
				get { return ivCoverImage; }
			}

			public FrameLayout PlayIconBackgroundFrameLayout
			{
				get { return flPlayIconBackground; }
			}


			/// <summary>
			/// Built once in ConstructView and applied to this layout; it holds the constraints for
			/// all three children.
			/// </summary>
			private ConstraintSet _constraintSet = null;
			private ImageView ivCoverImage = null;
			private FrameLayout flPlayIconBackground = null;
			private ImageView ivPlayIcon = null;

			private string m_imageCoverPath = null;

			private Context m_context = null;


			public VideoCoverPartConstraint(Context context) : base(context)
			{
				m_context = context;

				ConstructView();
			}

			public VideoCoverPartConstraint(Context context, IAttributeSet attrs) : base(context, attrs)
			{
				m_context = context;

				ConstructView();
			}

			/// <summary>
			/// Both constructors call this once. Nothing here removes or rebuilds children, so the
			/// cover image changes only through ImageCoverPath.
			/// </summary>
			private void ConstructView()
			{
				// Entire layout.
				SetBackgroundColor(Color.Black);

				// Cover image.
				ivCoverImage = new ImageView(m_context);
				ivCoverImage.Id = ImageView.GenerateViewId();
				ivCoverImage.SetScaleType(ImageView.ScaleType.FitCenter);
				ivCoverImage.SetAdjustViewBounds(true);
				ivCoverImage.SetImageResource(Resource.Drawable.icon_movie);
				// A zero width and height mean match-constraint in a ConstraintLayout, so the
				// ConstraintSet below decides the size of each child.
				ViewGroup.LayoutParams videoCoverImageViewLP = new ViewGroup.LayoutParams(0, 0);
				ivCoverImage.LayoutParameters = videoCoverImageViewLP;
				AddView(ivCoverImage);

				// Play icon semi-transparent background.
				flPlayIconBackground = new FrameLayout(m_context);
				flPlayIconBackground.Id = FrameLayout.GenerateViewId();
				// An alpha of 100 out of 255 gives roughly 39% opaque white over the cover.
				flPlayIconBackground.SetBackgroundColor(Color.Argb(100, 255, 255, 255));
				ViewGroup.LayoutParams playIconBgImageViewLP = new ViewGroup.LayoutParams(0, 0);
				flPlayIconBackground.LayoutParameters = playIconBgImageViewLP;
				AddView(flPlayIconBackground);

				// Play icon.
				ivPlayIcon = new ImageView(m_context);
				ivPlayIcon.Id = ImageView.GenerateViewId();
				ivPlayIcon.SetImageResource(Resource.Drawable.icon_multimedia_play);
				ViewGroup.LayoutParams playIconImageViewLP = new ViewGroup.LayoutParams(0, 0);
				ivPlayIcon.LayoutParameters = playIconImageViewLP;
				AddView(ivPlayIcon);

				// Layout constraints on the views.
				_constraintSet = new ConstraintSet();
				// The image keeps a 3:2 ratio and is capped by the converted 450 and 300 values,
				// which are themselves 3:2. Pinned to all four parent edges with zero margins, it
				// is centred. In a parent wider than the cap it stays at the capped size, with the
				// black background showing on the sides.
				_constraintSet.SetDimensionRatio(ivCoverImage.Id, "3:2");
				_constraintSet.ConstrainMaxWidth(ivCoverImage.Id, AndroidUtility.ConvertDpToPixels(this, 450));
				_constraintSet.ConstrainMaxHeight(ivCoverImage.Id, AndroidUtility.ConvertDpToPixels(this, 300));
				_constraintSet.Connect(ivCoverImage.Id, ConstraintSet.Top, ConstraintLayout.LayoutParams.ParentId, ConstraintSet.Top, 0);
				_constraintSet.Connect(ivCoverImage.Id, ConstraintSet.Bottom, ConstraintLayout.LayoutParams.ParentId, ConstraintSet.Bottom, 0);
				_constraintSet.Connect(ivCoverImage.Id, ConstraintSet.Left, ConstraintLayout.LayoutParams.ParentId, ConstraintSet.Left, 0);
				_constraintSet.Connect(ivCoverImage.Id, ConstraintSet.Right, ConstraintLayout.LayoutParams.ParentId, ConstraintSet.Right, 0);
				// The wash is pinned to all four edges with match-constraint size, so it covers
				// the whole layout, including the black margins around the image.
				_constraintSet.Connect(flPlayIconBackground.Id, ConstraintSet.Top, ConstraintLayout.LayoutParams.ParentId, ConstraintSet.Top, 0);
				_constraintSet.Connect(flPlayIconBackground.Id, ConstraintSet.Bottom, ConstraintLayout.LayoutParams.ParentId, ConstraintSet.Bottom, 0);
				_constraintSet.Connect(flPlayIconBackground.Id, ConstraintSet.Left, ConstraintLayout.LayoutParams.ParentId, ConstraintSet.Left, 0);
				_constraintSet.Connect(flPlayIconBackground.Id, ConstraintSet.Right, ConstraintLayout.LayoutParams.ParentId, ConstraintSet.Right, 0);
				// Equal minimum and maximum fix the icon height at the converted 64 value. Its
				// width spans the parent between the left and right connections, and ImageView's
				// default fitCenter scaling keeps the icon centred.
				_constraintSet.ConstrainMaxHeight(ivPlayIcon.Id, AndroidUtility.ConvertDpToPixels(this, 64));
				_constraintSet.ConstrainMinHeight(ivPlayIcon.Id, AndroidUtility.ConvertDpToPixels(this, 64));
				_constraintSet.Connect(ivPlayIcon.Id, ConstraintSet.Top, ConstraintLayout.LayoutParams.ParentId, ConstraintSet.Top, 0);
				_constraintSet.Connect(ivPlayIcon.Id, ConstraintSet.Bottom, ConstraintLayout.LayoutParams.ParentId, ConstraintSet.Bottom, 0);
				_constraintSet.Connect(ivPlayIcon.Id, ConstraintSet.Left, ConstraintLayout.LayoutParams.ParentId, ConstraintSet.Left, 0);
				_constraintSet.Connect(ivPlayIcon.Id, ConstraintSet.Right, ConstraintLayout.LayoutParams.ParentId, ConstraintSet.Right, 0);
				// ApplyTo writes the constraints onto the children present at that moment, so it
				// comes after all the AddView calls.
				_constraintSet.ApplyTo(this);
			}
		}

		/// <summary>
		/// A fixed-ratio cover whose children carry no ids and use RelativeLayout and FrameLayout
		/// parameters instead of constraints.
		/// </summary>
		public class VideoCoverPart : FixedAspectRatioRelativeLayout
		{
			public string ImageCoverPath
			{
				get { return imageCoverPath; }
				set
				{
					imageCoverPath = value;
					// Setting the path rebuilds all three children rather than just swapping the
					// drawable.
					Initialize();
				}
			}

			public ImageView CoverImageView
			{
				get { return ivCoverImage; }
			}

			public FrameLayout PlayIconBackgroundFrameLayout
			{
				get { return flPlayIconBackground; }
			}

			private ImageView ivCoverImage = null;
			private FrameLayout flPlayIconBackground = null;
			private ImageView ivPlayIcon = null;

			private string imageCoverPath = null;

			private Context m_context = null;

			public VideoCoverPart(Context context) : base(context)
			{
				m_context = context;
				Initialize();
			}

			public VideoCoverPart(Context context, IAttributeSet attrs) : base(context, attrs)
			{
				m_context = context;
				Initialize();
			}

			/// <summary>
			/// Called by both constructors and by every ImageCoverPath set, so it must stay
			/// repeatable.
			/// </summary>
			private void Initialize()
			{
				// Force video cover to 16:9 (most likely aspect ratio of the media itself).
				AspectRatio = 1.78f;

				SetBackgroundColor(Color.Black);

				// Removing the views left by the previous call keeps repeated sets from stacking
				// extra children; on the first call these fields are still null.
				RemoveView(ivCoverImage);
				RemoveView(ivPlayIcon);
				RemoveView(flPlayIconBackground);

				// Cover image.
				ivCoverImage = new ImageView(m_context);
				ivCoverImage.SetScaleType(ImageView.ScaleType.FitCenter);
				// With no path, or with a missing file, the new image view gets no drawable and
				// only the black background shows beneath the wash. The icon_movie placeholder is
				// used only when the file exists but CreateFromPath returns null.
				if (!string.IsNullOrEmpty(imageCoverPath) && File.Exists(FileUtility.GetAbsoluteFilePath(imageCoverPath)))
				{
					Android.Graphics.Drawables.Drawable imageDrawable = Android.Graphics.Drawables.Drawable.CreateFromPath(FileUtility.GetAbsoluteFilePath(imageCoverPath));
					if (imageDrawable == null)
					{
						// If we have an invalid image file, use placeholder movie icon.
						imageDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_movie, null);
					}
					ivCoverImage.SetImageDrawable(imageDrawable);
				}
				RelativeLayout.LayoutParams ivCoverImageLP = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
				ivCoverImage.LayoutParameters = ivCoverImageLP;
				AddView(ivCoverImage);

				// Play icon semi-transparent background.
				flPlayIconBackground = new FrameLayout(m_context);
				flPlayIconBackground.SetBackgroundColor(Color.Argb(100, 255, 255, 255));
				RelativeLayout.LayoutParams playIconBgImageViewLP = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
				flPlayIconBackground.LayoutParameters = playIconBgImageViewLP;
				AddView(flPlayIconBackground);

				// Play icon.
				ivPlayIcon = new ImageView(m_context);
				ivPlayIcon.SetImageDrawable(AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.icon_multimedia_play, null));

				// Add play icon to play icon background frame layout.
				FrameLayout.LayoutParams playIconImageViewLP = new FrameLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 64), AndroidUtility.ConvertDpToPixels(this, 64));
				playIconImageViewLP.Gravity = GravityFlags.Center;
				ivPlayIcon.LayoutParameters = playIconImageViewLP;
				flPlayIconBackground.AddView(ivPlayIcon);
			}
		}


		/// <summary>
		/// Exposes the constraint-based cover, through which callers set ImageCoverPath and reach
		/// its views.
		/// </summary>
		public VideoCoverPartConstraint VideoCover
		{
			get { return videoCoverPart; }
		}
		public TextView VideoTitleTextView
		{
			get { return tvVideoTitle; }
		}
		public TextView VideoCaptionTextView
		{
			get { return tvVideoCaption; }
		}


		private VideoCoverPartConstraint videoCoverPart = null;
		private TextView tvVideoTitle = null;
		private TextView tvVideoCaption = null;

		private string videoPath = null;

		private Context m_context = null;

		public string VideoPath
		{
			get { return videoPath; }
			set { videoPath = value; }
		}

		public OasisCustomQuestionVideoView (Context context) : base(context)
		{
			m_context = context;

			ConstructView();
		}

		public OasisCustomQuestionVideoView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			m_context = context;

			ConstructView();
		}

		/// <summary>
		/// Both constructors call this once; the RemoveView calls clear earlier children so that a
		/// repeated call would not duplicate them.
		/// </summary>
		private void ConstructView()
		{
			Orientation = Orientation.Vertical;

			RemoveView(videoCoverPart);
			RemoveView(tvVideoTitle);
			RemoveView(tvVideoCaption);

			// Video cover.
			videoCoverPart = new VideoCoverPartConstraint(m_context);
			videoCoverPart.SetForegroundGravity(GravityFlags.CenterHorizontal);
			// In the vertical orientation the children stack top to bottom as cover, title and
			// caption, each full width and as tall as its content.
			LinearLayout.LayoutParams videoCoverPartLP = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			videoCoverPart.LayoutParameters = videoCoverPartLP;
			AddView(videoCoverPart);

			// Video title.
			tvVideoTitle = new TextView(m_context);
			tvVideoTitle.SetTextColor(Color.Black);
			tvVideoTitle.Gravity = GravityFlags.CenterHorizontal;
			LinearLayout.LayoutParams videoTitleLP = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			tvVideoTitle.LayoutParameters = videoTitleLP;
			AddView(tvVideoTitle);

			// Video caption.
			tvVideoCaption = new TextView(m_context);
			// The caption keeps the TextView's default text colour, unlike the black title.
			tvVideoCaption.Gravity = GravityFlags.CenterHorizontal;
			LinearLayout.LayoutParams videoCaptionLP = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			tvVideoCaption.LayoutParameters = videoCaptionLP;
			AddView(tvVideoCaption);
		}
	}
}
