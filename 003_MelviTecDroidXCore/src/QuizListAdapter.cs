/*
 * Binds the view model's displayed quiz list to the rows of a RecyclerView and handles
 * swipe-to-delete confirmation for those rows. ItemCount and OnBindViewHolder read
 * ExamQuizToDisplayList, and UpdateHolder fills each row from the quiz record plus the matching
 * view item's answered and total counts. OnCreateViewHolder inflates the cell, wraps it in
 * QuizDetailHolder and raises ItemClicked with the row view so the activity can map it back to a
 * position. removeItem asks for confirmation, then removes the quiz from the shared list, deletes
 * its local data and tells the parent activity to refresh its create button and empty-state view.
 * The adapter and QuizListView use the same view model instance, so list changes made here are
 * exactly what the activity reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.CardView.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Fragment.App;
using Newtonsoft.Json;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;

namespace MelviTec.DroidXCore
{
    public class QuizListAdapter : RecyclerView.Adapter
    {
        #region Object Instance
        /// <summary>
        /// Captured once from the parent in the constructor and never re-read, so its lists are the
        /// single source for item counts and positions.
        /// </summary>
        private MelviTec.ViewModel.QuizListViewModel m_viewModel;
        private QuizListView m_parentView;
       
        #endregion

        /// <summary>
        /// The parent's ViewModel must already be non-null here, because the adapter keeps this
        /// reference for its whole life.
        /// </summary>
        public QuizListAdapter(QuizListView aParentView)
        {
            m_parentView = aParentView;

            m_viewModel = m_parentView.ViewModel;

        }
        /// <summary>
        /// Carries the clicked row's root view rather than a position; the handler resolves the
        /// position through the RecyclerView, so it stays correct after rows are removed.
        /// </summary>
        public class ItemClickedEventArgs : EventArgs
        {
            public View Holder { get; set; }
            public ItemClickedEventArgs(View aHolder)
            {
                Holder = aHolder;
            }
        }

        public event EventHandler<ItemClickedEventArgs> ItemClicked;


        /// <summary>
        /// Follows the displayed list directly, so any change to that list must be followed by a
        /// Notify call, as removeItem does with NotifyItemRemoved.
        /// </summary>
        public override int ItemCount => m_viewModel.ExamQuizToDisplayList.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The as-cast gives null for other holder types, but OnCreateViewHolder only creates
            // QuizDetailHolder, so the cast holds.
            QuizDetailHolder quizDetailHolder = holder as QuizDetailHolder;

            UpdateHolder(quizDetailHolder, m_viewModel.ExamQuizToDisplayList[position]);

        }

        /// <summary>
        /// Position of the row whose delete dialog is open, or -1 when none; removeItem ignores a
        /// repeated request for that same position until the Yes or No action resets it.
        /// </summary>
        int _itemToDeletePosition = -1;
        public void UpdateHolder(QuizDetailHolder holder, UserExamQuiz aCellData)
        {
            holder.deleteIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#FFFFFF"), PorterDuff.Mode.SrcIn);

            holder.quiz_title_tv.SetText(aCellData.QuizName, TextView.BufferType.Normal);

            // Matches the view item by UserExamQuizID; First throws if no view item exists for a
            // displayed quiz, so both lists must stay in step.
            var quizItem = m_viewModel.UserExamQuizViewItemList.Where(x => x.UserExamQuiz.UserExamQuizID == aCellData.UserExamQuizID).First();
            // Both counts are cast to float so the division is not integer division; for example 3
            // answered of 12 gives 0.25, which becomes a bar value of 25 below.
            var progress = (float) (quizItem.AnsweredQuestionCount) / (float)(quizItem.TotalQuestionCount);

            // The progress drawable must be a LayerDrawable with at least three layers; each layer
            // is tinted separately below.
            LayerDrawable layerDrawable = (LayerDrawable)holder.quiz_progress_bar.ProgressDrawable;
            Drawable backgroundProgressDrawable = layerDrawable.GetDrawable(0);
            Drawable progressDimensionDrawable = layerDrawable.GetDrawable(1);
            Drawable progressExtraDrawable = layerDrawable.GetDrawable(2);

            // Completed rows show the score as a grade, while unfinished rows show answered out of
            // total.
            if (aCellData.IsCompleted)
            {
                if (aCellData.Score.HasValue)
                {
                    // Score is a fraction: 0.85 gives Progress 85, and the "p0" format renders it
                    // as a whole-number percentage.
                    holder.quiz_progress_bar.Progress = (int)(aCellData.Score.Value * 100);
                    holder.quiz_progress_tv.Text = LanguageManager.LocalizedInstruction.ActivityPartAssessmentProgressGrade(aCellData.Score.Value.ToString("p0"));
                }
                else
                {
                    // A completed quiz with no score is shown as zero rather than left with a
                    // recycled row's old value.
                    holder.quiz_progress_bar.Progress = 0;
                    holder.quiz_progress_tv.Text = LanguageManager.LocalizedInstruction.ActivityPartAssessmentProgressGrade(0.ToString("p0"));                    
                }

                if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
                {
                    backgroundProgressDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#D10000"), PorterDuff.Mode.Src);
                    progressDimensionDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
                    progressExtraDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
                }
                else
                {
                    backgroundProgressDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#D10000"), PorterDuff.Mode.Src);
                    progressDimensionDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
                    progressExtraDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
                }
            }
            else
            {                
                // The cast truncates, so 2 of 3 answered gives 66.66 and a bar value of 66.
                holder.quiz_progress_bar.Progress = (int) (progress * 100);
                holder.quiz_progress_tv.Text = LanguageManager.LocalizedInstruction.ActivityPartProgress(quizItem.AnsweredQuestionCount.ToString(), quizItem.TotalQuestionCount.ToString());
                if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
                {
                    backgroundProgressDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#BCD0D0D0"), PorterDuff.Mode.Src);
                    progressDimensionDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src); // blue
                    progressExtraDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src); // blue
                }
                else
                {
                    backgroundProgressDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#BCD0D0D0"), PorterDuff.Mode.Src);
                    progressDimensionDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src); // blue
                    progressExtraDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src); // blue
                }
            }


           

            // The first label is the mode (study or exam) and the optional second is the status or
            // remaining time; the whole list is handed to the custom label box.
            List<string> typeTimeStringList = new List<string>();
            if (aCellData.IsLearningMode == true)
            {
                typeTimeStringList.Clear();
                typeTimeStringList.Add(LanguageManager.LocalizedWord.StudyMode);
                holder.quizicon_iv.SetImageResource(Resource.Drawable.baricon_questionnotes_filled);
            }
            else
            {
                typeTimeStringList.Clear();
                typeTimeStringList.Add(LanguageManager.LocalizedWord.ExamMode);
                holder.quizicon_iv.SetImageResource(Resource.Drawable.baricon_questionnotes_empty);
            }

            // The second label is Finished when completed without timeout, TimeOut when timed out,
            // and otherwise depends on the time limit and whether the quiz has started.
            if (aCellData.IsCompleted == true && aCellData.IsTimedOut == false)
            {
                if (aCellData.StartTime != null)
                {
                    TimeSpan cost = (DateTime)aCellData.CompletionDate - (DateTime)aCellData.StartTime;

                    typeTimeStringList.Add(LanguageManager.LocalizedWord.Finished);
                }
                else
                {
                    typeTimeStringList.Add(LanguageManager.LocalizedWord.Finished);
                }
            }
            else if (aCellData.IsTimedOut == true)
            {
                typeTimeStringList.Add(LanguageManager.LocalizedWord.TimeOut);
            }
            else
            {
                // Not started with a limit shows the full limit, for example 30 from
                // MaxTimeLimitInMinutes; with no limit at all, no second label is added.
                if (aCellData.MaxTimeLimitInMinutes != null && aCellData.StartTime == null)
                {
                    typeTimeStringList.Add(LanguageManager.LocalizedWord.CountMins(aCellData.MaxTimeLimitInMinutes.Value.ToString()));
                }
                else
                {
                    // Started with a limit: the minutes left until AccessCutoffDateTime are
                    // rounded up, so 4.2 minutes left shows 5, and zero or less shows TimeOut.
                    // AccessCutoffDateTime.Value throws if it is null, and the subtraction against
                    // UtcNow does not convert DateTime kinds.
                    if (aCellData.MaxTimeLimitInMinutes != null)
                    {
                        DateTime now = DateTime.UtcNow;
                        DateTime end = aCellData.AccessCutoffDateTime.Value;
                        TimeSpan timeUsed = end.Subtract(now);

                        if( timeUsed.TotalMinutes > 0 )
                        {
                            typeTimeStringList.Add(LanguageManager.LocalizedWord.CountMins(Math.Ceiling(timeUsed.TotalMinutes).ToString()));
                        }
                        else
                        {
                            typeTimeStringList.Add(LanguageManager.LocalizedWord.TimeOut);
                        }
                        
                    }
                }
            }
            holder.quiz_type_time.LabelStringList = typeTimeStringList;

            // The action text is Review once completed, Continue once started, and Start
            // otherwise; the default set first covers any case the branches miss.
            holder.quiz_status_tv.Text = LanguageManager.LocalizedWord.Start;
            if (aCellData.IsCompleted == true)
            {
                holder.quiz_status_tv.Text = LanguageManager.LocalizedWord.Review;
            }
            else if (aCellData.IsCompleted == false && aCellData.StartTime != null)
            {
                holder.quiz_status_tv.Text = LanguageManager.LocalizedWord.Continue;
            }
            else if (aCellData.IsCompleted == false && aCellData.StartTime == null)
            {
                holder.quiz_status_tv.Text = LanguageManager.LocalizedWord.Start;
            }
        }

        /// <summary>
        /// Reloads the view model, then rebinds every row, because the refresh may change the list
        /// arbitrarily.
        /// </summary>
        public void UpdateData()
        {
            m_viewModel.RefreshData();

            NotifyDataSetChanged(); 
        }

        /// <summary>
        /// The click handler is attached once per inflated view, not per bind, so recycled rows
        /// never stack handlers.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ActivityQuizListCell, parent, false);
            itemView.Click += (sender, e) =>
            {
                // Clicks before anyone subscribes are ignored.
                if (ItemClicked != null)
                {
                    var args = new ItemClickedEventArgs(itemView);
                    ItemClicked(this, args);
                }
            };
            return new QuizDetailHolder(itemView);
        }


        /// <summary>
        /// Called after a swipe; the row stays swiped away while the dialog is open, and a second
        /// swipe on the same position is ignored until the dialog resolves.
        /// </summary>
        public void removeItem(int position)
        {
            if (_itemToDeletePosition != position)
            {
                _itemToDeletePosition = position;
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.DiscardQuizName(m_viewModel.CurrentExam.CustomQuizName), 
                    LanguageManager.LocalizedInstruction.DiscardQuizName(m_viewModel.CurrentExam.CustomQuizName),
                    LanguageManager.LocalizedButton.Yes,
                    LanguageManager.LocalizedButton.No,
                    () =>
                    {
                        // The item is read before removal so it can still be passed to
                        // DeleteLocalData; position is the one captured when the dialog opened.
                        var deletedExamQuiz = m_viewModel.ExamQuizToDisplayList[position];
                        m_viewModel.ExamQuizToDisplayList.RemoveAt(position);
                        
                        m_viewModel.DeleteLocalData(deletedExamQuiz);
                        // Must follow the list removal so ItemCount already matches when the
                        // RecyclerView animates the removal.
                        NotifyItemRemoved(position);

                        // The parent refreshes after removal, so deleting the last quiz switches
                        // the screen to its empty-state guide.
                        m_parentView.RefreshCreateNewQuizButton();
                        m_parentView.RefreshPage();
                        _itemToDeletePosition = -1;
                    }, () =>
                    {
                        // On No, the swiped row's foreground is made visible again and the row is
                        // rebound, which restores it in place.
                        var item = m_parentView.QuizRV.FindViewHolderForAdapterPosition(position);
                        (item as QuizDetailHolder).foregroundView.Visibility = ViewStates.Visible;
                        NotifyItemChanged(position);
                        _itemToDeletePosition = -1;
                    }
                );
            }
        }



        /// <summary>
        /// Looks up each cell's child views once per inflated cell so binding does not search the
        /// hierarchy again.
        /// </summary>
        public class QuizDetailHolder : RecyclerView.ViewHolder
        {

            public RelativeLayout backgroudView { get; private set; }
            public ImageView deleteIcon { get; private set; }
            public TextView deleteText { get; private set; }
            public LinearLayout foregroundView { get; private set; }
            public ImageView quizicon_iv { get; private set; }
            public TextView quiz_title_tv { get; private set; }
            public ProgressBar quiz_progress_bar { get; private set; }
            public TextView quiz_progress_tv { get; private set; }
            public TextView quiz_status_tv { get; private set; }
            public CustomListLabelInBox quiz_type_time { get; private set; }


            public QuizDetailHolder(View itemView) : base(itemView)
            {

                // The foreground view slides over the background view that holds the delete icon
                // and text when a row is swiped.
                backgroudView = itemView.FindViewById<RelativeLayout>(Resource.Id.background_view);
                deleteIcon = itemView.FindViewById<ImageView>(Resource.Id.delete_icon);
                deleteText = itemView.FindViewById<TextView>(Resource.Id.delete_text);
                foregroundView = itemView.FindViewById<LinearLayout>(Resource.Id.foreground_view);
                quizicon_iv = itemView.FindViewById<ImageView>(Resource.Id.quizicon_iv);
                quiz_title_tv = itemView.FindViewById<TextView>(Resource.Id.quiz_title_tv);
                quiz_progress_bar = itemView.FindViewById<ProgressBar>(Resource.Id.progressbar_quiz);
                quiz_progress_tv = itemView.FindViewById<TextView>(Resource.Id.quiz_progress_tv);
                quiz_status_tv = itemView.FindViewById<TextView>(Resource.Id.quiz_status_tv);
                quiz_type_time = itemView.FindViewById<CustomListLabelInBox>(Resource.Id.quiz_type_time);
            }
        }
    }
}
