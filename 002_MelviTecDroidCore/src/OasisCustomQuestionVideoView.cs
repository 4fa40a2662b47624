/*
 * Builds a vertical video tile in code: a cover area on top with a centred title and caption below
 * it. The cover area, VideoCoverPart, stacks the cover image, a translucent white layer filling
 * the whole area, and a 64 dp play icon centred in that layer. Setting ImageCoverPath rebuilds the
 * cover area's children so that the new image is loaded from disk. VideoPath is only stored and
 * returned. Callers reach the inner views through the read-only properties to set text or attach
 * handlers.
 */
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content.Res;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// The children are created in ConstructView, and the matching properties return exactly those
    /// instances.
    /// </summary>
    public class OasisCustomQuestionVideoView : LinearLayout
    {
        VideoCoverPart videoCoverPart;

        TextView tvVideoTitle;
        TextView tvVideoCaption;

        /// <summary>
        /// Stored and returned by VideoPath without being read anywhere else in this class.
        /// </summary>
        string videoPath;

        Context m_context;
        public string VideoPath
        {
            get { return videoPath; }
            set { videoPath = value; }
        }

        public VideoCoverPart VideoCover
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

        public OasisCustomQuestionVideoView(Context context) : base(context)
        {
            this.m_context = context;
            ConstructView();
        }

        public OasisCustomQuestionVideoView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.m_context = context;
            ConstructView();
        }

        /// <summary>
        /// The child order decides the layout in this vertical LinearLayout: cover first, then
        /// title, then caption. Each child is as wide as the parent and as tall as its content.
        /// </summary>
        void ConstructView()
        {
            Orientation = Android.Widget.Orientation.Vertical;

            // Removes any children from an earlier build before new ones are created, so a rebuild
            // would not stack duplicate views.
            this.RemoveView(videoCoverPart);
            this.RemoveView(tvVideoTitle);
            this.RemoveView(tvVideoCaption);

            videoCoverPart = new VideoCoverPart(m_context);
            LinearLayout.LayoutParams layoutParameter = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            videoCoverPart.LayoutParameters = layoutParameter;
            AddView(videoCoverPart);

            tvVideoTitle = new TextView(m_context);
            tvVideoTitle.Gravity = GravityFlags.CenterHorizontal;
            LinearLayout.LayoutParams layoutParameter2 = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            tvVideoTitle.LayoutParameters = layoutParameter2;
            AddView(tvVideoTitle);

            tvVideoCaption = new TextView(m_context);
            tvVideoCaption.Gravity = GravityFlags.CenterHorizontal;
            LinearLayout.LayoutParams layoutParameter3 = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            tvVideoCaption.LayoutParameters = layoutParameter3;
            AddView(tvVideoCaption);
        }





        /// <summary>
        /// The cover area of the tile. Its contents are rebuilt each time ImageCoverPath changes,
        /// not updated in place.
        /// </summary>
        public class VideoCoverPart : FixedAspectRatioRelativeLayout
        {
            ImageView ivCoverImage;
            FrameLayout flPlayIconBackground;
            ImageView ivPlayIcon;

            string imageCoverPath;

            Context m_context;
            /// <summary>
            /// Assigning a path immediately rebuilds all children through Initialize. Views fetched
            /// earlier through CoverImageView or PlayIconBackgroundFrameLayout are then detached
            /// and replaced.
            /// </summary>
            public string ImageCoverPath
            {
                get { return imageCoverPath; }
                set
                {
                    imageCoverPath = value;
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

            public VideoCoverPart(Context context) : base(context)
            {
                this.m_context = context;
                Initialize();
            }

            public VideoCoverPart(Context context, IAttributeSet attrs) : base(context, attrs)
            {
                this.m_context = context;
                Initialize();
            }

            void Initialize()
            {
                // AspectRatio is set again on every rebuild, together with the black background
                // that shows around a FitCenter image.
                AspectRatio = 1.78f;

                SetBackgroundColor(Color.Black);

                // Drops the previous image, icon and overlay before rebuilding. Without this, each
                // new ImageCoverPath would add another layer on top of the old ones.
                this.RemoveView(ivCoverImage);
                this.RemoveView(ivPlayIcon);
                this.RemoveView(flPlayIconBackground);

                ivCoverImage = new ImageView(m_context);
                ivCoverImage.SetScaleType(ImageView.ScaleType.FitCenter);

                // An empty path, or a path whose absolute file does not exist, leaves the image
                // view blank over the black background. No error is raised.
                if (!string.IsNullOrEmpty(imageCoverPath))
                {
                    var coverPath = FileUtility.GetAbsoluteFilePath(imageCoverPath);
                    if (File.Exists(coverPath))
                    {
                        ivCoverImage.SetImageDrawable(Drawable.CreateFromPath(FileUtility.GetAbsoluteFilePath(imageCoverPath)));
                    }
                }

                RelativeLayout.LayoutParams ivImageParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                ivCoverImage.LayoutParameters = ivImageParams;
                // The image is added before the overlay frame, so in this RelativeLayout the
                // overlay is drawn on top of it.
                AddView(ivCoverImage);



                flPlayIconBackground = new FrameLayout(m_context);
                // The alpha of 100 out of 255 makes the white layer partly transparent, so the
                // cover image stays visible beneath it.
                flPlayIconBackground.SetBackgroundColor(Color.Argb(100, 255, 255, 255));
                RelativeLayout.LayoutParams playButtonBackgroundParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                flPlayIconBackground.LayoutParameters = playButtonBackgroundParams;
                AddView(flPlayIconBackground);

                ivPlayIcon = new ImageView(m_context);
                ivPlayIcon.SetImageDrawable(Android.Support.V4.Content.Res.ResourcesCompat.GetDrawable(Resources, Resource.Drawable.icon_multimedia_play, null));
                // The icon is a 64 dp square, converted to pixels for this view's display and
                // centred inside the full-size overlay frame.
                FrameLayout.LayoutParams playIconLayoutParams = new FrameLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 64), AndroidUtility.ConvertDpToPixels(this, 64));
                playIconLayoutParams.Gravity = GravityFlags.Center;
                ivPlayIcon.LayoutParameters = playIconLayoutParams;
                flPlayIconBackground.AddView(ivPlayIcon);
            }
        }
    }
}
