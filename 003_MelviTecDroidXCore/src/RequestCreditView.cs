/*
 * Shows a grid of credit types that a user can claim or waive for a completed learning activity or
 * exam, and sends each choice through the view model. The activity takes the learning activity or
 * exam from the shared AndroidStateActivity singleton when its view model is created, and fetches
 * the credit data on resume. It then builds one CustomClaimCreditLayout cell per CreditInfo, in
 * list order. The plus, minus, submit and waive handlers map a cell back to its CreditInfo by the
 * cell's child index, so grid order must match the view model's list. Submitting a credit with
 * required data fields first opens an overlay card that collects those fields, and only its submit
 * button sends the request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.View;
using AndroidX.GridLayout.Widget;
using MelviTec.BusinessModel;
using MelviTec.DroidXCore;
using static MelviTec.WebserviceHelper.CreditRequestReturnObj;
using GridLayout = AndroidX.GridLayout.Widget.GridLayout;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Listing screen size, layout and orientation in ConfigurationChanges keeps Android from
    /// recreating the activity on rotation or resize, so OnCreate and CreateViewModel do not run
    /// again and the consumed handoff in AndroidStateActivity is not needed a second time.
    /// AdjustResize shrinks the window when the soft keyboard opens, which keeps the overlay's
    /// inputs reachable.
    /// </summary>
    [Activity(Label = "RequestCreditView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.ScreenLayout | Android.Content.PM.ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class RequestCreditView : OasisAppCompatActivityBase
    {
        /// <summary>
        /// Set only by CreateViewModel. OnCreate reads its Title, so it must already exist by the
        /// time the toolbar is set up.
        /// </summary>
        public MelviTec.ViewModel.RequestCreditViewModel ViewModel { get; private set; }
        /// <summary>
        /// Copies of the handoff objects taken from AndroidStateActivity. At most one is non-null,
        /// depending on which source built the view model.
        /// </summary>
        UserLearningActivity m_userLearningActivity = null;
        UserExam m_userExam = null;

        AndroidX.AppCompat.Widget.Toolbar toolbar;
        /// <summary>
        /// Each child is a cell whose index equals the index of its CreditInfo in
        /// ViewModel.CreditRequestInfoList. Every cell handler depends on this.
        /// </summary>
        GridLayout m_requestCreditGridLayout;
        /// <summary>
        /// Full-screen overlay that hosts the additional-info card. It starts invisible and is
        /// shown and hidden by changing its Visibility.
        /// </summary>
        ConstraintLayout m_requestCreditOverlay;
        /// <summary>
        /// Created the first time DisplayAdditionalInfo runs and reused after that, so its event
        /// handlers are attached only once.
        /// </summary>
        AdditionalInfoIsland m_additionalInfoIsland;
        List<CustomClaimCreditLayout> m_claimCreditContainerList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When a crash has been recorded, no layout is set and none of the view fields are
            // assigned. OnResume checks the same flag so that it never touches those null fields.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.RequestCreditLayout);

                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = this.ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_requestCreditGridLayout = FindViewById<GridLayout>(Resource.Id.requestcredit_gridlayout);
                m_requestCreditOverlay = FindViewById<ConstraintLayout>(Resource.Id.requestcredit_additionalInfoOverlay);
                // Invisible, not Gone, so the overlay keeps its size and the card's constraints
                // resolve before it is first shown.
                m_requestCreditOverlay.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Builds the view model from whichever object was handed over through
        /// AndroidStateActivity. A learning activity takes priority when both are set. If neither
        /// is set, an exception is thrown and the activity cannot start.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // The RequestCreditViewModel constructor takes in a UserLearningActivity or UserExam and CreditRequestReturnObj, so we have to get that here.
            if (AndroidStateActivity.Instance.UserLearningActivity != null)
            {
                m_userLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;
                this.ViewModel = new MelviTec.ViewModel.RequestCreditViewModel(m_userLearningActivity, null);
                // Clearing the shared slot consumes the handoff, so a later screen cannot pick up
                // the same object by mistake.
                AndroidStateActivity.Instance.UserLearningActivity = null;
            }
            else if (AndroidStateActivity.Instance.UserExam != null)
            {
                m_userExam = AndroidStateActivity.Instance.UserExam;
                this.ViewModel = new MelviTec.ViewModel.RequestCreditViewModel(m_userExam, null);
                AndroidStateActivity.Instance.UserExam = null;
            }
            else
            {
                throw new Exception("Need UserExam Or UserLearningActivity to create RequestCreditViewModel");
            }
        }

        /// <summary>
        /// Runs on every resume, so coming back to the screen rebuilds the grid from the view
        /// model's current data.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                RetrieveCreditRequest();
            }
        }

        /// <summary>
        /// The first call fetches the data. Later calls only rebuild the grid from the data already
        /// held. If the fetch returns false, the grid is left as it was and nothing is rebuilt.
        /// </summary>
        private async void RetrieveCreditRequest()
        {
            if (!this.ViewModel.HasRetrievedCreditRequestData)
            {
                bool result = await this.ViewModel.RetrieveCreditRequestInformation();
                if (result)
                    LoadCreditRequestView();
            }
            else
            {
                LoadCreditRequestView();
            }
        }

        /// <summary>
        /// Rebuilds every cell from scratch. The grid is emptied first so that cell indexes start
        /// again at zero and keep matching the list.
        /// </summary>
        private void LoadCreditRequestView()
        {
            m_requestCreditGridLayout.RemoveAllViews();

            //set up our columns
            int numColumns = 2;
            if (!Utility.GetUserInterfaceIdiomIsPhone())
                numColumns = 3;

            // Rounds up so that a partly filled last row still gets a row. For example, 5 credits
            // use 3 rows with 2 columns (5/2 = 2.5, rounded up to 3) or 2 rows with 3 columns. An
            // empty list gives 0 rows.
            int numRows = (int)Math.Ceiling(this.ViewModel.CreditRequestInfoList.Count / (double)numColumns);

            //we want the columns to fill all the way across
            m_requestCreditGridLayout.ColumnCount = numColumns;
            m_requestCreditGridLayout.RowCount = numRows;

            //clear out our list since we're about to recreate our cells
            m_claimCreditContainerList = new List<CustomClaimCreditLayout>();

            // Undefined start with weight 1 lets the grid place cells in order. Every row and
            // column gets an equal share of the space.
            GridLayout.Spec rowSpec = GridLayout.InvokeSpec(GridLayout.Undefined, 1f);
            GridLayout.Spec columnSpec = GridLayout.InvokeSpec(GridLayout.Undefined, 1f);


            for (int i = 0; i < this.ViewModel.CreditRequestInfoList.Count; i++)
            {
                CreditInfo aCreditInfo = this.ViewModel.CreditRequestInfoList[i];
                CustomClaimCreditLayout claimCreditCell = new CustomClaimCreditLayout(this);
                // Removing each handler before adding it guarantees a single subscription per
                // event. On a freshly created cell the removal does nothing.
                claimCreditCell.MinusCreditButtonClicked -= DeductCreditClicked;
                claimCreditCell.PlusCreditButtonClicked -= PlusCreditClicked;
                claimCreditCell.WaiveCreditButtonClicked -= HandleCreditInfoWaiveButtonClicked;
                claimCreditCell.SubmitCreditButtonClicked -= HandleCreditInfoSubmitButtonClicked;

                claimCreditCell.MinusCreditButtonClicked += DeductCreditClicked;
                claimCreditCell.PlusCreditButtonClicked += PlusCreditClicked;
                claimCreditCell.WaiveCreditButtonClicked += HandleCreditInfoWaiveButtonClicked;
                claimCreditCell.SubmitCreditButtonClicked += HandleCreditInfoSubmitButtonClicked;

                // Fills the cell's labels, buttons and action state before it is laid out.
                UpdateClaimCreditContainer(claimCreditCell, aCreditInfo);
                
                GridLayout.LayoutParams gridCellContainerLayoutParam = new GridLayout.LayoutParams(rowSpec, columnSpec);
                gridCellContainerLayoutParam.Width = 0; // it's okay for our width to be 0 since we're using MATCH CONSTRAINT for some of that container's children that affect the width
                gridCellContainerLayoutParam.Height = ViewGroup.LayoutParams.WrapContent;
                gridCellContainerLayoutParam.SetGravity(GravityFlags.FillHorizontal);
                // These margins are raw pixels, not dp, so the gap between cells changes with
                // screen density.
                gridCellContainerLayoutParam.SetMargins(10, 10, 10, 10);


                claimCreditCell.LayoutParameters = gridCellContainerLayoutParam;

                // Cells are added in list order, which is what makes IndexOfChild usable as a list
                // index in the click handlers.
                m_requestCreditGridLayout.AddView(claimCreditCell);

                m_claimCreditContainerList.Add(claimCreditCell);

            }

        }

        /// <summary>
        /// Copies one CreditInfo into a cell. It is called after every change so that the cell's
        /// buttons and state follow the data.
        /// </summary>
        public void UpdateClaimCreditContainer(CustomClaimCreditLayout aContainer, CreditInfo aData)
        {
            aContainer.CreditTypeLabel.SetText(aData.CreditTypeName, TextView.BufferType.Normal);
            aContainer.MaxCreditValue = aData.MaxCreditAllowed;

            //we don't want our container to display a "null" value, so if the container's value is null, we want to have it start at 0
            aContainer.CreditAmountLabel.SetText((aData.RequestedCreditAmount ?? 0).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture), TextView.BufferType.Normal);

            // Plus stays enabled only while the amount is below the maximum. For example, with a
            // maximum of 1 and an amount of 0.75 it is enabled; at 1 it is disabled.
            aContainer.IncrementCreditBtn.Enabled = (aData.RequestedCreditAmount ?? 0) < aData.MaxCreditAllowed;

            // Minus is enabled only above 0.25, so 0.25 is the lowest value a user can step down
            // to. For example, 0.5 steps to 0.25 and then minus is disabled. A null amount
            // compares as false and also disables minus.
            aContainer.DecrementCreditBtn.Enabled = aData.RequestedCreditAmount > 0.25;


            // The checks run in priority order: claimed, then waived, then claim-or-waive when
            // waiving is allowed, and otherwise claim only.
            if (aData.HasRequestedCredit)
            {
                aContainer.ActionState = CustomClaimCreditLayout.CreditInfoActionState.CreditClaimed;
            }
            else if (aData.HasWaivedCredit)
            {
                aContainer.ActionState = CustomClaimCreditLayout.CreditInfoActionState.CreditWaived;
            }
            else if (aData.HasWaivedCredit == false && aData.AllowWaiveCredit == true)
            {
                aContainer.ActionState = CustomClaimCreditLayout.CreditInfoActionState.CanClaimOrWaiveCredit;
            }
            else
            {
                aContainer.ActionState = CustomClaimCreditLayout.CreditInfoActionState.CanClaimCredit;
            }
        }

        /// <summary>
        /// Takes the amount shown in the label, not the stored value, and subtracts one 0.25 step.
        /// For example, "1.5" becomes 1.25. The view model receives the new value and the cell is
        /// then redrawn from the data.
        /// </summary>
        public void DeductCreditClicked(Object sender, EventArgs e)
        {
            CustomClaimCreditLayout requestCreditContainer = (CustomClaimCreditLayout)sender;
            int index = m_requestCreditGridLayout.IndexOfChild(requestCreditContainer);
            CreditInfo data = this.ViewModel.CreditRequestInfoList[index];

            // Parsing with the invariant culture matches the formatting in
            // UpdateClaimCreditContainer, so a decimal point is read correctly on any device
            // locale.
            double valToSubtract = double.Parse(requestCreditContainer.CreditAmountLabel.Text, System.Globalization.CultureInfo.InvariantCulture);
            valToSubtract = valToSubtract - 0.25;
            this.ViewModel.HandleCreditInfoValueChanged(data.CreditTypeID, valToSubtract);

            UpdateClaimCreditContainer(requestCreditContainer, data);
        }

        /// <summary>
        /// Mirror of DeductCreditClicked with a +0.25 step. For example, "0.75" becomes 1.0 and is
        /// shown again as "1".
        /// </summary>
        public void PlusCreditClicked(Object sender, EventArgs e)
        {
            CustomClaimCreditLayout requestCreditContainer = (CustomClaimCreditLayout)sender;
            int index = m_requestCreditGridLayout.IndexOfChild(requestCreditContainer);
            CreditInfo data = this.ViewModel.CreditRequestInfoList[index];

            double valToAdd = double.Parse(requestCreditContainer.CreditAmountLabel.Text, System.Globalization.CultureInfo.InvariantCulture);
            valToAdd = valToAdd + 0.25;
            this.ViewModel.HandleCreditInfoValueChanged(data.CreditTypeID, valToAdd);

            UpdateClaimCreditContainer(requestCreditContainer, data);
        }

        /// <summary>
        /// Credits that need extra data fields open the overlay instead of being sent. Any other
        /// credit is sent at once, and its cell is redrawn after the await whatever the result.
        /// </summary>
        private async void HandleCreditInfoSubmitButtonClicked(Object sender, EventArgs eventArgs)
        {
            CustomClaimCreditLayout _cell = (CustomClaimCreditLayout)sender;
            int index = m_requestCreditGridLayout.IndexOfChild(_cell);
            CreditInfo _cellData = this.ViewModel.CreditRequestInfoList[index];

            if (_cellData.RequiredDataFieldList.Count > 0)
            {
                //Load additional input
                DisplayAdditionalInfo(_cellData);
            }
            else
            {
                bool crediInfoSubmitResult = await this.ViewModel.SubmitCreditRequest(_cellData);

                UpdateClaimCreditContainer(_cell, _cellData);
            }
        }

        /// <summary>
        /// Sends a waiver for the cell's credit and then redraws the cell, so its action state can
        /// switch to waived.
        /// </summary>
        private async void HandleCreditInfoWaiveButtonClicked(Object sender, EventArgs eventArgs)
        {
            CustomClaimCreditLayout _cell = (CustomClaimCreditLayout)sender;

            int index = m_requestCreditGridLayout.IndexOfChild(_cell);
            CreditInfo _cellData = this.ViewModel.CreditRequestInfoList[index];
            await this.ViewModel.SubmitCreditWaiver(_cellData);

            UpdateClaimCreditContainer(_cell, _cellData);
        }
 
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow acts like the back button.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Fades the overlay out over 500 ms without sending anything. Edits typed into the card
        /// are already stored on the CreditInfo's data fields and stay there.
        /// </summary>
        private void HandleAdditionalInfoIslandCancelButtonClicked(object sender, EventArgs e)
        {
            Android.Views.Animations.AlphaAnimation fadeOutAnimation = new Android.Views.Animations.AlphaAnimation(1f, 0f);
            fadeOutAnimation.Duration = 500;
            m_requestCreditOverlay.StartAnimation(fadeOutAnimation);
            // A view animation does not change the view's real alpha. Without setting Invisible at
            // the end, the overlay would appear again at full opacity after the fade.
            fadeOutAnimation.AnimationEnd += (object sender1, Android.Views.Animations.Animation.AnimationEndEventArgs e1) =>
            {
                this.m_requestCreditOverlay.Visibility = ViewStates.Invisible;
            };
        }

        /// <summary>
        /// Sends the credit that the card was loaded with, then hides the overlay at once. The cell
        /// to redraw is found by the CreditInfo's index in the list, which equals the cell's index
        /// in the grid.
        /// </summary>
        private async void HandleAdditionalInfoIslandSubmitButtonClicked(object sender, EventArgs e)
        {
            bool result = await this.ViewModel.SubmitCreditRequest(this.m_additionalInfoIsland.CreditInfoToSubmit);

            // Alpha is left at 0 here. DisplayAdditionalInfo sets it back to 1 before showing the
            // overlay again.
            this.m_requestCreditOverlay.Alpha = 0;
            this.m_requestCreditOverlay.Visibility = ViewStates.Invisible;

            int index = this.ViewModel.CreditRequestInfoList.IndexOf(this.m_additionalInfoIsland.CreditInfoToSubmit);
            CustomClaimCreditLayout _cell = (CustomClaimCreditLayout)m_requestCreditGridLayout.GetChildAt(index);

            UpdateClaimCreditContainer(_cell, this.m_additionalInfoIsland.CreditInfoToSubmit);
        }

        /// <summary>
        /// Builds the card on first use, loads the given credit's fields into it, and fades the
        /// overlay in over 500 ms.
        /// </summary>
        public void DisplayAdditionalInfo(CreditInfo aCreditInfo)
        {
            if (m_additionalInfoIsland == null)
            {
                ConstraintSet constraintSet = new ConstraintSet();

                m_additionalInfoIsland = new AdditionalInfoIsland(this);
                m_additionalInfoIsland.Id = View.GenerateViewId();
                m_additionalInfoIsland.CancelButtonClicked += HandleAdditionalInfoIslandCancelButtonClicked;
                m_additionalInfoIsland.SubmitButtonClicked += HandleAdditionalInfoIslandSubmitButtonClicked;

                // A size of 0 lets the ConstraintSet decide the card's size from its constraints:
                // 20 dp from each side, 50 dp from the top and bottom, and no larger than 360 by
                // 500 dp.
                m_additionalInfoIsland.LayoutParameters = new ViewGroup.LayoutParams(0, 0);

                constraintSet.Connect(m_additionalInfoIsland.Id, ConstraintSet.Left, m_requestCreditOverlay.Id, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(this, 20));
                constraintSet.Connect(m_additionalInfoIsland.Id, ConstraintSet.Right, m_requestCreditOverlay.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(this, 20));
                constraintSet.Connect(m_additionalInfoIsland.Id, ConstraintSet.Top, m_requestCreditOverlay.Id, ConstraintSet.Top, AndroidUtility.ConvertDpToPixels(this, 50));
                constraintSet.Connect(m_additionalInfoIsland.Id, ConstraintSet.Bottom, m_requestCreditOverlay.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(this, 50));

                constraintSet.ConstrainMaxWidth(m_additionalInfoIsland.Id, AndroidUtility.ConvertDpToPixels(this, 360));
                constraintSet.ConstrainMaxHeight(m_additionalInfoIsland.Id, AndroidUtility.ConvertDpToPixels(this, 500));

                // The card has to be a child of the overlay before ApplyTo, because the
                // ConstraintSet is applied to children by view id.
                m_requestCreditOverlay.AddView(m_additionalInfoIsland);

                constraintSet.ApplyTo(m_requestCreditOverlay);
            }

            m_additionalInfoIsland.LoadAdditionalInfoInterface(aCreditInfo);

            m_requestCreditOverlay.Alpha = 1;
            m_requestCreditOverlay.Visibility = ViewStates.Visible;
            Android.Views.Animations.AlphaAnimation fadeInAnimation = new Android.Views.Animations.AlphaAnimation(0, 1);
            fadeInAnimation.Duration = 500;
            m_requestCreditOverlay.StartAnimation(fadeInAnimation);
        }

        /// <summary>
        /// White card with a scrolling list of labeled inputs, one per required data field, above
        /// Cancel and Submit buttons that split the bottom row. Text typed into an input is written
        /// straight to its CustomDataField. Date fields open a shared DatePickerDialog instead of
        /// the keyboard.
        /// </summary>
        private class AdditionalInfoIsland : RelativeLayout
        {
            public event EventHandler<EventArgs> CancelButtonClicked;
            public event EventHandler<EventArgs> SubmitButtonClicked;

            TextView tvAdditionalInfoInstruction;
            ScrollView svAdditionalInfo;
            LinearLayout layoutScrollViewMainLayout;
            Android.Views.View vwAdditionalInfoHorizontalCenterGuideline;
            Button btnAdditionalInfoSubmit;
            Button btnAdditionalInfoCancel;

            /// <summary>
            /// Parallel to the loaded CreditInfo's RequiredDataFieldList. Position n in the input
            /// list is the input for field n, and every input handler finds its field this way.
            /// </summary>
            List<TextView> m_additionalInfoLabelList;
            List<EditText> m_additionalInfoInputList;
            CreditInfo m_creditInfoToSubmit;

            DatePickerDialog m_datePickerDialog;
            /// <summary>
            /// The input that a picked date is written into. It is set by a click or by gaining
            /// focus, and cleared when focus leaves or the date dialog closes.
            /// </summary>
            EditText m_currentlyEditingInput;

            public CreditInfo CreditInfoToSubmit { get { return m_creditInfoToSubmit; } }
            public ScrollView AdditionalInfoScrollView { get { return svAdditionalInfo; } }
            public List<TextView> AdditionalInfoLabelList { get { return m_additionalInfoLabelList; } }
            public List<EditText> AdditionalInfoInputList { get { return m_additionalInfoInputList; } }

            public AdditionalInfoIsland(Context context) : base(context)
            {
                this.SetBackgroundColor(Android.Graphics.Color.White);
                this.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));

                m_additionalInfoLabelList = new List<TextView>();
                m_additionalInfoInputList = new List<EditText>();

                // A zero-size view centered in the card. Cancel ends at its right edge and Submit
                // starts at its left edge, so each button takes half the width.
                vwAdditionalInfoHorizontalCenterGuideline = new Android.Views.View(context);
                vwAdditionalInfoHorizontalCenterGuideline.Id = Android.Views.View.GenerateViewId();
                LayoutParams vwAdditionalInfoHorizontalCenterGuidelineLayout = new LayoutParams(0, 0);
                vwAdditionalInfoHorizontalCenterGuidelineLayout.AddRule(LayoutRules.CenterInParent);
                vwAdditionalInfoHorizontalCenterGuideline.LayoutParameters = vwAdditionalInfoHorizontalCenterGuidelineLayout;

                this.AddView(vwAdditionalInfoHorizontalCenterGuideline);

                btnAdditionalInfoCancel = new Button(context);
                btnAdditionalInfoCancel.Id = Android.Views.View.GenerateViewId();
                btnAdditionalInfoCancel.Text = LanguageManager.LocalizedButton.Cancel;
                btnAdditionalInfoCancel.SetTextColor(Android.Graphics.Color.White);
                btnAdditionalInfoCancel.SetTextSize(Android.Util.ComplexUnitType.Sp, 12);
                btnAdditionalInfoCancel.SetBackgroundColor(new Android.Graphics.Color(225, 225, 225));
                btnAdditionalInfoCancel.SetPadding(AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5));
                LayoutParams btnAdditionalInfoCancelLayout = new LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 32));
                btnAdditionalInfoCancelLayout.AddRule(LayoutRules.AlignParentLeft);
                btnAdditionalInfoCancelLayout.AddRule(LayoutRules.AlignRight, vwAdditionalInfoHorizontalCenterGuideline.Id);
                btnAdditionalInfoCancelLayout.AddRule(LayoutRules.AlignParentBottom);
                btnAdditionalInfoCancelLayout.LeftMargin = AndroidUtility.ConvertDpToPixels(this, 10);
                btnAdditionalInfoCancelLayout.RightMargin = AndroidUtility.ConvertDpToPixels(this, 10);
                btnAdditionalInfoCancel.LayoutParameters = btnAdditionalInfoCancelLayout;
                // The button is passed on as the sender, not the card. The activity's handlers do
                // not use it.
                btnAdditionalInfoCancel.Click += (object sender, EventArgs e) =>
                {
                    if (CancelButtonClicked != null)
                        CancelButtonClicked(sender, e);
                };
                this.AddView(btnAdditionalInfoCancel);

                btnAdditionalInfoSubmit = new Button(context);
                btnAdditionalInfoSubmit.Id = Android.Views.View.GenerateViewId();
                btnAdditionalInfoSubmit.Text = LanguageManager.LocalizedWord.Submit;
                btnAdditionalInfoSubmit.SetTextColor(Android.Graphics.Color.White);
                btnAdditionalInfoSubmit.SetTextSize(Android.Util.ComplexUnitType.Sp, 12);
                btnAdditionalInfoSubmit.SetBackgroundColor(new Android.Graphics.Color(0, 128, 255));
                btnAdditionalInfoSubmit.SetPadding(AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5));
                LayoutParams btnAdditionalInfoSubmitLayout = new LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 32));
                btnAdditionalInfoSubmitLayout.AddRule(LayoutRules.AlignLeft, vwAdditionalInfoHorizontalCenterGuideline.Id);
                btnAdditionalInfoSubmitLayout.AddRule(LayoutRules.AlignParentRight);
                btnAdditionalInfoSubmitLayout.AddRule(LayoutRules.AlignParentBottom);
                btnAdditionalInfoSubmitLayout.LeftMargin = AndroidUtility.ConvertDpToPixels(this, 10);
                btnAdditionalInfoSubmitLayout.RightMargin = AndroidUtility.ConvertDpToPixels(this, 10);
                btnAdditionalInfoSubmit.LayoutParameters = btnAdditionalInfoSubmitLayout;
                btnAdditionalInfoSubmit.Click += (object sender, EventArgs e) =>
                {
                    if (SubmitButtonClicked != null)
                        SubmitButtonClicked(sender, e);
                };
                this.AddView(btnAdditionalInfoSubmit);

                svAdditionalInfo = new ScrollView(context);
                svAdditionalInfo.Id = Android.Views.View.GenerateViewId();
                LayoutParams svAdditionalInfoLayout = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                svAdditionalInfoLayout.AddRule(LayoutRules.AlignParentTop);
                svAdditionalInfoLayout.AddRule(LayoutRules.CenterHorizontal);
                // The scroll area fills the space above the buttons, with a 10 dp gap.
                svAdditionalInfoLayout.AddRule(LayoutRules.Above, btnAdditionalInfoSubmit.Id);
                svAdditionalInfoLayout.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 10);
                svAdditionalInfo.LayoutParameters = svAdditionalInfoLayout;
                this.AddView(svAdditionalInfo);

                layoutScrollViewMainLayout = new LinearLayout(context);
                layoutScrollViewMainLayout.Id = Android.Views.View.GenerateViewId();
                layoutScrollViewMainLayout.Orientation = Orientation.Vertical;
                layoutScrollViewMainLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                svAdditionalInfo.AddView(layoutScrollViewMainLayout);

                // Created once but not added here. LoadAdditionalInfoInterface adds it back as the
                // first child on every load.
                tvAdditionalInfoInstruction = new TextView(context);
                tvAdditionalInfoInstruction.Id = Android.Views.View.GenerateViewId();
                tvAdditionalInfoInstruction.Text = "";
                LinearLayout.LayoutParams additionalInfoInstructionLayout = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                additionalInfoInstructionLayout.BottomMargin = AndroidUtility.ConvertDpToPixels(this, 10);
                tvAdditionalInfoInstruction.LayoutParameters = additionalInfoInstructionLayout;

                m_datePickerDialog = new DatePickerDialog(context);
                m_datePickerDialog.DateSet += HandleDatePickerDialogDateSet;
                m_datePickerDialog.DismissEvent += HandleDatePickerDialogDismiss;



            }

            /// <summary>
            /// Replaces all labels and inputs with ones for the given credit, in field order, and
            /// rebuilds the index mapping that the handlers use.
            /// </summary>
            public void LoadAdditionalInfoInterface(CreditInfo aCreditInfo)
            {
                m_creditInfoToSubmit = aCreditInfo;
                layoutScrollViewMainLayout.RemoveAllViews();
                m_additionalInfoLabelList.Clear();
                m_additionalInfoInputList.Clear();

                tvAdditionalInfoInstruction.Text = aCreditInfo.AdditionalInfoInstruction;
                layoutScrollViewMainLayout.AddView(tvAdditionalInfoInstruction);

                foreach (CustomDataField cDataField in m_creditInfoToSubmit.RequiredDataFieldList)
                {
                    TextView cDataField_TV = new TextView(Context);
                    m_additionalInfoLabelList.Add(cDataField_TV);

                    cDataField_TV.Text = cDataField.FieldName;
                    cDataField_TV.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    layoutScrollViewMainLayout.AddView(cDataField_TV);

                    EditText cDataField_ET = new EditText(Context);
                    m_additionalInfoInputList.Add(cDataField_ET);

                    // The starting text is set before TextChanged is attached, so filling the
                    // input does not run the text handler.
                    cDataField_ET.Text = cDataField.CurrentFieldValue;
                    cDataField_ET.Hint = LanguageManager.LocalizedWord.EnterDataFieldName(cDataField.FieldName);

                    switch (cDataField.FieldTypeEnum)
                    {
                        case CustomDataField.DataFieldType.Date:
                            // Date inputs open no keyboard and cannot take focus. A click is the
                            // only way to edit them, and a click opens the date picker.
                            cDataField_ET.InputType = Android.Text.InputTypes.Null;
                            cDataField_ET.Focusable = false;
                            break;
                        case CustomDataField.DataFieldType.Decimal:
                            cDataField_ET.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;
                            break;
                        case CustomDataField.DataFieldType.Integer:
                            cDataField_ET.InputType = Android.Text.InputTypes.ClassNumber;
                            break;
                        default:
                            cDataField_ET.InputType = Android.Text.InputTypes.ClassText;
                            break;
                    }

                    cDataField_ET.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                    cDataField_ET.Click += HandleAdditionalInfoInputClick;
                    cDataField_ET.TextChanged += HandleAdditionalInfoInputTextChanged;
                    cDataField_ET.FocusChange += HandleAdditionalInfoInputFocusChange;

                    layoutScrollViewMainLayout.AddView(cDataField_ET);
                }
            }

            /// <summary>
            /// Takes focus away from the previous input and records the clicked one as current. For
            /// a date field, the dialog opens on the field's stored date when it parses in the
            /// current culture, and on today otherwise.
            /// </summary>
            private void HandleAdditionalInfoInputClick(object sender, EventArgs e)
            {
                EditText senderET = sender as EditText;

                if (m_currentlyEditingInput != null)
                {
                    m_currentlyEditingInput.ClearFocus();
                }

                m_currentlyEditingInput = senderET;

                int index = m_additionalInfoInputList.IndexOf(senderET);
                CustomDataField senderCustomDataField = m_creditInfoToSubmit.RequiredDataFieldList[index];

                if (senderCustomDataField.FieldTypeEnum == CustomDataField.DataFieldType.Date)
                {
                    DateTime dateToUse = DateTime.Today;
                    // TryParse sets its output to the default value when it fails, so today is
                    // assigned again here.
                    if (!DateTime.TryParse(senderCustomDataField.CurrentFieldValue, out dateToUse))
                        dateToUse = DateTime.Today;
                    m_datePickerDialog.DatePicker.DateTime = dateToUse;
                    m_datePickerDialog.Show();
                }
            }

            /// <summary>
            /// For decimal fields, keeps at most one decimal point and adds a leading zero. For
            /// example, "1.2.3" is cut at the second point to "1.2", and ".5" becomes "0.5".
            /// Setting Text raises this handler again, but the fixed text passes unchanged. Every
            /// field then stores the text as its current value.
            /// </summary>
            private void HandleAdditionalInfoInputTextChanged(object sender, Android.Text.TextChangedEventArgs e)
            {
                EditText senderET = (EditText)sender;

                int index = m_additionalInfoInputList.IndexOf(senderET);
                CustomDataField senderCustomDataField = m_creditInfoToSubmit.RequiredDataFieldList[index];

                if (senderCustomDataField.FieldTypeEnum == CustomDataField.DataFieldType.Decimal)
                {
                    var matches = System.Text.RegularExpressions.Regex.Matches(senderET.Text, @"\.");
                    if (matches.Count > 1)
                        senderET.Text = senderET.Text.Remove(matches[1].Index);
                    else if (matches.Count == 1)
                    {
                        if (matches[0].Index == 0)
                            senderET.Text = "0" + senderET.Text;
                    }
                }

                senderCustomDataField.CurrentFieldValue = senderET.Text;

            }

            /// <summary>
            /// Tracks the focused input. Only the input that is current is cleared when it loses
            /// focus, so focus moving away from some other input does not drop the current one.
            /// </summary>
            private void HandleAdditionalInfoInputFocusChange(object sender, FocusChangeEventArgs e)
            {
                if (e.HasFocus && sender is EditText)
                {
                    m_currentlyEditingInput = (EditText)sender;
                }
                else if (!e.HasFocus && sender == m_currentlyEditingInput)
                {
                    m_currentlyEditingInput = null;
                }
            }

            /// <summary>
            /// Writes the picked date as month/day/year without leading zeros. The text change also
            /// passes through the text handler. The field's value is then set explicitly through
            /// the input's index.
            /// </summary>
            private void HandleDatePickerDialogDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
            {
                if (m_currentlyEditingInput != null)
                {
                    m_currentlyEditingInput.Text = e.Date.ToString("M/d/yyyy");

                    int index = m_additionalInfoInputList.IndexOf(m_currentlyEditingInput);
                    m_creditInfoToSubmit.RequiredDataFieldList[index].CurrentFieldValue = m_currentlyEditingInput.Text;
                }
            }

            /// <summary>
            /// Clearing the current input means a later date choice only goes to an input that has
            /// been clicked again.
            /// </summary>
            private void HandleDatePickerDialogDismiss(object sender, EventArgs e)
            {
                m_currentlyEditingInput = null;
            }
        }

    }

}
