/*
 * Supplies the rows of the generate-exam list, one for each value of
 * GenerateNewExamViewModel.GenerateExamInterfaceSection, matched by comparing the row position
 * with each section's integer value. The two info sections reuse a title-and-text cell filled with
 * the view model's examination mode or learning mode texts. The button section shows two buttons
 * whose clicks call ViewModel.GenerateExamClicked with the matching exam type. All texts are read
 * from the owning activity's ViewModel each time a row is drawn.
 */
using Android.Text;
using Android.Webkit;
using Android.Widget;
using MelviTec.ViewModel;
using System;

namespace MelviTec.DroidXCore
{
    public class GenerateNewExamAdapter : BaseAdapter
    {
        /// <summary>
        /// The owning activity, which provides both the LayoutInflater and the ViewModel.
        /// </summary>
        GenerateNewExamView m_generateNewExamActivity;

        public GenerateNewExamAdapter(GenerateNewExamView activity)
        {
            m_generateNewExamActivity = activity;
        }

        public override int Count
        {
            get
            {
                // The row count follows the number of section values, so adding a section adds a
                // row; a value with no case in GetView falls through to the default cell.
                return Enum.GetValues(typeof(GenerateNewExamViewModel.GenerateExamInterfaceSection)).Length;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Rows carry no item object, so callers get null.
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int ViewTypeCount
        {
            get
            {
                // There are two layouts, so ListView keeps a separate recycle pool for each and
                // never hands a legal-info cell to the button row, or the reverse.
                return 2;
            }
        }

        public override int GetItemViewType(int position)
        {
            // The button row is type 1 and every other row is type 0, including the default case,
            // which also uses the legal-info layout.
            return position == (int)GenerateNewExamViewModel.GenerateExamInterfaceSection.GenerateExamButtons ? 1 : 0;
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            Android.Views.View cellView = null;
            // The holders only group view lookups within this call; nothing is stored on the cell,
            // so the lookups repeat on every call.
            ExamModeInfoHolder examModeInfoHolder = new ExamModeInfoHolder();
            ExamButtonHolder examButtonHolder = new ExamButtonHolder();

            switch (position)
            {
                case (int)GenerateNewExamViewModel.GenerateExamInterfaceSection.ExaminationModeExamInfo:
                    // A non-null convertView is a cell of the same view type, so it already has
                    // the legal-info layout.
                    cellView = convertView != null ? convertView
                                                     : m_generateNewExamActivity.LayoutInflater.Inflate(Resource.Layout.ActivityLegalInfoCell, parent, false);

                    examModeInfoHolder.examInfoTitleTV = cellView.FindViewById<TextView>(Resource.Id.legalinfo_title_tv);
                    examModeInfoHolder.examInfoContentTV = cellView.FindViewById<TextView>(Resource.Id.legalinfo_content_tv);
                    // The cell has both a TextView and a WebView for content; these rows use the
                    // TextView, filled with HTML converted to spans, and set the WebView to Gone
                    // so it takes no space.
                    examModeInfoHolder.examInfoContentTV.Visibility = Android.Views.ViewStates.Visible;
                    examModeInfoHolder.examInfoContentWV = cellView.FindViewById<WebView>(Resource.Id.legalinfo_content_wv);
                    examModeInfoHolder.examInfoContentWV.Visibility = Android.Views.ViewStates.Gone;

                    examModeInfoHolder.examInfoTitleTV.Text = m_generateNewExamActivity.ViewModel.ExaminationModeHeaderTitle;
                    examModeInfoHolder.examInfoContentTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(m_generateNewExamActivity.ViewModel.ExaminationModeDescription, FromHtmlOptions.ModeLegacy), TextView.BufferType.Normal);

                    examModeInfoHolder.examInfoTitleTV.SetTextColor(Android.Graphics.Color.Black);
                    examModeInfoHolder.examInfoContentTV.SetTextColor(Android.Graphics.Color.Black);

                    break;
                // Same steps as the examination info row, using the learning mode title and
                // description.
                case (int)GenerateNewExamViewModel.GenerateExamInterfaceSection.LearningModeExamInfo:
                    cellView = convertView != null ? convertView
                                                     : m_generateNewExamActivity.LayoutInflater.Inflate(Resource.Layout.ActivityLegalInfoCell, parent, false);

                    examModeInfoHolder.examInfoTitleTV = cellView.FindViewById<TextView>(Resource.Id.legalinfo_title_tv);
                    examModeInfoHolder.examInfoContentTV = cellView.FindViewById<TextView>(Resource.Id.legalinfo_content_tv);
                    examModeInfoHolder.examInfoContentTV.Visibility = Android.Views.ViewStates.Visible;
                    examModeInfoHolder.examInfoContentWV = cellView.FindViewById<WebView>(Resource.Id.legalinfo_content_wv);
                    examModeInfoHolder.examInfoContentWV.Visibility = Android.Views.ViewStates.Gone;

                    examModeInfoHolder.examInfoTitleTV.Text = m_generateNewExamActivity.ViewModel.LearningModeHeaderTitle;
                    examModeInfoHolder.examInfoContentTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(m_generateNewExamActivity.ViewModel.LearningModeDescription, FromHtmlOptions.ModeLegacy), TextView.BufferType.Normal);

                    examModeInfoHolder.examInfoTitleTV.SetTextColor(Android.Graphics.Color.Black);
                    examModeInfoHolder.examInfoContentTV.SetTextColor(Android.Graphics.Color.Black);

                    break;
                case (int)GenerateNewExamViewModel.GenerateExamInterfaceSection.GenerateExamButtons:
                    cellView = convertView != null ? convertView
                                                     : m_generateNewExamActivity.LayoutInflater.Inflate(Resource.Layout.ActivityGenerateNewExamButtonsCell, parent, false);

                    examButtonHolder.examinationBtn = cellView.FindViewById<Button>(Resource.Id.examination_btn);
                    examButtonHolder.learningBtn = cellView.FindViewById<Button>(Resource.Id.learning_btn);

                    examButtonHolder.examinationBtn.Text = m_generateNewExamActivity.ViewModel.ExaminationModeButtonTitle;
                    examButtonHolder.learningBtn.Text = m_generateNewExamActivity.ViewModel.LearningModeButtonTitle;

                    // A recycled button cell keeps its old handlers, so each handler is removed
                    // before it is added, leaving exactly one subscription per button.
                    examButtonHolder.examinationBtn.Click -= btnExaminationMode_Click;
                    examButtonHolder.examinationBtn.Click += btnExaminationMode_Click;

                    examButtonHolder.learningBtn.Click -= btnLearningMode_Click;
                    examButtonHolder.learningBtn.Click += btnLearningMode_Click;

                    break;
                default:
                    // Fallback for a position with no section case: a freshly inflated legal-info
                    // cell, or a recycled one shown with whatever it already holds.
                    cellView = convertView != null ? convertView
                                                     : m_generateNewExamActivity.LayoutInflater.Inflate(Resource.Layout.ActivityLegalInfoCell, parent, false);
                    break;
            }
            return cellView;
        }

        /// <summary>
        /// Both click handlers only forward the chosen mode to the view model, which decides what
        /// happens next.
        /// </summary>
        public void btnExaminationMode_Click(object sender, EventArgs e)
        {
            m_generateNewExamActivity.ViewModel.GenerateExamClicked(GenerateNewExamViewModel.GenerateExamType.ExaminationMode);
        }

        public void btnLearningMode_Click(object sender, EventArgs e)
        {
            m_generateNewExamActivity.ViewModel.GenerateExamClicked(GenerateNewExamViewModel.GenerateExamType.LearningMode);
        }
        public class ExamModeInfoHolder : Java.Lang.Object
        {
            public TextView examInfoTitleTV { get; set; }
            public TextView examInfoContentTV { get; set; }
            public WebView examInfoContentWV { get; set; }
        }

        public class ExamButtonHolder : Java.Lang.Object
        {
            public Button examinationBtn { get; set; }
            public Button learningBtn { get; set; }
        }
    }



}
