using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml.Serialization;
using SOLRELIO.Common;
using SOLRELIO.DortaTro.WPFCore;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using TaskScheduler = SOLRELIO.DortaTro.Service.Task.TaskScheduler;

// The service collection runs last: the store tests replace the store file it works on.
[assembly: TestCollectionOrderer("MeterVerification.Tests.ServiceCollectionLast", "MeterVerification.Tests")]

namespace MeterVerification.Tests
{
    /// <summary>
    /// The scheduler service (004, LantaRo.exe) run once for the collection as its user starts it:
    /// mono-service --no-daemon, MONO_IOMAP=all, on a fresh store at the common-data path. Files
    /// already there are put aside and restored. The store it starts with holds one run-once task
    /// that is more than a minute overdue.
    /// </summary>
    public sealed class SchedulerServiceFixture : IDisposable
    {
        public const string Address = "net.tcp://localhost:8742/SchedulerService";
        public const string OverdueTaskId = "overdue-at-start";
        public static readonly string StoreFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GALRAVIO", "AMS Snap-On", "Meter Verification");
        public static readonly string DatabasePath = Path.Combine(StoreFolder, "Database", "DalraLor.db");
        public static readonly string TaskFile = Path.Combine(StoreFolder, "TaskDefinitions.xml");
        public static readonly string SettingsFile = Path.Combine(StoreFolder, "GlobalSettingsDef.xml");
        private static readonly string[] SharedFiles = { DatabasePath, TaskFile, SettingsFile };
        private const string Saved = ".schedulertests";
        private Process _Service;
        private readonly string _LockFile = Path.Combine(Path.GetTempPath(), "LantaRo-tests.lock");

        public SchedulerServiceFixture()
        {
            // The port is checked before any store file is moved aside. A service already
            // listening would answer the tests, and its files must not be replaced under it.
            if (PortOpen())
            {
                throw new InvalidOperationException("Another scheduler service listens on " + Address);
            }
            try
            {
                Start();
            }
            catch
            {
                // Dispose after a failed start stops a service that did start and restores the
                // saved files. The exception is then rethrown to xunit.
                Dispose();
                throw;
            }
        }

        private void Start()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            foreach (string file in SharedFiles.Where(File.Exists))
            {
                // A saved copy left by an interrupted run is the original: keep it.
                if (!File.Exists(file + Saved))
                {
                    File.Copy(file, file + Saved);
                }
                // Deleting the file makes the service start on the store built below, not on one
                // left from earlier use.
                File.Delete(file);
            }
            // The tables come from the schema script copied next to the tests. They are made
            // before the service starts, so it finds them there.
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3;"))
            using (SQLiteCommand command = new SQLiteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "DalraLor.sql")), connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
            // Written before the service starts, so it is in the task list the service loads at
            // start-up.
            WriteOverdueTask();

            // The service's own folder: the test folder holds the scheduler UI's language file under the same name.
            string folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "004_SOLRELIODortaTroService", "bin", "Debug", "net48"));
            // -l puts the lock file where Dispose deletes it. --no-daemon keeps the service
            // running as this child process, so HasExited and the TERM signal sent in Dispose
            // reach it.
            ProcessStartInfo start = new ProcessStartInfo("mono-service", "-l:" + _LockFile + " -d:" + folder + " --no-daemon LantaRo.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = folder
            };
            // MONO_IOMAP=all lets Mono match the service's Windows-style paths to files on this
            // file system despite differences in case and separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            _Service = Process.Start(start);
            Poll(() => PortOpen() || _Service.HasExited, 30);
            Assert.False(_Service.HasExited, "the service ended at start");
            // Registered before any test runs, so this client receives every status push.
            Client = new SchedulerClient();
            // The overdue task runs on the first scan; let it end before tests change the scheduler.
            Assert.NotNull(HistoryCode(OverdueTaskId));
        }

        /// <summary>The first client registered, open for the whole collection.</summary>
        public SchedulerClient Client { get; private set; }

        /// <summary>The store as the scheduler saves it, with a run-once task due ten minutes ago.</summary>
        private static void WriteOverdueTask()
        {
            TaskScheduler scheduler = new TaskScheduler { Enabled = true };
            // Ten minutes in the past is well beyond the one minute after which the start-up scan
            // records a task as DueTimeInPast.
            MeterVerificationTaskDefinition task = SchedulerServiceTests.Task(OverdueTaskId, DateTime.Now.AddMinutes(-10));
            task.Name = "FT-102";
            scheduler.TriggerItems.Add(task);
            // The task types are listed so the derived tasks are written with their type names and
            // the loader can read them back.
            XmlSerializer serializer = new XmlSerializer(typeof(TaskScheduler), new[] { typeof(MeterVerificationTaskDefinition), typeof(MeterVerificationGroupTaskDefinition) });
            using (StreamWriter writer = new StreamWriter(TaskFile))
            {
                serializer.Serialize(writer, scheduler);
            }
        }

        private static bool PortOpen()
        {
            try
            {
                using (TcpClient client = new TcpClient("localhost", 8742))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static void Poll(Func<bool> done, int seconds)
        {
            // The condition is checked every 100 ms until it holds or time runs out. Poll returns
            // nothing, so callers assert the outcome themselves.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Runs a scalar query; values are bound to @p0, @p1, ... Enlist=False: under Mono a thread that opened a
        /// WCF channel (here the duplex client) keeps an active ambient transaction, which System.Data.SQLite
        /// would join and never commit.
        /// </summary>
        public static object Query(string sql, params object[] values)
        {
            // Each call opens and closes its own connection, so the test never holds the store
            // open between the service's writes.
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3;Enlist=False;"))
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>The status code the store recorded for a task, waiting for the row.</summary>
        public static int? HistoryCode(string taskId)
        {
            object code = null;
            // The lambda keeps the last value read. ExecuteScalar gives null while there is no row
            // yet, so polling goes on for up to 15 seconds.
            Poll(() => (code = Query("SELECT TaskStatusCode FROM MVSchedulerHistory WHERE TaskID = @p0", taskId)) != null, 15);
            // Null means no row appeared in time.
            return code == null ? (int?)null : Convert.ToInt32(code);
        }

        public void Dispose()
        {
            // The client goes first because it unregisters, and that needs the service still
            // running.
            if (Client != null)
            {
                Client.Dispose();
            }
            if (_Service != null && !_Service.HasExited)
            {
                // TERM first lets mono-service stop the service normally. Kill is used only if it
                // has not ended after 10 seconds.
                Process.Start("kill", "-TERM " + _Service.Id).WaitForExit();
                if (!_Service.WaitForExit(10000))
                {
                    _Service.Kill();
                    _Service.WaitForExit();
                }
            }
            if (_Service != null)
            {
                _Service.Dispose();
            }
            File.Delete(_LockFile);
            // A journal the stopped service left would be rolled into the next store made here.
            File.Delete(DatabasePath + "-journal");
            foreach (string file in SharedFiles)
            {
                // The files the tests made are deleted, and the originals moved back. A file that
                // did not exist before the run does not exist after it.
                File.Delete(file);
                if (File.Exists(file + Saved))
                {
                    File.Move(file + Saved, file);
                }
            }
        }
    }

    /// <summary>Collections run one after another (xunit.runner.json), so the store tests never overlap this one.</summary>
    public class ServiceCollectionLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // OrderBy is stable: the other collections keep their order, and only the one named
            // "SchedulerService" moves to the end. The name must match the CollectionDefinition
            // below.
            return testCollections.OrderBy(collection => collection.DisplayName == "SchedulerService" ? 1 : 0).ToList();
        }
    }

    [CollectionDefinition("SchedulerService")]
    public class SchedulerServiceCollection : ICollectionFixture<SchedulerServiceFixture>
    {
    }

    /// <summary>Records the status pushes one client receives.</summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class StatusRecorder : ICallbacks
    {
        /// <summary>
        /// Pushes arrive on WCF threads, because UseSynchronizationContext is false. Every read and
        /// write of the list therefore takes this lock.
        /// </summary>
        private readonly List<Tuple<string, string, int>> _Updates = new List<Tuple<string, string, int>>();

        public void MVStatusUpdate(MeterVerificationTaskDefinition mvTaskDef, string message, int progress, int status)
        {
            lock (_Updates)
            {
                _Updates.Add(Tuple.Create(mvTaskDef.ID, message, status));
            }
        }

        public void MVCurrentTabRefresh(SnapOnTaskDefinitionList TaskList)
        {
        }

        /// <summary>Messages received for the task so far.</summary>
        public List<string> Messages(string taskId)
        {
            lock (_Updates)
            {
                return _Updates.Where(u => u.Item1 == taskId).Select(u => u.Item2).ToList();
            }
        }

        /// <summary>Waits for the task's final update (non-zero status) and returns its code, 0 if none came.</summary>
        public int FinalCode(string taskId, int seconds = 15)
        {
            int code = 0;
            SchedulerServiceFixture.Poll(() =>
            {
                lock (_Updates)
                {
                    // The first update with a non-zero status counts as the final one. Updates
                    // with status 0 are progress messages.
                    code = _Updates.Where(u => u.Item1 == taskId && u.Item3 != 0).Select(u => u.Item3).FirstOrDefault();
                }
                return code != 0;
            }, seconds);
            return code;
        }
    }

    /// <summary>A duplex client as 002 and 005 make one: open, then RegisterCallback.</summary>
    public sealed class SchedulerClient : IDisposable
    {
        private readonly DuplexChannelFactory<ISchedulerService> _Factory;
        public readonly StatusRecorder Updates = new StatusRecorder();
        public readonly ISchedulerService Service;

        public SchedulerClient()
        {
            _Factory = new DuplexChannelFactory<ISchedulerService>(new InstanceContext(Updates), new NetTcpBinding(SecurityMode.None), new EndpointAddress(SchedulerServiceFixture.Address));
            Service = _Factory.CreateChannel();
            ((IClientChannel)Service).Open();
            // Registering is what makes the service send status pushes to this client. The call
            // must return true.
            Assert.True(Service.RegisterCallback());
        }

        public void Dispose()
        {
            // As 005 disconnects: unregister, then close (Abort: Close of the duplex session hangs a minute under Mono).
            try
            {
                Service.UnRegisterCallback();
            }
            catch (CommunicationException)
            {
                // the service is gone already
            }
            _Factory.Abort();
        }

        /// <summary>Drops the connection without unregistering, as a program that ends or crashes does.</summary>
        public void Vanish()
        {
            // The registration stays on the service. That is why the tests using this run after
            // the others.
            _Factory.Abort();
        }
    }

    /// <summary>A minimal SMTP server on loopback (free port) that keeps the DATA of each mail.</summary>
    public sealed class SmtpSink : IDisposable
    {
        /// <summary>
        /// Port 0 makes the system choose a free port, which Port reads back.
        /// </summary>
        private readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<string> _Mails = new List<string>();

        public SmtpSink()
        {
            _Listener.Start();
            // A background thread keeps an open accept from holding the test process. Dispose
            // stops the listener, so AcceptTcpClient throws and the loop ends.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)_Listener.LocalEndpoint).Port; } }

        public bool Received(string text)
        {
            lock (_Mails)
            {
                return _Mails.Any(m => m.Contains(text));
            }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = _Listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream()))
                    using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 localhost");
                        string line;
                        // Connections are served one at a time. Commands are read until QUIT or
                        // until the client closes.
                        while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT"))
                        {
                            if (line.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go ahead");
                                List<string> data = new List<string>();
                                // Body lines are read up to the lone "." and kept as sent.
                                while ((line = reader.ReadLine()) != null && line != ".")
                                {
                                    data.Add(line);
                                }
                                lock (_Mails)
                                {
                                    // Lines are joined with "\n", so Received can match text
                                    // spanning several lines only in that form.
                                    _Mails.Add(string.Join("\n", data));
                                }
                            }
                            // After DATA, line holds "." and the reply "250 OK" accepts the mail.
                            // Only EHLO gets the host name. Every other command gets "250 OK".
                            writer.WriteLine(line != null && line.StartsWith("EHLO") ? "250 localhost" : "250 OK");
                        }
                        writer.WriteLine("221 bye");
                    }
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        public void Dispose()
        {
            _Listener.Stop();
        }
    }

    /// <summary>Debian's pyftpdlib on loopback (free port), one user with write access to a fresh folder.</summary>
    public sealed class FtpServer : IDisposable
    {
        public const string User = "mv";
        public const string Password = "secret";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "mv-ftp-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        private readonly Process _Server;

        public FtpServer()
        {
            Directory.CreateDirectory(Folder);
            // A free port is found by binding port 0 and then releasing it for pyftpdlib.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _Server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + Port + " -w -d \"" + Folder + "\" -u " + User + " -P " + Password) { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is drained so the server never blocks on a full pipe.
            _Server.BeginErrorReadLine();
            // Waiting stops early if python3 exits, and the assert below then reports it.
            SchedulerServiceFixture.Poll(() => _Server.HasExited || Listening(), 10);
            Assert.True(Listening(), "pyftpdlib did not start");
        }

        private bool Listening()
        {
            try
            {
                using (new TcpClient("127.0.0.1", Port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // The server must be gone before its folder is deleted.
            if (!_Server.HasExited)
            {
                _Server.Kill();
                _Server.WaitForExit();
            }
            _Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>Tests that leave a registration of a vanished client behind run after the others, in the given rank.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RunAfterOthersAttribute : Attribute
    {
        public RunAfterOthersAttribute(int rank)
        {
            Rank = rank;
        }

        public int Rank { get; private set; }
    }

    public class RunAfterOthersOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // A test without the attribute ranks 0 and runs first. Ranked tests follow in rising
            // rank. xunit's reflection lookup takes the attribute's assembly-qualified name.
            return testCases.OrderBy(test => test.TestMethod.Method.GetCustomAttributes(typeof(RunAfterOthersAttribute).AssemblyQualifiedName)
                .Select(a => (int)a.GetConstructorArguments().First()).FirstOrDefault());
        }
    }

    [Collection("SchedulerService")]
    [TestCaseOrderer("MeterVerification.Tests.RunAfterOthersOrderer", "MeterVerification.Tests")]
    public class SchedulerServiceTests
    {
        private readonly ISchedulerService _Service;
        private readonly StatusRecorder _Updates;

        public SchedulerServiceTests(SchedulerServiceFixture fixture)
        {
            _Service = fixture.Client.Service;
            _Updates = fixture.Client.Updates;
        }

        /// <summary>
        /// Every task has tag FT-101 and the same AMS ID, so every run reaches the same device and
        /// ends the same way.
        /// </summary>
        public static MeterVerificationTaskDefinition Task(string id, DateTime due, int interval = -1)
        {
            return new MeterVerificationTaskDefinition
            {
                ID = id,
                Name = "FT-101",
                Enabled = true,
                Trigger = new TriggerSettingsDaily { TriggerTime = due, Interval = interval, Enabled = true },
                MeterVerificationTestInfo = new MeterVerificationTestInfo("Scheduled check", "test"),
                AMSDeviceInfo = new AMSDeviceInfo { AMSTag = "FT-101", AMSId = "0000001F1F460A1B2C", PlantServer = "AMSPLANT", Protocol = "HART", DevRev = "1", Manufacturer = "Micro Motion" }
            };
        }

        /// <summary>Adds a task due now, waits for its final status (seen by the given client) and removes it again.</summary>
        private int RunDueTask(string id, StatusRecorder updates = null)
        {
            // The task is due now, so the service runs it on its next scan.
            Assert.True(_Service.AddTask(Task(id, DateTime.Now)));
            try
            {
                return (updates ?? _Updates).FinalCode(id);
            }
            finally
            {
                // The task is removed in finally, so a failed wait does not leave a due task
                // behind for later tests.
                _Service.RemoveTask(id);
            }
        }

        [Fact]
        public void TasksAreAddedReadUpdatedAndRemovedAndKeptInTheTaskFile()
        {
            MeterVerificationTaskDefinition task = Task("crud", DateTime.Now.AddDays(1), 1);
            Assert.True(_Service.AddTask(task));
            // A second add with an ID that already exists is refused.
            Assert.False(_Service.AddTask(task)); // same ID

            Assert.Contains("crud", _Service.GetTasksList().Select(t => t.ID));
            MeterVerificationTaskDefinition read = Assert.IsType<MeterVerificationTaskDefinition>(_Service.GetTask("crud"));
            Assert.Equal("0000001F1F460A1B2C", read.AMSDeviceInfo.AMSId);
            // The file is read straight from disk, so this shows the service wrote it on the add.
            Assert.Contains("0000001F1F460A1B2C", File.ReadAllText(SchedulerServiceFixture.TaskFile));

            task.MeterVerificationTestInfo.TestName = "Renamed check";
            Assert.True(_Service.UpdateTask(task));
            Assert.Equal("Renamed check", ((MeterVerificationTaskDefinition)_Service.GetTask("crud")).MeterVerificationTestInfo.TestName);
            Assert.Contains("Renamed check", File.ReadAllText(SchedulerServiceFixture.TaskFile));

            Assert.True(_Service.RemoveTask("crud"));
            Assert.Null(_Service.GetTask("crud"));
            Assert.False(_Service.RemoveTask("crud"));
            Assert.DoesNotContain("crud", File.ReadAllText(SchedulerServiceFixture.TaskFile));
        }

        [Fact]
        public void TaskFileWrittenOnAddIsReadBackByTheLoaderTheServiceStartsWith()
        {
            DateTime due = DateTime.Now.AddDays(1);
            Assert.True(_Service.AddTask(Task("kept", due, 1)));
            try
            {
                TaskScheduler stored = TaskScheduler.FromXMLFile(SchedulerServiceFixture.TaskFile);

                MeterVerificationTaskDefinition kept = Assert.IsType<MeterVerificationTaskDefinition>(
                    stored.TriggerItems.Cast<SnapOnTaskDefinition>().Single(t => t.ID == "kept"));
                Assert.Equal("0000001F1F460A1B2C", kept.AMSDeviceInfo.AMSId);
                TriggerSettingsDaily trigger = Assert.IsType<TriggerSettingsDaily>(kept.Trigger);
                Assert.Equal(1, trigger.Interval);
                // Only whole seconds are compared.
                Assert.Equal(due.ToString("s"), trigger.TriggerTime.ToString("s"));
            }
            finally
            {
                _Service.RemoveTask("kept");
            }
        }

        [Fact]
        public void ScheduledVerificationOfTheUnlicensedDeviceStopsWithMVNotEnabled()
        {
            // That device does not have Meter Verification enabled. Each run connects, identifies
            // the device and then stops with MVNotEnabled.
            Assert.Equal(TaskResultCodes.MVNotEnabled, RunDueTask("scheduled"));

            List<string> messages = _Updates.Messages("scheduled");
            Assert.Contains("Establishing communication with the OPC server.", messages);
            Assert.Contains("Identifying the device.", messages);
            Assert.Equal("Meter Verification is not enabled on the device.", messages.Last());
            Assert.Equal(TaskResultCodes.MVNotEnabled, SchedulerServiceFixture.HistoryCode("scheduled"));
        }

        [Fact]
        public void TaskOverdueByMoreThanAMinuteAtStartIsRecordedAsDueTimeInPast()
        {
            // The fixture already waited for this row at start, before any test ran.
            Assert.Equal(TaskResultCodes.DueTimeInPast, SchedulerServiceFixture.HistoryCode(SchedulerServiceFixture.OverdueTaskId));
        }

        [Fact]
        public void DueTaskEndsWithSchedulerNotEnabledWhileTheSchedulerIsOff()
        {
            // The scheduler is turned back on in finally, because every later due task needs it
            // enabled.
            _Service.SetSchedulerSate(false);
            try
            {
                Assert.False(_Service.GetSchedulerState());
                Assert.Equal(TaskResultCodes.SchedulerNotEnabled, RunDueTask("disabled"));
            }
            finally
            {
                _Service.SetSchedulerSate(true);
            }
            Assert.True(_Service.GetSchedulerState());
            // The history row written while the scheduler was off is still there after it is
            // turned back on.
            Assert.Equal(TaskResultCodes.SchedulerNotEnabled, SchedulerServiceFixture.HistoryCode("disabled"));
        }

        [Fact]
        public void GlobalSettingsAreReturnedAndSavedToTheirFile()
        {
            _Service.UpdateGlobalSettings(new GlobalSettingsDefinition
            {
                MeterVerificationCustomerInfo = new MeterVerificationCustomerInfo("Owner", "Plant Co", "Ann", "555", "Hall 2", "Water")
            });

            Assert.Equal("Plant Co", _Service.GetGlobalSettingsDefinition().MeterVerificationCustomerInfo.CompanyName);
            GlobalSettingsDefinition stored = SOLRELIO.DortaTro.Service.GlobalSettings.FromXMLFile(SchedulerServiceFixture.SettingsFile).GlobalSettingsDefinition;
            Assert.Equal("Hall 2", stored.MeterVerificationCustomerInfo.Location);
        }

        [Fact]
        public void PasswordsAreBase64EncodedAndDecoded()
        {
            Assert.Equal("cMOkc3N3w7ZydA==", _Service.Base64Encode("pässwört"));
            Assert.Equal("pässwört", _Service.Base64Decode("cMOkc3N3w7ZydA=="));
            // Null decodes to an empty string, not an exception.
            Assert.Equal("", _Service.Base64Decode(null));
        }

        [Theory]
        [InlineData("0000001F1F460A1B2C", "HART", 0x1F46)]
        [InlineData("0003102000-FT201-0001", "FF", 0x2000)]
        [InlineData("0000001F1F460A1B2C", "Modbus", 0)]
        public void DeviceTypeCodeIsParsedFromTheAmsId(string amsId, string protocol, int typeCode)
        {
            Assert.Equal(typeCode, _Service.ParseAndGetDeviceTypeCode(amsId, protocol));
        }

        [Fact]
        public void ReportFolderTestWritesAndRemovesItsFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "mv-report-" + Guid.NewGuid().ToString("N"));
            try
            {
                string message;
                // The trailing space in the path is dropped: the folder appears without it, and
                // the test file inside is gone again.
                Assert.True(_Service.TestSaveReportToFolder(folder + " ", 0, out message));

                Assert.Equal("", message);
                Assert.True(Directory.Exists(folder));
                Assert.Empty(Directory.GetFiles(folder));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ReportFolderThatCannotBeCreatedIsRefusedWithAnErrorText()
        {
            // A folder below a file cannot be created.
            string file = Path.GetTempFileName();
            try
            {
                string message;
                Assert.False(_Service.TestSaveReportToFolder(Path.Combine(file, "Reports"), 0, out message));

                Assert.NotEmpty(message);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FtpReportDestinationTestWritesAndRemovesItsFile()
        {
            using (FtpServer ftp = new FtpServer())
            {
                string message;
                // The trailing space after "/Reports" is dropped here too. The folder is made
                // under the FTP user's root.
                Assert.True(_Service.TestSaveReportinFTP("/Reports ", "127.0.0.1", ftp.Port.ToString(), FtpServer.User, FtpServer.Password, 2, out message));

                Assert.Equal("", message);
                Assert.True(Directory.Exists(Path.Combine(ftp.Folder, "Reports")));
                Assert.Empty(Directory.GetFiles(Path.Combine(ftp.Folder, "Reports")));
            }
        }

        [Fact]
        public void FtpReportDestinationRefusesAWrongPasswordWithItsErrorText()
        {
            using (FtpServer ftp = new FtpServer())
            {
                string message;
                Assert.False(_Service.TestSaveReportinFTP("/Reports", "127.0.0.1", ftp.Port.ToString(), FtpServer.User, "wrong", 2, out message));

                Assert.Equal("The FTP server refused the user name or password.", message);
                // A refused login leaves the FTP root without any folder or file.
                Assert.Empty(Directory.GetFileSystemEntries(ftp.Folder));
            }
        }

        [Fact]
        public void RemoteClientConnectsReadsWritesAndDisconnectsTheStandInDevice()
        {
            NamedProperties connection = new NamedProperties
            {
                { "CONNECTION_TYPE", "dpi.SnapOn.Fieldbus" }, { "Protocol", "FF" }, { "AMSTag", "FT-201" }, { "AMSDeviceID", "0003102000-FT201-0001" },
                { "VENDOR_NAME", "Micro Motion" }, { "DEVICE_NAME", "2700 FF" }, { "VERSION", "7" }, { "PlantServerName", "AMSPLANT" }
            };
            string id;
            // The connection is described by the text form of the NamedProperties.
            Assert.True(WcfStatusCode.IsGood(_Service.Connect(new WcfOperationContext(), connection.ToString(), out id).StatusCode));
            try
            {
                Assert.Equal(8192, Convert.ToInt32(ReadItem(id, "DeviceTypeCode")));
                object before = ReadItem(id, "FFBlockModeTarget");
                WcfItemResult written;
                WcfDiagnosticInfo diagnostic;
                Assert.True(WcfStatusCode.IsGood(_Service.Write(id, new WcfOperationContext(), new WcfItemValue("FFBlockModeTarget", (byte)128), out written, out diagnostic)));
                Assert.Equal(128, Convert.ToInt32(ReadItem(id, "FFBlockModeTarget")));
                // The earlier target value is written back so later tests see it unchanged. The
                // result of this write is not checked.
                _Service.Write(id, new WcfOperationContext(), new WcfItemValue("FFBlockModeTarget", before), out written, out diagnostic);
            }
            finally
            {
                // Disconnect gives code 1 for a known connection. Once the connection is gone, it
                // gives -1 read as uint, 0xFFFFFFFF.
                Assert.Equal(1u, _Service.Disconnect(id).StatusCode.Code);
            }
            Assert.Equal(unchecked((uint)-1), _Service.Disconnect(id).StatusCode.Code); // gone
        }

        [Fact]
        public void RemoteClientReadsTheHartStandInThroughTheRawCommandGroup()
        {
            NamedProperties connection = new NamedProperties
            {
                { "CONNECTION_TYPE", "dpi.SnapOn.Hart" }, { "Protocol", "HART" }, { "AMSTag", "FT-101" }, { "AMSDeviceID", "0000001F1F460A1B2C" },
                { "VENDOR_NAME", "Micro Motion" }, { "DEVICE_NAME", "5700" }, { "VERSION", "1" }, { "PlantServerName", "AMSPLANT" }
            };
            string id;
            Assert.True(WcfStatusCode.IsGood(_Service.Connect(new WcfOperationContext(), connection.ToString(), out id).StatusCode));
            try
            {
                Assert.Equal(8006, Convert.ToInt32(ReadItem(id, "DeviceTypeCode")));
            }
            finally
            {
                _Service.Disconnect(id);
            }
        }

        private object ReadItem(string connectionId, string name)
        {
            WcfItemValueResult value;
            WcfDiagnosticInfo diagnostic;
            Assert.True(WcfStatusCode.IsGood(_Service.Read(connectionId, new WcfOperationContext(), new WcfItem(name), out value, out diagnostic)));
            return value.Value;
        }

        [Fact]
        public void ReadAndWriteOnAnUnknownConnectionAnswerInvalidConnection()
        {
            WcfItemValueResult value;
            WcfItemResult written;
            WcfDiagnosticInfo diagnostic;
            Assert.Equal(StatusCode.UNCERTAIN_INVALID_CONNECTION, _Service.Read("nobody", new WcfOperationContext(), new WcfItem("DeviceTypeCode"), out value, out diagnostic).Code);
            // The invalid-connection code is set on the item as well as on the call's result.
            Assert.Equal(StatusCode.UNCERTAIN_INVALID_CONNECTION, value.StatusCode); // the item's own code crosses the wire
            Assert.Equal(StatusCode.UNCERTAIN_INVALID_CONNECTION, _Service.Write("nobody", new WcfOperationContext(), new WcfItemValue("StiffnessLimitSetpoint", 4.5f), out written, out diagnostic).Code);
        }

        [Fact]
        public void DeviceListRequestFaultsWithoutTheAmsComServer()
        {
            // AMSGenericExports.DeviceParams is not registered: GetDeviceListFromAMS throws outside the call's try.
            Assert.ThrowsAny<CommunicationException>(() => _Service.GetAvailableDeviceList());
        }

        [Theory]
        [InlineData(0, TaskResultCodes.MVPassed, true)]
        [InlineData(1, TaskResultCodes.MVNotEnabled, true)]
        [InlineData(1, TaskResultCodes.MVPassed, false)]
        public void ResultMailGoesToTheTaskAccountUnlessOnlyFailuresAreWanted(int notificationType, int resultCode, bool sent)
        {
            using (SmtpSink smtp = new SmtpSink())
            {
                // Builds a task that mails the sink's port with the given notification type. The
                // password is stored encoded, as the service expects.
                Func<int, MeterVerificationTaskDefinition> task = type =>
                {
                    MeterVerificationTaskDefinition t = Task("mail", DateTime.Now);
                    t.MeterVerificationEmailAccountInfo = new MeterVerificationEmailAccountInfo { AccountName = "mv", EmailAddress = "mv@plant.example",
                        Password = _Service.Base64Encode("secret"), SMTPServerName = "127.0.0.1", PortNumber = smtp.Port, ToList = "ops@plant.example", NotificationType = type };
                    return t;
                };

                Assert.True(_Service.SendMail(task(notificationType), resultCode, "Result of FT-101", false));
                // A mail every account gets, sent after it, tells when the first one would have come.
                Assert.True(_Service.SendMail(task(0), TaskResultCodes.MVFailed, "Later result", false));
                SchedulerServiceFixture.Poll(() => smtp.Received("Later result") && (!sent || smtp.Received("Result of FT-101")), 15);

                Assert.True(smtp.Received("Later result"));
                Assert.Equal(sent, smtp.Received("Result of FT-101"));
                // The subject is the same whatever text is passed to SendMail.
                Assert.True(smtp.Received("Subject: Meter Verification report"));
            }
        }

        [Fact]
        [RunAfterOthers(1)] // the console client ends without unregistering
        public void ConsoleClientPrintsTheStatusPushesItReceives()
        {
            // The path is quoted so a space in the base directory stays part of it.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SOLRELIO.DortaTro.Client.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            List<string> output = new List<string>();
            Func<string, bool> printed = line => { lock (output) { return output.Contains(line); } };
            using (Process console = Process.Start(start))
            {
                console.OutputDataReceived += (s, e) => { lock (output) { output.Add(e.Data); } };
                console.BeginOutputReadLine();
                // Waiting for the ready line means the console has registered before the task runs
                // and sends its pushes.
                SchedulerServiceFixture.Poll(() => printed("Service is available. Press <ENTER> to exit."), 20);

                RunDueTask("console");
                SchedulerServiceFixture.Poll(() => printed("Callback Received: FT-101"), 5);

                // ENTER ends the console, which exits without unregistering.
                console.StandardInput.WriteLine();
                Assert.True(console.WaitForExit(10000));
                Assert.True(printed("Callback Received: FT-101"));
            }
        }

        [Fact]
        [RunAfterOthers(2)]
        public void UnregisteredClientGetsNoUpdatesWhileOthersKeepThem()
        {
            using (SchedulerClient leaving = new SchedulerClient())
            {
                // While registered, the second client receives the final status of "before".
                Assert.Equal(TaskResultCodes.MVNotEnabled, RunDueTask("before", leaving.Updates));
                Assert.True(leaving.Service.UnRegisterCallback());

                // Afterwards the fixture's client still receives pushes, but the client that left
                // gets none for "after".
                Assert.Equal(TaskResultCodes.MVNotEnabled, RunDueTask("after"));
                Assert.Empty(leaving.Updates.Messages("after"));
            }
        }

        [Fact]
        [RunAfterOthers(3)]
        public void ClientThatVanishesWithoutUnregisteringDoesNotStopPushesToOthers()
        {
            using (SchedulerClient staying = new SchedulerClient())
            {
                // This client's registration stays behind. The push to it has to fail without
                // stopping the push to "staying".
                new SchedulerClient().Vanish();

                Assert.Equal(TaskResultCodes.MVNotEnabled, RunDueTask("vanished", staying.Updates));
            }
        }
    }
}
