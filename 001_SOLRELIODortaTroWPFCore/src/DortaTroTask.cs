/*
 * Declares the contract for a scheduled task: a definition naming the task and its executer, with
 * an enable flag and TriggerSettings, and a runnable task exposing status and start, stop, pause
 * and resume calls that return bool.
 */
using SOLRELIO.Common;

namespace SOLRELIO.DortaTro.WPFCore
{
    public interface IDortaTroTask
    {
        IDortaTroTaskDefinition TaskDefinition { get; set; }
        DPITaskStatus TaskStatus { get; }
        bool Inprogress { get; set; }
        bool Start();
        bool Stop();
        bool Pause();
        bool Resume();
    }

    public interface IDortaTroTaskDefinition
    {
        string Name { get; set; }
        string TaskExecuterName { get; set; }
        string ID { get; set; }
        bool Enabled { get; set; }
        TriggerSettings Trigger { get; set; }
    }
}
