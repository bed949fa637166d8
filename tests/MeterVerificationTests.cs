using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AmsSimulation;
using DalraLor;
using HartSimulation;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;
using Xunit;

namespace MeterVerification.Tests
{
    /// <summary>
    /// The non-UI parts of the verification wizard (003): the launch identity, the start-up chain
    /// against the simulated AMS server and transmitter, the SMV export and the pipe to the scheduler.
    /// </summary>
    [Collection("Store")]
    public class MeterVerificationTests
    {
        /// <summary>The program's own output folder: its language file, device registry and configs.</summary>
        private static readonly string AppFolder = ProgramFolder();

        private static string ProgramFolder()
        {
            // Only '/' is trimmed, so a base directory ending in '\' would leave bin naming an
            // empty last segment and every Parent below would be one level short.
            DirectoryInfo bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            // The test output is assumed to sit four folders below the repository root. Its last
            // two folder names are reused, so tests/bin/<configuration>/<framework> maps to
            // 003_MeterVerification/bin/<configuration>/<framework>.
            string repo = bin.Parent.Parent.Parent.Parent.FullName;
            return Path.Combine(repo, "003_MeterVerification", "bin", bin.Parent.Name, bin.Name);
        }

        /// <summary>Runs on a worker thread, as the program's start-up does, off xunit's context.</summary>
        private static T OffContext<T>(Func<T> work)
        {
            // Task.Run leaves xunit's synchronization context, so nothing started inside can post
            // back to a context the test thread is blocking on.
            Task<T> task = Task.Run(work);
            // A faulted task makes Wait throw its AggregateException. The "timed out" message
            // therefore only appears when the work runs past 60 seconds.
            Assert.True(task.Wait(60000), "timed out");
            return task.Result;
        }

        /// <summary>The identity AMS's COM launch gives for FT-101, the simulated HART 5700.</summary>
        private static AMSDeviceIdentity LaunchFT101()
        {
            // The OPCMONIKER value becomes AMSDeviceID with "/Param/" appended, as the identity
            // test checks.
            return LaunchIdentity.GetDeviceCOMLaunch("<AMSDATA><PROTOCOL>HART</PROTOCOL><AMSTAG>FT-101</AMSTAG><PLANTSERVERNAME>AMSPLANT</PLANTSERVERNAME>" +
                "<AMSUSERNAME>bob</AMSUSERNAME><HART_DEVICE_TYPE>8006</HART_DEVICE_TYPE><HART_DEVICE_REVISION>1</HART_DEVICE_REVISION>" +
                "<OPCMONIKER>/DeviceId/0000001F1F460A1B2C</OPCMONIKER></AMSDATA>");
        }

        /// <summary>LoadResourceFile → StartOPCServer → InitializeDataSource → BuildDevice, as OnStartup runs them.</summary>
        private static MeterVerificationApplication Start(AMSDeviceIdentity identity)
        {
            MeterVerificationApplication app = new MeterVerificationApplication(identity, AppFolder, 1033);
            // The order matters: each step is asserted, so start-up stops at the first one that
            // returns false.
            app.LoadResourceFile();
            Assert.True(app.StartOPCServer());
            Assert.True(app.InitializeDataSource());
            Assert.True(app.BuildDevice());
            return app;
        }

        /// <summary>Start, then what CheckDeviceValidity sets behind its licence check (the stand-in's device ID
        /// and sensor serial number) and ReadFeatures, as CreateShell goes on.</summary>
        private static SnapOnDevice StartBehindTheLicenceCheck()
        {
            MeterVerificationApplication app = Start(LaunchFT101());
            AMSDeviceIdentity identity = (AMSDeviceIdentity)app.Device.Identity;
            // GetReport later looks up the stored run by these same device ID and sensor serial
            // number values.
            identity.DeviceID = "662316";
            identity.SensorSerialNumber = "14523087";
            // ReadFeatures runs after the identity fields are set, as CreateShell does after
            // CheckDeviceValidity.
            app.ReadFeatures();
            return (SnapOnDevice)app.Device;
        }

        /// <summary>
        /// The protocol is matched without regard to case ("ff" and "FF" give the same code). An
        /// unrecognised protocol gives 0 even for an AMS ID that yields 8006 under HART.
        /// </summary>
        [Theory]
        [InlineData("AMS:xxxxxx003100081F460A1B2C", "HART", 8006)]
        [InlineData("AMS:xxxxxx12000310570001AB", "ff", 22272)]
        [InlineData("AMS:xxxxxx12000310570001AB", "FF", 22272)]
        [InlineData("AMS:xxxxxx003100081F460A1B2C", "modbus", 0)]
        public void DeviceTypeCodeIsReadFromTheAmsId(string amsId, string protocol, int typeCode)
        {
            Assert.Equal(typeCode, LaunchIdentity.ParseAndGetDeviceTypeCode(amsId, protocol));
        }

        [Fact]
        public void ComLaunchXmlGivesTheDeviceIdentity()
        {
            AMSDeviceIdentity identity = LaunchFT101();

            Assert.Equal("FT-101", identity.AMSTag);
            Assert.Equal("AMSPLANT", identity.PlantServer);
            Assert.Equal("bob", identity.AMSUserName);
            Assert.Equal(8006, identity.DeviceTypeCode);
            Assert.Equal("/DeviceId/0000001F1F460A1B2C/Param/", identity.AMSDeviceID);
            // A missing element gives null, not an empty string.
            Assert.Null(LaunchIdentity.GetDataFromXml("<AMSDATA/>", "AMSTAG"));
        }

        [Fact]
        public void CommandLineFieldbusLaunchIsCompletedFromTheDeviceListAndAddressedByBlock()
        {
            string list = Path.Combine(CommonDataFiles.Folder, "AMSDeviceList.xml");
            using (new CommonDataFiles(list))
            {
                // The first entry has a different AMSId, so the fields must come from the entry
                // whose AMSId matches, not from the first one in the list.
                File.WriteAllText(list, "<Devices><Device AMSId=\"00310008ABCD0001\" AMSTag=\"OTHER\" DevRev=\"1\" Protocol=\"HART\"/>" +
                    "<Device AMSId=\"12000310570001AB\" AMSTag=\"FT-201\" DevRev=\"7\" Protocol=\"ff\"/></Devices>");

                // The first argument is the executable name. The others carry their value straight
                // after the /d, /u and /s prefixes.
                AMSDeviceIdentity identity = LaunchIdentity.GetDeviceCommandLineLaunch(
                    new[] { "MeterVerification.exe", "/dAMS:xxxxxx12000310570001AB", "/ubob", "/sAMSPLANT" });

                Assert.Equal("FT-201", identity.AMSTag);
                // DevRev from the matched list entry becomes SoftwareRevision.
                Assert.Equal(7, identity.SoftwareRevision);
                Assert.Equal(22272, identity.DeviceTypeCode);
                // A fieldbus ID keeps its "AMS:" form and gains "/BLOCK/", where a HART COM launch
                // gains "/Param/".
                Assert.Equal("AMS:xxxxxx12000310570001AB/BLOCK/", identity.AMSDeviceID);
            }
        }

        [Fact]
        public void StartUpRefusesTheUnlicensedStandInAtTheLicenceCheck()
        {
            AMSDeviceIdentity identity = LaunchFT101();
            // FeatureKey is set before start-up so that the final assertion shows start-up
            // overwrote it.
            identity.FeatureKey = 2048;

            bool valid = OffContext(() =>
            {
                MeterVerificationApplication app = Start(identity);
                // The name the wizard's licence gates compare (MethodWidget, TestDefinitionPage).
                Assert.Equal(AppConstants.SMVLicenseType.NotApplicable.ToString(), ((SnapOnDevice)app.Device).SMVLicenseType);
                return app.CheckDeviceValidity();
            });

            Assert.False(valid);
            // The licence words were read from the connected transmitter and hold no MV bit.
            Assert.Equal(0, identity.FeatureKey);
        }

        [Fact]
        public void WizardBehindTheLicenceCheckHasItsPagesMediatorsOperationsAndItems()
        {
            OffContext(() =>
            {
                SnapOnDevice device = StartBehindTheLicenceCheck();
                // CreateShell's controller; the wizard's own (MethodWidgetController) gets the same definition.
                WidgetController controller = new WidgetController(device) { Definition = device.DeviceConfiguration.GetWidgetDefinition("MeterWidgetVerification") };
                MethodWidgetDefinition wizard = (MethodWidgetDefinition)controller.Definition;
                // The default path is found under the wizard's "methodPaths" element by the name
                // DefaultMethodPath gives.
                ConfigurationElement path = (ConfigurationElement)((ConfigurationElement)wizard.GetElement("methodPaths")).GetElement(wizard.DefaultMethodPath);
                // The pages must appear in exactly this order, which is the order the wizard steps
                // through them.
                Assert.Equal(new[] { "DeviceInfoPage", "TestDefinitionPage", "MVStartPage", "MVResultPage", "MVReportPage" }, path.Children.Select(p => p.Name));
                Assert.Equal(typeof(MVStartPage), DPI.Util.TypeLoader.LoadType(((MethodPageDefinition)wizard.View.GetElement("MVStartPage")).Type));
                Assert.True(((MethodPageDefinition)wizard.View.GetElement("MVReportPage")).IsLast);

                // DeviceInfoPageMediator starts a thread naming WPF controls when built: here only its entry and class.
                Assert.NotNull(((ConfigurationElement)wizard.GetElement("mediators")).GetElement("DeviceInfoPageMediator"));
                Assert.Equal(typeof(DeviceInfoPageMediator), device.DeviceConfiguration.GetConfigElementType("DeviceInfoPageMediator"));
                MethodWidgetController popup = new MethodWidgetController(device) { Definition = device.DeviceConfiguration.GetWidgetDefinition("ViewPreviousTestResults") };
                popup.Initialize();
                Assert.IsType<ControlHideMediators>(popup.MediatorCollection["ControlHideMediators"]);
                popup.Dispose();

                Assert.IsType<MVStartOperation>(controller.GetOrCreateOperation("MVStartOperation"));
                // GetValue returns the boxed value as set. Assert.Equal(3, ...) passes only while
                // the counter stays an int.
                controller.SetValue("TestName", "Line 3");
                controller.SetValue("FCFValidationCounter", 3);
                Assert.Equal("Line 3", controller.GetValue("TestName"));
                Assert.Equal(3, controller.GetValue("FCFValidationCounter"));
                controller.Dispose();
                return true;
            });
        }

        [Fact]
        public void MeterLogSyncStoresARunLoggedOutOfLimitsAsFailed()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string data = Path.Combine(Path.GetTempPath(), "MeterVerificationTests." + Guid.NewGuid().ToString("N") + ".xml");
            // Two Value entries are inserted before the closing tag. If the file lacked
            // "</HartTransmitter>", Replace would change nothing and the run would not be out of
            // limits.
            File.WriteAllText(data, File.ReadAllText(Path.Combine(bin, "HartTransmitter.xml")).Replace("</HartTransmitter>",
                "<Value Name=\"StiffnessOutOfLimitsLPO\" Value=\"1\"/><Value Name=\"StiffnessOutOfLimitsRPO\" Value=\"1\"/></HartTransmitter>"));
            // HartResponder is static and shared with the other "Store" tests. The finally block
            // resets it to null so later tests get the default answers.
            SimulatedAmsServer.HartResponder = new HartTransmitter(Path.Combine(bin, "Config/HartCommandConfiguration.xml"), data, Path.Combine(bin, "Data/ModbusRegisters.txt"));
            try
            {
                using (new CommonDataFiles(CommonDataFiles.DatabasePath))
                {
                    CommonDataFiles.CreateStore();
                    OffContext(() =>
                    {
                        SnapOnDevice device = StartBehindTheLicenceCheck();
                        // DeviceInfoPageMediator.SyncGen5HistoryData for the meter's last logged run.
                        MeterVerificationContext store = MeterVerificationApplication.MeterVerificationContext;
                        MVHistoryDataLog log = new MVHistoryDataLog(store, device, false);
                        // The log index is taken from LastMVRunIndexNumber, so only the meter's
                        // last logged run is synced.
                        log.SetDataLogIndexModbus(device.ReadValue<ushort>("LastMVRunIndexNumber"));
                        MVReport run = log.SyncGen5Data();
                        log.SyncGen5DataModbusOvrHARTVars(run);
                        run.SourceType = (int)MeterVerificationHelpers.MVReportSource.MVReportSourceType.MVVerReportSource_Online;
                        store.AddReport(run);
                        store.Save();
                        return true;
                    });
                    // A fresh context reads back what Save wrote, not the application's in-memory
                    // store.
                    MeterVerificationContext stored = new MeterVerificationContext();
                    // The run is looked up by device ID, sensor serial number, 3 and device type
                    // 8006. The test expects its Result to be false.
                    Assert.False(stored.GetReport("662316", "14523087", 3, 8006).Result);
                    stored.Dispose();
                }
            }
            finally
            {
                SimulatedAmsServer.HartResponder = null;
                File.Delete(data);
            }
        }

        [Fact]
        public void ARunStoresTheComparedItemsAndTheNextComparisonFindsAZeroChange()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string data = Path.Combine(Path.GetTempPath(), "MeterVerificationTests." + Guid.NewGuid().ToString("N") + ".xml");
            // The meter re-zeroed since the run: its zero offset is no longer 0.05.
            File.WriteAllText(data, File.ReadAllText(Path.Combine(bin, "HartTransmitter.xml")).Replace("\"0.05\"", "\"0.07\""));
            try
            {
                using (new CommonDataFiles(CommonDataFiles.DatabasePath))
                {
                    CommonDataFiles.CreateStore();
                    OffContext(() =>
                    {
                        SnapOnDevice device = StartBehindTheLicenceCheck();
                        MethodWidgetController controller = new MethodWidgetController(device);
                        ReadConfigChangeVars(device, controller);
                        // This first read still goes to the default responder, because the
                        // modified file is only installed after the run is stored.
                        Assert.Equal(0.05f, controller.GetValue("FlowSignalOffsetAtZeroFlow"));
                        // MVStartPage's fields as its Enter sets them, then its UpdateDatabase steps.
                        MVStartPage page = new MVStartPage { Controller = controller };
                        // These private fields are set by reflection in the order Enter sets them.
                        // _Report is created last, with the others already in place.
                        ServiceRunTests.SetField(page, "_Device", device);
                        ServiceRunTests.SetField(page, "_Identity", device.Identity);
                        ServiceRunTests.SetField(page, "_ResourceProvider", device.ResourceProvider);
                        ServiceRunTests.SetField(page, "IsOnlineMV", device.IsFeatureEnabled("IsOnlineMV"));
                        ServiceRunTests.SetField(page, "_SyncLiveData", new MVHistoryDataLog(MeterVerificationApplication.MeterVerificationContext, device, false));
                        ServiceRunTests.SetField(page, "_Report", ServiceRunTests.Call(page, "CreateMVReport"));
                        ServiceRunTests.Call(page, "AddMVDataToDB");
                        MeterVerificationApplication.MeterVerificationContext.AddReport((MVReport)ServiceRunTests.Field(page, "_Report"));
                        MeterVerificationApplication.MeterVerificationContext.Save();

                        // Replacing the responder mid-test means the same device's next reads are
                        // answered from the modified file.
                        SimulatedAmsServer.HartResponder = new HartTransmitter(Path.Combine(bin, "Config/HartCommandConfiguration.xml"), data, Path.Combine(bin, "Data/ModbusRegisters.txt"));
                        ReadConfigChangeVars(device, controller);
                        page.SetConfigurationChangeStatus();
                        // Only the zero offset differs between the stored run and the new read.
                        // The zero flag must be set and the configuration flag must stay clear.
                        Assert.True((bool)ServiceRunTests.Field(page, "IsZeroChanged"));
                        Assert.False((bool)ServiceRunTests.Field(page, "IsConfigChanged"));
                        return true;
                    });
                }
            }
            finally
            {
                SimulatedAmsServer.HartResponder = null;
                File.Delete(data);
            }
        }

        /// <summary>As DeviceInfoPageMediator.ReadStaticItems: the items read from the device into the wizard's items.</summary>
        private static void ReadConfigChangeVars(SnapOnDevice device, MethodWidgetController controller)
        {
            SOLRELIO.Data.ItemValueResultCollection results;
            DiagnosticInfoCollection diagnostics;
            // Result statuses and diagnostics are ignored. Every returned item is copied by name,
            // whatever its status.
            device.Read(new OperationContext(), device.GetItemCollectionFromGroup("ConfigChangeVars"), out results, out diagnostics);
            foreach (SOLRELIO.Data.ItemValueResult result in results)
                controller.SetValue(result.Name, result.Value);
        }

        [Fact]
        public void SmvExportWritesPassedFailedAndAbortedRuns()
        {
            // The file name is fixed rather than unique, and the file is deleted once read.
            string csv = Path.Combine(Path.GetTempPath(), "MeterVerificationTests-SMV.csv");
            using (new CommonDataFiles(CommonDataFiles.DatabasePath))
            {
                CommonDataFiles.CreateStore();
                MeterVerificationContext store = MeterVerificationApplication.MeterVerificationContext;
                DateTime nine = new DateTime(2026, 12, 1, 9, 0, 0);
                // The runs are added out of time order (aborted is newest), so the export's
                // newest-first order cannot come from insertion order.
                AddRun(store, "aborted", 3, nine.AddHours(2), false, "3", "4", "0");
                // A run stored without the transmitter's software revision is exported with the others.
                AddRun(store, "failed", 2, nine.AddHours(1), false, "0", "16", "256", "");
                AddRun(store, "passed", 1, nine, true, "0", "16", "0");

                OffContext(() =>
                {
                    MeterVerificationApplication app = Start(LaunchFT101());
                    AMSDeviceIdentity identity = (AMSDeviceIdentity)app.Device.Identity;
                    // This ID equals the CPHartUniqueID of the stored runs, unlike the "662316"
                    // used by the other tests.
                    identity.DeviceID = "0000001F1F460A1B2C";
                    identity.SensorSerialNumber = "14523087";
                    ExportDataToCSVfile export = new ExportDataToCSVfile(new MethodWidgetController(app.Device));
                    export.ExportToCSV(csv).Wait();
                    return true;
                });
            }

            byte[] bytes = File.ReadAllBytes(csv);
            // The file is read as UTF-16 little-endian, matching the FF FE byte order mark
            // asserted below.
            string[] rows = File.ReadAllLines(csv, System.Text.Encoding.Unicode);
            File.Delete(csv);
            Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2).ToArray());
            // Device lines, column headers, then the runs newest first; column 7 is the SMV result.
            string[] results = rows.Select(r => r.Split('\t')).Where(cells => cells.Length > 6).Skip(1).Select(cells => cells[6]).ToArray();
            Assert.Equal(new[] { "\"Aborted\"", "\"Inlet and outlet stiffness out of limits\"", "\"Passed\"" }, results);
        }

        private static void AddRun(MeterVerificationContext store, string id, int run, DateTime time, bool result, string abortCode, string stateAtAbort, string output, string softwareRevision = "53")
        {
            store.AddReport(new MVReport { ID = id, CPHartUniqueID = "0000001F1F460A1B2C", SensorSerialNumber = "14523087", RunNumber = run,
                DateTime = time, Result = result, SourceType = 2, AMSTag = "FT-101" });
            store.AddMVData(new MVData { ReportID = id, Name = "AbortCode", Value = abortCode });
            store.AddMVData(new MVData { ReportID = id, Name = "StateAtAbort", Value = stateAtAbort });
            store.AddMVData(new MVData { ReportID = id, Name = "FRF_MV_OUTPUT", Value = output });
            store.AddMVData(new MVData { ReportID = id, Name = "AttachedCoreSoftwareRevision", Value = "4.1" });
            store.AddMVData(new MVData { ReportID = id, Name = "TransmitterSoftwareRevision", Value = softwareRevision });
            store.Save();
        }

        [Fact]
        public void AddToSchedulerFailsOverWhenNoSchedulerListens()
        {
            // No process listens on this pipe name, so Send must return false rather than wait
            // indefinitely.
            Assert.False(new PipeClient().Send("<AddTask/>", "MeterVerificationTests-NoScheduler", 200));
        }
    }
}
