/*
 * Seeds the tutorial table with five fixed rows: PrepareInsert queues the statements in a static
 * list, and InsertData then runs each one through SQL.ExecuteNonQuery in the order it was queued.
 */
using System.Collections.Generic;
using MelviTec.BusinessModel;

namespace MelviTec.BusinessModel
{
	public static class DatabaseData
	{
		private static List<string> m_dataInsertions = new List<string>();

		public static void InsertPredefinedData()
		{
			// PrepareInsert must run first, because InsertData only walks whatever is already in
			// the list.
			PrepareInsert();
			InsertData();
		}

		private static void PrepareInsert()
		{
			// When a row with a conflicting key already exists, INSERT OR REPLACE deletes it and
			// inserts this one instead of raising an error.
			m_dataInsertions.Add("INSERT OR REPLACE INTO tblTutorial (pkTutorialID, TutorialCode, Description) VALUES (1, 1, 'Question Interface Tutorial')");
			m_dataInsertions.Add("INSERT OR REPLACE INTO tblTutorial (pkTutorialID, TutorialCode, Description) VALUES (2, 2, 'Exam Submission Tutorial')");
			m_dataInsertions.Add("INSERT OR REPLACE INTO tblTutorial (pkTutorialID, TutorialCode, Description) VALUES (3, 3, 'Exam Report Tutorial')");
			m_dataInsertions.Add("INSERT OR REPLACE INTO tblTutorial (pkTutorialID, TutorialCode, Description) VALUES (4, 4, 'Exam Delete Local Asset Tutorial')");
			m_dataInsertions.Add("INSERT OR REPLACE INTO tblTutorial (pkTutorialID, TutorialCode, Description) VALUES (5, 5, 'Swipe Question Tutorial')");
		}

		private static void InsertData()
		{
			foreach (string dataInsertion in m_dataInsertions)
			{
				SQL.ExecuteNonQuery(dataInsertion);
			}
		}
	}
}
