/*
 * Connects this machine to a remote Windows share with the given credentials through the Mpr.dll
 * networking functions, and reports the outcome as null on success or as a message text on
 * failure. The constructor fills a list that pairs Windows error codes with texts from the
 * resource provider. Both connect and disconnect turn a nonzero return code into text through that
 * list. A connect call first cancels any existing connection to the same host, then opens the new
 * one, and blocks until both have run. Dispose drops the provider and the list, so no connect or
 * disconnect should follow it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DPI.Localization;

namespace DalraLor
{
    public class ConnectToRemote : IDisposable
    {
        /// <summary>
        /// Supplies the localized texts; it is only read while the constructor builds the error
        /// list, so later resource changes do not reach that list.
        /// </summary>
        private IResourceProvider _ResourceProvider;

        /// <summary>
        /// Called with no owner window, no access-name buffers and flags 0, so no interactive
        /// prompt is requested and the connection is not stored in the user profile.
        /// </summary>
        [DllImport("Mpr.dll")]
        private static extern int WNetUseConnection(
        IntPtr hwndOwner,
        NETRESOURCE lpNetResource,
        string lpPassword,
        string lpUserID,
        int dwFlags,
        string lpAccessName,
        string lpBufferSize,
        string lpResult
            );

        /// <summary>
        /// The caller passes CONNECT_UPDATE_PROFILE so a remembered connection is also forgotten,
        /// and fForce false so the call fails rather than closing files that are still open.
        /// </summary>
        [DllImport("Mpr.dll")]
        private static extern int WNetCancelConnection2(
            string lpName,
            int dwFlags,
            bool fForce
            );

        /// <summary>
        /// Declared as a class with sequential layout so the marshaller hands WNetUseConnection a
        /// pointer to the native structure; only dwType and lpRemoteName are set before the call,
        /// and lpLocalName stays null so no drive letter is mapped.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NETRESOURCE
        {
            public int dwScope = 0;
            public int dwType = 0;
            public int dwDisplayType = 0;
            public int dwUsage = 0;
            public string lpLocalName;
            public string lpRemoteName = "";
            public string lpComment = "";
            public string lpProvider;
        }

        private const int CONNECT_INTERACTIVE = 0x00000008;
        private const int CONNECT_PROMPT = 0x00000010;
        private const int RESOURCETYPE_DISK = 0x00000001;
        private const int CONNECT_UPDATE_PROFILE = 0x00000001;

        /// <summary>
        /// Return codes of the two native calls; zero means success, and each listed code gets a
        /// text in the constructor.
        /// </summary>
        private const int NO_ERROR = 0;
        private const int ERROR_ACCESS_DENIED = 5;
        private const int ERROR_ALREADY_ASSIGNED = 85;
        private const int ERROR_BAD_DEVICE = 1200;
        private const int ERROR_BAD_NET_NAME = 67;
        private const int ERROR_BAD_PROVIDER = 1204;
        private const int ERROR_CANCELLED = 1223;
        private const int ERROR_EXTENDED_ERROR = 1208;
        private const int ERROR_INVALID_ADDRESS = 487;
        private const int ERROR_INVALID_PARAMETER = 87;
        private const int ERROR_INVALID_PASSWORD = 1216;
        private const int ERROR_MORE_DATA = 234;
        private const int ERROR_NO_MORE_ITEMS = 259;
        private const int ERROR_NO_NET_OR_BAD_PATH = 1203;
        private const int ERROR_NO_NETWORK = 1222;
        private const int ERROR_BAD_PROFILE = 1206;
        private const int ERROR_CANNOT_OPEN_PROFILE = 1205;
        private const int ERROR_DEVICE_IN_USE = 2404;
        private const int ERROR_NOT_CONNECTED = 2250;
        private const int ERROR_OPEN_FILES = 2401;
        private const int ERROR_BAD_USERNAME = 2202;
        private const int ERROR_MULTIPLE_CONNECTION = 1219;
        private const int ERROR_BAD_NETPATH = 53;
        private const int ERROR_LOGON_FAILURE = 1326;
        private const int ERROR_REF_LOCKED = 1909;

        // maintain a list of error codes and the message
        private List<KeyValuePair<int, string>> _ErrorList = new List<KeyValuePair<int, string>>();

        /// <summary>
        /// Resolves every text once, so each later error reuses the same strings; the provider must
        /// not be null or the first GetString call throws.
        /// </summary>
        public ConnectToRemote(IResourceProvider ResourceProvider)
        {
            _ResourceProvider = ResourceProvider;

            //Initial the error list with all defined error code
            _ErrorList.Add(new KeyValuePair<int, string>(5, _ResourceProvider.GetString("NetworkAccessDenied")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_ALREADY_ASSIGNED, _ResourceProvider.GetString("AlreadyAssigned")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_BAD_DEVICE, _ResourceProvider.GetString("BadDevice")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_BAD_NET_NAME, _ResourceProvider.GetString("BadNetName")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_BAD_PROVIDER, _ResourceProvider.GetString("BadProvider")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_CANCELLED, _ResourceProvider.GetString("Cancelled")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_EXTENDED_ERROR, _ResourceProvider.GetString("ExtendedError")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_INVALID_ADDRESS, _ResourceProvider.GetString("InvalidAddress")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_INVALID_PARAMETER, _ResourceProvider.GetString("InvalidParameter")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_INVALID_PASSWORD, _ResourceProvider.GetString("InvalidPassword")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_MORE_DATA, _ResourceProvider.GetString("MoreData")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_NO_MORE_ITEMS, _ResourceProvider.GetString("NoMoreItems")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_NO_NET_OR_BAD_PATH, _ResourceProvider.GetString("NoNetOrBadPath")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_NO_NETWORK, _ResourceProvider.GetString("NoNetwork")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_BAD_PROFILE, _ResourceProvider.GetString("BadProfile")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_CANNOT_OPEN_PROFILE, _ResourceProvider.GetString("CannotOpenProfile")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_DEVICE_IN_USE, _ResourceProvider.GetString("DeviceInUse")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_NOT_CONNECTED, _ResourceProvider.GetString("NotConnected")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_OPEN_FILES, _ResourceProvider.GetString("OpenFiles")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_BAD_USERNAME, _ResourceProvider.GetString("InvalidUsername")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_MULTIPLE_CONNECTION, _ResourceProvider.GetString("MultipleConnections")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_BAD_NETPATH, _ResourceProvider.GetString("BadNetPath")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_LOGON_FAILURE, _ResourceProvider.GetString("LogOnFailure")));
            _ErrorList.Add(new KeyValuePair<int, string>(ERROR_REF_LOCKED, _ResourceProvider.GetString("ReferenceLocked")));

        }

        // translate error code to a message
        private string getErrorForNumber(int errNum)
        {
            // Linear search over the 24 entries where the first matching key wins; a code not in
            // the list, for example 1234, yields "Error: Unknown, 1234".
            for (int i = 0; i < _ErrorList.Count; i++)
            {
                if (_ErrorList[i].Key == errNum)
                    return _ErrorList[i].Value;
            }

            // not found error
            return "Error: Unknown, " + errNum.ToString();
        }

        // connect
        public string connectToRemote(string remoteUNC, string username, string password)
        {
            // Keeps only the first non-empty segment between backslashes: "\\server\share\dir"
            // splits into "", "", "server", "share", "dir", so remoteUNC becomes "server" and the
            // connection targets "\\server" rather than the share. If every segment is empty,
            // remoteUNC keeps its input value; a null input throws here.
            string[] testPath = remoteUNC.Split('\\');
            for (int i = 0; i < testPath.Length; i++)
            {
                if (testPath[i] != String.Empty)
                {
                    remoteUNC = testPath[i];
                    break;
                }
            }

            NETRESOURCE nr = new NETRESOURCE();
            nr.dwType = RESOURCETYPE_DISK;
            nr.lpRemoteName = @"\\" + remoteUNC;

            // Written inside the task and read only after Wait returns, so the caller sees the
            // connection result.
            int ret = 0;

            string disconnectState = null;
            // Both native calls run on a pool thread, but the caller blocks on it at once, so the
            // method stays synchronous; an exception thrown inside surfaces from Wait wrapped in
            // an AggregateException.
            System.Threading.Tasks.Task d = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // Cancelling first drops any prior connection to the host, possibly made under
                    // other credentials, before the new one is made; a failed cancel, such as when
                    // nothing was connected, is only logged and the connect goes ahead.
                    disconnectState = disconnectRemote(remoteUNC);

                    if (disconnectState != null)
                        DPI.Log.Error("Remote Network not able to disconnect,error code: " + disconnectState);

                    ret = WNetUseConnection(IntPtr.Zero, nr, password, username, 0, null, null, null);
                });

            d.Wait();
            d.Dispose();
            // no error
            if (ret == NO_ERROR)
                return null;

            // get error message
            return getErrorForNumber(ret);

        }

        // diconnect
        public string disconnectRemote(string remoteUNC)
        {

            // Expects a bare host name such as "server", since the double backslash is prefixed
            // here to form "\\server".
            int ret = WNetCancelConnection2(@"\\" + remoteUNC, CONNECT_UPDATE_PROFILE, false);

            // no error
            if (ret == NO_ERROR)
                return null;

            // get error message
            return getErrorForNumber(ret);

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears references only; no native connection is cancelled here, so callers must call
        /// disconnectRemote themselves to drop the connection.
        /// </summary>
        protected virtual void Dispose(bool disposal)
        {
            if (disposal)
            {
                _ResourceProvider = null;
                _ErrorList = null;
            }

        }
    }
}
