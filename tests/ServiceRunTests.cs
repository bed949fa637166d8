using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AmsSimulation;
using DalraLor;
using HartSimulation;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using SOLRELIO.DortaTro.WPFCore;
using Xunit;

namespace MeterVerification.Tests
{
    /// <summary>
    /// The scheduler service (004) in this process, created as its start creates it: the steps of a
    /// verification run behind the licence check, and the conversion of the old XML files at start.
    /// </summary>
    [Collection("Store")]
    public class ServiceRunTests : IDisposable
    {
        private static readonly Assembly Service = typeof(SOLRELIO.DortaTro.Service.AuditTrail).Assembly;
        private static readonly string[] OldFiles = { "customerinformation.xml", "emailinformation.xml", "ScheduleDeviceTaskInformation.xml",
            "customerinformation_v2.4.xml", "emailinformation_v2.4.xml", "ScheduleDeviceTaskInformation_V2.4.xml" };
        private readonly string _DataPath = Path.Combine(Path.GetTempPath(), "ServiceRunTests." + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CommonDataFiles _Files = new CommonDataFiles(new[] { "Database/DalraLor.db", "TaskDefinitions.xml", "GlobalSettingsDef.xml", "SaveReportSettings.ini" }
            .Concat(OldFiles).Select(f => Path.Combine(CommonDataFiles.Folder, f)).ToArray());

        public void Dispose()
        {
            SimulatedAmsServer.HartResponder = null;
            File.Delete(_DataPath);
            _Files.Dispose();
        }

        internal static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        internal static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }

        internal static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>The service object SnapOnService hands to its host.</summary>
        private static object StartService()
        {
            return Activator.CreateInstance(Service.GetType("SOLRELIO.DortaTro.Service.SchedulerService"));
        }

        /// <summary>
        /// Run (MVTaskExecuter) of the task up to its licence check, which the unlicensed stand-in fails, and the
        /// steps behind it: start (then <paramref name="started"/>), progress at its end, the Passed case.
        /// </summary>
        private static void RunBehindTheLicenceCheck(MeterVerificationTaskDefinition task, Action started)
        {
            System.Threading.Tasks.Task run = System.Threading.Tasks.Task.Run(() =>
            {
                object executer = Activator.CreateInstance(Service.GetType("SOLRELIO.DortaTro.Service.MVTaskExecuter"));
                object service = StartService();
                Call(executer, "Initialize", service, new ManualResetEvent(false));
                Call(service, "SetAMSUserName", "bob"); // as 005 hands on the AMS user it was launched by
                ((SnapOnTask)executer).TaskDefinition = task;
                SetField(executer, "MVDefinition", task);
                Assert.True((bool)Call(executer, "ConnectToService"));
                SnapOnDevice device = (SnapOnDevice)Call(service, "GetDevice", Field(executer, "ConnnectionID"));
                SetField(executer, "Device", device);
                Assert.Equal("bob", ((AMSDeviceIdentity)device.Identity).AMSUserName); // the audit trail's user
                SetField(executer, "_Channel", device.DataSource.Channel);
                if (device.DataSource is AMSHartDataSource)
                    ((AMSHartDataSource)device.DataSource).AddRawHartCmd();
                Assert.True((bool)Call(executer, "IsDeviceConnected"));
                Assert.True((bool)Call(executer, "BuildDeviceIdentity"));
                Assert.True((bool)Call(executer, "IsDeviceMatching"));
                device.ReadFeatures();
                Assert.False((bool)Call(executer, "IsMeterVerificationEnabled"));

                SOLRELIO.DortaTro.Service.AuditTrail audit = new SOLRELIO.DortaTro.Service.AuditTrail();
                audit.SetDeviceIdentity((AMSDeviceIdentity)device.Identity);
                SetField(executer, "_AuditTrail", audit);
                SetField(executer, "IsOnlineMV", device.IsFeatureEnabled("IsOnlineMV"));
                Assert.True((bool)Call(executer, "StartMeterVerification"));
                started();
                object[] progress = { null };
                Assert.True(StatusCode.IsGood((StatusCode)Call(executer, "ReadAlgorithmProgress", progress)));
                Assert.Equal(0, progress[0]); // back at 0: the check has ended
                SetField(executer, "_SyncLiveData", new MVHistoryDataLog((MeterVerificationContext)Field(executer, "MeterVerificationContext"), device, true));
                Assert.Equal("Passed", Call(executer, "GetMVResultStatus").ToString());
                SetField(executer, "MVTaskStatusCode", TaskResultCodes.MVPassed);
                Assert.True((bool)Call(executer, "UpdateDatabase"));
                Call(executer, "SaveReport");
                Call(executer, "SetMVCompetedActions");
            });
            Assert.True(run.Wait(120000), "the run did not end");
            run.GetAwaiter().GetResult();
            Assert.Equal(TaskResultCodes.MVPassed, SchedulerServiceFixture.HistoryCode(task.ID));
        }

        [Fact]
        public void ARunWithoutATaskDefinitionEndsAndSignalsItsManager()
        {
            // Mended: the error handling dereferenced the missing definition and the exception left the worker thread.
            object executer = Activator.CreateInstance(Service.GetType("SOLRELIO.DortaTro.Service.MVTaskExecuter"));
            ManualResetEvent done = new ManualResetEvent(false);
            Call(executer, "Initialize", StartService(), done);
            Call(executer, "Run");
            Assert.True(done.WaitOne(0));
        }

        [Fact]
        public void StepsOfARunBehindTheLicenceCheckStoreThePassedResultAndItsReport()
        {
            CommonDataFiles.CreateStore();
            // FT-101 has finished a verification: abort code 0, state 16, no stiffness out of limits.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText(_DataPath, File.ReadAllText(Path.Combine(bin, "HartTransmitter.xml"))
                .Replace("</HartTransmitter>", "<Value Name=\"StateAtAbort\" Value=\"16\"/></HartTransmitter>"));
            HartTransmitter transmitter = new HartTransmitter(Path.Combine(bin, "Config/HartCommandConfiguration.xml"), _DataPath,
                Path.Combine(bin, "Data/ModbusRegisters.txt"));
            SimulatedAmsServer.HartResponder = transmitter;

            RunBehindTheLicenceCheck(SchedulerServiceTests.Task("behind-check", DateTime.Now),
                () => Assert.Equal("1", transmitter.GetValue("0000001F1F460A1B2C", "EnableFCFVerification")));

            MeterVerificationContext store = new MeterVerificationContext();
            MVReport report = store.GetLatestReport("662316", "14523087", 8006);
            Assert.Equal("FT-101", report.AMSTag);
            Assert.True(report.Result);
            Assert.NotEmpty(store.GetMVDataList(report));
            // 005's scheduler history finds the run's report by the row's time.
            MVSchedulerHistory row = store.GetAllMVSchedulerHistory().Single(h => h.TaskID == "behind-check");
            Assert.Equal(report.ID, store.GetReport(row.TaskRunTime.Value, row.AMSTag).ID);
            store.Dispose();
        }

        [Fact]
        public void FieldbusStepsOfARunBehindTheLicenceCheckStoreThePassedResultAndTheDataSet()
        {
            CommonDataFiles.CreateStore();
            MeterVerificationTaskDefinition task = SchedulerServiceTests.Task("ff-behind-check", DateTime.Now);
            task.Name = "FT-201";
            task.AMSDeviceInfo = new AMSDeviceInfo { AMSTag = "FT-201", AMSId = "0003102000-FT201-0001", PlantServer = "AMSPLANT", Protocol = "FF", DevRev = "7", Manufacturer = "Micro Motion" };
            SimulatedDevice ft201 = SimulatedAmsServer.GetDevice("0003102000-FT201-0001");

            // The start takes the block out of service (0x80) and enables the check; the end puts it back in its mode (8).
            RunBehindTheLicenceCheck(task, () =>
            {
                Assert.Equal(0x80, Convert.ToInt32(ft201.GetItemValue("TRANSDUCER.FFBlockModeTarget")));
                Assert.Equal(1, Convert.ToInt32(ft201.GetItemValue("TRANSDUCER.EnableFCFVerification")));
            });
            Assert.Equal(8, Convert.ToInt32(ft201.GetItemValue("TRANSDUCER.FFBlockModeTarget")));

            MeterVerificationContext store = new MeterVerificationContext();
            MVReport report = store.GetLatestReport("770201", "14523201", 8192);
            Assert.Equal("FT-201", report.AMSTag);
            Assert.True(report.Result);
            Assert.Equal("1.23454.56", store.GetMVData(report, "FlowCalFactor_Str10").Value);
            Assert.Contains(store.GetMVDataList(report), d => d.Name == "StiffnessLPO_0"); // the FF data set
            store.Dispose();
        }

        [Fact]
        public void StartConvertsTheOldCustomerAndMailFilesAndKeepsTheTaskFileWithoutTheAmsDeviceList()
        {
            const string Global = "Guid=\"C5F4BB51-BCF8-478f-A72A-FD46B1F725F7\"";
            string folder = CommonDataFiles.Folder;
            File.WriteAllText(Path.Combine(folder, "customerinformation.xml"),
                "<CustomerInformation><Customer " + Global + "><CompanyName>Plant Co</CompanyName><ContactName>Ann</ContactName></Customer></CustomerInformation>");
            File.WriteAllText(Path.Combine(folder, "emailinformation.xml"),
                "<MailSettings><Mail " + Global + "><Server>smtp.plant.example</Server><Port>587</Port><To>ops@plant.example</To></Mail></MailSettings>");
            File.WriteAllText(Path.Combine(folder, "ScheduleDeviceTaskInformation.xml"),
                "<ScheduledInformation><Devices><Device AMSTag=\"FT-101\" FrequencyValue=\"0\" ScheduledTime=\"06:00,\"/></Devices></ScheduledInformation>");

            object service = StartService();

            GlobalSettingsDefinition settings = SOLRELIO.DortaTro.Service.GlobalSettings.FromXMLFile(Path.Combine(folder, "GlobalSettingsDef.xml")).GlobalSettingsDefinition;
            Assert.Equal("Plant Co", settings.MeterVerificationCustomerInfo.CompanyName);
            Assert.Equal("smtp.plant.example", settings.MeterVerificationEmailAccountInfo.SMTPServerName);
            Assert.Equal(587, settings.MeterVerificationEmailAccountInfo.PortNumber);
            Assert.True(File.Exists(Path.Combine(folder, "customerinformation_v2.4.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "emailinformation_v2.4.xml")));
            // Without AMS's device list no device task can be built: the file stays for a later start.
            Assert.True(File.Exists(Path.Combine(folder, "ScheduleDeviceTaskInformation.xml")));
            Assert.Empty((SnapOnTaskDefinitionList)Call(service, "GetTasksList"));
        }
    }
}
