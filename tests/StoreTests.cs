/*
 * Tests for the meter-verification store and the code that reads it. Each test gets a fresh store:
 * the fixture saves and removes the store file and two INI files, builds the store from the schema
 * script shipped beside the test binaries, and puts the saved bytes back on dispose. Most tests
 * write rows through one MeterVerificationContext, dispose it, and read back through a new one, so
 * the values come from the file. Other tests cover the scheduler's CSV export, the history lists,
 * the share-login error text and a meter-log sync against a simulated AMS server. The "Store"
 * collection keeps these tests from running in parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using AmsSimulation;
using DalraLor;
using HartSimulation;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using Xunit;

namespace MeterVerification.Tests
{
    /// <summary>
    /// Files of the common-data folder (store, INI settings) the tests replace: each is saved when
    /// the test starts and put back when it ends. The store is created from the shipped schema.
    /// </summary>
    public sealed class CommonDataFiles : IDisposable
    {
        /// <summary>
        /// Fixed folder under the machine-wide application-data folder, so every test and the code
        /// under test share one location for the store and INI files.
        /// </summary>
        public static readonly string Folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GALRAVIO", "AMS Snap-On", "Meter Verification");
        public static readonly string DatabasePath = Path.Combine(Folder, "Database", "DalraLor.db");
        /// <summary>
        /// Maps each replaced path to its content at construction, or to null when the file did not
        /// exist; Dispose treats null as "leave deleted".
        /// </summary>
        private readonly Dictionary<string, byte[]> _Saved = new Dictionary<string, byte[]>();

        public CommonDataFiles(params string[] files)
        {
            // The Database folder must exist before CreateStore opens a connection, because SQLite
            // creates the file but not its folder.
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            // Removes a rollback journal left beside the store, so no old journal sits next to the
            // fresh file.
            File.Delete(DatabasePath + "-journal");
            foreach (string file in files)
            {
                // The file is read before it is deleted, so the dictionary holds its content from
                // before the test.
                _Saved[file] = File.Exists(file) ? File.ReadAllBytes(file) : null;
                File.Delete(file);
            }
        }

        /// <summary>Creates the store as the installer does, from 006's DalraLor.sql.</summary>
        public static void CreateStore()
        {
            // The whole script runs as one command, so it can hold several statements; opening the
            // connection creates the empty file first.
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "DalraLor.sql"));
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3;"))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(schema, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            // Deletes whatever the test left at each path, then writes back the saved bytes; a
            // path saved as null stays deleted.
            foreach (KeyValuePair<string, byte[]> saved in _Saved)
            {
                File.Delete(saved.Key);
                if (saved.Value != null)
                {
                    File.WriteAllBytes(saved.Key, saved.Value);
                }
            }
        }
    }

    /// <summary>
    /// 006's store (MeterVerificationContext over the fixed common-data path), its INI settings,
    /// the share login, the meter-log sync and the scheduler's CSV export of a stored run.
    /// </summary>
    [Collection("Store")]
    public class StoreTests : IDisposable
    {
        /// <summary>
        /// Fixed base time; tests offset it by whole hours to put reports in order.
        /// </summary>
        private static readonly DateTime Nine = new DateTime(2026, 12, 1, 9, 0, 0);
        /// <summary>
        /// Field initializers run before the constructor body, so the files are saved and removed
        /// before CreateStore builds the new store.
        /// </summary>
        private readonly CommonDataFiles _Files = new CommonDataFiles(CommonDataFiles.DatabasePath,
            Path.Combine(CommonDataFiles.Folder, "Settings.ini"), Path.Combine(CommonDataFiles.Folder, "SaveReportSettings.ini"));

        public StoreTests()
        {
            // xUnit makes a new instance for each test, so every test starts with an empty store.
            CommonDataFiles.CreateStore();
        }

        public void Dispose()
        {
            _Files.Dispose();
        }

        /// <summary>
        /// Every report shares one device ID and sensor serial, so lookups by those keys see them
        /// all; only ID, run, time and SourceType vary.
        /// </summary>
        private static MVReport Report(string id, int run, DateTime time, int sourceType)
        {
            return new MVReport { ID = id, CPHartUniqueID = "0000001F1F460A1B2C", SensorSerialNumber = "14523087", RunNumber = run,
                DateTime = time, SourceType = sourceType, Result = true, IsOffline = false, AMSTag = "FT-101" };
        }

        [Fact]
        public void AReportIsStoredWithItsDeviceTestInfoAndData()
        {
            // The writer is disposed before the reader opens, so the reader's asserts check rows
            // saved to the file, not objects held in memory.
            MeterVerificationContext writer = new MeterVerificationContext();
            writer.AddReport(Report("r1", 1, Nine, 2));
            writer.AddDeviceInfo(new MVDeviceInfo { ReportID = "r1", TransmitterModel = "5700", Tag = "FT101", TransmitterRevision = 53 });
            writer.AddTestInfo(new MVTestInfo { ReportID = "r1", Company = "ACME", TestedBy = "tech", MVDeviceOutput = 2 });
            writer.AddMVData(new MVData { ReportID = "r1", Name = "MVState", Value = "16" });
            writer.Save();
            writer.Dispose();

            MeterVerificationContext reader = new MeterVerificationContext();
            // 8006 is the device type code, the same value SyncTwice gives the device identity.
            MVReport report = reader.GetLatestReport("0000001F1F460A1B2C", "14523087", 8006);
            Assert.Equal("r1", report.ID);
            Assert.Equal(53, reader.GetDeviceInfo(report).TransmitterRevision);
            Assert.Equal(2, reader.GetTestInfo(report).MVDeviceOutput);
            Assert.Equal("16", reader.GetMVData(report, "MVState").Value);
            Assert.Equal(1, reader.GetOnlineMaxRunNumber("0000001F1F460A1B2C", "14523087", 8006));
            // A serial with no reports gives a maximum run number of 0, not an error.
            Assert.Equal(0, reader.GetOnlineMaxRunNumber("0000001F1F460A1B2C", "other", 8006));
            reader.Dispose();
        }

        [Fact]
        public void CustomerInfoComesFromTheLatestWizardRun()
        {
            MeterVerificationContext context = new MeterVerificationContext();
            // Trace: run1 is run 1, run2-late is run 2 at 11:00, run2-early is run 2 at 10:00, and
            // synced is run 3 with SourceType 0, so it is left out; the highest wizard run is 2,
            // and its later time is 11:00, which gives run2-late.
            context.AddReport(Report("run1", 1, Nine.AddHours(3), 2));
            context.AddReport(Report("run2-late", 2, Nine.AddHours(2), 2));
            context.AddReport(Report("run2-early", 2, Nine.AddHours(1), 2));
            context.AddReport(Report("synced", 3, Nine.AddHours(4), 0));

            // Highest run of the wizard's reports (SourceType 2), and of that run the latest time.
            Assert.Equal("run2-late", context.GetCustomerInfoReport("0000001F1F460A1B2C", "14523087", 8006).ID);
            context.Dispose();
        }

        [Fact]
        public void AChangeToALoadedEntityIsWrittenOnTheNextSave()
        {
            MeterVerificationContext context = new MeterVerificationContext();
            context.AddReport(Report("r1", 1, Nine, 2));
            context.AddMVData(new MVData { ReportID = "r1", Name = "MVState", Value = "1" });
            context.Save();
            // The value is changed only on the object that GetMVData returns, with no add call;
            // the second Save must still write it, and a fresh reader checks that.
            context.GetMVData(context.Report, "MVState").Value = "7";
            context.Save();
            context.Dispose();

            MeterVerificationContext reader = new MeterVerificationContext();
            Assert.Equal("7", reader.GetMVData(reader.GetLatestReport("0000001F1F460A1B2C", "14523087", 8006), "MVState").Value);
            reader.Dispose();
        }

        [Fact]
        public void TheSchedulersCsvExportWritesTheStoredRun()
        {
            MeterVerificationContext service = new MeterVerificationContext();
            // Two runs: r1 at 09:00 with MVState 16 and r2 an hour later with MVState 3.
            service.AddReport(Report("r1", 4, Nine, 2));
            service.AddMVData(new MVData { ReportID = "r1", Name = "MVState", Value = "16" });
            service.AddReport(Report("r2", 5, Nine.AddHours(1), 2));
            service.AddMVData(new MVData { ReportID = "r2", Name = "MVState", Value = "3" });
            service.Save();
            service.Dispose();
            // Writes to a temp file that is deleted once its rows are read.
            string csv = Path.Combine(Path.GetTempPath(), "StoreTests.csv");

            // As SaveReport.ExportSMVDataToCSVFile exports what 005's "Export to CSV" hands it (MainWindow.xaml.cs:377-378).
            MVReportDocument.WriteCsv(csv, Nine, "FT-101", MVScheduler.Global.MeterVerificationContext, MVScheduler.Global.ResourceProvider);

            // The export is read as UTF-16, with quoted fields separated by tabs, as the expected
            // rows show.
            string[] rows = File.ReadAllLines(csv, System.Text.Encoding.Unicode);
            File.Delete(csv);
            // The export is asked for the run at 09:00, so it must hold r1's value and not the
            // value of the later r2.
            Assert.Contains("\"MVState\"\t\"16\"", rows);
            Assert.DoesNotContain("\"MVState\"\t\"3\"", rows);
        }

        [Fact]
        public void HistoryListsKeepTheRunsAfterAnAbortedRunWithoutAReportOrDeviceInfo()
        {
            // Mended: an aborted run looked up any report of its tag (scheduler history) or a device info row (results);
            // without one the refresh stopped there.
            MeterVerificationContext store = new MeterVerificationContext();
            // Two history rows of one task, added later-first, with no report in the store yet;
            // the list must still show both, newest first.
            store.AddMVSchedulerTaskStatusInfo(new MVSchedulerHistory { TaskID = "t", AMSTag = "FT-101", TaskRunTime = Nine.AddHours(1), TaskStatusCode = 4, ReasonCode = 3 });
            store.AddMVSchedulerTaskStatusInfo(new MVSchedulerHistory { TaskID = "t", AMSTag = "FT-101", TaskRunTime = Nine, TaskStatusCode = 4, ReasonCode = 0 });
            store.Save();
            MVScheduler.MainWindowViewModel window = new MVScheduler.MainWindowViewModel();
            window.UpdateSchedulerHistoryWindow();
            Assert.Equal(new[] { Nine.AddHours(1), Nine }, window.SchedulerHistoryList.Select(h => h.schedulerHistoryTime));

            // Reports whose runs have abort codes, with no device info rows; UpdateHistoryWindow
            // must list both runs, newest first.
            store.AddReport(Report("r1", 1, Nine, 2));
            store.AddMVData(new MVData { ReportID = "r1", Name = "AbortCode", Value = "0" });
            store.AddReport(Report("r2", 2, Nine.AddHours(1), 2));
            store.AddMVData(new MVData { ReportID = "r2", Name = "AbortCode", Value = "3" });
            store.Save();
            store.Dispose();
            window.UpdateHistoryWindow();
            Assert.Equal(new[] { Nine.AddHours(1), Nine }, window.HistoryList.Select(h => h.HistoryTime));
        }

        [Fact]
        public void AShareLoginWithoutNetworkReportsTheErrorText()
        {
            string language = Path.Combine(Path.GetTempPath(), "StoreTests.lang");
            // Language file of key=value lines; the provider keeps the texts after Load, so the
            // file can be deleted at once.
            File.WriteAllText(language, "BadNetPath=The network path was not found\nNotConnected=Not connected\n");
            DPI.Localization.ResourceProvider resources = new DPI.Localization.ResourceProvider();
            resources.Load(language);
            File.Delete(language);

            using (ConnectToRemote remote = new ConnectToRemote(resources))
            {
                // The share cannot be reached in the test, so the method returns the localized
                // BadNetPath text rather than throwing; disconnecting an unconnected server
                // returns the NotConnected text.
                Assert.Equal("The network path was not found", remote.connectToRemote(@"\\server\share\dir", "user", "pw"));
                Assert.Equal("Not connected", remote.disconnectRemote("server"));
            }
        }

        [Fact]
        public void MeterLogSyncStoresTheRunOnce()
        {
            // Run off xunit's synchronization context, as the program runs it on a worker thread.
            System.Threading.Tasks.Task sync = System.Threading.Tasks.Task.Run(() => SyncTwice());
            // Wait returns false after 60 seconds; GetResult then rethrows any exception from
            // SyncTwice, such as a failed assert, without wrapping it.
            Assert.True(sync.Wait(60000), "sync did not finish");
            sync.GetAwaiter().GetResult();
        }

        private static void SyncTwice()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // The simulated server answers HART requests through this transmitter; it is set
            // before the channel connects.
            SimulatedAmsServer.HartResponder = new HartTransmitter();
            AMSChannelMaster channel = new AMSChannelMaster("/DeviceId/0000001F1F460A1B2C/Param/");
            Assert.True(channel.Connect("AMSPLANT"));
            try
            {
                NamedProperties properties = new NamedProperties();
                properties["CONNECTION_TYPE"] = "dpi.SnapOn.Hart";
                AMSHartDataSource source = new AMSHartDataSource(properties, null);
                // Both configuration paths are set before Initialize, which is given the connected
                // channel.
                source.ConfigurationPath = Path.Combine(bin, "Config", "HartCommandConfiguration.xml");
                source.DDConfigurationPath = Path.Combine(bin, "AppData", "Devices", "SnapOn", "DD_SnapOn.xml");
                source.Initialize(channel);
                AMSDeviceIdentity identity = new AMSDeviceIdentity();
                // The identity matches the keys the other tests query with (device ID, sensor
                // serial, type code 8006), so the synced run is filed under them.
                identity.VendorCode = 31;
                identity.Address = 0;
                identity.DeviceTypeCode = 8006;
                identity.DeviceType = "hart";
                identity.DeviceID = "0000001F1F460A1B2C";
                identity.SensorSerialNumber = "14523087";
                source.Identity = identity;
                source.AddRawHartCmd();
                SOLRELIO.Core.DPIContainer container = new SOLRELIO.Core.DPIContainer();
                container.RegisterInstance<DPI.Localization.IResourceProvider>(new DPI.Localization.ResourceProvider());
                SnapOnDevice device = new SnapOnDevice(container, source);
                device.FDADeviceConfigurationPath = Path.Combine(bin, "AppData", "Devices", "SnapOn", "FDA_SnapOn.xml");
                device.DeviceConfigurationPath = Path.Combine(bin, "AppData", "Devices", "SnapOn", "UI_SnapOn.xml");
                // The device is initialized before ReadFeatures reads from the simulated
                // transmitter.
                device.Initialize();
                device.ReadFeatures();

                MeterVerificationContext context = new MeterVerificationContext();
                MVHistoryDataLog log = new MVHistoryDataLog(context, device, true);
                // First sync with an empty store: no report exists yet, and SyncData returns a new
                // report with a positive run number, which the test stores itself.
                MVReport report = log.SyncData();
                Assert.False(log.IsReportExists);
                Assert.True(report.RunNumber > 0);
                context.AddReport(report);
                context.Save();

                MVReport stored = context.GetLatestReport("0000001F1F460A1B2C", "14523087", 8006);
                Assert.Equal(report.ID, stored.ID);
                // A run stored by the sync has SourceType 0, unlike the wizard runs (2) in the
                // other tests.
                Assert.Equal(0, stored.SourceType);
                Assert.NotEmpty(context.GetMVDataList(stored));

                // A second sync on the same context finds the stored run: IsReportExists is true
                // and the online maximum equals its run number, so the run is stored only once.
                MVHistoryDataLog again = new MVHistoryDataLog(context, device, true);
                again.SyncData();
                Assert.True(again.IsReportExists);
                Assert.Equal(report.RunNumber, again.OnlineMaxRunNumber);
                context.Dispose();
            }
            finally
            {
                // The channel is shut down even when an assert fails.
                channel.Shutdown();
            }
        }
    }
}
