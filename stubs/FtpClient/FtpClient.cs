// Stand-in for System.Net.FtpClient: only the members this project calls (FtpClient,
// FtpCommandException). Every call hands on to the NuGet package FluentFTP, which speaks the
// protocol; the client connects by itself on first use, as the original did.
using System.IO;
using System.Net;

namespace System.Net.FtpClient
{
    /// <summary>The server answered a command with an error reply (4xx/5xx), e.g. a refused login.</summary>
    public class FtpCommandException : Exception
    {
        public FtpCommandException(string completionCode, string message, Exception innerException)
            : base(message, innerException)
        {
            CompletionCode = completionCode;
        }

        /// <summary>The server's reply code.</summary>
        public string CompletionCode { get; private set; }
    }

    public class FtpClient : IDisposable
    {
        private readonly FluentFTP.FtpClient _Inner = new FluentFTP.FtpClient();

        public string Host
        {
            get { return _Inner.Host; }
            set { _Inner.Host = value; }
        }

        /// <summary>The server's port; 0 means the standard one.</summary>
        public int Port
        {
            get { return _Inner.Port; }
            set { _Inner.Port = value; }
        }

        public NetworkCredential Credentials
        {
            get { return _Inner.Credentials; }
            set { _Inner.Credentials = value; }
        }

        public bool DirectoryExists(string path)
        {
            return Run(() => _Inner.DirectoryExists(path));
        }

        /// <summary>Creates the directory and any missing parent directories.</summary>
        public void CreateDirectory(string path)
        {
            Run(() => _Inner.CreateDirectory(path, true));
        }

        /// <summary>A stream that writes the file on the server; closing it ends the transfer.</summary>
        public Stream OpenWrite(string path)
        {
            return Run(() => _Inner.OpenWrite(path));
        }

        public void DeleteFile(string path)
        {
            Run(() => { _Inner.DeleteFile(path); return true; });
        }

        public void Dispose()
        {
            _Inner.Dispose();
        }

        // Connects when needed, then runs the call; command errors come out as this library's
        // FtpCommandException, anything else (sockets, timeouts) as thrown.
        private T Run<T>(Func<T> call)
        {
            try
            {
                if (!_Inner.IsConnected)
                    _Inner.Connect();
                return call();
            }
            catch (FluentFTP.FtpCommandException ex)
            {
                throw new FtpCommandException(ex.CompletionCode, ex.Message, ex);
            }
        }
    }
}
