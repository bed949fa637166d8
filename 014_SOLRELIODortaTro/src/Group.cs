using System.Collections.Generic;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// The items of a configured group (groupSection) that apply to the device, with their
    /// display labels.
    /// </summary>
    public class Group
    {
        private readonly List<GroupItemName> _ItemList = new List<GroupItemName>();

        public Group(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public List<GroupItemName> ItemList
        {
            get { return _ItemList; }
        }

        public void AddItem(GroupItemName item)
        {
            _ItemList.Add(item);
        }
    }

    /// <summary>
    /// A group item: the variable name and its localized label.
    /// </summary>
    public class GroupItemName
    {
        public GroupItemName(string name, string label)
        {
            Name = name;
            Label = label;
        }

        public string Name { get; private set; }

        public string Label { get; private set; }
    }
}
