/*
 * Runs a paged quiz-creation flow. A FragmentStatePagerAdapter hands out one fragment per
 * CreateQuizViewModel.CreateQuizState value and keeps each fragment in a field, so later GetItem
 * calls refresh the same instance instead of building a new one. Each fragment builds its views in
 * code, reads and writes its selections on the parent CreateQuizView's ViewModel, and its event
 * handlers call UpdateFooterInformation after changing a selection. Flags on the view model pass
 * work between pages: picking a question type sets IsNeedRecalculateQuestionCount, which the count
 * page consumes to reset its maximum, and IsNeedRefreshSpecifyQuestionContainer makes the type
 * grid rebuild its list. Nested adapters and card views supply the grid cells, and the review page
 * summarises every choice and jumps back to a page when one of its rows is tapped.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using Orientation = Android.Widget.Orientation;
using AndroidX.AppCompat.App;
using MelviTec.ViewModel;
using AndroidX.Fragment.App;
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using Android.Runtime;
using AndroidX.ViewPager.Widget;
using Android.Text;
using static Android.Views.View;
using static Android.Widget.AdapterView;
using static Android.Graphics.Shader;
using Android.Graphics;
using Java.Lang;
using Android.Content;
using Newtonsoft.Json.Bson;
using MelviTec.BusinessModel;
using System.Linq;
using static Android.Content.ClipData;
using Android.Graphics.Drawables;

namespace MelviTec.DroidXCore
{
    public class CreateQuizAdapter : FragmentStatePagerAdapter
    {
        #region ChildViews
        /// <summary>
        /// Every fragment and adapter here takes this same CreateQuizView. Its ViewModel holds all
        /// quiz selections, and it also serves as the Context for the dp-to-pixel conversions.
        /// </summary>
        CreateQuizView m_parentActivity;

        /// <summary>
        /// The Part...Content fields stay null until GetItem first asks for their position, so each
        /// matching property returns null before that page has been requested.
        /// </summary>
        private QuizModeFragment m_partQuizModeContent;
        public QuizModeFragment PartQuizModeContent { get { return m_partQuizModeContent; } }

        private QuizCategoryFragment m_partQuizCategoryContent;
        public QuizCategoryFragment PartQuizCategoryContent { get { return m_partQuizCategoryContent; } }

        private QuizQuestionTypeFragment m_partQuizTypeContent;
        public QuizQuestionTypeFragment PartQuizTypeContent { get { return m_partQuizTypeContent; } }

        private QuizQuestionCountFragment m_partQuizQuestionCountContent;
        public QuizQuestionCountFragment PartQuizQuestionCountContent { get { return m_partQuizQuestionCountContent; } }

        private QuizTimerFragment m_partQuizTimerContent;
        public QuizTimerFragment PartQuizTimerContent { get { return m_partQuizTimerContent; } }

        private QuizReviewAndGenerate m_partQuizReviewAndGenerateContent;
        public QuizReviewAndGenerate PartQuizReviewAndGenerateContent { get { return m_partQuizReviewAndGenerateContent; } }

        #endregion ChildViews

        List<string> mTitleList;

        /// <summary>
        /// The display size is read again on every access, so the column math below follows the
        /// screen width at the moment it is called.
        /// </summary>
        private float m_currentDisplayWidthInPixels { get { return AndroidUtility.GetCurrentDisplaySize(m_parentActivity).WidthPixels; } }

        public int ColumnCount { get { return m_columnCount; } }
        /// <summary>
        /// Phones always get 1 column. On other devices the column count is the screen width
        /// divided by 350dp in pixels. The cast applies to the width before the division, so the
        /// result is truncated by integer division: a 2048 px screen at a density where 350dp is
        /// 700 px gives 2048 / 700 = 2 columns.
        /// </summary>
        private int m_columnCount
        {
            get
            {
                if (Utility.GetUserInterfaceIdiomIsPhone())
                {
                    return 1;
                }
                else
                {
                    return (int)m_currentDisplayWidthInPixels / AndroidUtility.ConvertDpToPixels(m_parentActivity, 350);
                }
            }
        }

        public float MinimumInterspacing { get { return m_minimumInterspacing; } }
        /// <summary>
        /// 10dp converted to pixels. The category and question-type grids use it for both their
        /// vertical and their horizontal spacing, and GetWidthColum uses it as the gap between
        /// columns.
        /// </summary>
        private float m_minimumInterspacing
        {
            get
            {
                return AndroidUtility.ConvertDpToPixels(m_parentActivity, 10);
            }
        }

        /// <summary>
        /// Splits the width left after a 5dp margin on each side and one interspacing gap between
        /// each pair of columns. Example with 2048 px, 5dp = 10 px, 10dp = 20 px and 2 columns:
        /// (2048 - 20 - 1 * 20) / 2 = 1004 px per column.
        /// </summary>
        private int GetWidthColum()
        {
            var _columnCount = m_columnCount;
            return (int)(m_currentDisplayWidthInPixels - (2 * AndroidUtility.ConvertDpToPixels(m_parentActivity, 5)) - ((_columnCount - 1) * m_minimumInterspacing)) / _columnCount;
        }

        /// <summary>
        /// Stores the parent view and starts an empty title list. No fragment is created here; each
        /// one is built the first time GetItem asks for its position.
        /// </summary>
        public CreateQuizAdapter(CreateQuizView aParentActivity, AndroidX.Fragment.App.FragmentManager fm) : base(fm)
        {
            m_parentActivity = aParentActivity;
            mTitleList = new List<string>();
        }

        /// <summary>
        /// The page count equals the number of CreateQuizState members. The pager then asks for
        /// positions 0 to Count - 1, so each of those positions must match some member's value.
        /// </summary>
        public override int Count
        {
            get
            {
                return System.Enum.GetValues(typeof(CreateQuizViewModel.CreateQuizState)).Length;
            }
        }

        /// <summary>
        /// Maps a pager position to the cached fragment for that state. On the first request the
        /// fragment is created. On later requests most pages refresh their views from the view
        /// model first, so returning to a page shows the latest selections.
        /// </summary>
        public override AndroidX.Fragment.App.Fragment GetItem(int position)
        {
            switch (position)
            {
                case (int)CreateQuizViewModel.CreateQuizState.QuizMode:
                    // On later requests RefreshPage resets the two check marks from the view
                    // model's SelectedQuizMode. This needs the fragment's cards to exist already,
                    // which OnCreateView guarantees once the fragment has been shown.
                    if (m_partQuizModeContent == null)
                        m_partQuizModeContent = new QuizModeFragment(m_parentActivity);
                    else
                        m_partQuizModeContent.RefreshPage();

                    return m_partQuizModeContent;

                // The category page comes back without a refresh. Its cells read the selected IDs
                // again whenever the grid redraws them.
                case (int)CreateQuizViewModel.CreateQuizState.Category:
                    if (m_partQuizCategoryContent == null)
                        m_partQuizCategoryContent = new QuizCategoryFragment(m_parentActivity);

                    return m_partQuizCategoryContent;

                // UpdateData only acts when IsNeedRefreshSpecifyQuestionContainer is set, so most
                // returns to this page leave the type list untouched.
                case (int)CreateQuizViewModel.CreateQuizState.SpecifyQuestion:
                    if (m_partQuizTypeContent == null)
                        m_partQuizTypeContent = new QuizQuestionTypeFragment(m_parentActivity);
                    else
                        m_partQuizTypeContent.QuizQuestionTypeGridAdapter.UpdateData();

                    return m_partQuizTypeContent;

                // UpdateQuizQuestionCountFragment either resets the count to a new maximum, when a
                // recalculation is pending, or restores the stored count.
                case (int)CreateQuizViewModel.CreateQuizState.QuestionCount:
                    if (m_partQuizQuestionCountContent == null)
                        m_partQuizQuestionCountContent = new QuizQuestionCountFragment(m_parentActivity);
                    else
                        m_partQuizQuestionCountContent.UpdateQuizQuestionCountFragment();

                    return m_partQuizQuestionCountContent;

                // The timer page comes back unchanged. Its option and picker positions are taken
                // from the view model only inside OnCreateView.
                case (int)CreateQuizViewModel.CreateQuizState.Timer:
                    if (m_partQuizTimerContent == null)
                        m_partQuizTimerContent = new QuizTimerFragment(m_parentActivity);

                    return m_partQuizTimerContent;

                // The review summary is rebuilt on every later request, so it shows whatever the
                // earlier pages selected since it was last shown.
                case (int)CreateQuizViewModel.CreateQuizState.ReviewAndGenerate:
                    if (m_partQuizReviewAndGenerateContent == null)
                        m_partQuizReviewAndGenerateContent = new QuizReviewAndGenerate(m_parentActivity);
                    else
                        m_partQuizReviewAndGenerateContent.UpdateReviewAndGenerateContainer();

                    return m_partQuizReviewAndGenerateContent;
            }

            // Reached only for a position that matches no case above, for example when the enum's
            // values do not run from 0 upward in step with the pager positions.
            throw new System.Exception("Unrecognized Create Quiz State");
        }

        /// <summary>
        /// Casts the position straight to CreateQuizState and asks the view model for that state's
        /// tab label, wrapping it in a Java string for the pager.
        /// </summary>
        public override ICharSequence GetPageTitleFormatted(int position)
        {
            return new Java.Lang.String(m_parentActivity.ViewModel.GetTitleTabByCreateQuizState((CreateQuizViewModel.CreateQuizState)position));
        }

        /// <summary>
        /// Returns "" until the review page has been created. After that it returns whatever the
        /// review page's title box currently holds, including any edits the user made there.
        /// </summary>
        public string GetQuizName()
        {
            var _name = "";
            if (m_partQuizReviewAndGenerateContent != null)
            {
                _name = m_partQuizReviewAndGenerateContent.QuizTitle.Text;
            }
            return _name;
        }

        /// <summary>
        /// First page. Shows two cards, study and exam. A tap on a card stores that mode in the
        /// view model and moves the check mark to that card.
        /// </summary>
        public class QuizModeFragment : AndroidX.Fragment.App.Fragment
        {
            private LinearLayout m_quizModeFragmenMainLayout;

            private TextView m_title;

            /// <summary>
            /// Both cards share one layout class and differ only in their colour, icon, text and
            /// the mode they select.
            /// </summary>
            private QuizModeContainerCardView m_studyModeCard;
            private QuizModeContainerCardView m_ExamModeCard;

            CreateQuizView m_parentActivity;

            public QuizModeFragment(CreateQuizView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
            }

            /// <summary>
            /// Builds a vertical column with the title, then the study card, then the exam card,
            /// and finally syncs the check marks with the stored mode before returning the root.
            /// </summary>
            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                m_quizModeFragmenMainLayout = new LinearLayout(Activity);
                m_quizModeFragmenMainLayout.Id = GenerateViewId();
                // This light grey background and the bold 24sp centered title below are repeated
                // on every page in this flow.
                m_quizModeFragmenMainLayout.SetBackgroundColor(Color.Rgb(245, 245, 245));
                m_quizModeFragmenMainLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                m_quizModeFragmenMainLayout.Orientation = Orientation.Vertical;

                m_title = new TextView(Activity);
                m_title.Id = GenerateViewId();
                m_title.SetText(m_parentActivity.ViewModel.QuizModePart_TitleText, TextView.BufferType.Normal);
                m_title.SetMaxLines(2);
                m_title.SetTypeface(m_title.Typeface, TypefaceStyle.Bold);
                m_title.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
                m_title.SetTextColor(Color.Black);
                m_title.TextAlignment = TextAlignment.Center;
                m_title.Gravity = GravityFlags.CenterHorizontal;

                LinearLayout.LayoutParams _titlePart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                // Titles on every page use 10dp side margins and a 15dp top margin.
                _titlePart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                m_title.LayoutParameters = _titlePart_Params;

                m_quizModeFragmenMainLayout.AddView(m_title);

                m_studyModeCard = new QuizModeContainerCardView(Activity);
                // The card colour comes from a hex string on the view model, so the palette is
                // decided there rather than in this layout code.
                m_studyModeCard.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(m_parentActivity.ViewModel.StudyModeCardBackground));

                var studyModeIconDrawable = Resources.GetDrawable(Resource.Drawable.baricon_questionnotes_filled, null);
                // Mutate gives this drawable its own state, so the white tint applied next does
                // not spread to other users of the same resource.
                studyModeIconDrawable = studyModeIconDrawable.Mutate();
                studyModeIconDrawable.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);
                m_studyModeCard.IconIV.SetImageDrawable(studyModeIconDrawable);

                m_studyModeCard.TitleTextView.SetText(m_parentActivity.ViewModel.QuizModePart_StudyModeTitleText, TextView.BufferType.Normal);
                m_studyModeCard.SubTitleTextView.SetText(m_parentActivity.ViewModel.QuizModePart_StudyModeSubtitleText, TextView.BufferType.Normal);

                LinearLayout.LayoutParams _barSessionMenuStudyMode_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                // The 40dp top margin on the first card separates the cards from the title. The
                // exam card below uses 15dp, which keeps the two cards close to each other.
                _barSessionMenuStudyMode_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 40), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                m_studyModeCard.LayoutParameters = _barSessionMenuStudyMode_Params;
                m_quizModeFragmenMainLayout.AddView(m_studyModeCard);

                // A tap on either card funnels into SelectQuizMode with the mode that card stands
                // for.
                m_studyModeCard.Click += delegate
                {
                    SelectQuizMode(CreateQuizViewModel.QuizMode.StudyMode);
                };

                m_ExamModeCard = new QuizModeContainerCardView(Activity);
                m_ExamModeCard.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(m_parentActivity.ViewModel.ExamModeCardBackground));

                var examModeIconDrawable = Resources.GetDrawable(Resource.Drawable.baricon_questionnotes_empty, null);
                examModeIconDrawable = examModeIconDrawable.Mutate();
                examModeIconDrawable.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);
                m_ExamModeCard.IconIV.SetImageDrawable(examModeIconDrawable);

                m_ExamModeCard.TitleTextView.SetText(m_parentActivity.ViewModel.QuizModePart_ExamModeTitleText, TextView.BufferType.Normal);
                m_ExamModeCard.SubTitleTextView.SetText(m_parentActivity.ViewModel.QuizModePart_ExamModeSubtitleText, TextView.BufferType.Normal);
                
                // These generic parameters are replaced a few lines below by LinearLayout
                // parameters that carry the margins, so only the later assignment takes effect.
                m_ExamModeCard.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                LinearLayout.LayoutParams _barSessionMenuExamMode_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _barSessionMenuExamMode_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                m_ExamModeCard.LayoutParameters = _barSessionMenuExamMode_Params;
                m_quizModeFragmenMainLayout.AddView(m_ExamModeCard);

                m_ExamModeCard.Click += delegate
                {
                    SelectQuizMode(CreateQuizViewModel.QuizMode.ExamMode);
                };

                // Called last because it reads the check-mark views of both cards. Running it here
                // makes a page that is built again still show the mode stored in the view model.
                RefreshPage();
                return m_quizModeFragmenMainLayout;
            }

            /// <summary>
            /// Writes the choice to the view model first, then sets the check marks from the
            /// argument rather than reading them back from the view model, and finally refreshes
            /// the footer.
            /// </summary>
            private void SelectQuizMode(CreateQuizViewModel.QuizMode aSelectedQuizMode)
            {
                m_parentActivity.ViewModel.ChangeSelectedQuizMode(aSelectedQuizMode);

                if (aSelectedQuizMode == CreateQuizViewModel.QuizMode.StudyMode)
                {
                    m_studyModeCard.PartSelectedIV.Visibility = ViewStates.Visible;
                    m_ExamModeCard.PartSelectedIV.Visibility = ViewStates.Invisible;
                }
                else if (aSelectedQuizMode == CreateQuizViewModel.QuizMode.ExamMode)
                {
                    m_studyModeCard.PartSelectedIV.Visibility = ViewStates.Invisible;
                    m_ExamModeCard.PartSelectedIV.Visibility = ViewStates.Visible;
                }
                else
                {
                    // Any mode other than study or exam, such as a None value, leaves both cards
                    // unmarked.
                    m_studyModeCard.PartSelectedIV.Visibility = ViewStates.Invisible;
                    m_ExamModeCard.PartSelectedIV.Visibility = ViewStates.Invisible;
                }

                m_parentActivity.UpdateFooterInformation();
            }

            /// <summary>
            /// Mirrors the check-mark logic of SelectQuizMode but reads the mode from the view
            /// model. GetItem calls it when the page is reused, and OnCreateView calls it once the
            /// cards exist.
            /// </summary>
            public void RefreshPage()
            {
                if (m_parentActivity.ViewModel.SelectedQuizMode == CreateQuizViewModel.QuizMode.StudyMode)
                {
                    m_studyModeCard.PartSelectedIV.Visibility = ViewStates.Visible;
                    m_ExamModeCard.PartSelectedIV.Visibility = ViewStates.Invisible;
                }
                else if (m_parentActivity.ViewModel.SelectedQuizMode == CreateQuizViewModel.QuizMode.ExamMode)
                {
                    m_studyModeCard.PartSelectedIV.Visibility = ViewStates.Invisible;
                    m_ExamModeCard.PartSelectedIV.Visibility = ViewStates.Visible;
                }
                else
                {
                    m_studyModeCard.PartSelectedIV.Visibility = ViewStates.Invisible;
                    m_ExamModeCard.PartSelectedIV.Visibility = ViewStates.Invisible;
                }
            }
        }

        /// <summary>
        /// Card used by the quiz-mode page. A horizontal row holds an icon area, with a large icon
        /// and a small check-mark overlay, and next to it a column with a bold title and a
        /// subtitle, all in white.
        /// </summary>
        private class QuizModeContainerCardView : CardView
        {
            private LinearLayout _rootLinearLayout;
            private RelativeLayout _iconRelativeLayout;
            private ImageView _partIconIV;
            private ImageView _partSelectedIV;
            private LinearLayout _descriptionLinearLayout;
            private TextView _titleTextView;
            private TextView _subTitleTextView;

            public ImageView IconIV { get { return _partIconIV; } }
            public ImageView PartSelectedIV { get { return _partSelectedIV; } }
            public TextView TitleTextView { get { return _titleTextView; } }
            public TextView SubTitleTextView { get { return _subTitleTextView; } }

            public QuizModeContainerCardView(Android.Content.Context context) : base(context)
            {
                // Base View
                _rootLinearLayout = new LinearLayout(context);
                _rootLinearLayout.Orientation = Orientation.Horizontal;
                _rootLinearLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                AddView(_rootLinearLayout);

                // Relative Layout for Icon Image View
                _iconRelativeLayout = new RelativeLayout(context);
                // The icon area is only as wide as its content but fills the card's height, so the
                // 64dp icon centred in it sits vertically centred on the card.
                _iconRelativeLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);
                _rootLinearLayout.AddView(_iconRelativeLayout);

                _partIconIV = new ImageView(context);
                // Only a left padding of 10dp, which keeps the icon away from the card's left
                // edge.
                _partIconIV.SetPadding(AndroidUtility.ConvertDpToPixels(context, 10), AndroidUtility.ConvertDpToPixels(context, 0), AndroidUtility.ConvertDpToPixels(context, 0), AndroidUtility.ConvertDpToPixels(context, 0));
                RelativeLayout.LayoutParams _partIconIV_Params = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(context, 64), AndroidUtility.ConvertDpToPixels(context, 64));
                _partIconIV_Params.AddRule(LayoutRules.CenterInParent);
                _partIconIV.LayoutParameters = _partIconIV_Params;
                _iconRelativeLayout.AddView(_partIconIV);

                _partSelectedIV = new ImageView(context);
                // Starts hidden. Invisible, rather than Gone, keeps its place, so showing it later
                // does not shift the icon. The fragment's SelectQuizMode and RefreshPage toggle
                // it.
                _partSelectedIV.Visibility = ViewStates.Invisible;
                _partSelectedIV.SetImageResource(Resource.Drawable.icon_tag_complete);
                RelativeLayout.LayoutParams _partSelectedIV_Params = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(context, 40), AndroidUtility.ConvertDpToPixels(context, 40));
                // Pinned to the top-left of the same RelativeLayout as the icon, so the check mark
                // overlaps the icon's corner instead of pushing it aside.
                _partSelectedIV_Params.AddRule(LayoutRules.AlignParentLeft);
                _partSelectedIV_Params.AddRule(LayoutRules.AlignParentTop);
                _partSelectedIV.LayoutParameters = _partSelectedIV_Params;
                _iconRelativeLayout.AddView(_partSelectedIV);

                _descriptionLinearLayout = new LinearLayout(context);
                _descriptionLinearLayout.Orientation = Orientation.Vertical;
                // Padding of 15dp on the sides and 20dp at the top and bottom sets the card's
                // height around the two text lines.
                _descriptionLinearLayout.SetPadding(AndroidUtility.ConvertDpToPixels(context, 15), AndroidUtility.ConvertDpToPixels(context, 20), AndroidUtility.ConvertDpToPixels(context, 15), AndroidUtility.ConvertDpToPixels(context, 20));
                _descriptionLinearLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent);
                _rootLinearLayout.AddView(_descriptionLinearLayout);

                _titleTextView = new TextView(context);
                _titleTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                _titleTextView.SetTextColor(Color.White);
                _titleTextView.SetTypeface(_titleTextView.Typeface, TypefaceStyle.Bold);
                _titleTextView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _descriptionLinearLayout.AddView(_titleTextView);

                _subTitleTextView = new TextView(context);
                _subTitleTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                _subTitleTextView.SetTextColor(Color.White);
                _subTitleTextView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _descriptionLinearLayout.AddView(_subTitleTextView);
            }
        }

        /// <summary>
        /// Second page. A grid lists the categories to display, and each tap adds or removes a
        /// category in the view model's selection. Cells come from QuizCategoryGridAdapter.
        /// </summary>
        public class QuizCategoryFragment : AndroidX.Fragment.App.Fragment
        {
            private LinearLayout m_quizCategoryFragmenMainLayout;

            private TextView m_title;

            private GridView m_categoryGridView;
            private QuizCategoryGridAdapter m_categoryGridAdapter;

            CreateQuizView m_parentActivity;

            public QuizCategoryFragment(CreateQuizView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                m_quizCategoryFragmenMainLayout = new LinearLayout(Activity);
                m_quizCategoryFragmenMainLayout.Id = GenerateViewId();
                m_quizCategoryFragmenMainLayout.SetBackgroundColor(Color.Rgb(245, 245, 245));
                m_quizCategoryFragmenMainLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                m_quizCategoryFragmenMainLayout.Orientation = Orientation.Vertical;

                m_title = new TextView(Activity);
                m_title.Id = GenerateViewId();
                m_title.SetText(m_parentActivity.ViewModel.CategoryPart_TitleText, TextView.BufferType.Normal);
                m_title.SetMaxLines(2);
                m_title.SetTypeface(m_title.Typeface, TypefaceStyle.Bold);
                m_title.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
                m_title.SetTextColor(Color.Black);
                m_title.TextAlignment = TextAlignment.Center;
                m_title.Gravity = GravityFlags.CenterHorizontal;

                LinearLayout.LayoutParams _titlePart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _titlePart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                m_title.LayoutParameters = _titlePart_Params;
                
                m_quizCategoryFragmenMainLayout.AddView(m_title);

                m_categoryGridView = new GridView(Activity);
                // A 50dp bottom padding combined with SetClipToPadding(false) lets the last row
                // scroll clear of the bottom edge while the cells still draw into the padded
                // strip.
                m_categoryGridView.SetPadding(0, 0, 0, AndroidUtility.ConvertDpToPixels(m_parentActivity, 50));
                m_categoryGridView.SetClipToPadding(false);

                // Column count and spacing come from the pager adapter, so phones show one column
                // and wider screens show one column per 350dp of width.
                m_categoryGridView.SetNumColumns(m_parentActivity.CreateQuizContentAdapter.ColumnCount);
                m_categoryGridView.SetVerticalSpacing((int)(m_parentActivity.CreateQuizContentAdapter.MinimumInterspacing));
                m_categoryGridView.SetHorizontalSpacing((int)(m_parentActivity.CreateQuizContentAdapter.MinimumInterspacing));
                
                // The adapter reads the view model live on every GetView and holds no copy of the
                // categories.
                m_categoryGridAdapter = new QuizCategoryGridAdapter(m_parentActivity);
                m_categoryGridView.Adapter = m_categoryGridAdapter;
                
                LinearLayout.LayoutParams _categoryGridViewPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _categoryGridViewPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 40), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                m_categoryGridView.LayoutParameters = _categoryGridViewPart_Params;
                m_quizCategoryFragmenMainLayout.AddView(m_categoryGridView);

                if (m_categoryGridAdapter != null)
                {
                    // Removing before adding keeps a single subscription on this grid even if this
                    // code runs again for it.
                    m_categoryGridView.ItemClick -= HandleAssetClicked;
                    m_categoryGridView.ItemClick += HandleAssetClicked;
                }

                return m_quizCategoryFragmenMainLayout;
            }
            /// <summary>
            /// The tapped position indexes ExamCategoryToDisplayList, the same list the adapter's
            /// Count and GetView use, so grid positions and data stay in step.
            /// </summary>
            private void HandleAssetClicked(object sender, ItemClickEventArgs e)
            {
                var _data = m_parentActivity.ViewModel.ExamCategoryToDisplayList[e.Position];

                // Works as a toggle. An ID that is not yet selected is added, and a second tap on
                // the same cell removes it, so the same ID is never added twice.
                if (m_parentActivity.ViewModel.SelectedCategoryIDList.Contains(_data.CategoryID) == false)
                {
                    m_parentActivity.ViewModel.AddSelectedCategoryID(_data.CategoryID);
                }
                else
                {
                    m_parentActivity.ViewModel.UnselectedCategoryID(_data.CategoryID);
                }

                // The redraw is posted to the main thread and skipped while the app is
                // backgrounded. The view model has already been updated at this point, so a
                // skipped redraw loses no state.
                if (MelviTec.AppDelegateBase.Instance.AppIsBackgrounded == false)
                {
                    Utility.InvokeOnMainThread(delegate
                    {
                        if (m_categoryGridAdapter != null)
                        {
                            m_categoryGridAdapter.NotifyDataSetChanged();
                        }
                    });
                }

                // The footer refresh runs even when the redraw was skipped.
                m_parentActivity.UpdateFooterInformation();
            }
        }

        /// <summary>
        /// Supplies category cells. Count and cell contents come directly from the view model's
        /// ExamCategoryToDisplayList, so a NotifyDataSetChanged call picks up both a new list
        /// length and new selections.
        /// </summary>
        class QuizCategoryGridAdapter : BaseAdapter
        {
            CreateQuizView m_parentActivity;

            public QuizCategoryGridAdapter(CreateQuizView activity)
            {
                m_parentActivity = activity;
            }

            public override int Count
            {
                get { return m_parentActivity.ViewModel.ExamCategoryToDisplayList.Count; }
            }

            /// <summary>
            /// Returns no item. The click handler reads the category from the view model by
            /// position instead.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            /// <summary>
            /// The position doubles as the item ID, so IDs are only stable while the list order
            /// does not change.
            /// </summary>
            public override long GetItemId(int position)
            {
                return position;
            }

            /// <summary>
            /// Reuses the recycled cell when there is one. Every call resets the cell's colour,
            /// padding, size, texts and check mark, so nothing carries over from the category it
            /// showed before.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                QuizModeSelectionContainerCardView _cell;
                if (convertView == null)
                {
                    _cell = new QuizModeSelectionContainerCardView(m_parentActivity);
                }
                else
                {
                    // The cast holds because this grid only ever receives cells that this adapter
                    // created.
                    _cell = (QuizModeSelectionContainerCardView)convertView;
                }

                _cell.SetCardBackgroundColor(AndroidUtility.ParseHexStringToColor(m_parentActivity.ViewModel.StudyModeCardBackground));
                _cell.SetPadding(AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10));

                // Each cell is 100dp high with 10dp margins, whatever the number of columns.
                var _layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(m_parentActivity, 100));
                _layoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10));
                _cell.LayoutParameters = _layoutParams;

                // The question count is looked up by category ID on each bind rather than cached.
                var _questionCount = m_parentActivity.ViewModel.GetCategoryQuestionCount(m_parentActivity.ViewModel.ExamCategoryToDisplayList[position].CategoryID);
                var _questionCountText = "";

                // Only counts above 1 use the plural phrase. For example 5 goes to
                // QuestionsCount("5"), while both 1 and 0 go to QuestionCountInput.
                if (_questionCount > 1)
                    _questionCountText = LanguageManager.LocalizedWord.QuestionsCount(_questionCount.ToString());
                else
                    _questionCountText = LanguageManager.LocalizedWord.QuestionCountInput(_questionCount.ToString());

                _cell.TitleTextView.SetText(m_parentActivity.ViewModel.ExamCategoryToDisplayList[position].CategoryName, TextView.BufferType.Normal);
                _cell.SubTitleTextView.SetText(_questionCountText, TextView.BufferType.Normal);

                // The null check means a missing selection list shows every cell unmarked instead
                // of failing.
                if (m_parentActivity.ViewModel.SelectedCategoryIDList != null && m_parentActivity.ViewModel.SelectedCategoryIDList.Contains(m_parentActivity.ViewModel.ExamCategoryToDisplayList[position].CategoryID))
                {
                    _cell.PartSelectedIV.Visibility = ViewStates.Visible;
                }
                else
                {
                    _cell.PartSelectedIV.Visibility = ViewStates.Invisible;
                }

                return _cell;
            }
        }

        /// <summary>
        /// Cell used by both question grids and the recycler adapter. Inside a full-width
        /// RelativeLayout it shows a check mark at the top-left, a bold title centred at the top
        /// and a subtitle centred at the bottom, all in white.
        /// </summary>
        private class QuizModeSelectionContainerCardView : CardView
        {
            private RelativeLayout _iconRelativeLayout;
            private ImageView _partSelectedIV;
            private TextView _titleTextView;
            private TextView _subTitleTextView;

            public ImageView PartSelectedIV { get { return _partSelectedIV; } }
            public TextView TitleTextView { get { return _titleTextView; } }
            public TextView SubTitleTextView { get { return _subTitleTextView; } }

            public QuizModeSelectionContainerCardView(Android.Content.Context context) : base(context)
            {
                // Relative Layout for Icon Image View
                _iconRelativeLayout = new RelativeLayout(context);
                // Every child receives a generated ID so the RelativeLayout rules can tell the
                // siblings apart.
                _iconRelativeLayout.Id = GenerateViewId();
                _iconRelativeLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                AddView(_iconRelativeLayout);

                _partSelectedIV = new ImageView(context);
                _partSelectedIV.Id = GenerateViewId();
                // Unlike the quiz-mode card, the check mark starts visible here. Each adapter sets
                // it to visible or invisible on every bind.
                _partSelectedIV.SetImageResource(Resource.Drawable.icon_tag_complete);
                RelativeLayout.LayoutParams _partIV_Params = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(context, 40), AndroidUtility.ConvertDpToPixels(context, 40));
                _partIV_Params.AddRule(LayoutRules.AlignParentLeft);
                _partIV_Params.AddRule(LayoutRules.AlignParentTop);
                _partSelectedIV.LayoutParameters = _partIV_Params;
                _iconRelativeLayout.AddView(_partSelectedIV);

                _titleTextView = new TextView(context);
                _titleTextView.Id = GenerateViewId();
                _titleTextView.SetTextColor(Color.White);
                _titleTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                _titleTextView.SetTypeface(_titleTextView.Typeface, TypefaceStyle.Bold);
                _titleTextView.TextAlignment = TextAlignment.Center;
                _titleTextView.Gravity = GravityFlags.Center;
                _titleTextView.SetPadding(0, AndroidUtility.ConvertDpToPixels(context, 15), 0, AndroidUtility.ConvertDpToPixels(context, 5));
                RelativeLayout.LayoutParams _titleTextView_Params = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                // The title gets 15dp above and 5dp below both as padding and as margin, so the
                // spacing is doubled on each side.
                _titleTextView_Params.SetMargins(0, AndroidUtility.ConvertDpToPixels(context, 15), 0, AndroidUtility.ConvertDpToPixels(context, 5));
                _titleTextView_Params.AddRule(LayoutRules.CenterHorizontal);
                _titleTextView_Params.AddRule(LayoutRules.AlignParentTop);
                _titleTextView.LayoutParameters = _titleTextView_Params;
                _iconRelativeLayout.AddView(_titleTextView);

                _subTitleTextView = new TextView(context);
                _subTitleTextView.Id = GenerateViewId();
                _subTitleTextView.SetTextColor(Color.White);
                _subTitleTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                _subTitleTextView.TextAlignment = TextAlignment.Center;
                _subTitleTextView.Gravity = GravityFlags.Center;
                _subTitleTextView.SetPadding(0, AndroidUtility.ConvertDpToPixels(context, 5), 0, AndroidUtility.ConvertDpToPixels(context, 15));
                RelativeLayout.LayoutParams _subTitleTextView_Params = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                _subTitleTextView_Params.SetMargins(0, AndroidUtility.ConvertDpToPixels(context, 5), 0, AndroidUtility.ConvertDpToPixels(context, 15));
                // Bottom-aligned so that the title and subtitle sit at opposite ends of the 100dp
                // cell the adapters give it.
                _subTitleTextView_Params.AddRule(LayoutRules.AlignParentBottom);
                _subTitleTextView_Params.AddRule(LayoutRules.CenterHorizontal);
                _subTitleTextView.LayoutParameters = _subTitleTextView_Params;
                _iconRelativeLayout.AddView(_subTitleTextView);
            }
        }

        /// <summary>
        /// Third page. A grid of question types that have at least one question. A tap makes that
        /// type the only selected one and marks the question count for recalculation.
        /// </summary>
        public class QuizQuestionTypeFragment : AndroidX.Fragment.App.Fragment
        {
            private LinearLayout m_quizQuestionTypeFragmenMainLayout;

            private TextView m_title;

            private GridView m_questionTypeGridView;
            private QuizQuestionTypeGridAdapter m_questionTypeGridAdapter;

            CreateQuizView m_parentActivity;

            #region Child Views
            /// <summary>
            /// Exposed so the pager adapter's GetItem can call UpdateData when the page is shown
            /// again.
            /// </summary>
            public QuizQuestionTypeGridAdapter QuizQuestionTypeGridAdapter
            {
                get { return m_questionTypeGridAdapter; }
            }
            #endregion Child Views

            public QuizQuestionTypeFragment(CreateQuizView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                m_quizQuestionTypeFragmenMainLayout = new LinearLayout(Activity);
                m_quizQuestionTypeFragmenMainLayout.Id = GenerateViewId();
                m_quizQuestionTypeFragmenMainLayout.SetBackgroundColor(Color.Rgb(245, 245, 245));
                m_quizQuestionTypeFragmenMainLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                m_quizQuestionTypeFragmenMainLayout.Orientation = Orientation.Vertical;

                m_title = new TextView(Activity);
                m_title.Id = GenerateViewId();
                m_title.SetText(m_parentActivity.ViewModel.QuestionTypePart_TitleText, TextView.BufferType.Normal);
                m_title.SetMaxLines(2);
                m_title.SetTypeface(m_title.Typeface, TypefaceStyle.Bold);
                m_title.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
                m_title.SetTextColor(Color.Black);
                m_title.TextAlignment = TextAlignment.Center;
                m_title.Gravity = GravityFlags.CenterHorizontal;

                LinearLayout.LayoutParams _titlePart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _titlePart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                m_title.LayoutParameters = _titlePart_Params;

                m_quizQuestionTypeFragmenMainLayout.AddView(m_title);

                m_questionTypeGridView = new GridView(Activity);
                m_questionTypeGridView.SetPadding(0, 0, 0, AndroidUtility.ConvertDpToPixels(m_parentActivity, 50));
                m_questionTypeGridView.SetClipToPadding(false);

                m_questionTypeGridView.SetNumColumns(m_parentActivity.CreateQuizContentAdapter.ColumnCount);
                m_questionTypeGridView.SetVerticalSpacing((int)(m_parentActivity.CreateQuizContentAdapter.MinimumInterspacing));
                m_questionTypeGridView.SetHorizontalSpacing((int)(m_parentActivity.CreateQuizContentAdapter.MinimumInterspacing));

                // The adapter takes its filtered snapshot of types at this point, when the view is
                // built.
                m_questionTypeGridAdapter = new QuizQuestionTypeGridAdapter(m_parentActivity);
                m_questionTypeGridView.Adapter = m_questionTypeGridAdapter;

                LinearLayout.LayoutParams _categoryGridViewPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _categoryGridViewPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 40), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                m_questionTypeGridView.LayoutParameters = _categoryGridViewPart_Params;
                m_quizQuestionTypeFragmenMainLayout.AddView(m_questionTypeGridView);

                if (m_questionTypeGridView != null)
                {
                    // As on the category page, the handler is removed before it is added so this
                    // grid keeps a single subscription.
                    m_questionTypeGridView.ItemClick -= HandleAssetClicked;
                    m_questionTypeGridView.ItemClick += HandleAssetClicked;
                }

                return m_quizQuestionTypeFragmenMainLayout;
            }

            /// <summary>
            /// The position indexes the adapter's filtered SourceData, not the view model's full
            /// list. With types filtered out, position 0 can be the view model's second or a later
            /// entry.
            /// </summary>
            private void HandleAssetClicked(object sender, ItemClickEventArgs e)
            {
                var _typeGrid = m_questionTypeGridAdapter.SourceData[e.Position];

                // Selecting is skipped when the tapped type is already the selected one, so
                // repeated taps cause no redraw.
                if (_typeGrid.QuestionType != m_parentActivity.ViewModel.SelectedQuestionType)
                {
                    m_parentActivity.ViewModel.SelectQuestionType(_typeGrid);
                    m_questionTypeGridAdapter.NotifyDataSetChanged();
                }

                // The flag is set even for a repeated tap, so the count page resets its count to
                // the type's maximum the next time GetItem refreshes it.
                m_parentActivity.ViewModel.IsNeedRecalculateQuestionCount = true;
                m_parentActivity.UpdateFooterInformation();
            }
        }

        /// <summary>
        /// Supplies question-type cells from a filtered snapshot rather than from the live list.
        /// UpdateData replaces the snapshot when the view model asks for a refresh.
        /// </summary>
        public class QuizQuestionTypeGridAdapter : BaseAdapter
        {
            List<CreateQuizViewModel.QuestionTypeGrid> m_sourceData;
            public List<CreateQuizViewModel.QuestionTypeGrid> SourceData { get { return m_sourceData; } }

            CreateQuizView m_parentActivity;

            public QuizQuestionTypeGridAdapter(CreateQuizView activity)
            {
                m_parentActivity = activity;
                // Types whose QuestionCount is 0 or less are left out, so a type with no questions
                // never appears as a choice.
                m_sourceData = m_parentActivity.ViewModel.QuestionTypeGridContentList.Where(x => x.QuestionCount > 0).ToList();
            }

            public override int Count
            {
                get { return m_sourceData.Count;}
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                QuizModeSelectionContainerCardView _cell;
                // The data is read before the recycled cell is checked, because the snapshot entry
                // drives every field set below.
                CreateQuizViewModel.QuestionTypeGrid _data = m_sourceData[position];

                if (convertView == null)
                {
                    _cell = new QuizModeSelectionContainerCardView(m_parentActivity);
                }
                else
                {
                    _cell = (QuizModeSelectionContainerCardView)convertView;
                }

                _cell.SetCardBackgroundColor(AndroidUtility.ParseHexStringToColor(m_parentActivity.ViewModel.StudyModeCardBackground));
                _cell.SetPadding(AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10));

                var _layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(m_parentActivity, 100));
                _layoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10));
                _cell.LayoutParameters = _layoutParams;

                var _questionCountText = "";

                // The localized phrases hold a literal backslash followed by n; Replace turns it
                // into a real line break so the count sits under the type's name. For example 12
                // goes to the plural form, and 1 goes to the singular form.
                if (_data.QuestionCount > 1)
                    _questionCountText = LanguageManager.LocalizedWord.QuestionsCountNewLines(_data.QuestionCount.ToString()).Replace("\\n", "\n");
                else
                    _questionCountText = LanguageManager.LocalizedWord.QuestionCountNewLinesInput(_data.QuestionCount.ToString()).Replace("\\n", "\n");

                // The name and the count share the title view, and the subtitle is hidden.
                // Invisible keeps its space, so the cell's layout stays the same.
                _cell.TitleTextView.SetText(_data.Title + _questionCountText, TextView.BufferType.Normal);
                _cell.SubTitleTextView.Visibility = ViewStates.Invisible;

                // Only the cell whose type equals the selected type shows a check mark, so at most
                // one cell is marked at a time.
                if (_data.QuestionType == m_parentActivity.ViewModel.SelectedQuestionType)
                {
                    _cell.PartSelectedIV.Visibility = ViewStates.Visible;
                }
                else
                {
                    _cell.PartSelectedIV.Visibility = ViewStates.Invisible;
                }

                return _cell;
            }

            /// <summary>
            /// Does nothing unless the view model has set IsNeedRefreshSpecifyQuestionContainer.
            /// When it is set, the method selects the current type again through a new
            /// QuestionTypeGrid, takes a fresh filtered snapshot, redraws, and hands the count page
            /// a recalculation.
            /// </summary>
            public void UpdateData()
            {
                if (m_parentActivity.ViewModel.IsNeedRefreshSpecifyQuestionContainer)
                {
                    // Passes the view model a new QuestionTypeGrid built from the type that is
                    // already selected, so the selection is rebuilt against the view model's
                    // current data.
                    m_parentActivity.ViewModel.SelectQuestionType(new CreateQuizViewModel.QuestionTypeGrid(m_parentActivity.ViewModel.SelectedQuestionType, m_parentActivity.ViewModel));
                    m_sourceData = m_parentActivity.ViewModel.QuestionTypeGridContentList.Where(x => x.QuestionCount > 0).ToList();

                    NotifyDataSetChanged();

                    m_parentActivity.ViewModel.IsNeedRecalculateQuestionCount = true;
                    // The refresh flag is cleared last, after the snapshot and the recalculation
                    // flag are updated, so a later call does nothing until the view model sets the
                    // flag again.
                    m_parentActivity.ViewModel.IsNeedRefreshSpecifyQuestionContainer = false;
                }
            }
        }

        /// <summary>
        /// RecyclerView counterpart of QuizQuestionTypeGridAdapter. It uses the same filtered
        /// snapshot, the same cell text and the same refresh rule, but reports taps through the
        /// ItemClicked event.
        /// </summary>
        public class QuizQuestionTypeAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// Carries the tapped cell view rather than a position, so a listener has to find the
            /// data entry from the view.
            /// </summary>
            public class ItemClickedEventArgs : EventArgs
            {
                public View Holder { get; set; }

                public ItemClickedEventArgs(View aHolder)
                {
                    Holder = aHolder;
                }
            }

            CreateQuizView m_parentActivity;

            public event EventHandler<ItemClickedEventArgs> ItemClicked;

            /// <summary>
            /// Keeps direct references to the cell's check mark and text views so that binding does
            /// not search the view tree.
            /// </summary>
            public class QuizQuestionTypeHolder : RecyclerView.ViewHolder
            {
                public ImageView partSelectedIV { get; private set; }
                public TextView titleTextView { get; private set; }
                public TextView subTitleTextView { get; private set; }

                public QuizQuestionTypeHolder(View itemView) : base(itemView)
                {
                    // The cast succeeds because OnCreateViewHolder only builds
                    // QuizModeSelectionContainerCardView cells.
                    var _cell = itemView as QuizModeSelectionContainerCardView;
                    partSelectedIV = _cell.PartSelectedIV;
                    titleTextView = _cell.TitleTextView;
                    subTitleTextView = _cell.SubTitleTextView;
                }
            }

            List<CreateQuizViewModel.QuestionTypeGrid> m_sourceData;
            public List<CreateQuizViewModel.QuestionTypeGrid> SourceData { get { return m_sourceData; } }

            public QuizQuestionTypeAdapter(CreateQuizView aParentActivity)
            {
                m_parentActivity = aParentActivity;

                // Same filter as the grid adapter: only types with at least one question are
                // shown.
                m_sourceData = m_parentActivity.ViewModel.QuestionTypeGridContentList.Where(x => x.QuestionCount > 0).ToList();
            }

            public override int ItemCount
            {
                get { return m_sourceData.Count; }
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                QuizQuestionTypeHolder _partHolder = (holder as QuizQuestionTypeHolder);
                // Binding goes through UpdateHolder, which can also be called directly to redraw
                // one holder.
                UpdateHolder(_partHolder, m_sourceData[position]);
            }

            /// <summary>
            /// Builds the same text as the grid cell: the name followed by a line-broken count,
            /// with the singular phrase for counts of 1 or less. It marks the holder when its type
            /// is the selected one.
            /// </summary>
            public void UpdateHolder(QuizQuestionTypeHolder holder, CreateQuizViewModel.QuestionTypeGrid aCellData)
            {
                var _questionCountText = "";
                if (aCellData.QuestionCount > 1)
                    _questionCountText = LanguageManager.LocalizedWord.QuestionsCountNewLines(aCellData.QuestionCount.ToString()).Replace("\\n", "\n");
                else
                    _questionCountText = LanguageManager.LocalizedWord.QuestionCountNewLinesInput(aCellData.QuestionCount.ToString()).Replace("\\n", "\n");

                holder.titleTextView.SetText(aCellData.Title + _questionCountText, TextView.BufferType.Normal);
                holder.subTitleTextView.Visibility = ViewStates.Invisible;

                if (aCellData.QuestionType == m_parentActivity.ViewModel.SelectedQuestionType)
                {
                    holder.partSelectedIV.Visibility = ViewStates.Visible;
                }
                else
                {
                    holder.partSelectedIV.Visibility = ViewStates.Invisible;
                }
            }

            public void UpdateData()
            {
                // Same refresh sequence as the grid adapter's UpdateData, including clearing the
                // refresh flag only after the recalculation flag is set.
                if (m_parentActivity.ViewModel.IsNeedRefreshSpecifyQuestionContainer)
                {
                    m_parentActivity.ViewModel.SelectQuestionType(new CreateQuizViewModel.QuestionTypeGrid(m_parentActivity.ViewModel.SelectedQuestionType, m_parentActivity.ViewModel));
                    m_sourceData = m_parentActivity.ViewModel.QuestionTypeGridContentList.Where(x => x.QuestionCount > 0).ToList();

                    NotifyDataSetChanged();

                    m_parentActivity.ViewModel.IsNeedRecalculateQuestionCount = true;
                    m_parentActivity.ViewModel.IsNeedRefreshSpecifyQuestionContainer = false;
                }
            }

            /// <summary>
            /// Every holder gets a new cell with the same colour, padding and 100dp height as the
            /// grid cells. Only binding changes afterwards, so these settings are applied once per
            /// cell.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                QuizModeSelectionContainerCardView _cell = new QuizModeSelectionContainerCardView(m_parentActivity);
                

                _cell.SetCardBackgroundColor(AndroidUtility.ParseHexStringToColor(m_parentActivity.ViewModel.StudyModeCardBackground));
                _cell.SetPadding(AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10));

                var _layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(m_parentActivity, 100));
                _layoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), AndroidUtility.ConvertDpToPixels(m_parentActivity, 10));
                _cell.LayoutParameters = _layoutParams;

                QuizQuestionTypeHolder _holder = new QuizQuestionTypeHolder(_cell);

                // The subscription is made once per created cell. The null check skips raising the
                // event while nobody listens.
                _cell.Click += delegate
                {
                    if (ItemClicked != null)
                    {
                        ItemClickedEventArgs _args = new ItemClickedEventArgs(_cell);
                        ItemClicked(this, _args);
                    }
                };

                return _holder;
            }
        }

        /// <summary>
        /// Fourth page. Sets the difficulty through a segmented control, and the number of
        /// questions through a number box and a seek bar that stay in sync and are clamped between
        /// 1 and the selected type's question total.
        /// </summary>
        public class QuizQuestionCountFragment : AndroidX.Fragment.App.Fragment
        {
            private LinearLayout m_quizQuestionCountFragmenMainLayout;

            private TextView m_title;

            private CustomSegmentedControl m_questionRank;

            private EditText m_questionCountET;
            private TextView m_questionCountTV;

            private RelativeLayout m_relativeLayout;
            private SeekBar m_countQuestionSeekBar;

            private TextView m_minQuestionTV;
            private TextView m_maxQuestionTV;

            CreateQuizView m_parentActivity;

            /// <summary>
            /// Lower bound for the seek bar path. The text path uses the literal 1, and the label
            /// under the bar shows "1".
            /// </summary>
            private int m_minimumQuestionSelected = 1;
            /// <summary>
            /// Upper bound for both inputs. It is set from SelectedQuestionTypeCount only while a
            /// recalculation is pending and otherwise keeps its last value.
            /// </summary>
            private int m_generatedNumber;

            public QuizQuestionCountFragment(CreateQuizView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                m_quizQuestionCountFragmenMainLayout = new LinearLayout(Activity);
                m_quizQuestionCountFragmenMainLayout.Id = GenerateViewId();
                m_quizQuestionCountFragmenMainLayout.SetBackgroundColor(Color.Rgb(245, 245, 245));
                m_quizQuestionCountFragmenMainLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                m_quizQuestionCountFragmenMainLayout.Orientation = Orientation.Vertical;

                m_title = new TextView(Activity);
                m_title.Id = GenerateViewId();
                m_title.SetText(m_parentActivity.ViewModel.QuestionCountPart_TitleText, TextView.BufferType.Normal);
                m_title.SetMaxLines(2);
                m_title.SetTypeface(m_title.Typeface, TypefaceStyle.Bold);
                m_title.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
                m_title.SetTextColor(Color.Black);
                m_title.TextAlignment = TextAlignment.Center;
                m_title.Gravity = GravityFlags.CenterHorizontal;

                LinearLayout.LayoutParams _titlePart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _titlePart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                m_title.LayoutParameters = _titlePart_Params;

                m_quizQuestionCountFragmenMainLayout.AddView(m_title);

                // One segment is created per entry in QuestionRankTypeList, and each segment is
                // labelled with that entry's title.
                m_questionRank = new CustomSegmentedControl(this.Activity);
                m_questionRank.Id = GenerateViewId();
                m_questionRank.NumberOfSegments = m_parentActivity.ViewModel.QuestionRankTypeList.Count;

                // After labelling, the segment at index (int)SelectedQuestionRank is checked, so
                // the rank enum's values must be valid indexes into the segment list.
                for (int i = 0; i < m_parentActivity.ViewModel.QuestionRankTypeList.Count; i++)
                {
                    (m_questionRank.SegmentButtonList[i] as RadioButton).Text = m_parentActivity.ViewModel.QuestionRankTypeList[i].Title;
                }

                (m_questionRank.SegmentButtonList[(int)m_parentActivity.ViewModel.SelectedQuestionRank] as RadioButton).Checked = true;

                m_questionRank.Invalidate();

                // The handler is attached only after the initial check, so restoring the stored
                // rank does not write it back or refresh the footer.
                m_questionRank.CheckedChange -= QuestionRankSegmentControl_CheckedChange;
                m_questionRank.CheckedChange += QuestionRankSegmentControl_CheckedChange;

                LinearLayout.LayoutParams _questionRankSegmentControlPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                _questionRankSegmentControlPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 40), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                _questionRankSegmentControlPart_Params.Gravity = GravityFlags.CenterHorizontal;
                m_questionRank.LayoutParameters = _questionRankSegmentControlPart_Params;

                m_quizQuestionCountFragmenMainLayout.AddView(m_questionRank);

                m_questionCountET = new EditText(Activity);
                // The number input type keeps the box to digits.
                m_questionCountET.InputType = Android.Text.InputTypes.ClassNumber;
                m_questionCountET.TextAlignment = TextAlignment.Center;
                m_questionCountET.Gravity = GravityFlags.Center;
                m_questionCountET.SetTextSize(Android.Util.ComplexUnitType.Sp, 32);
                m_questionCountET.SetTextColor(Color.Black);
                m_questionCountET.SetTypeface(m_questionCountET.Typeface, TypefaceStyle.Bold);
                // Clamps typed values into 1 to m_generatedNumber, mirrors the value on the seek
                // bar, and stores it. The clamping branches rewrite the text, which runs this
                // handler again with an in-range value.
                m_questionCountET.AfterTextChanged += delegate (object sender, AfterTextChangedEventArgs e)
                {
                    // An emptied box returns early, so the seek bar and the view model keep their
                    // last value while the user is still typing.
                    if (string.IsNullOrEmpty(m_questionCountET.Text))
                    {
                        System.Console.WriteLine("tvQuestionCount.Text: NULL");
                        return;
                    }

                    // The numeric input type yields only digits, so the text fails to parse only
                    // when it is too large for an int; it then counts as above the maximum below.
                    int _typedCount;
                    if (!int.TryParse(m_questionCountET.Text, out _typedCount))
                        _typedCount = int.MaxValue;

                    // A value below 1, such as "0", is forced back to 1. Writing Text here
                    // raises AfterTextChanged again, but on that second pass the value is in
                    // range, so the handler ends at the normal branch.
                    if (_typedCount < 1)
                    {
                        m_countQuestionSeekBar.Progress = 1;
                        m_questionCountET.Text = "1";
                        m_questionCountET.ClearFocus();

                        m_parentActivity.ViewModel.SelectedQuestionCountValue(1);
                        m_parentActivity.UpdateFooterInformation();

                        return;
                    }

                    // Values above the maximum snap back to it. For example, with a maximum of 20,
                    // typing 35 writes "20". The second pass then takes the normal branch with 20
                    // and stores 20 again.
                    if (_typedCount > m_generatedNumber)
                    {
                        m_countQuestionSeekBar.Progress = m_generatedNumber;
                        m_questionCountET.Text = m_generatedNumber.ToString();
                        m_questionCountET.ClearFocus();

                        m_parentActivity.ViewModel.SelectedQuestionCountValue(m_generatedNumber);
                        m_parentActivity.UpdateFooterInformation();

                        return;
                    }

                    // In-range values move the seek bar and the view model to the typed number.
                    // Setting Progress in code raises ProgressChanged with FromUser false, so the
                    // seek bar handler does not write the text back.
                    m_countQuestionSeekBar.Progress = int.Parse(m_questionCountET.Text);
                    m_parentActivity.ViewModel.SelectedQuestionCountValue(int.Parse(m_questionCountET.Text));
                    m_parentActivity.UpdateFooterInformation();
                };

                GradientDrawable _gd = new GradientDrawable();
                _gd.SetColor(Color.White);
                _gd.SetShape(ShapeType.Rectangle);
                // A white box with a 2dp grey border, 100dp wide and 56dp tall, set below.
                _gd.SetStroke(AndroidUtility.ConvertDpToPixels(m_parentActivity, 2), Color.Gray);
                m_questionCountET.Background = _gd;

                LinearLayout.LayoutParams _questionCountETPart_Params = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(m_parentActivity, 100), AndroidUtility.ConvertDpToPixels(m_parentActivity, 56));
                _questionCountETPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 20), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                _questionCountETPart_Params.Gravity = GravityFlags.CenterHorizontal;
                m_questionCountET.LayoutParameters = _questionCountETPart_Params;

                m_quizQuestionCountFragmenMainLayout.AddView(m_questionCountET);


                m_questionCountTV = new TextView(Activity);
                m_questionCountTV.TextAlignment = TextAlignment.Center;
                m_questionCountTV.Gravity = GravityFlags.Center;
                m_questionCountTV.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                m_questionCountTV.SetTextColor(Color.Black);

                LinearLayout.LayoutParams _questionCountTVPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                _questionCountTVPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                _questionCountTVPart_Params.Gravity = GravityFlags.CenterHorizontal;
                m_questionCountTV.LayoutParameters = _questionCountTVPart_Params;
                m_quizQuestionCountFragmenMainLayout.AddView(m_questionCountTV);

                m_relativeLayout = new RelativeLayout(Activity);

                FrameLayout.LayoutParams _relativePart_Params = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
                _relativePart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0);
                m_relativeLayout.LayoutParameters = _relativePart_Params;
                m_quizQuestionCountFragmenMainLayout.AddView(m_relativeLayout);

                // The seek bar's Max is assigned in UpdateQuizQuestionCountFragment. Its minimum
                // stays at SeekBar's default of 0, which the drag handler lifts to 1.
                m_countQuestionSeekBar = new SeekBar(Activity);
                m_countQuestionSeekBar.Id = GenerateViewId();

                m_countQuestionSeekBar.SetThumb(Resources.GetDrawable(Resource.Drawable.thumb_seekbar_bigger));

                RelativeLayout.LayoutParams _countSeekBarPart_Params = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                _countSeekBarPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0);
                _countSeekBarPart_Params.AddRule(LayoutRules.AlignParentTop);
                m_countQuestionSeekBar.LayoutParameters = _countSeekBarPart_Params;

                m_relativeLayout.AddView(m_countQuestionSeekBar);

                // Reacts only to drags made by the user. Changes made in code, such as those from
                // the text handler, report FromUser false and are ignored here, which prevents a
                // feedback loop between the two inputs.
                m_countQuestionSeekBar.ProgressChanged += delegate (object sender, SeekBar.ProgressChangedEventArgs e)
                {
                    if (e.FromUser)
                    {
                        int _value = e.Progress;

                        // Dragging to 0 yields 1, and anything above m_generatedNumber yields the
                        // maximum.
                        if (_value < m_minimumQuestionSelected)
                        {
                            _value = m_minimumQuestionSelected;
                        }
                        else if (_value > m_generatedNumber)
                        {
                            _value = m_generatedNumber;
                        }

                        // Writing the text triggers AfterTextChanged, which sets Progress to the
                        // same value and stores it. The view model therefore receives the value
                        // from both handlers.
                        m_questionCountET.SetText(_value.ToString(), TextView.BufferType.Normal);
                        m_parentActivity.ViewModel.SelectedQuestionCountValue(_value);

                        m_parentActivity.UpdateFooterInformation();
                    }
                };

                //Left TextView
                m_minQuestionTV = new TextView(Activity);
                m_minQuestionTV.Id = GenerateViewId();
                m_minQuestionTV.SetText("1", TextView.BufferType.Normal);
                m_minQuestionTV.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                m_minQuestionTV.SetTypeface(m_minQuestionTV.Typeface, TypefaceStyle.Bold);

                RelativeLayout.LayoutParams _minQuestionPart_Params = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                _minQuestionPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0, 0);
                // The Below rule can reference the seek bar only because the seek bar was given a
                // generated ID when it was created.
                _minQuestionPart_Params.AddRule(LayoutRules.Below, m_countQuestionSeekBar.Id);
                _minQuestionPart_Params.AddRule(LayoutRules.AlignParentLeft);
                m_minQuestionTV.LayoutParameters = _minQuestionPart_Params;

                m_relativeLayout.AddView(m_minQuestionTV);

                //Right TextView
                m_maxQuestionTV = new TextView(Activity);
                m_maxQuestionTV.Id = GenerateViewId();
                m_maxQuestionTV.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                // The max label copies its typeface from the min label, so both use the same bold
                // style.
                m_maxQuestionTV.SetTypeface(m_minQuestionTV.Typeface, TypefaceStyle.Bold);

                RelativeLayout.LayoutParams _maxQuestionPart_Params = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                _maxQuestionPart_Params.SetMargins(0, 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0);
                _maxQuestionPart_Params.AddRule(LayoutRules.Below, m_countQuestionSeekBar.Id);
                _maxQuestionPart_Params.AddRule(LayoutRules.AlignParentRight);
                m_maxQuestionTV.LayoutParameters = _maxQuestionPart_Params;

                m_relativeLayout.AddView(m_maxQuestionTV);

                // Runs after every view it touches exists, so the first display already shows the
                // right maximum and count.
                UpdateQuizQuestionCountFragment();

                return m_quizQuestionCountFragmenMainLayout;
            }

            /// <summary>
            /// With a pending recalculation, the maximum and the count are both reset to the
            /// selected type's question total and the flag is cleared. Otherwise the stored count
            /// is restored against the maximum kept from earlier.
            /// </summary>
            public void UpdateQuizQuestionCountFragment()
            {
                if (m_parentActivity.ViewModel.IsNeedRecalculateQuestionCount)
                {
                    // m_generatedNumber is updated before SetText, because SetText runs
                    // AfterTextChanged, which clamps against this field.
                    m_generatedNumber = m_parentActivity.ViewModel.SelectedQuestionTypeCount;
                    m_parentActivity.ViewModel.SelectedQuestionCountValue(m_generatedNumber);

                    m_questionCountET.SetText(m_generatedNumber.ToString(), TextView.BufferType.Normal);
                    // The view model's format string receives the maximum as its argument, for
                    // example a total of 40 fills its placeholder with 40.
                    m_questionCountTV.SetText(string.Format(m_parentActivity.ViewModel.QuestionCountPart_QuestionCountText, m_generatedNumber), TextView.BufferType.Normal);

                    m_countQuestionSeekBar.Max = m_generatedNumber;
                    // Progress is set again after Max. The earlier SetText already moved the bar,
                    // and a SeekBar clamps Progress to its current Max, so raising the maximum
                    // from 10 to 25 would otherwise leave the bar at 10.
                    m_countQuestionSeekBar.Progress = m_generatedNumber;
                    m_maxQuestionTV.Text = m_generatedNumber.ToString();

                    // Cleared only after all views show the new maximum, so the next refresh takes
                    // the restore branch.
                    m_parentActivity.ViewModel.IsNeedRecalculateQuestionCount = false;
                }
                else
                {
                    // The text is restored before Max is set, so AfterTextChanged clamps against
                    // the previously stored m_generatedNumber. Max and Progress are then set
                    // explicitly.
                    m_questionCountET.SetText(m_parentActivity.ViewModel.SelectedQuestionCount.ToString(), TextView.BufferType.Normal);
                    m_countQuestionSeekBar.Max = m_generatedNumber;
                    m_countQuestionSeekBar.Progress = m_parentActivity.ViewModel.SelectedQuestionCount;
                    m_maxQuestionTV.Text = m_generatedNumber.ToString();
                }
            }

            private void QuestionRankSegmentControl_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
            {
                // Finds the checked button by ID, takes its position among the control's children
                // and casts that position to QuestionRank. For example, the third segment becomes
                // index 2, the rank whose value is 2.
                m_parentActivity.ViewModel.SelectQuestionRank((CreateQuizViewModel.QuestionRank)m_questionRank.IndexOfChild(m_parentActivity.FindViewById(m_questionRank.CheckedRadioButtonId)));

                m_parentActivity.UpdateFooterInformation();
            }
        }

        /// <summary>
        /// Fifth page. Either there is no time limit, stored as 0 minutes, or a limit is built from
        /// an hours picker and a 5-minute-step minutes picker and stored as the total in minutes.
        /// The fragment implements the picker listener itself.
        /// </summary>
        public class QuizTimerFragment : AndroidX.Fragment.App.Fragment, NumberPicker.IOnValueChangeListener
        {
            private LinearLayout m_quizQuestionCountFragmenMainLayout;

            private TextView m_title;

            private CustomSegmentedControl m_quizTimerOption;

            private LinearLayout m_timesPickerLayout;
            private NumberPicker m_hoursPicker;
            private NumberPicker m_minutesPicker;
            /// <summary>
            /// The minutes picker works with indexes into this array and shows the strings, so
            /// index 3 means 15 minutes.
            /// </summary>
            string[] minutesList = { "0", "5", "10", "15", "20", "25", "30", "35", "40", "45", "50", "55" };

            CreateQuizView m_parentActivity;

            /// <summary>
            /// The last hours and minutes the user picked. They are only written by OnValueChange
            /// and supply the total when the limit is switched back on.
            /// </summary>
            private int m_selectedHours;
            private int m_selectedMinutes;

            public QuizTimerFragment(CreateQuizView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                m_quizQuestionCountFragmenMainLayout = new LinearLayout(Activity);
                m_quizQuestionCountFragmenMainLayout.Id = GenerateViewId();
                m_quizQuestionCountFragmenMainLayout.SetBackgroundColor(Color.Rgb(245, 245, 245));
                m_quizQuestionCountFragmenMainLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                m_quizQuestionCountFragmenMainLayout.Orientation = Orientation.Vertical;

                m_title = new TextView(Activity);
                m_title.Id = GenerateViewId();
                m_title.SetText(m_parentActivity.ViewModel.TimerPart_TitleText, TextView.BufferType.Normal);
                m_title.SetMaxLines(2);
                m_title.SetTypeface(m_title.Typeface, TypefaceStyle.Bold);
                m_title.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
                m_title.SetTextColor(Color.Black);
                m_title.TextAlignment = TextAlignment.Center;
                m_title.Gravity = GravityFlags.CenterHorizontal;

                LinearLayout.LayoutParams _titlePart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _titlePart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                m_title.LayoutParameters = _titlePart_Params;

                m_quizQuestionCountFragmenMainLayout.AddView(m_title);

                m_quizTimerOption = new CustomSegmentedControl(this.Activity);
                m_quizTimerOption.Id = GenerateViewId();
                // Exactly two segments: index 0 is no limit and index 1 is a set limit. The change
                // handler depends on this order.
                m_quizTimerOption.NumberOfSegments = 2;

                (m_quizTimerOption.SegmentButtonList[0] as RadioButton).Text = m_parentActivity.ViewModel.TimerPart_NoTimeLimitText;
                (m_quizTimerOption.SegmentButtonList[1] as RadioButton).Text = m_parentActivity.ViewModel.TimerPart_SetTimeLimitText;

                LinearLayout.LayoutParams _quizTimerOptionPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                _quizTimerOptionPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 40), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                _quizTimerOptionPart_Params.Gravity = GravityFlags.CenterHorizontal;
                m_quizTimerOption.LayoutParameters = _quizTimerOptionPart_Params;

                m_quizQuestionCountFragmenMainLayout.AddView(m_quizTimerOption);

                m_timesPickerLayout = new LinearLayout(Activity);
                // Hidden by default. The stored time below decides whether the pickers are shown.
                // Invisible keeps the pickers' space in the layout.
                m_timesPickerLayout.Visibility = ViewStates.Invisible;
                m_timesPickerLayout.Orientation = Orientation.Horizontal;

                LinearLayout.LayoutParams _hourPickerPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                _hourPickerPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 40), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                _hourPickerPart_Params.Gravity = GravityFlags.CenterHorizontal;
                m_timesPickerLayout.LayoutParameters = _hourPickerPart_Params;

                m_quizQuestionCountFragmenMainLayout.AddView(m_timesPickerLayout);

                m_hoursPicker = new NumberPicker(Activity);
                m_hoursPicker.MinValue = 0;
                // Hours run from 0 to 12, and the wheel wraps from 12 back to 0.
                m_hoursPicker.MaxValue = 12;
                m_hoursPicker.WrapSelectorWheel = true;
                m_hoursPicker.SetOnValueChangedListener(this);

                LinearLayout.LayoutParams _hoursPickerPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                _hoursPickerPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 40), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                _hoursPickerPart_Params.Gravity = GravityFlags.CenterHorizontal;
                m_hoursPicker.LayoutParameters = _hoursPickerPart_Params;

                m_timesPickerLayout.AddView(m_hoursPicker);

                m_minutesPicker = new NumberPicker(Activity);
                m_minutesPicker.MinValue = 0;
                // The range is the array's indexes, 0 to 11, and the displayed values replace the
                // numbers shown.
                m_minutesPicker.MaxValue = minutesList.Length - 1;
                m_minutesPicker.SetDisplayedValues(minutesList);
                m_minutesPicker.SetOnValueChangedListener(this);

                LinearLayout.LayoutParams _minutesPickerPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                _minutesPickerPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 40), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                _minutesPickerPart_Params.Gravity = GravityFlags.CenterHorizontal;
                m_minutesPicker.LayoutParameters = _minutesPickerPart_Params;

                m_timesPickerLayout.AddView(m_minutesPicker);

                // Zero or less counts as no limit. Checking segment 0 here does not run the change
                // handler, which is attached further down, so the zero is stored directly. This
                // also turns a negative, not-yet-chosen time into 0.
                if (m_parentActivity.ViewModel.SelectedQuizTimeInMinutes <= 0)
                {
                    (m_quizTimerOption.SegmentButtonList[0] as RadioButton).Checked = true;

                    m_parentActivity.ViewModel.UpdateSelectedQuizTimeInMinutes(0);
                    m_timesPickerLayout.Visibility = ViewStates.Invisible;

                    // The rebuilt pickers show the hours and minutes kept from before, which
                    // switching the limit back on stores.
                    m_hoursPicker.Value = m_selectedHours;
                    m_minutesPicker.Value = System.Array.IndexOf(minutesList, m_selectedMinutes.ToString());
                }
                else
                {
                    (m_quizTimerOption.SegmentButtonList[1] as RadioButton).Checked = true;
                    m_timesPickerLayout.Visibility = ViewStates.Visible;

                    // A stored limit is split into hours and minutes. For example, 75 minutes
                    // gives Hours 1 and Minutes 15, and IndexOf finds "15" at index 3. These
                    // values only move the pickers; m_selectedHours and m_selectedMinutes keep
                    // their previous values.
                    TimeSpan _timeSpan = TimeSpan.FromMinutes(m_parentActivity.ViewModel.SelectedQuizTimeInMinutes);

                    m_hoursPicker.Value = _timeSpan.Hours;
                    m_minutesPicker.Value = System.Array.IndexOf(minutesList, _timeSpan.Minutes.ToString());
                }

                m_quizTimerOption.Invalidate();

                m_quizTimerOption.CheckedChange -= QuizTimerSegmentControl_CheckedChange;
                // As on the count page, the handler is attached after the initial check so
                // restoring the state does not fire it.
                m_quizTimerOption.CheckedChange += QuizTimerSegmentControl_CheckedChange;

                return m_quizQuestionCountFragmenMainLayout;
            }

            /// <summary>
            /// Updates whichever picker changed, then stores hours * 60 + minutes. For example, 2
            /// hours with minutes index 6 ("30") gives 120 + 30 = 150 minutes.
            /// </summary>
            public void OnValueChange(NumberPicker picker, int oldVal, int newVal)
            {
                var _isHourPicker = (picker == m_hoursPicker);
                System.Console.WriteLine("ValueChanged For " + picker + " - " + oldVal + " - " + newVal + " - " + _isHourPicker);

                if (picker == m_hoursPicker)
                {
                    m_selectedHours = newVal;
                }
                else
                {
                    // newVal is an index, so the minutes come from parsing the displayed string
                    // rather than from the picker value.
                    m_selectedMinutes = int.Parse(minutesList[newVal]);
                }

                // FromHours(h).TotalMinutes equals h * 60, so this matches the total computed when
                // the limit is switched on.
                TimeSpan _timeSpan = TimeSpan.FromHours(m_selectedHours);
                int _minutesInHours = (int)_timeSpan.TotalMinutes;
                int _totalMinutes = _minutesInHours + m_selectedMinutes;

                m_parentActivity.ViewModel.UpdateSelectedQuizTimeInMinutes(_totalMinutes);
                m_parentActivity.UpdateFooterInformation();
            }

            private void QuizTimerSegmentControl_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
            {
                // Finds the checked segment's index among the control's children, the same way the
                // count page finds its rank.
                var _selectedOption = m_quizTimerOption.IndexOfChild(m_parentActivity.FindViewById(m_quizTimerOption.CheckedRadioButtonId));

                switch (_selectedOption)
                {
                    case 0:
                        // Switching to no limit hides the pickers and stores 0, but keeps
                        // m_selectedHours and m_selectedMinutes, so switching back restores the
                        // previous limit.
                        m_timesPickerLayout.Visibility = ViewStates.Invisible;
                        m_parentActivity.ViewModel.UpdateSelectedQuizTimeInMinutes(0);
                        break;
                    case 1:
                        m_timesPickerLayout.Visibility = ViewStates.Visible;

                        // The total uses the last values OnValueChange recorded, not the current
                        // picker positions. It can be 0 minutes if the user never moved a picker.
                        TimeSpan _timeSpan = TimeSpan.FromHours(m_selectedHours);
                        int _minutesInHours = (int)_timeSpan.TotalMinutes;
                        int _totalMinutes = _minutesInHours + m_selectedMinutes;

                        m_parentActivity.ViewModel.UpdateSelectedQuizTimeInMinutes(_totalMinutes);
                        break;
                    default:
                        // Any index other than 0 or 1 throws. IndexOfChild returns -1 when the
                        // found view is not one of the control's children.
                        throw new System.Exception("Unrecognized Times Option");
                }

                m_parentActivity.UpdateFooterInformation();
            }
        }

        /// <summary>
        /// Last page. Shows an editable quiz title and a collapsible card with one row per entry in
        /// ReviewQuizPartDataList. Each row summarises the current choice for its part, and tapping
        /// the row jumps the pager to that part's page.
        /// </summary>
        public class QuizReviewAndGenerate : AndroidX.Fragment.App.Fragment
        {
            private LinearLayout m_quizQuestionCountFragmenMainLayout;

            private TextView m_quizNamaTV;

            private LinearLayout m_quizTitleContainer;
            private ImageView m_quizTitleEditIconIV;
            private EditText m_quizTitle;

            private AndroidX.CardView.Widget.CardView m_reviewCard;

            private LinearLayout m_contentReviewCard;

            private ReviewContentHeader m_reviewContentHeader;
            private LinearLayout m_contentReview;

            CreateQuizView m_parentActivity;

            /// <summary>
            /// Header bar of the review card: a bold white label on the left and a chevron on the
            /// right, over a dark blue background, 48dp tall as set by the fragment.
            /// </summary>
            public class ReviewContentHeader : RelativeLayout
            {
                private TextView m_titleHeader;
                private ImageView m_titleIcon;

                public TextView TitleHeader { get { return m_titleHeader; } }
                public ImageView TitleIcon { get { return m_titleIcon; } }

                public ReviewContentHeader(Android.Content.Context context) : base(context)
                {
                    SetBackgroundColor(AndroidUtility.ParseHexStringToColor(CreateQuizViewModel.DarkBlueColor));
                    m_titleHeader = new TextView(context);
                    m_titleHeader.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                    m_titleHeader.SetTextColor(Color.White);
                    m_titleHeader.SetText(LanguageManager.LocalizedWord.Review, TextView.BufferType.Normal);
                    m_titleHeader.SetTypeface(m_titleHeader.Typeface, TypefaceStyle.Bold);
                    m_titleHeader.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10), 0, 0, 0);

                    RelativeLayout.LayoutParams _advisoryContentTitle_Params = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                    _advisoryContentTitle_Params.AddRule(LayoutRules.CenterVertical);
                    _advisoryContentTitle_Params.AddRule(LayoutRules.AlignParentLeft);
                    m_titleHeader.LayoutParameters = _advisoryContentTitle_Params;

                    AddView(m_titleHeader);

                    m_titleIcon = new ImageView(context);
                    m_titleIcon.SetPadding(0, 0, AndroidUtility.ConvertDpToPixels(this, 10), 0);
                    // The starting rotation of 90 degrees marks the expanded state. The fragment's
                    // click handler flips it between 90 and 270.
                    m_titleIcon.Rotation = 90.0f;

                    var _markIconDrawable = Resources.GetDrawable(Resource.Drawable.icon_chevron_left, null);
                    // Mutate keeps the white tint on this copy of the chevron, apart from other
                    // uses of the same resource.
                    _markIconDrawable = _markIconDrawable.Mutate();
                    _markIconDrawable.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);
                    m_titleIcon.SetImageDrawable(_markIconDrawable);

                    RelativeLayout.LayoutParams _advisoryContentToggleButton_Params = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 48), AndroidUtility.ConvertDpToPixels(this, 48));
                    _advisoryContentToggleButton_Params.AddRule(LayoutRules.AlignParentRight);
                    _advisoryContentToggleButton_Params.AddRule(LayoutRules.CenterVertical);
                    m_titleIcon.LayoutParameters = _advisoryContentToggleButton_Params;

                    AddView(m_titleIcon);
                }
            }

            /// <summary>
            /// GetQuizName on the pager adapter reads this box, so the name it returns is whatever
            /// the box shows at that moment.
            /// </summary>
            public EditText QuizTitle { get { return m_quizTitle; } }

            /// <summary>
            /// Filled in OnCreateView, one entry per review part, and walked by
            /// UpdateReviewAndGenerateContainer, which therefore needs OnCreateView to have run
            /// first.
            /// </summary>
            private List<ReviewQuizPartContainer> ReviewQuizPartContainerList;

            /// <summary>
            /// One review row: an icon on the left, a chevron on the right, a one-line bold title
            /// after the icon, and a grey subtitle of up to three lines that fills the space up to
            /// the chevron, aligned to the right.
            /// </summary>
            public class ReviewQuizPartContainer : RelativeLayout
            {
                private ImageView m_partIconIV;
                private ImageView m_partEditIconIV;
                private TextView m_partTitleTV;
                private TextView m_partSubtitleTV;

                MelviTec.ViewModel.CreateQuizViewModel.ReviewQuizPart m_reviewQuizPart;

                public ReviewQuizPartContainer(Android.Content.Context context) : base(context)
                {
                    // The row and each child get generated IDs, because the RightOf and LeftOf
                    // rules below refer to siblings by ID.
                    Id = GenerateViewId();

                    m_partIconIV = new ImageView(context);
                    m_partIconIV.Id = GenerateViewId();
                    m_partIconIV.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10), 0, 0, 0);
                    m_partIconIV.SetImageResource(Resource.Drawable.baricon_bookmark_outline);

                    RelativeLayout.LayoutParams _partIconIV_Params = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 32), AndroidUtility.ConvertDpToPixels(this, 32));
                    _partIconIV_Params.AddRule(LayoutRules.AlignParentLeft);
                    _partIconIV_Params.AddRule(LayoutRules.CenterVertical);
                    m_partIconIV.LayoutParameters = _partIconIV_Params;

                    AddView(m_partIconIV);

                    m_partEditIconIV = new ImageView(context);
                    m_partEditIconIV.Id = GenerateViewId();
                    m_partEditIconIV.SetPadding(0, 0, AndroidUtility.ConvertDpToPixels(this, 10), 0);
                    m_partEditIconIV.SetImageResource(Resource.Drawable.icon_chevron_right);

                    RelativeLayout.LayoutParams _partEditIconIV_Params = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 32), AndroidUtility.ConvertDpToPixels(this, 32));

                    _partEditIconIV_Params.AddRule(LayoutRules.AlignParentRight);
                    _partEditIconIV_Params.AddRule(LayoutRules.CenterVertical);
                    m_partEditIconIV.LayoutParameters = _partEditIconIV_Params;

                    AddView(m_partEditIconIV);

                    m_partTitleTV = new TextView(context);
                    m_partTitleTV.Id = GenerateViewId();
                    m_partTitleTV.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                    m_partTitleTV.SetMaxLines(1);
                    m_partTitleTV.SetText(LanguageManager.LocalizedWord.QuizMode, TextView.BufferType.Normal);
                    m_partTitleTV.SetTypeface(m_partTitleTV.Typeface, TypefaceStyle.Bold);
                    m_partTitleTV.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10), 0, 0, 0);

                    RelativeLayout.LayoutParams _partTitleTV_Params = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                    // The title sits just right of the icon. The subtitle is then bounded by the
                    // title on its left and the chevron on its right, so long summaries wrap
                    // instead of overlapping.
                    _partTitleTV_Params.AddRule(LayoutRules.RightOf, m_partIconIV.Id);
                    _partTitleTV_Params.AddRule(LayoutRules.CenterVertical);
                    m_partTitleTV.LayoutParameters = _partTitleTV_Params;

                    AddView(m_partTitleTV);

                    m_partSubtitleTV = new TextView(context);
                    m_partSubtitleTV.Id = GenerateViewId();
                    m_partSubtitleTV.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                    m_partSubtitleTV.SetTextColor(Color.Gray);
                    m_partSubtitleTV.SetMaxLines(3);
                    m_partSubtitleTV.SetText(LanguageManager.LocalizedInstruction.SelectQuizMode, TextView.BufferType.Normal);
                    m_partSubtitleTV.SetPadding(AndroidUtility.ConvertDpToPixels(this, 10), 0, AndroidUtility.ConvertDpToPixels(this, 10), 0);
                    // Right gravity pushes the summary text against the chevron inside the space
                    // left between the title and the chevron.
                    m_partSubtitleTV.Gravity = GravityFlags.Right;

                    RelativeLayout.LayoutParams _partSubtitleTV_Params = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
                    _partSubtitleTV_Params.AddRule(LayoutRules.RightOf, m_partTitleTV.Id);
                    _partSubtitleTV_Params.AddRule(LayoutRules.LeftOf, m_partEditIconIV.Id);
                    _partSubtitleTV_Params.AddRule(LayoutRules.CenterVertical);
                    m_partSubtitleTV.LayoutParameters = _partSubtitleTV_Params;

                    AddView(m_partSubtitleTV);
                }

                /// <summary>
                /// Tells UpdateReviewAndGenerateContainer which summary to show in this row. The
                /// fragment sets it when it builds the row.
                /// </summary>
                public MelviTec.ViewModel.CreateQuizViewModel.ReviewQuizPart ReviewQuizPart
                {
                    get { return m_reviewQuizPart; }
                    set { m_reviewQuizPart = value; }
                }

                public ImageView PartIconIV { get { return m_partIconIV; } }
                public TextView PartTitleTV { get { return m_partTitleTV; } }
                public TextView PartSubtitleTV { get { return m_partSubtitleTV; } }
                public ImageView PartEditIconIV { get { return m_partEditIconIV; } }
            }

            public QuizReviewAndGenerate(CreateQuizView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
            }

            /// <summary>
            /// Builds the name label, the title row with its edit icon, and the review card with
            /// its header and rows, then fills in the title and the summaries from the view model.
            /// </summary>
            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                m_quizQuestionCountFragmenMainLayout = new LinearLayout(Activity);
                m_quizQuestionCountFragmenMainLayout.Id = GenerateViewId();
                m_quizQuestionCountFragmenMainLayout.SetBackgroundColor(Color.Rgb(245, 245, 245));
                m_quizQuestionCountFragmenMainLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                m_quizQuestionCountFragmenMainLayout.Orientation = Orientation.Vertical;


                m_quizNamaTV = new TextView(Activity);
                m_quizNamaTV.Id = GenerateViewId();
                // The name label gets its size, colour and margins here, but this method gives it
                // no text.
                m_quizNamaTV.SetTextSize(Android.Util.ComplexUnitType.Sp, 28);
                m_quizNamaTV.SetTextColor(Color.Black);

                LinearLayout.LayoutParams _quizNamePart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _quizNamePart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                m_quizNamaTV.LayoutParameters = _quizNamePart_Params;

                m_quizQuestionCountFragmenMainLayout.AddView(m_quizNamaTV);


                m_quizTitleContainer = new LinearLayout(Activity);
                m_quizTitleContainer.Id = GenerateViewId();
                m_quizTitleContainer.Orientation = Orientation.Horizontal;
                m_quizTitleContainer.SetBackgroundColor(Color.LightGray);

                LinearLayout.LayoutParams _quizTitlePart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _quizTitlePart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                m_quizTitleContainer.LayoutParameters = _quizTitlePart_Params;

                m_quizQuestionCountFragmenMainLayout.AddView(m_quizTitleContainer);


                m_quizTitleEditIconIV = new ImageView(Activity);
                m_quizTitleEditIconIV.Id = GenerateViewId();
                var _drawable = Activity.GetDrawable(Resource.Drawable.icon_edit);
                m_quizTitleEditIconIV.SetImageDrawable(_drawable);

                LinearLayout.LayoutParams _closeButtonPart_Params = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(m_parentActivity, 20), AndroidUtility.ConvertDpToPixels(m_parentActivity, 20));
                // The edit icon is 20dp square, with 15dp above and below. That spacing sets the
                // height of the grey title row.
                _closeButtonPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0 + 0, 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15));
                _closeButtonPart_Params.Weight = 0;
                m_quizTitleEditIconIV.LayoutParameters = _closeButtonPart_Params;

                m_quizTitleContainer.AddView(m_quizTitleEditIconIV);

                m_quizTitle = new EditText(Activity);
                m_quizTitle.Id = GenerateViewId();
                m_quizTitle.SetMaxLines(2);
                m_quizTitle.SetTypeface(m_quizTitle.Typeface, TypefaceStyle.Bold);
                m_quizTitle.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
                m_quizTitle.SetTextColor(Color.Black);
                m_quizTitle.TextAlignment = TextAlignment.Center;
                m_quizTitle.Gravity = GravityFlags.CenterHorizontal;
                // The keyboard shows a Done action for the title box.
                m_quizTitle.ImeOptions = Android.Views.InputMethods.ImeAction.Done;

                GradientDrawable _borderShape = new GradientDrawable();
                _borderShape.SetColor(Color.Transparent);
                _borderShape.SetShape(ShapeType.Rectangle);
                m_quizTitle.Background = _borderShape;
                // Zero width with weight 1 lets the title box take all of the row's width the edit
                // icon does not use.
                LinearLayout.LayoutParams _titlePart_Params = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent);
                _titlePart_Params.Gravity = GravityFlags.Center;
                _titlePart_Params.Weight = 1;
                m_quizTitle.LayoutParameters = _titlePart_Params;
                m_quizTitleContainer.AddView(m_quizTitle);


                // Review Card
                m_reviewCard = new AndroidX.CardView.Widget.CardView(Activity);
                m_reviewCard.Id = GenerateViewId();
                // The card fills the width and wraps its content in height.
                LinearLayout.LayoutParams _reviewCardPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                _reviewCardPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 15), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0);
                _reviewCardPart_Params.Weight = 0;
                m_reviewCard.LayoutParameters = _reviewCardPart_Params;


                m_quizQuestionCountFragmenMainLayout.AddView(m_reviewCard);
                m_contentReviewCard = new LinearLayout(Activity);
                m_contentReviewCard.Id = GenerateViewId();
                m_contentReviewCard.Orientation = Orientation.Vertical;
                LinearLayout.LayoutParams _contentReviewCardPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

                m_contentReviewCard.LayoutParameters = _contentReviewCardPart_Params;

                m_reviewCard.AddView(m_contentReviewCard);
                m_reviewContentHeader = new ReviewContentHeader(Activity);
                m_reviewContentHeader.Id = GenerateViewId();
                LinearLayout.LayoutParams _reviewContentHeaderPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(m_parentActivity, 48));
                m_reviewContentHeader.LayoutParameters = _reviewContentHeaderPart_Params;
                m_contentReviewCard.AddView(m_reviewContentHeader);

                // Each tap flips the chevron between 90 and 270 degrees and toggles the rows
                // between Visible and Gone. Gone frees the rows' space, so the card shrinks to its
                // header. m_contentReview is only read inside the handler, after it has been
                // assigned below.
                m_reviewContentHeader.Click += delegate
                {
                    if (m_reviewContentHeader.TitleIcon.Rotation == 90.0f)
                    {
                        m_reviewContentHeader.TitleIcon.Rotation = 270.0f;
                    }
                    else
                    {
                        m_reviewContentHeader.TitleIcon.Rotation = 90.0f;
                    }

                    if (m_contentReview.Visibility == ViewStates.Visible)
                    {
                        m_contentReview.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        m_contentReview.Visibility = ViewStates.Visible;
                    }
                };
                m_contentReview = new LinearLayout(Activity);
                m_contentReview.SetBackgroundColor(Color.White);
                m_contentReview.Id = GenerateViewId();
                m_contentReview.Orientation = Orientation.Vertical;
                m_contentReview.SetPadding(0, AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0, AndroidUtility.ConvertDpToPixels(m_parentActivity, 10));
                LinearLayout.LayoutParams _optionContainerPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                m_contentReview.LayoutParameters = _optionContainerPart_Params;

                m_contentReviewCard.AddView(m_contentReview);

                // Counts the rows added so far, so a separator is inserted before every row except
                // the first. Three parts, for example, give row, separator, row, separator, row.
                int _containerIndex = 0;
                ReviewQuizPartContainerList = new List<ReviewQuizPartContainer>();
                foreach(var _reviewQuizPartData in m_parentActivity.ViewModel.ReviewQuizPartDataList)
                {
                    if (_containerIndex > 0)
                    {
                        View _seperator = new View(Activity);
                        _seperator.SetBackgroundColor(Color.Gray);
                        _seperator.Id = GenerateViewId();

                        LinearLayout.LayoutParams _seperatorPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, AndroidUtility.ConvertDpToPixels(m_parentActivity, 2));
                        // Each separator is a 2dp grey line with 10dp margins on all sides.
                        _seperatorPart_Params.SetMargins(0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10), 0 + AndroidUtility.ConvertDpToPixels(m_parentActivity, 10));
                        _seperator.LayoutParameters = _seperatorPart_Params;

                        m_contentReview.AddView(_seperator);
                    }

                    ReviewQuizPartContainer _reviewQuizPartContainer = new ReviewQuizPartContainer(Activity);
                    _reviewQuizPartContainer.Id = GenerateViewId();

                    LinearLayout.LayoutParams _reviewQuizPartContainerPart_Params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    _reviewQuizPartContainer.LayoutParameters = _reviewQuizPartContainerPart_Params;

                    m_contentReview.AddView(_reviewQuizPartContainer);

                    ReviewQuizPartContainerList.Add(_reviewQuizPartContainer);

                    _reviewQuizPartContainer.PartTitleTV.SetText(_reviewQuizPartData.Title, TextView.BufferType.Normal);
                    // The subtitle starts as a copy of the title. UpdateReviewAndGenerateContainer
                    // replaces it for each known part.
                    _reviewQuizPartContainer.PartSubtitleTV.SetText(_reviewQuizPartData.Title, TextView.BufferType.Normal);
                    _reviewQuizPartContainer.ReviewQuizPart = _reviewQuizPartData.ReviewQuizPartType;

                    _reviewQuizPartContainer.Click += delegate
                    {
                        // The closure captures this iteration's data, so each row jumps to its own
                        // part's state page, with the pager animating the move.
                        m_parentActivity.ContentViewPager.SetCurrentItem((int)_reviewQuizPartData.PartState, true);
                    };

                    _containerIndex++;
                }

                // Runs once the row list and the title box exist, so the first display already
                // shows the current selections.
                UpdateReviewAndGenerateContainer();

                return m_quizQuestionCountFragmenMainLayout;
            }

            /// <summary>
            /// Refreshes the title and every row's summary from the view model. GetItem calls it
            /// whenever the review page is requested again.
            /// </summary>
            public void UpdateReviewAndGenerateContainer()
            {
                // A new name is asked from the view model on every call, and it replaces whatever
                // the title box currently holds.
                m_quizTitle.SetText(m_parentActivity.ViewModel.GetNewUserExamQuizName(), TextView.BufferType.Normal);

                foreach (ReviewQuizPartContainer _reviewQuizPartContainer in ReviewQuizPartContainerList)
                {
                    // Every row is reset to light grey first, so the warning colour set further
                    // down only remains on rows that still need a choice.
                    _reviewQuizPartContainer.PartSubtitleTV.SetTextColor(Color.LightGray);

                    switch (_reviewQuizPartContainer.ReviewQuizPart)
                    {
                        case CreateQuizViewModel.ReviewQuizPart.QuizMode:
                            // With no mode chosen, the row asks for one in the warning colour,
                            // parsed from hex. Any mode other than the three listed leaves the
                            // text as it was.
                            if (m_parentActivity.ViewModel.SelectedQuizMode == CreateQuizViewModel.QuizMode.None)
                            {
                                _reviewQuizPartContainer.PartSubtitleTV.SetText(LanguageManager.LocalizedInstruction.SelectQuizMode, TextView.BufferType.Normal);
                                _reviewQuizPartContainer.PartSubtitleTV.SetTextColor(AndroidUtility.ParseHexStringToColor("#E41A2A"));
                            }
                            else if (m_parentActivity.ViewModel.SelectedQuizMode == CreateQuizViewModel.QuizMode.StudyMode)
                            {
                                _reviewQuizPartContainer.PartSubtitleTV.SetText(LanguageManager.LocalizedWord.StudyMode, TextView.BufferType.Normal);
                            }
                            else if (m_parentActivity.ViewModel.SelectedQuizMode == CreateQuizViewModel.QuizMode.ExamMode)
                            {
                                _reviewQuizPartContainer.PartSubtitleTV.SetText(LanguageManager.LocalizedWord.ExamMode, TextView.BufferType.Normal);
                            }
                            break;
                        case CreateQuizViewModel.ReviewQuizPart.Category:
                            // An empty selection is shown as all categories selected. Otherwise
                            // the view model supplies the names of the selected categories.
                            if (m_parentActivity.ViewModel.SelectedCategoryIDList.Count == 0)
                            {
                                _reviewQuizPartContainer.PartSubtitleTV.SetText(LanguageManager.LocalizedWord.AllCategorySelected, TextView.BufferType.Normal);
                            }
                            else
                            {
                                _reviewQuizPartContainer.PartSubtitleTV.SetText(m_parentActivity.ViewModel.GetCategoryNameList(), TextView.BufferType.Normal);
                            }
                            break;
                        case CreateQuizViewModel.ReviewQuizPart.QuestionType:
                            _reviewQuizPartContainer.PartSubtitleTV.SetText(m_parentActivity.ViewModel.SelectedQuestionTypeTitle, TextView.BufferType.Normal);
                            break;
                        case CreateQuizViewModel.ReviewQuizPart.NumberOfQuestion:
                            // Shows the stored count, which the count page kept between 1 and the
                            // type's total.
                            _reviewQuizPartContainer.PartSubtitleTV.SetText(m_parentActivity.ViewModel.SelectedQuestionCount.ToString(), TextView.BufferType.Normal);
                            break;
                        case CreateQuizViewModel.ReviewQuizPart.QuestionDifficulties:
                            // Only the three known ranks set text. Any other rank leaves the
                            // previous summary in place.
                            if (m_parentActivity.ViewModel.SelectedQuestionRank == CreateQuizViewModel.QuestionRank.Easiest)
                            {
                                _reviewQuizPartContainer.PartSubtitleTV.SetText(LanguageManager.LocalizedWord.Easiest, TextView.BufferType.Normal);
                            }
                            else if (m_parentActivity.ViewModel.SelectedQuestionRank == CreateQuizViewModel.QuestionRank.Random)
                            {
                                _reviewQuizPartContainer.PartSubtitleTV.SetText(LanguageManager.LocalizedWord.Random, TextView.BufferType.Normal);
                            }
                            else if (m_parentActivity.ViewModel.SelectedQuestionRank == CreateQuizViewModel.QuestionRank.Hardest)
                            {
                                _reviewQuizPartContainer.PartSubtitleTV.SetText(LanguageManager.LocalizedWord.Hardest, TextView.BufferType.Normal);
                            }
                            break;
                        case CreateQuizViewModel.ReviewQuizPart.Timer:
                            // A negative time means the timer page has not stored a choice yet and
                            // is shown as a warning. 0 means no limit, and a positive value is
                            // passed as a string, for example "90", to the localized minutes
                            // phrase.
                            if (m_parentActivity.ViewModel.SelectedQuizTimeInMinutes < 0)
                            {
                                _reviewQuizPartContainer.PartSubtitleTV.SetText(LanguageManager.LocalizedInstruction.SelectQuizTime, TextView.BufferType.Normal);
                                _reviewQuizPartContainer.PartSubtitleTV.SetTextColor(AndroidUtility.ParseHexStringToColor("#E41A2A"));
                            }
                            else if (m_parentActivity.ViewModel.SelectedQuizTimeInMinutes == 0)
                            {
                                _reviewQuizPartContainer.PartSubtitleTV.SetText(LanguageManager.LocalizedWord.NoTimeLimit, TextView.BufferType.Normal);
                            }
                            else
                            {
                                _reviewQuizPartContainer.PartSubtitleTV.SetText(LanguageManager.LocalizedWord.SelectedQuizTimeInMinutes(m_parentActivity.ViewModel.SelectedQuizTimeInMinutes.ToString()), TextView.BufferType.Normal);
                            }
                            break;
                        default:
                            // A row whose part matches none of the cases stops the whole refresh
                            // with an exception, so every part in ReviewQuizPartDataList needs a
                            // case here.
                            throw new System.Exception("Unrecognized ReviewQuizPart in ReviewQuizPartContainer");
                    }
                }
            }
        }


    }
}
