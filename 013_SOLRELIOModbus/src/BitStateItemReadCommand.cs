/*
 * Resolves state items by mapping each requested item to a bit-state definition whose children are
 * state entries, each holding one logical expression. GetReadCommandParameters gathers the Modbus
 * items those expressions need into the shared _ReadCommandParameters collection. Read evaluates
 * the expressions state by state and reports the configured value of the first state whose
 * expression is true.
 */
using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Configuration;
using DPI;

namespace SOLRELIO.Modbus
{
	public class BitStateItemReadCommand : LogicalExpressionReadCommand
	{
		#region Constructor
		public BitStateItemReadCommand(IModbusDataSource dataSource)
			: base(dataSource)
		{
		}
		#endregion Constructor

		#region Overriden Methods
		public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
		{
			// The collection is reused across calls, so it is emptied first and holds only this
			// call's items.
			_ReadCommandParameters.Clear();
			foreach (Item item in itemsToRead)
			{
				try
				{
					BitStateCommandDefinition bitDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as BitStateCommandDefinition;

					// Items with no bit-state definition, or with one that has no states, are
					// logged and contribute nothing.
					if (bitDefinition != null && bitDefinition.Children.Count > 0)
					{
						foreach (IConfigurationElement configExpressionDefinition in bitDefinition.Children)
						{
							StateItemDefinition stateItemDefinition = (StateItemDefinition)configExpressionDefinition;
							// Only the first child of each state entry is used as its expression.
							ParseExprnAndAddModbusItem(stateItemDefinition.Children.ElementAt(0) as ExpressionDefinition);
						}
					}
					else
					{
						Log.Error(string.Format("BitStateItemReadCommand::GetModbusItemCollection: ModbusStateCommandDefinition is not defined for {0}", item.Name));
					}

				}
				catch (ConfigurationException exception)
				{
					// A configuration error is logged for this item only, so the remaining items
					// are still processed.
					Log.Error("Problem Reading Command Parameters", exception);
				}
			}
			return _ReadCommandParameters;
		}

		public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
		{
			StatusCode status = StatusCode.Good;
			values = new ItemValueResultCollection();
			diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);
			foreach (Item item in itemsToRead)
			{
				
				ItemValueResult result = null;
				// The diagnostic stays Bad unless some state's expression evaluates true.
				DiagnosticInfo diagnosticInfo = new DiagnosticInfo()
				{
					StatusCode = StatusCode.Bad
				};

				try
				{
					BitStateCommandDefinition bitDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as BitStateCommandDefinition;
					if (bitDefinition != null)
					{
						foreach (IConfigurationElement configExpressionDefinition in bitDefinition.Children)
						{
							StateItemDefinition stateItemDefinition = (StateItemDefinition)configExpressionDefinition;
							if (stateItemDefinition.Children.Count > 0)
							{
								result = RunExpression(stateItemDefinition.Children.ElementAt(0) as ExpressionDefinition as ExpressionDefinition);
								// States are tried in configuration order and the first true
								// expression wins: with states X (false) and Y (true), the item's
								// value becomes Y's configured Value and later states are not
								// evaluated.
								if (result.Value != null && Convert.ToBoolean(result.Value) == true)
								{
									result.Value = stateItemDefinition.Value;
									diagnosticInfo.StatusCode = result.StatusCode;
									break;
								}
							}
						}
						result.Name = item.Name;
					}
					else
					{
						Log.Error(string.Format("BitStateItemReadCommand::Read: ModbusStateDataItemDefinition is not defined for {0}", item.Name));
					}
				}
				catch (ConfigurationException exception)
				{
					Log.Error("Failed to Configure BitStateItemReadCommand", exception);
					if (result != null)
					{
						result.StatusCode = exception.StatusCode;
					}
					diagnosticInfo = exception.DiagnosticInfo;
				}
				catch (Exception exception)
				{
					Log.Error("Failed to Read BitStateItemReadCommand", exception);
				}
				finally {
					// One missing or failed result makes the whole call Bad, while the other items
					// still get their values.
					if (result == null || !StatusCode.IsGood(result.StatusCode)) status = StatusCode.Bad;
					// A value and a diagnostic are added for every item, even when result is null,
					// so both collections stay index-aligned with itemsToRead.
					diagnosticInfoCollection.Add(diagnosticInfo);
					values.Add(result);
				}
			}
			return status;
		}
		#endregion Overriden Methods
	}
}
