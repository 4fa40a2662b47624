using System;
using System.Linq;
using System.IO;

namespace MelviTec.BusinessModel
{
	///<summary>
	///Determines the location of the database file.
	///</summary>
	public class ConnectionString
	{
        //Determines the location of the database file.
        private static string GetDBPath()
        {
            //The location of the special folder where app data, downloads,
            //content... will be kept.
            string root = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            //Goes from documents folder to ../Library.
            string dbPath = Path.Combine(root, "..", "Library");
            //File name defaults to MelviTec.db3
            string fileName = string.Empty;

            // fileName is always empty here, so the default name below is used.
            if (string.IsNullOrEmpty(fileName))
            {
                return Path.Combine(dbPath, "MelviTec.db3");
            }

            return Path.Combine(dbPath, fileName);
        }

        /// <summary>
        /// Computed once when the type initializes; later changes take effect only through
        /// SetDBPath.
        /// </summary>
        private static string _dbPath = GetDBPath();

        /// <summary>
        /// Returns the current Db path used by the connection.
        /// </summary>
		public static string DBPath
		{
            get { return _dbPath; }
		}

        /// <summary>
        /// Sets a specific dbpath.
        /// </summary>
        public static void SetDBPath(string DBPath)
        {
            // The new path is stored as given, with no check; only connections opened after this
            // call can see it.
            _dbPath = DBPath;
        }
	}
}
