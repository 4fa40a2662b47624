using System;
#if USE_SQLLIB
using SQLite;
#endif
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using MelviTec;
namespace MelviTec.BusinessModel
{

#if USE_SQLLIB
    [Table("tblAnswerOption")]
#endif
    /// <summary>
    /// Defines the AnswerOption object model class.
    /// </summary>
    public class AnswerOption : DbModelBase
    {
#region Members

        private int m_questionID;
        private bool m_questionIDIsDirty;
        private string m_answerText;
        private bool m_answerTextIsDirty;
        private int m_defaultSequence;
        private bool m_defaultSequenceIsDirty;
        private bool m_isCorrect;
        private bool m_isCorrectIsDirty;
        private string m_imageFilePath;
        private bool m_imageFilePathIsDirty;
        private bool m_hasImage;
        private bool m_hasImageIsDirty;
        private int m_mainSystemID;
        private bool m_mainSystemIDIsDirty;

#endregion

#region Constructor

        /// <summary>
        /// Creates a new AnswerOption object with no assigned values.
        /// </summary>
        public AnswerOption()
            : base()
        {
        }

        /// <summary>
        /// Creates a new AnswerOption object with specified members.
        /// </summary>
        public AnswerOption(int NewQuestionID, string NewAnswerText, int NewDefaultSequence, bool NewIsCorrect, string NewImageFilePath, bool NewHasImage, int NewMainSystemID)
            : base()
        {
            m_questionID = NewQuestionID;
            m_answerText = NewAnswerText;
            m_defaultSequence = NewDefaultSequence;
            m_isCorrect = NewIsCorrect;
            m_imageFilePath = NewImageFilePath;
            m_hasImage = NewHasImage;
            m_mainSystemID = NewMainSystemID;
        }
        #endregion

#region Properties

#if USE_SQLLIB
			[PrimaryKey]
			[AutoIncrement]
			[Column("pkAnswerOptionID")]
#endif
        public int AnswerOptionID {
            get; set;
        } 

		public override int PrimaryKey
		{
		    get
	        {
			    return AnswerOptionID; 
			}
		}
		
		public override bool IsDirty
	    {
	        get
            {
                return this.m_questionIDIsDirty || this.m_answerTextIsDirty || this.m_defaultSequenceIsDirty || this.m_isCorrectIsDirty || this.m_imageFilePathIsDirty || this.m_hasImageIsDirty || this.m_mainSystemIDIsDirty;
            }
        }

#if USE_SQLLIB
			[Column("fkQuestionID")]
#endif
			public int QuestionID
			{
				get
				{
					return m_questionID;
				}
				set
				{
				    if(m_questionID != value)
				    {
				        m_questionID = value;
						m_questionIDIsDirty = true;
			        }
				}
			}

			public string AnswerText
			{
				get
				{
					return m_answerText;
				}
				set
				{
				    if(m_answerText != value)
				    {
				        m_answerText = value;
						m_answerTextIsDirty = true;
			        }
				}
			}

			public int DefaultSequence
			{
				get
				{
					return m_defaultSequence;
				}
				set
				{
				    if(m_defaultSequence != value)
				    {
				        m_defaultSequence = value;
						m_defaultSequenceIsDirty = true;
			        }
				}
			}

			public bool IsCorrect
			{
				get
				{
					return m_isCorrect;
				}
				set
				{
				    if(m_isCorrect != value)
				    {
				        m_isCorrect = value;
						m_isCorrectIsDirty = true;
			        }
				}
			}

			public string ImageFilePath
			{
				get
				{
					return m_imageFilePath;
				}
				set
				{
				    if(m_imageFilePath != value)
				    {
				        m_imageFilePath = value;
						m_imageFilePathIsDirty = true;
			        }
				}
			}

			public bool HasImage
			{
				get
				{
					return m_hasImage;
				}
				set
				{
				    if(m_hasImage != value)
				    {
				        m_hasImage = value;
						m_hasImageIsDirty = true;
			        }
				}
			}

			public int MainSystemID
			{
				get
				{
					return m_mainSystemID;
				}
				set
				{
				    if(m_mainSystemID != value)
				    {
				        m_mainSystemID = value;
						m_mainSystemIDIsDirty = true;
			        }
				}
			}
#endregion
#region Change Tracking

protected override ModelChangeTracker ModelChangeManager
{
	get
	{
		return m_objectChangeTracker;
	}
}
private static ModelChangeTracker m_objectChangeTracker = new ModelChangeTracker();

#endregion
#region Helpers

		protected override void UnsetDirtyFlag()
        {
				m_questionIDIsDirty = false;
				m_answerTextIsDirty = false;
				m_defaultSequenceIsDirty = false;
				m_isCorrectIsDirty = false;
				m_imageFilePathIsDirty = false;
				m_hasImageIsDirty = false;
				m_mainSystemIDIsDirty = false;
        }
        protected override void HandleObjectChanged(DbModelBase sender, EventArgs e)
        {
		    if (sender as AnswerOption == this)
            {
                return;
            }
			
            var lTemp = sender as AnswerOption;

			if (m_questionIDIsDirty == false)
			{ 
				m_questionID = lTemp.QuestionID;
			}
			if (m_answerTextIsDirty == false)
			{ 
				m_answerText = lTemp.AnswerText;
			}
			if (m_defaultSequenceIsDirty == false)
			{ 
				m_defaultSequence = lTemp.DefaultSequence;
			}
			if (m_isCorrectIsDirty == false)
			{ 
				m_isCorrect = lTemp.IsCorrect;
			}
			if (m_imageFilePathIsDirty == false)
			{ 
				m_imageFilePath = lTemp.ImageFilePath;
			}
			if (m_hasImageIsDirty == false)
			{ 
				m_hasImage = lTemp.HasImage;
			}
			if (m_mainSystemIDIsDirty == false)
			{ 
				m_mainSystemID = lTemp.MainSystemID;
			}
		}

		public override int Save()
        {
            return base.Save();
        }

		public static void SaveAll(List<AnswerOption> modelList)
        {
            DbModelBase.SaveAll(modelList);
		}

		public static List<AnswerOption> GetAllAnswerOptions()
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Table<AnswerOption>().Select(i => i).ToList();
            }
        }

        public static AnswerOption GetAnswerOptionByAnswerOptionID(int AnswerOptionID)
        {
            lock (Repository.Locker)
            {
                var sql = string.Format("select * from tblAnswerOption where pkAnswerOptionID = {0}", AnswerOptionID);
                return GetFirstAnswerOptionBySQL(sql);
            }
        }

        public static List<AnswerOption> GetAnswerOptionsByAnswerOptionIDs(List<int> AnswerOptionIDs)
        {
            if (AnswerOptionIDs == null || AnswerOptionIDs.Count == 0)
            {
                return new List<AnswerOption>();
            }

            var sql = string.Format("select * from tblAnswerOption where pkAnswerOptionID in ({0})", string.Join(",", AnswerOptionIDs.ToArray()));
            return GetAnswerOptionsBySQL(sql);
        }

        public static Dictionary<int, int> GetAnswerOptionIDToMainSystemIDMap()
        {
            var sql = "SELECT pkAnswerOptionID, MainSystemID FROM tblAnswerOption";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static Dictionary<int, int> GetMainSystemIDToAnswerOptionIDMap()
        {
            var sql = "SELECT MainSystemID, pkAnswerOptionID FROM tblAnswerOption";
            return SQL.ExecuteIntIntDictionary(sql);
        }

        public static List<AnswerOption> GetAnswerOptionsBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                return Repository.Instance.Query<AnswerOption>(sql, new object[] { }).ToList();
            }
        }

		public static AnswerOption GetFirstAnswerOptionBySQL(string sql)
        {
            lock (Repository.Locker)
            {
                var result = GetAnswerOptionsBySQL(sql);

                if (result == null || result.Count == 0)
                {
                    return null; // there is no any first item
                }
                else
                {
                    return result[0];
                }
            }
        }

        public static void DeleteAnswerOptionByAnswerOptionIDList(List<int> aAnswerOptionIDList)
        {
            var sql = string.Format("DELETE FROM tblAnswerOption WHERE pkAnswerOptionID IN({0})", string.Join(",", aAnswerOptionIDList));
            SQL.ExecuteNonQuery(sql);
        }

        public static List<AnswerOption> GetAnswerOptionsByQuestionID(int QuestionID)
        {
            var sql = "select * from tblAnswerOption where fkQuestionID = " + QuestionID.ToString();
            return GetAnswerOptionsBySQL(sql);
        }

        /// <summary>
        /// Tries to populate the question ID (mapped using matching main system ID) and sets whether answer is correct or incorrect.
        /// </summary>
        public bool UpdateDataFromJSONString(string aJSONString, Dictionary<int, int> aMainSystemIDToQuestionIDMap)
        {
            var lInJson = JObject.Parse(aJSONString);
            return UpdateDataFromJSONString(lInJson, aMainSystemIDToQuestionIDMap);
        }

        /// <summary>
        /// Tries to populate the question ID (mapped using matching main system ID) and sets whether answer is correct or incorrect.
        /// </summary>
        public bool UpdateDataFromJSONString(JObject aJSONObject, Dictionary<int, int> aMainSystemIDToQuestionIDMap)
        {
            var lInJson = aJSONObject;
            this.MainSystemID = lInJson.Value<int>("AnswerOptionID");

            // Find the question inside this exam where this answer belongs to.
            var lForeignQuestionID = lInJson.Value<int>("QuestionID");
            this.QuestionID = aMainSystemIDToQuestionIDMap[lForeignQuestionID];

            this.AnswerText = lInJson.Value<string>("Text");
            this.AnswerText = this.AnswerText != null ? this.AnswerText.Trim() : "";
            this.DefaultSequence = lInJson.Value<int>("DefaultSequence");
            this.IsCorrect = lInJson.Value<bool>("IsCorrect");

            var imagePathStr = lInJson.Value<string>("ImageFilePath");
            if (imagePathStr != null && imagePathStr != "" && imagePathStr != "\"\"")
            {
                this.HasImage = true;

                // json has path like C / A1 / B / 1.png
                // but app saved it as C_A1_B_1.png
                var tmpRelativePath = System.IO.Path.Combine(AppConfig.AssetFolderRelativePath, System.Text.RegularExpressions.Regex.Replace(imagePathStr, "[/\\\\]+", "_"));
                var tmpAbsolutePath = FileUtility.GetAbsoluteFilePath(tmpRelativePath);

                // Only set image if it exists (could have failed to download)
                if (System.IO.File.Exists(tmpAbsolutePath))
                {
                    this.ImageFilePath = tmpRelativePath;
                }
                else
                {
                    AppLogger.Error("Image file for answer option ID " + this.MainSystemID.ToString() + " did not exist");
                    return false;
                }
            }
            else
            {
                this.HasImage = false;
                this.ImageFilePath = "";
            }

            return true;
        }

        public static List<AnswerOption> GetAnswerOptionsByQuestionIDList(List<int> aQuestionIDList)
        {
            var sql = string.Format("SELECT * FROM tblAnswerOption WHERE fkQuestionID IN({0})", string.Join(",", aQuestionIDList));
            return GetAnswerOptionsBySQL(sql);
        }

        public static Dictionary<int, int> GetMainSystemIDToAnswerOptionIDMap(int aExamID)
        {
            var lTempMapping = SQL.ExecuteIntIntDictionary(string.Format("SELECT tblAnswerOption.MainSystemID, pkAnswerOptionID FROM tblAnswerOption INNER JOIN tblQuestion ON tblAnswerOption.fkQuestionID = tblQuestion.pkQuestionID INNER JOIN tblExamQuestion ON tblQuestion.pkQuestionID = tblExamQuestion.fkQuestionID WHERE tblExamQuestion.fkExamID={0}", aExamID));
            return lTempMapping;
        }

        #endregion
    }
}
