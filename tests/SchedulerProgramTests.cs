using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using MVScheduler;
using SOLRELIO.DortaTro.WPFCore;
using Xunit;

namespace MeterVerification.Tests
{
    /// <summary>
    /// The non-UI parts of the scheduler program (005): device gates, the pipe from the wizard (003),
    /// the AMS COM launch and the task list kept in step with the service.
    /// </summary>
    public class SchedulerProgramTests
    {
        /// <summary>
        /// Each pair lies on either side of a device type's firmware threshold: one revision below
        /// stays offline, and the threshold revision goes online. Type 8006 is online from revision
        /// 0. The unlisted type 99 stays offline even at revision 9.
        /// </summary>
        [Theory]
        [InlineData(36, 5, false)]
        [InlineData(36, 6, true)]
        [InlineData(8192, 5, false)]
        [InlineData(8192, 6, true)]
        [InlineData(52, 3, false)]
        [InlineData(52, 4, true)]
        [InlineData(65, 7, false)]
        [InlineData(65, 8, true)]
        [InlineData(8006, 0, true)]
        [InlineData(99, 9, false)]
        public void OnlineVerificationNeedsTheMinimumFirmware(int deviceTypeCode, int softwareRevision, bool online)
        {
            Assert.Equal(online, Global.IsOnlineDevice(deviceTypeCode, softwareRevision));
        }

        [Theory]
        [InlineData(52, true)]
        [InlineData(22272, true)]
        [InlineData(99, false)]
        [InlineData(0, false)]
        public void OnlyKnownDeviceTypesAreSupported(int deviceTypeCode, bool supported)
        {
            Assert.Equal(supported, Global.IsDeviceSupported(deviceTypeCode));
        }

        [Fact]
        public void TheWizardsAddTaskMessageArrivesWholeAndIsReadAsATask()
        {
            // A fresh pipe name per run keeps any scheduler listening on the usual name from
            // taking the message.
            string pipeName = "LaunchSchedulerFromMVPipe-" + Guid.NewGuid().ToString("N");
            List<string> received = new List<string>();
            // The handler runs on the server's thread. The semaphore lets the test wait for it
            // instead of sleeping.
            SemaphoreSlim arrived = new SemaphoreSlim(0);
            PipeServer server = new PipeServer();
            server.PipeMessage += text => { received.Add(text); arrived.Release(); };
            server.Listen(pipeName);
            // As 003's AddthisTestToSchedulerOperation builds it: quoted, longer than one 500-byte read.
            string format = (string)typeof(AddthisTestToSchedulerOperation).GetField("AddTaskXMLData", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(new AddthisTestToSchedulerOperation(null));
            // The 600-character field makes the message longer than one 500-byte read. The
            // assertions below show the server joins the pieces into one message.
            string xml = string.Format(format, "FT-101", "admin", "HART", new string('x', 600), "a note", "o", "c", "n", "1", "l", "a");

            Assert.True(new PipeClient().Send(xml, pipeName, 5000));
            Assert.True(arrived.Wait(5000));

            // Exactly one message arrives, equal to what was sent: split reads do not raise
            // several PipeMessage events.
            Assert.Equal(new[] { xml }, received);
            string amsUser;
            MeterVerificationTaskDefinition task = TaskEditing.ParseMVTaskData(received[0], out amsUser);
            Assert.Equal("FT-101", task.Name);
            Assert.Equal("admin", amsUser);
            Assert.Equal("a note", task.MeterVerificationTestInfo.TestNote);
            // Quoted XML without a task is not read as a task: parsing returns null.
            Assert.Null(TaskEditing.ParseMVTaskData("\"<Other/>\"", out amsUser));

            // A scheduler that does not run yet is started with it as its argument, as 005's App reads it.
            ProcessStartInfo start = new ProcessStartInfo("python3", "-c \"import sys; sys.stdout.write(sys.argv[1])\" /launchFromMV" + xml)
                { UseShellExecute = false, RedirectStandardOutput = true };
            // python3 prints its first argument, so the task has to survive process argument
            // quoting and the cutting-off of the "/launchFromMV" prefix.
            string argument = Process.Start(start).StandardOutput.ReadToEnd();
            task = TaskEditing.ParseMVTaskData(argument.Substring("/launchFromMV".Length), out amsUser);
            Assert.Equal("a note", task.MeterVerificationTestInfo.TestNote);
        }

        [Fact]
        public void ADeviceDroppedFromASavedGroupIsRemovedOnTheService()
        {
            ServiceCalls service = new ServiceCalls();
            Global.WCFConnection._ChannelProxy = (ISchedulerService)service.GetTransparentProxy();
            try
            {
                MeterVerificationGroupTaskDefinition saved = Group(Task("T-FT-102"), Task("T-FT-105"));
                Global.TaskDefinitionList = new SnapOnTaskDefinitionList { Task("T-FT-101"), saved };

                // The incoming group has lost T-FT-105. Only that device is removed on the
                // service, the saved group is trimmed in place, and the full list of two entries
                // is pushed.
                Global.UpdateOrCreateTaskList(new List<SnapOnTaskDefinition> { Task("T-FT-101"), Group(Task("T-FT-102")) });

                Assert.Equal(new[] { "T-FT-105" }, service.Removed);
                Assert.Equal(new[] { "T-FT-102" }, saved.DeviceList.Select(d => d.ID));
                Assert.Equal(2, service.Pushed.Count);
            }
            finally
            {
                Global.WCFConnection = null;
                Global.TaskDefinitionList = null;
            }
        }

        private static MeterVerificationTaskDefinition Task(string id)
        {
            // The ID without its two-character prefix becomes the name and tag, so "T-FT-101"
            // gives "FT-101".
            return new MeterVerificationTaskDefinition { ID = id, Name = id.Substring(2), AMSDeviceInfo = new AMSDeviceInfo { AMSTag = id.Substring(2) } };
        }

        private static MeterVerificationGroupTaskDefinition Group(params MeterVerificationTaskDefinition[] devices)
        {
            MeterVerificationGroupTaskDefinition group = new MeterVerificationGroupTaskDefinition { ID = "G-1", Name = "Group1" };
            group.DeviceList.AddRange(devices);
            return group;
        }

        /// <summary>
        /// Records the two service calls UpdateOrCreateTaskList makes (the scheduler service itself
        /// cannot list AMS devices here: that needs AMS COM).
        /// </summary>
        private class ServiceCalls : RealProxy
        {
            public readonly List<string> Removed = new List<string>();
            public SnapOnTaskDefinitionList Pushed;

            public ServiceCalls() : base(typeof(ISchedulerService))
            {
            }

            public override IMessage Invoke(IMessage message)
            {
                IMethodCallMessage call = (IMethodCallMessage)message;
                if (call.MethodName == "RemoveTask")
                {
                    Removed.Add((string)call.Args[0]);
                }
                else if (call.MethodName == "AddOrUpdateTaskList")
                {
                    Pushed = (SnapOnTaskDefinitionList)call.Args[0];
                }
                else
                {
                    // Any other service call fails the test.
                    throw new NotSupportedException(call.MethodName);
                }
                // Both calls return true with no out arguments.
                return new ReturnMessage(true, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
