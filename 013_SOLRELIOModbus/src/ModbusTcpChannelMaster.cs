/*
 * Acts as a Modbus TCP master. Initialize reads the host and port, and Connect opens the socket,
 * reader and writer before calling Startup. Run drives each queued request through send, receive,
 * retry and complete states until StopMaster is set. PreProcessRequest wraps each request in the
 * TCP header with a rolling transaction identifier. ProcessIncomingData parses the reply field by
 * field, moving _ProcessCursorPosition through _DataBuffer up to _CurrentPosition. Respond then
 * hands the parsed bytes to the request's AsyncQueryResult.
 */
using System;
using System.IO;
using System.Net.Sockets;
using SOLRELIO.Common;
using DPI;
using DPI.Util;
using SOLRELIO.Network;
using DPI.DataAccess;

namespace SOLRELIO.Modbus
{
	/// <summary>
	/// Represents the modbus channel using TCP. This class is responsible for sending the modbus request
	/// and processing the response. The generic tcp channel will use the generic modbus frame state pattern
	/// to send and get the response for the request.  
	/// </summary>
    public class ModbusTcpChannelMaster : ModbusChannelBase
    {
		#region Class Local Variables

		/// <summary>
		/// The tcp client object. This object is used to send the request.
		/// </summary>
		protected TcpClient _Client;
		
		/// <summary>
		/// The binary reader object. This is used to read the response from the end device
		/// </summary>
		protected BinaryReader _Reader;
		
		/// <summary>
		/// The binary writer object. This is used to write the request to the end device.
		/// </summary>
		protected BinaryWriter _Writer;
		
		/// <summary>
		/// The stream object. This is used for asynchronous send operations. 
		/// </summary>
		protected Stream _Stream;
		
		/// <summary>
		/// The ip address of the end device to send the request.
		/// </summary>
		protected string _Host;
		
		/// <summary>
		/// The identifier number. This is incremental for every request. This is used to correlate the tcp packets.
		/// </summary>
		protected UInt16 _Identifier;
		
		/// <summary>
		/// The port to send the request data to the end device.
		/// </summary>
		protected int _Port = 502; // Defaulting to MODBUS (default) port.
		
		/// <summary>
		/// The _ Exception message.
		/// </summary>
		private string _ExceptionMessage = string.Empty;

		#endregion
			
		#region Constructor 
		/// <summary>
		/// Initializes a new instance of the <see cref="ModbusTcpChannelMaster"/> class.
		/// </summary>
		public ModbusTcpChannelMaster() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ModbusTcpChannelMaster"/> class.
		/// </summary>
		/// <param name="connectionProperties">The connection properties.</param>
		public ModbusTcpChannelMaster(NamedProperties connectionProperties)
			: base(connectionProperties) { }

        #endregion Constructor

		#region Class Methods
		/// <summary>
		/// Initializes the specified connection properties.
		/// </summary>
		/// <param name="connectionProperties">The connection properties.</param>
		public override void Initialize(NamedProperties connectionProperties)
		{
			// The base class stores the properties first; the guards then require both the
			// IPADDRESS and PORT keys to be present.
			base.Initialize(connectionProperties);
			Guard.ArgumentNotNull(connectionProperties, "connectionProperties");
			Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");
			Guard.ExpectedKeysPresentInDictionary(connectionProperties, "connectionProperties", "IPADDRESS", "PORT");
			_Host = _ConnectionProperties.GetFailSafeString("IPADDRESS");
			_Port = _ConnectionProperties.GetAsInteger("PORT");
			// The receive timeout is fixed at 3000 whatever the connection properties contain.
			_TimeoutPeriod = 3000;
		}
		/// <summary>
		/// Connects this instance.
		/// </summary>
		/// <param name="diagnosticInfo">The diagnostic info containing the error information when the connection fail.</param>
		/// <returns> StatusCode</returns>
		public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
		{
			string diagnosticMessage = String.Empty;
			diagnosticInfo = new DiagnosticInfo()
			{
				StatusCode = StatusCode.Bad
			};
			try
			{
				// The TcpClient constructor connects synchronously, so any failure to reach the
				// host surfaces in the catches below.
				_Client = new TcpClient(_Host, _Port);
				// Disables Nagle's algorithm so each small request frame is sent immediately
				// instead of being held back for coalescing.
				_Client.NoDelay = true;
				_Stream = _Client.GetStream();
				_Reader = new BinaryReader(_Stream);
				_Writer = new BinaryWriter(_Stream);
				// Startup runs only once the client, stream, reader and writer all exist.
				Startup();
				diagnosticInfo.StatusCode = StatusCode.Good;
			}
			catch (ArgumentNullException ex)
			{
				diagnosticMessage = string.Format("The hostname parameter is null.");
				_ExceptionMessage = ex.Message;
				// Every failure case uses the same status code 5101; only the diagnostic message
				// differs.
				diagnosticInfo.StatusCode = new StatusCode(5101);
			}
			catch (ArgumentOutOfRangeException ex)
			{
				diagnosticMessage = string.Format("The IP address {0} and port {1} parameter is not in range.", _Host, _Port);
				_ExceptionMessage = ex.Message;
				diagnosticInfo.StatusCode = new StatusCode(5101);
			}
			catch (SocketException ex)
			{
				diagnosticMessage = string.Format(
					"No connection could be made because the target machine actively refused it {0} : {1} ", _Host, _Port);
				_ExceptionMessage = ex.Message;
				diagnosticInfo.StatusCode = new StatusCode(5101);
			}
			catch (Exception ex)
			{
				diagnosticMessage = string.Format("Error occured while conncting to IP address {0} and port {1}.", _Host, _Port);
				_ExceptionMessage = ex.Message;
				diagnosticInfo.StatusCode = new StatusCode(5101);
			}
			finally
			{
				// On failure the diagnostic is rebuilt in the Connection namespace, carrying the
				// message chosen above, the connection properties and the exception text.
				if (StatusCode.IsGood(diagnosticInfo.StatusCode) == false)
				{
					diagnosticInfo = new DiagnosticInfo(
						diagnosticInfo.StatusCode,
						Namespace.Connection,
						SerialPortErrors.SerialPortNotOpen,
						diagnosticMessage
						);
					diagnosticInfo.PropertyString = _ConnectionProperties.ToString();
					diagnosticInfo.Data = _ExceptionMessage.ToString();
				}
			}
			return diagnosticInfo.StatusCode;
		}
		/// <summary>
		/// Runs the tcp channel to send/receive requests. 
		/// </summary>
		protected override void Run()
		{
			try
			{
				_IsRunning = true;
				FrameProcessStatus status = FrameProcessStatus.None;
				while (StopMaster == false)
				{
					switch (_SendState)
					{
						case ModbusMasterRequestState.None:
							_SendState = ModbusMasterRequestState.Ready;
							// Clears the previous request's error code before the next request is
							// taken.
							_ErrorCode = (StatusCode)0;
							break;
						case ModbusMasterRequestState.Ready:
							CurrentRequest = GetNextRequest();
							// With no queued request the state stays Ready, and the loop keeps
							// polling.
							_SendState = CurrentRequest == null ? ModbusMasterRequestState.Ready : ModbusMasterRequestState.Send;
							break;
						case ModbusMasterRequestState.Send:
							{
								try
								{
									// A fresh traffic record and an empty response frame are
									// created for each attempt, so retries do not mix data from
									// earlier attempts.
									_CurrTrafficData = new IOBuffer();
									Send();
									_ResponseFrame = new ModbusFrame();
									// The timeout clock starts only after Send returns, which
									// includes its Delay sleep.
									_Timer.Start(_TimeoutPeriod);
									_SendState = ModbusMasterRequestState.Receive;
								}
								catch (Exception)
								{
									var qr = CurrentRequest.AsyncResult as AsyncQueryResult;
									qr.Response.DiagnosticInfo = new DiagnosticInfo(_ErrorCode);
									qr.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to serial port";
									// A write failure completes the request at once with 5101
									// rather than retrying.
									_ErrorCode = (StatusCode)5101;
									_SendState = ModbusMasterRequestState.Completed;
								}
							}
							break;
						case ModbusMasterRequestState.Receive:
							{
								if (_Timer.IsExpired == false)
								{
									try
									{
										// Reads only what is already buffered in the socket, so
										// Read does not block waiting for bytes.
										if (_Client.Available > 0)
										{
											int readBytes = _Reader.Read(_DataBuffer, _CurrentPosition, _Client.Available);
											_CurrentPosition += readBytes;
											// Parses as far as the buffered bytes allow. On
											// NotEnoughData it waits 5 ms and reads again; if
											// nothing more has arrived, it leaves the state at
											// Receive so the outer loop keeps checking the timer.
											do
											{
												status = ProcessIncomingData();
												if (status == FrameProcessStatus.NotEnoughData)
												{
													System.Threading.Thread.Sleep(5);
													if (_Client.Available > 0)
													{
														readBytes = _Reader.Read(_DataBuffer, _CurrentPosition, _Client.Available);
														_CurrentPosition += readBytes;
														continue;
													}
													break;
												}
											} while (status != FrameProcessStatus.Error && status != FrameProcessStatus.Completed);

											if (status == FrameProcessStatus.Completed)
											{
												_SendState = ModbusMasterRequestState.Completed;
											}
											// A parse error, such as a function code that does not
											// match the request, is retried just like a timeout.
											if (status == FrameProcessStatus.Error)
											{
												_SendState = ModbusMasterRequestState.Retry;
											}
										}
										else
										{
											System.Threading.Thread.Sleep(5);
										}
									}
									catch (Exception ex)
									{
										// Any socket or parse exception, including the one
										// ProcessIncomingData throws for an unhandled state,
										// completes the request with 5101 and no retry.
										Log.Error("Error while reading from serial port " + ex.Message, ex);
										_ErrorCode = (StatusCode)5101;
										_SendState = ModbusMasterRequestState.Completed;
									}
									// Skips the break so the next pass stays in Receive until the
									// frame completes or the timer expires.
									continue;
								}
								else
								{
									_SendState = ModbusMasterRequestState.Retry;
								}
							}
							break;
						case ModbusMasterRequestState.Retry:
							{
								AsyncQueryResult aqr = CurrentRequest.AsyncResult as AsyncQueryResult;
								// RetryCount counts resends: with NumberOfRetry 2, a request is
								// sent up to three times before it completes with 5106.
								if (aqr.RetryCount < CurrentRequest.Context.NumberOfRetry)
								{
									// The failed attempt is recorded in traffic as invalid before
									// the request is resent.
									SetIOBufferResponse(false);
									aqr.RetryCount++;
									_ErrorCode = (StatusCode)0;
									System.Threading.Thread.Sleep(CurrentRequest.RetryDelay);
									_SendState = ModbusMasterRequestState.Send;
								}
								else
								{
									_SendState = ModbusMasterRequestState.Completed;
									_ErrorCode = (StatusCode)5106;
								}
							}
							break;
						case ModbusMasterRequestState.Completed:
							{
								// Records the response traffic and answers the caller; the state
								// then returns to None, which clears the error code.
								SetIOBufferResponse(true);
								Respond();
								_SendState = ModbusMasterRequestState.None;
							}
							break;
					}
				}
				// Reached only when StopMaster ends the loop; an exception leaves through the
				// catch instead, and both paths then call Shutdown.
				Log.Info("Modbus Channel on " + _Port.ToString() + " is closed");
			}
			catch (Exception ex)
			{
				Log.Error("Exception Captured", ex);
			}
			_IsRunning = false;
			Shutdown();
		}
		/// <summary>
		/// Responds this instance.
		/// </summary>
		private void Respond()
		{
			var aqr = CurrentRequest.AsyncResult as AsyncQueryResult;
			// Response bytes are copied only when parsing reached Ready; otherwise only the status
			// code below is set.
			if (_FrameState == ModbusFrameState.Ready)
			{
				// The copy starts at _FrameStart, the unit identifier, so the TCP header is
				// excluded: a read reply with unit, function code, byte count and 2 data bytes
				// gives 5 bytes.
				int dataLen = _ProcessCursorPosition - _FrameStart;
				if (dataLen < 4 &&
					_ResponseFrame.IsErrorFrame == false)
				{
					Log.Info("Couldn't read complete data...");
				}
				aqr.Response.Data = new byte[dataLen];
				Array.Copy(_DataBuffer, _FrameStart, aqr.Response.Data, 0, dataLen);
				// A reply shorter than 4 bytes is reported as a failed IO with 5106 and the retry
				// count.
				if (aqr.Response.Data == null ||
					aqr.Response.Data.Length < 4)
				{
					aqr.Response.DiagnosticInfo = new DiagnosticInfo(5106);
					aqr.Response.DiagnosticInfo.AdditionalInfo = "Failed to perform Modbus IO Operation : Number of retries " + aqr.RetryCount.ToString();
				}
			}
			// _ErrorCode is 0 after a successful exchange, and otherwise 5101 or 5106 as set by
			// the state machine.
			aqr.Response.StatusCode = (StatusCode)_ErrorCode.Code;
			// Completion is flagged last, so a caller waiting on it finds Data and the status
			// already filled in.
			aqr.IsCompleted = true;
		}
		/// <summary>
		/// Sends data to the end device through tcp at the specified port.
		/// </summary>
		internal void Send()
		{
			try
			{
				// Bytes left in the socket, such as a late reply to an earlier timed-out request,
				// are discarded so they are not parsed as this request's response.
				int recvBytes = _Client.Available;
				if (recvBytes > 0)
				{
					byte[] readInBytes = new byte[recvBytes];
					_Reader.Read(readInBytes, 0, recvBytes);
					readInBytes = null;
				}
				// Reset plus the None frame state make ProcessIncomingData start again from the
				// TCP header pattern.
				Reset();
				_FrameState = ModbusFrameState.None;
				byte[] requestInBytes = CurrentRequest.Data as byte[];
				_Writer.Write(requestInBytes, 0, requestInBytes.Length);
				SetIOBufferRequest();
				// Sleep to give the board time to respond
				System.Threading.Thread.Sleep(CurrentRequest.Delay);
			}
			catch (Exception ex)
			{
				Log.Error("Error while writing to serial port ", ex);
				// The exception is rethrown so the Send state in Run can complete the request with
				// an error.
				throw;
			}
		}
		/// <summary>
		/// Sets the IO buffer request.
		/// </summary>
		protected override void SetIOBufferRequest()
		{
			// Traffic data is written under _TrafficeQueueLock, the same lock SetIOBufferResponse
			// uses.
			lock (_TrafficeQueueLock)
			{
				_CurrTrafficData.RequestData.Data = CurrentRequest.Data;
				_CurrTrafficData.RequestData.TimeStamp = DateTime.Now;
			}
		}
		/// <summary>
		/// Sets the IO buffer response.
		/// </summary>
		protected override void SetIOBufferResponse(bool isValid = true)
		{
			byte[] resData = null;
			int len = (_ProcessCursorPosition - _FrameStart);
			// In Ascii mode the span is converted to RTU bytes, starting one past _FrameStart and
			// leaving out five characters. In other modes the raw bytes from _FrameStart to the
			// cursor are copied.
			if (_TransmissionMode == ModbusTransmissionMode.Ascii)
			{
				resData = ModbusHelper.ConvertAsciiToRtu(_DataBuffer, _FrameStart + 1, (len - 5));
			}
			else
			{
				resData = new byte[len];
				Array.Copy(_DataBuffer, _FrameStart, resData, 0, len);
			}
			lock (_TrafficeQueueLock)
			{
				_CurrTrafficData.ResponseData.Data = resData;
				_CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
				_CurrTrafficData.ResponseData.IsValid = isValid;
			}
			// The request/response pair is queued only after both halves have been filled in.
			EnqueueChannelTrafficData();
		}
		/// <summary>
		/// Determines whether the data has the required number of bytes.
		/// </summary>
		/// <param name="reqBytes">The req bytes.</param>
		/// <returns> bool</returns>
		protected bool HasRequiredData(int reqBytes)
		{
			// True when at least reqBytes unparsed bytes remain: with the cursor at 6, 7 bytes
			// received and reqBytes 1, the result is 7 − 7 = 0, which counts as enough.
			if (((_CurrentPosition - (_ProcessCursorPosition + reqBytes))) >= 0)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Processes the incoming data.
		/// </summary>
		/// <returns> FrameProcessStatus</returns>
		/// <exception cref="System.Exception">If the processing state is invalid.</exception>
		private FrameProcessStatus ProcessIncomingData()
		{
			switch (_FrameState)
			{
				case ModbusFrameState.None:
					{
						// A new frame starts with the generic TCP pattern, and its first state is
						// taken here.
						_FrameEnum = ModbusFrameStateMap.GetEnumerator(ModbusFrameStateMap.GenericTcpPattern);
						_FrameEnum.MoveNext();
						_FrameState = _FrameEnum.Current;
						return FrameProcessStatus.More;
					}
				case ModbusFrameState.Identifier:
					{
						// The identifier, protocol and length fields are consumed only to advance
						// the cursor; their values are not checked.
						if (HasRequiredData(2))
						{
							int by1 = _DataBuffer[_ProcessCursorPosition];
							_ProcessCursorPosition++;
							int by2 = _DataBuffer[_ProcessCursorPosition];
							_ProcessCursorPosition++;
							int value = ((by1 << 8) | by2);
							_FrameEnum.MoveNext();
							_FrameState = _FrameEnum.Current;
							return FrameProcessStatus.More;
						}
						return FrameProcessStatus.NotEnoughData;
					}
				case ModbusFrameState.Protocol:
					{
						if (HasRequiredData(2))
						{
							int by1 = _DataBuffer[_ProcessCursorPosition];
							_ProcessCursorPosition++;
							int by2 = _DataBuffer[_ProcessCursorPosition];
							_ProcessCursorPosition++;
							int value = ((by1 << 8) | by2);
							_FrameEnum.MoveNext();
							_FrameState = _FrameEnum.Current;
							return FrameProcessStatus.More;
						}
						return FrameProcessStatus.NotEnoughData;
					}
				case ModbusFrameState.MessageLength:
					{
						if (HasRequiredData(2))
						{
							int by1 = _DataBuffer[_ProcessCursorPosition];
							_ProcessCursorPosition++;
							int by2 = _DataBuffer[_ProcessCursorPosition];
							_ProcessCursorPosition++;
							int value = ((by1 << 8) | by2);
							_FrameEnum.MoveNext();
							_FrameState = _FrameEnum.Current;
							return FrameProcessStatus.More;
						}
						return FrameProcessStatus.NotEnoughData;
					}
				case ModbusFrameState.SlaveAddress:
					{
						if (HasRequiredData(1))
						{
							// _FrameStart marks the unit identifier, so response data and traffic
							// records leave out the six header bytes before it.
							_FrameStart = (int)_ProcessCursorPosition;
							_ResponseFrame.SlaveAddress = _DataBuffer[_ProcessCursorPosition];
							_ProcessCursorPosition++;
							_FrameEnum.MoveNext();
							_FrameState = _FrameEnum.Current;
							return FrameProcessStatus.More;
						}
						return FrameProcessStatus.NotEnoughData;
					}
				case ModbusFrameState.FunctionCode:
					{
						if (HasRequiredData(1))
						{
							byte funcCode = _DataBuffer[_ProcessCursorPosition];
							_ResponseFrame.FunctionCode = (byte)funcCode;
							_ProcessCursorPosition++;
							try
							{
								// From here on, parsing follows the pattern for this function
								// code; an unknown code ends the frame as an error, which Run
								// retries.
								_FrameEnum = ModbusFrameStateMap.GetEnumerator(funcCode);
							}
							catch (NotImplementedException ex)
							{
								Log.Error(string.Format("Invalid modbus function code {0}", ex));
								return FrameProcessStatus.Error;
							}
							// These two write replies are given a fixed data length of 2 instead
							// of one read from a byte count.
							if (_ResponseFrame.FunctionCode == (byte)ModbusFunctionCode.WriteSingleCoil ||
								_ResponseFrame.FunctionCode == (byte)ModbusFunctionCode.WriteSingleRegister)
							{
								_ResponseFrame.DataCount = 2;
							}
							_FrameEnum.MoveNext();
							_FrameState = _FrameEnum.Current;
							return FrameProcessStatus.More;
						}
						return FrameProcessStatus.NotEnoughData;
					}
				case ModbusFrameState.Address:
					{
						if (HasRequiredData(2))
						{
							_ResponseFrame.Address =
								(short)ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
							_ProcessCursorPosition += 2;
							_FrameEnum.MoveNext();
							_FrameState = _FrameEnum.Current;
							return FrameProcessStatus.More;
						}
						return FrameProcessStatus.NotEnoughData;
					}
				case ModbusFrameState.RegisterCount:
					{
						if (HasRequiredData(2))
						{
							_ResponseFrame.Quantity =
								(short)ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
							_ProcessCursorPosition += 2;
							_FrameEnum.MoveNext();
							_FrameState = _FrameEnum.Current;
							return FrameProcessStatus.More;
						}
						return FrameProcessStatus.NotEnoughData;
					}
				case ModbusFrameState.Exception:
					{
						if (HasRequiredData(1))
						{
							// An exception reply gets a data length of 1; the exception code is
							// logged here without advancing the cursor.
							_ResponseFrame.DataCount = 1;
							_ResponseFrame.IsErrorFrame = true;
							_FrameEnum.MoveNext();
							_FrameState = _FrameEnum.Current;
							int exception = _DataBuffer[_ProcessCursorPosition];
							Log.Error("Process Exception, Modbus Exception code = " + exception.ToString());
							return FrameProcessStatus.More;
						}
						return FrameProcessStatus.NotEnoughData;
					}
				case ModbusFrameState.DataCount:
					{
						if (HasRequiredData(1) == false)
						{
							return FrameProcessStatus.NotEnoughData;
						}
						break;
					}
				case ModbusFrameState.ByteCount:
					{
						if (HasRequiredData(1))
						{
							// The byte count sets how many bytes the Data state must wait for.
							_ResponseFrame.DataCount = _DataBuffer[_ProcessCursorPosition];
							_ProcessCursorPosition++;
							_FrameEnum.MoveNext();
							_FrameState = _FrameEnum.Current;
							return FrameProcessStatus.More;
						}
						return FrameProcessStatus.NotEnoughData;
					}
				case ModbusFrameState.Data:
					{
						// Data bytes are skipped, not decoded; Respond later copies them from the
						// buffer.
						if (HasRequiredData(_ResponseFrame.DataCount))
						{
							_ProcessCursorPosition += _ResponseFrame.DataCount;
							_FrameEnum.MoveNext();
							_FrameState = _FrameEnum.Current;
							return FrameProcessStatus.More;
						}
						return FrameProcessStatus.NotEnoughData;
					}
				case ModbusFrameState.CheckByte:
					{
						// In the framed request, byte 7 is the function code (six header bytes,
						// then the unit identifier). Masking with 0x7F lets an exception reply,
						// which has the high bit set, still match its request.
						var request = (CurrentRequest.Data as byte[]);
						if (request[7] != (_ResponseFrame.FunctionCode & 0x7F))
						{
							_FrameState = ModbusFrameState.Error;
							return FrameProcessStatus.Error;
						}
						_FrameState = ModbusFrameState.Ready;
						return FrameProcessStatus.Completed;
					}
			}
			// Any frame state without a returning case ends here, and Run's Receive catch turns
			// the exception into a 5101 completion.
			throw new Exception();
		}
		/// <summary>
		/// Shutdowns this instance.
		/// </summary>
		public override void Shutdown()
		{
			// Each resource is closed in its own try, so a failure closing one does not stop the
			// others from being closed.
			_StopMaster = true;
			try
			{
				if (_Reader != null)
				{
					_Reader.Close();
				}
			}
			catch (Exception ex)
			{
				Log.Error("Exception Captured", ex);
			}
			try
			{
				if (_Writer != null)
				{
					_Writer.Close();
				}
			}
			catch (Exception ex)
			{
				Log.Error("Exception Captured", ex);
			}
			try
			{
				if (_Client != null)
				{
					_Client.Close();
				}
			}
			catch (Exception ex)
			{
				Log.Error("Exception Captured", ex);
			}
		}
		/// <summary>
		/// Determines whether [is valid request] [the specified query].
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns> bool</returns>
		protected override bool IsValidRequest(IChannelQuery query)
		{
			// Every query is accepted.
			return true;
		}
		/// <summary>
		/// Pre processes the request.
		/// </summary>
		/// <param name="query">The query.</param>
		protected override void PreProcessRequest(IChannelQuery query)
		{
			// The identifier wraps before it can overflow: at 65531 it resets to 0 and is then
			// incremented to 1, so identifiers run from 1 to 65531.
			if (_Identifier > 65530)
			{
				_Identifier = 0;
			}
			_Identifier++;
			byte[] msgData = query.Data as byte[];
			MemoryStream msgStream = new MemoryStream();

			msgStream.WriteByte((byte)(_Identifier >> 8));
			msgStream.WriteByte((byte)(_Identifier & 0xFF));
			// Two zero protocol bytes and a zero high length byte follow. The low length byte is
			// the message length minus two, because the last two bytes of the given message are
			// neither counted nor copied.
			msgStream.WriteByte(0x0);
			msgStream.WriteByte(0x0);
			msgStream.WriteByte(0x0);
			msgStream.WriteByte((byte)(msgData.Length - 2));
			msgStream.Write(msgData, 0, msgData.Length - 2);
			msgStream.Seek(0, System.IO.SeekOrigin.Begin);
			// The query's Data is replaced with the framed bytes, so the header and body are later
			// written together.
			query.Data = msgStream.ToArray();
		}

        #endregion Class Methods

	}
}
