/*
 * Shows an exam question's image answer options in rows of one or two image tiles, turns taps into
 * answer selections, and opens a zoomed image view. Each DualColumnImageAnswerOption row holds one
 * or two ImageAnswerOption tiles and raises ImageItemSelected or ImageZoomSelected, saying which
 * column was tapped. The outer handlers turn the row's position in m_answerOptionAnswerLayoutList
 * and that column into an index into UserAnswerOptionList. PopulateTextAndImage fills the same
 * rows in the same pairing, left tile at 2*i and right at 2*i+1, so the row list must match those
 * pairs. ImageAnswerOption turns display and answer states into background colours and tinted
 * icons.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using AuditApp.Android;

using Newtonsoft.Json;

using MelviTec.BusinessModel;
using MelviTec.Portable;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
	public partial class ExamQuestionDetailFragment : Fragment
	{
		private partial class DualColumnQuestionImageAnswerOptionView : LinearLayout
		{
			#region Events

			/// <summary>
			/// Handles a tap on a tile's body. The option index is the row's list position times
			/// two, plus one for the right column: the tapped right tile of row 2 gives 2*2+1 = 5.
			/// For question type 8 only the tapped tile flips, so several tiles can stay selected.
			/// Any other type selects the tapped tile and clears every other tile in every row.
			/// AnswerOptionSelected is then raised with the option at that index, even when a type
			/// 8 tap has just deselected it.
			/// </summary>
			private void HandleImageAnswerOptionViewClicked(object sender, EventArgs e)
			{
				// A view-only question returns here, before any tile state changes or any event is
				// raised.
				if (m_questionDetailItem.AnswerStatus == ExamQuestionDetailViewModel.ExamQuestionDetailItem.QuestionAnswerStatus.Viewonly)
				{
					return;
				}

				DualColumnImageAnswerOption selectedOption = sender as DualColumnImageAnswerOption;
				DualColumnImageAnswerOption.ImageItemSelectedEventArgs selectedImage = e as DualColumnImageAnswerOption.ImageItemSelectedEventArgs;
				int answerOptionIndex;

				// The row's constructor sends (true, false) for the left tile and (false, true)
				// for the right, so checking only the right flag tells the two apart.
				if (selectedImage.RightColumnIsSelected)
				{
					answerOptionIndex = (m_answerOptionAnswerLayoutList.IndexOf(selectedOption) * 2) + 1;
				}
				else
				{
					answerOptionIndex = m_answerOptionAnswerLayoutList.IndexOf(selectedOption) * 2;
				}

				if (m_questionDetailItem.Question.QuestionTypeID == 8)
				{
					// Only the tapped row is touched in this branch. Tiles in other rows keep
					// their state, which is what allows multiple selection.
					foreach (DualColumnImageAnswerOption answerLayout in m_answerOptionAnswerLayoutList)
					{
						if (answerLayout == selectedOption)
						{
							if (selectedImage.RightColumnIsSelected)
							{
								if (answerLayout.RightColumnImage.Selected)
								{
									answerLayout.RightColumnImage.Selected = false;
									answerLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;
								}
								else
								{
									answerLayout.RightColumnImage.Selected = true;
									answerLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.Selected;
								}
							}
							else
							{
								if (answerLayout.LeftColumnImage.Selected)
								{
									answerLayout.LeftColumnImage.Selected = false;
									answerLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;
								}
								else
								{
									answerLayout.LeftColumnImage.Selected = true;
									answerLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.Selected;
								}
							}
						}
					}
				}
				else
				{
					// In single-choice mode the loop visits every row, so exactly one tile is left
					// selected.
					foreach (DualColumnImageAnswerOption answerLayout in m_answerOptionAnswerLayoutList)
					{
						if (answerLayout == selectedOption)
						{
							if (selectedImage.RightColumnIsSelected)
							{
								answerLayout.RightColumnImage.Selected = true;
								answerLayout.LeftColumnImage.Selected = false;

								answerLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.Selected;
								answerLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;
							}
							else
							{
								answerLayout.LeftColumnImage.Selected = true;
								answerLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.Selected;

								// A single-column row has no right tile, because its right field
								// is never assigned. IsDualColumn guards each use of it.
								if (answerLayout.IsDualColumn)
								{
									answerLayout.RightColumnImage.Selected = false;
									answerLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;
								}
							}
						}
						else
						{
							answerLayout.LeftColumnImage.Selected = false;
							answerLayout.LeftColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;

							if (answerLayout.IsDualColumn)
							{
								answerLayout.RightColumnImage.Selected = false;
								answerLayout.RightColumnImage.DisplayState = ImageAnswerOption.AnswerOptionDisplayState.NotSelected;
							}
						}
					}
				}

				// The event is raised only when there is at least one subscriber.
				if (AnswerOptionSelected != null)
				{
					AnswerOptionSelected(this, new AnswerOptionSelectedEventArgs(m_questionDetailItem.UserAnswerOptionList[answerOptionIndex]));
				}
			}

			/// <summary>
			/// Opens the image modal for a tapped zoom icon. It uses the same row*2 (+1 for right)
			/// index as the selection handler, and it has no view-only check, so zooming still
			/// works on a view-only question. The pair list follows UserAnswerOptionList order,
			/// which is why that index points at the tapped image. Each pair holds an image path
			/// and a caption of "Option " plus the option letter.
			/// </summary>
			private void HandleZoomImageAnswerOptionViewClicked(object sender, EventArgs e)
			{
				DualColumnImageAnswerOption selectedOption = sender as DualColumnImageAnswerOption;
				DualColumnImageAnswerOption.ImageItemSelectedEventArgs selectedImage = e as DualColumnImageAnswerOption.ImageItemSelectedEventArgs;
				int answerOptionIndex;

				if (selectedImage.RightColumnIsSelected)
				{
					answerOptionIndex = (m_answerOptionAnswerLayoutList.IndexOf(selectedOption) * 2) + 1;
				}
				else
				{
					answerOptionIndex = m_answerOptionAnswerLayoutList.IndexOf(selectedOption) * 2;
				}

				List<KeyValuePair<String, String>> imagePathAnswerOptionPairList = m_questionDetailItem.UserAnswerOptionList.Select(x => new KeyValuePair<String, String>(x.ImageFilePath, "Option " + x.AnswerOptionLetter)).ToList();

				ImageModalViewModel _currentViewModel = new ImageModalViewModel(answerOptionIndex, imagePathAnswerOptionPairList);

				// The activity starts on the main thread. The view model is stored on
				// AndroidStateActivity.Instance before StartActivity is called.
				Utility.InvokeOnMainThread(() =>
				{
					Intent intent = new Intent(AppDelegateBase.CurrentActivity, typeof(ImageModalView));
					AndroidStateActivity.Instance.ImageModalViewModel = _currentViewModel;
					AppDelegateBase.CurrentActivity.StartActivity(intent);
				});
			}

			#endregion

			#region Public Methods

			/// <summary>
			/// Fills every row with label text and a scaled bitmap. The row count is the option
			/// count divided by two, rounded up: 5 options give 2.5, which rounds to 3 rows. Row 2
			/// then shows option 4 on the left and has no right tile if it was built single-column.
			/// The row list needs at least that many entries. ElementAtOrDefault returns null past
			/// the end of the list, and the result is used straight away.
			/// </summary>
			public void PopulateTextAndImage()
			{
				for (int i = 0; i < Math.Ceiling(m_questionDetailItem.UserAnswerOptionList.Count / 2f); i++)
				{
					UserAnswerOptionDetail columnOne = m_questionDetailItem.UserAnswerOptionList.ElementAtOrDefault(2 * i);
					DualColumnImageAnswerOption answerOption = m_answerOptionAnswerLayoutList[i];

					answerOption.LeftColumnImage.AnswerOptionLabel.Text = columnOne.FormattedAnswerOptionTextDisplay;
					answerOption.LeftColumnImage.AnswerOptionLabel.SetTextSize(ComplexUnitType.Dip, m_questionDetailItem.ParentViewModel.PreferredTextSize);

					// The tile's previous drawable is disposed and detached before a new bitmap is
					// loaded, so calling this again does not keep both images on the view.
					if (answerOption.LeftColumnImage.AnswerOptionImageView.Drawable != null)
					{
						answerOption.LeftColumnImage.AnswerOptionImageView.Drawable.Dispose();
						answerOption.LeftColumnImage.AnswerOptionImageView.SetImageDrawable(null);
					}

					Android.Graphics.BitmapFactory.Options bitmapOptions = new Android.Graphics.BitmapFactory.Options();
					// With InJustDecodeBounds set, DecodeFile only fills OutWidth and OutHeight
					// and allocates no pixels. This lets the scale be worked out before the full
					// decode.
					bitmapOptions.InJustDecodeBounds = true;
					Android.Graphics.BitmapFactory.DecodeFile(FileUtility.GetAbsoluteFilePath(columnOne.ImageFilePath), bitmapOptions);
					// Sizes the image so its width is 55% of the column width, keeping the aspect
					// ratio, and it can scale up as well as down. With m_columnWidth 600 and a
					// 1200x800 file, the factor is 330/1200 = 0.275, giving 330x220.
					float scaleFactor = (0.55f * m_columnWidth) / bitmapOptions.OutWidth;

					// The second decode uses default options and loads the whole image at full
					// size.
					Bitmap fullImageBitmap = Android.Graphics.BitmapFactory.DecodeFile(FileUtility.GetAbsoluteFilePath(columnOne.ImageFilePath));
					// The full decode is released once the scaled copy exists. Only the
					// scaled bitmap reaches the view.
					Bitmap answerImageBitmap = Bitmap.CreateScaledBitmap(fullImageBitmap, (int)(bitmapOptions.OutWidth * scaleFactor), (int)(bitmapOptions.OutHeight * scaleFactor), false);
					// CreateScaledBitmap can return the source instance when the size is
					// unchanged. Recycling only when the two differ keeps the bitmap that the view
					// is about to show from being recycled.
					if (!fullImageBitmap.Equals(answerImageBitmap))
					{
						fullImageBitmap.Recycle();
					}

					answerOption.LeftColumnImage.AnswerOptionImageView.SetImageBitmap(answerImageBitmap);

					// The right tile takes the odd-indexed option 2*i+1 and is filled the same way
					// as the left tile, decoding bounds first, then the full image, then scaling
					// to 55% of the column width.
					if (answerOption.IsDualColumn)
					{
						UserAnswerOptionDetail columnTwo = m_questionDetailItem.UserAnswerOptionList.ElementAtOrDefault(2 * i + 1);

						answerOption.RightColumnImage.AnswerOptionLabel.Text = columnTwo.FormattedAnswerOptionTextDisplay;
						answerOption.RightColumnImage.AnswerOptionLabel.SetTextSize(ComplexUnitType.Dip, m_questionDetailItem.ParentViewModel.PreferredTextSize);

						if (answerOption.RightColumnImage.AnswerOptionImageView.Drawable != null)
						{
							answerOption.RightColumnImage.AnswerOptionImageView.Drawable.Dispose();
							answerOption.RightColumnImage.AnswerOptionImageView.SetImageDrawable(null);
						}

						Android.Graphics.BitmapFactory.Options rightBitmapOptions = new Android.Graphics.BitmapFactory.Options();
						rightBitmapOptions.InJustDecodeBounds = true;
						Android.Graphics.BitmapFactory.DecodeFile(FileUtility.GetAbsoluteFilePath(columnTwo.ImageFilePath), rightBitmapOptions);
						float rightScaleFactor = (0.55f * m_columnWidth) / rightBitmapOptions.OutWidth;

						Bitmap rightFullImageBitmap = Android.Graphics.BitmapFactory.DecodeFile(FileUtility.GetAbsoluteFilePath(columnTwo.ImageFilePath));
						Bitmap rightAnswerImageBitmap = Bitmap.CreateScaledBitmap(rightFullImageBitmap, (int)(rightBitmapOptions.OutWidth * rightScaleFactor), (int)(rightBitmapOptions.OutHeight * rightScaleFactor), false);
						if (!rightFullImageBitmap.Equals(rightAnswerImageBitmap))
						{
							rightFullImageBitmap.Recycle();
						}

						answerOption.RightColumnImage.AnswerOptionImageView.SetImageBitmap(rightAnswerImageBitmap);
						// Makes the separator at least as tall as the right tile's current Height.
						answerOption.Separator.SetMinimumHeight(answerOption.RightColumnImage.Height);
					}
				}
			}

			#endregion

			#region Events

			/// <summary>
			/// Carries the chosen UserAnswerOptionDetail to subscribers of AnswerOptionSelected.
			/// The selection handler passes the entry at the computed row*2 (+1) index.
			/// </summary>
			public class AnswerOptionSelectedEventArgs : EventArgs
			{
				public UserAnswerOptionDetail SelectedUserAnswerOption
				{
					get;
					set;
				}

				public AnswerOptionSelectedEventArgs(UserAnswerOptionDetail selectedUserAsnwerOption)
				{
					SelectedUserAnswerOption = selectedUserAsnwerOption;
				}
			}

			#endregion

			#region Inner Classes

			/// <summary>
			/// One row of the grid. In dual mode it holds a left tile aligned to the parent's left
			/// edge, a 1dp grey separator centred horizontally, and a right tile aligned to the
			/// right edge. In single mode it holds one tile centred in the parent, and the
			/// separator and right tile stay null.
			/// </summary>
			private class DualColumnImageAnswerOption : RelativeLayout
			{
				#region Member Variable Declarations

				private ImageAnswerOption m_leftColumnImage;
				private ImageAnswerOption m_rightColumnImage;
				private View m_separator;
				private bool m_isDualColumn;

				#endregion

				#region Public Properties

				public ImageAnswerOption LeftColumnImage
				{
					get { return m_leftColumnImage; }
				}

				public ImageAnswerOption RightColumnImage
				{
					get { return m_rightColumnImage; }
				}

				public View Separator
				{
					get { return m_separator; }
				}

				public Boolean IsDualColumn
				{
					get { return m_isDualColumn; }
				}

				#endregion

				#region Events

				/// <summary>
				/// ImageItemSelected fires when a tile's body is clicked, and ImageZoomSelected
				/// fires when that tile's zoom icon is clicked. Both send the row itself as sender,
				/// which the outer handlers look up with IndexOf.
				/// </summary>
				public event EventHandler<ImageItemSelectedEventArgs> ImageItemSelected;
				public event EventHandler<ImageItemSelectedEventArgs> ImageZoomSelected;

				#endregion

				#region Constructor

				/// <summary>
				/// Click handlers are wired as each tile is created. Inside the anonymous
				/// delegates, this is the row, not the clicked tile, so subscribers always receive
				/// the row as sender.
				/// </summary>
				public DualColumnImageAnswerOption(Context context, Boolean isDualColumn, int acolumnWidth) : base(context)
				{
					m_isDualColumn = isDualColumn;

					m_leftColumnImage = new ImageAnswerOption(context);
					m_leftColumnImage.Id = View.GenerateViewId();
					m_leftColumnImage.Click += new EventHandler(delegate(Object sender, EventArgs e)
					{
						if (ImageItemSelected != null)
						{
							ImageItemSelected(this, new ImageItemSelectedEventArgs(true, false));
						}
					});
					m_leftColumnImage.AnswerOptionZoomImageView.Click += new EventHandler(delegate(Object sender, EventArgs e)
					{
						if (ImageZoomSelected != null)
						{
							ImageZoomSelected(this, new ImageItemSelectedEventArgs(true, false));
						}
					});

					if (m_isDualColumn)
					{
						m_leftColumnImage.SetPadding(
							AndroidUtility.ConvertDpToPixels(this, 5), 
							AndroidUtility.ConvertDpToPixels(this, 5), 
							AndroidUtility.ConvertDpToPixels(this, 5), 
							AndroidUtility.ConvertDpToPixels(this, 5)
						);

						RelativeLayout.LayoutParams leftColumnParams = new RelativeLayout.LayoutParams(
							ViewGroup.LayoutParams.WrapContent,
							ViewGroup.LayoutParams.MatchParent
						);
						leftColumnParams.AddRule(LayoutRules.AlignParentLeft);
						m_leftColumnImage.LayoutParameters = leftColumnParams;

						AddView(m_leftColumnImage);

						m_separator = new View(context);
						m_separator.Id = View.GenerateViewId();
						m_separator.SetBackgroundColor(Color.Rgb(200, 200, 200));
						// An elevation of 1 with a TranslationZ of 0 gives the separator a Z of 1,
						// which draws it above siblings left at the default elevation.
						m_separator.Elevation = 1;
						m_separator.TranslationZ = 0;
						RelativeLayout.LayoutParams separatorParams = new RelativeLayout.LayoutParams(
							AndroidUtility.ConvertDpToPixels(this, 1),
							ViewGroup.LayoutParams.MatchParent
						);
						// The tiles use parent-edge rules rather than rules relative to the
						// separator, so the separator's centring does not move them.
						separatorParams.AddRule(LayoutRules.CenterHorizontal);

						m_separator.LayoutParameters = separatorParams;

						AddView(m_separator);

						m_rightColumnImage = new ImageAnswerOption(context);
						m_rightColumnImage.Id = View.GenerateViewId();
						m_rightColumnImage.Click += new EventHandler(delegate(Object sender, EventArgs e)
						{
							if (ImageItemSelected != null)
							{
								ImageItemSelected(this, new ImageItemSelectedEventArgs(false, true));
							}
						});
						m_rightColumnImage.AnswerOptionZoomImageView.Click += new EventHandler(delegate(Object sender, EventArgs e)
						{
							if (ImageZoomSelected != null)
							{
								ImageZoomSelected(this, new ImageItemSelectedEventArgs(false, true));
							}
						});

						m_rightColumnImage.SetPadding(
							AndroidUtility.ConvertDpToPixels(this, 5),
							AndroidUtility.ConvertDpToPixels(this, 5),
							AndroidUtility.ConvertDpToPixels(this, 5),
							AndroidUtility.ConvertDpToPixels(this, 5)
						);

						RelativeLayout.LayoutParams rightColumParams = new RelativeLayout.LayoutParams(
							ViewGroup.LayoutParams.WrapContent,
							ViewGroup.LayoutParams.MatchParent
						);
						rightColumParams.AddRule(LayoutRules.AlignParentRight);
						m_rightColumnImage.LayoutParameters = rightColumParams;

						AddView(m_rightColumnImage);
					}
					else
					{
						m_leftColumnImage.SetPadding(
							AndroidUtility.ConvertDpToPixels(this, 5),
							AndroidUtility.ConvertDpToPixels(this, 5),
							AndroidUtility.ConvertDpToPixels(this, 5),
							AndroidUtility.ConvertDpToPixels(this, 5)
						);

						RelativeLayout.LayoutParams leftColumnParams = new RelativeLayout.LayoutParams(
							ViewGroup.LayoutParams.WrapContent,
							ViewGroup.LayoutParams.MatchParent
						);
						// A single tile is centred both ways instead of being pinned to the left
						// edge.
						leftColumnParams.AddRule(LayoutRules.CenterInParent);
						m_leftColumnImage.LayoutParameters = leftColumnParams;

						AddView(m_leftColumnImage);
					}
				}

				#endregion
				#region Helpers

				/// <summary>
				/// Tells which column raised the event. The row's constructor always passes exactly
				/// one flag as true.
				/// </summary>
				public class ImageItemSelectedEventArgs : EventArgs
				{
					public Boolean LeftColumnIsSelected
					{
						get;
						set;
					}

					public Boolean RightColumnIsSelected
					{
						get;
						set;
					}

					public ImageItemSelectedEventArgs(Boolean aLeftColumnIsSelected, Boolean aRightColumnIsSelected)
					{
						LeftColumnIsSelected = aLeftColumnIsSelected;
						RightColumnIsSelected = aRightColumnIsSelected;
					}
				}

				#endregion
			}

			#endregion
		}

		/// <summary>
		/// One answer tile, built as a FrameLayout. The answer image fills the tile, a 32dp
		/// translucent label sits top-left, a 32dp zoom icon sits top-right, and a status icon sits
		/// centre-right. DisplayState sets the tile's background colour, and AnswerState sets the
		/// status icon's tinted drawable.
		/// </summary>
		private class ImageAnswerOption : FrameLayout
		{
			#region Member Variable Declarations

			private TextView m_answerOptionLabel;
			private ImageView m_answerOptionImageView;
			private ImageView m_answerOptionZoomImageView;
			private ImageView m_answerOptionSelectedIcon;
			private Context m_context;
			private AnswerOptionDisplayState m_displayState;
			private MultipleSelectAnswerState m_answerState;

			#endregion

			#region Public Properties

			public TextView AnswerOptionLabel
			{
				get { return m_answerOptionLabel; }
			}

			public ImageView AnswerOptionImageView
			{
				get { return m_answerOptionImageView; }
			}

			public ImageView AnswerOptionZoomImageView
			{
				get { return m_answerOptionZoomImageView; }
			}

			public ImageView AnswerOptionSelectedIcon
			{
				get { return m_answerOptionSelectedIcon; }
			}
			#endregion

			#region Public Methods

			/// <summary>
			/// The setter stores the state and applies the matching background: white for
			/// NotSelected, light blue for Selected, pale green for CorrectAnswer and pale red for
			/// IncorrectAnswer.
			/// </summary>
			public AnswerOptionDisplayState DisplayState
			{
				get
				{
					return m_displayState;
				}
				set
				{
					m_displayState = value;

					switch (m_displayState)
					{
						case AnswerOptionDisplayState.NotSelected:
							SetBackgroundColor(Color.White);
							break;
						case AnswerOptionDisplayState.Selected:
							SetBackgroundColor(Color.Rgb(135, 195, 255));
							break;
						case AnswerOptionDisplayState.CorrectAnswer:
							SetBackgroundColor(Color.Rgb(204, 230, 204));
							break;
						case AnswerOptionDisplayState.IncorrectAnswer:
							SetBackgroundColor(Color.Rgb(230, 204, 204));
							break;
					}
				}
			}

			/// <summary>
			/// The setter stores the state and updates the status icon. Unanswer clears the icon.
			/// The two correct states show a checkmark, pale green when unselected and strong green
			/// when selected. The two incorrect states show the failed icon, pale red when
			/// unselected and strong red when selected. The drawable is loaded fresh from resources
			/// on each set.
			/// </summary>
			public MultipleSelectAnswerState AnswerState
			{
				get
				{
					return m_answerState;
				}
				set
				{
					m_answerState = value;

					switch (m_answerState)
					{
						case MultipleSelectAnswerState.Unanswer:
							if (m_answerOptionSelectedIcon != null)
							{
								m_answerOptionSelectedIcon.SetImageDrawable(null);
							}
							break;
						case MultipleSelectAnswerState.CorrectAnswer:
							if (m_answerOptionSelectedIcon != null)
							{
								Drawable correctAnswerDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_checkmark, null);
								// Mutate gives this drawable its own state, so the colour filter
								// does not tint other drawables loaded from the same resource.
								correctAnswerDrawable.Mutate();
								correctAnswerDrawable.SetColorFilter(Color.Rgb(179, 230, 179), PorterDuff.Mode.SrcIn);

								m_answerOptionSelectedIcon.SetImageDrawable(correctAnswerDrawable);
							}
							break;
						case MultipleSelectAnswerState.IncorrectAnswer:
							if (m_answerOptionSelectedIcon != null)
							{
								Drawable wrongAnswerDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_failed, null);
								wrongAnswerDrawable.Mutate();
								wrongAnswerDrawable.SetColorFilter(Color.Rgb(230, 204, 204), PorterDuff.Mode.SrcIn);

								m_answerOptionSelectedIcon.SetImageDrawable(wrongAnswerDrawable);
							}
							break;
						case MultipleSelectAnswerState.CorrectAnswerSelected:
							if (m_answerOptionSelectedIcon != null)
							{
								Drawable correctSelectedAnswerDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_checkmark, null);
								correctSelectedAnswerDrawable.Mutate();
								correctSelectedAnswerDrawable.SetColorFilter(Color.Rgb(26, 179, 51), PorterDuff.Mode.SrcIn);

								m_answerOptionSelectedIcon.SetImageDrawable(correctSelectedAnswerDrawable);
							}
							break;
						case MultipleSelectAnswerState.IncorrectAnswerSelected:
							if (m_answerOptionSelectedIcon != null)
							{
								Drawable wrongSelectedAnswerDrawable = m_context.Resources.GetDrawable(Resource.Drawable.icon_failed, null);
								wrongSelectedAnswerDrawable.Mutate();
								wrongSelectedAnswerDrawable.SetColorFilter(Color.Rgb(204, 26, 26), PorterDuff.Mode.SrcIn);

								m_answerOptionSelectedIcon.SetImageDrawable(wrongSelectedAnswerDrawable);
							}
							break;
					}
				}
			}

			#endregion

			#region Constructor

			/// <summary>
			/// The order of AddView calls sets the drawing order. The full-size image goes first so
			/// the label, zoom icon and status icon are drawn on top of it.
			/// </summary>
			public ImageAnswerOption(Context context) : base(context)
			{
				m_context = context;

				m_answerOptionImageView = new ImageView(context);
				m_answerOptionImageView.Id = View.GenerateViewId();
				m_answerOptionImageView.SetScaleType(ImageView.ScaleType.FitCenter);
				// The blank-box resource shows until PopulateTextAndImage replaces it with the
				// option's scaled bitmap.
				m_answerOptionImageView.SetImageResource(Resource.Drawable.icon_box_blank);
				LayoutParams answerOptionImageParams = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				answerOptionImageParams.Gravity = GravityFlags.Center;
				m_answerOptionImageView.LayoutParameters = answerOptionImageParams;
				AddView(m_answerOptionImageView);

				m_answerOptionLabel = new TextView(context);
				m_answerOptionLabel.Id = View.GenerateViewId();
				// The label, zoom icon and status icon all share the same semi-transparent white
				// background, so they stay readable over the image.
				m_answerOptionLabel.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#66FFFFFF"));
				m_answerOptionLabel.SetPadding(
					AndroidUtility.ConvertDpToPixels(this, 5),
					AndroidUtility.ConvertDpToPixels(this, 5),
					AndroidUtility.ConvertDpToPixels(this, 5),
					AndroidUtility.ConvertDpToPixels(this, 5)
				);
				m_answerOptionLabel.Gravity = GravityFlags.Center;
				LayoutParams answerOptionLabelParams = new LayoutParams(
					AndroidUtility.ConvertDpToPixels(this, 32),
					AndroidUtility.ConvertDpToPixels(this, 32)
				);
				answerOptionLabelParams.Gravity = GravityFlags.Top | GravityFlags.Left;
				m_answerOptionLabel.LayoutParameters = answerOptionLabelParams;
				AddView(m_answerOptionLabel);

				m_answerOptionZoomImageView = new ImageView(context);
				m_answerOptionZoomImageView.Id = View.GenerateViewId();
				m_answerOptionZoomImageView.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#66FFFFFF"));
				m_answerOptionZoomImageView.SetPadding(
					AndroidUtility.ConvertDpToPixels(this, 5),
					AndroidUtility.ConvertDpToPixels(this, 5),
					AndroidUtility.ConvertDpToPixels(this, 5),
					AndroidUtility.ConvertDpToPixels(this, 5)
				);
				m_answerOptionZoomImageView.SetScaleType(ImageView.ScaleType.FitCenter);
				m_answerOptionZoomImageView.SetImageResource(Resource.Drawable.icon_zoom_in);
				LayoutParams answerOptionZoomParams = new LayoutParams(
					AndroidUtility.ConvertDpToPixels(this, 32),
					AndroidUtility.ConvertDpToPixels(this, 32)
				);
				answerOptionZoomParams.Gravity = GravityFlags.Top | GravityFlags.Right;
				m_answerOptionZoomImageView.LayoutParameters = answerOptionZoomParams;
				AddView(m_answerOptionZoomImageView);

				m_answerOptionSelectedIcon = new ImageView(context);
				m_answerOptionSelectedIcon.Id = View.GenerateViewId();
				m_answerOptionSelectedIcon.SetScaleType(ImageView.ScaleType.FitCenter);
				m_answerOptionSelectedIcon.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#66FFFFFF"));
				m_answerOptionSelectedIcon.SetPadding(
					AndroidUtility.ConvertDpToPixels(this, 5),
					AndroidUtility.ConvertDpToPixels(this, 5),
					AndroidUtility.ConvertDpToPixels(this, 5),
					AndroidUtility.ConvertDpToPixels(this, 5)
				);
				
				// The status icon is a square two label line-heights wide. LineHeight is read
				// here, at the label's default text size, before PopulateTextAndImage changes the
				// text size.
				LayoutParams selectedIconParams = new LayoutParams(
					m_answerOptionLabel.LineHeight * 2,
					m_answerOptionLabel.LineHeight * 2
				);
				selectedIconParams.Gravity = GravityFlags.CenterVertical | GravityFlags.Right;
				m_answerOptionSelectedIcon.LayoutParameters = selectedIconParams;
				AddView(m_answerOptionSelectedIcon);
			}

			#endregion

			#region Enums

			/// <summary>
			/// The four background states used by DisplayState. The selection handler only sets
			/// NotSelected and Selected.
			/// </summary>
			public enum AnswerOptionDisplayState
			{
				NotSelected,
				Selected,
				CorrectAnswer,
				IncorrectAnswer
			}

			/// <summary>
			/// The five status-icon states used by AnswerState. Each correct and incorrect outcome
			/// has a separate selected variant, shown in a stronger colour.
			/// </summary>
			public enum MultipleSelectAnswerState
			{
				Unanswer,
				CorrectAnswer,
				IncorrectAnswer,
				CorrectAnswerSelected,
				IncorrectAnswerSelected
			}

			#endregion
		}

		private partial class CommentaryView : LinearLayout
		{
			#region Member Variable Declarations

			/// <summary>
			/// Holds the commentary text view together with lists of image, audio and video views,
			/// plus the question item they belong to.
			/// </summary>
			private TextView m_commentaryTextView;
			private List<ImageView> m_imageViewList;
			private List<OasisCustomQuestionAudioView> m_audioViewList;
			private List<OasisCustomQuestionVideoView> m_videoViewList;
			private ExamQuestionDetailViewModel.ExamQuestionDetailItem m_questionDetailItem;

			#endregion

			#region Public Properties

			/// <summary>
			/// Returns the stored list itself rather than a copy, so callers see and can change the
			/// same list this view holds.
			/// </summary>
			public List<OasisCustomQuestionAudioView> AudioViewList
			{
				get { return m_audioViewList; }
			}

			#endregion
		}
	}
}
