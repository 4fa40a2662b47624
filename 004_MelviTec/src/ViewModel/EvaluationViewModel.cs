/*
 * Loads one user's evaluation questionnaire, for either a user learning activity or a user exam,
 * and keeps its answer state in step while the user edits it. The constructor calls LoadViewModel.
 * It reads questions, answer options, matrix rows, columns and items, and the stored responses,
 * then wraps each question in the nested EvalQuestion, EvalAnswerOption, EvalQuestionMatrixItemRow
 * and EvalQuestionMatrixItem objects the view binds to. The view calls the three Update*Answer
 * methods as answers change. Each one saves or deletes EvaluationResponse records at once, updates
 * ResponseList and the nested objects, then may raise QuestionStateChanged and
 * UnansweredQuestionCountChanged. HandleEvaluationSubmit checks required questions, then submits
 * offline in event kiosk mode or online when connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelviTec.BusinessModel;
using System.Threading.Tasks;
using Plugin.Connectivity;

namespace MelviTec.ViewModel
{
    /// <summary>
    /// One instance serves one evaluation. Its lists are filled once in the constructor and
    /// afterwards kept in step by the Update*Answer methods, which look questions up in
    /// EvaluationQuestionList by ID.
    /// </summary>
    public class EvaluationViewModel
    {
        public string Title { get; private set; }

        /// <summary>
        /// Fixed color strings for the view to bind to; this and the following color properties
        /// hold no state.
        /// </summary>
        public string WhiteColor
        {
            get
            {
                return "#FFFFFFFF";
            }
        }

        public string GrayColor
        {
            get
            {
                return "#CCEBEBEB";
            }
        }

        public string DarkGrayColor
        {
            get
            {
                return "#555555";
            }
        }

        public string BlueColor
        {
            get
            {
                return "#0080FF";
            }
        }

        public string QuestionAnsweredColor
        {
            get
            {
                return "#DEF2C6";
            }
        }

        public string QuestionUnAnsweredColor
        {
            get
            {
                return "#F0F0F0";
            }
        }

        /// <summary>
        /// Read from LanguageManager on every get, so it follows the current language.
        /// </summary>
        public string SubmitButtonTitle
        {
            get
            {
                return LanguageManager.LocalizedWord.Submit;
            }
        }

        /// <summary>
        /// Set from the constructor argument or from the supplied activity or exam, and written
        /// into every response this class saves.
        /// </summary>
        public int UserID { get; private set; }

        public int LearningActivityID { get; private set; }

        public UserLearningActivity UserLearningActivity { get; private set; }

        /// <summary>
        /// The only publicly settable source object. When it is non-null, HandleEvaluationSubmit
        /// and SubmitEvaluationOnline take the exam path even if UserLearningActivity is also set.
        /// </summary>
        public UserExam UserExam { get; set; }

        /// <summary>
        /// View-facing questions in Sequence order, one per entry of EvalQuestionList. Every Update
        /// method and the unanswered count work on this list.
        /// </summary>
        public List<EvalQuestion> EvaluationQuestionList { get; private set; }

        public Dictionary<int, string> QuestionIDToHeaderMap { get; private set; }

        /// <summary>
        /// Raw business questions. LoadViewModel reassigns this list to a copy sorted by Sequence.
        /// </summary>
        public List<EvaluationQuestion> EvalQuestionList { get; private set; }

        public List<EvaluationAnswerOption> EvalAnswerOptionList { get; private set; }

        /// <summary>
        /// Fully qualified because the nested EvalQuestionMatrixItem class declared below would
        /// otherwise shadow the business type inside this class.
        /// </summary>
        public List<MelviTec.BusinessModel.EvalQuestionMatrixItem> EvalMatrixItemList { get; private set; }

        public List<EvalQuestionMatrixItemY> EvalMatrixItemYList { get; private set; }

        public List<EvalQuestionMatrixItemX> EvalMatrixItemXList { get; private set; }

        /// <summary>
        /// Built by grouping the matching flat list on EvaluationQuestionID. A question with no
        /// rows of that kind has no key at all, rather than an empty list.
        /// </summary>
        public Dictionary<int, List<MelviTec.BusinessModel.EvalQuestionMatrixItem>> EvalQuestionIDToMatrixItemListMap { get; private set; }

        public Dictionary<int, List<EvalQuestionMatrixItemY>> EvalQuestionIDToMatrixItemYListMap { get; private set; }

        public Dictionary<int, List<EvalQuestionMatrixItemX>> EvalQuestionIDToMatrixItemXListMap { get; private set; }

        /// <summary>
        /// The user's stored responses for this evaluation. Update methods add, change and remove
        /// entries here alongside Save and Delete, so answered checks can use it without reloading.
        /// </summary>
        public List<EvaluationResponse> ResponseList { get; private set; }

        /// <summary>
        /// IDs of answer options whose DoRequireUserTextResponse is set.
        /// CalculateIsQuestionAnswered uses them to decide which option responses must carry text.
        /// </summary>
        public List<int> TextEvalAnswerOptionIDList { get; private set; }

        /// <summary>
        /// Number of required, non-instruction questions whose IsAnswered is false. It changes only
        /// through CalculateAndAndUpdateUnansweredQuestionCount.
        /// </summary>
        public int UnansweredQuestionCount { get; private set; }

        #region Event Handlers

        /// <summary>
        /// Carries the ID of the question whose answered or text-required state changed.
        /// </summary>
        public class QuestionStateChangedEventArgs : EventArgs
        {
            public int EvalQuestionID { get; set; }
            public QuestionStateChangedEventArgs(int aEvalQuestionID)
            {
                EvalQuestionID = aEvalQuestionID;
            }
        }

        /// <summary>
        /// Raised only when the recalculated count differs from the stored one, not on every answer
        /// change.
        /// </summary>
        public event EventHandler<EventArgs> UnansweredQuestionCountChanged;

        /// <summary>
        /// The sender passed is the affected EvalQuestion, not this view model.
        /// </summary>
        public event EventHandler<QuestionStateChangedEventArgs> QuestionStateChanged;

        #endregion

        /// <summary>
        /// Looks up the learning activity before LoadViewModel runs, because LoadViewModel picks
        /// its data source from whether UserLearningActivity is null.
        /// </summary>
        public EvaluationViewModel(int userID, int learningActivityID)
        {
            UserID = userID;
            LearningActivityID = learningActivityID;

            UserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(userID, learningActivityID); //there should be 1 and only 1 user learning activity for a specific learning activity and user

            LoadViewModel();
        }

        public EvaluationViewModel(UserLearningActivity aUserLearningActivity)
        {
            UserID = aUserLearningActivity.UserID;
            LearningActivityID = aUserLearningActivity.LearningActivityID;

            UserLearningActivity = aUserLearningActivity;

            LoadViewModel();
        }

        /// <summary>
        /// LearningActivityID stays 0 here. UserLearningActivity is set to null explicitly, so
        /// LoadViewModel takes the exam branch and reads by UserExam.ExamID.
        /// </summary>
        public EvaluationViewModel(UserExam aUserExam)
        {
            UserID = aUserExam.UserID;

            UserExam = aUserExam;
            UserLearningActivity = null;

            LoadViewModel();
        }

        /// <summary>
        /// Fills all lists and maps, then builds one EvalQuestion per question in Sequence order.
        /// Radio and checkbox questions get answer options, text, integer and date questions get a
        /// text response, and matrix questions get rows of items. Any other type keeps IsAnswered
        /// false. It ends by setting the unanswered count.
        /// </summary>
        void LoadViewModel()
        {
            Title = LanguageManager.LocalizedWord.Evaluation;

            EvaluationQuestionList = new List<EvalQuestion>();

            List<int> _evalQuestionIDList = null;

            // A null activity means the exam constructor was used. Questions, options and
            // responses then come from the exam, otherwise from the learning activity.
            if (UserLearningActivity == null)
            {
                EvalQuestionList = EvaluationQuestion.GetEvaluationQuestionsByExamID(UserExam.ExamID);

                _evalQuestionIDList = EvalQuestionList.Select(x => x.EvaluationQuestionID).ToList();

                EvalAnswerOptionList = EvaluationAnswerOption.GetEvaluationAnswerOptionsByExamID(UserExam.ExamID);

                ResponseList = EvaluationResponse.GetUserExamEvaluationResponses(UserExam);
            }
            else
            {
                EvalQuestionList = EvaluationQuestion.GetEvaluationQuestionsByLearningActivityID(LearningActivityID);

                _evalQuestionIDList = EvalQuestionList.Select(x => x.EvaluationQuestionID).ToList();

                EvalAnswerOptionList = EvaluationAnswerOption.GetEvaluationAnswerOptionsByLearningActivityID(LearningActivityID);

                ResponseList = EvaluationResponse.GetUserActivityEvaluationResponses(UserLearningActivity);
            }

            // Matrix items, columns (X) and rows (Y) are each fetched once for all question IDs,
            // then split per question by the maps below.
            EvalMatrixItemList = MelviTec.BusinessModel.EvalQuestionMatrixItem.GetEvalQuestionMatrixItemListByEvaluationQuestionIDList(_evalQuestionIDList);
            EvalMatrixItemXList = EvalQuestionMatrixItemX.GetEvalQuestionMatrixItemXListByEvaluationQuestionIDList(_evalQuestionIDList);
            EvalMatrixItemYList = EvalQuestionMatrixItemY.GetEvalQuestionMatrixItemYListByEvaluationQuestionIDList(_evalQuestionIDList);

            // GroupBy keeps the source order inside each group, so each map's list keeps the order
            // in which the store returned items for that question.
            EvalQuestionIDToMatrixItemListMap = EvalMatrixItemList.GroupBy(x => x.EvaluationQuestionID).Select(y => y).ToDictionary(x => x.Key, x => x.ToList());
            EvalQuestionIDToMatrixItemXListMap = EvalMatrixItemXList.GroupBy(x => x.EvaluationQuestionID).Select(y => y).ToDictionary(x => x.Key, x => x.ToList());
            EvalQuestionIDToMatrixItemYListMap = EvalMatrixItemYList.GroupBy(x => x.EvaluationQuestionID).Select(y => y).ToDictionary(x => x.Key, x => x.ToList());

            TextEvalAnswerOptionIDList = EvalAnswerOptionList.Where(x => x.DoRequireUserTextResponse).Select(x => x.EvaluationAnswerOptionID).ToList();

            //order evaluation questions by sequence
            EvalQuestionList = EvalQuestionList.OrderBy(x => x.Sequence).ToList();

            #region construct evaluation question list with proper nested structure

            // Only non-instruction questions are numbered. For Sequence order instruction,
            // required, optional, the headers are the instruction title, detail("1") and
            // detail("2") plus the Optional word.
            int _nonInstructionQuestionSequence = 1;

            foreach (EvaluationQuestion _evalQuestion in EvalQuestionList)
            {
                var _newEvalQuestion = new EvalQuestion(_evalQuestion);

                if (_evalQuestion.IsInstructionOnly)
                {
                    _newEvalQuestion.QuestionHeaderText = _evalQuestion.QuestionTitle;
                }
                else
                {
                    _newEvalQuestion.QuestionHeaderText = LanguageManager.LocalizedInstruction.BookmarkQuestionAssessmentDetail(_nonInstructionQuestionSequence.ToString());

                    if (!_evalQuestion.IsRequired)
                    {
                        _newEvalQuestion.QuestionHeaderText += LanguageManager.LocalizedWord.Optional;
                    }

                    _nonInstructionQuestionSequence++;
                }

                // All stored responses of this question. Radio and checkbox questions may have
                // several, one per selected option.
                List<EvaluationResponse> _relatedEvalResponseList = ResponseList.Where(x => x.EvaluationQuestionID == _evalQuestion.EvaluationQuestionID).ToList();

                if (_evalQuestion.IsRadio || _evalQuestion.IsCheckbox) //checkbox or radio button question type
                {
                    if (_relatedEvalResponseList.Where(x => x.EvaluationAnswerOptionID == null).ToList().Count > 0)
                    {
                        Console.WriteLine("Problem");
                    }

                    // Options are shown in their own Sequence order, independent of the order of
                    // the responses.
                    List<EvaluationAnswerOption> _evalAnswerOptionList = EvalAnswerOptionList.Where(x => x.EvaluationQuestionID == _evalQuestion.EvaluationQuestionID).OrderBy(x => x.Sequence).ToList();

                    List<int> _responseAnswerOptionIDList = _relatedEvalResponseList.Select(x => x.EvaluationAnswerOptionID.Value).ToList();

                    foreach (var _answerOption in _evalAnswerOptionList)
                    {
                        var _evalAnswerOption = new EvalAnswerOption(_newEvalQuestion, _answerOption);
                        // An option starts selected when any stored response of this question
                        // names its ID.
                        _evalAnswerOption.IsSelected = _responseAnswerOptionIDList.Contains(_answerOption.EvaluationAnswerOptionID);

                        _newEvalQuestion.AnswerOptionList.Add(_evalAnswerOption);
                    }

                    // At load, any stored option response marks the question answered. The check
                    // that selected text-requiring options carry text is applied later, by
                    // UpdateIsAnswered.
                    if (_responseAnswerOptionIDList.Count > 0)
                    {
                        _newEvalQuestion.IsAnswered = true;
                    }
                }
                else if (_evalQuestion.IsText || _evalQuestion.IsInteger || _evalQuestion.IsDate) //text-based question
                {
                    // Text, integer and date questions use a single response, so only the first
                    // one is read. No response gives an empty string, which leaves the question
                    // unanswered.
                    if(_relatedEvalResponseList.Count > 0)
                    {
                        _newEvalQuestion.TextResponse = _relatedEvalResponseList[0].UserTextResponse;
                    }
                    else
                    {
                        _newEvalQuestion.TextResponse = "";
                    }

                    if (!string.IsNullOrEmpty(_newEvalQuestion.TextResponse)) //if text response is not empty
                    {
                        //we will say the question is answered
                        _newEvalQuestion.IsAnswered = true;
                    }
                }
                else if (_evalQuestion.IsMatrix)
                {
                    //get matrix row data
                    var _evalMatrixItemYList = EvalQuestionIDToMatrixItemYListMap[_evalQuestion.EvaluationQuestionID];

                    //get matrix item data
                    var _evalMatrixItemXList = EvalQuestionIDToMatrixItemXListMap[_evalQuestion.EvaluationQuestionID];
                    // Column lookup by X ID, used both to sort a row's items by column Sequence
                    // and to attach the column to each item. A matrix question needs entries in
                    // all three maps, since the dictionary indexers throw KeyNotFoundException for
                    // a missing key.
                    Dictionary<int, EvalQuestionMatrixItemX> _questionEvalMatrixItemXIDToObjMap = _evalMatrixItemXList.ToDictionary(x => x.EvalQuestionMatrixItemXID, x => x);

                    //get matrix item map
                    var _evalMatrixItemMapList = EvalQuestionIDToMatrixItemListMap[_evalQuestion.EvaluationQuestionID];

                    // Counts rows with no selected item; the question is answered only when this
                    // stays 0.
                    int _matrixRowUnansweredCount = 0;

                    foreach (var _matrixItemY in _evalMatrixItemYList)
                    {
                        var _evalQuestionMatrixItemRow = new EvalQuestionMatrixItemRow(_newEvalQuestion, _matrixItemY);

                        // Keeps only this row's items, sorted by their column's Sequence. Columns
                        // with Sequence 2 and 1 yield the item of column 1 first.
                        var _rowMatrixItemList = _evalMatrixItemMapList.Where(x => x.EvalQuestionMatrixItemYID == _matrixItemY.EvalQuestionMatrixItemYID).OrderBy(x => _questionEvalMatrixItemXIDToObjMap[x.EvalQuestionMatrixItemXID].Sequence).ToList();

                        // Collects matrix item IDs from every response of the question, not just
                        // this row's. An item is still marked only when its own ID appears.
                        var _rowMatrixItemIDList = _relatedEvalResponseList.Select(x => x.EvalQuestionMatrixItemID.Value).ToList();

                        foreach (var _rowMatrixItem in _rowMatrixItemList)
                        {
                            var _evalMatrixItem = new EvalQuestionMatrixItem(_evalQuestionMatrixItemRow, _rowMatrixItem, _questionEvalMatrixItemXIDToObjMap[_rowMatrixItem.EvalQuestionMatrixItemXID]);
                            _evalMatrixItem.IsSelected = _rowMatrixItemIDList.Contains(_rowMatrixItem.EvalQuestionMatrixItemID);
                            _evalQuestionMatrixItemRow.QuestionMatrixItemList.Add(_evalMatrixItem);
                        }

                        //row is answered if there's at least 1 matrix item selected on it that matrix_item_rows option = 1 single selection
                        _evalQuestionMatrixItemRow.IsAnswered = _evalQuestionMatrixItemRow.QuestionMatrixItemList.Where(x => x.IsSelected).Any();

                        // One unanswered row is enough to leave the whole matrix question
                        // unanswered.
                        if (!_evalQuestionMatrixItemRow.IsAnswered)
                        {
                            _matrixRowUnansweredCount++;
                        }

                        _newEvalQuestion.MatrixItemRowList.Add(_evalQuestionMatrixItemRow);
                    }

                    //matrix question is answered if all row is answered
                    _newEvalQuestion.IsAnswered = _matrixRowUnansweredCount <= 0;
                }

                // Questions of types not handled above are still added, with no options, rows or
                // text.
                EvaluationQuestionList.Add(_newEvalQuestion);
            }

            #endregion

            // No handler can be attached while the constructor is running, so this first call just
            // stores the count.
            CalculateAndAndUpdateUnansweredQuestionCount();
        }

        /// <summary>
        /// Instruction-only and optional questions never count, whatever their IsAnswered value.
        /// </summary>
        int GetUnansweredRequiredQuestionCount()
        {
            return EvaluationQuestionList.Where(x => x.IsAnswered == false && x.BaseQuestionModel.IsInstructionOnly == false && x.BaseQuestionModel.IsRequired == true).Count();
        }

        /// <summary>
        /// Public so the view can force a recount. It writes the property and raises the event only
        /// on a real change, for example from 3 to 2, and stays silent for 2 to 2.
        /// </summary>
        public void CalculateAndAndUpdateUnansweredQuestionCount()
        {
            int _newUnansweredCount = GetUnansweredRequiredQuestionCount();

            //value actually changed, set ans broadcast event
            if (UnansweredQuestionCount != _newUnansweredCount)
            {
                UnansweredQuestionCount = _newUnansweredCount;

                //invoke event 
                if (UnansweredQuestionCountChanged != null)
                {
                    UnansweredQuestionCountChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// True only when no required, non-instruction question is unanswered. It recounts rather
        /// than reading UnansweredQuestionCount.
        /// </summary>
        public bool GetIsEvaluationSubmittable()
        {
            var _unansweredQuestionCount = GetUnansweredRequiredQuestionCount();

            if (_unansweredQuestionCount == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the answer of a radio or checkbox question with the given (answer option ID,
        /// text) pairs. Each pair updates or creates one response, and each old response whose
        /// option is not in the pairs is deleted. With old options {5, 7} and pairs {(7, ""), (9,
        /// "x")}, 7 is updated, 9 is created and 5 is deleted. An empty pair list clears the
        /// question.
        /// </summary>
        public void UpdateAnswerOptionBasedAnswer(int aEvalQuestionID, List<KeyValuePair<int, string>> aAnswerOptionIDTextResponsePairList)
        {
            // The question must be present in EvaluationQuestionList; its members are read below
            // without a null check.
            var _targetEvalQuestion = EvaluationQuestionList.Where(x => x.BaseQuestionModel.EvaluationQuestionID == aEvalQuestionID).FirstOrDefault();

            //get old response
            var _oldQuestionResponseList = ResponseList.Where(x => x.EvaluationQuestionID == aEvalQuestionID).ToList();
            // Old option IDs, used to find the existing response for each incoming pair.
            var _oldQuestionResponseAnswerOptionIDList = _oldQuestionResponseList.Where(x => x.EvaluationAnswerOptionID != null).Select(x => x.EvaluationAnswerOptionID.Value).ToList();

            //determine question answered state previously
            var _originalIsAnswerState = _targetEvalQuestion.IsAnswered;
            // Captured before the options change, so the later comparison can tell whether the
            // view needs to show or hide a text field.
            var _originalDoRequireTextResponseState = _targetEvalQuestion.DoRequireTextResponse;

            // The new selection, used both to choose which old responses to delete and which
            // options to mark selected.
            var _newResponseAnswerOptionIDList = aAnswerOptionIDTextResponsePairList.Select(x => x.Key).ToList();

            //check for bad answer
            var _badResponseAnswerOptionIDList = _oldQuestionResponseList.Where(x => x.EvaluationAnswerOptionID == null).Select(x => x.EvaluationAnswerOptionID.Value).ToList();

            if (_badResponseAnswerOptionIDList.Count > 0)
            {
                Console.WriteLine("No Answer Option Value: " + _badResponseAnswerOptionIDList.Count);
            }

            #region add new response where necessary

            // Each pair is saved with Save as soon as it is processed, before any removals happen.
            foreach(var _answerOptionIDTextResponsePair in aAnswerOptionIDTextResponsePairList)
            {
                //find our response object with corresponding answer ID
                var _response = _oldQuestionResponseList.Where(x => x.EvaluationAnswerOptionID.Value == _answerOptionIDTextResponsePair.Key).FirstOrDefault();

                // Only responses that existed before this call are searched. A pair for a newly
                // chosen option always creates a new response, which is added to ResponseList.
                if (_response == null)
                {
                    _response = new MelviTec.BusinessModel.EvaluationResponse();
                    ResponseList.Add(_response);
                }

                // All fields are rewritten even on a reused response, so AnsweredDate moves to the
                // current UTC time for every option still selected.
                _response.EvaluationQuestionID = _targetEvalQuestion.BaseQuestionModel.EvaluationQuestionID;
                _response.UserID = UserID;
                _response.AnsweredDate = DateTime.UtcNow;
                _response.EvaluationAnswerOptionID = _answerOptionIDTextResponsePair.Key;
                _response.UserTextResponse = _answerOptionIDTextResponsePair.Value;

                _response.Save();
            }

            #endregion

            #region remove response where necessary

            // Old responses whose option is missing from the new pairs; each is removed from
            // ResponseList and deleted with Delete.
            var _responseToBeRemoveList = _oldQuestionResponseList.Where(x => !_newResponseAnswerOptionIDList.Contains(x.EvaluationAnswerOptionID.Value)).ToList();

            foreach (var _undoneResponse in _responseToBeRemoveList)
            {
                ResponseList.Remove(_undoneResponse);
                _undoneResponse.Delete();
            }

            #endregion

            #region update selected answer option

            //update selected answer option state
            foreach (var _evalAnswerOption in _targetEvalQuestion.AnswerOptionList)
            {
                // Mirrors the new selection onto the view objects. A selected option takes the
                // text from its pair; an unselected one keeps its previous TextResponse.
                if (_newResponseAnswerOptionIDList.Contains(_evalAnswerOption.EvaluationAnswerOptionID))
                {
                    // First picks the first pair with that key, so with repeated keys the earliest
                    // text wins.
                    var _answerOptionResponsePair = aAnswerOptionIDTextResponsePairList.Where(x => x.Key == _evalAnswerOption.EvaluationAnswerOptionID).First();

                    _evalAnswerOption.IsSelected = true;
                    _evalAnswerOption.TextResponse = _answerOptionResponsePair.Value;
                }
                else
                {
                    _evalAnswerOption.IsSelected = false;
                }
            }

            #endregion

            // Recomputed from the updated options, so a selected text-requiring option with blank
            // text leaves the question unanswered.
            _targetEvalQuestion.UpdateIsAnswered();

            // Raised when either the answered flag or the need for a text field changed, for
            // example selecting an option that requires text.
            if (_targetEvalQuestion.DoRequireTextResponse != _originalDoRequireTextResponseState || _targetEvalQuestion.IsAnswered != _originalIsAnswerState) //something has change
            {
                //notify we might need to update textfield ui
                //good occasion to notify that answered status has changed too and let event listener decides how to respond to it
                if (QuestionStateChanged != null)
                {
                    QuestionStateChanged.Invoke(_targetEvalQuestion, new QuestionStateChangedEventArgs(_targetEvalQuestion.EvaluationQuestionID));
                }
            }

            // Unlike the matrix and text updates, this recount runs on every call.
            CalculateAndAndUpdateUnansweredQuestionCount();
        }

        /// <summary>
        /// Sets or clears the single selected item in one matrix row, identified by its Y ID. A
        /// null item ID clears the row. The row must exist, since First throws otherwise.
        /// </summary>
        public void UpdateMatrixBasedAnswer(int aEvalQuestionID, int aEvalMatrixItemYID, int? aEvalMatrixItemID)
        {
            var _targetEvalQuestion = EvaluationQuestionList.Where(x => x.BaseQuestionModel.EvaluationQuestionID == aEvalQuestionID).FirstOrDefault();

            //get old response
            var _oldQuestionIsAnsweredValue = _targetEvalQuestion.IsAnswered;

            //get row target matrix item row
            var _targetMatrixItemRow = _targetEvalQuestion.MatrixItemRowList.Where(x => x.BaseMatrixItemY.EvalQuestionMatrixItemYID == aEvalMatrixItemYID).First();

            // Item IDs of this row only, used to find the response that belongs to this row.
            var _getMatrixItemRowMatrixItemIDList = _targetMatrixItemRow.QuestionMatrixItemList.Select(x => x.BaseMatrixItem.EvalQuestionMatrixItemID).ToList();

            // A row holds at most one response. It is found by matching the response's matrix item
            // against the row's item IDs within this question.
            var _oldEvalResponse = ResponseList.Where(x => x.EvaluationQuestionID == aEvalQuestionID && _getMatrixItemRowMatrixItemIDList.Contains(x.EvalQuestionMatrixItemID.Value)).FirstOrDefault();

            // A value means a new or changed selection. The row's existing response is reused if
            // present, otherwise a new one is added to ResponseList.
            if (aEvalMatrixItemID != null) //if new selection not clear selection
            {
                if (_oldEvalResponse == null)
                {
                    _oldEvalResponse = new MelviTec.BusinessModel.EvaluationResponse();

                    ResponseList.Add(_oldEvalResponse);
                }

                _oldEvalResponse.EvaluationQuestionID = _targetEvalQuestion.BaseQuestionModel.EvaluationQuestionID;
                _oldEvalResponse.UserID = UserID;
                _oldEvalResponse.AnsweredDate = DateTime.UtcNow;
                // Matrix responses carry no answer option and no text; the chosen cell is stored
                // in EvalQuestionMatrixItemID.
                _oldEvalResponse.EvaluationAnswerOptionID = null;
                _oldEvalResponse.EvalQuestionMatrixItemID = aEvalMatrixItemID.Value;
                _oldEvalResponse.UserTextResponse = "";

                _oldEvalResponse.Save();
            }
            else //user want to clear selection
            {
                // Clearing a row that has no response does nothing.
                if (_oldEvalResponse != null) //ensure old response exist
                {
                    ResponseList.Remove(_oldEvalResponse);
                    _oldEvalResponse.Delete();
                }
            }

            //matrix item map
            foreach(var _matrixItemInRow in _targetMatrixItemRow.QuestionMatrixItemList)
            {
                // Leaves exactly one item selected in the row, or none when clearing.
                if (aEvalMatrixItemID != null && aEvalMatrixItemID.Value == _matrixItemInRow.BaseMatrixItem.EvalQuestionMatrixItemID)
                {
                    _matrixItemInRow.IsSelected = true;
                }
                else
                {
                    _matrixItemInRow.IsSelected = false;
                }
            }

            // Row state is set before UpdateIsAnswered, which reads every row's IsAnswered flag.
            _targetMatrixItemRow.IsAnswered = _targetMatrixItemRow.QuestionMatrixItemList.Where(x => x.IsSelected).Any();

            _targetEvalQuestion.UpdateIsAnswered();

            // The event and the recount run only when the question's answered state flips, for
            // example when the last empty row gets a selection.
            if (_targetEvalQuestion.IsAnswered != _oldQuestionIsAnsweredValue)
            {
                //if ans has changed tell view to update the question status where necessary
                if (QuestionStateChanged != null)
                {
                    QuestionStateChanged.Invoke(_targetEvalQuestion, new QuestionStateChangedEventArgs(_targetEvalQuestion.EvaluationQuestionID));
                }

                CalculateAndAndUpdateUnansweredQuestionCount();
            }
        }

        /// <summary>
        /// Stores a text, integer or date answer as a single response per question, creating it on
        /// first use.
        /// </summary>
        public void UpdateTextBasedAnswer(int aEvalQuestionID, string aTextResponse)
        {
            var _targetEvalQuestion = EvaluationQuestionList.Where(x => x.BaseQuestionModel.EvaluationQuestionID == aEvalQuestionID).FirstOrDefault();

            //get old response
            var _oldQuestionIsAnsweredValue = _targetEvalQuestion.IsAnswered;

            // The question's first response is reused, so repeated edits overwrite one record
            // instead of adding new ones.
            var _oldEvalResponse = ResponseList.Where(x => x.EvaluationQuestionID == aEvalQuestionID).FirstOrDefault();

            if (_oldEvalResponse == null)
            {
                _oldEvalResponse = new MelviTec.BusinessModel.EvaluationResponse();

                ResponseList.Add(_oldEvalResponse);
            }

            _oldEvalResponse.EvaluationQuestionID = _targetEvalQuestion.BaseQuestionModel.EvaluationQuestionID;
            _oldEvalResponse.UserID = UserID;
            _oldEvalResponse.AnsweredDate = DateTime.UtcNow;
            _oldEvalResponse.EvaluationAnswerOptionID = null;
            // Empty or blank text is still saved rather than deleted. Such a question then counts
            // as unanswered through UpdateIsAnswered.
            _oldEvalResponse.UserTextResponse = aTextResponse;

            _oldEvalResponse.Save();

            // The view object is updated after Save, and UpdateIsAnswered then judges it with
            // IsNullOrWhiteSpace.
            _targetEvalQuestion.TextResponse = aTextResponse;
            _targetEvalQuestion.UpdateIsAnswered();

            if (_targetEvalQuestion.IsAnswered != _oldQuestionIsAnsweredValue)
            {
                //if ans has changed tell view to update the question status where necessary
                if (QuestionStateChanged != null)
                {
                    QuestionStateChanged.Invoke(_targetEvalQuestion, new QuestionStateChangedEventArgs(_targetEvalQuestion.EvaluationQuestionID));
                }

                CalculateAndAndUpdateUnansweredQuestionCount();
            }
        }

        #region Evaluation Submission

        /// <summary>
        /// Checks are applied in order: required questions, then event kiosk mode for offline
        /// submission, then connectivity, then online submission. Each failed check shows an alert
        /// and stops.
        /// </summary>
        public void HandleEvaluationSubmit()
        {
            //validate required question field first
            List<EvaluationQuestion> _allEvaluationQuestionList = null;

            // The exam is checked first, so an instance holding both submits its questions as an
            // exam evaluation.
            if (UserExam != null)
            {
                _allEvaluationQuestionList = EvaluationQuestion.GetEvaluationQuestionsByExamID(UserExam.ExamID);
            }
            else if (UserLearningActivity != null)
            {
                _allEvaluationQuestionList = EvaluationQuestion.GetEvaluationQuestionsByLearningActivityID(UserLearningActivity.LearningActivityID);
            }

            //get answered evaluation question ID list
            List<int> _answeredQuestionIDList = GetAnsweredQuestionIDList();

            //get unanswered required evaluation question
            List<EvaluationQuestion> _unansweredMandatoryQuestionList = _allEvaluationQuestionList.Where(x => x.IsRequired && !_answeredQuestionIDList.Contains(x.EvaluationQuestionID) && !x.IsInstructionOnly).ToList();

            // Questions are reloaded from the store, but answered state comes from the in-memory
            // EvalQuestion objects. Required, non-instruction questions without IsAnswered block
            // submission.
            if (_unansweredMandatoryQuestionList.Count > 0)
            {
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.IncompleteEvaluation, LanguageManager.LocalizedInstruction.AnswerAllQuestionBeforeSubmitEvaluation, LanguageManager.LocalizedButton.OK);
                return;
            }

            // In an online learning kiosk running in event kiosk mode, submission is offline and
            // no connection is needed.
            if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk && AppSettings.IsEventKioskMode)
            {
                SubmitEvaluationOffline();
                return;
            }

            // Uses the connectivity plugin's current state; no request is attempted when it
            // reports offline.
            if (!CrossConnectivity.Current.IsConnected)
            {
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.NoConnection, LanguageManager.LocalizedInstruction.PleaseConnectInternetToSubmitEvaluation, LanguageManager.LocalizedButton.OK);
                return;
            }

            SubmitEvaluationOnline();
        }

        /// <summary>
        /// IDs of every view question with IsAnswered set, in EvaluationQuestionList order.
        /// </summary>
        public List<int> GetAnsweredQuestionIDList()
        {
            List<int> _answeredEvalQuestionIDList = new List<int>();

            foreach (EvalQuestion _evalQuestion in EvaluationQuestionList)
            {
                if (_evalQuestion.IsAnswered)
                {
                    _answeredEvalQuestionIDList.Add(_evalQuestion.EvaluationQuestionID);
                }
            }

            return _answeredEvalQuestionIDList;
        }

        /// <summary>
        /// Works out whether a question is answered from ResponseList alone, without the view
        /// objects. A matrix question needs a response in each of its rows. Any other question
        /// needs at least one response, and every response that is not a plain option choice must
        /// have non-empty text.
        /// </summary>
        public bool CalculateIsQuestionAnswered(EvaluationQuestion aTargetQuestion)
        {
            bool _isAnswered = true;

            var _evalQuestionResponseList = ResponseList.Where(x => x.EvaluationQuestionID == aTargetQuestion.EvaluationQuestionID).ToList();

            if (aTargetQuestion.IsMatrix)
            {
                // Maps each matrix item to its row across all questions; each
                // EvalQuestionMatrixItemID must be unique, or ToDictionary throws.
                var _matrixItemIDToMatrixItemYIDMap = EvalMatrixItemList.ToDictionary(x => x.EvalQuestionMatrixItemID, x => x.EvalQuestionMatrixItemYID);

                // Turns each of the question's responses into the row it answers.
                List<int> _answeredOptionIDList = _evalQuestionResponseList
                                                    .Select(x => _matrixItemIDToMatrixItemYIDMap[x.EvalQuestionMatrixItemID.Value])
                                                    .ToList();

                // Any row of this question with no response leaves the question unanswered. With
                // rows {A, B} and a response only in A, the result is false.
                bool _isUnansweredExist = EvalMatrixItemYList.Where(x => x.EvaluationQuestionID == aTargetQuestion.EvaluationQuestionID && !_answeredOptionIDList.Contains(x.EvalQuestionMatrixItemYID))
                                                            .Any();

                if (_isUnansweredExist)
                {
                    _isAnswered = false;
                }
            }
            else
            {
                if (_evalQuestionResponseList.Count > 0)
                {
                    foreach(var _evalResponse in _evalQuestionResponseList)
                    {
                        // An option response whose option needs no text is enough on its own and
                        // is skipped.
                        if(_evalResponse.EvaluationAnswerOptionID != null)
                        {
                            if (!TextEvalAnswerOptionIDList.Contains(_evalResponse.EvaluationAnswerOptionID.Value)) //ignore answer option that require text
                            {
                                continue;
                            }
                        }

                        // Text-requiring option responses and text-type responses without an
                        // option must carry text. One empty one makes the question unanswered.
                        if (string.IsNullOrEmpty(_evalResponse.UserTextResponse))
                        {
                            _isAnswered = false;
                            break;
                        }
                    }
                }
                else //no response
                {
                    // No response at all is unanswered for every non-matrix type.
                    _isAnswered = false;
                }
            }

            return _isAnswered;
        }

        /// <summary>
        /// Looks the question up in the raw EvalQuestionList and defers to the overload above.
        /// </summary>
        public bool CalculateIsQuestionAnswered(int aTargetEvalQuestionID)
        {
            var _targetQuestion = EvalQuestionList.Where(x => x.EvaluationQuestionID == aTargetEvalQuestionID).FirstOrDefault();

            return CalculateIsQuestionAnswered(_targetQuestion);
        }

        /// <summary>
        /// Marks the learning activity's evaluation completed for a later sync, completes the
        /// activity if it is now eligible, closes the screen and confirms. Exam evaluations are
        /// rejected with an exception.
        /// </summary>
        void SubmitEvaluationOffline()
        {
            if (UserLearningActivity != null)
            {
                UserLearningActivity.IsEvaluationCompleted = true;
                UserLearningActivity.DoSync = true;
                UserLearningActivity.Save();
                // Flags the activity for sync by its ID after the record is saved with DoSync set.
                ThreadSafeSyncMarker.UserActivity.SetRequireSync(UserLearningActivity.UserLearningActivityID);

                //get whether activity is complete??
                bool _isAllRequiredStillSatisfied = UserLearningActivity.CheckActivityCompletionEligibility();

                // Completion eligibility is checked after the evaluation flag is saved, and the
                // activity is completed only if that check passes.
                if (_isAllRequiredStillSatisfied)
                {
                    UserLearningActivity.CompleteActivity();
                }

                //dismiss current view
                NavigationUtility.DismissCurrentController(true, null);

                // The confirmation is shown after the current screen is dismissed.
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.EvaluationSubmitted, LanguageManager.LocalizedInstruction.ResponseSuccessfullyRecorded, LanguageManager.LocalizedButton.OK);
            }
            else
            {
                throw new Exception("No User Learning Activity detected on evaluation submission");
            }
        }

        /// <summary>
        /// Shows a progress dialog, then submits on a background task without waiting for it, so
        /// this method returns before the submission finishes.
        /// </summary>
        void SubmitEvaluationOnline()
        {
            bool _isSuccessful = true;

            DialogUtility.ShowProgressDialog("", LanguageManager.LocalizedWord.SubmittingEvaluation);
            
            if (UserExam != null)
            {
                // The exam path submits the stored responses, then syncs. The progress dialog is
                // dismissed on both outcomes, followed by closing the screen on success or showing
                // a failure alert.
                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        //set relevant object to submitted state
                        List<EvaluationResponse> _responseList = EvaluationResponse.GetUserExamEvaluationResponses(UserExam);
                        // The responses are reloaded from the store rather than taken from
                        // ResponseList.
                        Exam _associatedExam = Exam.GetExamByExamID(UserExam.ExamID);
                        User _associatedUser = MelviTec.BusinessModel.User.GetUserByUserID(UserExam.UserID);

                        // The second argument is null because this path submits for an exam, not a
                        // learning activity.
                        await WebserviceHelper.SubmitEvaluationResponse(UserExam, null, _responseList);

                        //make sure results of answer is on server BEFORE we sync... otherwise, we might not be able to determine that evaluation is complete
                        //after evaluation submission we have to sync so that the latest eval result reflect to app UI
                        await SyncManager.PerformPostEvalSubmissionSync(_associatedExam, _associatedUser);
                    }
                    catch (Exception e)
                    {
                        // Any exception from loading, submitting or syncing ends here. It is
                        // logged and turns the outcome into the failure alert.
                        _isSuccessful = false;
                        AppLogger.Debug(e.ToString());
                    }

                    DialogUtility.DismissProgressDialog();

                    if (_isSuccessful)
                    {
                        NavigationUtility.DismissCurrentController(true, null);
                    }
                    else
                    {
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.SubmissionFailure, LanguageManager.LocalizedInstruction.CannotSubmitEvaluation, LanguageManager.LocalizedButton.OK);
                    }
                });
            }
            else if (UserLearningActivity != null)
            {
                // The learning activity path hands the whole submission to
                // ActivityHelper.SubmitEvaluationOnline.
                Task.Run(async() => 
                {
                    await ActivityHelper.SubmitEvaluationOnline(UserLearningActivity);
                });
            }
        }

        #endregion

        #region Child Model Classes

        /// <summary>
        /// View wrapper for one question. Radio and checkbox questions use AnswerOptionList, matrix
        /// questions use MatrixItemRowList, and text, integer and date questions use TextResponse.
        /// IsAnswered is set at load and recomputed by UpdateIsAnswered.
        /// </summary>
        public class EvalQuestion
        {
            public List<EvalAnswerOption> AnswerOptionList { get; set; }
            public List<EvalQuestionMatrixItemRow> MatrixItemRowList { get; set; }
            public EvaluationQuestion BaseQuestionModel { get; set; }
            public string TextResponse { get; set; }
            public bool IsAnswered { get; set; }
            public string QuestionHeaderText { get; set; }

            public int EvaluationQuestionID
            {
                get
                {
                    return BaseQuestionModel.EvaluationQuestionID;
                }
            }

            public string QuestionText
            {
                get
                {
                    return BaseQuestionModel.QuestionTitle;
                }
            }

            /// <summary>
            /// True when some selected option needs typed text. The view uses this to decide
            /// whether to show a text field.
            /// </summary>
            public bool DoRequireTextResponse
            {
                get
                {
                    return AnswerOptionList.Where(x => x.IsSelected && x.RequiresTextResponse).Any();
                }
            }

            /// <summary>
            /// Recomputes IsAnswered from the view state already set by the caller: option
            /// selection and text, TextResponse, or each row's IsAnswered flag. It throws for any
            /// other question type.
            /// </summary>
            public void UpdateIsAnswered()
            {
                //same logic can't be shared because evaluation is modelled differently for text vs answer options
                if (BaseQuestionModel.IsRadio || BaseQuestionModel.IsCheckbox)
                {
                    // With options A (no text needed) and B (needs text, blank) both selected, the
                    // first flag is true and the second is also true, so the question is
                    // unanswered until B's text is filled in.
                    bool _containSelectedAnswerOption = AnswerOptionList.Where(x => x.IsSelected && (!x.RequiresTextResponse || !string.IsNullOrWhiteSpace(x.TextResponse))).Any();

                    bool _containUnansweredAnswerOption = AnswerOptionList.Where(x => x.IsSelected && x.RequiresTextResponse && string.IsNullOrWhiteSpace(x.TextResponse)).Any();

                    IsAnswered = _containSelectedAnswerOption && !_containUnansweredAnswerOption;
                }
                else if (BaseQuestionModel.IsText || BaseQuestionModel.IsInteger || BaseQuestionModel.IsDate)
                {
                    // Whitespace-only text counts as no answer.
                    IsAnswered = !string.IsNullOrWhiteSpace(TextResponse);
                }
                else if (BaseQuestionModel.IsMatrix)
                {
                    // A matrix with no rows has no unanswered row and is therefore answered.
                    var _containUnansweredMatrixItemRow = MatrixItemRowList.Where(x => !x.IsAnswered).Any();

                    IsAnswered = !_containUnansweredMatrixItemRow;
                }
                else
                {
                    throw new Exception("Unhandled evaluation question type");
                }
            }

            /// <summary>
            /// Both lists start empty, so question types that fill neither can still be read
            /// without null checks.
            /// </summary>
            public EvalQuestion(EvaluationQuestion baseModel)
            {
                BaseQuestionModel = baseModel;
                AnswerOptionList = new List<EvalAnswerOption>();
                MatrixItemRowList = new List<EvalQuestionMatrixItemRow>();
            }
        }

        /// <summary>
        /// View wrapper for one answer option. IsSelected and TextResponse hold the user's current
        /// choice; the other properties read through to the business option.
        /// </summary>
        public class EvalAnswerOption
        {
            public EvalQuestion ParentQuestion { get; set; }
            public EvaluationAnswerOption BaseAnswerOptionModel { get; set; }
            public bool IsSelected { get; set; }
            public string TextResponse { get; set; }

            public bool RequiresTextResponse
            {
                get
                {
                    return BaseAnswerOptionModel.DoRequireUserTextResponse;
                }
            }

            public int EvaluationAnswerOptionID
            {
                get
                {
                    return BaseAnswerOptionModel.EvaluationAnswerOptionID;
                }
            }

            public string AnswerOptionText
            {
                get
                {
                    return BaseAnswerOptionModel.AnswerOptionText;
                }
            }

            public EvalAnswerOption(EvalQuestion parent, EvaluationAnswerOption baseModel)
            {
                ParentQuestion = parent;
                BaseAnswerOptionModel = baseModel;
            }
        }

        /// <summary>
        /// One matrix row (Y) of a question, holding that row's items ordered by column Sequence.
        /// IsAnswered is true when one of them is selected.
        /// </summary>
        public class EvalQuestionMatrixItemRow
        {
            public EvalQuestion ParentQuestion { get; set; }
            public EvalQuestionMatrixItemY BaseMatrixItemY { get; set; }
            public List<EvalQuestionMatrixItem> QuestionMatrixItemList { get; set; }
            public bool IsAnswered { get; set; }

            public EvalQuestionMatrixItemRow(EvalQuestion parent, EvalQuestionMatrixItemY baseMatrixItemY)
            {
                ParentQuestion = parent;
                BaseMatrixItemY = baseMatrixItemY;

                QuestionMatrixItemList = new List<EvalQuestionMatrixItem>();
            }
        }

        /// <summary>
        /// One cell of a matrix row, pairing the business matrix item with its column (X) so the
        /// view can show the column and track selection.
        /// </summary>
        public class EvalQuestionMatrixItem
        {
            public EvalQuestionMatrixItemRow ParentMatrixItemRow { get; set; }
            public MelviTec.BusinessModel.EvalQuestionMatrixItem BaseMatrixItem { get; set; }
            public EvalQuestionMatrixItemX BaseMatrixItemX { get; set; }
            public bool IsSelected { get; set; }

            public EvalQuestionMatrixItem(EvalQuestionMatrixItemRow parent, MelviTec.BusinessModel.EvalQuestionMatrixItem baseMatrixItem, EvalQuestionMatrixItemX baseMatrixItemX)
            {
                ParentMatrixItemRow = parent;
                BaseMatrixItem = baseMatrixItem;
                BaseMatrixItemX = baseMatrixItemX;
            }
        }

        #endregion
    }
}
