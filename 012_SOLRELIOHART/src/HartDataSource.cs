/*
 * Reads and writes named items on a HART device. It looks up the command each item maps to in a
 * HartConfiguration, groups the items by command name, calls each HartCommand once for its group,
 * and copies that command's status onto every item in the group. One of the Initialize overloads
 * must run first, because Read and Write return Bad while no configuration is loaded.
 * SetCommunicationStatus adopts a failure only after repeated failures. Dispose releases both
 * configurations, the disposable cached index values and the channel.
 */
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;
using DPI;
using DPI.Util;
using System;
using System.Collections.Generic;
using System.Linq;
namespace SOLRELIO.HART
{
	public class HartDataSource : DataSource, IHartDataSource, IDataSource, IDisposable
	{
		/// <summary>
		/// Maps item names to commands and supplies the commands; it is null until an Initialize
		/// call gets far enough to create it, and Dispose sets it back to null.
		/// </summary>
		protected HartConfiguration _Configuration;
		/// <summary>
		/// Configuration of the Modbus serial data source in the device definition; it is filled by
		/// LoadModbusConfiguration and stays null when there is no such source.
		/// </summary>
		public SOLRELIO.Configuration.Configuration _ModbusConfiguration;
		/// <summary>
		/// Counts consecutive nonzero statuses passed to SetCommunicationStatus; a zero status
		/// resets it.
		/// </summary>
		private int _FailCount = 0;
		/// <summary>
		/// Values stored per index item name by SetIndexItemValue; Dispose disposes any value that
		/// implements IDisposable, then clears the cache.
		/// </summary>
		private Dictionary<string, object> _IndexItemValueCache = new Dictionary<string, object>();
		private HartMasterType _MasterType;
		public HartMasterType MasterType
		{
			get
			{
				return this._MasterType;
			}
			set
			{
				this._MasterType = value;
			}
		}
		public int AlarmIndexCode
		{
			get;
			set;
		}
		/// <summary>
		/// Must be set before Initialize, because both overloads build the HartConfiguration from
		/// this path.
		/// </summary>
		public string ConfigurationPath
		{
			get;
			set;
		}
		public int Address
		{
			get
			{
				// Convert.ToInt16 throws FormatException for a non-numeric entry and
				// OverflowException for one outside Int16 range; -1 means there is no identity or
				// no ADDRESS entry.
				string value;
				if (base.Identity != null && base.Identity.TryGetValue(ConnectionParams.ADDRESS, out value))
				{
					return Convert.ToInt16(value);
				}
				return -1;
			}
			set
			{
				if (base.Identity != null)
				{
					base.Identity.Address = value;
				}
			}
		}
		public HartDataSource()
		{
		}
		public HartDataSource(IDPIApplication dpiApplication) : base(dpiApplication)
		{
			this._CommunicationStatus = 0;
		}
		public HartDataSource(NamedProperties connectionProperties, IDPIApplication dpiApplication) : base(connectionProperties, dpiApplication)
		{
			Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");
			this._CommunicationStatus = 0;
			base.ConnectionProperties = connectionProperties;
			// Starts as SecondaryMaster; Initialize(IChannel) always switches to PrimaryMaster,
			// while Initialize() does so only when the channel's MASTER_TYPE is 1.
			this._MasterType = HartMasterType.SecondaryMaster;
			base.Identity = new HartDeviceIdentity(connectionProperties);
		}
		/// <summary>
		/// Uses a channel supplied by the caller and always runs as primary master, and it loads
		/// neither the FDA nor the Modbus configuration. Exceptions are logged and swallowed, so
		/// every step after the failing one is skipped; if the configuration cannot be built on a
		/// first call, Read and Write later return Bad.
		/// </summary>
		public void Initialize(IChannel channel)
		{
			try
			{
				this._CommunicationStatus = 0;
				this.AlarmIndexCode = 10;
				this._Channel = channel;
				this._Channel.RequestChannel(this);
				this._Configuration = new HartConfiguration(this.ConfigurationPath);
				this._Configuration.DataSource = this;
				this._Configuration.Initialize();
				this._MasterType = HartMasterType.PrimaryMaster;
				// Replaces any identity set earlier, such as the one made by the constructor.
				base.Identity = new HartDeviceIdentity(base.ConnectionProperties);
				base.Identity.DeviceType = "PhysicalDevice";
			}
			catch (Exception ex)
			{
				Log.Error(string.Format("HartDataSource->Initialize: Exception 1 Could not load configuration files {0}", ex));
			}
		}
		/// <summary>
		/// Owned objects are released only when disposing is true; the base Dispose runs in either
		/// case, after this class's cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this._Configuration != null)
				{
					this._Configuration.DataSource = null;
					this._Configuration.Dispose();
					this._Configuration = null;
				}
				if (this._ModbusConfiguration != null)
				{
					this._ModbusConfiguration.Dispose();
					this._ModbusConfiguration = null;
				}
				if (this._IndexItemValueCache != null)
				{
					foreach (KeyValuePair<string, object> cachedItem in this._IndexItemValueCache)
					{
						IDisposable disposable = cachedItem.Value as IDisposable;
						if (disposable != null)
						{
							disposable.Dispose();
						}
						disposable = null;
					}
					this._IndexItemValueCache.Clear();
				}
				if (this._Channel != null)
				{
					((IDisposable)this._Channel).Dispose();
					this._Channel = null;
				}
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Gets its own channel from ChannelFactory using ConnectionProperties and ignores the
		/// factory's diagnostic info. An exception is logged and swallowed and leaves later steps
		/// undone. For example, a non-numeric MASTER_TYPE makes Convert.ToInt32 throw, so Identity
		/// is not rebuilt and the FDA and Modbus configurations are not loaded.
		/// </summary>
		public void Initialize()
		{
			try
			{
				DiagnosticInfo diagnosticInfo = null;
				this._CommunicationStatus = 0;
				this.AlarmIndexCode = 10;
				this._Channel = ChannelFactory.GetChannel(new OperationContext(), base.ConnectionProperties, this.DPIApplication, out diagnosticInfo);
				this._Channel.RequestChannel(this);
				this._Configuration = new HartConfiguration(this.ConfigurationPath);
				this._Configuration.DataSource = this;
				this._Configuration.Initialize();
				// MASTER_TYPE is read from the channel's own connection properties; a missing
				// entry or any value other than 1 keeps the current master type.
				if (this._Channel.ConnectionProperties.ContainsKey("MASTER_TYPE"))
				{
					int masterType = Convert.ToInt32(this._Channel.ConnectionProperties["MASTER_TYPE"]);
					if (masterType == 1)
					{
						this._MasterType = HartMasterType.PrimaryMaster;
					}
				}
				base.Identity = new HartDeviceIdentity(base.ConnectionProperties);
				base.Identity.DeviceType = "PhysicalDevice";
				base.LoadFDAConfiguration();
				// LoadModbusConfiguration logs its own errors, so a missing Modbus source does not
				// reach the catch below.
				this.LoadModbusConfiguration();
			}
			catch (Exception ex)
			{
				Log.Error(string.Format("HartDataSource->Initialize: Exception 2 Could not load configuration files {0}", ex));
			}
		}
		/// <summary>
		/// A zero status takes effect at once and resets the count, while a nonzero status is
		/// stored only after four earlier consecutive failures. Trace: failures one to four raise
		/// _FailCount from 0 to 4 and leave the status unchanged; the fifth sees 4 &gt;= 4 and
		/// stores its status, as do later failures until a zero arrives.
		/// </summary>
		public override void SetCommunicationStatus(int status)
		{
			if (status == 0)
			{
				this._CommunicationStatus = status;
				this._FailCount = 0;
			}
			if (status != 0)
			{
				if (this._FailCount >= 4)
				{
					this._CommunicationStatus = status;
				}
				this._FailCount++;
			}
		}
		/// <summary>
		/// Takes the first data source child named dpi.modbus.serial.rtu or
		/// dpi.modbus.serial.ascii. When there is none, First throws InvalidOperationException,
		/// which is logged, and _ModbusConfiguration keeps its previous value.
		/// </summary>
		private void LoadModbusConfiguration()
		{
			try
			{
				string name = null;
				name = (from item in base.DeviceDefinition.DataSources.Children
				where item.Name == "dpi.modbus.serial.rtu" || item.Name == "dpi.modbus.serial.ascii"
				select new
				{
					Name = item.Name
				}).First().Name;
				if (name != null)
				{
					this._ModbusConfiguration = new SOLRELIO.Configuration.Configuration();
					DataSourceDefinition dataSource = base.DeviceDefinition.GetDataSource(name);
					this._ModbusConfiguration.Load(dataSource.ConfigurationPath);
				}
			}
			catch (Exception ex)
			{
				Log.Error(string.Format("HartDataSource->LoadModbusConfiguration: Exception Captured {0}", ex));
			}
		}
		/// <summary>
		/// For ADDRESS, BAUDRATE, PARITY and STOP_BITS, the identity is updated only when the key
		/// is present in both the new and current properties and the value differs. These
		/// comparisons use ConnectionProperties as they stand before base.SetConnectionParameters
		/// runs at the end.
		/// </summary>
		public override void SetConnectionParameters(NamedProperties properties)
		{
			if (properties.ContainsKey("ADDRESS") && base.ConnectionProperties.ContainsKey("ADDRESS") && properties["ADDRESS"] != base.ConnectionProperties["ADDRESS"])
			{
				// The ADDRESS value is converted with Convert.ToInt32, so a non-numeric address
				// throws here, before the base call.
				this.Address = Convert.ToInt32(properties["ADDRESS"]);
				if (base.Identity.ContainsKey("ADDRESS") && base.Identity["ADDRESS"] != properties["ADDRESS"])
				{
					base.Identity["ADDRESS"] = properties["ADDRESS"];
				}
			}
			if (properties.ContainsKey("BAUDRATE") && base.ConnectionProperties.ContainsKey("BAUDRATE") && properties["BAUDRATE"] != base.ConnectionProperties["BAUDRATE"] && base.Identity.ContainsKey("BAUDRATE") && base.Identity["BAUDRATE"] != properties["BAUDRATE"])
			{
				base.Identity["BAUDRATE"] = properties["BAUDRATE"];
			}
			if (properties.ContainsKey("PARITY") && base.ConnectionProperties.ContainsKey("PARITY") && properties["PARITY"] != base.ConnectionProperties["PARITY"] && base.Identity.ContainsKey("PARITY") && base.Identity["PARITY"] != properties["PARITY"])
			{
				base.Identity["PARITY"] = properties["PARITY"];
			}
			if (properties.ContainsKey("STOP_BITS") && base.ConnectionProperties.ContainsKey("STOP_BITS") && properties["STOP_BITS"] != base.ConnectionProperties["STOP_BITS"] && base.Identity.ContainsKey("STOP_BITS") && base.Identity["STOP_BITS"] != properties["STOP_BITS"])
			{
				base.Identity["STOP_BITS"] = properties["STOP_BITS"];
			}
			base.SetConnectionParameters(properties);
		}
		/// <summary>
		/// Array form of Read: every slot first gets a placeholder with status 5104. An item with
		/// no read command, or whose command is not found, keeps that placeholder while the overall
		/// result can still be Good. The method returns the status of the last failing command
		/// visited, Good if none failed, or 5112 on an exception. diagnosticInfos is allocated but
		/// never filled.
		/// </summary>
		public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
		{
			Guard.ArgumentNotNull(context, "context");
			Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
			StatusCode result = StatusCode.Good;
			values = new ItemValueResult[itemsToRead.Count];
			diagnosticInfos = new DiagnosticInfo[itemsToRead.Count];
			try
			{
				foreach (Item item in itemsToRead)
				{
					ItemValueResult placeholder = new ItemValueResult(new ItemIdentifier(item.Name))
					{
						StatusCode = (StatusCode)5104
					};
					int slot = itemsToRead.IndexOf(item);
					if (slot < itemsToRead.Count)
					{
						values[slot] = placeholder;
					}
				}
				// Example: if A and B map to command X and C maps to command Y, this yields {X:
				// [A, B], Y: [C]}, so X and Y are each read once; a name repeated under one
				// command is kept once.
				Dictionary<string, List<string>> itemNamesByCommand = new Dictionary<string, List<string>>();
				foreach (Item itemToRead in itemsToRead)
				{
					if (this._Configuration == null)
					{
						return StatusCode.Bad;
					}
					HartCommandInfo readCommandNameForItem = this._Configuration.GetReadCommandNameForItem(itemToRead.Name);
					if (readCommandNameForItem == null || string.IsNullOrEmpty(readCommandNameForItem.CommandName))
					{
						Log.Error("Item not available " + itemToRead.Name);
					}
					else if (itemNamesByCommand.ContainsKey(readCommandNameForItem.CommandName))
					{
						if (!itemNamesByCommand[readCommandNameForItem.CommandName].Contains(itemToRead.Name))
						{
							itemNamesByCommand[readCommandNameForItem.CommandName].Add(itemToRead.Name);
						}
					}
					else
					{
						List<string> itemNames = new List<string>();
						itemNames.Add(itemToRead.Name);
						itemNamesByCommand.Add(readCommandNameForItem.CommandName, itemNames);
					}
				}
				foreach (string commandName in itemNamesByCommand.Keys)
				{
					if (this._Configuration == null)
					{
						return StatusCode.Bad;
					}
					HartCommand commandByName = this._Configuration.GetCommandByName(commandName);
					if (commandByName != null)
					{
						ItemCollection itemCollection = new ItemCollection();
						foreach (string itemName in itemNamesByCommand[commandName])
						{
							Item commandItem = new Item();
							commandItem.Name = itemName;
							itemCollection.Add(commandItem);
						}
						ItemValueResultCollection itemValueResultCollection;
						DiagnosticInfoCollection diagnosticInfoCollection = null;
						StatusCode statusCode = commandByName.Read(context, itemCollection, out itemValueResultCollection, out diagnosticInfoCollection);
						if (StatusCode.IsError(statusCode))
						{
							result = statusCode;
						}
						foreach (Item handledItem in itemCollection)
						{
							// IndexOf by name finds the first item with that name, so when a name
							// is listed twice, only its first slot gets the command's result.
							int index = itemsToRead.IndexOf(handledItem.Name);
							if (index < values.Length)
							{
								if (itemValueResultCollection != null && itemValueResultCollection.Contains(handledItem.Name) && itemValueResultCollection[handledItem.Name] != null)
								{
									// A returned result replaces the placeholder object; either
									// way the slot's status is set to the command's status, even
									// when no value came back for that item.
									values[index] = itemValueResultCollection[handledItem.Name];
								}
								values[index].StatusCode = statusCode;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(string.Format("HartDataSource->Read(collection array): Exception Hart DataSOurce Read Error {0}", ex));
				result = (StatusCode)5112;
			}
			return result;
		}
		/// <summary>
		/// Collection form of Read: the grouping is the same, but the placeholders are created
		/// without a status, and returned values are copied into them by name instead of replacing
		/// them. diagnosticInfo is passed as each command's out argument, so after several commands
		/// it holds only the last one's diagnostics.
		/// </summary>
		public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
		{
			Guard.ArgumentNotNull(context, "context");
			Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
			StatusCode result = StatusCode.Good;
			diagnosticInfo = new DiagnosticInfoCollection();
			values = new ItemValueResultCollection();
			try
			{
				Dictionary<string, List<string>> itemNamesByCommand = new Dictionary<string, List<string>>();
				foreach (Item item in itemsToRead)
				{
					ItemValueResult placeholder = new ItemValueResult(new ItemIdentifier(item.Name));
					values.Add(placeholder);
				}
				foreach (Item itemToRead in itemsToRead)
				{
					if (this._Configuration == null)
					{
						return StatusCode.Bad;
					}
					HartCommandInfo readCommandNameForItem = this._Configuration.GetReadCommandNameForItem(itemToRead.Name);
					if (readCommandNameForItem == null || string.IsNullOrEmpty(readCommandNameForItem.CommandName))
					{
						Log.Error("Item not available " + itemToRead.Name);
					}
					else if (itemNamesByCommand.ContainsKey(readCommandNameForItem.CommandName))
					{
						if (!itemNamesByCommand[readCommandNameForItem.CommandName].Contains(itemToRead.Name))
						{
							itemNamesByCommand[readCommandNameForItem.CommandName].Add(itemToRead.Name);
						}
					}
					else
					{
						List<string> itemNames = new List<string>();
						itemNames.Add(itemToRead.Name);
						itemNamesByCommand.Add(readCommandNameForItem.CommandName, itemNames);
					}
				}
				foreach (string commandName in itemNamesByCommand.Keys)
				{
					if (this._Configuration == null)
					{
						return StatusCode.Bad;
					}
					HartCommand commandByName = this._Configuration.GetCommandByName(commandName);
					if (commandByName != null)
					{
						ItemCollection itemCollection = new ItemCollection();
						foreach (string itemName in itemNamesByCommand[commandName])
						{
							Item commandItem = new Item();
							commandItem.Name = itemName;
							itemCollection.Add(commandItem);
						}
						ItemValueResultCollection itemValueResultCollection;
						StatusCode statusCode = commandByName.Read(context, itemCollection, out itemValueResultCollection, out diagnosticInfo);
						if (StatusCode.IsError(statusCode))
						{
							result = statusCode;
						}
						foreach (Item handledItem in itemCollection)
						{
							ItemValueResult itemValueResult = values[handledItem.Name];
							if (itemValueResultCollection != null && itemValueResultCollection.Contains(handledItem.Name) && itemValueResultCollection[handledItem.Name] != null)
							{
								itemValueResult.Value = itemValueResultCollection[handledItem.Name].Value;
							}
							itemValueResult.StatusCode = statusCode;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(string.Format("HartDataSource->Read(collection): Exception HartDataSource Read Exception {0}", ex));
				result = (StatusCode)5112;
			}
			return result;
		}
		/// <summary>
		/// Each result first gets status 5100. Unlike Read, an item with no write command mapping
		/// ends the whole call with Bad before any command is sent. A command name that
		/// GetCommandByName cannot find is skipped, leaving its items at 5100. diagnosticInfo stays
		/// null unless a command runs, and then it holds the last command's diagnostics.
		/// </summary>
		public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
		{
			Guard.ArgumentNotNull(context, "context");
			Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");
			StatusCode result = StatusCode.Good;
			diagnosticInfo = null;
			results = new ItemResultCollection();
			Dictionary<string, List<string>> itemNamesByCommand = new Dictionary<string, List<string>>();
			foreach (ItemValue item in itemsToWrite)
			{
				ItemResult placeholder = new ItemResult
				{
					Name = item.Name,
					StatusCode = (StatusCode)5100
				};
				results.Add(placeholder);
			}
			try
			{
				foreach (ItemValue itemToWrite in itemsToWrite)
				{
					if (this._Configuration == null)
					{
						Log.Error("HartDataSource->Write(collection): _Configuration is null 1");
						return StatusCode.Bad;
					}
					HartCommandInfo writeCommandNameForItem = this._Configuration.GetWriteCommandNameForItem(itemToWrite.Name);
					if (writeCommandNameForItem == null)
					{
						Log.Error(string.Format("HartDataSource->Write(collection): Write HartCommandInfo is NULL for item {0}", itemToWrite.Name));
						return StatusCode.Bad;
					}
					if (itemNamesByCommand.ContainsKey(writeCommandNameForItem.CommandName))
					{
						if (!itemNamesByCommand[writeCommandNameForItem.CommandName].Contains(itemToWrite.Name))
						{
							itemNamesByCommand[writeCommandNameForItem.CommandName].Add(itemToWrite.Name);
						}
					}
					else
					{
						List<string> itemNames = new List<string>();
						itemNames.Add(itemToWrite.Name);
						itemNamesByCommand.Add(writeCommandNameForItem.CommandName, itemNames);
					}
				}
				foreach (string commandName in itemNamesByCommand.Keys)
				{
					if (this._Configuration == null)
					{
						Log.Error("HartDataSource->Write(collection): _Configuration is null 2");
						return StatusCode.Bad;
					}
					HartCommand commandByName = this._Configuration.GetCommandByName(commandName);
					if (commandByName != null)
					{
						ItemValueCollection itemValueCollection = new ItemValueCollection();
						foreach (string itemName in itemNamesByCommand[commandName])
						{
							// Values are taken from itemsToWrite by name, so for a name listed
							// twice, whichever entry the indexer returns is the one written.
							itemValueCollection.Add(itemsToWrite[itemName]);
						}
						ItemResultCollection itemResultCollection;
						StatusCode statusCode = commandByName.Write(context, itemValueCollection, out itemResultCollection, out diagnosticInfo);
						foreach (ItemValue handledItem in itemValueCollection)
						{
							ItemResult itemResult = results[handledItem.Name];
							itemResult.StatusCode = statusCode;
						}
						if (StatusCode.IsError(statusCode))
						{
							result = statusCode;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(string.Format("HartDataSource->Write(collection): Exception HartDataSOurce Write Error {0}", ex));
				result = (StatusCode)5112;
			}
			return result;
		}
		/// <summary>
		/// Array form of Write: the caller supplies results, and only slots within its length are
		/// filled, first with status 5100 and then with the command's status. A missing write
		/// mapping returns 5104 instead of Bad, and diagnosticInfos is never assigned.
		/// </summary>
		public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
		{
			Guard.ArgumentNotNull(context, "context");
			Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");
			StatusCode result = StatusCode.Good;
			Dictionary<string, List<string>> itemNamesByCommand = new Dictionary<string, List<string>>();
			foreach (ItemValue item in itemsToWrite)
			{
				int slot = itemsToWrite.IndexOf(item);
				if (slot < results.Length)
				{
					ItemResult itemResult = new ItemResult();
					itemResult.Name = item.Name;
					itemResult.StatusCode = (StatusCode)5100;
					results[slot] = itemResult;
				}
			}
			try
			{
				foreach (ItemValue itemToWrite in itemsToWrite)
				{
					if (this._Configuration == null)
					{
						Log.Error("HartDataSource->Write(coll array): _Configuration is null 1");
						return StatusCode.Bad;
					}
					HartCommandInfo writeCommandNameForItem = this._Configuration.GetWriteCommandNameForItem(itemToWrite.Name);
					if (writeCommandNameForItem == null)
					{
						Log.Error(string.Format("HartDataSource->Write(coll array): Write HartCommandInfo is NULL for item {0}", itemToWrite.Name));
						return (StatusCode)5104;
					}
					if (itemNamesByCommand.ContainsKey(writeCommandNameForItem.CommandName))
					{
						if (!itemNamesByCommand[writeCommandNameForItem.CommandName].Contains(itemToWrite.Name))
						{
							itemNamesByCommand[writeCommandNameForItem.CommandName].Add(itemToWrite.Name);
						}
					}
					else
					{
						List<string> itemNames = new List<string>();
						itemNames.Add(itemToWrite.Name);
						itemNamesByCommand.Add(writeCommandNameForItem.CommandName, itemNames);
					}
				}
				foreach (string commandName in itemNamesByCommand.Keys)
				{
					if (this._Configuration == null)
					{
						Log.Error("HartDataSource->Write(coll array): _Configuration is null 2");
						return StatusCode.Bad;
					}
					HartCommand commandByName = this._Configuration.GetCommandByName(commandName);
					if (commandByName != null)
					{
						ItemValueCollection itemValueCollection = new ItemValueCollection();
						foreach (string itemName in itemNamesByCommand[commandName])
						{
							itemValueCollection.Add(itemsToWrite[itemName]);
						}
						ItemResultCollection itemResultCollection = null;
						DiagnosticInfoCollection diagnosticInfoCollection = null;
						StatusCode statusCode = commandByName.Write(context, itemValueCollection, out itemResultCollection, out diagnosticInfoCollection);
						foreach (ItemValue handledItem in itemValueCollection)
						{
							ItemValue itemValue = itemsToWrite[handledItem.Name];
							int index = itemsToWrite.IndexOf(itemValue);
							// IndexOf finds the first matching entry; -1 or an index past the end
							// of results is skipped.
							if (index != -1 && index < results.Length)
							{
								ItemResult itemResult = results[index];
								itemResult.StatusCode = statusCode;
							}
						}
						if (StatusCode.IsError(statusCode))
						{
							result = statusCode;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(string.Format("HartDataSource->write(coll array): Exception Hart DataSource Write Error {0}", ex));
				result = (StatusCode)5112;
			}
			return result;
		}
		public void SetIndexItemValue(string name, object value)
		{
			this._IndexItemValueCache[name] = value;
		}
		/// <summary>
		/// A missing name yields a boxed int 0, so callers cannot tell an absent entry from a
		/// stored 0.
		/// </summary>
		public object GetIndexItemValue(string name)
		{
			return this._IndexItemValueCache.ContainsKey(name) ? this._IndexItemValueCache[name] : 0;
		}
		/// <summary>
		/// Same grouping as Read and Write: READ uses the read mapping and any other CommandType
		/// uses the write mapping. A null collection or a missing configuration gives an empty
		/// dictionary, and items with no command name are logged and left out. Example: A and B on
		/// command X give {X: [A, B]}.
		/// </summary>
		public Dictionary<string, List<string>> GroupItemsByCommand(ItemCollection itemCollection, CommandType cmdType)
		{
			Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
			if (itemCollection == null)
			{
				return dictionary;
			}
			foreach (Item item in itemCollection)
			{
				if (this._Configuration == null)
				{
					return dictionary;
				}
				HartCommandInfo hartParamInfo = cmdType.Equals(CommandType.READ) ? this._Configuration.GetReadCommandNameForItem(item.Name) : this._Configuration.GetWriteCommandNameForItem(item.Name);
				if (hartParamInfo == null || string.IsNullOrEmpty(hartParamInfo.CommandName))
				{
					Log.Error("Item not available " + item.Name);
				}
				else if (dictionary.ContainsKey(hartParamInfo.CommandName))
				{
					if (!dictionary[hartParamInfo.CommandName].Contains(item.Name))
					{
						dictionary[hartParamInfo.CommandName].Add(item.Name);
					}
				}
				else
				{
					List<string> list = new List<string>();
					list.Add(item.Name);
					dictionary.Add(hartParamInfo.CommandName, list);
				}
			}
			return dictionary;
		}
	}
}
