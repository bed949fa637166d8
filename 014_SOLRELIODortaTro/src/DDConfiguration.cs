/*
 * Builds the device-description and OPC lookup tables from a loaded configuration file. Initialize
 * loads _ConfigPath. InitializeDDVars then copies every entry of the DDItemSection into the item
 * collection, putting index items into the index collection as well. InitializeOPCGroups turns
 * each group of the OPCGroupSection into tags, which are held both per group and in one flat tag
 * collection. GetGroupName and IsIndexItem answer lookups from those collections, so they only
 * find entries after Initialize has run.
 */
using System;
using System.Linq;
using SOLRELIO.Configuration;
using DPI;

namespace SOLRELIO.DortaTro
{
    public class DDConfiguration : Configuration.Configuration
    {
        /// <summary>
        /// Flat list of every OPC tag from all groups; AddOPCItemCollection fills it and
        /// GetGroupName searches it.
        /// </summary>
        private OPCItemTagCollection _OPCItemTagCollection = new OPCItemTagCollection();
        private DDItemCollection _DDItemCollection = new DDItemCollection();
        private DDIndexItemCollection _DDIndexItemCollection = new DDIndexItemCollection();
        private OPCGroupCollection _OPCGroupCollection = new OPCGroupCollection();
        /// <summary>
        /// Path handed to Load; it must be set before Initialize is called.
        /// </summary>
        public string _ConfigPath;        

        ~DDConfiguration()
        {
        }

        public OPCItemTagCollection OPCItemTagCollection
        {
            get
            {
                return _OPCItemTagCollection;
            }
            set
            {
                _OPCItemTagCollection = value;
            }
        }

        /// <summary>
        /// Property added to retrieve/store DDItemCollection
        /// </summary>
        public DDItemCollection DDItemCollection
        {
            get
            {
                return _DDItemCollection;
            }
            set
            {
                _DDItemCollection = value;
            }
        }

        public DDIndexItemCollection DDIndexItemCollection
        {
            get
            {
                return _DDIndexItemCollection;
            }
            set
            {
                _DDIndexItemCollection=value;
            }
        }

        public OPCGroupCollection OPCGroupCollection
        {
            get
            {
                return _OPCGroupCollection;
            }
            set
            {
                _OPCGroupCollection = value;
            }
        }


        public void Initialize()
        {
            Log.Debug("Enter DDConfiguration:Initialize");
            try
            {
                _IncludeDirectoryCollection.Add(SnapOnApplication.GetAbsoultePath(@"\Devices"));
                // Both Initialize* steps read sections through ContainsElement and GetElement, so
                // they run after Load. Any exception in this chain is logged and swallowed, and
                // the collections keep whatever was added before it.
                this.Load(_ConfigPath);
                InitializeDDVars();
                InitializeOPCGroups();
            }
            catch (Exception e)
            {
                Log.Error("DDConfiguration.Initialize - Exception Occurred ", e);
            }
            Log.Debug("Exit DDConfiguration:Initialize");
        }

        public void InitializeDDVars()
        {
            Log.Debug("Enter DDConfiguration:InitializeDDVars");
            if (this.ContainsElement("DDItemSection"))
            {
                // Every child is cast to DDItemDefinition, so a child of another type throws;
                // Initialize logs it and later entries are not read. The collections are only
                // appended to, so a second call adds every entry again.
                foreach (IConfigurationElement element in (this.GetElement("DDItemSection") as Section).Children)
                {
                    DDItemDefinition ddItemDefinition = (DDItemDefinition)element;
                    if (ddItemDefinition != null)
                    {
                        _DDItemCollection.Add(ddItemDefinition);
                    }

                    // Index items are kept in both collections: the full item list and the index
                    // list that IsIndexItem searches.
                    if (ddItemDefinition is DDIndexItemDefinition)
                    {
                        _DDIndexItemCollection.Add(ddItemDefinition as DDIndexItemDefinition);
                    }
                }
            }
            Log.Debug("Exit DDConfiguration:InitializeDDVars");
        }

        public void InitializeOPCGroups()
        {
            Log.Debug("Enter DDConfiguration:InitializeOPCGroups");
            if (this.ContainsElement("OPCGroupSection"))
            {
                foreach (IConfigurationElement element in this.GetElement("OPCGroupSection").Children)
                {
                    // The group's child items become tags through AddOPCItemCollection, which also
                    // records them in the flat tag collection.
                    OPCGroupDefinition opcGroup = (OPCGroupDefinition)element;
                    opcGroup.OPCItemTagCollection = AddOPCItemCollection(opcGroup.Name,opcGroup.Children);
                    _OPCGroupCollection.Add(opcGroup);
                }
            }
            Log.Debug("Exit DDConfiguration:InitializeOPCGroups");
        }

        /// <summary>
        /// Children that are not OPCItemDefinition are skipped. For group "G1" with items "A" and
        /// "B", the result holds tags A and B with Group "G1", and the same two tag objects are
        /// appended to the flat collection.
        /// </summary>
        public OPCItemTagCollection AddOPCItemCollection(string groupName, ReadOnlyObservableConfigurationElementCollection elementCollection)
        {
            OPCItemTagCollection opcItem = new OPCItemTagCollection();
            foreach (IConfigurationElement element in elementCollection)
            {
                OPCItemDefinition opcItemDef = element as OPCItemDefinition;
                if (opcItemDef != null)
                {
                    OPCItemTag opcItemTag = new OPCItemTag();
                    opcItemTag.Name = opcItemDef.Name;
                    opcItemTag.Group = groupName;
                    opcItem.Add(opcItemTag);
                    _OPCItemTagCollection.Add(opcItemTag);
                }
            }

            return opcItem;
        }

        /// <summary>
        /// Looks the name up in the flat tag collection and returns the group it was registered
        /// under, or an empty string when no tag matches.
        /// </summary>
        public string GetGroupName(string OPCItem)
        {
            OPCItemTag item;
            item = _OPCItemTagCollection.Find(OPCItem);
            if (item != null)
            {
                return item.Group;
            }
            return string.Empty;
        }

        public bool IsIndexItem(string item)
        {
            // Linear scan with ordinal, case-sensitive name comparison; true when any index item
            // has exactly this name.
            DDIndexItemDefinition temp = this.DDIndexItemCollection.Where(I => I.Name == item).FirstOrDefault();
            if (temp != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Each of these collections is cleared and dropped only when it holds entries; an
            // empty one stays in place.
            if (_OPCItemTagCollection != null && _OPCItemTagCollection.Count > 0)
            {
                _OPCItemTagCollection.Clear();
                _OPCItemTagCollection = null;
            }
            if (_OPCGroupCollection != null && _OPCGroupCollection.Count > 0)
            {
                _OPCGroupCollection.Clear();
                _OPCGroupCollection = null;
            }
            if (_DDIndexItemCollection != null && _DDIndexItemCollection.Count > 0)
            {
                _DDIndexItemCollection.Clear();
                _DDIndexItemCollection = null;
            }
            base.Dispose(disposing);
        }
    }
}
