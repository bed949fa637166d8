/*
 * Holds one status update for a meter verification task: its definition, a message, progress and a
 * status code.
 */
using System;
using SOLRELIO.DortaTro.WPFCore;


namespace SOLRELIO.DortaTro.Service
{
    internal class CallbackMVStatusUpdate
    {
        public MeterVerificationTaskDefinition MVTaskDef;
        public string Message;
        public int Progress;
        public int StatusCode;

        public CallbackMVStatusUpdate(MeterVerificationTaskDefinition mvTaskDef, string message, int progress, int statusCode)
        {
            this.MVTaskDef = mvTaskDef;
            this.Message = message;
            this.Progress = progress;
            this.StatusCode = statusCode;
            
        }

        /// <summary>
        /// The constructor does not set this, so it stays null until a caller assigns it.
        /// </summary>
        public SOLRELIO.Common.OperationContext Context { get; set; }
    }
}
