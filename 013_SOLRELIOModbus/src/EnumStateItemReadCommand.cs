/*
 * Reads items whose value is an enumeration built from state and bit definitions.
 * GetReadCommandParameters walks each item's states and their bits to collect the distinct
 * registers that must be polled. Read then takes each item's value from GetItemValueResult and
 * replaces it with the Value of the state whose EnumValue matches it. Failures are reported per
 * item, and one value and one diagnostic are added for every requested item.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using System.Linq;
using DPI;

namespace SOLRELIO.Modbus
{
    public class EnumStateItemReadCommand : CompositeIntegerReadCommand
    {
        public EnumStateItemReadCommand(IModbusDataSource dataSource) : base(dataSource)
        {
            
        }

        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The collection is a field reused across calls, so it is emptied first. The method
            // returns that same field.
            _ReadCommandParameters.Clear();

            foreach (Item item in itemsToRead)
            {
                try
                {
                    var modbusItemDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name);
                    if (modbusItemDefinition == null)
                    {
                        Log.Debug(string.Format("EnumStateItemReadCommand::GetReadParameters. ModbusCommandDefinition is not found for {0} ", item.Name));
                        continue;
                    }
                    foreach (var modbusItem in modbusItemDefinition.GetChildren())
                    {
                        // Every child must be a StateItemDefinition. Any other type throws
                        // InvalidCastException, which the ConfigurationException handler below
                        // does not catch.
                        StateItemDefinition state = (StateItemDefinition)modbusItem;
                        AddModbusItem(state, _ReadCommandParameters);
                    }
                }
                catch (ConfigurationException exc)
                {

                    // A configuration problem skips only the current item, and the remaining items
                    // are still processed.
                    Log.Error("Problem in Read Command Parameters:", exc);
                }

            }

            return _ReadCommandParameters;
        }

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode serviceResult = StatusCode.Good;

            diagnosticInfoCollection = new DiagnosticInfoCollection();

            values = new ItemValueResultCollection();

            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemResult = null;
                // Starts as Bad and takes the result's status only when the code reaches the end
                // of the try block.
                DiagnosticInfo diagnosticInfo = 
                    new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                
                try
                {
                    // The "as" cast yields null for a non-enum definition, and the item is then
                    // reported as Bad.
                    EnumStateCommandDefinition parameter = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as EnumStateCommandDefinition; ;                    
                    if (parameter == null)
                    {
                        Log.Error(string.Format("EnumStateItemReadCommand::Read: EnumStateCommandDefinition is not found for {0} ", item.Name));
                        itemResult = new ItemValueResult { StatusCode = StatusCode.Bad, Name = item.Name };
                        // The continue statement still runs the finally block, so this Bad result
                        // and the Bad diagnostic are added before the loop moves on.
                        continue;
                    }
                    itemResult = GetItemValueResult(parameter);

                    StateItemDefinition stateItem = null;

                    if (itemResult.Value != null && parameter.EnumStateItems != null)
                    {
                        // Values are compared as strings, so a raw value of 2 matches the state
                        // whose EnumValue prints as 2. The first match wins.
                        stateItem = 
                            parameter.EnumStateItems.Where(E => E.EnumValue.ToString() == 
                                itemResult.Value.ToString()).FirstOrDefault();
                    }
                    
                    if (parameter.EnumStateItems != null && stateItem != null)
                    {
                        itemResult.Value = stateItem.Value;
                    }
                    else
                    {
                        Log.Error(string.Format("EnumStateItemReadCommand::Read: No Enum Items found in {0} for the value {1}", 
                                parameter.Name, itemResult.Value));
                        // When no state matches, the value becomes null, but the item keeps the
                        // status that GetItemValueResult gave it.
                        itemResult.Value = null;
                    }

                    diagnosticInfo.StatusCode = itemResult.StatusCode;
                }
                catch (ConfigurationException exc)
                {
                    Log.Error("Error while Configuring", exc);

                    // itemResult is still null if GetItemValueResult threw, so a result is created
                    // to carry the status.
                    if (itemResult == null)
                    {
                        itemResult = new ItemValueResult { Name = item.Name };
                    }
                    itemResult.StatusCode = exc.StatusCode;
                    diagnosticInfo = exc.DiagnosticInfo;
                }
                finally
                {
                    diagnosticInfoCollection.Add(diagnosticInfo);
                    values.Add(itemResult);
                }
            }

            // Always Good; per-item problems appear only in each result's status and its
            // diagnostic.
            return serviceResult;
        }

        /// <summary>
        /// Adds one ModbusItem for each bit's register, found by the bit's Register name. Registers
        /// without a definition are logged and skipped.
        /// </summary>
        private void AddModbusItem(StateItemDefinition stateItem, ModbusItemCollection modbusCollection)
        {
            foreach (var value in stateItem.GetChildren())
            {
                BitItemDefinition bitItem = (BitItemDefinition)value;
                {
                    ModbusItem modbusItem = null;

                    var parameter = _DataSource.ModbusConfiguration.GetDataItemDefinition(bitItem.Register);

                    if (parameter != null)
                    {
                        modbusItem = new ModbusItem(parameter);
                    }
                    else
                    {
                        Log.Debug(
                           string.Format("EnumStateItemReadCommand::AddModbusItem. ModbusCommandDefinition is not found for {0} ", bitItem.Register));
                        continue;
                    }

                    // Several bits can share a register, so an item whose Tag is already in the
                    // collection is not added again.
                    if (modbusItem != null && modbusCollection.Find(p => p.Tag == modbusItem.Tag) == null)
                    {
                        modbusCollection.Add(modbusItem);
                    }
                }
            }
        }

    }
}
