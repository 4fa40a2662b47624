/*
 * Drives a RecyclerView list of learning activities, one row per entry in the first section of the
 * supplied catalog data, for one of three hosts: a course-list fragment, a course-catalog activity
 * or a child-content activity. Each constructor records its host and data, then preloads tinted
 * download icons and downsampled placeholder and status bitmaps that every row reuses.
 * OnCreateViewHolder inflates a row and turns taps into ItemClicked and FavoriteButtonClicked
 * events that carry the row view. OnBindViewHolder fills the row from the matching activity data
 * and progress entry and subscribes the adapter to that activity's download manager. The download
 * and favorite handlers later find the row again by mapping an activity ID or a row view to an
 * adapter position in whichever RecyclerView the host currently shows, so they depend on which
 * host field the constructor set.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;

using Newtonsoft.Json;

using MelviTec.InterfaceModel;
using MelviTec.BusinessModel;

namespace MelviTec.DroidXCore
{
	/// <summary>
	/// Only section 0 of the data source is ever read; counting, binding and every handler ignore
	/// any further sections in the list.
	/// </summary>
	public class CourseListRVAdapter : RecyclerView.Adapter
	{
		/// <summary>
		/// Set only by the fragment constructor. The handlers test m_courseListActivity, not this
		/// field, to detect course-list mode, then read the two RecyclerViews from this fragment.
		/// </summary>
		private ActivityCourseListFragment m_courseListFragment;
		/// <summary>
		/// Non-null only for the course-list host; being non-null is the first test in each
		/// handler's three-way branch.
		/// </summary>
		private ActivityCourseListView m_courseListActivity;
		/// <summary>
		/// Non-null only for the catalog host; it is checked second and used to find the catalog
		/// fragment by its tag.
		/// </summary>
		private ActivityCourseCatalogView m_courseCatalogActivity;
		/// <summary>
		/// Set by the child-content constructor; the handlers reach it through their final else
		/// branch, which runs whenever both other host fields are null.
		/// </summary>
		private ActivityChildContentListView m_childContentActivity;
		/// <summary>
		/// Progress entries matched to rows by learning activity ID in OnBindViewHolder. The list
		/// is held by reference, so changes made to it elsewhere show up at the next bind.
		/// </summary>
		private List<LearningActivityProgressData> m_activityProgressDataList;
		/// <summary>
		/// Row source. Only element 0 is used, and its ActivityDataList is indexed directly by
		/// adapter position, so the list must hold at least one section.
		/// </summary>
		private List<ActivitySectionAndListData> m_catalogDataSource;
		/// <summary>
		/// Tinted once in the constructor and shared by the download icon of every row, as is the
		/// downloaded variant on the next line.
		/// </summary>
		private Drawable _drawableNotDownloadedIcon;
		private Drawable _drawableDownloadedIcon;
		/// <summary>
		/// A Bitmap despite the name: the placeholder cover shown on rows that have no cover path
		/// or whose cover file is missing.
		/// </summary>
		private Bitmap _drawableDefaultActivityCover;
		/// <summary>
		/// Status tags for completed rows; OnBindViewHolder picks between this one and the complete
		/// tag by whether the user's status is Failed.
		/// </summary>
		private Bitmap _bitmapTagFailedActivity;
		private Bitmap _bitmapTagCompleteActivity;
		/// <summary>
		/// Created with InJustDecodeBounds set and passed to CalculateInSampleSize for each target
		/// size. It is never handed to a decode call in this class.
		/// </summary>
		private BitmapFactory.Options optionsGetDefaultCoverSize;
		/// <summary>
		/// Reused for all three resource decodes. Its InSampleSize is overwritten before each one,
		/// so the order of assignment and decode in the constructors matters.
		/// </summary>
		private BitmapFactory.Options optionsResizeDefaultCoverImage;

		/// <summary>
		/// Target sizes for the cover (90 dp) and status (45 dp) images, converted to pixels once
		/// per adapter. As field initializers they run before any constructor body, so the
		/// sample-size calls there can already use them.
		/// </summary>
		int courseCoverIVHeight = AndroidUtility.ConvertDpToPixels(Application.Context, 90f);
		int courseCoverIVWidth = AndroidUtility.ConvertDpToPixels(Application.Context, 90f);
		int courseStatusIVHeight =  AndroidUtility.ConvertDpToPixels(Application.Context, 45f);
		int courseStatusIVWidth = AndroidUtility.ConvertDpToPixels(Application.Context, 45f);

		/// <summary>
		/// Raised when a whole row is tapped. Holder is the row's item view rather than a position,
		/// because holders are reused for different positions and the position has to be resolved
		/// when the event is handled.
		/// </summary>
		public class ItemClickedEventArgs : EventArgs
		{
			public View Holder { get; set; }

			public ItemClickedEventArgs(View aHolder) : base()
			{
				this.Holder = aHolder;
			}
		}

		/// <summary>
		/// Fired by the row click listener installed in OnCreateViewHolder; the adapter never
		/// subscribes to it itself.
		/// </summary>
		public event EventHandler<ItemClickedEventArgs> ItemClicked;

		public override int ItemCount
		{
			get
			{
				// Counts only the first section. Indexing [0] throws if the data source has no
				// sections, and a null ActivityDataList throws NullReferenceException.
				return m_catalogDataSource[0].ActivityDataList.Count;
			}
		}

		/// <summary>
		/// Looks up each child view of a CatalogCourseCell row once, when the row is inflated, so
		/// binding only sets properties on cached references.
		/// </summary>
		public class CourseListViewHolderRV : RecyclerView.ViewHolder
		{
			public ImageView courseCoverIV { get; set; }
			public CustomRadialProgressView courseDownloadProgressBar { get; set; }
			public ImageView courseStatusIV { get; set; }
			public TextView courseSizeTV { get; set; }
			public ImageView iconDownloadIV { get; set; }
			public TextView courseBundleTV { get; set; }
			public TextView courseTitleTV { get; set; }
			public TextView courseSubtitleTV { get; set; }
			public ProgressBar courseProgressPB { get; set; }
			public CustomSegmentedProgressBar courseSegmentedProgressPB { get; set; }
			public TextView courseProgressTV { get; set; }
			public CustomListLabelInBox courseCreditCustomLabelInBox { get; set; }
			public TextView courseStatusTV { get; set; }
			public ImageView courseIconIV { get; set; }
			public ImageView courseFavoriteIconIV { get; set; }

			/// <summary>
			/// FindViewById returns null for an ID the inflated layout lacks, and every bind
			/// dereferences all fifteen of these fields, so the row layout must contain every ID.
			/// </summary>
			public CourseListViewHolderRV(View itemView) : base(itemView)
			{
				courseCoverIV = itemView.FindViewById<ImageView>(Resource.Id.course_cover_iv);
				courseDownloadProgressBar = itemView.FindViewById<CustomRadialProgressView>(Resource.Id.course_progress_download);
				courseStatusIV = itemView.FindViewById<ImageView>(Resource.Id.course_status_iv);
				courseSizeTV = itemView.FindViewById<TextView>(Resource.Id.course_size_tv);
				iconDownloadIV = itemView.FindViewById<ImageView>(Resource.Id.icon_download_iv);
				courseBundleTV = itemView.FindViewById<TextView>(Resource.Id.course_bundle_tv);
				courseTitleTV = itemView.FindViewById<TextView>(Resource.Id.course_title_tv);
				courseSubtitleTV = itemView.FindViewById<TextView>(Resource.Id.course_subtitle_tv);
				courseProgressPB = itemView.FindViewById<ProgressBar>(Resource.Id.course_progressbar);
				courseSegmentedProgressPB = itemView.FindViewById<CustomSegmentedProgressBar>(Resource.Id.course_segmentedprogressbar);
				courseProgressTV = itemView.FindViewById<TextView>(Resource.Id.course_progress_tv);
				courseCreditCustomLabelInBox = itemView.FindViewById<CustomListLabelInBox>(Resource.Id.course_credit_custom_label_in_box);
				courseStatusTV = itemView.FindViewById<TextView>(Resource.Id.course_status_tv);
				courseIconIV = itemView.FindViewById<ImageView>(Resource.Id.icon_course_iv);
				courseFavoriteIconIV = itemView.FindViewById<ImageView>(Resource.Id.favorite_course_iv);
			}
		}

		/// <summary>
		/// Course-list host. The fragment's Activity is cast to ActivityCourseListView, so the
		/// fragment must already be attached to such an activity; that activity's resources supply
		/// the icons.
		/// </summary>
		public CourseListRVAdapter(ActivityCourseListFragment activityCourseListFragment, List<ActivitySectionAndListData> aCatalogDataSource, List<LearningActivityProgressData> ActivityProgressDataList)
		{
			// Times the constructor and writes the elapsed time to the console; all three
			// constructors log the same label.
			Stopwatch watch = new Stopwatch();
			watch.Start();

			m_courseListFragment = activityCourseListFragment;
			m_courseListActivity = (ActivityCourseListView)m_courseListFragment.Activity;
			m_catalogDataSource = aCatalogDataSource;
			m_activityProgressDataList = ActivityProgressDataList;

			// Initialize the Graphics
			_drawableNotDownloadedIcon = m_courseListActivity.Resources.GetDrawable(Resource.Drawable.icon_cloud_download, null);
			// SrcIn with a solid color keeps the icon's shape, taken from its alpha, and replaces
			// its colors, so both cloud icons draw in the same tint.
			_drawableNotDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"),
			                                          Android.Graphics.PorterDuff.Mode.SrcIn);
			_drawableDownloadedIcon = m_courseListActivity.Resources.GetDrawable(Resource.Drawable.icon_cloud_download_done, null);
			_drawableDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), 
			                                          Android.Graphics.PorterDuff.Mode.SrcIn);


			optionsGetDefaultCoverSize = new BitmapFactory.Options();
			optionsGetDefaultCoverSize.InJustDecodeBounds = true;
			//Calculate inSampleSize
			optionsResizeDefaultCoverImage = new BitmapFactory.Options();
			optionsResizeDefaultCoverImage.InJustDecodeBounds = false;
			// The placeholder cover decodes with the sample size for the 90 dp cover target. It
			// has to run before InSampleSize is reassigned for the status tags below.
			optionsResizeDefaultCoverImage.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(optionsGetDefaultCoverSize, courseCoverIVWidth, courseCoverIVHeight);
			//Decode bitmap with inSampleSize set
			_drawableDefaultActivityCover = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.defaultactivitycover_thumbnail, optionsResizeDefaultCoverImage);

			//Get the status images
			optionsResizeDefaultCoverImage.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(optionsGetDefaultCoverSize, courseStatusIVWidth, courseStatusIVHeight);
			// Both status tags decode with the sample size computed for the 45 dp status target.
			_bitmapTagFailedActivity = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.icon_tag_failed, optionsResizeDefaultCoverImage);
			optionsResizeDefaultCoverImage.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(optionsGetDefaultCoverSize, courseStatusIVWidth, courseStatusIVHeight);
			_bitmapTagCompleteActivity = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.icon_tag_complete, optionsResizeDefaultCoverImage);


			Console.WriteLine("* ActivityCourseListView CourseListRVAdapter CourseListRVAdapter {0}",
			                  watch.Elapsed
			                 );
			watch.Stop();
			watch.Reset();
		}

		/// <summary>
		/// Catalog host: the same graphics setup as the fragment constructor, but resources come
		/// from the activity passed in, and m_courseCatalogActivity is the only host field set.
		/// </summary>
		public CourseListRVAdapter(ActivityCourseCatalogView activity, List<ActivitySectionAndListData> aCatalogDataSource, List<LearningActivityProgressData> ActivityProgressDataList)
		{
			Stopwatch watch = new Stopwatch();
			watch.Start();

			m_courseCatalogActivity = activity;
			m_catalogDataSource = aCatalogDataSource;
			m_activityProgressDataList = ActivityProgressDataList;

			// Initialize the Graphics
			_drawableNotDownloadedIcon = m_courseCatalogActivity.Resources.GetDrawable(Resource.Drawable.icon_cloud_download, null);
			_drawableNotDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"),
			                                          Android.Graphics.PorterDuff.Mode.SrcIn);
			_drawableDownloadedIcon = m_courseCatalogActivity.Resources.GetDrawable(Resource.Drawable.icon_cloud_download_done, null);
			_drawableDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"),
			                                          Android.Graphics.PorterDuff.Mode.SrcIn);
			optionsGetDefaultCoverSize = new BitmapFactory.Options();
			optionsGetDefaultCoverSize.InJustDecodeBounds = true;
			//Calculate inSampleSize
			optionsResizeDefaultCoverImage = new BitmapFactory.Options();
			optionsResizeDefaultCoverImage.InJustDecodeBounds = false;
			optionsResizeDefaultCoverImage.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(optionsGetDefaultCoverSize, courseCoverIVWidth, courseCoverIVHeight);
			//Decode bitmap with inSampleSize set
			_drawableDefaultActivityCover = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.defaultactivitycover_thumbnail, optionsResizeDefaultCoverImage);

			//Get the status images
			optionsResizeDefaultCoverImage.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(optionsGetDefaultCoverSize, courseStatusIVWidth, courseStatusIVHeight);
			_bitmapTagFailedActivity = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.icon_tag_failed, optionsResizeDefaultCoverImage);
			optionsResizeDefaultCoverImage.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(optionsGetDefaultCoverSize, courseStatusIVWidth, courseStatusIVHeight);
			_bitmapTagCompleteActivity = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.icon_tag_complete, optionsResizeDefaultCoverImage);


			Console.WriteLine("* ActivityCourseListView CourseListRVAdapter CourseListRVAdapter {0}",
			                  watch.Elapsed
			                 );
			watch.Stop();
			watch.Reset();
		}

		/// <summary>
		/// Child-content host: it leaves both other host fields null, which is what sends the
		/// handlers down their final else branch.
		/// </summary>
		public CourseListRVAdapter(ActivityChildContentListView activity, List<ActivitySectionAndListData> aChildContentDataSource, List<LearningActivityProgressData> ActivityProgressDataList)
		{
			Stopwatch watch = new Stopwatch();
			watch.Start();

			m_childContentActivity = activity;
			m_catalogDataSource = aChildContentDataSource;
			m_activityProgressDataList = ActivityProgressDataList;

			// Initialize the Graphics
			_drawableNotDownloadedIcon = m_childContentActivity.Resources.GetDrawable(Resource.Drawable.icon_cloud_download, null);
			_drawableNotDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"),
			                                          Android.Graphics.PorterDuff.Mode.SrcIn);
			_drawableDownloadedIcon = m_childContentActivity.Resources.GetDrawable(Resource.Drawable.icon_cloud_download_done, null);
			_drawableDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"),
			                                          Android.Graphics.PorterDuff.Mode.SrcIn);
			optionsGetDefaultCoverSize = new BitmapFactory.Options();
			optionsGetDefaultCoverSize.InJustDecodeBounds = true;
			//Calculate inSampleSize
			optionsResizeDefaultCoverImage = new BitmapFactory.Options();
			optionsResizeDefaultCoverImage.InJustDecodeBounds = false;
			optionsResizeDefaultCoverImage.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(optionsGetDefaultCoverSize, courseCoverIVWidth, courseCoverIVHeight);
			//Decode bitmap with inSampleSize set
			_drawableDefaultActivityCover = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.defaultactivitycover_thumbnail, optionsResizeDefaultCoverImage);

			//Get the status images
			optionsResizeDefaultCoverImage.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(optionsGetDefaultCoverSize, courseStatusIVWidth, courseStatusIVHeight);
			_bitmapTagFailedActivity = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.icon_tag_failed, optionsResizeDefaultCoverImage);
			optionsResizeDefaultCoverImage.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(optionsGetDefaultCoverSize, courseStatusIVWidth, courseStatusIVHeight);
			_bitmapTagCompleteActivity = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.icon_tag_complete, optionsResizeDefaultCoverImage);


			Console.WriteLine("* ActivityCourseListView CourseListRVAdapter CourseListRVAdapter {0}",
			                  watch.Elapsed
			                 );
			watch.Stop();
			watch.Reset();
		}

		/// <summary>
		/// Gets the item at the given position
		/// </summary>
		/// <param name="position">Position.</param>
		public ActivitySectionAndListData.ActivityData Item(int position)
		{
			return m_catalogDataSource[0].ActivityDataList[position];
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// attachToRoot is false, so the RecyclerView rather than the inflater adds the row,
			// while passing the parent still applies the layout's own layout parameters.
			View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CatalogCourseCell, parent, false);

			CourseListViewHolderRV vh = new CourseListViewHolderRV(itemView);

			// Installed once per inflated row, so recycling a holder never stacks listeners. The
			// event only fires when someone has subscribed, which OnBindViewHolder ensures for
			// HandlePartFavoriteClicked.
			vh.courseFavoriteIconIV.Click += (sender, e) => {
				if (FavoriteButtonClicked != null)
				{
					// Passes the row's item view, which HandlePartFavoriteClicked maps back to an
					// adapter position when the tap happens.
					FavoriteButtonClickedEventArgs args = new FavoriteButtonClickedEventArgs(itemView);
					FavoriteButtonClicked(this, args);
				}
			};

			// Whole-row tap, separate from the favorite icon's own click listener.
			itemView.Click += (sender, e) => {
				if (ItemClicked != null)
				{
					ItemClickedEventArgs args = new ItemClickedEventArgs(itemView);
					ItemClicked(this, args);
				}
			};

			return vh;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			// The cast result is not null-checked; only holders made by OnCreateViewHolder are
			// expected here.
			CourseListViewHolderRV vh = holder as CourseListViewHolderRV;
			ActivitySectionAndListData.ActivityData data = m_catalogDataSource[0].ActivityDataList[position];
			// FirstOrDefault gives null when no progress entry matches this activity. Both
			// progress branches further down dereference the result, so every bound activity needs
			// a matching entry.
			LearningActivityProgressData activityProgressData = m_activityProgressDataList.Where(x => x.AssociatedLearningActivity.LearningActivityID == data.LearningActivityID).FirstOrDefault();

			// Assigned only on the branch that decodes a cover file from disk.
			Bitmap bitmapModified = null;

			// Display Course Title.
			vh.courseTitleTV.Text = data.ActivityName;

			// Display Course Subtitle.
			vh.courseSubtitleTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(data.LearningActivity.SimplifiedSubtitleDisplay,
			                            Android.Text.FromHtmlOptions.ModeCompact)
			                            , TextView.BufferType.Normal);
			vh.courseSubtitleTV.SetTextColor(Android.Graphics.Color.Black);

			// Check on Course Download Progressbar
			vh.courseDownloadProgressBar.Visibility = ViewStates.Gone;


			//Course Cover Image Generate
			if (vh.courseCoverIV.Drawable != null)
			{
				// A recycled holder still shows its previous row's cover, so that drawable is
				// disposed and cleared before the new image is set.
				vh.courseCoverIV.Drawable.Dispose();
				vh.courseCoverIV.SetImageDrawable(null);
			}
			if (!string.IsNullOrEmpty(data.CoverImageFilePath))
			{
				// The stored path goes through FileUtility.GetAbsoluteFilePath before the
				// existence check.
				string filePath = FileUtility.GetAbsoluteFilePath(data.CoverImageFilePath);

				if (File.Exists(filePath))
				{
					// Sized by the cover target pixels computed in the field initializers.
					bitmapModified = AndroidUtility.GenerateResizedImage(filePath,
					                                                     courseCoverIVWidth,
					                                                     courseCoverIVHeight);

					vh.courseCoverIV.SetImageBitmap(bitmapModified);
				}
				else
				{
					// A path whose file is absent starts a cover download and shows the
					// placeholder for now. The real cover appears only when the row is bound again
					// after the file exists.
					ActivityAssetDownloadManager.StartCoverDownload(data.LearningActivity, true);
					vh.courseCoverIV.SetImageBitmap(_drawableDefaultActivityCover);
				}
			}
			else
			{
				// With no cover path at all the placeholder is shown and no download is requested.
				vh.courseCoverIV.SetImageBitmap(_drawableDefaultActivityCover);
			}

			//Favorite
			if (data.IsFavoriteCourse)
			{
				// The icon reflects IsFavoriteCourse at bind time. After a tap, NotifyItemChanged
				// in HandlePartFavoriteClicked rebinds the row so the icon refreshes.
				vh.courseFavoriteIconIV.SetImageResource(Resource.Drawable.icon_favorite);
			}
			else
			{
				vh.courseFavoriteIconIV.SetImageResource(Resource.Drawable.icon_favorite_border);
			}

			// Icon Activity Type
			if (data.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.On_Demand)
			{
				vh.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_ondemand);
			}
			else if (data.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.LiveCourse)
			{
				vh.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_livecourse_futurerelease);
			}
			else if (data.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.DocumentRepository)
			{
				vh.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_documentRepo);
			}
			else if (data.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.Multi_Part)
			{
				vh.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_multipart);
			}
			else if (data.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.Bundle)
			{
				vh.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_bundle);
			}
			else if (data.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.PhysicalGoods)
			{
				vh.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_physicalgoods);
			}
			else
			{
				// Any other type ID falls back to the on-demand icon.
				vh.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_ondemand);
			}

			// Course Status Text
			vh.courseStatusTV.Text = data.ActionButtonTitle;

			// Logs every bind to the console with the activity name and the ActivityTypeInfo
			// string that feeds the credit label.
			Console.WriteLine("* " + data.ActivityName + " - " + data.ActivityTypeInfo);


			// Display credit label for the current activity
			if (AppConfig.DoDisplayCredit)
			{
				vh.courseCreditCustomLabelInBox.Visibility = ViewStates.Visible;
				// ActivityTypeInfo is split on commas and each piece trimmed; for example "2
				// credits, Online" yields the labels "2 credits" and "Online". A null
				// ActivityTypeInfo throws here, but only while credits are displayed.
				string[] parts = data.ActivityTypeInfo.Split(",".ToCharArray());
				vh.courseCreditCustomLabelInBox.LabelStringList = parts.Select(x => x.Trim()).ToList();
			}
			else
			{
				// Gone rather than Invisible, so the label takes no space when credits are turned
				// off.
				vh.courseCreditCustomLabelInBox.Visibility = ViewStates.Gone;
			}

			// Removing before adding keeps exactly one subscription however many rows are bound,
			// because removing a handler that isn't attached does nothing.
			FavoriteButtonClicked -= HandlePartFavoriteClicked;
			FavoriteButtonClicked += HandlePartFavoriteClicked;

			// The manager is looked up by the learning activity ID together with the row's user
			// ID.
			var activityDownloadManager = UserActivityDownloadManager.GetUserActivityDownloadManager(data.LearningActivity.LearningActivityID,
			                                                                                         data.UserID);

			// Subscribe to either show or hide the progress bar
			activityDownloadManager.DownloadProgressUpdated -= HandleActivityDownloadProgressUpdated;
			// As with the favorite handler, the download handlers come off before anything is
			// added back. Delegates for the same method on the same adapter compare equal, so
			// repeated binds of this activity or of a recycled holder can't stack duplicates.
			activityDownloadManager.DownloadCompleted -= HandleActivityDownloadCompleted;
			activityDownloadManager.DownloadFailed -= HandleActivityDownloadFailed;

			// A manager in FullyDownloaded gets no handlers. It shows the downloaded icon and
			// gets no live progress.
			if (activityDownloadManager.DownloadStatus != UserActivityDownloadManager.UserActivityDownloadStatus.FullyDownloaded)
			{
				activityDownloadManager.DownloadProgressUpdated += HandleActivityDownloadProgressUpdated;
				activityDownloadManager.DownloadCompleted += HandleActivityDownloadCompleted;
				activityDownloadManager.DownloadFailed += HandleActivityDownloadFailed;
			}

			// The icon follows the status read at bind time; later changes reach the row through
			// the completed and failed handlers.
			if (activityDownloadManager.DownloadStatus == UserActivityDownloadManager.UserActivityDownloadStatus.FullyDownloaded)
			{
				vh.iconDownloadIV.SetImageDrawable(_drawableDownloadedIcon);
			}
			else
			{
				vh.iconDownloadIV.SetImageDrawable(_drawableNotDownloadedIcon);
			}


			// Course Size / Bundle Text
			if (data.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.Bundle)
			{
				// Bundles show the word Bundle in place of a size and hide the download icon.
				vh.courseSizeTV.Visibility = ViewStates.Gone;
				vh.iconDownloadIV.Visibility = ViewStates.Gone;
				vh.courseBundleTV.Visibility = ViewStates.Visible;

				vh.courseBundleTV.Text = "Bundle";
			}
			else 
			{
				vh.courseSizeTV.Visibility = ViewStates.Visible;
				vh.iconDownloadIV.Visibility = ViewStates.Visible;

				vh.courseBundleTV.Visibility = ViewStates.Gone;

				// If both exams are set, AssessmentExam wins because it is assigned last. With
				// neither set, null is passed to the size calculation.
				Exam activityExam = null;
				if (data.BaseExam != null)
					activityExam = data.BaseExam;
				if (data.AssessmentExam != null)
					activityExam = data.AssessmentExam;
				
				double nKbSize = -1;
				// Downloaded without its streamable assets uses the streaming size; every other
				// combination, including not downloaded, uses the full size.
				if (data.LearningActivity.IsDownloaded && !data.LearningActivity.IsStreamableAssetsDownloaded)
				{
					nKbSize = data.LearningActivity.CalculateStreamingDownloadSizeWithExam(activityExam);
				}
				else
				{
					nKbSize = data.LearningActivity.CalculateFullDownloadSizeWithExam(activityExam);
				}
				
				// Values are shown as megabytes up to 1024 and as gigabytes above it. 2048 gives
				// "2.0" GB, 1024 gives "1024" MB, 512 gives "512" MB and 3.47 gives "3.5" MB.
				// Anything at or below 1, including exactly 1, gets the less-than-one-MB text. The
				// decimal separator follows the current culture.
				if (nKbSize > 1024)
				{
					vh.courseSizeTV.Text = LanguageManager.LocalizedWord.LearningActivitySizeInGB(String.Format("{0:0.0}", (nKbSize / 1024)));
				}
				else if (nKbSize >= 10 && nKbSize <= 1024)
				{
					vh.courseSizeTV.Text = LanguageManager.LocalizedWord.LearningActivitySizeInMB(String.Format("{0:0}", nKbSize));
				}
				else if (nKbSize > 1 && nKbSize < 10)
				{
					vh.courseSizeTV.Text = LanguageManager.LocalizedWord.LearningActivitySizeInMB(String.Format("{0:0.#}", nKbSize));
				}
				else
				{
					vh.courseSizeTV.Text = LanguageManager.LocalizedWord.LearningActivitySizeLessThanOneMB;
				}

			} //end of else that checks for activity bundle to determine size



			// Activity Status and Progress Bar
			if (data.UserLearningActivity != null && data.UserLearningActivity.IsActivityCompleted)
			{
				// Shown only for completed activities: a Failed status picks the failed tag, and
				// any other completed status picks the complete tag.
				vh.courseStatusIV.Visibility = ViewStates.Visible;
				if (data.UserLearningActivity.UserLearningActivityStatusID == Constant.UserLearningActivityStatus.Failed)
				{
					vh.courseStatusIV.SetImageBitmap(_bitmapTagFailedActivity);
				}
				else
				{
					vh.courseStatusIV.SetImageBitmap(_bitmapTagCompleteActivity);
				}
			}
			else 
			{
				// Invisible keeps the tag's space in the layout, unlike Gone.
				vh.courseStatusIV.Visibility = ViewStates.Invisible;
			}

			// Assessment exams use a plain progress bar. ActivityProgress is a fraction, so
			// 0.456 becomes 45 on the bar and "45.6%" in the text.
			if (data.LearningActivity.LearningActivityTypeID == Constant.LearningActivityType.AssessmentExam)
			{
				// Display normal progressbar
				vh.courseProgressPB.Visibility = ViewStates.Visible;

				// Set the progress value and animate
				if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
				{
					// The animated overload needs API 24 (N); older versions set Progress
					// directly. ActivityProgress is nullable, and .Value throws
					// InvalidOperationException when it has no value.
					vh.courseProgressPB.SetProgress((int)(activityProgressData.ActivityProgress.Value * 100), true);
				}
				else
				{
					vh.courseProgressPB.Progress = (int)(activityProgressData.ActivityProgress.Value * 100);
				}

				// The cast requires the bar's progress drawable to be a LayerDrawable with at
				// least three layers. Layers 0, 1 and 2 are then tinted as background, secondary
				// and progress.
				LayerDrawable layerDrawable = (LayerDrawable)vh.courseProgressPB.ProgressDrawable;
				Drawable drawableBackground = layerDrawable.GetDrawable(0);
				Drawable drawableSecondary = layerDrawable.GetDrawable(1);
				Drawable drawableProgress = layerDrawable.GetDrawable(2);

				// Hide the segmented progressbar
				vh.courseSegmentedProgressPB.Visibility = ViewStates.Invisible;

				// Reposition the status text
				RelativeLayout.LayoutParams relativeLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent,
				                                                                                   RelativeLayout.LayoutParams.MatchParent);
				// SetMargins takes pixels, so this is 10 px at any density. The text is pinned to
				// the right edge and placed below the plain bar.
				relativeLayoutParams.SetMargins(0, 0, 10, 0);
				relativeLayoutParams.AddRule(LayoutRules.AlignParentRight);
				relativeLayoutParams.AddRule(LayoutRules.Below, vh.courseProgressPB.Id);
				vh.courseProgressTV.LayoutParameters = relativeLayoutParams;

				// Grade mode tints with the same two colors the segmented bar uses for failed and
				// completed segments. The other mode uses the unfinished-segment color for the
				// background and a separate color for the fill.
				if (activityProgressData.DisplayGradeAsProgress)
				{
					// Set the TextView to illustrate
					vh.courseProgressTV.Text = LanguageManager.LocalizedInstruction.ActivityPartAssessmentProgressGrade(activityProgressData.ActivityProgress.Value.ToString("0.#%").ToString());


					// Change drawable color
					if ((int)Build.VERSION.SdkInt >= 23)
					{
						drawableBackground.SetColorFilter(AndroidUtility.ParseHexStringToColor("#D10000"),PorterDuff.Mode.Src);
						drawableSecondary.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
						drawableProgress.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
					}
					else
					{
						drawableBackground.SetColorFilter(AndroidUtility.ParseHexStringToColor("#D10000"), PorterDuff.Mode.Src);
						drawableSecondary.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
						drawableProgress.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
					}

				}
				else 
				{
					// Set the TextView to illustrate
					vh.courseProgressTV.Text = LanguageManager.LocalizedInstruction.ActivityPartAssessmentProgress(activityProgressData.ActivityProgress.Value.ToString("0.#%").ToString());


					// Change drawable color
					if ((int)Build.VERSION.SdkInt >= 23)
					{
						drawableBackground.SetColorFilter(AndroidUtility.ParseHexStringToColor("#BCD0D0D0"), PorterDuff.Mode.Src);
						drawableSecondary.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
						drawableProgress.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
					}
					else
					{
						drawableBackground.SetColorFilter(AndroidUtility.ParseHexStringToColor("#BCD0D0D0"), PorterDuff.Mode.Src);
						drawableSecondary.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
						drawableProgress.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
					}
				}
			}
			else
			{
				// Non-assessment types use the segmented bar instead. Both bars start hidden, and
				// only a non-empty part list shows the segmented one. With no parts, both bars
				// stay hidden and this bind leaves the progress text as it was.
				vh.courseProgressPB.Visibility = ViewStates.Gone;

				// Hide the segmented progress bar by default
				vh.courseSegmentedProgressPB.Visibility = ViewStates.Gone;

				// Set the Progress Bar. If this only has more than one activity part
				if (activityProgressData.AssociatedActivityPartList.Count() > 0)
				{
					vh.courseSegmentedProgressPB.Visibility = ViewStates.Visible;

					// Reposition the status text
					RelativeLayout.LayoutParams relativeLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent,
					                                                                                   RelativeLayout.LayoutParams.MatchParent);
					// Same placement as the assessment branch, but anchored below the segmented
					// bar.
					relativeLayoutParams.SetMargins(0, 0, 10, 0);
					relativeLayoutParams.AddRule(LayoutRules.AlignParentRight);
					relativeLayoutParams.AddRule(LayoutRules.Below, vh.courseSegmentedProgressPB.Id);
					vh.courseProgressTV.LayoutParameters = relativeLayoutParams;

					// Number of segments
					vh.courseSegmentedProgressPB.SegmentCount = activityProgressData.AssociatedActivityPartList.Count();

					// Number of completed segments
					var completed = activityProgressData.AssociatedActivityPartList.Where(x => x.PartStatus == LearningActivityProgressData.ActivityPartStatus.Completed).Count();

					// Set if we have failed
					if (activityProgressData.AssociatedActivityPartList
						.Where(x => x.PartStatus == LearningActivityProgressData.ActivityPartStatus.Failed).Count() > 0
						&& data.LearningActivity.LearningActivityTypeID != Constant.LearningActivityType.Bundle)
					{
						// Any failed part shows the Failed word, except for bundles. For parts
						// [Completed, Failed, another status], a non-bundle shows Failed, while a
						// bundle gets ActivityPartProgress("1", "3").
						vh.courseProgressTV.Text = LanguageManager.LocalizedWord.Failed;
					}
					else
					{
						vh.courseProgressTV.Text = LanguageManager.LocalizedInstruction.ActivityPartProgress(completed.ToString(),
						                                                                                     activityProgressData.AssociatedActivityPartList.Count().ToString());
					}


					// SegmentCount was just set to the part count, so index i is valid in the part
					// list, and SegmentViewList must hold that many views once the count is set.
					// Each segment is colored failed, completed or neutral by its part's status.
					for (int i = 0; i < vh.courseSegmentedProgressPB.SegmentCount; i++)
					{
						if (activityProgressData.AssociatedActivityPartList[i].PartStatus == LearningActivityProgressData.ActivityPartStatus.Failed)
						{
							vh.courseSegmentedProgressPB.SegmentViewList[i].SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#D10000"));
						}
						else if (activityProgressData.AssociatedActivityPartList[i].PartStatus == LearningActivityProgressData.ActivityPartStatus.Completed)
						{
							vh.courseSegmentedProgressPB.SegmentViewList[i].SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#5DA909"));
						}
						else
						{
							vh.courseSegmentedProgressPB.SegmentViewList[i].SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#BCD0D0D0"));
						}
					}
				}
			}

			// Content-publisher rows hide the progress text. Every other type makes it visible
			// again, which undoes a hide left over on a recycled holder.
			if (data.LearningActivity.LearningActivityTypeID == LearningActivity.LearningActivityType.ContentPublisher)
			{
				vh.courseProgressTV.Visibility = ViewStates.Gone;
			}
			else 
			{
				vh.courseProgressTV.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Event to handle favorites being pressed
		/// </summary>
		public event EventHandler<FavoriteButtonClickedEventArgs> FavoriteButtonClicked;

		/// <summary>
		/// Carries the row view so the handler can resolve the position when the tap happens, as
		/// ItemClickedEventArgs does.
		/// </summary>
		public class FavoriteButtonClickedEventArgs : EventArgs
		{
			public View Holder { get; set; }

			public FavoriteButtonClickedEventArgs(View aHolder) : base()
			{
				this.Holder = aHolder;
			}
		}

		/// <summary>
		/// Handles the favorite button click
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		public void HandlePartFavoriteClicked(object sender, FavoriteButtonClickedEventArgs e)
		{
			// -1 equals RecyclerView.NoPosition, so if no list qualifies below, the method does
			// nothing.
			int indexOfItem = -1;
			if (m_courseListActivity != null)
			{
				// In course-list mode the fragment shows either its main list or its search
				// results, and whichever is visible is asked for the row's position.
				if (m_courseListFragment.CourseActivityRV.Visibility == ViewStates.Visible)
				{
					indexOfItem = m_courseListFragment.CourseActivityRV.GetChildAdapterPosition(e.Holder);
				}
				else if (m_courseListFragment.SearchResultRV.Visibility == ViewStates.Visible)
				{
					indexOfItem = m_courseListFragment.SearchResultRV.GetChildAdapterPosition(e.Holder);
				}
			}
			else if (m_courseCatalogActivity != null)
			{
				// Catalog mode finds its fragment by tag on each call and uses that fragment's
				// search-result list; a missing fragment throws here.
				ActivityCourseCatalogFragment courseCatalogFragment = m_courseCatalogActivity.FragmentManager.FindFragmentByTag<ActivityCourseCatalogFragment>(m_courseCatalogActivity.CourseCatalogFragmentTag);
				indexOfItem = courseCatalogFragment.SearchResultRV.GetChildAdapterPosition(e.Holder);
			}
			else
			{
				// Reached only when neither other host field is set, which means the child-content
				// constructor was used.
				indexOfItem = m_childContentActivity.ChildContentRV.GetChildAdapterPosition(e.Holder);
			}

			// A view the list can't place comes back as NoPosition and is ignored.
			if (indexOfItem != RecyclerView.NoPosition)
			{
				// The index is applied to the first section's list, which holds only if the list
				// that reported it is bound to this adapter. NotifyItemChanged then rebinds that
				// row so the favorite icon updates.
				m_catalogDataSource[0].ActivityDataList[indexOfItem].HandleFavoriteClicked();
				NotifyItemChanged(indexOfItem);
			}
		}

		/// <summary>
		/// Replaces both lists by reference and rebinds every row. Download and favorite
		/// subscriptions are refreshed as the rows bind again.
		/// </summary>
		public void UpdateData(List<ActivitySectionAndListData> aCatalogDataSource, List<LearningActivityProgressData> ActivityProgressDataList)
		{
			Stopwatch watch = new Stopwatch();
			watch.Start();

			m_catalogDataSource = aCatalogDataSource;
			m_activityProgressDataList = ActivityProgressDataList;
			// The notification has to follow both assignments so that ItemCount and the binds read
			// the new lists.
			this.NotifyDataSetChanged();

			Console.WriteLine("* ActivityCourseListView CourseListRVAdapter UpdateData {0}",
			                  watch.Elapsed
			                 );
			watch.Stop();
			watch.Reset();
		}

		/// <summary>
		/// All view work runs inside Utility.InvokeOnMainThread, and the row's position is looked
		/// up at that time rather than when the event was raised.
		/// </summary>
		void HandleActivityDownloadProgressUpdated(object sender, UserActivityDownloadManager.DownloadProgressUpdatedEventArgs e)
		{
			Utility.InvokeOnMainThread(() => {
				// Get index of the data
				ActivitySectionAndListData.ActivityData data = m_catalogDataSource[0].ActivityDataList.Where(x => x.LearningActivityID == e.LearningActivityID).FirstOrDefault();
				// IndexOf gives -1 when the activity isn't in the first section and data is null.
				int indexOfItem = m_catalogDataSource[0].ActivityDataList.IndexOf(data);

				if (m_courseListActivity != null)
				{
					CourseListViewHolderRV vh = null;
					// Uses the same visible-list choice as HandlePartFavoriteClicked; if neither
					// list is visible, vh stays null and nothing changes.
					if (m_courseListFragment.CourseActivityRV.Visibility ==  ViewStates.Visible)
					{
						vh = m_courseListFragment.CourseActivityRV.FindViewHolderForAdapterPosition(indexOfItem) as CourseListViewHolderRV;
					}
					else if (m_courseListFragment.SearchResultRV.Visibility == ViewStates.Visible)
					{
						vh = m_courseListFragment.SearchResultRV.FindViewHolderForAdapterPosition(indexOfItem) as CourseListViewHolderRV;
					}

					// A null holder, such as a row that is off screen, is skipped, and that row
					// shows its state again at its next bind.
					if (vh != null)
					{
						Console.WriteLine(e.DownloadProgress.ToString() + " - " + e.LearningActivityID);

						vh.courseDownloadProgressBar.Visibility = ViewStates.Visible;
						vh.courseDownloadProgressBar.ProgressTextLabel.Text = e.DownloadProgress.ToString("P0");

						// DownloadProgress is a fraction. For 0.379 the P0 label rounds to 38
						// percent, while the cast truncates the bar value to 37.
						int progressValue = (int)(e.DownloadProgress * 100);
						vh.courseDownloadProgressBar.CurrentProgress = progressValue;

					}
				}
				else if (m_courseCatalogActivity != null)
				{
					CourseListViewHolderRV vh = null;
					// Catalog mode again resolves its fragment by tag and only looks in the
					// search-result list.
					ActivityCourseCatalogFragment courseCatalogFragment = m_courseCatalogActivity.FragmentManager.FindFragmentByTag<ActivityCourseCatalogFragment>(m_courseCatalogActivity.CourseCatalogFragmentTag);
					vh = courseCatalogFragment.SearchResultRV.FindViewHolderForAdapterPosition(indexOfItem) as CourseListViewHolderRV;

					if (vh != null)
					{
						Console.WriteLine(e.DownloadProgress.ToString() + " - " + e.LearningActivityID);

						vh.courseDownloadProgressBar.Visibility = ViewStates.Visible;
						vh.courseDownloadProgressBar.ProgressTextLabel.Text = e.DownloadProgress.ToString("P0");

						int progressValue = (int)(e.DownloadProgress * 100);
						vh.courseDownloadProgressBar.CurrentProgress = progressValue;

					}
				}
				else 
				{
					CourseListViewHolderRV vh = null;
					// Child-content mode has a single list to search.
					vh = m_childContentActivity.ChildContentRV.FindViewHolderForAdapterPosition(indexOfItem) as CourseListViewHolderRV;

					if (vh != null)
					{
						Console.WriteLine(e.DownloadProgress.ToString() + " - " + e.LearningActivityID);

						vh.courseDownloadProgressBar.Visibility = ViewStates.Visible;
						vh.courseDownloadProgressBar.ProgressTextLabel.Text = e.DownloadProgress.ToString("P0");

						int progressValue = (int)(e.DownloadProgress * 100);
						vh.courseDownloadProgressBar.CurrentProgress = progressValue;
					}
				}
			});
		}

		/// <summary>
		/// Hides the radial progress and switches the row's icon to the downloaded one, if that row
		/// is currently on screen.
		/// </summary>
		void HandleActivityDownloadCompleted(object sender, UserActivityDownloadManager.DownloadCompletedEventArgs e)
		{
			Utility.InvokeOnMainThread(() => {
				// Get index of the data
				ActivitySectionAndListData.ActivityData data = m_catalogDataSource[0].ActivityDataList.Where(x => x.LearningActivityID == e.LearningActivityID).FirstOrDefault();
				int indexOfItem = m_catalogDataSource[0].ActivityDataList.IndexOf(data);

				if (m_courseListActivity != null)
				{
					CourseListViewHolderRV vh = null;
					if (m_courseListFragment.CourseActivityRV.Visibility == ViewStates.Visible)
					{
						vh = m_courseListFragment.CourseActivityRV.FindViewHolderForAdapterPosition(indexOfItem) as CourseListViewHolderRV;
					}
					else if (m_courseListFragment.SearchResultRV.Visibility == ViewStates.Visible)
					{
						vh = m_courseListFragment.SearchResultRV.FindViewHolderForAdapterPosition(indexOfItem) as CourseListViewHolderRV;
					}

					if (vh != null)
					{
						// Invisible here, while the next bind resets it to Gone.
						vh.courseDownloadProgressBar.Visibility = ViewStates.Invisible;
						vh.iconDownloadIV.SetImageDrawable(_drawableDownloadedIcon);
					}
				}
				else if (m_courseCatalogActivity != null)
				{
					CourseListViewHolderRV vh = null;
					ActivityCourseCatalogFragment courseCatalogFragment = m_courseCatalogActivity.FragmentManager.FindFragmentByTag<ActivityCourseCatalogFragment>(m_courseCatalogActivity.CourseCatalogFragmentTag);
					vh = courseCatalogFragment.SearchResultRV.FindViewHolderForAdapterPosition(indexOfItem) as CourseListViewHolderRV;

					if (vh != null)
					{
						vh.courseDownloadProgressBar.Visibility = ViewStates.Invisible;
						vh.iconDownloadIV.SetImageDrawable(_drawableDownloadedIcon);
					}
				}
				else 
				{
					CourseListViewHolderRV vh = null;
					vh = m_childContentActivity.ChildContentRV.FindViewHolderForAdapterPosition(indexOfItem) as CourseListViewHolderRV;

					if (vh != null)
					{
						vh.courseDownloadProgressBar.Visibility = ViewStates.Invisible;
						vh.iconDownloadIV.SetImageDrawable(_drawableDownloadedIcon);
					}
				}
			});
		}

		/// <summary>
		/// The failure is shown only while the manager waits to restart the download (a cancel leaves
		/// it NotDownloaded). Otherwise the row is left as it is.
		/// </summary>
		void HandleActivityDownloadFailed(object sender, UserActivityDownloadManager.DownloadFailedEventArgs e)
		{
			// The cast expects the event to come from a UserActivityDownloadManager; any other
			// sender throws InvalidCastException. The status is read on the thread that raised the
			// event, before the UI work is queued.
			UserActivityDownloadManager downloadManager = (UserActivityDownloadManager) sender;
			if (downloadManager.DownloadStatus ==  UserActivityDownloadManager.UserActivityDownloadStatus.WaitingToRestart)
			{
				Utility.InvokeOnMainThread(() => {
					// Get index of the data
					ActivitySectionAndListData.ActivityData data = m_catalogDataSource[0].ActivityDataList.Where(x => x.LearningActivityID == e.LearningActivityID).FirstOrDefault();
					int indexOfItem = m_catalogDataSource[0].ActivityDataList.IndexOf(data);

					if (m_courseListActivity != null)
					{
						CourseListViewHolderRV vh = null;
						if (m_courseListFragment.CourseActivityRV.Visibility == ViewStates.Visible)
						{
							vh = m_courseListFragment.CourseActivityRV.FindViewHolderForAdapterPosition(indexOfItem) as CourseListViewHolderRV;
						}
						else if (m_courseListFragment.SearchResultRV.Visibility == ViewStates.Visible)
						{
							vh = m_courseListFragment.SearchResultRV.FindViewHolderForAdapterPosition(indexOfItem) as CourseListViewHolderRV;
						}

						if (vh != null)
						{
							vh.courseDownloadProgressBar.Visibility = ViewStates.Invisible;
							// Resets the row to the not-downloaded icon with the progress hidden,
							// matching what a bind shows for an activity that isn't fully
							// downloaded.
							vh.iconDownloadIV.SetImageDrawable(_drawableNotDownloadedIcon);
						}
					}
					else if (m_courseCatalogActivity != null)
					{
						CourseListViewHolderRV vh = null;
						ActivityCourseCatalogFragment courseCatalogFragment = m_courseCatalogActivity.FragmentManager.FindFragmentByTag<ActivityCourseCatalogFragment>(m_courseCatalogActivity.CourseCatalogFragmentTag);
						vh = courseCatalogFragment.SearchResultRV.FindViewHolderForAdapterPosition(indexOfItem) as CourseListViewHolderRV;

						if (vh != null)
						{
							vh.courseDownloadProgressBar.Visibility = ViewStates.Invisible;
							vh.iconDownloadIV.SetImageDrawable(_drawableNotDownloadedIcon);
						}
					}
					else
					{
						CourseListViewHolderRV vh = null;
						vh = m_childContentActivity.ChildContentRV.FindViewHolderForAdapterPosition(indexOfItem) as CourseListViewHolderRV;

						if (vh != null)
						{
							vh.courseDownloadProgressBar.Visibility = ViewStates.Invisible;
							vh.iconDownloadIV.SetImageDrawable(_drawableNotDownloadedIcon);
						}
					}
				});
			}
		}
	}
}
