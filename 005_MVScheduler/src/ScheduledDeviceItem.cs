using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler
{
    /// <summary>
    /// Contains the tree node information .
    /// Clone is used to get the deep copy of this class.
    /// </summary>
    public class ScheduledDeviceItem : ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// Only this setter and the TreeNodeRootEnabled setter raise change notifications for this
        /// flag. Clone does not copy it, so a copy starts with false.
        /// </summary>
        private bool _TreeNodeRootEnabled;
        /// <summary>
        /// Gets or sets the TreeNodeRootEnabled field.
        /// If this variable set to true , then the node is Tree Root. Otherwise, it is Task or Device.
        /// </summary>
        public bool TreeNodeRootEnabled
        {
            get { return _TreeNodeRootEnabled; }
            set
            {
                _TreeNodeRootEnabled = value;
                NotifiyPropertyChanged("TreeNodeRootEnabled");
            }
        }

        /// <summary>
        /// eNum of the treenode.
        /// </summary>
        public TreeItemType NodeType { get; set; }

        private bool _IsTaskEdited;
        /// <summary>
        /// Gets or sets the IsTaskEdited field.
        /// </summary>
        public bool IsTaskEdited
        {
            get { return _IsTaskEdited; }
            set
            {
                if (!string.IsNullOrEmpty(value.ToString()))
                {
                    _IsTaskEdited = value;
                    NotifiyPropertyChanged("IsTaskEdited");
                }
            }
        }

        public MeterVerificationTaskDefinition MVTaskDefinition;
        public MeterVerificationGroupTaskDefinition MVGroupDefinition;


        private string _Header = string.Empty;
        /// <summary>
        /// Gets or sets the Header of tree node.
        /// </summary>
        public string Header
        {
            get { return _Header; }
            set
            {
                // Null or empty values are ignored: the previous header stays and no notification
                // is raised.
                if (!string.IsNullOrEmpty(value))
                {
                    _Header = value;
                    NotifiyPropertyChanged("Header");
                }
            }
        }

        private string _DisplayHeader = string.Empty;
        /// <summary>
        /// Gets or sets the displayed Header of tree node.
        /// </summary>
        public string DisplayHeader
        {
            get { return _DisplayHeader; }
            set
            {
                // Null or empty values are ignored, so the displayed header can never be cleared
                // through this setter.
                if (!string.IsNullOrEmpty(value))
                {
                    _DisplayHeader = value;
                    NotifiyPropertyChanged("DisplayHeader");
                }
            }
        }

        private bool _IsRenameEnabled;
        /// <summary>
        /// Gets or sets the IsRenameEnabled field.
        /// </summary>
        public bool IsRenameEnabled
        {
            get { return _IsRenameEnabled; }
            set
            {
                _IsRenameEnabled = value;
                NotifiyPropertyChanged("IsRenameEnabled");
            }
        }

        private ObservableCollection<ScheduledDeviceItem> _SchdldDeviceList;

        /// <summary>
        /// Gets the collection of TreeNodes.
        /// </summary>
        public ObservableCollection<ScheduledDeviceItem> SchdldDeviceList
        {
            get
            {
                return _SchdldDeviceList;
            }
        }

        /// <summary>
        /// A new node starts as a Root with an empty child list. The list has no setter, so this
        /// collection instance stays with the node for its whole life.
        /// </summary>
        public ScheduledDeviceItem()
        {
            _SchdldDeviceList = new ObservableCollection<ScheduledDeviceItem>();
            NodeType = TreeItemType.Root;
        }

        /// <summary>
        /// Returns a copy of this object.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Only NodeType, the headers and the two definitions are carried over. The rename,
            // root and edited flags start as false on the copy.
            ScheduledDeviceItem newclone = new ScheduledDeviceItem();
            newclone.NodeType = NodeType;
            newclone.Header = Header;
            newclone.DisplayHeader = DisplayHeader;

            if (MVTaskDefinition != null)
            {
                newclone.MVTaskDefinition = ObjectCopier.Clone(MVTaskDefinition);
            }

            if (MVGroupDefinition != null)
            {
                newclone.MVGroupDefinition = ObjectCopier.Clone(MVGroupDefinition);

                // Children are copied only when a group definition exists. The same child objects
                // are added, so the original and the copy share them.
                foreach (ScheduledDeviceItem dev in this.SchdldDeviceList)
                {
                    newclone.SchdldDeviceList.Add(dev);
                }
            }

            return newclone;
        }

        /// <summary>
        /// Property Changed Event Handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the property changed to handler.
        /// </summary>
        /// <param name="property"></param>
        void NotifiyPropertyChanged(String property)
        {
            // Raising does nothing when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
