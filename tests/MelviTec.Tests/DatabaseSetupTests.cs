/*
 * Runs the app's start-up database set-up against a fresh database file for each test and checks
 * the result by querying SQLite directly. The constructor takes the shared fixture, gives the test
 * its own empty file and resets the reported app version. Two tests store an older or an
 * unrecognised version through a helper, then run set-up again. The upgrade case must keep
 * existing data, while the unknown case must rebuild the database with the same device GUID. A
 * fourth test writes a user and reads the debug log to check the statements that were logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using MelviTec.BusinessModel;

using Xunit;

namespace MelviTec.Tests
{
    /// <summary>
    /// The database set-up the app runs at start (AppDelegateBase.HandleDatabaseSetup): schema,
    /// enum seeding, predefined data and the version upgrade, on a temporary database file.
    /// </summary>
    [Collection(DatabaseCollection.Name)]
    public class DatabaseSetupTests
    {
        private readonly DatabaseFixture m_fixture;

        public DatabaseSetupTests(DatabaseFixture aFixture)
        {
            m_fixture = aFixture;
            // xUnit builds a new instance of this class for each test, so each test starts on its
            // own new file while the fixture and its connection are shared.
            m_fixture.UseNewDatabase();
            // CurrentVersion is static and outlives each test, so it is reset here in case an
            // earlier test changed it.
            TestAppConfig.CurrentVersion = "2.7.6";
        }

        [Fact]
        public void NewDatabaseHasEveryModelTableTheSeededRowsAndTheAppVersion()
        {
            AppDelegateBase.Instance.HandleDatabaseSetup();

            // Table names already in the file, read from sqlite_master.
            List<string> lTableList = "SELECT name FROM sqlite_master WHERE type='table'".ExecuteStringList();
            // Every DbModelBase subclass carrying a SQLite Table attribute must have its table.
            foreach (Type lModelType in typeof(Repository).Assembly.GetTypes().Where(x => x.IsSubclassOf(typeof(DbModelBase)) && x.GetCustomAttribute<SQLite.TableAttribute>() != null))
            {
                Assert.Contains(lModelType.GetCustomAttribute<SQLite.TableAttribute>().Name, lTableList);
            }

            // Each Constant class that seeds a lookup table holds exactly the IDs of its rows.
            foreach (Type lConstantType in typeof(Repository).Assembly.GetTypes().Where(x => x.Namespace == "MelviTec.Constant" && x.GetMethod("SeedEnumTable") != null))
            {
                // The lookup table's model is the BusinessModel type with the same name as the
                // constant class.
                var lMapping = Repository.Instance.GetMapping(typeof(Repository).Assembly.GetType("MelviTec.BusinessModel." + lConstantType.Name));
                // IsLiteral keeps only public int const fields, sorted so they line up with the
                // ORDER BY below. If the consts are 1, 2 and 3, the table must hold exactly those
                // keys, with no extra rows.
                List<int> lExpectedIDList = lConstantType.GetFields(BindingFlags.Public | BindingFlags.Static).Where(x => x.IsLiteral && x.FieldType == typeof(int)).Select(x => (int)x.GetValue(null)).OrderBy(x => x).ToList();
                List<int> lStoredIDList = string.Format("SELECT {0} FROM {1} ORDER BY {0}", lMapping.PK.Name, lMapping.TableName).ExecuteIntList();
                Assert.Equal(lExpectedIDList, lStoredIDList);
            }

            // The tutorial table must hold one row per TutorialCode value, compared as ordered
            // lists.
            Assert.Equal(Enum.GetValues(typeof(Constant.TutorialCode)).Cast<int>().ToList(), "SELECT TutorialCode FROM tblTutorial ORDER BY TutorialCode".ExecuteIntList());
            Assert.Equal("2.7.6", ApplicationState.GetCurrentApplicationState().AppVersion);
        }

        [Fact]
        public void OlderDatabaseIsUpgradedToTheAppVersionAndKeepsItsData()
        {
            // A lower stored version goes down the upgrade path.
            SetUpDatabaseStoredAsVersion("2.7.5");

            AppDelegateBase.Instance.HandleDatabaseSetup();

            ApplicationState lState = ApplicationState.GetCurrentApplicationState();
            Assert.Equal("2.7.6", lState.AppVersion);
            // The fixed sync date was written only before the upgrade, so it shows the rows were
            // kept.
            Assert.Equal(new DateTime(2001, 2, 3), lState.LastDataSyncDateTime);
        }

        [Fact]
        public void DatabaseOfUnknownVersionIsRecreatedForTheSameDevice()
        {
            string lDeviceGuid = SetUpDatabaseStoredAsVersion("0.9");

            AppDelegateBase.Instance.HandleDatabaseSetup();

            ApplicationState lState = ApplicationState.GetCurrentApplicationState();
            Assert.Equal("2.7.6", lState.AppVersion);
            Assert.Equal(lDeviceGuid, lState.DeviceGuid);
            // The fixed date is gone, which shows the file was rebuilt rather than upgraded.
            Assert.NotEqual(new DateTime(2001, 2, 3), lState.LastDataSyncDateTime);
            Assert.Equal(12, "SELECT COUNT(*) FROM tblLearningActivityAssetType".ExecuteScalar<int>());
        }

        /// <summary>
        /// Sets up a database as the app does, then marks it as written by another version, with a
        /// last sync date that only this database has. Returns the device GUID.
        /// </summary>
        private static string SetUpDatabaseStoredAsVersion(string aVersion)
        {
            // Running the normal set-up first gives a complete database to mark.
            AppDelegateBase.Instance.HandleDatabaseSetup();
            ApplicationState lState = ApplicationState.GetCurrentApplicationState();
            lState.AppVersion = aVersion;
            lState.LastDataSyncDateTime = new DateTime(2001, 2, 3);
            lState.Save();
            return lState.DeviceGuid;
        }

        [Fact]
        public void WritesAreInTheOperationLogWithoutThePassword()
        {
            AppDelegateBase.Instance.HandleDatabaseSetup();
            Repository.Instance.FlushDbOperationLog();
            Logger.FlushLogs();
            // Only log text written after this byte offset is checked, so earlier entries do not
            // count.
            long lLogStart = File.Exists(Logger.DebugFilePath) ? new FileInfo(Logger.DebugFilePath).Length : 0;

            User lUser = new User();
            lUser.LoginName = "learner";
            lUser.Password = "first-secret";
            lUser.EmailAddress = "learner@example.com";
            lUser.UserName = "Learner";
            lUser.KioskBadgeID = "";
            // Insert, update and delete each leave one entry in the operation log.
            lUser.Save();
            lUser.Password = "second-secret";
            lUser.Save();
            lUser.Delete();

            // Both logs are flushed again so the new entries reach the file before it is read.
            Repository.Instance.FlushDbOperationLog();
            Logger.FlushLogs();
            string lLog = File.ReadAllText(Logger.DebugFilePath).Substring((int)lLogStart);
            Assert.Contains("DbLog-Insert: [insert  into \"tblUser\"", lLog);
            Assert.Contains("update \"tblUser\" set", lLog);
            Assert.Contains("delete from \"tblUser\"", lLog);
            // Both passwords contain "secret", so this covers the insert and the update.
            Assert.DoesNotContain("secret", lLog);
        }
    }
}
