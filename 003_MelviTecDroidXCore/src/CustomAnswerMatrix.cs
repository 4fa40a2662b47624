/*
 * Shows one row per matrix Y item, each holding the item's text, a seek bar and a label that names
 * the chosen X item. Setting MatrixList rebuilds all rows in ConstructSegments. A row's seek bar
 * runs from 0 to the number of items, where 0 means no response and position k selects item k-1.
 * Rows, seek bars and matrix entries share one index, which AnswerSeekbar_ProgressChanged uses to
 * update the label and raise EvalMatrixResponseChanged with the host-assigned cell position and
 * question ID, the row's Y ID, and the selected item ID or null. ClearClassView removes the rows
 * and resets the state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Orientation = Android.Widget.Orientation;
using Android.Views;
using Java.Util;
using Android.Util;
using Android.App;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using EvalQuestionMatrixItemRow = MelviTec.ViewModel.EvaluationViewModel.EvalQuestionMatrixItemRow;

namespace MelviTec.DroidXCore
{
	public class CustomAnswerMatrix : LinearLayout
    {
        List<SeekBar> m_seekbarList = null;
        /// <summary>
        /// Parallel by index to m_seekbarList and m_matrixList.
        /// </summary>
        List<RowAnswerItem> m_rowAnswerList = null;
        Context m_context = null;
        /// <summary>
        /// Read once per instance, when the field initializer runs at construction.
        /// </summary>
        string _noResponseTextConst = LanguageManager.LocalizedWord.NoResponse;
        const string c_ResponsSelectedColor = "#4DB717";
        const string c_ResponseNoSelectedColor = "#808080";

        int m_positionHolder = -1;
        int m_evalQuestionID = -1;
        List<EvalQuestionMatrixItemRow> m_matrixList = null;
        int m_viewCount = 0;

        public List<RowAnswerItem> RowAnswerList
        {
            get { return m_rowAnswerList; }
        }

        public int PositionHolder
        {
            get { return m_positionHolder; }
            set { m_positionHolder = value; }
        }

        public int EvalQuestionID
        {
            get { return m_evalQuestionID; }
            set { m_evalQuestionID = value; }
        }

        public List<EvalQuestionMatrixItemRow> MatrixList
        {
            get { return m_matrixList; }
            set
            {
                    m_matrixList = value;
                    // The view count follows the row count; 0 rows build nothing.
                    m_viewCount = m_matrixList.Count;
                    ConstructSegments();
            }
        }

        public CustomAnswerMatrix(Context context) : base(context)
        {
            m_context = context;
            m_rowAnswerList = new List<RowAnswerItem>();
            m_matrixList = new List<EvalQuestionMatrixItemRow>();
            m_seekbarList = new List<SeekBar>();
            ConstructSegments();
        }

        public CustomAnswerMatrix(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            m_context = context;
            m_rowAnswerList = new List<RowAnswerItem>();
            m_matrixList = new List<EvalQuestionMatrixItemRow>();
            m_seekbarList = new List<SeekBar>();
            ConstructSegments();
        }

        /// <summary>
        /// Removes the old rows, then builds one RowAnswerItem per matrix row, presets its seek bar
        /// and label from the first item marked IsSelected, and wires the progress handler.
        /// </summary>
        private void ConstructSegments()
        {
            //remove old segs
            foreach (RowAnswerItem seg in m_rowAnswerList)
            {
                RemoveView(seg);
            }
            m_rowAnswerList.Clear();
            m_seekbarList.Clear();


            //create new segs
            this.Orientation = Orientation.Vertical;
            this.ClipToOutline = true;
            this.SetPadding(AndroidUtility.ConvertDpToPixels(this, 2), AndroidUtility.ConvertDpToPixels(this, 2), AndroidUtility.ConvertDpToPixels(this, 2), AndroidUtility.ConvertDpToPixels(this, 2));

            for (int a = 0; a < m_viewCount; a++)
            {
                var newRowAnswerItem = new RowAnswerItem(m_context);

                LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                lp.Weight = 1;
                // Replaces the zero-width params that RowAnswerItem set on itself in Initialize.
                newRowAnswerItem.LayoutParameters = lp;

                newRowAnswerItem.QuestionTV.SetText(m_matrixList[a].BaseMatrixItemY.ItemText, TextView.BufferType.Normal);
                newRowAnswerItem.AnswerTV.SetText(_noResponseTextConst, TextView.BufferType.Normal);
                // Max is set before Progress because SeekBar clamps progress to its max; for
                // example, 4 items give positions 0 to 4.
                newRowAnswerItem.AnswerSeekbar.Max = m_matrixList[a].QuestionMatrixItemList.Count;

                EvalQuestionMatrixItem selectedMatrixItem = m_matrixList[a].QuestionMatrixItemList.Where(x => x.IsSelected).Select(x => x.BaseMatrixItem).FirstOrDefault();

                int? _selectedMatrixItemID = selectedMatrixItem == null ? null : selectedMatrixItem.EvalQuestionMatrixItemID as int?;
                if (_selectedMatrixItemID != null)
                {
                    // Matches by ID, so the first item with that ID wins; the ID came from this
                    // list, so position is at least 0.
                    int position = m_matrixList[a].QuestionMatrixItemList.FindIndex(x => x.BaseMatrixItem.EvalQuestionMatrixItemID == _selectedMatrixItemID.Value);

                    // Offset by one because 0 is reserved for no response; item index 2 becomes
                    // progress 3.
                    newRowAnswerItem.AnswerSeekbar.Progress = position + 1;

                    newRowAnswerItem.AnswerTV.SetText(m_matrixList[a].QuestionMatrixItemList[position].BaseMatrixItemX.ItemText, TextView.BufferType.Normal);
                    newRowAnswerItem.AnswerTV.SetTextColor(AndroidUtility.ParseHexStringToColor(c_ResponsSelectedColor));
                }
                else
                {
                    newRowAnswerItem.AnswerSeekbar.Progress = 0;
                    newRowAnswerItem.AnswerTV.SetTextColor(AndroidUtility.ParseHexStringToColor(c_ResponseNoSelectedColor));
                    newRowAnswerItem.AnswerTV.SetText(_noResponseTextConst, TextView.BufferType.Normal);
                }

                // Attached after the initial Progress is set, so the preset value raises no event.
                newRowAnswerItem.AnswerSeekbar.ProgressChanged -= AnswerSeekbar_ProgressChanged;
                newRowAnswerItem.AnswerSeekbar.ProgressChanged += AnswerSeekbar_ProgressChanged;


                AddView(newRowAnswerItem);
                m_rowAnswerList.Add(newRowAnswerItem);
                m_seekbarList.Add(newRowAnswerItem.AnswerSeekbar);
            }
        }

        /// <summary>
        /// Handles both user drags and programmatic changes, since FromUser is not checked.
        /// </summary>
        void AnswerSeekbar_ProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            var seekbar = sender as SeekBar;
            // This index is shared with m_rowAnswerList and m_matrixList.
            int pos = m_seekbarList.IndexOf(seekbar);

            System.Console.WriteLine("AnswerSeekbar_ProgressChanged: " + e.Progress.ToString());

            // Progress 3 shows the X text of item 2 in the selected color; progress 0 shows the
            // no-response text in the no-selection color.
            if (e.Progress - 1 > -1)
            {
                m_rowAnswerList[pos].AnswerTV.SetText(m_matrixList[pos].QuestionMatrixItemList[e.Progress - 1].BaseMatrixItemX.ItemText, TextView.BufferType.Normal);
            }
            else
            {
                m_rowAnswerList[pos].AnswerTV.SetText(_noResponseTextConst, TextView.BufferType.Normal);
            }

            if (e.Progress - 1 > -1)
            {
                m_rowAnswerList[pos].AnswerTV.SetTextColor(AndroidUtility.ParseHexStringToColor(c_ResponsSelectedColor));
            }
            else
            {
                m_rowAnswerList[pos].AnswerTV.SetTextColor(AndroidUtility.ParseHexStringToColor(c_ResponseNoSelectedColor));
            }

            // Null for progress 0, otherwise the chosen item's ID.
            int? progress = e.Progress <= 0 ? null : m_matrixList[pos].QuestionMatrixItemList[e.Progress - 1].BaseMatrixItem.EvalQuestionMatrixItemID as int?;

            if(EvalMatrixResponseChanged != null)
            {
                var args = new EvalMatrixResponseChangedEventArgs
                {
                    CellPosition = m_positionHolder,
                    EvalQuestionID = m_evalQuestionID,
                    EvalQuestionMatrixItemYID = m_matrixList[pos].BaseMatrixItemY.EvalQuestionMatrixItemYID,
                    SelectedEvalQuestionMatrixItemID = progress
                };

                EvalMatrixResponseChanged(this, args);
            }
        }

        public event EventHandler<EvalMatrixResponseChangedEventArgs> EvalMatrixResponseChanged;

        /// <summary>
        /// Does not rebuild; assigning MatrixList again recreates the rows.
        /// </summary>
        public void ClearClassView()
        {
            foreach (RowAnswerItem seg in m_rowAnswerList)
            {
                RemoveView(seg);
            }
            m_rowAnswerList.Clear();
            m_seekbarList.Clear();
            m_positionHolder = -1;
            m_evalQuestionID = -1;
            m_matrixList = new List<EvalQuestionMatrixItemRow>();
            m_viewCount = 0;
        }

        /// <summary>
        /// A vertical row: the question text sits above a horizontal strip holding the seek bar and
        /// the answer label.
        /// </summary>
        public class RowAnswerItem : LinearLayout
        {
            TextView tvQuestion = null;
            LinearLayout containerAnswer = null;
            SeekBar seekbarAnswer = null;
            TextView tvAnswer = null;
            Context m_context = null;

            public TextView QuestionTV
            {
                get { return this.tvQuestion; }
            }

            public SeekBar AnswerSeekbar
            {
                get { return this.seekbarAnswer; }
            }

            public TextView AnswerTV
            {
                get { return this.tvAnswer; }
            }

            public RowAnswerItem(Context context) : base(context)
            {
                m_context = context;
                Initialize();
            }

            public RowAnswerItem(Context context, IAttributeSet attrs) : base(context, attrs)
            {
                m_context = context;
                Initialize();
            }

            private void Initialize()
            {
                // Zero width with no weight; ConstructSegments replaces these params when it adds
                // the row.
                var rowstb = new Android.Widget.LinearLayout.LayoutParams(0, Android.Widget.LinearLayout.LayoutParams.WrapContent);
                rowstb.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));
                this.LayoutParameters = rowstb;

                this.Orientation = Orientation.Vertical;

                tvQuestion = new TextView(m_context);
                LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                lp.SetMargins(0, AndroidUtility.ConvertDpToPixels(this, 10), 0, AndroidUtility.ConvertDpToPixels(this, 10));
                lp.Weight = 1;
                lp.LeftMargin = AndroidUtility.ConvertDpToPixels(this, 10);
                lp.Gravity = GravityFlags.Left;
                tvQuestion.LayoutParameters = lp;

                this.AddView(tvQuestion);

                containerAnswer = new LinearLayout(m_context);
                containerAnswer.Orientation = Orientation.Horizontal;
                LinearLayout.LayoutParams lpContainerAnswer = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                containerAnswer.LayoutParameters = lpContainerAnswer;

                seekbarAnswer = new SeekBar(m_context);
                seekbarAnswer.SetThumb(this.Resources.GetDrawable(Resource.Drawable.thumb_seekbar_bigger));
                // Zero width with weight 2, against the label's weight 1, splits the strip so the
                // seek bar gets two thirds of the space left after margins and the label one
                // third.
                var lpseekbar = new LinearLayout.LayoutParams(0, Android.Widget.LinearLayout.LayoutParams.WrapContent);
                lpseekbar.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), 0, AndroidUtility.ConvertDpToPixels(this, 10), 0);
                lpseekbar.Weight = 2;
                lpseekbar.Gravity = GravityFlags.Center;
                seekbarAnswer.LayoutParameters = lpseekbar;
                containerAnswer.AddView(seekbarAnswer);

                tvAnswer = new TextView(m_context);
                // Starts in the no-selection color until ConstructSegments applies the row's real
                // state.
                tvAnswer.SetTextColor(AndroidUtility.ParseHexStringToColor(c_ResponseNoSelectedColor));
                LinearLayout.LayoutParams lp2 = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent);
                lp2.Weight = 1;
                lp2.Gravity = GravityFlags.Left;
                tvAnswer.LayoutParameters = lp2;
                containerAnswer.AddView(tvAnswer);

                this.AddView(containerAnswer);
            }
        }

        /// <summary>
        /// SelectedEvalQuestionMatrixItemID is null when the seek bar is at 0.
        /// </summary>
        public class EvalMatrixResponseChangedEventArgs : EventArgs
        {
            public int CellPosition { get; set; }
            public int EvalQuestionID { get; set; }
            public int EvalQuestionMatrixItemYID { get; set; }
            public int? SelectedEvalQuestionMatrixItemID { get; set; }
        }
    }
}
