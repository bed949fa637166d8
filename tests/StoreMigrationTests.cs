using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MeterVerification.Tests
{
    /// <summary>
    /// The migration tool (007) run as its user starts it: mono SQLiteSamples.exe &lt;database path&gt;.
    /// It works on the store at the fixed common-data path, which these tests set up and remove.
    /// </summary>
    [Collection("Store")]
    public class StoreMigrationTests : IDisposable
    {
        private static readonly string DatabasePath = SchedulerServiceFixture.DatabasePath;
        private static readonly string AccessPath = Path.Combine(SchedulerServiceFixture.StoreFolder, "FlowCalFactor.mdb");
        private readonly string _SavedStore;

        public StoreMigrationTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            if (File.Exists(DatabasePath))
            {
                _SavedStore = DatabasePath + ".saved";
                File.Copy(DatabasePath, _SavedStore, true);
                File.Delete(DatabasePath);
            }
            // A store as version 1 left it: no DatabaseVersion row and none of the 2.0 columns.
            Execute("CREATE TABLE MVReport (ID nvarchar(100) PRIMARY KEY, RunNumber INTEGER);" +
                    "CREATE TABLE MVTestInfo (ReportID nvarchar(100) PRIMARY KEY, Company char(20));" +
                    "CREATE TABLE MVDeviceInfo (ReportID nvarchar(100) PRIMARY KEY, TransmitterModel char(20) NOT NULL);" +
                    "CREATE TABLE MVSchedulerHistory (ID integer PRIMARY KEY AUTOINCREMENT, TaskID nvarchar(100) NOT NULL);" +
                    "CREATE TABLE DatabaseVersion (ID integer PRIMARY KEY AUTOINCREMENT, MajorVersion INTEGER, MinorVersion INTEGER, Description nvarchar(100));");
        }

        public void Dispose()
        {
            File.Delete(DatabasePath);
            File.Delete(AccessPath);
            if (_SavedStore != null)
            {
                File.Move(_SavedStore, DatabasePath);
            }
        }

        private static object Execute(string sql, params object[] values)
        {
            return SchedulerServiceFixture.Query(sql, values);
        }

        private static void RunTool()
        {
            string tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLiteSamples.exe");
            // The tool is given the path as written on Windows; MONO_IOMAP maps the backslashes.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + tool + "\" \"" + DatabasePath.Replace('/', '\\') + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetTempPath()
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        private static bool HasColumn(string table, string column)
        {
            return Convert.ToInt32(Execute("SELECT COUNT(*) FROM pragma_table_info(@p0) WHERE name = @p1", table, column)) == 1;
        }

        [Fact]
        public void UpgradeAddsTheVersion2ColumnsOnce()
        {
            RunTool();
            RunTool();

            Assert.True(HasColumn("MVReport", "ReportFormat"));
            Assert.True(HasColumn("MVReport", "NextScheduledTime"));
            Assert.True(HasColumn("MVTestInfo", "Location"));
            Assert.True(HasColumn("MVTestInfo", "AppService"));
            Assert.True(HasColumn("MVSchedulerHistory", "ReasonCode"));
            Assert.Equal(1, Convert.ToInt32(Execute("SELECT COUNT(*) FROM DatabaseVersion WHERE MajorVersion = @p0", 2)));
        }

        [Fact]
        public void StoreThatAlreadyHoldsDevicesIsStillUpgraded()
        {
            // With the old Access file present and devices already stored, the migration is skipped
            // but the schema upgrade must still run.
            File.WriteAllText(AccessPath, string.Empty);
            Execute("INSERT INTO MVDeviceInfo (ReportID, TransmitterModel) VALUES (@p0, @p1)", "r1", "5700");

            RunTool();

            Assert.True(HasColumn("MVReport", "ReportFormat"));
            Assert.Equal(1, Convert.ToInt32(Execute("SELECT COUNT(*) FROM MVDeviceInfo")));
        }
    }
}
