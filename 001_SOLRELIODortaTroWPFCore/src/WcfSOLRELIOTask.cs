/*
 * Wire form of a UI task with name, status, ID, priority and address, converted both ways to
 * SOLRELIO.UI.DPITask, with status mapped through WcfStatus.
 */
using System;
using System.Runtime.Serialization;
using SOLRELIO.Common;
using SOLRELIO.UI;

namespace SOLRELIO.DortaTro.WPFCore
{
    [DataContract]
    public class WcfSOLRELIOTask
    {
        private string _Name = string.Empty;
        protected WcfSOLRELIOTaskStatus _Status;
        /// <summary>
        /// ID defaults to the text form of Guid.Empty and Priority to 4 for tasks made with the
        /// constructor. The data contract serializer bypasses both the constructor and these
        /// initializers.
        /// </summary>
        private String _ID = Guid.Empty.ToString();
        private int _Priority = 4;
        private int _Address;

        [DataMemberAttribute]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        [DataMemberAttribute]
        public WcfSOLRELIOTaskStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }


        [DataMemberAttribute]
        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        [DataMemberAttribute]
        public Int32 Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }

        [DataMemberAttribute]
        public Int32 Address
        {
            get { return _Address; }
            set { _Address = value; }
        }

        /// <summary>
        /// The only constructor takes the name, which works because DataContractSerializer needs no
        /// parameterless constructor.
        /// </summary>
        public WcfSOLRELIOTask(String taskName)
        {
            _Name = taskName;
        }

        public SOLRELIO.UI.DPITask CloneToSOLRELIOTask()
        {
            // The name goes to the DPITask constructor and is set again by the initializer, and
            // Status is converted by numeric enum cast.
            return new UI.DPITask(Name)
            {
                Name = this.Name,
                ID = this.ID,
                Priority = this.Priority,
                Address = this.Address,
                Status = WcfStatus.SOLRELIOTaskStatus(this.Status)
            };

        }

        static public WcfSOLRELIOTask CloneToWcfSOLRELIOTask(SOLRELIO.UI.DPITask task)
        {
            // task must be non-null, and its status passes through the reverse cast.
            return new WcfSOLRELIOTask(task.Name)
            {
                Name = task.Name,
                ID = task.ID,
                Priority = task.Priority,
                Address = task.Address,
                Status = WcfStatus.WcfSOLRELIOTaskStatus(task.Status)
            };

        }
        
    }
}
