/*
 * Builds, entirely in code, a white vertical card for one credit entry. From top to bottom it
 * holds a type label, a max-value label, a row with an amount label between decrement and
 * increment image buttons, claim and waive buttons, and a status row with an icon and text. Every
 * constructor stores the context and calls ConstructElement, which adds the children in display
 * order and then shows or hides them for the current ActionState through LoadCreditStateInterface.
 * Taps are only re-raised as the four public events, so the class never writes CreditAmountLabel
 * itself. Setting ActionState or MaxCreditValue later updates views that already exist.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace MelviTec.DroidXCore
{
	public class CustomClaimCreditLayout : LinearLayout
	{
		#region Properties
		/// <summary>
		/// Selects which children LoadCreditStateInterface shows. The two finished states hide the
		/// controls and show the status row. The two Can states show the arrows and the claim
		/// button, and only CanClaimOrWaiveCredit also shows the waive button.
		/// </summary>
		public enum CreditInfoActionState
		{
			/// <summary>
			/// As the first member this is the default value of m_actionState, so a newly
			/// constructed layout shows the claimed status row until ActionState is set to
			/// something else.
			/// </summary>
			CreditClaimed,
			CreditWaived,
			CanClaimCredit,
			CanClaimOrWaiveCredit
		}

		private const string c_enableBtnColor = "#0019FE";
		private const string c_disableBtnColor = "#6C64FD";

		ImageView ivCompletedCreditNotification;
		TextView tvCompletedCreditNotification;
		Android.Content.Context m_context;
		Android.Graphics.Color m_enableBtnColor;
		Android.Graphics.Color m_disableBtnColor;
		/// <summary>
		/// Starts at 0, but the max-value label stays empty until MaxCreditValue is assigned,
		/// because only that setter writes the label.
		/// </summary>
		double m_maxCreditValue = 0d;
		CreditInfoActionState m_actionState;
		public TextView CreditTypeLabel { get; private set; }
		public TextView CreditTypeMaxValueLabel { get; private set; }
		public TextView CreditAmountLabel { get; private set; }
		public ImageButton DecrementCreditBtn { get; private set; }
		public ImageButton IncrementCreditBtn { get; private set; }
		public Button ClaimCreditBtn { get; private set; }
		public Button WaiveCreditBtn { get; private set; }
		private LinearLayout CreditButtonContainer { get; set; }
		private LinearLayout CompletedCreditStatusContainer { get; set; }
		/// <summary>
		/// Each event is raised with this layout as sender and EventArgs.Empty, and a tap does
		/// nothing when no handler is attached.
		/// </summary>
		public event EventHandler<EventArgs> MinusCreditButtonClicked;
		public event EventHandler<EventArgs> PlusCreditButtonClicked;
		public event EventHandler<EventArgs> SubmitCreditButtonClicked;
		public event EventHandler<EventArgs> WaiveCreditButtonClicked;
		public double MaxCreditValue
		{
			get
			{
				return m_maxCreditValue;
			}

			set
			{
				m_maxCreditValue = value;
				// Relies on CreditTypeMaxValueLabel, which every constructor creates before
				// returning. The value goes through the default double.ToString, so 3 becomes "3"
				// and 2.5 becomes "2.5" under a culture that uses a dot.
				CreditTypeMaxValueLabel.Text = LanguageManager.LocalizedWord.MaxCreditInput(m_maxCreditValue.ToString());
			}
		}
		public CreditInfoActionState ActionState
		{
			get
			{
				return m_actionState;
			}

			set
			{
				// Assigning the current state does nothing. For example, setting CreditClaimed on
				// a new layout skips the refresh, which matches because ConstructElement already
				// drew that state.
				if (m_actionState != value)
				{
					m_actionState = value;
					LoadCreditStateInterface();
				}
			}
		}
		#endregion Properties

		#region Constructor
		public CustomClaimCreditLayout(Context context) : base(context)
		{
			m_context = context;
			ConstructElement();
		}

		public CustomClaimCreditLayout (Android.Content.Context context, Android.Util.IAttributeSet attrs ) : base(context, attrs)
		{
			m_context = context;
			ConstructElement ();
		}

		public CustomClaimCreditLayout(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle ) : base(context, attrs, defStyle)
		{
			m_context = context;
			ConstructElement ();
		}

		/// <summary>
		/// Children must be created before LoadCreditStateInterface runs at the end, because it
		/// changes the visibility of the buttons and of the status views.
		/// </summary>
		private void ConstructElement()
		{
			this.Orientation = Orientation.Vertical;
			this.SetBackgroundColor(Color.White);

			// The same ConvertDpToPixels(this, 10) value goes on all four sides of the card.
			this.SetPadding(
				AndroidUtility.ConvertDpToPixels(this, 10),
				AndroidUtility.ConvertDpToPixels(this, 10),
				AndroidUtility.ConvertDpToPixels(this, 10),
				AndroidUtility.ConvertDpToPixels(this, 10)
			);

			m_enableBtnColor = AndroidUtility.ParseHexStringToColor(c_enableBtnColor);
			m_disableBtnColor = AndroidUtility.ParseHexStringToColor(c_disableBtnColor);

			CreditTypeLabel = new TextView(m_context);
			CreditTypeLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
			CreditTypeLabel.Gravity = Android.Views.GravityFlags.CenterHorizontal;
			CreditTypeLabel.SetTextColor(Color.Black);
			// MatchParent width lets CenterHorizontal centre the text across the whole card rather
			// than within a wrapped box.
			CreditTypeLabel.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			this.AddView(CreditTypeLabel);

			// No text size and no text are set here, so this label shows nothing until
			// MaxCreditValue is assigned.
			CreditTypeMaxValueLabel = new TextView(m_context);
			CreditTypeMaxValueLabel.Gravity = Android.Views.GravityFlags.CenterHorizontal;
			CreditTypeMaxValueLabel.SetTextColor(Color.Black);
			CreditTypeMaxValueLabel.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			this.AddView(CreditTypeMaxValueLabel);

			CreditButtonContainer = new LinearLayout(m_context);
			CreditButtonContainer.SetPadding(
				AndroidUtility.ConvertDpToPixels(this, 10),
				AndroidUtility.ConvertDpToPixels(this, 10),
				AndroidUtility.ConvertDpToPixels(this, 10),
				AndroidUtility.ConvertDpToPixels(this, 10)
			);
			CreditButtonContainer.Orientation = Orientation.Horizontal;
			CreditButtonContainer.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			this.AddView(CreditButtonContainer);

			DecrementCreditBtn = new ImageButton(m_context);
			// Forwards the tap as MinusCreditButtonClicked. Any change to the amount is left to
			// the subscriber.
			DecrementCreditBtn.Click += delegate (object sender, EventArgs e) {
				if (MinusCreditButtonClicked != null)
					MinusCreditButtonClicked(this, EventArgs.Empty);
			};
			var decreaseBtnImage = this.Resources.GetDrawable(Resource.Drawable.icon_chevron_left, null);
			decreaseBtnImage.SetTint(AndroidUtility.ParseHexStringToIntColor("#000011"));
			DecrementCreditBtn.SetBackgroundDrawable(decreaseBtnImage);
			// Weight 0 keeps each arrow at its natural width, so only the amount label between
			// them stretches.
			DecrementCreditBtn.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) {
				Weight = 0
			};
			DecrementCreditBtn.SetColorFilter(Color.Rgb(0, 0, 255));
			CreditButtonContainer.AddView(DecrementCreditBtn);

			CreditAmountLabel = new TextView(m_context);
			CreditAmountLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 28);
			CreditAmountLabel.Gravity = Android.Views.GravityFlags.Center;
			// Weight 1 with a WrapContent width lets the label take all the row width left between
			// the two weight-0 arrows, and Center gravity keeps the number in the middle of that
			// space.
			CreditAmountLabel.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) {
				Weight = 1,
				Gravity = Android.Views.GravityFlags.CenterHorizontal
			};
			CreditButtonContainer.AddView(CreditAmountLabel);

			IncrementCreditBtn = new ImageButton(m_context);
			// Forwards the tap as PlusCreditButtonClicked, the same way as the decrement button.
			IncrementCreditBtn.Click += delegate (object sender, EventArgs e) {
				if (PlusCreditButtonClicked != null)
					PlusCreditButtonClicked(this, EventArgs.Empty);
			};

			var image = this.Resources.GetDrawable(Resource.Drawable.icon_chevron_right, null);
			image.SetColorFilter(AndroidUtility.ParseHexStringToColor("#000011"), PorterDuff.Mode.SrcIn);
			image.SetTint(AndroidUtility.ParseHexStringToIntColor("#000011"));

			IncrementCreditBtn.SetBackgroundDrawable(image);
			IncrementCreditBtn.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) {
				Weight = 0
			};
			IncrementCreditBtn.SetColorFilter(Color.Rgb(0, 0, 255));
			CreditButtonContainer.AddView(IncrementCreditBtn);

			ClaimCreditBtn = new Button(m_context);
			ClaimCreditBtn.SetPadding(
				AndroidUtility.ConvertDpToPixels(this, 10),
				AndroidUtility.ConvertDpToPixels(this, 5),
				AndroidUtility.ConvertDpToPixels(this, 10),
				AndroidUtility.ConvertDpToPixels(this, 5)
			);
			ClaimCreditBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#0080FF"));
			ClaimCreditBtn.TextSize = 10;
			// Forwards the tap as SubmitCreditButtonClicked.
			ClaimCreditBtn.Click += delegate (object sender, EventArgs e) {
				if (SubmitCreditButtonClicked != null)
					SubmitCreditButtonClicked(this, EventArgs.Empty);
			};
			ClaimCreditBtn.Text = LanguageManager.LocalizedWord.Claim;
			// Full-width button whose height comes from ConvertDpToPixels(this, 32), with a top
			// margin that separates it from the arrow row.
			var claimBtnLayoutParameter = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 32));
			claimBtnLayoutParameter.TopMargin = AndroidUtility.ConvertDpToPixels(this, 10);
			ClaimCreditBtn.LayoutParameters = claimBtnLayoutParameter;
			this.AddView(ClaimCreditBtn);

			WaiveCreditBtn = new Button(m_context);
			WaiveCreditBtn.SetPadding(
				AndroidUtility.ConvertDpToPixels(this, 10),
				5,
				AndroidUtility.ConvertDpToPixels(this, 10),
				5
			);
			WaiveCreditBtn.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#CC0000"));
			WaiveCreditBtn.TextSize = 10;
			// Unlike the other buttons, a waive tap first opens a confirmation dialog instead of
			// raising its event right away.
			WaiveCreditBtn.Click += delegate (object sender, EventArgs e) {
				// WaiveCreditButtonClicked is raised only from the callback passed after the Yes
				// and No labels. The last argument is null, so the other choice just closes the
				// dialog.
				DialogUtility.ShowAlertDialogWithDestructiveButton(LanguageManager.LocalizedWord.WaiveCredit, LanguageManager.LocalizedInstruction.WaiveCredit, LanguageManager.LocalizedButton.Yes, LanguageManager.LocalizedButton.No, () => {
					if (WaiveCreditButtonClicked != null)
						WaiveCreditButtonClicked(this, EventArgs.Empty);
				}, null);
			};
			WaiveCreditBtn.Text = LanguageManager.LocalizedWord.Waive;
			var waiveBtnLayoutParameter = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 32));
			waiveBtnLayoutParameter.TopMargin = AndroidUtility.ConvertDpToPixels(this, 10);
			WaiveCreditBtn.LayoutParameters = waiveBtnLayoutParameter;
			this.AddView(WaiveCreditBtn);

			// Wraps its content and is centred through its layout gravity, so the icon and the
			// text sit together in the middle of the card.
			CompletedCreditStatusContainer = new LinearLayout(this.Context);
			CompletedCreditStatusContainer.Orientation = Orientation.Horizontal;
			CompletedCreditStatusContainer.SetGravity(Android.Views.GravityFlags.Center);
			CompletedCreditStatusContainer.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) {
				Gravity = Android.Views.GravityFlags.Center,
				LeftMargin = AndroidUtility.ConvertDpToPixels(this, 10),
				TopMargin = AndroidUtility.ConvertDpToPixels(this, 10),
				RightMargin = AndroidUtility.ConvertDpToPixels(this, 10),
				BottomMargin = AndroidUtility.ConvertDpToPixels(this, 10)
			};
			this.AddView(CompletedCreditStatusContainer);

			ivCompletedCreditNotification = new ImageView(this.Context) ;
			ivCompletedCreditNotification.SetImageDrawable(this.Context.GetDrawable(Resource.Drawable.icon_completedcircle));
			ivCompletedCreditNotification.LayoutParameters = new LinearLayout.LayoutParams(
				AndroidUtility.ConvertDpToPixels(this, 32),
				AndroidUtility.ConvertDpToPixels(this, 32)
			) { Gravity = Android.Views.GravityFlags.CenterVertical };

			CompletedCreditStatusContainer.AddView(ivCompletedCreditNotification);

			tvCompletedCreditNotification = new TextView(this.Context);
			tvCompletedCreditNotification.SetTextSize(Android.Util.ComplexUnitType.Dip, 20);
			// This initial text is overwritten by LoadCreditStateInterface in every finished
			// state.
			tvCompletedCreditNotification.Text = LanguageManager.LocalizedWord.Claimed;
			tvCompletedCreditNotification.Gravity = Android.Views.GravityFlags.CenterVertical;
			tvCompletedCreditNotification.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			CompletedCreditStatusContainer.AddView(tvCompletedCreditNotification);

			// Applies the default state, CreditClaimed, to the newly built children.
			LoadCreditStateInterface();
		}
		#endregion Constructor

		#region Private Methods

		/// <summary>
		/// Sets visibility for all controls from m_actionState. An unlisted state value changes
		/// nothing.
		/// </summary>
		private void LoadCreditStateInterface()
		{
			if (m_actionState == CreditInfoActionState.CreditClaimed || m_actionState == CreditInfoActionState.CreditWaived)
			{
				// The arrows become Invisible rather than Gone, so they keep their space and the
				// amount label stays in the same centred spot. Claim and waive become Gone and
				// their space is removed.
				DecrementCreditBtn.Visibility = ViewStates.Invisible;
				IncrementCreditBtn.Visibility = ViewStates.Invisible;
				ClaimCreditBtn.Visibility = ViewStates.Gone;
				WaiveCreditBtn.Visibility = ViewStates.Gone;
				CompletedCreditStatusContainer.Visibility = ViewStates.Visible;

				// Only the status text differs between the two finished states. The icon is the
				// same for both.
				if (m_actionState == CreditInfoActionState.CreditClaimed)
					tvCompletedCreditNotification.Text = LanguageManager.LocalizedWord.Claimed;
				else
					tvCompletedCreditNotification.Text = LanguageManager.LocalizedWord.Waived;
			}
			else if (m_actionState == CreditInfoActionState.CanClaimCredit)
			{
				// Claim is possible but waive is not, so the waive button and the status row take
				// no space.
				DecrementCreditBtn.Visibility = ViewStates.Visible;
				IncrementCreditBtn.Visibility = ViewStates.Visible;
				ClaimCreditBtn.Visibility = ViewStates.Visible;
				WaiveCreditBtn.Visibility = ViewStates.Gone;
				CompletedCreditStatusContainer.Visibility = ViewStates.Gone;
			}
			else if (m_actionState == CreditInfoActionState.CanClaimOrWaiveCredit)
			{
				// Same as CanClaimCredit, except that the waive button is also visible below the
				// claim button.
				DecrementCreditBtn.Visibility = ViewStates.Visible;
				IncrementCreditBtn.Visibility = ViewStates.Visible;
				ClaimCreditBtn.Visibility = ViewStates.Visible;
				WaiveCreditBtn.Visibility = ViewStates.Visible;
				CompletedCreditStatusContainer.Visibility = ViewStates.Gone;
			}
		}

		#endregion
	}
}
