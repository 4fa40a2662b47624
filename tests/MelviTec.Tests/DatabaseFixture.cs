using System;
using System.IO;

using MelviTec.BusinessModel;

using Xunit;

namespace MelviTec.Tests
{
    /// <summary>
    /// The core keeps one database connection (Repository.Instance) for the whole process, so
    /// every test that touches the database belongs to this collection and runs one at a time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
        public const string Name = "Database";
    }

    public class DatabaseFixture : IDisposable
    {
        public DatabaseFixture()
        {
            TestPlatform.Register();
        }

        /// <summary>
        /// Points the core at a new empty database file under the test folder and opens it there;
        /// opening it runs Repository.CreateDatabase, which builds the schema.
        /// </summary>
        public void UseNewDatabase()
        {
            string lDatabaseFolder = Path.Combine(TestFileUtility.RootFolder, "Library");
            Directory.CreateDirectory(lDatabaseFolder);
            ConnectionString.SetDBPath(Path.Combine(lDatabaseFolder, Guid.NewGuid().ToString("N") + ".db3"));
            Repository.RecreateDB();
        }

        public void Dispose()
        {
            Repository.Instance.Close();
            Directory.Delete(TestFileUtility.RootFolder, true);
        }
    }
}
