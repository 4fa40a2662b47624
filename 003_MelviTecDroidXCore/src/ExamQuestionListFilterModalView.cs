/*
 * Shows a two-column grid of filter buttons, one for each entry of the view model's
 * FilterButtonDataList, and each button has an icon, a title and a question-count subtitle.
 * LoadFilterView removes the previous buttons and rebuilds them from that list in list order, so a
 * button's position in m_filterButtonList matches the index of its data entry. A click marks only
 * that button as activated and passes the matching entry's filter type to ViewModel.ApplyFilter.
 * ReloadFilterView refreshes the view model's button state before it rebuilds, so it is the call
 * to make whenever FilterButtonDataList changes, because clicks look up their data by position.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.GridLayout.Widget;
using MelviTec.Constant;
using MelviTec.ViewModel;
using System;
using System.Collections.Generic;

namespace MelviTec.DroidXCore
{
    public class ExamQuestionListFilterModalView : GridLayout
    {

        /// <summary>
        /// Buttons now in the grid, in the same order as ViewModel.FilterButtonDataList had at the
        /// last rebuild; null until the first LoadFilterView.
        /// </summary>
        private List<FilterPartContainer> m_filterButtonList;

        public ExamQuestionListFilterViewModel ViewModel { get; private set; }

        public ExamQuestionListFilterModalView(Context context, ExamQuestionListFilterViewModel viewModel) : base(context)
        {
            this.ViewModel = viewModel;
            // Ordinary buttons take one cell each, and a dual-column button takes a whole row.
            ColumnCount = 2;
            // The white background shows through the 1-pixel cell margins as thin divider lines.
            SetBackgroundColor(Color.White);

            LoadFilterView();
        }

        public void ReloadFilterView()
        {
            // The view model's state is refreshed first so that the rebuild reads the current
            // counts and the current enabled and selected flags.
            ViewModel.LoadFilterButtonState();
            LoadFilterView();
        }

        private void LoadFilterView()
        {
            // Old buttons are removed from the grid and unsubscribed, so a discarded button can no
            // longer raise clicks into this view; on the first call the list is still null and
            // this step is skipped.
            if (m_filterButtonList != null)
            {
                foreach (FilterPartContainer anItemView in m_filterButtonList)
                {
                    RemoveView(anItemView);
                    anItemView.Click -= HandleFilterButtonClicked;
                }
            }

            m_filterButtonList = new List<FilterPartContainer>();

            foreach (ExamQuestionListFilterViewModel.FilterButtonData aFilterButtonData in ViewModel.FilterButtonDataList)
            {
                var anItemView = new FilterPartContainer(Context)
                {
                    Id = View.GenerateViewId()
                };

                anItemView.FilterIconImageView.SetImageDrawable(GetFilterImageDrawable(aFilterButtonData.FilterType));
                anItemView.FilterTitleTextView.Text = aFilterButtonData.ButtonText;
                // Enabled and Activated decide which color the state-list background shows (see
                // GenerateButtonBackgroundDrawable).
                anItemView.Enabled = aFilterButtonData.IsEnabled;
                anItemView.Activated = aFilterButtonData.IsSelected;

                // Each button gets its own background drawable, built from the view model's
                // current colors.
                anItemView.Background = GenerateButtonBackgroundDrawable();

                // The subtitle depends on the count: 5 gives QuestionsCount("5"), 1 gives
                // OneQuestion, and 0 or any negative value gives NoQuestions.
                if (aFilterButtonData.QuestionCount > 1)
                {
                    anItemView.FilterSubtitleTextView.Text = LanguageManager.LocalizedWord.QuestionsCount(aFilterButtonData.QuestionCount.ToString());
                }
                else if (aFilterButtonData.QuestionCount == 1)
                {
                    anItemView.FilterSubtitleTextView.Text = LanguageManager.LocalizedWord.OneQuestion;
                }
                else
                {
                    anItemView.FilterSubtitleTextView.Text = LanguageManager.LocalizedWord.NoQuestions;
                }

                anItemView.Click += HandleFilterButtonClicked;

                // With two columns, a span of 2 makes the button fill its row alone.
                int aColumnSpanning = aFilterButtonData.IsDualColumnButton ? 2 : 1;

                // The row and column specs both carry weight 1 and the size is 0, so the grid
                // shares free space by weight instead of sizing cells to their content; a spanning
                // button gets the combined width of both columns.
                var aLayoutParams = new GridLayout.LayoutParams(GridLayout.InvokeSpec(GridLayout.Undefined, 1f),
                                                                GridLayout.InvokeSpec(GridLayout.Undefined, aColumnSpanning, 1f))
                {
                    Width = 0,
                    Height = 0
                };

                aLayoutParams.SetMargins(1, 1, 1, 1);
                anItemView.LayoutParameters = aLayoutParams;

                AddView(anItemView);

                // Buttons are added in the same order as the data list, and
                // HandleFilterButtonClicked relies on this to map a button back to its data entry.
                m_filterButtonList.Add(anItemView);
            }
        }

        /// <summary>
        /// A state-list drawable uses the first entry whose states match, so the order here sets
        /// priority. Pressed wins over everything, an activated button shows the selected color
        /// even when it is disabled, a disabled button that is not activated shows the disabled
        /// color, and any other button that is not activated shows the not-selected color.
        /// </summary>
        private Drawable GenerateButtonBackgroundDrawable()
        {
            var aStateListDrawable = new StateListDrawable();

            // The pressed color is fixed, while the other three colors come from the view model.
            var aPressedDrawable = new ColorDrawable(AndroidUtility.ParseHexStringToColor("#1199FF"));
            aStateListDrawable.AddState(new int[] { Android.Resource.Attribute.StatePressed }, aPressedDrawable);

            var anActivatedDrawable = new ColorDrawable(AndroidUtility.ParseHexStringToColor(ViewModel.SelectedFilterButtonColor));
            aStateListDrawable.AddState(new int[] { Android.Resource.Attribute.StateActivated }, anActivatedDrawable);

            var aDisabledDrawable = new ColorDrawable(AndroidUtility.ParseHexStringToColor(ViewModel.DisabledFilterButtonColor));
            // A negated attribute id matches when that state is off, here when the view is not
            // enabled.
            aStateListDrawable.AddState(new int[] { -Android.Resource.Attribute.StateEnabled }, aDisabledDrawable);

            var aWhiteDrawable = new ColorDrawable(AndroidUtility.ParseHexStringToColor(ViewModel.NotSelectedFilterButtonColor));
            aStateListDrawable.AddState(new int[] { -Android.Resource.Attribute.StateActivated }, aWhiteDrawable);

            return aStateListDrawable;
        }

        /// <summary>
        /// Maps each filter type to its icon; a type with no mapping throws, which aborts
        /// LoadFilterView and with it the constructor or ReloadFilterView call that started it.
        /// </summary>
        private Drawable GetFilterImageDrawable(QuestionListFilterType aFilterType)
        {
            switch (aFilterType)
            {
                case QuestionListFilterType.AllQuestions:
                    return Context.GetDrawable(Resource.Drawable.buttonimage_icon_allquestions);

                case QuestionListFilterType.BookmarkedQuestion:
                    return Context.GetDrawable(Resource.Drawable.buttonimage_icon_bookmark);

                case QuestionListFilterType.Answered:
                    return Context.GetDrawable(Resource.Drawable.buttonimage_icon_answered);

                case QuestionListFilterType.Unanswered:
                    return Context.GetDrawable(Resource.Drawable.buttonimage_icon_unanswered);

                case QuestionListFilterType.CorrectAnswer:
                    return Context.GetDrawable(Resource.Drawable.buttonimage_icon_rightanswer);

                case QuestionListFilterType.IncorrectAnswer:
                    return Context.GetDrawable(Resource.Drawable.buttonimage_icon_wronganswer);

                default:
                    throw new Exception("Unrecognized filter type for image");
            }
        }

        /// <summary>
        /// sender must be one of the current buttons; otherwise IndexOf returns -1 and the list
        /// lookup below throws ArgumentOutOfRangeException.
        /// </summary>
        public void HandleFilterButtonClicked(object sender, EventArgs eventArgs)
        {
            foreach (FilterPartContainer anItemView in m_filterButtonList)
            {
                var aView = (View) anItemView;

                // Only the clicked button ends up activated, so it alone shows the selected color.
                aView.Activated = aView == sender;
            }

            // A button's position in m_filterButtonList equals its data entry's index because both
            // follow build order; this holds only until FilterButtonDataList changes without a
            // rebuild.
            int anItemIndex = m_filterButtonList.IndexOf((FilterPartContainer)sender);

            ExamQuestionListFilterViewModel.FilterButtonData aFilterButton = ViewModel.FilterButtonDataList[anItemIndex];
            ViewModel.ApplyFilter(aFilterButton.FilterType);

        }

        /// <summary>
        /// A vertical, centered stack of a 48 dp icon, an 18 sp title and a 12 sp subtitle, all in
        /// white text; the parent view fills them in through the read-only accessors.
        /// </summary>
        public class FilterPartContainer : LinearLayout
        {
            private TextView tvFilterTitle;
            private TextView tvFilterSubtitle;
            private ImageView ivFilterIcon;

            public TextView FilterTitleTextView
            {
                get { return tvFilterTitle; }
            }

            public TextView FilterSubtitleTextView
            {
                get { return tvFilterSubtitle; }
            }

            public ImageView FilterIconImageView
            {
                get { return ivFilterIcon; }
            }

            public FilterPartContainer(Context context) : base(context)
            {
                Orientation = Orientation.Vertical;
                SetGravity(GravityFlags.Center);

                ivFilterIcon = new ImageView(context)
                {
                    Id = View.GenerateViewId()
                };

                ivFilterIcon.SetScaleType(ImageView.ScaleType.FitCenter);

                ivFilterIcon.LayoutParameters = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(context, 48f),
                                                                              AndroidUtility.ConvertDpToPixels(context, 48f));
                AddView(ivFilterIcon);

                tvFilterTitle = new TextView(context)
                {
                    Id = View.GenerateViewId()
                };

                tvFilterTitle.SetTextColor(Color.White);
                tvFilterTitle.TextAlignment = Android.Views.TextAlignment.Center;
                tvFilterTitle.SetTextSize(ComplexUnitType.Sp, 18f);

                // Leaves a 5 dp gap between the icon and the title.
                var aLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                {
                    TopMargin = AndroidUtility.ConvertDpToPixels(this, 5f)
                };

                tvFilterTitle.LayoutParameters = aLayoutParams;

                AddView(tvFilterTitle);

                tvFilterSubtitle = new TextView(context)
                {
                    Id = View.GenerateViewId()
                };

                tvFilterSubtitle.SetTextColor(Color.White);
                tvFilterSubtitle.TextAlignment = Android.Views.TextAlignment.Center;
                tvFilterSubtitle.SetTextSize(ComplexUnitType.Sp, 12f);

                tvFilterSubtitle.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

                AddView(tvFilterSubtitle);
            }
        }
    }
}
