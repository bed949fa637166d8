using System;
using System.Collections.Generic;
using System.Reflection;
using DPI;
using DPI.Util;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    /// <summary>
    /// The HART command configuration of a data source (Config/HartCommandConfiguration.xml):
    /// command definitions (hartCommandSection), data item definitions (dataItemSection), the map
    /// from item names to the commands that read and write them, and the command objects, built on
    /// first use from the definition's Type with constructor (IDataSource, HartCommandDefinition,
    /// HartConfiguration, IChannel) or (IDataSource, IChannel).
    /// </summary>
    public class HartConfiguration : SOLRELIO.Configuration.Configuration
    {
        public const string CommandSectionName = "hartCommandSection";
        public const string DataItemSectionName = "dataItemSection";

        private string _ConfigurationPath;
        private HartCommandCollection _Commands = new HartCommandCollection();
        private Dictionary<string, HartCommandDefinition> _Definitions = new Dictionary<string, HartCommandDefinition>();
        private Dictionary<string, HartCommandInfo> _ReadCommands = new Dictionary<string, HartCommandInfo>();
        private Dictionary<string, HartCommandInfo> _WriteCommands = new Dictionary<string, HartCommandInfo>();

        public HartConfiguration(string configurationPath)
        {
            _ConfigurationPath = configurationPath;
        }

        /// <summary>
        /// The data source the commands work for; its channel carries their frames.
        /// </summary>
        public IDataSource DataSource { get; set; }

        /// <summary>
        /// Loads the file and maps every item to its commands; the first command naming an item
        /// wins. Request items are written and reply items read unless the tag's access says
        /// otherwise.
        /// </summary>
        public void Initialize()
        {
            Load(_ConfigurationPath);
            Section section = GetSection(CommandSectionName);
            if (section == null)
            {
                Log.Error("HartConfiguration: no " + CommandSectionName + " in " + _ConfigurationPath);
                return;
            }
            foreach (IConfigurationElement element in section.Children)
            {
                HartCommandDefinition definition = element as HartCommandDefinition;
                if (definition == null)
                {
                    continue;
                }
                _Definitions[definition.Name] = definition;
                MapItems(definition, definition.Request, false);
                MapItems(definition, definition.ExtendedRequest, false);
                MapItems(definition, definition.Reply, true);
                MapItems(definition, definition.ExtendedReply, true);
            }
        }

        public HartFrameType GetFrameType(string frameType)
        {
            return string.Equals(frameType, "Long", StringComparison.OrdinalIgnoreCase) ? HartFrameType.Long : HartFrameType.Short;
        }

        /// <summary>
        /// The data item definition of that name (dataItemSection), or null.
        /// </summary>
        public VariableDefinition GetDataItemDefinition(string name)
        {
            Section section = GetSection(DataItemSectionName);
            return (section != null) ? section.GetElement(name) as VariableDefinition : null;
        }

        public HartCommandInfo GetReadCommandNameForItem(string itemName)
        {
            HartCommandInfo info;
            return _ReadCommands.TryGetValue(itemName, out info) ? info : null;
        }

        public HartCommandInfo GetWriteCommandNameForItem(string itemName)
        {
            HartCommandInfo info;
            return _WriteCommands.TryGetValue(itemName, out info) ? info : null;
        }

        /// <summary>
        /// The command object of that name, built once; null (logged) when the name or its class is
        /// unknown or cannot be built.
        /// </summary>
        public HartCommand GetCommandByName(string commandName)
        {
            if (commandName == null)
            {
                return null;
            }
            if (_Commands.Contains(commandName))
            {
                return _Commands[commandName];
            }
            HartCommandDefinition definition;
            if (!_Definitions.TryGetValue(commandName, out definition))
            {
                Log.Error("HartConfiguration: unknown command " + commandName);
                return null;
            }
            try
            {
                Type type = TypeLoader.LoadType(definition.Type);
                if (type == null)
                {
                    Log.Error("HartConfiguration: no class for command " + commandName + " (" + definition.Type + ")");
                    return null;
                }
                IChannel channel = (DataSource != null) ? DataSource.Channel : null;
                HartCommand command;
                ConstructorInfo constructor = type.GetConstructor(new Type[] { typeof(IDataSource), typeof(HartCommandDefinition), typeof(HartConfiguration), typeof(IChannel) });
                if (constructor != null)
                {
                    command = (HartCommand)constructor.Invoke(new object[] { DataSource, definition, this, channel });
                }
                else
                {
                    command = (HartCommand)Activator.CreateInstance(type, DataSource, channel);
                    command.Name = definition.Name;
                    command.Number = Convert.ToInt32(definition.Number);
                    command.FrameType = GetFrameType(definition.FrameType);
                }
                _Commands.Add(command);
                return command;
            }
            catch (Exception exception)
            {
                Log.Error("HartConfiguration: could not build command " + commandName, exception);
                return null;
            }
        }

        private void MapItems(HartCommandDefinition definition, HartParameterTagCollection tags, bool read)
        {
            foreach (HartParameterTag tag in tags)
            {
                bool itemRead = string.IsNullOrEmpty(tag.Access) ? read : string.Equals(tag.Access, "Read", StringComparison.OrdinalIgnoreCase);
                Dictionary<string, HartCommandInfo> map = itemRead ? _ReadCommands : _WriteCommands;
                if (!map.ContainsKey(tag.Name))
                {
                    map[tag.Name] = new HartCommandInfo(definition.Name, itemRead);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (HartCommand command in _Commands)
                {
                    command.Dispose();
                }
                _Commands.Clear();
                _Definitions.Clear();
                _ReadCommands.Clear();
                _WriteCommands.Clear();
                DataSource = null;
            }
            base.Dispose(disposing);
        }
    }
}
