/*
 * Lists the exams that have a downloaded user exam and frees local storage for one of them.
 * CommitEditingStyle finds the exam's questions that no other downloaded exam shares. It deletes
 * their image, video and audio files from disk and blanks the stored paths, then marks the exam
 * and its user exams as not downloaded. The download flags are cleared in a finally block, so they
 * are reset even when file or database work fails partway.
 */
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.IO;

namespace MelviTec.ViewModel
{
    public class ExamAssetListViewModel
    {
        /// <summary>
        /// Loaded once in the constructor; CommitEditingStyle does not change it.
        /// </summary>
        public List<BusinessModel.Exam> DownloadedExamList { get; private set; }
        public string Title { get; private set; }

        public ExamAssetListViewModel()
        {
            Title = LanguageManager.LocalizedWord.DownloadExam;
            // DISTINCT keeps an exam listed once even when several of its user exam rows are
            // marked downloaded.
            DownloadedExamList = BusinessModel.Exam.GetExamsBySQL("SELECT DISTINCT tblExam.* FROM tblExam INNER JOIN tblUserExam ON tblExam.pkExamID = tblUserExam.fkExamID WHERE tblUserExam.IsDownloaded=1");
        }

        public void CommitEditingStyle(BusinessModel.Exam aExamToDelete)
        {
            try
            {
                AppLogger.Info(string.Format("Deleting exam {0}'s assets", aExamToDelete.ExamName));
                // Picks the exam's questions that no other downloaded exam still uses: a question
                // is chosen only when none of its other exam rows has a downloaded user exam.
                // Shared questions keep their files so other downloaded exams stay usable.
                string sql = string.Format("SELECT tblExamToDeleteQuestion.fkQuestionID FROM tblExamQuestion AS tblExamToDeleteQuestion LEFT JOIN tblExamQuestion AS tblOtherExamQuestion ON tblExamToDeleteQuestion.fkQuestionID = tblOtherExamQuestion.fkQuestionID AND tblExamToDeleteQuestion.fkExamID != tblOtherExamQuestion.fkExamID LEFT JOIN tblUserExam AS tblDownloadedUserExam ON tblOtherExamQuestion.fkExamID = tblDownloadedUserExam.fkExamID AND tblDownloadedUserExam.IsDownloaded=1 WHERE tblExamToDeleteQuestion.fkExamID={0} GROUP BY tblExamToDeleteQuestion.fkQuestionID HAVING COUNT(tblDownloadedUserExam.pkUserExamID) = 0", aExamToDelete.ExamID);
                List<int> questionIDToDeleteList = SQL.ExecuteIntList(sql);

                // A null or empty result skips all file and path work; the method still logs
                // completion and the finally block still clears the flags.
                if (questionIDToDeleteList != null && questionIDToDeleteList.Count > 0)
                {
                    // Builds the IN list for the queries below, for example IDs 3, 7 and 12 become
                    // "3,7,12".
                    string questionIDToDeleteFilterString = string.Join(",", questionIDToDeleteList);


                    sql = string.Format("SELECT tblImage.FilePath FROM tblImage INNER JOIN tblQuestionImage ON tblImage.pkImageID = tblQuestionImage.fkImageID WHERE tblQuestionImage.fkQuestionID IN({0})", questionIDToDeleteFilterString);
                    List<string> imageFileToDeleteList = SQL.ExecuteStringList(sql);
                    if (imageFileToDeleteList != null && imageFileToDeleteList.Count > 0)
                    {
                        foreach (string imageFile in imageFileToDeleteList)
                        {
                            // Blank paths are skipped; the UPDATE below writes blank paths, so an
                            // asset cleared by an earlier deletion is passed over here.
                            if (!string.IsNullOrEmpty(imageFile))
                            {
                                string absoluteFilePath = FileUtility.GetAbsoluteFilePath(imageFile);
                                // Only files present on disk are deleted; a missing one is passed
                                // over.
                                if (File.Exists(absoluteFilePath)) { File.Delete(absoluteFilePath); }
                            }
                        }
                        // Runs after the file loop, so the stored paths are blanked only once
                        // every listed file has been handled. It covers every image linked to the
                        // chosen questions, including those whose path was already blank.
                        sql = string.Format("UPDATE tblImage SET FilePath='' WHERE pkImageID IN (SELECT fkImageID FROM tblQuestionImage WHERE tblQuestionImage.fkQuestionID IN({0}))", questionIDToDeleteFilterString);
                        SQL.ExecuteNonQuery(sql);
                        AppLogger.Info(string.Format("Image of exam {0} has been successfully deleted", aExamToDelete.ExamName));
                    }
                    else
                    {
                        AppLogger.Info(string.Format("{0} does not have images that can be deleted", aExamToDelete.ExamName));
                    }

                    // Videos and audio repeat the image steps, but their rows hold fkQuestionID
                    // directly, so no link table is joined.
                    sql = string.Format("SELECT tblVideo.FilePath FROM tblVideo WHERE tblVideo.fkQuestionID IN({0})", questionIDToDeleteFilterString);
                    List<string> videoFileToDeleteList = SQL.ExecuteStringList(sql);
                    if (videoFileToDeleteList != null && videoFileToDeleteList.Count > 0)
                    {
                        foreach (string videoFile in videoFileToDeleteList)
                        {
                            if (!string.IsNullOrEmpty(videoFile))
                            {
                                string absoluteFilePath = FileUtility.GetAbsoluteFilePath(videoFile);
                                if (File.Exists(absoluteFilePath)) { File.Delete(absoluteFilePath); }
                            }
                        }
                        // Same ordering as for images: paths are blanked only after the file loop
                        // finishes without an exception.
                        sql = string.Format("UPDATE tblVideo SET FilePath='' WHERE fkQuestionID IN ({0})", questionIDToDeleteFilterString);
                        SQL.ExecuteNonQuery(sql);
                        AppLogger.Info(string.Format("Videos of exam {0} has been successfully deleted", aExamToDelete.ExamName));
                    }
                    else
                    {
                        AppLogger.Info(string.Format("{0} does not have videos that can be deleted", aExamToDelete.ExamName));
                    }

                    sql = string.Format("SELECT tblAudio.FilePath FROM tblAudio WHERE tblAudio.fkQuestionID IN({0})", questionIDToDeleteFilterString);
                    List<string> audioFileToDeleteList = SQL.ExecuteStringList(sql);
                    if (audioFileToDeleteList != null && audioFileToDeleteList.Count > 0)
                    {
                        foreach (string audioFile in audioFileToDeleteList)
                        {
                            if (!string.IsNullOrEmpty(audioFile))
                            {
                                string absoluteFilePath = FileUtility.GetAbsoluteFilePath(audioFile);
                                if (File.Exists(absoluteFilePath)) { File.Delete(absoluteFilePath); }
                            }
                        }
                        sql = string.Format("UPDATE tblAudio SET FilePath='' WHERE fkQuestionID IN ({0})", questionIDToDeleteFilterString);
                        SQL.ExecuteNonQuery(sql);
                        AppLogger.Info(string.Format("Audios of exam {0} has been successfully deleted", aExamToDelete.ExamName));
                    }
                    else
                    {
                        AppLogger.Info(string.Format("{0} does not have audios that can be deleted", aExamToDelete.ExamName));
                    }

                }

                // Also logged when no question qualified for deletion, since this line sits
                // outside the count check.
                AppLogger.Info(string.Format("All Asset of exam {0} has been successfully deleted", aExamToDelete.ExamName));
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown; any steps after the failing one in the
                // try block are skipped.
                AppLogger.Error(ex.ToString());
            }
            finally
            {
                // Runs whether or not the asset removal succeeded, so the exam drops out of the
                // constructor's downloaded query even if some files remain on disk. Only rows
                // still flagged are updated.
                string sql = string.Format("UPDATE tblUserExam SET IsDownloaded = 0 WHERE tblUserExam.fkExamID={0} AND IsDownloaded=1", aExamToDelete.ExamID);
                SQL.ExecuteNonQuery(sql);

                // The exam row carries its own download flag, which is cleared as well.
                sql = string.Format("UPDATE tblExam SET IsDownloaded = 0 WHERE tblExam.pkExamID={0}", aExamToDelete.ExamID);
                SQL.ExecuteNonQuery(sql);
            }
        }
    }
}
