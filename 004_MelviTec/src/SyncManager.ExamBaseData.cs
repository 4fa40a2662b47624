/*
 * Merges an exam's downloaded base data, given as one JSON document, into the local tables in a
 * fixed order: question series, questions, the exam's question links, answer options, images and
 * question-image links. Each section loads the local rows and matches each remote entry to a local
 * row by MainSystemID, creating the row when it is absent. It then updates that row and saves the
 * whole list. Later sections turn remote IDs into local ones through dictionaries built from rows
 * saved earlier, so the sections cannot be reordered freely. Series work runs under one table
 * mutex and the rest under another, and only exam-question and question-image links that vanished
 * remotely are deleted.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;
using MelviTec.BusinessModel;

namespace MelviTec
{
    public static partial class SyncManager
    {
        /// <summary>
        /// Returns false when the JSON cannot be parsed or when a series, question or answer option
        /// rejects its remote data, and true once every section finishes; nothing here undoes saves
        /// already made by earlier sections.
        /// </summary>
        public static bool ProcessDownloadedExamBaseData(String aExamDataJsonString, Exam aTargetExam)
        {
            // Read before parsing so it can be passed to each question's update together with the
            // series map.
            var categoryMainSystemIdMap = MelviTec.BusinessModel.Category.GetMainSystemIDToCategoryIDMap();
            JObject _examRootJsonObject;
            // Nothing is locked yet, so returning here leaves no mutex held.
            if (!Utility.TryParseJson("ProcessDownloadedExamBaseData", aExamDataJsonString, out _examRootJsonObject))
            {
                return false;
            }

            // Process QuestionSeries Data
            AcquireTableMutex(TableSyncType.QuestionSeriesAndDocument).Wait();
            // A null result is treated as no local series, so every remote series becomes a new
            // row.
            var _localQuestionSeriesList = MelviTec.BusinessModel.QuestionSeries.GetAllQuestionSeriess();
            if (_localQuestionSeriesList == null)
            {
                _localQuestionSeriesList = new List<QuestionSeries>();
            }
            // The root must hold an array under this key; each entry's QuestionSeriesID is
            // compared with the local MainSystemID.
            var _remoteQuestionSeriesList = (JArray)_examRootJsonObject["QuestionSeriesList"];
            foreach (JObject _remoteQuestionSeries in _remoteQuestionSeriesList)
            {
                var _remoteSeriesID = _remoteQuestionSeries.Value<Int32>("QuestionSeriesID");
                // A linear scan for each remote entry, so matching costs local count times remote
                // count.
                var _existingSeries = _localQuestionSeriesList.Where(x => x.MainSystemID == _remoteSeriesID).FirstOrDefault();
                if (_existingSeries == null)
                {
                    _existingSeries = new QuestionSeries { MainSystemID = _remoteSeriesID };
                    _localQuestionSeriesList.Add(_existingSeries);
                }
                if (_existingSeries.UpdateDataFromJSONString(_remoteQuestionSeries.ToString()) == false)
                {
                    // This exit lies before the try block, so the series mutex must be released by
                    // hand; nothing from this section has been saved yet.
                    ReleaseTableMutex(TableSyncType.QuestionSeriesAndDocument);
                    return false;
                }
            }
            // Local series that have no remote counterpart are saved unchanged and never deleted.
            QuestionSeries.SaveAll(_localQuestionSeriesList);
            ReleaseTableMutex(TableSyncType.QuestionSeriesAndDocument);

            // This lock covers every remaining step through the question-image deletes, and it is
            // released on every exit from that point on.
            AcquireTableMutex(TableSyncType.QuestionAnswerAndMultimedia).Wait();
            try
            {
            // Built after SaveAll, so it reads QuestionSeriesID as it stands after saving;
            // ToDictionary throws if two local series share a MainSystemID.
            var _seriesMainSystemIDToSeriesIDMap = _localQuestionSeriesList.ToDictionary(x => x.MainSystemID, x => x.QuestionSeriesID);

            // Process Question Data
            var _localQuestionList = MelviTec.BusinessModel.Question.GetAllQuestions();
            if (_localQuestionList == null)
            {
                _localQuestionList = new List<Question>();
            }
            var _remoteQuestionList = (JArray)_examRootJsonObject["QuestionList"];
            foreach (JObject _remoteQuestion in _remoteQuestionList)
            {
                // Example: a remote QuestionID of 42 selects the local question whose MainSystemID
                // is 42, or a new question when none exists.
                var _existingQuestion = _localQuestionList.Where(x => x.MainSystemID == _remoteQuestion.Value<Int32>("QuestionID")).FirstOrDefault();
                if (_existingQuestion == null)
                {
                    _existingQuestion = new Question();
                    _existingQuestion.MainSystemID = _remoteQuestion.Value<Int32>("QuestionID");
                    _localQuestionList.Add(_existingQuestion);
                }
                // Receives the category map and the series map, both keyed by remote ID and
                // yielding local IDs.
                if (_existingQuestion.UpdateDataFromJSONString(_remoteQuestion.ToString(), categoryMainSystemIdMap, _seriesMainSystemIDToSeriesIDMap) == false)
                {
                    // Questions already updated in this loop are not saved, because SaveAll runs
                    // only after the loop.
                    return false;
                }
            }
            Question.SaveAll(_localQuestionList);
            // Every later section translates remote QuestionIDs through this map.
            var _questionMainSystemIDToQuestionIDMap = _localQuestionList.Select(x => new { MainSystemID = x.MainSystemID, QuestionID = x.QuestionID }).ToDictionary(y => y.MainSystemID, y => y.QuestionID);

            // Process ExamQuestionMap Data
            var _localExamQuestionList = MelviTec.BusinessModel.ExamQuestion.GetExamQuestionsByExamID(aTargetExam.ExamID);
            if (_localExamQuestionList == null)
            {
                _localExamQuestionList = new List<ExamQuestion>();
            }
            var _remoteExamQuestionMap = (JArray)_examRootJsonObject["ExamQuestionMap"];
            foreach (JObject _remoteExamQuestion in _remoteExamQuestionMap)
            {
                var _existingExamQuestion = _localExamQuestionList.Where(x => x.MainSystemID == _remoteExamQuestion.Value<Int32>("ExamQuestionMapID")).FirstOrDefault();
                if (_existingExamQuestion == null)
                {
                    _existingExamQuestion = new ExamQuestion();
                    _existingExamQuestion.MainSystemID = _remoteExamQuestion.Value<Int32>("ExamQuestionMapID");
                    _localExamQuestionList.Add(_existingExamQuestion);
                }
                var _remoteQuestionID = _remoteExamQuestion.Value<Int32>("QuestionID");
                // These fields are set straight from the JSON, and ExamID always comes from the
                // target exam rather than from the data.
                _existingExamQuestion.ExamID = aTargetExam.ExamID;
                _existingExamQuestion.IsEnabled = _remoteExamQuestion.Value<Boolean>("IsEnabled");
                // Throws KeyNotFoundException when the linked remote question is neither in
                // QuestionList nor already stored locally.
                _existingExamQuestion.QuestionID = _questionMainSystemIDToQuestionIDMap[_remoteQuestionID];
            }
            ExamQuestion.SaveAll(_localExamQuestionList);

            var _remoteExamQuestionIDList = _remoteExamQuestionMap.Select(x => (Int32)x["ExamQuestionMapID"]).ToList();
            // Example: local links with MainSystemIDs 5, 7 and 9 against remote IDs 5 and 9 select
            // only link 7's ExamQuestionID; links added above always appear in the remote list, so
            // they are never selected.
            var _deletedLocalExamQuestionIDList = _localExamQuestionList.Where(x => !(_remoteExamQuestionIDList.Contains(x.MainSystemID))).Select(x => x.ExamQuestionID).ToList();
            if (_deletedLocalExamQuestionIDList.Count > 0)
            {
                // The integer IDs are joined with commas, e.g. IN(12,15); the statement is skipped
                // when nothing is to be deleted.
                SQL.ExecuteNonQuery(String.Format("DELETE FROM tblExamQuestion WHERE pkExamQuestionID IN({0})", string.Join(",", _deletedLocalExamQuestionIDList)));
            }

            // Process AnswerOption Data
            var _localAnswerOptionList = MelviTec.BusinessModel.AnswerOption.GetAllAnswerOptions();
            if (_localAnswerOptionList == null)
            {
                _localAnswerOptionList = new List<AnswerOption>();
            }
            var _remoteAnswerOptionList = (JArray)_examRootJsonObject["AnswerOptionList"];
            foreach (JObject _remoteAnswerOption in _remoteAnswerOptionList)
            {
                var _existingAnswerOption = _localAnswerOptionList.Where(x => x.MainSystemID == _remoteAnswerOption.Value<Int32>("AnswerOptionID")).FirstOrDefault();
                if (_existingAnswerOption == null)
                {
                    _existingAnswerOption = new AnswerOption();
                    _existingAnswerOption.MainSystemID = _remoteAnswerOption.Value<Int32>("AnswerOptionID");
                    _localAnswerOptionList.Add(_existingAnswerOption);
                }
                // Receives only the question map to translate the option's remote question
                // reference.
                if (_existingAnswerOption.UpdateDataFromJSONString(_remoteAnswerOption.ToString(), _questionMainSystemIDToQuestionIDMap) == false)
                {
                    return false;
                }
            }
            AnswerOption.SaveAll(_localAnswerOptionList);

            // Process Image Data
            var _localImageList = MelviTec.BusinessModel.Image.GetAllImages();
            if (_localImageList == null)
            {
                _localImageList = new List<Image>();
            }
            var _remoteImageMap = (JArray)_examRootJsonObject["QuestionImageMap"];
            // Add missing Images
            foreach (JObject _remoteImage in _remoteImageMap)
            {
                // Existing images are left untouched, because only missing ImageIDs lead to new
                // rows.
                var _existingImage = _localImageList.Where(x => x.MainSystemID == _remoteImage.Value<Int32>("ImageID")).FirstOrDefault();
                if (_existingImage == null)
                {
                    // A new image gets empty strings for its first three values and the remote
                    // ImageID as its last.
                    _existingImage = new Image("", "", "", _remoteImage.Value<Int32>("ImageID"));
                    _localImageList.Add(_existingImage);
                }
            }
            // Saved before the ImageID map below is built from this same list.
            Image.SaveAll(_localImageList);
            // Process QuestionImageMap Data
            var _localQuestionImageMap = MelviTec.BusinessModel.QuestionImage.GetQuestionImagesBySQL(String.Format("SELECT tblQuestionImage.* FROM tblQuestionImage INNER JOIN tblQuestion ON tblQuestionImage.fkQuestionID = tblQuestion.pkQuestionID INNER JOIN tblExamQuestion ON tblQuestion.pkQuestionID = tblExamQuestion.fkQuestionID WHERE tblExamQuestion.fkExamID={0}", aTargetExam.ExamID));
            if (_localQuestionImageMap == null)
            {
                _localQuestionImageMap = new List<QuestionImage>();
            }

            // Keyed by image MainSystemID; ToDictionary throws on duplicate keys.
            var _imageMainSystemIDToImageID = _localImageList.ToDictionary(y => y.MainSystemID, y => y.ImageID);

            foreach (JObject _remoteImage in _remoteImageMap)
            {
                // The same QuestionImageMap array is walked a second time, now matched by
                // QuestionImageMapID for the link rows.
                var _existingImage = _localQuestionImageMap.Where(x => x.MainSystemID == _remoteImage.Value<Int32>("QuestionImageMapID")).FirstOrDefault();
                if (_existingImage == null)
                {
                    _existingImage = new QuestionImage();
                    _existingImage.MainSystemID = _remoteImage.Value<Int32>("QuestionImageMapID");
                    _localQuestionImageMap.Add(_existingImage);
                }
                // Receives the question and image maps to translate the link's remote IDs into
                // local ones.
                _existingImage.UpdateDataFromJSONString(_remoteImage.ToString(), _questionMainSystemIDToQuestionIDMap, _imageMainSystemIDToImageID);
            }
            QuestionImage.SaveAll(_localQuestionImageMap);
            var _remoteQuestionImageIDList = _remoteImageMap.Select(x => (Int32)x["QuestionImageMapID"]).ToList();
            // Uses the same selection rule as for exam-question links, applied to
            // QuestionImageMapID.
            var _deletedLocalQuestionImageIDList = _localQuestionImageMap.Where(x => !(_remoteQuestionImageIDList.Contains(x.MainSystemID))).Select(x => x.QuestionImageID).ToList();
            if (_deletedLocalQuestionImageIDList.Count > 0)
            {
                SQL.ExecuteNonQuery(String.Format("DELETE FROM tblQuestionImage WHERE pkQuestionImageID IN({0})", string.Join(",", _deletedLocalQuestionImageIDList)));
            }
            // The finally block still releases the mutex after this return.
            return true;
            }
            finally
            {
                ReleaseTableMutex(TableSyncType.QuestionAnswerAndMultimedia);
            }
        }
    }
}
