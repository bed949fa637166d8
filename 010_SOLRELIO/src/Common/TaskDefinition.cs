using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>
    /// A device task: its name and the DPITask class that runs it.
    /// </summary>
    [Serializable]
    public class TaskDefinition : ElementDefinition
    {
        [ConfigXMLField("type")]
        public string Type { get; set; }
    }
}
