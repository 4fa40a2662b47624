/*
 * Binds a ListView of learning activities, taking every row from the first section of the catalog
 * data and matching each row to its progress entry by learning activity ID. GetView inflates or
 * reuses a CatalogCourseCell view, refreshes the shared cloud-download drawables, builds a holder
 * of the cell's child views and hands it to updateView, which fills cover, favorite, type icon,
 * labels, size, completion tag and progress. Tapping the favorite icon raises
 * FavoriteButtonClicked. updateView subscribes the adapter's own handler, which toggles the
 * favorite and rebinds the same holder. UpdateData swaps both lists and asks the list to redraw.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

using Android.Content.Res;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.OS;

using MelviTec.BusinessModel;
using MelviTec.InterfaceModel;

using Android;
using Android.App;

namespace MelviTec.DroidCore
{
	/// <summary>
	/// 各課程 ListView 顯示列表的 Adapter
	/// </summary>
	public class CourseListAdapter : BaseAdapter
	{
		/// <summary>
		/// Each constructor sets exactly one of these three activity fields. GetView checks them in
		/// this order to choose the inflater and resources.
		/// </summary>
		private ActivityCourseListView m_courseListActivity;
		private ActivityCourseCatalogView m_courseCatalogActivity;
		private ActivityChildContentListView m_childContentActivity;

		/// <summary>
		/// Searched by learning activity ID in updateView, so the order of this list does not
		/// matter.
		/// </summary>
		private List<LearningActivityProgressData> m_activityProgressDataList;
		private List<ActivitySectionAndListData> m_catalogDataSource;

		/// <summary>
		/// Shared by all rows. GetView reloads and tints both drawables before every bind, so
		/// updateView depends on GetView having run at least once.
		/// </summary>
		private Android.Graphics.Drawables.Drawable _drawableNotDownloadedIcon;
		private Android.Graphics.Drawables.Drawable _drawableDownloadedIcon;

		/// <summary>
		/// 每一個 Cell 中會顯示的物件 ViewHolder，為特定 class 以避免重複建立
		/// </summary>
		public class CourseListViewHolder : Java.Lang.Object
		{
			/// <summary>
			/// Each property holds a child view of a CatalogCourseCell, looked up by resource ID in
			/// GetView.
			/// </summary>
			public ImageView courseCoverIV { get; set; }
			public CustomRadialProgressView courseDownloadProgressBar { get; set; }
			public ImageView courseStatusIV { get; set; }
			public TextView courseSizeTV { get; set; }
			public ImageView iconDownloadIV { get; set; }
			public TextView courseBundleTV { get; set; }
			public TextView courseTitleTV { get; set; }
			public ProgressBar courseProgressPB { get; set; }
			public CustomSegmentedProgressBar courseSegmentedProgressPB { get; set; }
			public TextView courseProgressTV { get; set; }
			public CustomListLabelInBox courseCreditCustomLabelInBox { get; set; }
			public TextView courseStatusTV { get; set; }
			public ImageView courseIconIV { get; set; }
			public ImageView courseFavoriteIconIV { get; set; }
		}

		/// <summary>
		/// Carries the row index read from the favorite icon's tag, and the holder whose views
		/// should be rebound after the favorite changes.
		/// </summary>
		public class FavoriteButtonClickedEventArgs : EventArgs
		{
			public int Position { get; set; }
			public CourseListViewHolder Holder { get; set; }

			public FavoriteButtonClickedEventArgs(int aPosition, CourseListViewHolder aHolder)
			{
				Position = aPosition;
				Holder = aHolder;
			}
		}

		/// <summary>
		/// The adapter subscribes HandlePartFavoriteClicked to this event itself. Other subscribers
		/// run alongside it, in the order they were added.
		/// </summary>
		public event EventHandler<FavoriteButtonClickedEventArgs> FavoriteButtonClicked;

		/// <summary>
		/// The catalog and child-content constructors below differ only in which activity field
		/// they fill. The data lists are stored as given, not copied.
		/// </summary>
		public CourseListAdapter(ActivityCourseListView activity, List<ActivitySectionAndListData> aCatalogDataSource, List<LearningActivityProgressData> ActivityProgressDataList)
		{
			m_courseListActivity = activity;
			m_catalogDataSource = aCatalogDataSource;
			m_activityProgressDataList = ActivityProgressDataList;
		}

		public CourseListAdapter(ActivityCourseCatalogView activity, List<ActivitySectionAndListData> aCatalogDataSource, List<LearningActivityProgressData> ActivityProgressDataList)
		{
			m_courseCatalogActivity = activity;
			m_catalogDataSource = aCatalogDataSource;
			m_activityProgressDataList = ActivityProgressDataList;
		}

		public CourseListAdapter(ActivityChildContentListView activity, List<ActivitySectionAndListData> aChildContentDataSource, List<LearningActivityProgressData> ActivityProgressDataList)
		{
			m_childContentActivity = activity;
			m_catalogDataSource = aChildContentDataSource;
			m_activityProgressDataList = ActivityProgressDataList;
		}

		/// <summary>
		/// 有多少個 Cell
		/// </summary>
		public override int Count
		{
			// Counts only the first section's activity list. An empty section list makes [0] throw
			// ArgumentOutOfRangeException.
			get
			{
				return m_catalogDataSource[0].ActivityDataList.Count;
			}
		}

		/// <summary>
		/// Always returns null. Callers should use Item(position) to get the typed activity data.
		/// </summary>
		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		/// <summary>
		/// The row ID is just the row index, so IDs do not stay with an activity if the list is
		/// reordered.
		/// </summary>
		public override long GetItemId(int position)
		{
			return position;
		}

		/// <summary>
		/// Same indexing as Count: position must be within the first section's ActivityDataList.
		/// </summary>
		public ActivitySectionAndListData.ActivityData Item(int position)
		{
			return m_catalogDataSource[0].ActivityDataList[position];
		}

		/// <summary>
		/// A recycled convertView is reused as is. A new holder is still built on every call by
		/// looking up the child views again.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view;
			// The first non-null activity supplies the inflater and the drawable resources. If
			// neither of the first two is set, the child-content activity is used.
			if(m_courseListActivity != null)
			{
				view = convertView ?? m_courseListActivity.LayoutInflater.Inflate(Resource.Layout.CatalogCourseCell, parent, false);
				_drawableNotDownloadedIcon = m_courseListActivity.Resources.GetDrawable(Resource.Drawable.icon_cloud_download);
				_drawableDownloadedIcon = m_courseListActivity.Resources.GetDrawable(Resource.Drawable.icon_cloud_download_done);
			}
			else if(m_courseCatalogActivity != null)
			{
				view = convertView ?? m_courseCatalogActivity.LayoutInflater.Inflate(Resource.Layout.CatalogCourseCell, parent, false);
				_drawableNotDownloadedIcon = m_courseCatalogActivity.Resources.GetDrawable(Resource.Drawable.icon_cloud_download);
				_drawableDownloadedIcon = m_courseCatalogActivity.Resources.GetDrawable(Resource.Drawable.icon_cloud_download_done);
			}
			else
			{
				view = convertView ?? m_childContentActivity.LayoutInflater.Inflate(Resource.Layout.CatalogCourseCell, parent, false);
				_drawableNotDownloadedIcon = m_childContentActivity.Resources.GetDrawable(Resource.Drawable.icon_cloud_download);
				_drawableDownloadedIcon = m_childContentActivity.Resources.GetDrawable(Resource.Drawable.icon_cloud_download_done);
			}

			// SrcIn keeps each icon's shape and replaces its colour with the parsed one. Because
			// the same instances are shared, the tint applies to every row that shows them.
			_drawableNotDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), PorterDuff.Mode.SrcIn);
			_drawableDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), PorterDuff.Mode.SrcIn);

			// This holder is not stored on the view. The click handler below captures the holder
			// created when the cell was first inflated.
			CourseListViewHolder _holder = new CourseListViewHolder();
			_holder.courseCoverIV = view.FindViewById<ImageView>(Resource.Id.course_cover_iv);
			_holder.courseDownloadProgressBar = view.FindViewById<CustomRadialProgressView>(Resource.Id.course_progress_download);
			_holder.courseStatusIV = view.FindViewById<ImageView>(Resource.Id.course_status_iv);
			_holder.courseSizeTV = view.FindViewById<TextView>(Resource.Id.course_size_tv);
			_holder.iconDownloadIV = view.FindViewById<ImageView>(Resource.Id.icon_download_iv);
			_holder.courseBundleTV = view.FindViewById<TextView>(Resource.Id.course_bundle_tv);
			_holder.courseTitleTV = view.FindViewById<TextView>(Resource.Id.course_title_tv);
			_holder.courseProgressPB = view.FindViewById<ProgressBar>(Resource.Id.course_progressbar);
			_holder.courseSegmentedProgressPB = view.FindViewById<CustomSegmentedProgressBar>(Resource.Id.course_segmentedprogressbar);
			_holder.courseProgressTV = view.FindViewById<TextView>(Resource.Id.course_progress_tv);
			_holder.courseCreditCustomLabelInBox = view.FindViewById<CustomListLabelInBox>(Resource.Id.course_credit_custom_label_in_box);
			_holder.courseStatusTV = view.FindViewById<TextView>(Resource.Id.course_status_tv);
			_holder.courseIconIV = view.FindViewById<ImageView>(Resource.Id.icon_course_iv);
			_holder.courseFavoriteIconIV = view.FindViewById<ImageView>(Resource.Id.favorite_course_iv);
			// The tag is overwritten on every bind, so a recycled icon always carries its current
			// row index.
			_holder.courseFavoriteIconIV.SetTag(Resource.Id.favorite_course_iv, position);
			// The click handler is attached only for freshly inflated cells. Recycled cells keep
			// their original handler, so it is never added twice.
			if(convertView == null)
			_holder.courseFavoriteIconIV.Click += (object sender, EventArgs e) =>
			{
				if(FavoriteButtonClicked != null)
				{
					// The position is read from the icon's tag, so the event reports the row as it
					// was last bound.
					FavoriteButtonClickedEventArgs args = new FavoriteButtonClickedEventArgs((int)((View)sender).GetTag(Resource.Id.favorite_course_iv), _holder);
					FavoriteButtonClicked(this, args);
				}
			};

			// The row's data comes from the first section, matching Count and Item.
			ActivitySectionAndListData.ActivityData data = m_catalogDataSource[0].ActivityDataList[position];
			// Stores the activity ID on the row view itself, which is separate from the keyed tag
			// on the favorite icon.
			view.Tag = data.LearningActivityID;
			// update layout
			updateView(position, data, _holder);

			return view;
		}

		/// <summary>
		/// Called from GetView and again after a favorite toggle. It overwrites visibility, text
		/// and images on every path, so recycled cells show no state left over from an earlier row.
		/// </summary>
		public void updateView(int position, ActivitySectionAndListData.ActivityData data, CourseListViewHolder holder)
		{
			// Takes the first progress entry with a matching activity ID, or null if there is
			// none. The progress sections below read progressData without a null check.
			LearningActivityProgressData progressData = m_activityProgressDataList.Where(x => x.AssociatedLearningActivity.LearningActivityID == data.LearningActivityID).FirstOrDefault();

			// sizeOption only feeds the sample-size calculation. sizeOption2 does the real decode
			// with the chosen InSampleSize.
			BitmapFactory.Options sizeOption = new BitmapFactory.Options();
			// InJustDecodeBounds = true 設定只會讀取邊界值，所以只會有寬和高，沒有圖片
			sizeOption.InJustDecodeBounds = true;
			BitmapFactory.Options sizeOption2 = new BitmapFactory.Options();
			sizeOption2.InJustDecodeBounds = false;

			Bitmap bitmap = null;

			//90,90
			int targetCoverImageWidth = AndroidUtility.ConvertDpToPixels(Application.Context, 90);
			// Targets are dp converted to device pixels: 90 for the cover, 45 for the status tag,
			// and 20 for the icon, label and download sizes.
			int targetCoverImageHeight = AndroidUtility.ConvertDpToPixels(Application.Context, 90);
			int targetImageWidth = AndroidUtility.ConvertDpToPixels(Application.Context, 45);
			int targetImageHeight = AndroidUtility.ConvertDpToPixels(Application.Context, 45);
			int targetIconImageWidth = AndroidUtility.ConvertDpToPixels(Application.Context, 20);
			int targetIconImageHeight = AndroidUtility.ConvertDpToPixels(Application.Context, 20);
			int targetLabelInBoxImageWidth = AndroidUtility.ConvertDpToPixels(Application.Context, 20);
			int targetLabelInBoxImageHeight = AndroidUtility.ConvertDpToPixels(Application.Context, 20);
			int targetDownloadImageWidth = AndroidUtility.ConvertDpToPixels(Application.Context, 20);
			int targetDownloadImageHeight = AndroidUtility.ConvertDpToPixels(Application.Context, 20);

			holder.courseTitleTV.Text = data.ActivityName;

			// Three cover cases. A path whose file exists is decoded at cover size. A path whose
			// file is missing starts a cover download and shows the default thumbnail meanwhile.
			// No path at all shows the default thumbnail.
			if (!string.IsNullOrEmpty(data.CoverImageFilePath))
			{
				string absoluteFilePath = FileUtility.GetAbsoluteFilePath(data.CoverImageFilePath);
				if(File.Exists(absoluteFilePath))
				{
					bitmap = AndroidUtility.GenerateResizedImage(absoluteFilePath, targetCoverImageWidth, targetCoverImageHeight);
					holder.courseCoverIV.SetImageBitmap(bitmap);
				}
				else
				{
					// While the download runs, the default image is shown. The real cover appears
					// only after a later rebind finds the file.
					ActivityAssetDownloadManager.StartCoverDownload(data.LearningActivity, true);
					sizeOption2.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(sizeOption, targetCoverImageWidth, targetCoverImageHeight);
					bitmap = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.defaultactivitycover_thumbnail, sizeOption2);
					holder.courseCoverIV.SetImageBitmap(bitmap);
				}
			}
			else
			{
				// This is the same default-thumbnail decode as the missing-file branch above.
				sizeOption2.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(sizeOption, targetCoverImageWidth, targetCoverImageHeight);
				bitmap = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.defaultactivitycover_thumbnail, sizeOption2);
				holder.courseCoverIV.SetImageBitmap(bitmap);
			}

			// The icon reflects the stored flag. HandlePartFavoriteClicked flips the flag first
			// and then rebinds, so the new icon shows immediately.
			if(data.IsFavoriteCourse)
			{
				holder.courseFavoriteIconIV.SetImageResource(Resource.Drawable.icon_favorite);
			}
			else
			{
				holder.courseFavoriteIconIV.SetImageResource(Resource.Drawable.icon_favorite_border);
			}

			// The type ID selects the icon. Types 1, 2, 3, 4, 8 and 9 each have their own
			// drawable. Any other ID, 6 included, falls back to the same icon as type 1.
			if (data.LearningActivity.LearningActivityTypeID == 1)
			{
				holder.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_ondemand);
			}
			else if (data.LearningActivity.LearningActivityTypeID == 2)
			{
				holder.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_livecourse_futurerelease);
			}
			else if (data.LearningActivity.LearningActivityTypeID == 3)
			{
				holder.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_documentRepo);
			}
			else if(data.LearningActivity.LearningActivityTypeID == 4)
			{
				holder.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_multipart);
			}
			else if(data.LearningActivity.LearningActivityTypeID == 8)
			{
				holder.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_bundle);
			}
			else if(data.LearningActivity.LearningActivityTypeID == 9)
			{
				holder.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_physicalgoods);
			}
			else
			{
				holder.courseIconIV.SetImageResource(Resource.Drawable.icon_activitytype_ondemand);
			}

			holder.courseStatusTV.Text = data.ActionButtonTitle;
			// Splits the info text on commas and trims each part; for example "A, B" becomes the
			// labels "A" and "B". An empty string gives one empty label.
			string[] infoStrings = data.ActivityTypeInfo.Split(",".ToCharArray());
			holder.courseCreditCustomLabelInBox.LabelStringList = infoStrings.Select(x => x.Trim()).ToList<string>();

			// Removing before adding keeps exactly one subscription of the handler, even though
			// this runs once per bind. Removing a delegate that is not attached does nothing.
			FavoriteButtonClicked -= HandlePartFavoriteClicked;
			FavoriteButtonClicked += HandlePartFavoriteClicked;

			// 如果是Bundle的活動顯示Bundle，不要顯示Size
			UserActivityDownloadManager fm = UserActivityDownloadManager.GetUserActivityDownloadManager(data.LearningActivity.LearningActivityID, data.UserID);
			// The cloud icon is set for every row, but type 8 rows hide it just below.
			if(fm.DownloadStatus == UserActivityDownloadManager.UserActivityDownloadStatus.DownloadOK)
			{
				holder.iconDownloadIV.SetImageDrawable(_drawableDownloadedIcon);
			}
			else
			{
				holder.iconDownloadIV.SetImageDrawable(_drawableNotDownloadedIcon);
			}

			// Type 8 rows show the fixed "Bundle" text in place of the size and download icon. All
			// other rows show the size and hide the bundle text.
			if (data.LearningActivity.LearningActivityTypeID == 8)
			{
				holder.courseSizeTV.Visibility = ViewStates.Invisible;
				holder.iconDownloadIV.Visibility = ViewStates.Invisible;
				holder.courseBundleTV.Visibility = ViewStates.Visible;
				holder.courseBundleTV.Text = "Bundle";
			}
			else
			{
				holder.courseSizeTV.Visibility = ViewStates.Visible;
				holder.iconDownloadIV.Visibility = ViewStates.Visible;
				holder.courseBundleTV.Visibility = ViewStates.Invisible;

				Exam selectedExam = null;
				// The base exam takes priority over the assessment exam. If neither is set, null
				// is passed to the size calculation.
				if(data.BaseExam != null)
				{
					selectedExam = data.BaseExam;
				}
				else if(data.AssessmentExam != null)
				{
					selectedExam = data.AssessmentExam;
				}

				double activitySize = -1;

				// A downloaded activity whose streamable assets are not downloaded uses the
				// streaming size. Every other case uses the full download size.
				if(data.LearningActivity.IsDownloaded == true && data.LearningActivity.IsStreamableAssetsDownloaded == false)
				{
					activitySize = data.LearningActivity.CalculateStreamingDownloadSizeWithExam(selectedExam);
				}
				else
				{
					activitySize = data.LearningActivity.CalculateFullDownloadSizeWithExam(selectedExam);
				}

				// The size is read as MB. For example, 2048 is shown as "2.0" in the GB text, 512
				// as "512" MB, and 3.5 as "3.5" MB. Values of 1 or less, including the initial -1,
				// use the less-than-one-MB text.
				if(activitySize > 1024)
				{
					holder.courseSizeTV.Text = LanguageManager.LocalizedWord.LearningActivitySizeInGB(string.Format("{0:0.0}", activitySize / 1024));
				}
				else if(activitySize >= 10 && activitySize <= 1024)
				{
					holder.courseSizeTV.Text = LanguageManager.LocalizedWord.LearningActivitySizeInMB(string.Format("{0:0}", activitySize));
				}
				else if(activitySize > 1 && activitySize < 10)
				{
					holder.courseSizeTV.Text = LanguageManager.LocalizedWord.LearningActivitySizeInMB(string.Format("{0:0.#}", activitySize));
				}
				else
				{
					holder.courseSizeTV.Text = LanguageManager.LocalizedWord.LearningActivitySizeLessThanOneMB;
				}
			}
			// 設置活動是否通過
			if(data.UserLearningActivity != null)
			{
				// The status tag shows only when user activity data exists and the activity is
				// completed. Status ID 4 shows the failed tag, and any other completed status
				// shows the complete tag.
				if (data.UserLearningActivity.IsActivityCompleted == true)
				{
					holder.courseStatusIV.Visibility = ViewStates.Visible;
					if (data.UserLearningActivity.UserLearningActivityStatusID == 4)
					{
						sizeOption2.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(sizeOption, targetImageWidth, targetImageHeight);

						bitmap = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.icon_tag_failed, sizeOption2);
						holder.courseStatusIV.SetImageBitmap(bitmap);
					}
					else
					{
						sizeOption2.InSampleSize = AndroidUtility.BitmapUtility.CalculateInSampleSize(sizeOption, targetImageWidth, targetImageHeight);

						bitmap = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.icon_tag_complete, sizeOption2);
						holder.courseStatusIV.SetImageBitmap(bitmap);
					}
				}
				else
				{
					holder.courseStatusIV.Visibility = ViewStates.Invisible;
				}
			}
			else
			{
				holder.courseStatusIV.Visibility = ViewStates.Invisible;
			}

			// Progress
			if(data.LearningActivity.LearningActivityTypeID == 6)
			{
				// Type 6 rows use the single progress bar and hide the segmented one. The bar
				// value is the progress fraction times 100, truncated; for example 0.456 becomes
				// 45.
				holder.courseProgressPB.Visibility = ViewStates.Visible;

				if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
				{
					// The two-argument SetProgress with animation exists only from API 24. Older
					// versions set Progress without animation.
					holder.courseProgressPB.SetProgress((int)(progressData.ActivityProgress * 100), true);
				}
				else
				{
					holder.courseProgressPB.Progress = (int)(progressData.ActivityProgress * 100);
				}

				// The progress drawable must be a LayerDrawable with at least three layers,
				// otherwise the cast or GetDrawable fails. Layers 0, 1 and 2 are tinted separately
				// below.
				LayerDrawable layerDrawable = (LayerDrawable)holder.courseProgressPB.ProgressDrawable;
				Android.Graphics.Drawables.Drawable progressbarBackgroundDrawable = layerDrawable.GetDrawable(0);
				Android.Graphics.Drawables.Drawable progressbarFailedDrawable = layerDrawable.GetDrawable(1);
				Android.Graphics.Drawables.Drawable progressbarPassDrawable = layerDrawable.GetDrawable(2);

				holder.courseSegmentedProgressPB.Visibility = ViewStates.Gone;

				// Puts the progress text at the parent's right edge, below the bar, with a
				// 10-pixel right margin. LayoutParams margins are in pixels.
				RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
				layoutParams.SetMargins(0, 0, 10, 0);
				layoutParams.AddRule(LayoutRules.AlignParentRight);
				layoutParams.AddRule(LayoutRules.Below, holder.courseProgressPB.Id);
				holder.courseProgressTV.LayoutParameters = layoutParams;

				// 微學習課程的課程完成度文字需要不同
				if(progressData.DisplayGradeAsProgress)
				{
					// ActivityProgress must have a value, or .Value throws. The "0.#%" format
					// shows 0.456 as "45.6%".
					holder.courseProgressTV.Text = LanguageManager.LocalizedInstruction.ActivityPartAssessmentProgressGrade(progressData.ActivityProgress.Value.ToString("0.#%"));

					// Both API branches apply the same three colours, with PorterDuff Src mode.
					if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
					{
						progressbarBackgroundDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#D10000"), PorterDuff.Mode.Src);
						progressbarFailedDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
						progressbarPassDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
					}
					else
					{
						if (layerDrawable is LayerDrawable)
						{
							progressbarBackgroundDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#D10000"), PorterDuff.Mode.Src);
							progressbarFailedDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
							progressbarPassDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
						}
					}
				}
				else
				{
					holder.courseProgressTV.Text = LanguageManager.LocalizedInstruction.ActivityPartAssessmentProgress(progressData.ActivityProgress.Value.ToString("0.#%"));
					if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
					{
						progressbarBackgroundDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#BCD0D0D0"), PorterDuff.Mode.Src);
						progressbarFailedDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
						progressbarPassDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
					}
					else
					{
						if (layerDrawable is LayerDrawable)
						{
							progressbarBackgroundDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#BCD0D0D0"), PorterDuff.Mode.Src);
							progressbarFailedDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
							progressbarPassDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
						}
					}
				}
			}
			else
			{
				// Non-type-6 rows first hide both bars. Only rows with at least one part then show
				// the segmented bar.
				holder.courseProgressPB.Visibility = ViewStates.Gone;
				holder.courseSegmentedProgressPB.Visibility = ViewStates.Gone;

				// Rows without parts leave both bars hidden and clear the progress text.
				if (progressData.AssociatedActivityPartList.Count() > 0)
				{
					// The progress text is placed below the segmented bar, using the same
					// right-aligned layout as the single bar above.
					holder.courseSegmentedProgressPB.Visibility = ViewStates.Visible;
					RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
					layoutParams.SetMargins(0, 0, 10, 0);
					layoutParams.AddRule(LayoutRules.AlignParentRight);
					layoutParams.AddRule(LayoutRules.Below, holder.courseSegmentedProgressPB.Id);
					holder.courseProgressTV.LayoutParameters = layoutParams;

					// One segment per part. The loop below assumes SegmentViewList has at least
					// SegmentCount views. For example, parts Passed, Failed and not yet taken give
					// 3 segments, with 1 taken and 1 failed.
					holder.courseSegmentedProgressPB.SegmentCount = progressData.AssociatedActivityPartList.Count();
					int partTakenCount = progressData.AssociatedActivityPartList.Where(x => x.PartStatus == LearningActivityProgressData.ActivityPartStatus.Passed).Count();
					int partFailedCount = progressData.AssociatedActivityPartList.Where(x => x.PartStatus == LearningActivityProgressData.ActivityPartStatus.Failed).Count();

					// 如果此活動為MultiPart活動，且在受測時有失敗情別
					if(partFailedCount > 0 && data.LearningActivity.LearningActivityTypeID != 8)
					{
						// Any failed part replaces the count text with the failed word, except for
						// type 8. For type 8 the text stays as taken-of-total; in the example
						// above that is 1 of 3.
						holder.courseProgressTV.Text = LanguageManager.LocalizedWord.Failed;
					}
					else
					{
						holder.courseProgressTV.Text = LanguageManager.LocalizedInstruction.ActivityPartProgress(partTakenCount.ToString(), progressData.AssociatedActivityPartList.Count().ToString());
					}

					// Each segment's colour follows its part's status: one colour for failed, one
					// for passed, and a third for any other status.
					for (int i = 0; i < holder.courseSegmentedProgressPB.SegmentCount; i++)
					{
						if(progressData.AssociatedActivityPartList[i].PartStatus == LearningActivityProgressData.ActivityPartStatus.Failed)
						{
							((View)holder.courseSegmentedProgressPB.SegmentViewList[i]).SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#D10000"));
						}
						else if(progressData.AssociatedActivityPartList[i].PartStatus == LearningActivityProgressData.ActivityPartStatus.Passed)
						{
							((View)holder.courseSegmentedProgressPB.SegmentViewList[i]).SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#5DA909"));
						}
						else
						{
							((View)holder.courseSegmentedProgressPB.SegmentViewList[i]).SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#BCD0D0D0"));
						}
					}
				}
				else
				{
					// The empty string clears text left over from a recycled cell that once showed
					// part progress.
					holder.courseProgressTV.Text = "";
				}
			}
		}

		/// <summary>
		/// Flips the favorite on the data at the event's row index, then rebinds the holder carried
		/// by the event. The index must still be valid in the current first section.
		/// </summary>
		public void HandlePartFavoriteClicked(object sender, FavoriteButtonClickedEventArgs e)
		{
			m_catalogDataSource[0].ActivityDataList[e.Position].HandleFavoriteClicked();
			ActivitySectionAndListData.ActivityData data = m_catalogDataSource[0].ActivityDataList[e.Position];
			updateView(e.Position, data, e.Holder);
		}

		/// <summary>
		/// Replaces both lists without copying them. NotifyDataSetChanged makes the ListView ask
		/// for Count again and rebind the visible rows through GetView.
		/// </summary>
		public void UpdateData(List<ActivitySectionAndListData> aCatalogDataSource, List<LearningActivityProgressData> ActivityProgressDataList)
		{
			m_catalogDataSource = aCatalogDataSource;
			m_activityProgressDataList = ActivityProgressDataList;
			NotifyDataSetChanged();
		}
	}
}
