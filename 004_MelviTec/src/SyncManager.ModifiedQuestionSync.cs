/*
 * Brings locally stored exam questions and their related data up to date with the server. It
 * sends, for each downloaded exam, the newest question modification date and the local
 * exam-question mapping IDs, then applies the server's JSON reply. If the reply names an asset
 * package, that zip is downloaded and extracted into the asset folder first. Updates then run in
 * two phases, each holding its own table mutex: question series with their documents, then
 * questions, exam mappings, answer options, images, question-image links, videos and audios. Most
 * records are matched by MainSystemID, so each entry either updates a local row or creates a new
 * one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelviTec.BusinessModel;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using static MelviTec.WebserviceHelper;
namespace MelviTec
{
	public static partial class SyncManager
	{
		private static async Task<bool> SyncModifiedQuestions()
		{
			// The whole body runs as a lambda passed to WrapSyncTryCatch together with this
			// method's name, and its bool result is what this method returns.
			return await WrapSyncTryCatch(nameof(SyncModifiedQuestions), async () => {
				AppLogger.Debug("Syncing modified questions", nameof(SyncModifiedQuestions));
				// Each row pairs a downloaded exam's MainSystemID with the latest LastModifiedDate
				// among its questions. For example, a downloaded exam with MainSystemID 12 whose
				// questions were last modified on d1 and d2, where d2 is later, yields Key "12"
				// and Value d2.
				List<WebserviceModel.CustomKeyValuePair> _latestModifiedDateGroupList = Repository.Instance.Query<WebserviceModel.CustomKeyValuePair>("SELECT tblExam.MainSystemID AS Key, MAX(tblQuestion.LastModifiedDate) AS Value FROM tblQuestion INNER JOIN tblExamQuestion ON tblQuestion.pkQuestionID = tblExamQuestion.fkQuestionID INNER JOIN tblExam ON tblExamQuestion.fkExamID = tblExam.pkExamID WHERE tblExam.IsDownloaded=1 GROUP BY tblExam.MainSystemID");
				// With no downloaded exams there is nothing to compare, so the sync counts as
				// successful without calling the server.
				if(_latestModifiedDateGroupList == null || _latestModifiedDateGroupList.Count == 0)
				{
					return true;
				}
				// Every local exam-question mapping is loaded once here. It is used to build the
				// request and later to resolve removed mapping IDs at the delete step.
				List<ExamQuestion> _allLocalExamQuestionList = ExamQuestion.GetAllExamQuestions();
				Dictionary<int, int> _mainSystemIDToExamIDMap = Exam.GetMainSystemIDToExamIDMap();
				SyncModifiedQuestionPostData _postData = new SyncModifiedQuestionPostData();
				_postData.ExamDataList = new List<SyncModifiedQuestionPostData.ExamData>();
				foreach(WebserviceModel.CustomKeyValuePair _latestModifiedDateGroup in _latestModifiedDateGroupList)
				{
					// Key comes back as text from the grouped query, so it is parsed, and
					// int.Parse throws on a non-numeric value. The indexer on the next line
					// requires every downloaded exam's MainSystemID to be present in the map,
					// otherwise it throws KeyNotFoundException.
					int _examMainSystemID = int.Parse(_latestModifiedDateGroup.Key);
					int _examID = _mainSystemIDToExamIDMap[_examMainSystemID];
					SyncModifiedQuestionPostData.ExamData _examData = new SyncModifiedQuestionPostData.ExamData();
					_examData.ExamID = _examMainSystemID;
					_examData.LatestQuestionModifiedDate = _latestModifiedDateGroup.Value;
					// Lists the MainSystemIDs of all local mappings for this exam, filtered by the
					// local exam ID, so the request shows which mappings the device already holds.
					_examData.ExamQuestionMapIDs = _allLocalExamQuestionList.Where(x => x.ExamID == _examID).Select(x => x.MainSystemID).ToList();
					_postData.ExamDataList.Add(_examData);
				}
				string _serverResponse = await WebserviceHelper.SyncModifiedQuestions(_postData);
				// A null or empty reply skips every update and still reaches the final return
				// true.
				if(_serverResponse != null && _serverResponse != "")
				{
					// The category map is read before parsing and is used only when questions are
					// updated from JSON.
					Dictionary<int, int> _mainSystemIDToCategoryIDMap = BusinessModel.SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkCategoryID FROM tblCategory");
					
					//Parse json
					JObject _jsonObj;
					// An unparsable reply ends the sync with false before any file or table is
					// touched.
					if (!Utility.TryParseJson(nameof(SyncModifiedQuestions), _serverResponse, out _jsonObj))
					{
						return false;
					}
					string _assetPackageURL = _jsonObj.Value<string>("AssetPackageURL");
					// Each list key is cast straight to JArray, and later code reads Count on
					// every one of them, so the reply must contain all of these keys as arrays.
					JArray _modifiedQuestionSeriesJsonArr = (JArray)_jsonObj["ModifiedQuestionSeriesList"];
					JArray _modifiedQuestionSeriesDocJsonArr = (JArray)_jsonObj["ModifiedSeriesDocumentList"];
					JArray _modifiedQuestionJsonArr = (JArray)_jsonObj["ModifiedQuestionList"];
					JArray _modifiedExamQuestionJsonArr = (JArray)_jsonObj["ModifiedExamQuestionList"];
					JArray _modifiedAnswerOptionJsonArr = (JArray)_jsonObj["AnswerOptionList"];
					JArray _modifiedQuestionImageMapJsonArr = (JArray)_jsonObj["QuestionImageMapList"];
					JArray _modifiedImageJsonArr = (JArray)_jsonObj["ImageList"];
					JArray _modifiedVideoJsonArr = (JArray)_jsonObj["VideoList"];
					JArray _modifiedAudioJsonArr = (JArray)_jsonObj["AudioList"];
					JArray _modifiedCodingSectionGroupJsonArr = (JArray)_jsonObj["CodingSectionGroupList"];
					JArray _modifiedCodingAnswerKeyJsonArr = (JArray)_jsonObj["CodingAnswerKeyList"];
					JArray _removedQuestionMappingIDJsonArr = (JArray)_jsonObj["RemovedQuestionMappingIDList"];
					//Download and replace modified asset
					if(!string.IsNullOrEmpty(_assetPackageURL))
					{
						AppLogger.Debug("Downloading assets for modified questions", nameof(SyncModifiedQuestions));
						// The package is saved to a fixed temporary zip under the asset folder. A
						// leftover from an earlier run is deleted so the new download starts from
						// no file.
						string _tempAssetDownloadFilePath = FileUtility.GetAbsoluteFilePath(Path.Combine(AppConfig.AssetFolderRelativePath, "DownloadedFileToProcess", "ModifiedQuestionPackage.zip"));
						if (File.Exists(_tempAssetDownloadFilePath))
						{
							File.Delete(_tempAssetDownloadFilePath);
						}
						string _tempAssetDownloadFileParentFolder = Path.GetDirectoryName(_tempAssetDownloadFilePath);
						FileUtility.EnsureDirectoryExist(_tempAssetDownloadFileParentFolder);
						WebClient _webClient = new WebClient();
						// The download finishes before extraction starts, and the zip is deleted
						// only after extraction succeeds.
						_webClient.DownloadFile(_assetPackageURL, _tempAssetDownloadFilePath);
						string _assetExtractionPath = FileUtility.GetAbsoluteFilePath(AppConfig.AssetFolderRelativePath);
						await Utility.ExtractToDirectoryAsync(_tempAssetDownloadFilePath, _assetExtractionPath, true);
						File.Delete(_tempAssetDownloadFilePath);
					}

					// The first phase runs under the series-and-document mutex. The finally block
					// releases it even when an exception leaves the phase early.
					await AcquireTableMutex(TableSyncType.QuestionSeriesAndDocument, nameof(SyncModifiedQuestions));
					try
					{
					//Update question series and document
					List<QuestionSeries> _localQuestionSeriesList = QuestionSeries.GetAllQuestionSeriess();
					// When the reply has no modified series, this whole block is skipped,
					// including the document deletion below.
					if (_modifiedQuestionSeriesJsonArr.Count > 0)
					{
						foreach (JObject _modifiedQuestionSeriesJsonObj in _modifiedQuestionSeriesJsonArr)
						{
							int _remoteSeriesID = _modifiedQuestionSeriesJsonObj["QuestionSeriesID"].Value<int>();
							// Matches by MainSystemID. An unknown ID gets a new QuestionSeries
							// that is added to the list, so SaveAll writes it together with the
							// existing ones.
							QuestionSeries _localQuestionSeries = _localQuestionSeriesList.Where(x => x.MainSystemID == _remoteSeriesID).FirstOrDefault();
							if (_localQuestionSeries == null)
							{
								_localQuestionSeries = new QuestionSeries();
								_localQuestionSeriesList.Add(_localQuestionSeries);
							}
							_localQuestionSeries.UpdateDataFromJSONString(_modifiedQuestionSeriesJsonObj);
						}
						QuestionSeries.SaveAll(_localQuestionSeriesList);


						// The map is built from every local series, including ones created in the
						// loop above. ToDictionary throws if two series share a MainSystemID.
						Dictionary<int, int> _mainSystemIDToQuestionSeriesIDMap = _localQuestionSeriesList.ToDictionary(x => x.MainSystemID, x => x.QuestionSeriesID);

						//Update QuestionSeriesDocument QuestionSeriesID mapping by MainSystemID
						List<int> _questionSeriesIDList = _modifiedQuestionSeriesJsonArr.Select(x => _mainSystemIDToQuestionSeriesIDMap[x.Value<int>("QuestionSeriesID")]).ToList();

						List<QuestionSeriesDocument> _localQuestionSeriesDocList = QuestionSeriesDocument.GetQuestionSeriesDocumentsByQuestionSeriesIDs(_questionSeriesIDList);
						// The remote document IDs are collected before the loop so the deletion
						// step can tell which local documents the server still lists.
						List<int> _remoteSeriesDocIDList = _modifiedQuestionSeriesDocJsonArr.Select(x => x.Value<int>("QuestionSeriesDocumentID")).ToList();
						if (_modifiedQuestionSeriesDocJsonArr.Count > 0)
						{
							foreach (JObject _modifiedQuestionSeriesDocJsonObj in _modifiedQuestionSeriesDocJsonArr)
							{
								int _remoteSeriesDocumentID = _modifiedQuestionSeriesDocJsonObj.Value<int>("QuestionSeriesDocumentID");
								QuestionSeriesDocument _localQuestionSeriesDoc = _localQuestionSeriesDocList.Where(x => x.MainSystemID == _remoteSeriesDocumentID).FirstOrDefault();
								if (_localQuestionSeriesDoc == null)
								{
									_localQuestionSeriesDoc = new QuestionSeriesDocument();
									_localQuestionSeriesDocList.Add(_localQuestionSeriesDoc);
								}
								// The series map lets each document be linked to its local series
								// through the series' MainSystemID.
								_localQuestionSeriesDoc.UpdateDataFromJSONString(_modifiedQuestionSeriesDocJsonObj, _mainSystemIDToQuestionSeriesIDMap);
								//Check file existence for doc & cover
								if(!_localQuestionSeriesDoc.VerifyDocumentDataIntegrity())
								{
									// When the document check fails, the path is stored as empty
									// instead of the value from JSON. The cover path on the next
									// check is handled the same way.
									_localQuestionSeriesDoc.DocumentPath = "";
								}
								if(!_localQuestionSeriesDoc.VerifyCoverDataIntegrity())
								{
									_localQuestionSeriesDoc.CoverPath = "";
								}
							}
							QuestionSeriesDocument.SaveAll(_localQuestionSeriesDocList);
						}

						//Delete rows
						List<int> _questionSeriesDocumentIDToRemoveList = _localQuestionSeriesDocList.Where(x => !_remoteSeriesDocIDList.Contains(x.MainSystemID)).Select(x => x.QuestionSeriesDocumentID).ToList();
						if(_questionSeriesDocumentIDToRemoveList.Count > 0)
						{
							SQL.ExecuteNonQuery(string.Format("DELETE FROM tblQuestionSeriesDocument WHERE pkQuestionSeriesDocumentID IN({0})", string.Join(",", _questionSeriesDocumentIDToRemoveList)));
						}
					}
					}
					finally
					{
						ReleaseTableMutex(TableSyncType.QuestionSeriesAndDocument);
					}

					// The second phase takes its own mutex and again releases it in finally.
					await AcquireTableMutex(TableSyncType.QuestionAnswerAndMultimedia, nameof(SyncModifiedQuestions));
					try
					{
					//Update Question
					Dictionary<int, int> _mainSystemIDToLocalQuestionIDMap = Question.GetMainSystemIDToQuestionIDMap();
					List<int> _modifiedRemoteQuestionIDList = _modifiedQuestionJsonArr.Select(x => x["QuestionID"].Value<int>()).ToList();
					// Remote question IDs with no local row are dropped here, so the list holds
					// local IDs of existing questions only. New questions are created in the loop
					// below.
					List<int> _modifiedLocalQuestionIDList = _modifiedRemoteQuestionIDList.Where(x => _mainSystemIDToLocalQuestionIDMap.ContainsKey(x)).Select(x => _mainSystemIDToLocalQuestionIDMap[x]).ToList();
					List<Question> _localQuestionList = Question.GetQuestionsByQuestionIDs(_modifiedLocalQuestionIDList);

					// Mappings are loaded only for questions that already exist locally, before
					// new questions are saved. The update of mappings works on this set.
					List<ExamQuestion> _localExamQuestionList = ExamQuestion.GetExamQuestionsByQuestionIDs(_modifiedLocalQuestionIDList);
					// The series map is read again from storage, after the first phase has saved
					// its series.
					Dictionary<int, int> _mainSystemIDToQuestionSeriesIDMap_ = QuestionSeries.GetMainSystemToQuestionSeriesIDMap();

					// Images, videos and audios are loaded in full, while question-image links are
					// loaded only for the existing modified questions.
					List<Image> _localImageList = Image.GetAllImages();
					List<Video> _localVideoList = Video.GetAllVideos();
					List<Audio> _localAudioList = Audio.GetAllAudios();
					List<QuestionImage> _localQuestionImageList = QuestionImage.GetQuestionImagesByQuestionIDList(_modifiedLocalQuestionIDList);

					if (_modifiedQuestionJsonArr.Count > 0)
					{
						foreach(JObject _modifiedQuestionJsonObj in _modifiedQuestionJsonArr)
						{
							int _questionMainSystemID = _modifiedQuestionJsonObj.Value<int>("QuestionID");
							AppLogger.Debug("Updating question with MainSystemID:" + _questionMainSystemID, nameof(SyncModifiedQuestions));
							Question _localQuestion = _localQuestionList.Where(x => x.MainSystemID == _questionMainSystemID).FirstOrDefault();
							if (_localQuestion == null)
							{
								_localQuestion = new Question();
								_localQuestionList.Add(_localQuestion);
								AppLogger.Debug("New question found with MainSystemID:" + _questionMainSystemID, nameof(SyncModifiedQuestions));
							}
							_localQuestion.UpdateDataFromJSONString(_modifiedQuestionJsonObj, _mainSystemIDToCategoryIDMap, _mainSystemIDToQuestionSeriesIDMap_);
						}
						//Save question
						Question.SaveAll(_localQuestionList);

						//Update mapping
						_modifiedLocalQuestionIDList = _localQuestionList.Select(x => x.QuestionID).ToList();
						_mainSystemIDToLocalQuestionIDMap = Question.GetMainSystemIDToQuestionIDMap();
					}
					
					if(_modifiedExamQuestionJsonArr.Count > 0)
					{
						//Check any row modification
						foreach (JObject _modifiedExamQuestionJsonObj in _modifiedExamQuestionJsonArr)
						{
							int _examQuestionMainSystemID = _modifiedExamQuestionJsonObj.Value<int>("ExamQuestionMapID");
							ExamQuestion _localExamQuestion = _localExamQuestionList.Where(x => x.MainSystemID == _examQuestionMainSystemID).FirstOrDefault();
							if (_localExamQuestion == null)
							{
								_localExamQuestion = new ExamQuestion();
								_localExamQuestionList.Add(_localExamQuestion);
							}
							// The exam map from the request step and the reloaded question map
							// turn the remote exam and question IDs into local ones.
							_localExamQuestion.UpdateDataFromJSONObject(_modifiedExamQuestionJsonObj, _mainSystemIDToExamIDMap, _mainSystemIDToLocalQuestionIDMap);
						}
						//Save all exam-question
						ExamQuestion.SaveAll(_localExamQuestionList);						
					}

					if(_removedQuestionMappingIDJsonArr.Count > 0)
					{
						//Delete exam question mapping which is removed from server
						HashSet<int> _examQuestionMainSystemIDToRemoveSet = new HashSet<int>(_removedQuestionMappingIDJsonArr.Select(x => x.Value<int>()));
						// Matches against every mapping loaded at the start, so a removed ID is
						// found whether or not its question was modified.
						List<int> _examQuestionIDListToRemove = _allLocalExamQuestionList.Where(x => _examQuestionMainSystemIDToRemoveSet.Contains(x.MainSystemID)).Select(x => x.ExamQuestionID).ToList();
						ExamQuestion.DeleteExamQuestionByExamQuestionIDList(_examQuestionIDListToRemove);
					}
					
					//Update answer options
					if (_modifiedAnswerOptionJsonArr.Count > 0)
					{
						// Answer options are loaded for the questions in the current ID list,
						// which includes new questions when any were modified. Options missing
						// from the reply are kept, because this step has no deletion.
						List<AnswerOption> _answerOptionList = AnswerOption.GetAnswerOptionsByQuestionIDList(_modifiedLocalQuestionIDList);
						foreach (JObject _modifiedAnswerOptionJsonObj in _modifiedAnswerOptionJsonArr)
						{
							int _answerOptionMainSystemID = _modifiedAnswerOptionJsonObj.Value<int>("AnswerOptionID");
							AnswerOption _answerOption = _answerOptionList.Where(x => x.MainSystemID == _answerOptionMainSystemID).FirstOrDefault();
							if (_answerOption == null)
							{
								_answerOption = new AnswerOption();
								_answerOptionList.Add(_answerOption);
							}
							_answerOption.UpdateDataFromJSONString(_modifiedAnswerOptionJsonObj, _mainSystemIDToLocalQuestionIDMap);
						}
						//Save all answeroptions
						AnswerOption.SaveAll(_answerOptionList);
					}

					//Update image
					if (_modifiedImageJsonArr.Count > 0)
					{
						foreach (JObject _modifiedImageJsonObj in _modifiedImageJsonArr)
						{
							int _imageMainSystemID = _modifiedImageJsonObj.Value<int>("ImageID");
							Image _localImage = _localImageList.Where(x => x.MainSystemID == _imageMainSystemID).FirstOrDefault();
							if (_localImage == null)
							{
								_localImage = new Image();
								_localImageList.Add(_localImage);
							}
							_localImage.UpdateDataFromJSONString(_modifiedImageJsonObj);
							//Check if file exist
							if(!_localImage.VerifyImageDataIntegrity())
							{
								// As with documents, a failed file check stores an empty FilePath.
								_localImage.FilePath = "";
							}
						}
						//Save all images
						Image.SaveAll(_localImageList);
					}
					// The map is built whether or not images changed, because the question-image
					// step needs it to turn remote image IDs into local ones.
					Dictionary<int, int> _mainSystemIDToLocalImageIDMap_ = _localImageList.ToDictionary(y => y.MainSystemID, y => y.ImageID);

					//Update question image mapping
					if (_modifiedQuestionImageMapJsonArr.Count > 0)
					{
						HashSet<int> _remoteQuestionImageMainSystemIDSet = new HashSet<int>();
						foreach (JObject _modifiedQuestionImageMapJsonObj in _modifiedQuestionImageMapJsonArr)
						{
							int _questionImageMainSystemID = _modifiedQuestionImageMapJsonObj.Value<int>("QuestionImageMapID");
							_remoteQuestionImageMainSystemIDSet.Add(_questionImageMainSystemID);

							QuestionImage _localQuestionImage = _localQuestionImageList.Where(x => x.MainSystemID == _questionImageMainSystemID).FirstOrDefault();
							if (_localQuestionImage == null)
							{
								_localQuestionImage = new QuestionImage();
								_localQuestionImageList.Add(_localQuestionImage);
							}

							//Update data
							_localQuestionImage.UpdateDataFromJSONString(_modifiedQuestionImageMapJsonObj.ToString(), _mainSystemIDToLocalQuestionIDMap, _mainSystemIDToLocalImageIDMap_);
						}

						//Save
						QuestionImage.SaveAll(_localQuestionImageList);

						//Delete duplicated question-image (expected no deletion)
						List<int> _questionImageIDListToRemoveList = _localQuestionImageList.Where(x => !_remoteQuestionImageMainSystemIDSet.Contains(x.MainSystemID)).Select(x => x.QuestionImageID).ToList();
						if(_questionImageIDListToRemoveList.Count > 0)
						{
							SQL.ExecuteNonQuery(string.Format("DELETE FROM tblQuestionImage WHERE pkQuestionImageID IN({0})", string.Join(",", _questionImageIDListToRemoveList)));
						}
					}
					else
					{
						//If not in incremental sync, then delete data which is in local only
						List<int> _questionImageIDListToRemoveList = _localQuestionImageList.Select(x => x.QuestionImageID).ToList();
						SQL.ExecuteNonQuery(string.Format("DELETE FROM tblQuestionImage WHERE pkQuestionImageID IN({0})", string.Join(",", _questionImageIDListToRemoveList)));
					}

					//Video
					if(_modifiedVideoJsonArr.Count > 0)
					{
						HashSet<int> _remoteQuestionVideoIDList = new HashSet<int>();
						foreach (JObject _modifiedVideoJsonObj in _modifiedVideoJsonArr)
						{
							int _videoMainSystemID = _modifiedVideoJsonObj.Value<int>("VideoID");
							_remoteQuestionVideoIDList.Add(_videoMainSystemID);

							Video _localVideo = _localVideoList.Where(x => x.MainSystemID == _videoMainSystemID).FirstOrDefault();
							if (_localVideo == null)
							{
								_localVideo = new Video();
								_localVideoList.Add(_localVideo);
							}
							_localVideo.UpdateDataFromJSONString(_modifiedVideoJsonObj, _mainSystemIDToLocalQuestionIDMap);
						}
						Video.SaveAll(_localVideoList);
						// Only videos of questions in the current ID list can be removed, so
						// videos of unmodified questions are never touched. ToList copies the
						// matches first, which lets the loop remove items from the video list
						// while it iterates.
						List<Video> _localVideoListToDelete = _localVideoList.Where(x => _modifiedLocalQuestionIDList.Contains(x.QuestionID) && !_remoteQuestionVideoIDList.Contains(x.MainSystemID)).ToList();
						foreach(Video _v in _localVideoListToDelete)
						{
							// Each removed video has its record and file deleted and is dropped
							// from the in-memory list as well.
							_v.DeleteRecordAndFile();
							_localVideoList.Remove(_v);
						}
					}
					else
					{
						//If not in incremental sync, then delete data which is in local only
						List<Video> _localVideoListToDelete = _localVideoList.Where(x => _modifiedLocalQuestionIDList.Contains(x.QuestionID)).ToList();
						foreach (Video _v in _localVideoListToDelete)
						{
							_v.DeleteRecordAndFile();
							_localVideoList.Remove(_v);
						}
					}

					//Audio
					if (_modifiedAudioJsonArr.Count > 0)
					{
						HashSet<int> _remoteQuestionAudioIDSet = new HashSet<int>();
						foreach (JObject _modifiedAudioJsonObj in _modifiedAudioJsonArr)
						{
							int _audioMainSystemID = _modifiedAudioJsonObj.Value<int>("AudioID");
							_remoteQuestionAudioIDSet.Add(_audioMainSystemID);

							Audio _localAudio = _localAudioList.Where(x => x.MainSystemID == _audioMainSystemID).FirstOrDefault();
							if (_localAudio == null)
							{
								_localAudio = new Audio();
								_localAudioList.Add(_localAudio);
							}
							_localAudio.UpdateDataFromJSONString(_modifiedAudioJsonObj, _mainSystemIDToLocalQuestionIDMap);
						}
						Audio.SaveAll(_localAudioList);
						// Audio follows the video rules: it is upserted by MainSystemID, then any
						// audio of a modified question that the reply no longer lists is deleted
						// along with its file.
						List<Audio> _localAudioListToDelete = _localAudioList.Where(x => _modifiedLocalQuestionIDList.Contains(x.QuestionID) && !_remoteQuestionAudioIDSet.Contains(x.MainSystemID)).ToList();
						foreach (Audio _a in _localAudioListToDelete)
						{
							_a.DeleteRecordAndFile();
							_localAudioList.Remove(_a);
						}
					}
					else
					{
						// With no audios in the reply, every audio of the modified questions is
						// deleted.
						List<Audio> _localAudioListToDelete = _localAudioList.Where(x => _modifiedLocalQuestionIDList.Contains(x.QuestionID)).ToList();
						foreach (Audio _a in _localAudioListToDelete)
						{
							_a.DeleteRecordAndFile();
							_localAudioList.Remove(_a);
						}
					}
					}
					finally
					{
					ReleaseTableMutex(TableSyncType.QuestionAnswerAndMultimedia);
					}
				}
				// Reached after both phases finish, or right away when the server reply was null
				// or empty.
				return true;
			});
		}
	}
}
