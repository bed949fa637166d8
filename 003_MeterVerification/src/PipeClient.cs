using System;
using System.IO.Pipes;
using System.Text;
using DPI;

namespace MeterVerification
{
    /// <summary>
    /// Sends a text to a program listening on a named pipe on this machine (the scheduler's
    /// "LaunchSchedulerFromMVPipe", 005 PipeServer), UTF-8 encoded.
    /// </summary>
    public class PipeClient
    {
        /// <summary>
        /// Connects to <paramref name="pipeName"/> within <paramref name="timeoutMs"/> and writes
        /// <paramref name="text"/>; false when no server answers or the write fails.
        /// </summary>
        public bool Send(string text, string pipeName, int timeoutMs)
        {
            try
            {
                using (NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", pipeName, PipeDirection.Out, PipeOptions.None))
                {
                    pipeStream.Connect(timeoutMs);
                    byte[] buffer = Encoding.UTF8.GetBytes(text);
                    pipeStream.Write(buffer, 0, buffer.Length);
                    pipeStream.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("PipeClient.Send: cannot send to pipe " + pipeName, ex);
                return false;
            }
        }
    }
}
