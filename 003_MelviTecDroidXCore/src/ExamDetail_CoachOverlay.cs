/*
 * Draws full-screen coaching overlays on top of the assessment detail activity: a tinted frame
 * holding a ConstraintLayout with one of three tutorials (delete local asset, submit exam, exam
 * report) and a dismiss button. Each Display method creates its views on first use, records their
 * placement in one shared ConstraintSet, and marks the other tutorials' views Gone. Each then
 * calls ShowDismissButton, which is the only place the set is applied to the container and the
 * overlay is attached to the activity's content view. Dismissing fades the overlay to alpha 0 and
 * detaches it, and a later Display call re-attaches it and restores full opacity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
	public class ExamDetail_CoachOverlay : FrameLayout
	{
		Context m_context;
		/// <summary>
		/// Container filling the overlay; every tutorial view and guideline is added here and
		/// positioned by _constraintSet.
		/// </summary>
		private ConstraintLayout constraintLayoutPageContainer;
		/// <summary>
		/// Horizontal guideline at 40% of the container height, used as the bottom line of the
		/// delete-asset text.
		/// </summary>
		private Guideline guidelineCenterHorizontal;
		/// <summary>
		/// Vertical guideline at the container's horizontal middle, used as the left edge of the
		/// delete-asset arrow.
		/// </summary>
		private Guideline guidelineCenterVertical;
		/// <summary>
		/// Starts empty and collects constraints across calls; nothing here is applied until
		/// ShowDismissButton calls ApplyTo.
		/// </summary>
		private ConstraintSet _constraintSet;
		/// <summary>
		/// Guidelines placed from caller-supplied coordinates; both the submit-exam and exam-report
		/// tutorials reassign these fields to a new pair on each call.
		/// </summary>
		private Guideline guidelineSubmitExamArrowY;
		private Guideline guidelineSubmitExamArrowX;
		/// <summary>
		/// Activity whose content view the overlay attaches to; the constructor cast throws
		/// InvalidCastException for any other activity type.
		/// </summary>
		private ActivityAssessmentDetailView parentActivity;
		/// <summary>
		/// Tutorial views stay null until their Display method first runs, which is why the hide
		/// steps check for null.
		/// </summary>
		private ImageView ivDeleteLocalAssetArrow;
		private TextView lblDeleteLocalAssetDescriptionHeader;
		private TextView lblDeleteLocalAssetDescription;
		private ImageView ivSubmitExamArrow;
		private TextView lblSubmitExamDescription;
		private ImageView ivExamReportArrow;
		private TextView lblExamReportDescription;
		/// <summary>
		/// Shared by every tutorial and created on the first ShowDismissButton call.
		/// </summary>
		private Button btnDismiss;

		public ExamDetail_CoachOverlayModel ViewModel { get; private set; }

		public ExamDetail_CoachOverlay(Context context, Activity activity) : base(context)
		{
			m_context = context;
			parentActivity = (ActivityAssessmentDetailView)activity;

			ViewModel = new ExamDetail_CoachOverlayModel();            

			// Construction already attaches the overlay to the activity, showing only the
			// background until a Display method adds content.
			ConstructObject(activity);
		}

		private void ConstructObject(Activity activity)
		{
			// This colour fills the whole overlay, behind the transparent container.
			SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.CoachmarkBGColor));

			// Overlay set up
			constraintLayoutPageContainer = new ConstraintLayout(m_context)
			{
				Id = GenerateViewId(),
			};
			constraintLayoutPageContainer.SetBackgroundColor(Color.Transparent);
			var containerLayout = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
			constraintLayoutPageContainer.LayoutParameters = containerLayout;
			AddView(constraintLayoutPageContainer);
			
			guidelineCenterHorizontal = new Guideline(m_context)
			{
				Id = GenerateViewId()
			};
			// A horizontal guideline with GuidePercent 0.4 sits 40% of the way down, e.g. at 800
			// px in a 2000 px tall container.
			ConstraintLayout.LayoutParams guidelineHorizontalLayout = new ConstraintLayout.LayoutParams(ConstraintLayout.LayoutParams.WrapContent, ConstraintLayout.LayoutParams.WrapContent)
			{
				Orientation = (int)Orientation.Horizontal,
				GuidePercent = 0.400f  // range (0.0 - 1.0)
			};
			guidelineCenterHorizontal.LayoutParameters = guidelineHorizontalLayout;
			constraintLayoutPageContainer.AddView(guidelineCenterHorizontal);
			
			guidelineCenterVertical = new Guideline(m_context)
			{
				Id = GenerateViewId()
			};
			ConstraintLayout.LayoutParams guidelineVerticalLayout = new ConstraintLayout.LayoutParams(ConstraintLayout.LayoutParams.WrapContent, ConstraintLayout.LayoutParams.WrapContent)
			{
				Orientation = (int)Orientation.Vertical,
				GuidePercent = 0.50f  // range (0.0 - 1.0)
			};
			guidelineCenterVertical.LayoutParameters = guidelineVerticalLayout;
			constraintLayoutPageContainer.AddView(guidelineCenterVertical);
			
			// Because the set is new and empty, ApplyTo only changes views that some Display or
			// ShowDismissButton call has constrained.
			_constraintSet = new ConstraintSet();
			
			AddToParentView();
		}

		/// <summary>
		/// Shows the delete-local-asset tutorial: the description sits on the 40% guideline, the
		/// header sits 10 dp above it, and the arrow fills the space from 40 dp below the top down
		/// to the header, across the right half.
		/// </summary>
		public void DisplayDeleteAssetOverlay()
		{
			//add asset description
			if (lblDeleteLocalAssetDescription == null)
			{
				lblDeleteLocalAssetDescription = new TextView(m_context)
				{
					Id = GenerateViewId()
				};
				constraintLayoutPageContainer.AddView(lblDeleteLocalAssetDescription);
			}
			lblDeleteLocalAssetDescription.TextAlignment = Android.Views.TextAlignment.Center;
			lblDeleteLocalAssetDescription.Gravity = Android.Views.GravityFlags.CenterHorizontal;
			lblDeleteLocalAssetDescription.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.RedColor));
			lblDeleteLocalAssetDescription.TextAlignment = Android.Views.TextAlignment.Center;
			lblDeleteLocalAssetDescription.SetText(ViewModel.DeleteLocalAssetDescription, TextView.BufferType.Normal);
			// With only its bottom tied to the guideline and wrap sizing, the description grows
			// upward from that line as its text wraps.
			_constraintSet.Connect(lblDeleteLocalAssetDescription.Id, ConstraintSet.Bottom, guidelineCenterHorizontal.Id, ConstraintSet.Bottom, 0);
			_constraintSet.ConstrainDefaultWidth(lblDeleteLocalAssetDescription.Id, ConstraintSet.MatchConstraintWrap);
			_constraintSet.ConstrainDefaultHeight(lblDeleteLocalAssetDescription.Id, ConstraintSet.MatchConstraintWrap);
			_constraintSet.Connect(lblDeleteLocalAssetDescription.Id, ConstraintSet.Left, constraintLayoutPageContainer.Id, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(m_context, 20));
			_constraintSet.Connect(lblDeleteLocalAssetDescription.Id, ConstraintSet.Right, constraintLayoutPageContainer.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(m_context, 20));
			
			if (lblDeleteLocalAssetDescriptionHeader == null)
			{
				lblDeleteLocalAssetDescriptionHeader = new TextView(m_context)
				{
					Id = GenerateViewId()
				};
				constraintLayoutPageContainer.AddView(lblDeleteLocalAssetDescriptionHeader);
			}
			lblDeleteLocalAssetDescriptionHeader.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.RedColor));
			lblDeleteLocalAssetDescriptionHeader.TextAlignment = Android.Views.TextAlignment.Center;
			lblDeleteLocalAssetDescriptionHeader.SetText(ViewModel.DeleteLocalAssetDescriptionHeader, TextView.BufferType.Normal);
			_constraintSet.ConstrainDefaultWidth(lblDeleteLocalAssetDescriptionHeader.Id, ConstraintSet.MatchConstraintWrap);
			_constraintSet.ConstrainDefaultHeight(lblDeleteLocalAssetDescriptionHeader.Id, ConstraintSet.MatchConstraintWrap);
			_constraintSet.Connect(lblDeleteLocalAssetDescriptionHeader.Id, ConstraintSet.Bottom, lblDeleteLocalAssetDescription.Id, ConstraintSet.Top, AndroidUtility.ConvertDpToPixels(m_context, 10));
			_constraintSet.Connect(lblDeleteLocalAssetDescriptionHeader.Id, ConstraintSet.Left, constraintLayoutPageContainer.Id, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(m_context, 20));
			_constraintSet.Connect(lblDeleteLocalAssetDescriptionHeader.Id, ConstraintSet.Right, constraintLayoutPageContainer.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(m_context, 20));

			// add arrow
			if (ivDeleteLocalAssetArrow == null)
			{
				ivDeleteLocalAssetArrow = new ImageView(m_context)
				{
					Id = GenerateViewId()
				};
				constraintLayoutPageContainer.AddView(ivDeleteLocalAssetArrow);
			}
			// FitXy stretches the arrow image to fill the box set by the guideline and margin
			// constraints, so its aspect ratio can change with the screen.
			ivDeleteLocalAssetArrow.SetScaleType(ImageView.ScaleType.FitXy);
			ivDeleteLocalAssetArrow.SetImageResource(Resource.Drawable.coaching_delete_local_asset_arrow);
			_constraintSet.Connect(ivDeleteLocalAssetArrow.Id, ConstraintSet.Top, constraintLayoutPageContainer.Id, ConstraintSet.Top, AndroidUtility.ConvertDpToPixels(m_context, 40));
			_constraintSet.Connect(ivDeleteLocalAssetArrow.Id, ConstraintSet.Bottom, lblDeleteLocalAssetDescriptionHeader.Id, ConstraintSet.Top, 0);
			_constraintSet.Connect(ivDeleteLocalAssetArrow.Id, ConstraintSet.Left, guidelineCenterVertical.Id, ConstraintSet.Left, 0);
			_constraintSet.Connect(ivDeleteLocalAssetArrow.Id, ConstraintSet.Right, constraintLayoutPageContainer.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(m_context, 10));
			_constraintSet.SetVisibility(ivDeleteLocalAssetArrow.Id, (int)ViewStates.Visible);
			_constraintSet.SetVisibility(lblDeleteLocalAssetDescriptionHeader.Id, (int)ViewStates.Visible);
			_constraintSet.SetVisibility(lblDeleteLocalAssetDescription.Id, (int)ViewStates.Visible);

			//adjust text size for phone or tablet
			if (Utility.GetUserInterfaceIdiomIsPhone())
			{
				lblDeleteLocalAssetDescription.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
				lblDeleteLocalAssetDescriptionHeader.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
			}
			else
			{
				lblDeleteLocalAssetDescription.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
				lblDeleteLocalAssetDescriptionHeader.SetTextSize(Android.Util.ComplexUnitType.Sp, 36);
			}

			//hide exam submission
			if (ivSubmitExamArrow != null)
			{
				_constraintSet.SetVisibility(ivSubmitExamArrow.Id, (int)ViewStates.Gone);
			}
			if (lblSubmitExamDescription != null)
			{
				_constraintSet.SetVisibility(lblSubmitExamDescription.Id, (int)ViewStates.Gone);
			}
			if (ivExamReportArrow != null)
			{
				_constraintSet.SetVisibility(ivExamReportArrow.Id, (int)ViewStates.Gone);
			}
			if (lblExamReportDescription != null)
			{
				_constraintSet.SetVisibility(lblExamReportDescription.Id, (int)ViewStates.Gone);
			}
			
			// This call applies every constraint recorded above and attaches the overlay, so it
			// has to stay last among the layout steps.
			ShowDismissButton();

			// The mode value comes from ActivityAssessmentDetailViewModel's enum, though it is
			// stored on this overlay's own model.
			ViewModel.CurrentTutorialMode = ActivityAssessmentDetailViewModel.TutorialDisplayState.DeleteLocalAssetsTutorial;
		}

		/// <summary>
		/// Points an arrow at a control whose pixel position the caller passes in, with a
		/// right-aligned label above the arrow.
		/// </summary>
		public void DisplayExamSubmissionTutorial(float actionSegmentedControlX, float actionSegmentedControlY)
		{
			//add arrow
			guidelineSubmitExamArrowY = new Guideline(m_context)
			{
				Id = GenerateViewId()
			};
			// GuideBegin counts from the container's top edge, so the arrow's bottom lands 56 dp
			// below the given Y; e.g. Y = 100.7 is truncated to 100 and, where 56 dp converts to
			// 112 px, the guideline sits at 212 px.
			ConstraintLayout.LayoutParams guidelineYLayout = new ConstraintLayout.LayoutParams(ConstraintLayout.LayoutParams.WrapContent, ConstraintLayout.LayoutParams.WrapContent)
			{
				Orientation = (int)Orientation.Horizontal,
				GuideBegin = ((int)actionSegmentedControlY + AndroidUtility.ConvertDpToPixels(m_context, 56))
			};
			guidelineSubmitExamArrowY.LayoutParameters = guidelineYLayout;
			// Each call adds another guideline to the container; only the newest pair is
			// referenced by the fields and used in the constraints below.
			constraintLayoutPageContainer.AddView(guidelineSubmitExamArrowY);
			
			guidelineSubmitExamArrowX = new Guideline(m_context)
			{
				Id = GenerateViewId()
			};
			ConstraintLayout.LayoutParams guidelineXLayout = new ConstraintLayout.LayoutParams(ConstraintLayout.LayoutParams.WrapContent, ConstraintLayout.LayoutParams.WrapContent)
			{
				Orientation = (int)Orientation.Vertical,
				GuideBegin = ((int)actionSegmentedControlX)
			};
			guidelineSubmitExamArrowX.LayoutParameters = guidelineXLayout;
			constraintLayoutPageContainer.AddView(guidelineSubmitExamArrowX);
			
			if (ivSubmitExamArrow == null)
			{
				ivSubmitExamArrow = new ImageView(m_context)
				{
					Id = GenerateViewId()
				};
				constraintLayoutPageContainer.AddView(ivSubmitExamArrow);
			}
			ivSubmitExamArrow.SetScaleType(ImageView.ScaleType.FitCenter);
			ivSubmitExamArrow.SetImageResource(Resource.Drawable.coaching_submit_exam_arrow);
			_constraintSet.Connect(ivSubmitExamArrow.Id, ConstraintSet.Left, guidelineSubmitExamArrowX.Id, ConstraintSet.Left, 0);
			_constraintSet.Connect(ivSubmitExamArrow.Id, ConstraintSet.Bottom, guidelineSubmitExamArrowY.Id, ConstraintSet.Top, 0);
			_constraintSet.ConstrainDefaultWidth(ivSubmitExamArrow.Id, ConstraintSet.MatchConstraintWrap);
			_constraintSet.ConstrainDefaultHeight(ivSubmitExamArrow.Id, ConstraintSet.MatchConstraintWrap);
			
			//add description text
			if (lblSubmitExamDescription == null)
			{
				lblSubmitExamDescription = new TextView(m_context)
				{
					Id = GenerateViewId()
				};
				constraintLayoutPageContainer.AddView(lblSubmitExamDescription);
			}
			lblSubmitExamDescription.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.RedColor));
			lblSubmitExamDescription.TextAlignment = Android.Views.TextAlignment.Gravity;
			lblSubmitExamDescription.Gravity = Android.Views.GravityFlags.Right;
			lblSubmitExamDescription.SetText(ViewModel.SubmitExamWhenDoneReviewing, TextView.BufferType.Normal);
			if (Utility.GetUserInterfaceIdiomIsPhone())
			{
				lblSubmitExamDescription.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
			}
			else
			{
				lblSubmitExamDescription.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
			}
			_constraintSet.ConstrainDefaultWidth(lblSubmitExamDescription.Id, ConstraintSet.MatchConstraintWrap);
			_constraintSet.ConstrainDefaultHeight(lblSubmitExamDescription.Id, ConstraintSet.MatchConstraintWrap);
			// The label's right edge lines up with the arrow's right edge and its bottom sits 5 dp
			// above the arrow, so with right gravity the text ends over the arrow.
			_constraintSet.Connect(lblSubmitExamDescription.Id, ConstraintSet.Right, ivSubmitExamArrow.Id, ConstraintSet.Right, 0);
			_constraintSet.Connect(lblSubmitExamDescription.Id, ConstraintSet.Bottom, ivSubmitExamArrow.Id, ConstraintSet.Top, AndroidUtility.ConvertDpToPixels(m_context, 5));
			_constraintSet.SetVisibility(ivSubmitExamArrow.Id, (int)ViewStates.Visible);
			_constraintSet.SetVisibility(lblSubmitExamDescription.Id, (int)ViewStates.Visible);
			
			// hide remove asset tutorial
			if (ivDeleteLocalAssetArrow != null)
			{
				_constraintSet.SetVisibility(ivDeleteLocalAssetArrow.Id, (int)ViewStates.Gone);
			}
			if (lblDeleteLocalAssetDescriptionHeader != null)
			{
				_constraintSet.SetVisibility(lblDeleteLocalAssetDescriptionHeader.Id, (int)ViewStates.Gone);
			}
			if (lblDeleteLocalAssetDescription != null)
			{
				_constraintSet.SetVisibility(lblDeleteLocalAssetDescription.Id, (int)ViewStates.Gone);
			}
			//hide review exam
			if (ivExamReportArrow != null)
			{
				_constraintSet.SetVisibility(ivExamReportArrow.Id, (int)ViewStates.Gone);
			}
			if (lblExamReportDescription != null)
			{
				_constraintSet.SetVisibility(lblExamReportDescription.Id, (int)ViewStates.Gone);
			}

			ShowDismissButton();

			ViewModel.CurrentTutorialMode = ActivityAssessmentDetailViewModel.TutorialDisplayState.ExamSubmissionTutorial;
		}

		/// <summary>
		/// Same placement scheme as the submit-exam tutorial, reusing its guideline fields, but
		/// with the report arrow and a label that spans the full container width.
		/// </summary>
		public void DisplayExamReportTutorial(float actionSegmentedControlX, float actionSegmentedControlY)
		{
			//add arrow
			guidelineSubmitExamArrowY = new Guideline(m_context)
			{
				Id = GenerateViewId()
			};
			ConstraintLayout.LayoutParams guidelineYLayout = new ConstraintLayout.LayoutParams(ConstraintLayout.LayoutParams.WrapContent, ConstraintLayout.LayoutParams.WrapContent)
			{
				Orientation = (int)Orientation.Horizontal,
				GuideBegin = ((int)actionSegmentedControlY + AndroidUtility.ConvertDpToPixels(m_context, 56))
			};
			guidelineSubmitExamArrowY.LayoutParameters = guidelineYLayout;
			constraintLayoutPageContainer.AddView(guidelineSubmitExamArrowY);
			
			guidelineSubmitExamArrowX = new Guideline(m_context)
			{
				Id = GenerateViewId()
			};
			ConstraintLayout.LayoutParams guidelineXLayout = new ConstraintLayout.LayoutParams(ConstraintLayout.LayoutParams.WrapContent, ConstraintLayout.LayoutParams.WrapContent)
			{
				Orientation = (int)Orientation.Vertical,
				GuideBegin = ((int)actionSegmentedControlX)
			};
			guidelineSubmitExamArrowX.LayoutParameters = guidelineXLayout;
			constraintLayoutPageContainer.AddView(guidelineSubmitExamArrowX);
			
			if (ivExamReportArrow == null)
			{
				ivExamReportArrow = new ImageView(m_context)
				{
					Id = GenerateViewId()
				};
				constraintLayoutPageContainer.AddView(ivExamReportArrow);
			}
			ivExamReportArrow.SetScaleType(ImageView.ScaleType.FitCenter);
			ivExamReportArrow.SetImageResource(Resource.Drawable.coaching_exam_report_arrow);
			_constraintSet.Connect(ivExamReportArrow.Id, ConstraintSet.Left, guidelineSubmitExamArrowX.Id, ConstraintSet.Left, 0);
			_constraintSet.Connect(ivExamReportArrow.Id, ConstraintSet.Bottom, guidelineSubmitExamArrowY.Id, ConstraintSet.Top, 0);
			_constraintSet.ConstrainDefaultWidth(ivExamReportArrow.Id, ConstraintSet.MatchConstraintWrap);
			_constraintSet.ConstrainDefaultHeight(ivExamReportArrow.Id, ConstraintSet.MatchConstraintWrap);
			
			//add description text
			if (lblExamReportDescription == null)
			{
				lblExamReportDescription = new TextView(m_context)
				{
					Id = GenerateViewId()
				};
				constraintLayoutPageContainer.AddView(lblExamReportDescription);
			}
			lblExamReportDescription.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.RedColor));
			lblExamReportDescription.TextAlignment = Android.Views.TextAlignment.Gravity;
			lblExamReportDescription.Gravity = Android.Views.GravityFlags.Right;
			lblExamReportDescription.SetText(ViewModel.SeeYourPerformanceHere, TextView.BufferType.Normal);
			// The branch below decides the final size: 14 sp on phones, 20 sp otherwise.
			lblExamReportDescription.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
			if (Utility.GetUserInterfaceIdiomIsPhone())
			{
				lblExamReportDescription.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
			}
			else
			{
				lblExamReportDescription.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
			}
			_constraintSet.ConstrainDefaultWidth(lblExamReportDescription.Id, ConstraintSet.MatchConstraintWrap);
			_constraintSet.ConstrainDefaultHeight(lblExamReportDescription.Id, ConstraintSet.MatchConstraintWrap);
			// Tying both sides to the container while using right gravity keeps the text against
			// the right edge, whatever the arrow's position.
			_constraintSet.Connect(lblExamReportDescription.Id, ConstraintSet.Right, constraintLayoutPageContainer.Id, ConstraintSet.Right, 0);
			_constraintSet.Connect(lblExamReportDescription.Id, ConstraintSet.Left, constraintLayoutPageContainer.Id, ConstraintSet.Left, 0);
			_constraintSet.Connect(lblExamReportDescription.Id, ConstraintSet.Bottom, ivExamReportArrow.Id, ConstraintSet.Top, AndroidUtility.ConvertDpToPixels(m_context, 5));
			_constraintSet.SetVisibility(ivExamReportArrow.Id, (int)ViewStates.Visible);
			_constraintSet.SetVisibility(lblExamReportDescription.Id, (int)ViewStates.Visible);
			// hide remove asset tutorial
			if (ivDeleteLocalAssetArrow != null)
			{
				_constraintSet.SetVisibility(ivDeleteLocalAssetArrow.Id, (int)ViewStates.Gone);
			}
			if (lblDeleteLocalAssetDescriptionHeader != null)
			{
				_constraintSet.SetVisibility(lblDeleteLocalAssetDescriptionHeader.Id, (int)ViewStates.Gone);
			}
			if (lblDeleteLocalAssetDescription != null)
			{
				_constraintSet.SetVisibility(lblDeleteLocalAssetDescription.Id, (int)ViewStates.Gone);
			}
			//hide exam submission
			if (ivSubmitExamArrow != null)
			{
				_constraintSet.SetVisibility(ivSubmitExamArrow.Id, (int)ViewStates.Gone);
			}
			if (lblSubmitExamDescription != null)
			{
				_constraintSet.SetVisibility(lblSubmitExamDescription.Id, (int)ViewStates.Gone);
			}
			
			ShowDismissButton();
			ViewModel.CurrentTutorialMode = ActivityAssessmentDetailViewModel.TutorialDisplayState.ExamReportTutorial;
		}

		/// <summary>
		/// Creates or refreshes the dismiss button, then applies the pending constraints and makes
		/// sure the overlay is attached and opaque.
		/// </summary>
		private void ShowDismissButton()
		{
			//add dismiss button
			if (btnDismiss == null)
			{
				btnDismiss = new Button(m_context)
				{
					Id = GenerateViewId()
				};
				constraintLayoutPageContainer.AddView(btnDismiss);
			}
			btnDismiss.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BlueColor));
			btnDismiss.SetTextColor(Color.White);
			btnDismiss.Text = ViewModel.DismissButtonText;
			// Unsubscribing first keeps one click handler even though every tutorial call passes
			// through here.
			btnDismiss.Click -= btnDismissCoaching_Click;
			btnDismiss.Click += btnDismissCoaching_Click;
			btnDismiss.Elevation = 0;
			// The button spans the width with 10 dp side and bottom margins and a fixed height of
			// 48 dp.
			_constraintSet.Connect(btnDismiss.Id, ConstraintSet.Left, constraintLayoutPageContainer.Id, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(m_context, 10));
			_constraintSet.Connect(btnDismiss.Id, ConstraintSet.Right, constraintLayoutPageContainer.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(m_context, 10));
			_constraintSet.Connect(btnDismiss.Id, ConstraintSet.Bottom, constraintLayoutPageContainer.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(m_context, 10));
			_constraintSet.ConstrainHeight(btnDismiss.Id, AndroidUtility.ConvertDpToPixels(m_context, 48));
			
			//layout overlay
			_constraintSet.ApplyTo(constraintLayoutPageContainer);
			AddToParentView();
		}

		/// <summary>
		/// Attaches the overlay to the activity's android.R.id.content group, moving it there if it
		/// belongs to some other parent and leaving it alone if it is already there.
		/// </summary>
		private void AddToParentView()
		{
			var contentView = parentActivity.FindViewById<ViewGroup>(Android.Resource.Id.Content);
			
			if (Parent == null || Parent != contentView)
			{
				// remove the overlay from the old ViewGroup if necessary
				if (Parent != null)
				{
					((ViewGroup)Parent).RemoveView(this);
				}
				
				// Being added last puts the overlay above the activity's existing content.
				contentView.AddView(this);
			}
			
			// Restores the opacity that DismissCurrentTutorial sets to 0, so a re-shown overlay is
			// visible.
			if (Alpha != 1)
			{
				Alpha = 1;
			}
		}

		private void btnDismissCoaching_Click(Object sender, System.EventArgs e)
		{
			// The view model is told about the dismissal first, and the overlay is then removed
			// from the screen.
			ViewModel.HandleDismissClicked();
			DismissCurrentTutorial();
		}

		public void DismissCurrentTutorial()
		{
			// The action is invoked at once on the calling thread, so this behaves the same as
			// running the two steps directly.
			new System.Action(() =>
			{	            
				this.Alpha = 0;
				if (Parent != null)
				{
					((ViewGroup)Parent).RemoveView(this);
				}
				
				}).Invoke();
		}
		//Consume touch events while the overlay is visible
		public override bool OnTouchEvent(MotionEvent e)
		{
			// Touches that no child claims (e.g. anywhere but the dismiss button) stop here
			// instead of reaching the activity's views underneath.
			if (this.Visibility == ViewStates.Visible)
			{
				return true;
			}
			return base.OnTouchEvent(e);
		}
	}
}
