/*
 * Fills each quiz row of a RecyclerView from the parent QuizListView's view model, and handles row
 * taps and the confirmation for swipe-to-delete. ItemCount and OnBindViewHolder read
 * ExamQuizToDisplayList. UpdateHolder also looks up the matching UserExamQuizViewItem to get
 * answered and total question counts. OnCreateViewHolder inflates a row, wires its click to the
 * ItemClicked event and caches its child views in a QuizDetailHolder. removeItem asks for
 * confirmation, then removes the quiz from the shared list, deletes its local data and asks the
 * parent view to refresh its button and empty-state layout.
 */
namespace MelviTec.DroidCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Support.V7.Widget;
    using Android.Support.V7.Widget.Helper;
    using Android.Views;
    using Android.Widget;


    using MelviTec.ViewModel;
using MelviTec.BusinessModel;

    public class QuizListAdapter : RecyclerView.Adapter
    {
        #region events

        /// <summary>
        /// Carries the tapped row's root view, not its data. Listeners map it back to an adapter
        /// position, as QuizListView does with GetChildAdapterPosition.
        /// </summary>
        public class ItemClickedEventArgs : System.EventArgs
        {
            public Android.Views.View Holder { get; set; }

            public ItemClickedEventArgs(Android.Views.View aHolder)
            {
                this.Holder = aHolder;
            }
        }

        public event System.EventHandler<ItemClickedEventArgs> ItemClicked;

        #endregion

        

        #region properties

        /// <summary>
        /// Position whose delete dialog is open, or -1 when none is open. Another swipe on the same
        /// position while the dialog is up shows no second dialog.
        /// </summary>
        int _itemToDeletePosition = -1;
        private QuizListViewModel m_viewModel;
        private QuizListView m_parentView;
        #endregion

        #region constructors
        public QuizListAdapter(QuizListView aParentView)
        {
            m_parentView = aParentView;
            // The view model is read once here and kept for the adapter's lifetime, so the parent
            // must create its ViewModel before it constructs the adapter.
            m_viewModel = m_parentView.ViewModel;


        }
        #endregion

        #region callbacks
        public override int ItemCount
        {
            get
            {
                // The row count follows the display list directly, so every change to that list
                // must be followed by a Notify call to keep the RecyclerView consistent.
                return m_viewModel.ExamQuizToDisplayList.Count;
            }
        }
        #endregion

        #region helpers
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The as-cast gives null for any other holder type; OnCreateViewHolder only creates
            // QuizDetailHolder.
            QuizDetailHolder vh = holder as QuizDetailHolder;

            UpdateHolder(vh, m_viewModel.ExamQuizToDisplayList[position]);
        }

        /// <summary>
        /// Rebinds every visible part of a recycled row, so each branch must set every field it
        /// touches; otherwise values left from a previously bound quiz would still show.
        /// </summary>
        public void UpdateHolder(QuizListAdapter.QuizDetailHolder holder, UserExamQuiz aCellData)
        {
            
            holder.deleteIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#FFFFFF"), PorterDuff.Mode.SrcIn);
            holder.quiz_title_tv.SetText(aCellData.QuizName, TextView.BufferType.Normal);
            // First throws InvalidOperationException when no view item has this UserExamQuizID, so
            // the two view-model lists must stay in step.
            QuizListViewModel.UserExamQuizViewItem currentUEQViewItem = m_viewModel.UserExamQuizViewItemList.Where(x => x.UserExamQuiz.UserExamQuizID == aCellData.UserExamQuizID).First();
            // Ratio of answered to total questions: 3 of 4 gives 0.75, which is shown below as 75.
            // Float division does not throw when the total is zero.
            float progress = (float)currentUEQViewItem.AnsweredQuestionCount / (float)currentUEQViewItem.TotalQuestionCount;
            // The progress drawable must be a LayerDrawable with background, progress and
            // secondary progress at layers 0, 1 and 2; the cast and the GetDrawable calls depend
            // on that layout.
            LayerDrawable layerDrawable = (LayerDrawable)holder.quiz_progress_bar.ProgressDrawable;
            Drawable backgroundDrawable = layerDrawable.GetDrawable(0);
            Drawable progressDrawable = layerDrawable.GetDrawable(1);
            Drawable secondaryProgressDrawable = layerDrawable.GetDrawable(2);


            // Completed quizzes show their score instead of answered-question progress, with a red
            // track and a green fill.
            if (aCellData.IsCompleted)
            {
                // Score is a fraction, so 0.8 becomes progress 80. A completed quiz with no Score
                // throws on .Value.
                holder.quiz_progress_bar.Progress = (int)(aCellData.Score.Value * 100);
                // "p0" formats the score as a whole-number percentage in the current culture, so
                // 0.8 shows as 80 percent.
                holder.quiz_progress_tv.Text = LanguageManager.LocalizedInstruction.ActivityPartAssessmentProgressGrade(aCellData.Score.Value.ToString("p0"));

                if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
                {
                    backgroundDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#D10000"), PorterDuff.Mode.Src);
                    progressDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
                    secondaryProgressDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
                }
                else
                {
                    backgroundDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#D10000"), PorterDuff.Mode.Src);
                    progressDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
                    secondaryProgressDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5DA909"), PorterDuff.Mode.Src);
                }
            }
            else
            {
                // Quizzes that are in progress or not started show answered/total, with a grey
                // track and a blue fill.
                holder.quiz_progress_bar.Progress = (int)(progress * 100);
                holder.quiz_progress_tv.Text = LanguageManager.LocalizedInstruction.ActivityPartProgress(currentUEQViewItem.AnsweredQuestionCount.ToString(), currentUEQViewItem.TotalQuestionCount.ToString());

                if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
                {
                    backgroundDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#BCD0D0D0"), PorterDuff.Mode.Src);
                    progressDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
                    secondaryProgressDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
                }
                else
                {
                    backgroundDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#BCD0D0D0"), PorterDuff.Mode.Src);
                    progressDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
                    secondaryProgressDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0A7BFB"), PorterDuff.Mode.Src);
                }

            }

            // Labels for the boxed label view: the mode comes first, followed by at most one
            // timing entry.
            List<string> typeTimeLabelList = new List<string>();
            // Learning mode uses the filled icon and exam mode the empty one.
            if (aCellData.IsLearningMode)
            {
                typeTimeLabelList.Clear();
                typeTimeLabelList.Add(LanguageManager.LocalizedWord.StudyMode);
                holder.quizicon_iv.SetImageResource(Resource.Drawable.baricon_questionnotes_filled);

            }
            else
            {
                typeTimeLabelList.Clear();
                typeTimeLabelList.Add(LanguageManager.LocalizedWord.ExamMode);
                holder.quizicon_iv.SetImageResource(Resource.Drawable.baricon_questionnotes_empty);
            }
            // Order of the timing label: finished without a timeout, then timed out, then a timer
            // still running or not yet started.
            if (aCellData.IsCompleted && !aCellData.IsTimedOut)
            {
                if(aCellData.StartTime!=null)
                {
                    // Minutes taken are rounded up, so 4 minutes 10 seconds shows as 5.
                    // CompletionDate.Value throws if a completed quiz that has a start time has no
                    // completion date.
                    TimeSpan timeTake = (TimeSpan)(aCellData.CompletionDate.Value - aCellData.StartTime.Value);
                    typeTimeLabelList.Add(LanguageManager.LocalizedWord.FinishedMinutes(Math.Ceiling(timeTake.TotalMinutes).ToString()));
                }
                else
                {
                    typeTimeLabelList.Add(LanguageManager.LocalizedWord.Finished);
                }
            }
            else if (aCellData.IsTimedOut)
            {
                // Timed-out quizzes show the configured limit, not the time actually used.
                typeTimeLabelList.Add(LanguageManager.LocalizedWord.TimeOutMinutes(aCellData.MaxTimeLimitInMinutes.ToString()));
            }
            else
            {
                // Quizzes with no time limit get no timing entry and show only the mode label.
                if (aCellData.MaxTimeLimitInMinutes != null && aCellData.StartTime != null)
                {
                    // AccessCutoffDateTime is compared with UtcNow, so it is treated as UTC. Its
                    // cast throws if it is null while StartTime and the limit are set.
                    DateTime now = DateTime.UtcNow;
                    DateTime cutOffTime = (DateTime)aCellData.AccessCutoffDateTime;
                    TimeSpan timeRemaining = cutOffTime.Subtract(now);

                    // A cutoff 12.3 minutes away shows 13 remaining. Once the cutoff has passed,
                    // the row shows the timeout label even though IsTimedOut is false.
                    if (timeRemaining.TotalMinutes > 0)
                    {
                        typeTimeLabelList.Add(LanguageManager.LocalizedInstruction.DownloadTimeRemainingInput(Math.Ceiling(timeRemaining.TotalMinutes).ToString()));
                    }
                    else
                    {
                        typeTimeLabelList.Add(LanguageManager.LocalizedWord.TimeOutMinutes(aCellData.MaxTimeLimitInMinutes.ToString()));
                    }
                }
                else if (aCellData.MaxTimeLimitInMinutes != null && aCellData.StartTime == null)
                {
                    // The quiz has not started, so the whole limit is shown as the time remaining.
                    typeTimeLabelList.Add(LanguageManager.LocalizedInstruction.DownloadTimeRemainingInput(aCellData.MaxTimeLimitInMinutes.ToString()));
                }
            }
            holder.quiz_type_time.LabelStringList = typeTimeLabelList;

            // Status text is Review when completed, Continue when started and otherwise Start.
            holder.quiz_status_tv.Text = LanguageManager.LocalizedWord.Start;
            if (aCellData.IsCompleted)
            {
                holder.quiz_status_tv.Text = LanguageManager.LocalizedWord.Review;
            }
            else if (!aCellData.IsCompleted && aCellData.StartTime != null)
            {
                holder.quiz_status_tv.Text = LanguageManager.LocalizedWord.Continue;
            }
            else if (!aCellData.IsCompleted && aCellData.StartTime == null)
            {
                holder.quiz_status_tv.Text = LanguageManager.LocalizedWord.Start;
            }
        }

        /// <summary>
        /// Reloads the view model's data and rebinds every row; QuizListView calls this on each
        /// resume after the first.
        /// </summary>
        public void UpdateData()
        {
            m_viewModel.RefreshData();
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
			// attachToRoot is false because the RecyclerView attaches the row itself.
			View _view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ActivityQuizListCell, parent, false);

			// The handler is attached once per inflated view and captures that view, so it keeps
			// working when the holder is recycled for other positions.
			_view.Click += delegate 
				{ 
					if (ItemClicked != null)
					{
						ItemClickedEventArgs args = new ItemClickedEventArgs(_view);
                    	ItemClicked(this, args);
					}
				};
			// The holder looks up the child views once here, which avoids FindViewById on every
			// bind.
			QuizDetailHolder vh = new QuizDetailHolder(_view);


			return vh;
        }

        /// <summary>
        /// Called from the parent's swipe handler. The quiz is deleted only in the Yes callback,
        /// and both callbacks reset the guard so the same position can be swiped again.
        /// </summary>
        public void removeItem(int position)
		{
			if(_itemToDeletePosition != position)
			{
                _itemToDeletePosition = position;
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.DiscardQuizName(m_viewModel.CurrentExam.CustomQuizName),
                                              LanguageManager.LocalizedInstruction.DiscardQuizName(m_viewModel.CurrentExam.CustomQuizName),
                                              LanguageManager.LocalizedButton.Yes,
                                              LanguageManager.LocalizedButton.No,
                                              
                                              () => //Yes
                                              {
												  // The quiz is read before RemoveAt so it can still
												  // be passed to DeleteLocalData.
												  var qlExamQuiz = m_viewModel.ExamQuizToDisplayList[position];
												  m_viewModel.ExamQuizToDisplayList.RemoveAt(position);
												  m_viewModel.DeleteLocalData(qlExamQuiz);
												  // Notifying after the list change keeps the
												  // RecyclerView's count equal to ItemCount while it
												  // animates the row out.
												  NotifyItemRemoved(position);
												  // A deletion can change whether a new quiz may be
												  // created and can leave the list empty, so both the
												  // button and the empty-state layout are refreshed.
												  m_parentView.RefreshCreateNewQuizButton();
												  m_parentView.RefreshPage();

												  _itemToDeletePosition = -1;
                                              },
                                              () => //No
                                              {
												  // On No, the row's foreground view is made visible
												  // again and the row is rebound so it draws in its
												  // normal state.
												  var holder = m_parentView.QuizRV.FindViewHolderForAdapterPosition(position) as QuizDetailHolder;
                                                  holder.foregroundView.Visibility = ViewStates.Visible;
                                                  NotifyItemChanged(position);
                                                  _itemToDeletePosition = -1;
                                              });
			}
        }
        #endregion

        #region subClasses
        /// <summary>
        /// Caches one row's child views, each looked up by its id in the cell layout.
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
        #endregion
    }
}
