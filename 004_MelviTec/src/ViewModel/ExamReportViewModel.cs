/*
 * Builds the per-category score report for one finished exam so a view can show the participant's
 * result next to the class average. The constructor first fills the report from the local
 * database: raw per-category counts are rolled up into their root categories, and the class
 * figures are left at zero. FetchClassPerformanceCategoryReportFromServer can then be awaited to
 * swap in the server's report, which carries real class numbers, and ServerDataIsLoaded is set
 * only when that swap happens. Both builders derive the overall totals from the item counts and
 * sort the items by DisplayOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class ExamReportViewModel
    {
        public bool ServerDataIsLoaded { get; private set; }
        public UserExam UserExam { get; private set; }
        public ParticipantExamCategoryReport PerformanceCategoryReport { get; private set; }

        /// <summary>
        /// Colour strings in hex form; the eight-digit value carries an alpha channel in its first
        /// two digits.
        /// </summary>
        public string CellBackgroundColor { get { return "#E2EBF6"; } }
        public string HeaderViewBackgroundColor { get { return "#E0F2F2F2"; } }
        public string ScoreLegendColor { get { return "#419600"; } }

        public string ScoreLabel { get { return LanguageManager.LocalizedWord.YourScore; } }
        public string ClassAverageLabel { get { return LanguageManager.LocalizedWord.ClassAverage; } }
        public string ParticipantSeriesName { get { return LanguageManager.LocalizedWord.ParticipantScore; } }
        public string ClassSeriesName { get { return LanguageManager.LocalizedWord.ClassScore; } }
        public string OverallLabel { get { return LanguageManager.LocalizedWord.Overall; } }

        public ExamReportViewModel(UserExam aUserExam)
        {
            UserExam = aUserExam;
            ServerDataIsLoaded = false;
            // Loads synchronously from the local store, so the view has a report before any
            // network call; it is null when no user exam matches the ID.
            PerformanceCategoryReport = ParticipantExamCategoryReport.GetPartialParticipantExamCategoryReportFromLocal(UserExam.UserExamID);
        }

        public async Task<bool> FetchClassPerformanceCategoryReportFromServer()
        {
            //first of all force sync before making a request
            await SyncManager.PushAllDoSyncData();
            var lOverallCategoryReport = await ParticipantExamCategoryReport.GetParticipantExamCategoryReportFromServer(UserExam);
            // A null or empty server report leaves the local report in place and
            // ServerDataIsLoaded false, so the caller can keep showing local figures.
            if (lOverallCategoryReport != null && lOverallCategoryReport.ReportItemList.Count > 0)
            {
                PerformanceCategoryReport = lOverallCategoryReport;
                ServerDataIsLoaded = true;
                return true;
            }
            else
            {
                return false;
            }
        }



        /// <summary>
        /// Every score field in this type is a ratio of correct to answered counts, so 7 correct of
        /// 10 answered is stored as 0.7, not 70.
        /// </summary>
        public class ParticipantExamCategoryReport
        {
            public int OverallParticipantCorrectCount { get; set; }
            public int OverallParticipantAnsweredQuestionCount { get; set; }
            public float OverallParticipantScorePct { get; set; }

            public int OverallClassCorrectCount { get; set; }
            public int OverallClassAnsweredQuestionCount { get; set; }
            public float OverallClassScorePct { get; set; }

            public List<CategoryReportItem> ReportItemList { get; set; }

            public class CategoryReportItem
            {
                public int CategoryID { get; set; }
                public string CategoryName { get; set; }
                public int DisplayOrder { get; set; }

                public int ParticipantCorrectAnswerCount { get; set; }
                public int ParticipantAnsweredQuestionCount { get; set; }
                public float ParticipantCorrectPct { get; set; }

                public int ClassCorrectAnswerCount { get; set; }
                public int ClassAnsweredQuestionCount { get; set; }
                public float ClassCorrectPct { get; set; }
            }

            public ParticipantExamCategoryReport()
            {

            }

            /// <summary>
            /// Returns null when the exam has no MainSystemID, the web call throws, or the response
            /// is null or empty. Otherwise it expects a JSON array of objects, one per category.
            /// </summary>
            public static async Task<ParticipantExamCategoryReport> GetParticipantExamCategoryReportFromServer(UserExam aUserExam)
            {
                //request for overall category report
                string lJsonExamReport = "";
                // Without a MainSystemID the string stays empty, and the check below turns that
                // into a null result.
                if (aUserExam.MainSystemID.HasValue)
                {
                    try
                    {
                        lJsonExamReport = await WebserviceHelper.GetUserExamParticipantReport(aUserExam.MainSystemID.Value);
                    }
                    catch (Exception exc)
                    {
                        AppLogger.Warn(exc.ToString());
                        //arguably, no need to sent an alert, as the viewmodel will handle 
                        return null;
                    }
                }
                if (lJsonExamReport == null || lJsonExamReport == "") { return null; }

                Newtonsoft.Json.Linq.JArray lJObjectReport = Newtonsoft.Json.Linq.JArray.Parse(lJsonExamReport);
                var lReturnObj = new ParticipantExamCategoryReport();
                lReturnObj.ReportItemList = new List<CategoryReportItem>();

                // Mapping between catergory mainSystemID and pkCategoryID
                Dictionary<int, int> lCategoryMainSystemIDToPkCategoryIDMap = SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkCategoryID FROM tblCategory");

                // Each array element is cast to a JObject, so the response must hold only objects.
                foreach (Newtonsoft.Json.Linq.JObject lReportItemJSonObject in lJObjectReport)
                {
                    CategoryReportItem _categoryReportItem = new CategoryReportItem();
                    // The server sends its own category ID, which the dictionary built above maps
                    // to the local primary key; an ID with no local row makes the indexer throw.
                    _categoryReportItem.CategoryID = lCategoryMainSystemIDToPkCategoryIDMap[lReportItemJSonObject.Value<int>("CategoryID")];
                    _categoryReportItem.CategoryName = lReportItemJSonObject.Value<string>("CategoryName");
                    _categoryReportItem.DisplayOrder = lReportItemJSonObject.Value<int>("DisplayOrder");
                    _categoryReportItem.ParticipantCorrectAnswerCount = lReportItemJSonObject.Value<int>("AnsweredCorrectlyCount");
                    _categoryReportItem.ParticipantAnsweredQuestionCount = lReportItemJSonObject.Value<int>("UserAnswersCount");
                    // The per-category ratios are taken from the server as they are, unlike the
                    // overall ratios below, which are computed here.
                    _categoryReportItem.ParticipantCorrectPct = lReportItemJSonObject.Value<float>("CorrectAnswerPctIndex");

                    _categoryReportItem.ClassCorrectAnswerCount = lReportItemJSonObject.Value<int>("OverallAnsweredCorrectlyCount");
                    _categoryReportItem.ClassAnsweredQuestionCount = lReportItemJSonObject.Value<int>("OverallAnswersCount");
                    _categoryReportItem.ClassCorrectPct = lReportItemJSonObject.Value<float>("OverallCorrectAnswerPctIndex");
                    lReturnObj.ReportItemList.Add(_categoryReportItem);
                }
                // The overall ratio is pooled from summed counts rather than averaged. For items
                // at 3/4 and 5/6 it gives 8/10 = 0.8, not the mean 0.79 of the two ratios.
                int lParticipantCorrectAnswerCount = lReturnObj.ReportItemList.Select(x => x.ParticipantCorrectAnswerCount).Sum();
                int lParticipantAnsweredQuestionCount = lReturnObj.ReportItemList.Select(x => x.ParticipantAnsweredQuestionCount).Sum();
                int lClassCorrectAnswerCount = lReturnObj.ReportItemList.Select(x => x.ClassCorrectAnswerCount).Sum();
                int lClassAnsweredQuestionCount = lReturnObj.ReportItemList.Select(x => x.ClassAnsweredQuestionCount).Sum();

                lReturnObj.OverallParticipantAnsweredQuestionCount = lParticipantAnsweredQuestionCount;
                lReturnObj.OverallParticipantCorrectCount = lParticipantCorrectAnswerCount;
                // A zero denominator yields 0 rather than NaN from float division.
                if (lParticipantAnsweredQuestionCount > 0)
                {
                    lReturnObj.OverallParticipantScorePct = ((float)lParticipantCorrectAnswerCount) / ((float)lParticipantAnsweredQuestionCount);
                }
                else
                {
                    lReturnObj.OverallParticipantScorePct = 0;
                }
                lReturnObj.OverallClassAnsweredQuestionCount = lClassAnsweredQuestionCount;
                lReturnObj.OverallClassCorrectCount = lClassCorrectAnswerCount;
                if (lClassAnsweredQuestionCount > 0)
                {
                    lReturnObj.OverallClassScorePct = ((float)lClassCorrectAnswerCount) / ((float)lClassAnsweredQuestionCount);
                }
                else
                {
                    lReturnObj.OverallClassScorePct = 0;
                }

                //Re-arrange list based on display order
                lReturnObj.ReportItemList = lReturnObj.ReportItemList.OrderBy(x => x.DisplayOrder).ToList();
                return lReturnObj;
            }

            //The static method is meant to get a partial report
            public static ParticipantExamCategoryReport GetPartialParticipantExamCategoryReportFromLocal(int aUserExamID)
            {
                // Returns null when the user exam does not exist locally; otherwise it builds a
                // report from local answers only.
                UserExam lUserExam = UserExam.GetUserExamByUserExamID(aUserExamID);
                if (lUserExam != null)
                {
                    string lSqlUserCountPart = "";
                    if (lUserExam.IsTimedOut)
                    {
                        // If it is timed out, then COUNT (tblUserQuestion.HasAnswered) should be used instead of SUM (tblUserQuestion.HasAnswered)
                        // Because if user doesn't answer the question, the HasAnswered is NULL.
                        lSqlUserCountPart = "COUNT (tblUserQuestion.HasAnswered) AS ParticipantAnsweredQuestionCount";
                    }
                    else
                    {
                        // When the exam did not time out, the answered count is a SUM of
                        // HasAnswered per category.
                        lSqlUserCountPart = "SUM (tblUserQuestion.HasAnswered) AS ParticipantAnsweredQuestionCount";
                    }


                    // The inner query groups this exam's user questions by category; the outer
                    // query adds the participant ratio. COALESCE turns a NULL ratio into 0. The
                    // class columns are the constant 0 because no class data exists locally. For
                    // example, 3 correct of 4 answered gives 0.75.
                    string lSqlQuery = string.Format(@"SELECT tbl1.*, COALESCE((CAST(tbl1.ParticipantCorrectAnswerCount AS float)/tbl1.ParticipantAnsweredQuestionCount),0) AS ParticipantCorrectPct
                        ,0 AS ClassCorrectAnswerCount, 0 AS ClassAnsweredQuestionCount, 0 AS ClassCorrectPct 
                        FROM 
                        (
                            SELECT tblCategory.pkCategoryID AS CategoryID, tblCategory.CategoryName, tblCategory.DisplayOrder, 
                            SUM (tblUserQuestion.HasAnsweredCorrectly) AS ParticipantCorrectAnswerCount, 
                            {0} 
                            FROM tblCategory INNER JOIN tblQuestion
                            ON tblCategory.pkCategoryID = tblQuestion.fkCategoryID INNER JOIN tblUserQuestion 
                            ON tblQuestion.pkQuestionID = tblUserQuestion.fkQuestionID 
                            WHERE fkUserExamID=? 
                            GROUP BY tblCategory.pkCategoryID, tblCategory.CategoryName, tblCategory.DisplayOrder) AS tbl1 ", lSqlUserCountPart);

                    // The "?" placeholder is bound to aUserExamID, and the columns map onto
                    // CategoryReportItem by their aliases.
                    List<CategoryReportItem> lRawCategoryReportItemList = Repository.Instance.Query<CategoryReportItem>(lSqlQuery, aUserExamID);

                    //add all possible parent categoryID to the list, to be ordered
                    List<CategoryReportItem> lRootCategoryReportItem = new List<CategoryReportItem>();
                    List<int> lRootCategoryIDList = new List<int>();
                    // Maps each category ID to the ID of its root category; every category in the
                    // query result must be a key here, or the lookups below throw.
                    var lCategoryToRootCategoryIDMap = Category.GetCategoryToRootCategoryIDMap();

                    //Add all the item to its root category ID
                    foreach (var _rawReportItem in lRawCategoryReportItemList)
                    {
                        // Looks up an aggregate for this root with a linear search. For example,
                        // if categories 12 and 13 both map to root 10, the first creates the
                        // root-10 item with 12's counts and the second adds 13's counts to it.
                        CategoryReportItem _rootCatReportItem = lRootCategoryReportItem.Where(x => x.CategoryID == lCategoryToRootCategoryIDMap[_rawReportItem.CategoryID]).FirstOrDefault();
                        if (_rootCatReportItem == null)
                        {
                            _rootCatReportItem = new CategoryReportItem();
                            _rootCatReportItem.CategoryID = lCategoryToRootCategoryIDMap[_rawReportItem.CategoryID];
                            // The NoName text and the -1 order are placeholders that the loop
                            // below replaces with the root category's real name and order.
                            _rootCatReportItem.CategoryName = LanguageManager.LocalizedWord.NoName;
                            _rootCatReportItem.DisplayOrder = -1;
                            _rootCatReportItem.ParticipantCorrectAnswerCount = _rawReportItem.ParticipantCorrectAnswerCount;
                            _rootCatReportItem.ParticipantAnsweredQuestionCount = _rawReportItem.ParticipantAnsweredQuestionCount;
                            // The class counts from the local query are always 0, so root items
                            // keep zero class counts and a zero class ratio.
                            _rootCatReportItem.ClassCorrectAnswerCount = _rawReportItem.ClassCorrectAnswerCount;
                            _rootCatReportItem.ClassAnsweredQuestionCount = _rawReportItem.ClassAnsweredQuestionCount;
                            lRootCategoryReportItem.Add(_rootCatReportItem);
                            lRootCategoryIDList.Add(_rootCatReportItem.CategoryID);
                        }
                        else
                        {
                            _rootCatReportItem.ParticipantCorrectAnswerCount += _rawReportItem.ParticipantCorrectAnswerCount;
                            _rootCatReportItem.ParticipantAnsweredQuestionCount += _rawReportItem.ParticipantAnsweredQuestionCount;
                            _rootCatReportItem.ClassCorrectAnswerCount += _rawReportItem.ClassCorrectAnswerCount;
                            _rootCatReportItem.ClassAnsweredQuestionCount += _rawReportItem.ClassAnsweredQuestionCount;
                        }
                    }

                    //Get the display order & category name only for the root category currently in the list
                    List<Category> lRootCategoryList = Category.GetCategorysByCategoryIDs(lRootCategoryIDList);

                    // Assumes every root ID collected above has a matching Category; a missing one
                    // leaves _rootCategory null before its fields are read.
                    foreach (var _rootCategoryReportItem in lRootCategoryReportItem)
                    {
                        Category _rootCategory = lRootCategoryList.Where(x => x.CategoryID == _rootCategoryReportItem.CategoryID).FirstOrDefault();
                        _rootCategoryReportItem.CategoryName = _rootCategory.CategoryName;
                        _rootCategoryReportItem.DisplayOrder = _rootCategory.DisplayOrder;

                        //Recalculate the score
                        if (_rootCategoryReportItem.ParticipantAnsweredQuestionCount > 0)
                        {
                            // The raw per-category ratios are not carried into the aggregates, so
                            // each root ratio is recomputed from the summed counts; 3/4 plus 2/6
                            // gives 5/10 = 0.5.
                            _rootCategoryReportItem.ParticipantCorrectPct = (float)_rootCategoryReportItem.ParticipantCorrectAnswerCount / (float)_rootCategoryReportItem.ParticipantAnsweredQuestionCount;
                        }
                        else
                        {
                            _rootCategoryReportItem.ParticipantCorrectPct = 0;
                        }
                        if (_rootCategoryReportItem.ClassAnsweredQuestionCount > 0)
                        {
                            _rootCategoryReportItem.ClassCorrectPct = (float)_rootCategoryReportItem.ClassCorrectAnswerCount / (float)_rootCategoryReportItem.ClassAnsweredQuestionCount;
                        }
                        else
                        {
                            _rootCategoryReportItem.ClassCorrectPct = 0;
                        }
                    }

                    ParticipantExamCategoryReport lReturnObj = new ParticipantExamCategoryReport();

                    // Summing is order-independent, so the totals below match whether or not the
                    // list is sorted first.
                    lReturnObj.ReportItemList = lRootCategoryReportItem.OrderBy(x => x.DisplayOrder).ToList();
                    int lOverallParticipantCorrectCount = lReturnObj.ReportItemList.Select(x => x.ParticipantCorrectAnswerCount).Sum();
                    int lOverallParticipantAnsweredQuestionCount = lReturnObj.ReportItemList.Select(x => x.ParticipantAnsweredQuestionCount).Sum();
                    int lOverallClassCorrectCount = lReturnObj.ReportItemList.Select(x => x.ClassCorrectAnswerCount).Sum();
                    int lOverallClassAnsweredQuestionCount = lReturnObj.ReportItemList.Select(x => x.ClassAnsweredQuestionCount).Sum();

                    lReturnObj.OverallParticipantAnsweredQuestionCount = lOverallParticipantAnsweredQuestionCount;
                    lReturnObj.OverallParticipantCorrectCount = lOverallParticipantCorrectCount;
                    // With no answered questions the overall ratio is set to 0, avoiding a NaN
                    // from 0/0.
                    if (lOverallParticipantAnsweredQuestionCount == 0)
                    {
                        lReturnObj.OverallParticipantScorePct = 0;
                    }
                    else
                    {
                        lReturnObj.OverallParticipantScorePct = ((float)lOverallParticipantCorrectCount) / ((float)lOverallParticipantAnsweredQuestionCount);
                    }

                    lReturnObj.OverallClassAnsweredQuestionCount = lOverallClassAnsweredQuestionCount;
                    lReturnObj.OverallClassCorrectCount = lOverallClassCorrectCount;
                    // In the local report the class totals are always 0, so this branch always
                    // sets the class ratio to 0.
                    if (lOverallClassAnsweredQuestionCount == 0)
                    {
                        lReturnObj.OverallClassScorePct = 0;
                    }
                    else
                    {
                        lReturnObj.OverallClassScorePct = ((float)lOverallClassCorrectCount) / ((float)lOverallClassAnsweredQuestionCount);
                    }

                    //Re-arrange list based on display order
                    lReturnObj.ReportItemList = lReturnObj.ReportItemList.OrderBy(x => x.DisplayOrder).ToList();
                    return lReturnObj;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
