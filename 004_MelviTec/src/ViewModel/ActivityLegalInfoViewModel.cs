/*
 * Builds the legal information page a user must accept before an activity opens. The constructor
 * loads the activity's property values, drops the empty ones, maps property IDs to names from the
 * database and renders all of it into one HTML string; accepting records that the user has read it
 * and then opens the activity.
 */
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelviTec.ViewModel
{
    public class ActivityLegalInfoViewModel
    {
        private const string c_BackgroundColor = "#EDEDED";
        private const string c_BtnContinueBackgroundColor = "#0080FF";

        public UserLearningActivity UserLearningActivity { get; private set; }
        public List<LearningActivityPropertyValue> SourceData { get; private set; }
        public Dictionary<int, string> ActivityPropertyIDToNameMap { get; private set; }
        public string BackgroundColor { get; private set; }
        public string BtnContinueBackgroundColor { get; private set; }

        public string Title { get; private set; }
        public string AcceptAndContinueText { get { return LanguageManager.LocalizedWord.AcceptAndContinue; } }

        public string SingleHTMLLegalInfo { get; private set; }

        public ActivityLegalInfoViewModel(UserLearningActivity aUserLearningActivity)
        {
            Title = LanguageManager.LocalizedWord.LegalInfo;

            //Initialize
            UserLearningActivity = aUserLearningActivity;
            BackgroundColor = c_BackgroundColor;
            BtnContinueBackgroundColor = c_BtnContinueBackgroundColor;
            SourceData = LearningActivityPropertyValue.GetLearningActivityPropertyValuesByLearningActivityID(UserLearningActivity.LearningActivityID);

            //Filter list of non-empty legal property
            SourceData = SourceData.Where(x => !string.IsNullOrEmpty(x.PropertyValue)).ToList();
            // Every remaining value's property ID must be a key here, because the HTML builder
            // uses the dictionary indexer, which throws on a missing key.
            ActivityPropertyIDToNameMap = MelviTec.BusinessModel.SQL.ExecuteIntStringDictionary("SELECT pkLearningActivityPropertyID, PropertyName FROM tblLearningActivityProperty");

            CreateSingeHTMLLegalInfo();

        }

        public void HandleContinueButtonClicked(object sender, EventArgs e)
        {
            //Set the ActivityLegalInfo to true and update the UserActivity table
            UserLearningActivity.HasReadLegalInfo = true;
            UserLearningActivity.Save();

            NavigationUtility.OpenActivity(UserLearningActivity, null, null, false, true);
        }


        /// <summary>
        /// Create a singleHTML legal info page
        /// </summary>
        private void CreateSingeHTMLLegalInfo()
        {
            string htmlHeader = "<html><head><style> .headerDiv{background-color:#E8E8E8; text-align:left; padding:5px;} .contentDiv{background-color: white; text-align: left; padding: 5px;} </style></head><body>";
            string htmlEnd = "</body></html>";
            string htmlContent = "";

            foreach (LearningActivityPropertyValue lLearningActivityPropertyValue in SourceData)
            {
                // Each property becomes a headerDiv with its name followed by a contentDiv with
                // its value, in SourceData order; with no non-empty values the page is only the
                // style header and closing tags.
                htmlContent += "<div class=\"headerDiv\"><h3>" + ActivityPropertyIDToNameMap[lLearningActivityPropertyValue.LearningActivityPropertyID] + "</h3> </div>";
                htmlContent += "<div class=\"contentDiv\"><p>" + lLearningActivityPropertyValue.PropertyValue + "</p> </div>";
            }

            //Combine all the html string 
            SingleHTMLLegalInfo = htmlHeader + htmlContent + htmlEnd;
        }
    }
}
