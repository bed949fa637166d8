/*
 * Configuration element types for item definitions. DDItemDefinition adds a VarName that DDCommand
 * pairs with the item name when building OPC client items. DDIndexItemDefinition adds index and
 * group names, each marked with ConfigXMLField under the name shown.
 */
using System;

using SOLRELIO.Configuration;

namespace SOLRELIO.DortaTro
{
    [Serializable]
    public class DDItemDefinition : ElementDefinition
    {
        /// <summary>
        /// Null until set; passed as is to OPCClientSideItem when a group is built.
        /// </summary>
        private string _VarName = null;

        [ConfigXMLField("VarName")]
        public string VarName
        {
            get
            {
                return _VarName;
            }
            set
            {
                _VarName = value;
            }
        }
    }

    [Serializable]
    public class DDIndexItemDefinition : DDItemDefinition
    {
        private string _IndexName = null;

        [ConfigXMLField("IndexName")]
        public string IndexName
        {
            get
            {
                return _IndexName;
            }
            set
            {
                _IndexName = value;
            }
        }

        private string _group = null;

        [ConfigXMLField("group")]
        public string group
        {
            get
            {
                return _group;
            }
            set
            {
                _group = value;
            }
        }
    }

    [Serializable]
    public class OPCGroupSection : ElementDefinition { }

    class OPCItemDefinition : ElementDefinition { }
}
