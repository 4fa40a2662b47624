/*
 * Builds, entirely in code, an Android screen that shows the prerequisites of one learning
 * activity for one user, grouped into up to four cards by rule kind. CreateViewModel takes the
 * learning activity and user ID from the shared AndroidStateActivity singleton and builds a
 * PrerequisiteDetailViewModel from them. OnCreate then reads that view model to lay out a toolbar,
 * a divider and a scrolling column holding the name, an HTML description and the cards. Each
 * PrerequisiteContentCard reads its rows from the parent's view model and fills one
 * PrerequisiteContainerContent per prerequisite through UpdatePrerequisiteContainerView. On every
 * resume after the first, the view model reloads progress and each card redraws its existing rows
 * in place. Tapping a row calls AccessActivity on that prerequisite's ActivityData.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using AndroidX.AppCompat.App;
using System.Linq;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Because orientation and screen size changes are declared as handled here, rotating the
    /// device does not recreate the activity. The views built in OnCreate, the card list and the
    /// first-load flag all survive the change.
    /// </summary>
    [Activity(Label = "PrerequisiteDetailView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = (Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize))]
    public class PrerequisiteDetailView : OasisAppCompatActivityBase
    {
        private AndroidX.AppCompat.Widget.Toolbar toolbar;
        /// <summary>
        /// Holds the 1dp gray line placed directly under the toolbar.
        /// </summary>
        private LinearLayout m_dividerLayout;
        private LinearLayout m_mainLinearLayout;

        private ScrollView m_prerequisiteScrollView;
        private LinearLayout m_prerequisiteContentLinearLayout;
        private TextView m_prerequsiteNameTextView;
        private TextView m_prerequsiteDescriptionTextView;
        /// <summary>
        /// Colored block that holds the card-section title and every prerequisite card. Its
        /// background color comes from the view model.
        /// </summary>
        private LinearLayout m_prerequisiteCardLinearLayout;
        private TextView m_prerequisiteTitle;

        /// <summary>
        /// Cards in the order they were added to the screen, so OnResume can ask each one to
        /// reload. It stays null when the crash flag skips the layout code in OnCreate.
        /// </summary>
        private List<PrerequisiteContentCard> PrerequisiteContentCardList;

        /// <summary>
        /// Set only in CreateViewModel. OnCreate and every card constructor read it, so it must
        /// exist before any of the layout code runs.
        /// </summary>
        public ViewModel.PrerequisiteDetailViewModel ViewModel { get; private set; }

        /// <summary>
        /// Kept so OnDestroy can tell whether the shared singleton still holds the same learning
        /// activity before clearing it.
        /// </summary>
        private BusinessModel.LearningActivity TargetLearningActivity { get; set; }
        private int UserID { get; set; }

        /// <summary>
        /// Builds the whole view tree in code, with no XML layout. The steps run in a fixed order:
        /// root, toolbar, divider, scroll column, name, description, card block, then one card for
        /// each non-empty prerequisite list.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            // When the shared state reports a crash, no content view is set and no card is built.
            // OnResume checks the same flag, so it never walks the null card list.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                //>NOTE [Reminder][2022 May 11]: Scheme of this Activity, which is contained in AppCompatActivity
                //>NOTE [Reminder][2022 May 11]: m_mainLinearLayout
                //> Toolbar
                //> Divider Bline
                //> ScrollView
                //>> m_prerequisiteContentLinearLayout
                //>> Card m_prerequsiteNameTextView
                //>> Card m_prerequsiteDescriptionTextView
                //>> Card m_prerequisiteCardLinearLayout

                //> main Layout
                m_mainLinearLayout = new LinearLayout(this);
                // No XML layout exists here, so every view gets a runtime-generated ID.
                // RelativeLayout rules in the nested classes depend on these IDs to position
                // siblings.
                m_mainLinearLayout.Id = View.GenerateViewId();
                m_mainLinearLayout.Orientation = Android.Widget.Orientation.Vertical;
                m_mainLinearLayout.SetBackgroundColor(Color.White);
                m_mainLinearLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                // The vertical root becomes the content view first. Each view added after it
                // stacks below the previous one in insertion order.
                SetContentView(m_mainLinearLayout);

                toolbar = new AndroidX.AppCompat.Widget.Toolbar(this);
                // The toolbar takes a fixed resource ID instead of a generated one.
                toolbar.Id = Resource.Id.toolbar;
                m_mainLinearLayout.AddView(toolbar);
                // The title is blanked so the toolbar shows only the up arrow. That arrow arrives
                // as the Home item in OnOptionsItemSelected.
                SetSupportActionBar(toolbar);
                SupportActionBar.Title = "";
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                m_dividerLayout = new LinearLayout(this);
                m_dividerLayout.Id = View.GenerateViewId();
                m_dividerLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#AAAAAA"));
                // Full width and 1dp tall. ConvertDpToPixels turns the dp value into device pixels
                // so the line looks the same thickness on every screen density.
                LinearLayout.LayoutParams dividerLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 1));
                m_dividerLayout.LayoutParameters = dividerLayoutParams;
                m_mainLinearLayout.AddView(m_dividerLayout);

                //>NOTE [Reminder][2022 May 11]: Start of the Scroll with the Content
                m_prerequisiteScrollView = new ScrollView(this);
                m_prerequisiteScrollView.Id = View.GenerateViewId();
                LinearLayout.LayoutParams ScrollParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                m_prerequisiteScrollView.LayoutParameters = ScrollParams;
                m_mainLinearLayout.AddView(m_prerequisiteScrollView);

                // A ScrollView takes a single direct child, so every piece of scrollable content
                // goes into this vertical column.
                m_prerequisiteContentLinearLayout = new LinearLayout(this);
                m_prerequisiteContentLinearLayout.Orientation = Orientation.Vertical;
                m_prerequisiteContentLinearLayout.Id = View.GenerateViewId();
                m_prerequisiteContentLinearLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                m_prerequisiteScrollView.AddView(m_prerequisiteContentLinearLayout);

                m_prerequsiteNameTextView = new TextView(this);
                m_prerequsiteNameTextView.Id = View.GenerateViewId();
                m_prerequsiteNameTextView.SetTypeface(m_prerequsiteNameTextView.Typeface, TypefaceStyle.Bold);
                m_prerequsiteNameTextView.TextAlignment = Android.Views.TextAlignment.Center;
                m_prerequsiteNameTextView.Gravity = Android.Views.GravityFlags.CenterHorizontal;
                LinearLayout.LayoutParams nameTitleParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                // Margins are 10dp on the sides and 20dp on top, with none below, so the name sits
                // well clear of the divider.
                nameTitleParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 20), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 0));
                nameTitleParams.Gravity = Android.Views.GravityFlags.CenterHorizontal;
                m_prerequsiteNameTextView.LayoutParameters = nameTitleParams;
                m_prerequisiteContentLinearLayout.AddView(m_prerequsiteNameTextView);
                m_prerequsiteNameTextView.SetText(this.ViewModel.TargetLearningActivity.PrerequisiteName, TextView.BufferType.Normal);

                m_prerequsiteDescriptionTextView = new TextView(this);
                m_prerequsiteDescriptionTextView.Id = View.GenerateViewId();
                LinearLayout.LayoutParams descriptionParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                descriptionParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 0));
                m_prerequsiteDescriptionTextView.LayoutParameters = descriptionParams;
                m_prerequisiteContentLinearLayout.AddView(m_prerequsiteDescriptionTextView);
                // The description is stored as HTML and converted to a Spanned in legacy mode, so
                // its markup shows as styled text rather than raw tags.
                m_prerequsiteDescriptionTextView.SetText(AndroidUtility.ConvertHTMLtoSpanned(this.ViewModel.TargetLearningActivity.PrerequisiteDescription, FromHtmlOptions.ModeLegacy), TextView.BufferType.Normal);

                //>NOTE [Reminder][2022 May 11]: Completion Card Part
                m_prerequisiteCardLinearLayout = new LinearLayout(this);
                m_prerequisiteCardLinearLayout.Orientation = Android.Widget.Orientation.Vertical;
                m_prerequisiteCardLinearLayout.Id = View.GenerateViewId();
                // The view model supplies the card block's color as a hex string, which is then
                // parsed into a Color.
                m_prerequisiteCardLinearLayout.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(this.ViewModel.PrerequisiteCardBackground));
                m_prerequisiteCardLinearLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                m_prerequisiteContentLinearLayout.AddView(m_prerequisiteCardLinearLayout);

                m_prerequisiteTitle = new TextView(this);
                m_prerequisiteTitle.Id = View.GenerateViewId();
                // Reuses the name view's typeface in bold, so both headings share one font.
                m_prerequisiteTitle.SetTypeface(m_prerequsiteNameTextView.Typeface, TypefaceStyle.Bold);
                m_prerequisiteTitle.TextAlignment = Android.Views.TextAlignment.Center;
                m_prerequisiteTitle.Gravity = Android.Views.GravityFlags.CenterHorizontal;
                m_prerequisiteTitle.SetTextColor(Color.White);
                LinearLayout.LayoutParams titleParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                titleParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 0));
                titleParams.Gravity = Android.Views.GravityFlags.CenterHorizontal;
                m_prerequisiteTitle.LayoutParameters = titleParams;
                m_prerequisiteCardLinearLayout.AddView(m_prerequisiteTitle);
                m_prerequisiteTitle.SetText(this.ViewModel.PrerequisiteCardTitle, TextView.BufferType.Normal);

                // Every OnCreate run starts a new list, so cards from an earlier build are never
                // reloaded.
                this.PrerequisiteContentCardList = new List<PrerequisiteContentCard>();

                // The four blocks below share one pattern. A card is made only when its list has
                // entries, and the order is fixed: complete-all, complete-one, time-all, time-one.
                // For example, if only the complete-all and time-all lists have entries, exactly
                // two cards appear, in that order.
                if (this.ViewModel.LearningActivityPrerequisiteCompleteAllList.Count() > 0)
                {
                    // The activity is passed twice: once as the Context and once as the parent
                    // whose ViewModel the card reads. The card builds all of its rows inside its
                    // constructor, so the view model's lists must already be filled at this point.
                    PrerequisiteContentCard prerequisiteCompleteAllCard =
                            new PrerequisiteContentCard(this, MelviTec.ViewModel.PrerequisiteDetailViewModel.PrerequisiteType.CompleteAllCompletionBase, this);
                    prerequisiteCompleteAllCard.Id = View.GenerateViewId();
                    // Only the header text differs between the four cards. The type argument
                    // decides which list the card reads and how its rows are drawn.
                    prerequisiteCompleteAllCard.TitlePrerequisiteCardTV.SetText(LanguageManager.LocalizedWord.CompletionAllOf, TextView.BufferType.Normal);
                    LinearLayout.LayoutParams prerequisiteCompleteAllCardParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    prerequisiteCompleteAllCardParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));
                    prerequisiteCompleteAllCard.LayoutParameters = prerequisiteCompleteAllCardParams;
                    m_prerequisiteCardLinearLayout.AddView(prerequisiteCompleteAllCard);
                    // Registered so that OnResume can refresh this card's rows when the screen is
                    // shown again.
                    PrerequisiteContentCardList.Add(prerequisiteCompleteAllCard);
                }

                // Builds the card for prerequisites where finishing any one of the listed
                // activities is enough.
                if (this.ViewModel.LearningActivityPrerequisiteCompleteOneList.Count() > 0)
                {
                    PrerequisiteContentCard prerequisiteCompleteOneCard =
                            new PrerequisiteContentCard(this, MelviTec.ViewModel.PrerequisiteDetailViewModel.PrerequisiteType.CompleteOneCompletionBase, this);
                    prerequisiteCompleteOneCard.Id = View.GenerateViewId();
                    prerequisiteCompleteOneCard.TitlePrerequisiteCardTV.SetText(LanguageManager.LocalizedWord.CompletionOneOf, TextView.BufferType.Normal);
                    LinearLayout.LayoutParams prerequisiteCompleteOneCardParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    prerequisiteCompleteOneCardParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));
                    prerequisiteCompleteOneCard.LayoutParameters = prerequisiteCompleteOneCardParams;
                    m_prerequisiteCardLinearLayout.AddView(prerequisiteCompleteOneCard);
                    PrerequisiteContentCardList.Add(prerequisiteCompleteOneCard);
                }

                // Time-based card where the user must spend the required time in every listed
                // activity.
                if (this.ViewModel.LearningActivityPrerequisiteSpentTimeCompleteAllList.Count() > 0)
                {
                    PrerequisiteContentCard prerequisiteTimeSpentCompleteAllCard =
                            new PrerequisiteContentCard(this, MelviTec.ViewModel.PrerequisiteDetailViewModel.PrerequisiteType.CompleteAllTimeBased, this);
                    prerequisiteTimeSpentCompleteAllCard.Id = View.GenerateViewId();
                    prerequisiteTimeSpentCompleteAllCard.TitlePrerequisiteCardTV.SetText(LanguageManager.LocalizedWord.SpendTimeInAllOf, TextView.BufferType.Normal);
                    LinearLayout.LayoutParams prerequisiteTimeSpentCompleteAllParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    prerequisiteTimeSpentCompleteAllParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));
                    prerequisiteTimeSpentCompleteAllCard.LayoutParameters = prerequisiteTimeSpentCompleteAllParams;
                    m_prerequisiteCardLinearLayout.AddView(prerequisiteTimeSpentCompleteAllCard);
                    PrerequisiteContentCardList.Add(prerequisiteTimeSpentCompleteAllCard);
                }

                // Time-based card where spending the required time in one listed activity is
                // enough.
                if (this.ViewModel.LearningActivityPrerequisiteSpentTimeCompleteOneList.Count() > 0)
                {
                    PrerequisiteContentCard prerequisiteTimeSpentCompleteOneCard =
                        new PrerequisiteContentCard(this, MelviTec.ViewModel.PrerequisiteDetailViewModel.PrerequisiteType.CompleteOneTimeBased, this);
                    prerequisiteTimeSpentCompleteOneCard.Id = View.GenerateViewId();
                    prerequisiteTimeSpentCompleteOneCard.TitlePrerequisiteCardTV.SetText(LanguageManager.LocalizedWord.SpendTimeInOneOf, TextView.BufferType.Normal);
                    LinearLayout.LayoutParams prerequisiteTimeSpentCompleteOneParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    prerequisiteTimeSpentCompleteOneParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));
                    prerequisiteTimeSpentCompleteOneCard.LayoutParameters = prerequisiteTimeSpentCompleteOneParams;
                    m_prerequisiteCardLinearLayout.AddView(prerequisiteTimeSpentCompleteOneCard);
                    PrerequisiteContentCardList.Add(prerequisiteTimeSpentCompleteOneCard);
                }
                //>NOTE [Reminder][2022 May 11]: End of the Completion Card Part
                //>NOTE [Reminder][2022 May 11]: End of the Scroll with the Content
            }
        }

        /// <summary>
        /// The learning activity and user ID come from the shared state singleton. They stay in
        /// place while this screen lives, so a recreated instance can read them again, and are
        /// cleared when the screen finishes. If either is missing, the constructor throws and no
        /// view model is created.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // UserID is nullable on the singleton, so reading .Value below is only valid because
            // of this null check.
            if (AndroidStateActivity.Instance.LearningActivity != null && AndroidStateActivity.Instance.UserID != null)
            {
                this.TargetLearningActivity = AndroidStateActivity.Instance.LearningActivity;
                this.UserID = AndroidStateActivity.Instance.UserID.Value;
                this.ViewModel = new ViewModel.PrerequisiteDetailViewModel(TargetLearningActivity, UserID);
                // The handoff is kept so a recreated screen can build its view model again. It is
                // cleared in OnDestroy once the screen finishes.
            }
            else
            {
                throw new Exception("Need LearningActivity, UserID  to create PrerequisiteDetailViewModel");
            }
        }

        /// <summary>
        /// The first resume follows OnCreate directly, and OnCreate has already drawn current data,
        /// so that resume does nothing. Later resumes, for example after a tapped row has opened a
        /// prerequisite and the user returns, refresh the progress.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                if (!this.m_isFirstLoad)
                {
                    // The view model reloads its progress before the cards run, because each card
                    // re-reads the view model's lists during its own reload.
                    this.ViewModel.ReloadProgress();

                    // Cards refresh in the order they were added. Each one updates its existing
                    // rows and builds no new views.
                    foreach (PrerequisiteContentCard prerequisiteParendCard in this.PrerequisiteContentCardList)
                    {
                        prerequisiteParendCard.ReloadProgress();
                    }
                }

                // Cleared on every resume that passes the crash check. A new activity instance
                // starts with the field at true again.
                this.m_isFirstLoad = false;
            }
        }
        /// <summary>
        /// Per instance: true until the first OnResume that passes the crash check has run.
        /// </summary>
        bool m_isFirstLoad = true;

        /// <summary>
        /// Only calls the base handler. The toolbar's up arrow also comes here through
        /// OnOptionsItemSelected.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            // The shared handoff is cleared only when the screen is truly finishing and the
            // singleton still holds this screen's learning activity, compared with ==. If another
            // screen has already stored a different activity there, its values are left untouched.
            if (this.IsFinishing && AndroidStateActivity.Instance.LearningActivity == this.TargetLearningActivity)
            {
                AndroidStateActivity.Instance.LearningActivity = null;
                AndroidStateActivity.Instance.UserID = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// No menu items are added here; the base result is returned unchanged.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the up arrow enabled in OnCreate. Routing it to OnBackPressed makes it
            // behave the same as the back key.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// A single prerequisite row: a download-state icon, a completion tag, a title, a progress
        /// bar, an optional required-time line, a progress text and a chevron. Child views are
        /// positioned with RelativeLayout rules that refer to sibling IDs.
        /// </summary>
        public class PrerequisiteContainerContent : RelativeLayout
        {
            private ImageView m_downloadedIconIV;
            private ImageView m_completionIconIV;
            private ImageView m_chevronRightIV;
            private TextView m_titlePrerequisiteActivityTV;
            private TextView m_requirementTimePrerequisiteTV;
            private TextView m_progressPrerequisiteTV;
            private ProgressBar m_progressPrerequisitePB;

            /// <summary>
            /// Both icons are tinted once here. The owning card uses its own tinted copies when it
            /// updates the row.
            /// </summary>
            private Drawable _drawableNotDownloadedIcon;
            private Drawable _drawableDownloadedIcon;

            /// <summary>
            /// These read-only accessors let the owning card change icons, texts and progress after
            /// the row has been built.
            /// </summary>
            public ImageView DownloadedIconIV
            {
                get { return this.m_downloadedIconIV; }
            }

            public ImageView CompletionIconIV
            {
                get { return this.m_completionIconIV; }
            }

            public ImageView ChevronRightIV
            {
                get { return this.m_chevronRightIV; }
            }

            public TextView TitlePrerequisiteActivityTV
            {
                get { return this.m_titlePrerequisiteActivityTV; }
            }

            public TextView RequirementTimePrerequisiteTV
            {
                get { return this.m_requirementTimePrerequisiteTV; }
            }

            public TextView ProgressPrerequisiteTV
            {
                get { return this.m_progressPrerequisiteTV; }
            }

            public ProgressBar ProgressPrerequisitePB
            {
                get { return this.m_progressPrerequisitePB; }
            }
            /// <summary>
            /// Builds the row's children in order. Each view that is referenced by a later rule
            /// gets its ID before that rule is created, because RelativeLayout rules point to
            /// sibling IDs.
            /// </summary>
            public PrerequisiteContainerContent(Android.Content.Context context) : base(context)
            {
                this.SetBackgroundColor(Android.Graphics.Color.White);

                this._drawableNotDownloadedIcon = context.Resources.GetDrawable(Resource.Drawable.icon_cloud_download, null);
                // SrcIn keeps the icon's shape and alpha and replaces its color with the tint.
                this._drawableNotDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), Android.Graphics.PorterDuff.Mode.SrcIn);

                this._drawableDownloadedIcon = context.Resources.GetDrawable(Resource.Drawable.icon_cloud_download_done, null);
                this._drawableDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), Android.Graphics.PorterDuff.Mode.SrcIn);

                this.m_downloadedIconIV = new ImageView(context);
                this.m_downloadedIconIV.Id = View.GenerateViewId();
                // The row starts with the not-downloaded icon. UpdatePrerequisiteContainerView
                // swaps it once the download status is known.
                this.m_downloadedIconIV.SetImageDrawable(_drawableNotDownloadedIcon);
                LayoutParams iconParams = new LayoutParams(AndroidUtility.ConvertDpToPixels(this, 32), AndroidUtility.ConvertDpToPixels(this, 32));
                iconParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), 0, 0); // left, top, right, bottom
                iconParams.AddRule(LayoutRules.AlignParentLeft);
                this.m_downloadedIconIV.LayoutParameters = iconParams;
                this.AddView(this.m_downloadedIconIV);

                this.m_completionIconIV = new ImageView(context);
                this.m_completionIconIV.Id = View.GenerateViewId();
                this.m_completionIconIV.SetImageResource(Resource.Drawable.icon_tag_complete);
                LayoutParams completionIconParams = new LayoutParams(AndroidUtility.ConvertDpToPixels(this, 32), AndroidUtility.ConvertDpToPixels(this, 32));
                // The completion tag is also aligned to the parent's left edge, with no margins.
                // It is added after the download icon, so when it is visible it is drawn over that
                // corner.
                completionIconParams.AddRule(LayoutRules.AlignParentLeft);
                this.m_completionIconIV.LayoutParameters = completionIconParams;
                this.AddView(this.m_completionIconIV);

                this.m_chevronRightIV = new ImageView(context);
                m_chevronRightIV.Id = View.GenerateViewId();
                this.m_chevronRightIV.SetImageResource(Resource.Drawable.icon_chevron_right);
                // 16dp chevron at the right edge. The title and the progress text are aligned
                // against it.
                LayoutParams chevronRightIVParams = new LayoutParams(AndroidUtility.ConvertDpToPixels(this, 16), AndroidUtility.ConvertDpToPixels(this, 16));
                chevronRightIVParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), 0); // left, top, right, bottom
                chevronRightIVParams.AddRule(LayoutRules.AlignParentRight);
                this.m_chevronRightIV.LayoutParameters = chevronRightIVParams;
                this.AddView(this.m_chevronRightIV);

                this.m_titlePrerequisiteActivityTV = new TextView(context);
                this.m_titlePrerequisiteActivityTV.Id = View.GenerateViewId();
                this.m_titlePrerequisiteActivityTV.SetMaxLines(1);
                this.m_titlePrerequisiteActivityTV.Ellipsize = TextUtils.TruncateAt.End;
                this.m_titlePrerequisiteActivityTV.SetTypeface(this.m_titlePrerequisiteActivityTV.Typeface, TypefaceStyle.Bold);
                this.m_titlePrerequisiteActivityTV.SetTextColor(Color.Black);
                LayoutParams titlePrerequisiteActivityTVParams = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                titlePrerequisiteActivityTVParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 0), 0, 0); // left, top, right, bottom
                // The title is held between the download icon and the chevron and lines up with
                // the icon's top. Single line with an end ellipsis, so long titles cannot push the
                // chevron away.
                titlePrerequisiteActivityTVParams.AddRule(LayoutRules.LeftOf, this.m_chevronRightIV.Id);
                titlePrerequisiteActivityTVParams.AddRule(LayoutRules.RightOf, this.m_downloadedIconIV.Id);
                titlePrerequisiteActivityTVParams.AddRule(LayoutRules.AlignTop, this.m_downloadedIconIV.Id);
                this.m_titlePrerequisiteActivityTV.LayoutParameters = titlePrerequisiteActivityTVParams;
                this.AddView(this.m_titlePrerequisiteActivityTV);

                // Uses the horizontal progress bar style, whose range runs from 0 to a default
                // maximum of 100. The updates write percentages directly into that range.
                this.m_progressPrerequisitePB = new ProgressBar(context, null, Android.Resource.Attribute.ProgressBarStyleHorizontal);
                m_progressPrerequisitePB.Id = View.GenerateViewId();
                // The progress drawable is cast to a LayerDrawable, and its layers are fetched by
                // index 0, 1 and 2 so each one can be tinted separately.
                LayerDrawable layerDrawable = (LayerDrawable)m_progressPrerequisitePB.ProgressDrawable;
                Drawable containerProgressBarDrawable = layerDrawable.GetDrawable(0);
                Drawable backgroundProgressBarDrawable = layerDrawable.GetDrawable(1);
                Drawable progressProgressBarDrawable = layerDrawable.GetDrawable(2);
                // Either branch tints the first layer with one color and the other two with a
                // second color. Src mode replaces each layer's pixels with that color.
                if ((int)Build.VERSION.SdkInt < 23)
                {
                    containerProgressBarDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#BCD0D0D0"), PorterDuff.Mode.Src);
                    backgroundProgressBarDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
                    progressProgressBarDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
                }
                else
                {
                    containerProgressBarDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#BCD0D0D0"), PorterDuff.Mode.Src);
                    backgroundProgressBarDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
                    progressProgressBarDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
                }
                LayoutParams progressPrerequisitePBParams = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                progressPrerequisitePBParams.SetMargins(0, 0, AndroidUtility.ConvertDpToPixels(this, 10), 0); // left, top, right, bottom
                // Placed under the title and starting at the title's left edge, so it does not run
                // under the icon column. It stretches to the right with a 10dp margin.
                progressPrerequisitePBParams.AddRule(LayoutRules.AlignLeft, this.m_titlePrerequisiteActivityTV.Id);
                progressPrerequisitePBParams.AddRule(LayoutRules.Below, this.m_titlePrerequisiteActivityTV.Id);
                this.m_progressPrerequisitePB.LayoutParameters = progressPrerequisitePBParams;
                this.AddView(this.m_progressPrerequisitePB);

                this.m_requirementTimePrerequisiteTV = new TextView(context);
                m_requirementTimePrerequisiteTV.Id = View.GenerateViewId();
                // Takes the title's typeface in bold and stays on a single line. The 10dp bottom
                // padding leaves space at the foot of the row.
                this.m_requirementTimePrerequisiteTV.SetTypeface(this.m_titlePrerequisiteActivityTV.Typeface, TypefaceStyle.Bold);
                this.m_requirementTimePrerequisiteTV.SetTextColor(Color.Black);
                this.m_requirementTimePrerequisiteTV.TextAlignment = TextAlignment.ViewStart;
                this.m_requirementTimePrerequisiteTV.SetMaxLines(1);
                this.m_requirementTimePrerequisiteTV.SetPadding(0, 0, 0, AndroidUtility.ConvertDpToPixels(this, 10));
                // Phones get 10sp text and other devices get 12sp. The progress text below uses
                // the same rule so the two texts stay matched.
                if (Utility.GetUserInterfaceIdiomIsPhone() == true)
                {
                    this.m_requirementTimePrerequisiteTV.SetTextSize(Android.Util.ComplexUnitType.Sp, 10);
                }
                else
                {
                    this.m_requirementTimePrerequisiteTV.SetTextSize(Android.Util.ComplexUnitType.Sp, 12);
                }
                LayoutParams requirementTimePrerequisiteTVParams = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                requirementTimePrerequisiteTVParams.SetMargins(0, 0, 0, AndroidUtility.ConvertDpToPixels(this, 10)); // left, top, right, bottom
                // Sits below the progress bar, aligned with the title. For completion-based rows
                // it is set invisible but still keeps its space.
                requirementTimePrerequisiteTVParams.AddRule(LayoutRules.Below, m_progressPrerequisitePB.Id);
                requirementTimePrerequisiteTVParams.AddRule(LayoutRules.AlignLeft, m_titlePrerequisiteActivityTV.Id);
                this.m_requirementTimePrerequisiteTV.LayoutParameters = requirementTimePrerequisiteTVParams;
                this.AddView(m_requirementTimePrerequisiteTV);

                this.m_progressPrerequisiteTV = new TextView(context);
                this.m_progressPrerequisiteTV.Id = View.GenerateViewId();
                // The initial "done" text is only a placeholder. Both branches of
                // UpdatePrerequisiteContainerView overwrite it.
                this.m_progressPrerequisiteTV.SetText(LanguageManager.LocalizedWord.Done, TextView.BufferType.Normal);
                this.m_progressPrerequisiteTV.SetTextColor(Color.DarkGray);
                this.m_progressPrerequisiteTV.SetMaxLines(1);
                this.m_progressPrerequisiteTV.SetPadding(0, 0, 0, AndroidUtility.ConvertDpToPixels(this, 10));
                if (Utility.GetUserInterfaceIdiomIsPhone() == true)
                {
                    this.m_progressPrerequisiteTV.SetTextSize(Android.Util.ComplexUnitType.Sp, 10);
                }
                else
                {
                    this.m_progressPrerequisiteTV.SetTextSize(Android.Util.ComplexUnitType.Sp, 12);
                }
                LayoutParams progressPrerequisiteTVParams = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // Shares a top edge with the required-time text and a right edge with the chevron,
                // so the two texts sit on one line at opposite ends.
                progressPrerequisiteTVParams.AddRule(LayoutRules.AlignTop, this.m_requirementTimePrerequisiteTV.Id);
                progressPrerequisiteTVParams.AddRule(LayoutRules.AlignRight, this.m_chevronRightIV.Id);
                this.m_progressPrerequisiteTV.LayoutParameters = progressPrerequisiteTVParams;
                this.AddView(this.m_progressPrerequisiteTV);
            }
        }

        /// <summary>
        /// One colored card for a single prerequisite rule kind. It has a header and a column of
        /// PrerequisiteContainerContent rows, one per entry in the view model list that matches its
        /// type. It keeps that list and the rows in matching order so ReloadProgress can pair them
        /// by index.
        /// </summary>
        public class PrerequisiteContentCard : RelativeLayout
        {
            private TextView m_titlePrerequisiteCardTV;
            private ImageView m_prerequisiteCardExpandIV;

            private LinearLayout m_prerequisiteContentLayout;
            /// <summary>
            /// Row i belongs to entry i of whichever prerequisite list the card's type selects.
            /// </summary>
            private List<PrerequisiteContainerContent> m_prerequisiteContainerContentList;
            private List<View> m_prerequisiteContainerContentDividerList;

            private PrerequisiteDetailView m_parentView;
            private ViewModel.PrerequisiteDetailViewModel.PrerequisiteType m_prerequisiteType;
            /// <summary>
            /// Only one of these two lists is set: the completion list for completion types, the
            /// time-based list for time types.
            /// </summary>
            private List<BusinessModel.LearningActivityPrerequisite> m_learningActivityPrerequisiteList;
            private List<BusinessModel.LearningActivityTimeBasedPrerequisite> m_learningActivityTimeBasedPrerequisiteList;

            /// <summary>
            /// The card keeps its own tinted icons. These, not the row's copies, are the ones
            /// applied during updates.
            /// </summary>
            private Drawable _drawableNotDownloadedIcon;
            private Drawable _drawableDownloadedIcon;

            public TextView TitlePrerequisiteCardTV
            {
                get { return this.m_titlePrerequisiteCardTV; }
            }

            public ImageView PrerequisiteCardExpandIV
            {
                get { return this.m_prerequisiteCardExpandIV; }
            }

            /// <summary>
            /// The card reads its parent's ViewModel while it is being constructed, so the parent
            /// must already have created its view model. All rows are built here, and later
            /// refreshes go through ReloadProgress.
            /// </summary>
            public PrerequisiteContentCard(Android.Content.Context context, ViewModel.PrerequisiteDetailViewModel.PrerequisiteType aPrerequisiteType, PrerequisiteDetailView aParentView) : base(context)
            {
                this.m_prerequisiteType = aPrerequisiteType;
                this.m_parentView = aParentView;

                // The background color comes from a color constant defined on another view model.
                this.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(MelviTec.ViewModel.CreateQuizViewModel.DarkBlueColor));

                this._drawableNotDownloadedIcon = context.Resources.GetDrawable(Resource.Drawable.icon_cloud_download, null);
                this._drawableNotDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), Android.Graphics.PorterDuff.Mode.SrcIn);

                this._drawableDownloadedIcon = context.Resources.GetDrawable(Resource.Drawable.icon_cloud_download_done, null);
                this._drawableDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), Android.Graphics.PorterDuff.Mode.SrcIn);

                this.m_prerequisiteCardExpandIV = new ImageView(context);
                this.m_prerequisiteCardExpandIV.Id = View.GenerateViewId();
                // The right chevron rotated by -90 degrees points upward.
                this.m_prerequisiteCardExpandIV.Rotation = -90;
                Drawable drawableRightChevron = this.Resources.GetDrawable(Resource.Drawable.icon_chevron_right, null);
                // Mutate gives this chevron its own drawable state, so the white filter does not
                // change other users of the same chevron resource.
                drawableRightChevron = drawableRightChevron.Mutate();
                drawableRightChevron.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);
                this.m_prerequisiteCardExpandIV.SetImageDrawable(drawableRightChevron);
                LayoutParams prerequisiteCardExpandIVParams = new LayoutParams(AndroidUtility.ConvertDpToPixels(this, 32), AndroidUtility.ConvertDpToPixels(this, 32));
                prerequisiteCardExpandIVParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 5), 0, 0);
                prerequisiteCardExpandIVParams.AddRule(LayoutRules.AlignParentRight);
                this.m_prerequisiteCardExpandIV.LayoutParameters = prerequisiteCardExpandIVParams;
                this.AddView(m_prerequisiteCardExpandIV);

                this.m_titlePrerequisiteCardTV = new TextView(context);
                this.m_titlePrerequisiteCardTV.Id = View.GenerateViewId();
                this.m_titlePrerequisiteCardTV.SetMaxLines(1);
                this.m_titlePrerequisiteCardTV.Ellipsize = TextUtils.TruncateAt.End;
                this.m_titlePrerequisiteCardTV.SetTypeface(this.m_titlePrerequisiteCardTV.Typeface, TypefaceStyle.Bold);
                this.m_titlePrerequisiteCardTV.SetTextColor(Color.White);
                LayoutParams titlePrerequisiteCardTVParams = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                titlePrerequisiteCardTVParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), 0, 0); // left, top, right, bottom
                titlePrerequisiteCardTVParams.AddRule(LayoutRules.AlignParentLeft);
                // The header is held left of the chevron and trimmed with an ellipsis, so it never
                // overlaps the icon.
                titlePrerequisiteCardTVParams.AddRule(LayoutRules.LeftOf, this.m_prerequisiteCardExpandIV.Id);
                this.m_titlePrerequisiteCardTV.LayoutParameters = titlePrerequisiteCardTVParams;
                this.AddView(this.m_titlePrerequisiteCardTV);

                this.m_prerequisiteContentLayout = new LinearLayout(context);
                this.m_prerequisiteContentLayout.Orientation = Orientation.Vertical;
                this.m_prerequisiteContentLayout.Id = View.GenerateViewId();
                LayoutParams prerequisiteContentLayoutParams = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                // The row column is placed below the header and grows with its rows.
                prerequisiteContentLayoutParams.AddRule(LayoutRules.Below, this.m_titlePrerequisiteCardTV.Id);
                this.m_prerequisiteContentLayout.LayoutParameters = prerequisiteContentLayoutParams;
                this.AddView(m_prerequisiteContentLayout);

                this.m_prerequisiteContainerContentList = new List<PrerequisiteContainerContent>();
                this.m_prerequisiteContainerContentDividerList = new List<View>();

                // Completion types use LearningActivityPrerequisite records keyed by
                // PrerequisiteLearningActivityID. Time types use time-based records keyed by
                // LearningActivityID, each with a rule that holds the required minutes.
                if (m_prerequisiteType == MelviTec.ViewModel.PrerequisiteDetailViewModel.PrerequisiteType.CompleteAllCompletionBase ||
                    m_prerequisiteType == MelviTec.ViewModel.PrerequisiteDetailViewModel.PrerequisiteType.CompleteOneCompletionBase)
                {
                    if (m_prerequisiteType == MelviTec.ViewModel.PrerequisiteDetailViewModel.PrerequisiteType.CompleteAllCompletionBase)
                    {
                        this.m_learningActivityPrerequisiteList = m_parentView.ViewModel.LearningActivityPrerequisiteCompleteAllList;
                    }
                    else
                    {
                        this.m_learningActivityPrerequisiteList = m_parentView.ViewModel.LearningActivityPrerequisiteCompleteOneList;
                    }

                    // Each entry is resolved against three view model lists by activity ID: the
                    // activity itself for its title, its ActivityData for the tap action, and its
                    // detail progress for the bar.
                    foreach (BusinessModel.LearningActivityPrerequisite _prerequisiteActivity in this.m_learningActivityPrerequisiteList)
                    {
                        BusinessModel.LearningActivity _currentPrerequisite =
                                m_parentView.ViewModel.LearningActivityInPrerequisiteList.Where(x => x.LearningActivityID == _prerequisiteActivity.PrerequisiteLearningActivityID).FirstOrDefault();

                        InterfaceModel.ActivitySectionAndListData.ActivityData _currentActivityDataPrerequisite =
                               m_parentView.ViewModel.ActivityDataPrerequisiteList.Where(x => x.LearningActivityID == _prerequisiteActivity.PrerequisiteLearningActivityID).FirstOrDefault();

                        // Progress records are matched through their CurrentLearningActivity's ID.
                        InterfaceModel.ActivityPartDetailListData.ActivityDetailProgress _currentActivityDetailProgress =
                                m_parentView.ViewModel.ActivityDetailProgressList.Where(x => x.CurrentLearningActivity.LearningActivityID == _prerequisiteActivity.PrerequisiteLearningActivityID).FirstOrDefault();

                        PrerequisiteContainerContent prerequisitePartContainer = new PrerequisiteContainerContent(context);
                        prerequisitePartContainer.Id = View.GenerateViewId();
                        // The row title is the resolved prerequisite activity's own title.
                        prerequisitePartContainer.TitlePrerequisiteActivityTV.SetText(_currentPrerequisite.Title, TextView.BufferType.Normal);
                        LinearLayout.LayoutParams prerequisitePartContainerParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                        prerequisitePartContainerParams.SetMargins(0, AndroidUtility.ConvertDpToPixels(this, 10), 0, 0);
                        prerequisitePartContainer.LayoutParameters = prerequisitePartContainerParams;
                        this.m_prerequisiteContentLayout.AddView(prerequisitePartContainer);
                        // _currentActivityDataPrerequisite is declared inside the loop, so each
                        // row's handler holds its own entry. A tap calls AccessActivity on exactly
                        // that prerequisite.
                        prerequisitePartContainer.Click += delegate
                        {
                            _currentActivityDataPrerequisite.AccessActivity();
                        };

                        // Draws the first state of the row. Later resumes call the same method
                        // again through ReloadProgress.
                        UpdatePrerequisiteContainerView(
                            prerequisitePartContainer,
                            this.m_prerequisiteType,
                            _currentPrerequisite.LearningActivityID,
                            _currentActivityDetailProgress);

                        // The row list's count still equals the current index here, because the
                        // row is added only after this check. So a divider follows every row
                        // except the last. With 3 entries, indexes 0 and 1 get dividers and index
                        // 2 does not. With a single entry, no divider is added.
                        if (this.m_prerequisiteContainerContentList.Count != this.m_learningActivityPrerequisiteList.Count() - 1 && this.m_learningActivityPrerequisiteList.Count() > 1)
                        {
                            View prerequisitePartContainerDivider = new View(context);
                            prerequisitePartContainerDivider.SetBackgroundColor(Color.LightGray);
                            LinearLayout.LayoutParams prerequisitePartContainerDividerParams =
                                    new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 1));
                            prerequisitePartContainerDividerParams.SetMargins(0, AndroidUtility.ConvertDpToPixels(this, 5), 0, 0);
                            prerequisitePartContainerDivider.LayoutParameters = prerequisitePartContainerDividerParams;
                            this.m_prerequisiteContentLayout.AddView(
                                    prerequisitePartContainerDivider);
                        }

                        // Added after the divider check so that index i in this list keeps lining
                        // up with entry i in the source list.
                        this.m_prerequisiteContainerContentList.Add(prerequisitePartContainer);
                    }
                }
                else
                {
                    // The time branch picks its list by type: the all-of list for
                    // CompleteAllTimeBased, otherwise the one-of list.
                    if (this.m_prerequisiteType == MelviTec.ViewModel.PrerequisiteDetailViewModel.PrerequisiteType.CompleteAllTimeBased)
                    {
                        m_learningActivityTimeBasedPrerequisiteList = m_parentView.ViewModel.LearningActivityPrerequisiteSpentTimeCompleteAllList;
                    }
                    else
                    {
                        this.m_learningActivityTimeBasedPrerequisiteList = m_parentView.ViewModel.LearningActivityPrerequisiteSpentTimeCompleteOneList;
                    }

                    foreach (BusinessModel.LearningActivityTimeBasedPrerequisite _prerequisiteActivity in m_learningActivityTimeBasedPrerequisiteList)
                    {
                        BusinessModel.LearningActivity _currentPrerequisite = m_parentView.ViewModel.LearningActivityInPrerequisiteList
                                        .Where(x => x.LearningActivityID == _prerequisiteActivity.LearningActivityID).FirstOrDefault();

                        // The user's record for this activity holds the time spent so far. The
                        // rule is matched by its own rule ID, not by activity ID.
                        BusinessModel.UserLearningActivity _currentUserLearningActivity = m_parentView.ViewModel.UserLearningActivityInPrerequisiteList
                                        .Where(x => x.LearningActivityID == _prerequisiteActivity.LearningActivityID).FirstOrDefault();

                        InterfaceModel.ActivitySectionAndListData.ActivityData _currentActivityDataPrerequisite = m_parentView.ViewModel.ActivityDataPrerequisiteList
                                        .Where(x => x.LearningActivityID == _prerequisiteActivity.LearningActivityID).FirstOrDefault();

                        BusinessModel.LearningActivityTimeBasedPrerequisiteRule _currentTargetTimeBasedPrerequisiteRule =
                       m_parentView.ViewModel.LearningActivityPrerequisiteTimeBasedRuleList.Where(x => x.LearningActivityTimeBasedPrerequisiteRuleID == _prerequisiteActivity.LearningActivityTimeBasedPrerequisiteRuleID).FirstOrDefault();

                        PrerequisiteContainerContent prerequisitePartContainer = new PrerequisiteContainerContent(context);
                        prerequisitePartContainer.Id = View.GenerateViewId();
                        prerequisitePartContainer.TitlePrerequisiteActivityTV.SetText(_currentPrerequisite.Title, TextView.BufferType.Normal);
                        LinearLayout.LayoutParams prerequisitePartContainerParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                        prerequisitePartContainerParams.SetMargins(0, AndroidUtility.ConvertDpToPixels(this, 10), 0, 0);
                        prerequisitePartContainer.LayoutParameters = prerequisitePartContainerParams;
                        this.m_prerequisiteContentLayout.AddView(prerequisitePartContainer);
                        prerequisitePartContainer.Click += delegate
                        {
                            _currentActivityDataPrerequisite.AccessActivity();
                        };

                        // If there is no user record, or it has no time value, the time spent
                        // counts as 0, and the row starts at 0 percent.
                        int timeSpentInSeconds = ((_currentUserLearningActivity != null && _currentUserLearningActivity.TimeSpentInSeconds != null)  ? _currentUserLearningActivity.TimeSpentInSeconds.Value : 0);
                        // No detail progress is passed for time rows. The time branch of the
                        // update reads only the seconds spent and the required minutes.
                        UpdatePrerequisiteContainerView(
                                                    prerequisitePartContainer,
                                                    this.m_prerequisiteType,
                                                        _currentPrerequisite.LearningActivityID,
                                                        null,
                                                        timeSpentInSeconds,
                                                        _currentTargetTimeBasedPrerequisiteRule.TotalEngagementTimeRequiredInMinutes);

                        // Same divider rule as the completion branch: a line after every row
                        // except the last.
                        if (this.m_prerequisiteContainerContentList.Count != this.m_learningActivityTimeBasedPrerequisiteList.Count() - 1 && this.m_learningActivityTimeBasedPrerequisiteList.Count() > 1)
                        {
                            View prerequisitePartContainerDivider = new View(context);
                            prerequisitePartContainerDivider.SetBackgroundColor(Color.LightGray);
                            LinearLayout.LayoutParams prerequisitePartContainerDividerParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(this, 1));
                            prerequisitePartContainerDividerParams.SetMargins(0, AndroidUtility.ConvertDpToPixels(this, 5), 0, 0);
                            prerequisitePartContainerDivider.LayoutParameters = prerequisitePartContainerDividerParams;
                            this.m_prerequisiteContentLayout.AddView(prerequisitePartContainerDivider);
                        }

                        this.m_prerequisiteContainerContentList.Add(prerequisitePartContainer);
                    }
                }
            }

            /// <summary>
            /// Redraws one row. The download icon is set in both branches. Completion types then
            /// draw progress from the detail-progress record. Time types compute a percentage from
            /// the seconds spent and the required minutes, and also show the required-time line.
            /// </summary>
            public void UpdatePrerequisiteContainerView(PrerequisiteContainerContent aPrerequisitePartContainer, ViewModel.PrerequisiteDetailViewModel.PrerequisiteType aPrerequisiteType, int aLearningActivityID, InterfaceModel.ActivityPartDetailListData.ActivityDetailProgress aLearningActivityDetailProgressData = null, int? aTotalTimeSpendInSeconds = null, int? aTotalEngagementTimeRequiredInMinutes = null)
            {
                // Looks the activity up again by ID, and its title is written to the console.
                BusinessModel.LearningActivity _currentTargetLearningActivity =
                    m_parentView.ViewModel.LearningActivityInPrerequisiteList.Where(x => x.LearningActivityID == aLearningActivityID).FirstOrDefault();
                System.Console.WriteLine("PrerequisiteName: " + _currentTargetLearningActivity.Title);

                if (m_prerequisiteType == MelviTec.ViewModel.PrerequisiteDetailViewModel.PrerequisiteType.CompleteAllCompletionBase ||
                    m_prerequisiteType == MelviTec.ViewModel.PrerequisiteDetailViewModel.PrerequisiteType.CompleteOneCompletionBase)
                {
                    // Download status is looked up per activity and per user. Only FullyDownloaded
                    // shows the done icon; every other status shows the download icon.
                    UserActivityDownloadManager _userDownloadManager = UserActivityDownloadManager.GetUserActivityDownloadManager(aLearningActivityID, this.m_parentView.ViewModel.UserID);

                    if (_userDownloadManager.DownloadStatus == UserActivityDownloadManager.UserActivityDownloadStatus.FullyDownloaded)
                    {
                        aPrerequisitePartContainer.DownloadedIconIV.SetImageDrawable(this._drawableDownloadedIcon);
                    }
                    else
                    {
                        aPrerequisitePartContainer.DownloadedIconIV.SetImageDrawable(this._drawableNotDownloadedIcon);
                    }

                    // A completed activity shows the tag, a full bar and the completed text,
                    // whatever its fractional progress is.
                    if (aLearningActivityDetailProgressData.CurrentUserLearningActivity != null && aLearningActivityDetailProgressData.CurrentUserLearningActivity.IsActivityCompleted == true)
                    {
                        aPrerequisitePartContainer.CompletionIconIV.Visibility = ViewStates.Visible;
                        // SetProgress with an animate flag is available from API 24. Older
                        // versions set Progress directly, without animation.
                        if ((int)Build.VERSION.SdkInt >= 24)
                        {
                            aPrerequisitePartContainer.ProgressPrerequisitePB.SetProgress(100, true);
                        }
                        else
                        {
                            aPrerequisitePartContainer.ProgressPrerequisitePB.Progress = 100;
                        }

                        aPrerequisitePartContainer.ProgressPrerequisiteTV.SetText(LanguageManager.LocalizedWord.Completed, TextView.BufferType.Normal);
                    }
                    else
                    {
                        // Invisible rather than Gone, so the tag keeps its space and the row's
                        // layout does not shift.
                        aPrerequisitePartContainer.CompletionIconIV.Visibility = ViewStates.Invisible;

                        if ((int)Build.VERSION.SdkInt >= 24)
                        {
                            // ActivityProgress is a fraction, and null counts as 0. For example,
                            // 0.456 times 100 is 45.6, which becomes a bar value of 45 and the
                            // text "45% " followed by the completed word.
                            aPrerequisitePartContainer.ProgressPrerequisitePB.SetProgress((int)((aLearningActivityDetailProgressData.ActivityProgress ?? 0.0) * 100.0), true);
                        }
                        else
                        {
                            aPrerequisitePartContainer.ProgressPrerequisitePB.Progress = (int)((aLearningActivityDetailProgressData.ActivityProgress ?? 0.0) * 100.0);
                        }

                        // A full bar (above 99) on an activity that is explicitly not completed
                        // shows the waiting-for-submission text. If the user record is missing,
                        // the percentage text is shown instead.
                        if (aPrerequisitePartContainer.ProgressPrerequisitePB.Progress > 99 && aLearningActivityDetailProgressData.CurrentUserLearningActivity != null && aLearningActivityDetailProgressData.CurrentUserLearningActivity.IsActivityCompleted == false)
                        {
                            aPrerequisitePartContainer.ProgressPrerequisiteTV.SetText(" " + LanguageManager.LocalizedWord.WaitingToSubmission, TextView.BufferType.Normal);
                        }
                        else
                        {
                            aPrerequisitePartContainer.ProgressPrerequisiteTV.SetText(
                            (aPrerequisitePartContainer.ProgressPrerequisitePB.Progress).ToString() + "% " + LanguageManager.LocalizedWord.Completed, TextView.BufferType.Normal);
                        }

                    }

                    // Completion rows have no time requirement, so that line is hidden but keeps
                    // its space.
                    aPrerequisitePartContainer.RequirementTimePrerequisiteTV.Visibility = ViewStates.Invisible;
                }
                else
                {
                    UserActivityDownloadManager _userDownloadManager = UserActivityDownloadManager.GetUserActivityDownloadManager(aLearningActivityID, this.m_parentView.ViewModel.UserID);

                    if (_userDownloadManager.DownloadStatus == UserActivityDownloadManager.UserActivityDownloadStatus.FullyDownloaded)
                    {
                        aPrerequisitePartContainer.DownloadedIconIV.SetImageDrawable(this._drawableDownloadedIcon);
                    }
                    else
                    {
                        aPrerequisitePartContainer.DownloadedIconIV.SetImageDrawable(this._drawableNotDownloadedIcon);
                    }

                    // The seconds spent are converted to minutes and divided by the required
                    // minutes. For example, 900 seconds is 15 minutes, and 15 of 60 required gives
                    // 0.25, so the bar shows 25.
                    float progressPercentage = ((float)TimeSpan.FromSeconds(aTotalTimeSpendInSeconds.Value).TotalMinutes / aTotalEngagementTimeRequiredInMinutes.Value);
                    // ProgressBar clamps values to its range, so time beyond the requirement still
                    // shows a full bar. For example, 7200 seconds against 60 minutes computes 200,
                    // which displays as 100.
                    aPrerequisitePartContainer.ProgressPrerequisitePB.Progress = (int)(progressPercentage * 100f);

                    // In time rows the tag is driven only by the bar value. It shows once the
                    // spent time reaches the requirement.
                    if (aPrerequisitePartContainer.ProgressPrerequisitePB.Progress >= 100)
                    {
                        aPrerequisitePartContainer.CompletionIconIV.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        aPrerequisitePartContainer.CompletionIconIV.Visibility = ViewStates.Invisible;
                    }

                    aPrerequisitePartContainer.RequirementTimePrerequisiteTV.Visibility = ViewStates.Visible;
                    aPrerequisitePartContainer.RequirementTimePrerequisiteTV.SetText(this.m_parentView.ViewModel.RequirementTimeText(aTotalEngagementTimeRequiredInMinutes.Value), TextView.BufferType.Normal);
                    // Both values go to the view model in seconds. For example, a 60-minute
                    // requirement is passed as 3600, next to the seconds spent, and the view model
                    // builds the remaining-time text from them.
                    aPrerequisitePartContainer.ProgressPrerequisiteTV.SetText(this.m_parentView.ViewModel.ProgressTimeRemainingText(aTotalTimeSpendInSeconds.Value, (int)TimeSpan.FromMinutes((double)aTotalEngagementTimeRequiredInMinutes.Value).TotalSeconds), TextView.BufferType.Normal);
                }
            }

            /// <summary>
            /// Refreshes the rows built in the constructor without creating any new views. Row i is
            /// paired with entry i of the same stored list, so this relies on the list keeping its
            /// order and length.
            /// </summary>
            public void ReloadProgress()
            {
                if (this.m_prerequisiteType == MelviTec.ViewModel.PrerequisiteDetailViewModel.PrerequisiteType.CompleteAllCompletionBase ||
                    this.m_prerequisiteType == MelviTec.ViewModel.PrerequisiteDetailViewModel.PrerequisiteType.CompleteOneCompletionBase)
                {
                    for (int i = 0; i < this.m_prerequisiteContainerContentList.Count(); i++)
                    {
                        BusinessModel.LearningActivityPrerequisite _currentPrerequisite = m_learningActivityPrerequisiteList[i];

                        // The progress record is looked up fresh from the view model, so the row
                        // uses whatever state the view model reloaded just before.
                        InterfaceModel.ActivityPartDetailListData.ActivityDetailProgress _currentActivityDetailProgress =
                                    m_parentView.ViewModel.ActivityDetailProgressList.Where(x => x.CurrentLearningActivity.LearningActivityID == _currentPrerequisite.PrerequisiteLearningActivityID).FirstOrDefault();

                        PrerequisiteContainerContent prerequisitePartContainer = m_prerequisiteContainerContentList[i];

                        UpdatePrerequisiteContainerView(
                                                    prerequisitePartContainer,
                                                    this.m_prerequisiteType,
                                                    _currentPrerequisite.PrerequisiteLearningActivityID,
                                                    _currentActivityDetailProgress);

                    }
                }
                else
                {
                    for (int i = 0; i < this.m_prerequisiteContainerContentList.Count(); i++)
                    {
                        // For time rows, the user record and the rule are looked up again on each
                        // reload. Only the seconds spent are expected to change between reloads.
                        BusinessModel.LearningActivityTimeBasedPrerequisite _currentTimeBasedPrerequisite = m_learningActivityTimeBasedPrerequisiteList[i];

                        BusinessModel.UserLearningActivity _currentUserLearningActivity = m_parentView.ViewModel.UserLearningActivityInPrerequisiteList
                                        .Where(x => x.LearningActivityID == _currentTimeBasedPrerequisite.LearningActivityID).FirstOrDefault();

                        BusinessModel.LearningActivityTimeBasedPrerequisiteRule _currentTimeBasedPrerequisiteRule =
                        m_parentView.ViewModel.LearningActivityPrerequisiteTimeBasedRuleList
                                    .Where(x => x.LearningActivityTimeBasedPrerequisiteRuleID ==
                                           _currentTimeBasedPrerequisite.LearningActivityTimeBasedPrerequisiteRuleID).FirstOrDefault();

                        // A missing user record, or a null time value, counts as 0 seconds, the
                        // same as at construction.
                        int timeSpentInSeconds = ((_currentUserLearningActivity != null && _currentUserLearningActivity.TimeSpentInSeconds != null) ? _currentUserLearningActivity.TimeSpentInSeconds.Value : 0);

                        PrerequisiteContainerContent prerequisitePartContainer = m_prerequisiteContainerContentList[i];
                        // Passes null detail progress, the same as the constructor, so the time
                        // branch recomputes the bar from seconds and minutes alone.
                        UpdatePrerequisiteContainerView(
                                                    prerequisitePartContainer,
                                                    this.m_prerequisiteType,
                                                    _currentTimeBasedPrerequisite.LearningActivityID,
                                                    null,
                                                    timeSpentInSeconds,
                                                    _currentTimeBasedPrerequisiteRule.TotalEngagementTimeRequiredInMinutes);
                    }
                }
            }
        }
    }
}
