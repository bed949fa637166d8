/*
 * Collects the current device's identity and a set of named form values, escapes them into an
 * AddTask XML document, and hands that document to the MVScheduler program. Execute reads the
 * identity from the controller's device and each value with GetItem, then formats them all into
 * AddTaskXMLData. It then checks whether an MVScheduler process is already running. If one is, the
 * text goes over a named pipe; otherwise the scheduler executable is started with the text on its
 * command line. Errors are logged rather than raised, and the wait cursor is restored either way.
 */
using System;
using System.Linq;
using DPI.DeviceUI;
using SOLRELIO.UI;
using System.Diagnostics;
using System.Windows.Input;
using SOLRELIO.DortaTro;



namespace MeterVerification
{
    /// <summary>
    /// Operation whose only work happens in Execute, which uses the controller passed to the
    /// constructor.
    /// </summary>
    public class AddthisTestToSchedulerOperation : OperationBase, IOperation, IDisposable
    {
        #region "Private Member Variables"

        public string ZeroChangeDetails;

        /// <summary>
        /// Same controller given to the base class; Execute reads the device identity and the data
        /// items through it.
        /// </summary>
        private SOLRELIO.UI.IWidgetController _Controller;

        /// <summary>
        /// The whole document is wrapped in literal double quotes so it travels as a single
        /// argument when passed on the scheduler's command line; the same quoted text is sent over
        /// the pipe. Inside, only single quotes are used: the argument splitting drops double quotes.
        /// </summary>
        private String AddTaskXMLData = "\"" +
                                              "<?xml version='1.0'?>" +
                                              "<AddTask>" +
                                                  "<AmsTag>{0}</AmsTag>" +
                                                  "<AmsUsername>{1}</AmsUsername>" +
                                                  "<Protocol>{2}</Protocol>" +
                                                  "<TestName>{3}</TestName>" +
                                                  "<TestNote>{4}</TestNote>" +
                                                  "<Owner>{5}</Owner>" +
                                                  "<CompanyName>{6}</CompanyName>" +
                                                  "<ContactName>{7}</ContactName>" +
                                                  "<Telephone>{8}</Telephone>" +
                                                  "<Location>{9}</Location>" +
                                                  "<ApplicationService>{10}</ApplicationService>" +
                                              "</AddTask>" +
                                          "\"";



        #endregion
        public AddthisTestToSchedulerOperation(SOLRELIO.UI.IWidgetController controller)
            : base(controller)
        {
            _Controller = controller;
        }
        #region "IOperation"
        public bool Execute()
        {

            try
            {
                // The wait cursor covers the whole hand-off and is reset to the arrow after the
                // try/catch, so an exception does not leave it showing.
                Mouse.OverrideCursor = Cursors.Wait;
                // The as cast yields null for any other identity type; the member reads below then
                // throw and land in the catch, so nothing is sent.
                AMSDeviceIdentity amsDeviceIdentity = _Controller.Device.Identity as AMSDeviceIdentity;

                // Get the AMS Device Identity
                String AMSTag = amsDeviceIdentity.AMSTag;
                String AMSUsername = amsDeviceIdentity.AMSUserName;
                String Protocol = amsDeviceIdentity.DeviceType;
                // Each form value is fetched by item name. A missing item leaves its string empty,
                // and Convert.ToString turns a null value into an empty string too, so every XML
                // element is still written, possibly empty.
                SOLRELIO.Data.DataItem DataItemTestName = _Controller.GetItem("TestName");
                String TestName = String.Empty;
                if (DataItemTestName != null)
                {
                    TestName = Convert.ToString(DataItemTestName.Value);
                }

                DataItemTestName = _Controller.GetItem("NoteText");
                String NoteText = String.Empty;
                if (DataItemTestName != null)
                {
                    NoteText = Convert.ToString(DataItemTestName.Value);
                }
                DataItemTestName = _Controller.GetItem("InstrumentOwner");
                String InstrumentOwner = String.Empty;
                if (DataItemTestName != null)
                {
                    InstrumentOwner = Convert.ToString(DataItemTestName.Value);
                }
                DataItemTestName = _Controller.GetItem("CompanyName");
                String CompanyName = String.Empty;
                if (DataItemTestName != null)
                {
                    CompanyName = Convert.ToString(DataItemTestName.Value);
                }
                DataItemTestName = _Controller.GetItem("ContactName");
                String ContactName = String.Empty;
                if (DataItemTestName != null)
                {
                    ContactName = Convert.ToString(DataItemTestName.Value);
                }

                DataItemTestName = _Controller.GetItem("Telephone");
                String Telephone = String.Empty;
                if (DataItemTestName != null)
                {
                    Telephone = Convert.ToString(DataItemTestName.Value);
                }

                DataItemTestName = _Controller.GetItem("Location");
                String Location = String.Empty;
                if (DataItemTestName != null)
                {
                    Location = Convert.ToString(DataItemTestName.Value);
                }
                DataItemTestName = _Controller.GetItem("ApplicationService");
                String ApplicationService = String.Empty;
                if (DataItemTestName != null)
                {
                    ApplicationService = Convert.ToString(DataItemTestName.Value);
                }
                System.Threading.Thread.Sleep(6);
                // Placeholders {0} to {10} map in order to the XML elements. Each value is escaped
                // first, so a company of A&B "Ltd" becomes A&amp;B &quot;Ltd&quot; and can neither
                // close an element nor end the surrounding double quotes.
                String strArgToSend = string.Format(AddTaskXMLData, EscapeValue(AMSTag), EscapeValue(AMSUsername), EscapeValue(Protocol), EscapeValue(TestName), EscapeValue(NoteText), EscapeValue(InstrumentOwner), EscapeValue(CompanyName), EscapeValue(ContactName), EscapeValue(Telephone), EscapeValue(Location), EscapeValue(ApplicationService));

                // The name match excludes the .exe extension. Any running instance counts, and
                // only one message is sent however many are found.
                Process[] myProcesses = Process.GetProcessesByName("MVScheduler");
                bool EnterLoop = true;
                if (myProcesses != null && myProcesses.Count() > 0)
                {
                    PipeClient pipeClient1 = new PipeClient();
                    // The running scheduler receives the same quoted XML text, without the launch
                    // switch, on the named pipe; the third argument is passed to PipeClient
                    // unchanged.
                    pipeClient1.Send(strArgToSend, "LaunchSchedulerFromMVPipe", 1000);
                    EnterLoop = false;
                }
                if (EnterLoop)
                {
                    // The switch is joined with no space, so the single argument reads
                    // /launchFromMV"<?xml ... with the quoted document directly after it.
                    strArgToSend = "/launchFromMV" + strArgToSend;
                    Process.Start(SnapOnApplication.GetAbsoultePath("\\MVScheduler.exe"), strArgToSend);

                }

            }
            catch (Exception ex)
            {
                // Any failure, from a wrong identity type to a failed pipe send or process start,
                // is only logged; the user sees no message.
                DPI.Log.Error("Exception occurred in AddthisTestToSchedulerOperation:Execute ", ex);
            }

            Mouse.OverrideCursor = Cursors.Arrow;

            // Returns true whether or not the task reached the scheduler.
            return true;
        }

        // Escapes XML special characters, including quotes, so a value cannot break the task XML or the command line.
        private static String EscapeValue(String value)
        {
            // SecurityElement.Escape replaces <, >, &, " and ' with entities; a null input comes
            // back as null, which string.Format writes as empty.
            return System.Security.SecurityElement.Escape(value);
        }

        #endregion
    }
}
