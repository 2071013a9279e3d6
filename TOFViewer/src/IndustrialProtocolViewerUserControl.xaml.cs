/*
 * Shows an industrial protocol register map and decodes live data captures against it. AssignMap
 * turns each inbound and outbound register definition of a parsed capture into one row control,
 * stacked in definition order. ShowDataCapture updates the client address, event counters and
 * uptime, then calls UpdateRegisterValues to decode each register's bytes into its matching row.
 * The two stack panels must keep the same order as the definition arrays, because rows are found
 * by index. The map, the last capture and the initial-update flag are shared by all methods;
 * ResetMap clears them and empties both panels.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TOF3DLibrary;

namespace TOFViewer
{
	/// <summary>
	/// Interaction logic for IndustrialProtocolViewerUserControl.xaml
	/// </summary>
	public partial class IndustrialProtocolViewerUserControl : UserControl
	{
		public static readonly SolidColorBrush CLIENT_CONNECTED_BACKGROUND_BRUSH = new SolidColorBrush(Colors.LightGreen);
		public static readonly SolidColorBrush CLIENT_DISCONNECTED_BACKGROUND_BRUSH = new SolidColorBrush(Colors.Black);
		public static readonly SolidColorBrush CLIENT_CONNECTED_FOREGROUND_BRUSH = new SolidColorBrush(Colors.Black);
		public static readonly SolidColorBrush CLIENT_DISCONNECTED_FOREGROUND_BRUSH = new SolidColorBrush(Colors.White);

		/// <summary>
		/// Set by AssignMap and cleared by ResetMap; null means no map, which IsMapAssigned reports
		/// and which makes ShowDataCapture return false.
		/// </summary>
		private IndustrialProtocolCapture _ProtocolCapture;
		/// <summary>
		/// Last capture shown, kept so the hex/decimal toggle can redraw the values without a new
		/// capture.
		/// </summary>
		private IndustrialProtocolDataCapture _DataCapture;
		/// <summary>
		/// Wraps _ConversionBuffer, so bytes copied into that array can be read back as typed
		/// values after the position is reset to 0.
		/// </summary>
		private readonly MemoryStream _ConversionStream;
		/// <summary>
		/// BinaryReader reads little-endian, so the byte at the lowest offset is the least
		/// significant one.
		/// </summary>
		private readonly BinaryReader _ConversionReader;
		private bool _ShowHexadecimal;
		/// <summary>
		/// Four bytes hold the widest decoded type (INT32, UINT32 or FLOAT); the stream over it
		/// cannot grow.
		/// </summary>
		private readonly byte[] _ConversionBuffer = new byte[4];
		/// <summary>
		/// True until the first capture after a map is assigned. Rows then get false as SetValue's
		/// second argument, and later updates get true.
		/// </summary>
		private bool _IsInitialUpdate = true;
		/// <summary>
		/// Last client IPv4 address shown; all zeros means no connection.
		/// </summary>
		private byte[] _ClientIPAddress = new byte[4];

		/// <summary>
		/// Freezing makes these shared static brushes unmodifiable, so every instance of the
		/// control can use them without WPF tracking changes.
		/// </summary>
		static IndustrialProtocolViewerUserControl()
		{
			CLIENT_CONNECTED_BACKGROUND_BRUSH.Freeze();
			CLIENT_DISCONNECTED_BACKGROUND_BRUSH.Freeze();
			CLIENT_CONNECTED_FOREGROUND_BRUSH.Freeze();
			CLIENT_DISCONNECTED_FOREGROUND_BRUSH.Freeze();
		}

		public IndustrialProtocolViewerUserControl()
		{
			this.InitializeComponent();

			_ConversionStream = new MemoryStream(_ConversionBuffer);
			_ConversionReader = new BinaryReader(_ConversionStream);

			_ClientIPAddress[0] = _ClientIPAddress[1] = _ClientIPAddress[2] = _ClientIPAddress[3] = 0;
			_ClientIPAddressTextBlock.Text = @"No Connection";
			_ClientIPAddressPolygon.Fill = CLIENT_DISCONNECTED_BACKGROUND_BRUSH;
			_ClientIPAddressTextBlock.Background = CLIENT_DISCONNECTED_BACKGROUND_BRUSH;
			_ClientIPAddressTextBlock.Foreground = CLIENT_DISCONNECTED_FOREGROUND_BRUSH;

			// Before any map exists only loading is offered; saving appears once a capture has
			// been shown.
			_LoadCaptureButton.Visibility = Visibility.Visible;
			_SaveCaptureButton.Visibility = Visibility.Hidden;
		}

		public void ResetMap()
		{
			// Unlike the constructor, a reset hides both buttons.
			_LoadCaptureButton.Visibility = Visibility.Hidden;
			_SaveCaptureButton.Visibility = Visibility.Hidden;

			_ClientIPAddress[0] = _ClientIPAddress[1] = _ClientIPAddress[2] = _ClientIPAddress[3] = 0;
			_ClientIPAddressTextBlock.Text = @"No Connection";
			_ClientIPAddressPolygon.Fill = CLIENT_DISCONNECTED_BACKGROUND_BRUSH;
			_ClientIPAddressTextBlock.Background = CLIENT_DISCONNECTED_BACKGROUND_BRUSH;
			_ClientIPAddressTextBlock.Foreground = CLIENT_DISCONNECTED_FOREGROUND_BRUSH;
			// D9 pads to nine digits, so the counters read 000000000.
			_InboundChangeIndexTextBlock.Text = $@"{0:D9}";
			_OutboundChangeIndexTextBlock.Text = $@"{0:D9}";

			_InboundRegistersStackPanel.Children.Clear();
			_OutboundRegistersStackPanel.Children.Clear();

			// With the map gone, IsMapAssigned turns false and ShowDataCapture rejects captures
			// until AssignMap runs again.
			_ProtocolCapture = null;
			_DataCapture = null;

			_IsInitialUpdate = true;
		}

		/// <summary>
		/// Maps data types to the names used in protocol type 2 mode, e.g. INT32 gives "DINT". Any
		/// unlisted value gives "UNKNOWN", which is then shown as a register type.
		/// </summary>
		private string DataTypeToAllenBradley(IndustrialProtocolDataType dataType)
		{
			switch (dataType)
			{
				case IndustrialProtocolDataType.BITS: return @"BITS";
				case IndustrialProtocolDataType.FLOAT: return @"FLOAT";
				case IndustrialProtocolDataType.INT16: return @"INT";
				case IndustrialProtocolDataType.INT32: return @"DINT";
				case IndustrialProtocolDataType.UINT16: return @"UINT";
				case IndustrialProtocolDataType.UINT32: return @"UDINT";
			}

			return @"UNKNOWN";
		}

		public void AssignMap(IndustrialProtocolCapture protocolCapture)
		{
			IndustrialProtocolRegisterUserControl registerUserControl;
			IndustrialProtocolRegisterDefinition registerDefinition;
			var isAllenBradley = false;
			var dataTypeName = "";

			// A null or unparsed capture leaves the current map and rows as they are.
			if (protocolCapture == null) return;
			if (!protocolCapture.Parsed) return;

			_ProtocolCapture = protocolCapture;
			_DataCapture = null;
			// A new map restarts the initial-update state, so the first capture shown against it
			// passes false to the rows.
			_IsInitialUpdate = true;

			// Interpret the protocol type
			if (_ProtocolCapture.HeaderVersion >= 2)
			{
				// From header version 2 the protocol type text comes from the map; for older
				// headers ShowDataCapture fills it from each capture's ClientTypeID.
				_ProtocolTypeTextBlock.Text = _ProtocolCapture.ProtocolTypeID;
				// Protocol type 2 switches to the names from DataTypeToAllenBradley, and the
				// displayed start register is lowered by one.
				isAllenBradley = (_ProtocolCapture.ProtocolType == 2);
				_ConnectionTypeTextBlock.Text = "PLC";
			}
			else
			{
				_ConnectionTypeTextBlock.Text = "PLC";
			}

			// Assign inbound registers
			for (var registerIndex = 0; registerIndex < _ProtocolCapture.TotalInboundRegisters; registerIndex++)
			{
				registerDefinition = _ProtocolCapture.InboundRegisterDefinitions[registerIndex];
				registerUserControl = new IndustrialProtocolRegisterUserControl();
				dataTypeName = isAllenBradley ? DataTypeToAllenBradley(registerDefinition.DataType) : registerDefinition.DataType.ToString();

				// Both naming modes produce "BITS" for the BITS type, so this test picks coil rows
				// either way.
				if (dataTypeName.ToUpper() == @"BITS")
				{
					// In type 2 mode the first argument is one below the start register (e.g. 10
					// shows as 9), while the second is always the raw start register. Even indexes
					// mark alternating rows, and coil rows are taller than value rows.
					registerUserControl.SetAsCoilEntry((isAllenBradley) ? registerDefinition.StartRegister - 1 : registerDefinition.StartRegister, registerDefinition.StartRegister, registerDefinition.RegisterID, (isAllenBradley) ? "BITS" : "COILS", registerDefinition.UnitID, (registerIndex%2 == 0), protocolCapture.InboundCoilBitDefinitions, isAllenBradley);
					registerUserControl.Height = 22;
				}
				else
				{
					registerUserControl.SetAsRegisterEntry((isAllenBradley) ? registerDefinition.StartRegister - 1 : registerDefinition.StartRegister, registerDefinition.TotalRegisters, registerDefinition.RegisterID, dataTypeName, registerDefinition.UnitID, (registerIndex%2 == 0));
					registerUserControl.Height = 15;
				}
				// The row's index in the panel equals its definition index; UpdateRegisterValues
				// depends on this.
				_InboundRegistersStackPanel.Children.Add(registerUserControl);
			}

			// Assign outbound registers
			for (var registerIndex = 0; registerIndex < _ProtocolCapture.TotalOutboundRegisters; registerIndex++)
			{
				// Same as the inbound loop, but it uses the outbound definitions and coil bit
				// definitions.
				registerDefinition = _ProtocolCapture.OutboundRegisterDefinitions[registerIndex];
				registerUserControl = new IndustrialProtocolRegisterUserControl();
				dataTypeName = isAllenBradley ? DataTypeToAllenBradley(registerDefinition.DataType) : registerDefinition.DataType.ToString();

				if (dataTypeName.ToUpper() == @"BITS")
				{
					registerUserControl.SetAsCoilEntry((isAllenBradley) ? registerDefinition.StartRegister - 1 : registerDefinition.StartRegister, registerDefinition.StartRegister, registerDefinition.RegisterID, (isAllenBradley) ?"BITS" : "COILS", registerDefinition.UnitID, (registerIndex%2 == 0), protocolCapture.OutboundCoilBitDefinitions, isAllenBradley);
					registerUserControl.Height = 22;
				}
				else
				{
					registerUserControl.SetAsRegisterEntry((isAllenBradley) ? registerDefinition.StartRegister - 1 : registerDefinition.StartRegister, registerDefinition.TotalRegisters, registerDefinition.RegisterID, dataTypeName, registerDefinition.UnitID, (registerIndex%2 == 0));
					registerUserControl.Height = 15;
				}
				_OutboundRegistersStackPanel.Children.Add(registerUserControl);
			}
		}

		/// <summary>
		/// For each definition, finds its bytes in the buffer, decodes them by data type (or shows
		/// raw hex) and writes the text to the row at the same index. A decode that throws, such as
		/// one reading past the buffer end, shows "error" for that row only.
		/// </summary>
		private void UpdateRegisterValues(int totalInboundRegisters, byte[] inboundBuffer, IndustrialProtocolRegisterDefinition[] registerDefinitions, StackPanel registersStackPanel, bool isInitialUpdate)
		{
			IndustrialProtocolRegisterDefinition registerDefinition;
			IndustrialProtocolRegisterUserControl registerUserControl;
			var startIndex = 0;
			var valueString = "";

			for (var assignIndex = 0; assignIndex < totalInboundRegisters; assignIndex++)
			{
				registerDefinition = registerDefinitions[assignIndex];
				// Start registers count from 1 and each register is two bytes. Start 1 gives
				// offset 0, and start 5 gives offset 8.
				startIndex = (((registerDefinition.StartRegister - 1)) << 1);
				// Zeroing the buffer and rewinding makes each read begin at byte 0, with unused
				// bytes set to zero.
				Array.Clear(_ConversionBuffer, 0, sizeof(int));
				_ConversionReader.BaseStream.Position = 0;

				if (registerDefinition.DataType == IndustrialProtocolDataType.BITS)
				{
					registerUserControl = registersStackPanel.Children[assignIndex] as IndustrialProtocolRegisterUserControl;
					Array.Copy(inboundBuffer, startIndex, _ConversionBuffer, 0, sizeof(short));

					if (_ShowHexadecimal)
					{
						try { valueString = string.Format("{0:X2} {1:X2}", inboundBuffer[startIndex], inboundBuffer[startIndex + 1]); }
						catch (Exception) { valueString = "error"; }
						registerUserControl.SetValue(valueString, !isInitialUpdate);
					}
					else
					{
						// The byte at offset+1 is passed as the first argument and the byte at the
						// offset as the second.
						registerUserControl.SetCoilValues(inboundBuffer[startIndex + 1], inboundBuffer[startIndex], !isInitialUpdate);
					}
				}
				else
				{
					switch (registerDefinition.DataType)
					{
						case IndustrialProtocolDataType.INT16:
							Array.Copy(inboundBuffer, startIndex, _ConversionBuffer, 0, sizeof(short));

							try
							{
								if (_ShowHexadecimal)
								{
									valueString = string.Format("{0:X2} {1:X2}", inboundBuffer[startIndex], inboundBuffer[startIndex + 1]);
								}
								else if (registerDefinition.IsMilliSeconds)
								{
									// Millisecond values are read unsigned, then split into
									// seconds and remainder. For example, 12345 gives "12s:345ms".
									var temp = (int) _ConversionReader.ReadUInt16();
									var seconds = temp/1000;

									temp %= 1000;
									valueString = $@"{seconds:D2}s:{temp:D3}ms";
								}
								else
								{
									// n0 adds the current culture's thousands separators and no
									// decimals.
									valueString = $@"{_ConversionReader.ReadInt16():n0}";
								}
							}
							catch (Exception) { valueString = "error"; }
							break;

						case IndustrialProtocolDataType.INT32:
							// The two register halves are copied in buffer order, so the reader
							// treats the first pair as the low half.
							Array.Copy(inboundBuffer, startIndex, _ConversionBuffer, 0, sizeof(short));
							Array.Copy(inboundBuffer, startIndex + 2, _ConversionBuffer, 2, sizeof(short));

							try
							{
								if (_ShowHexadecimal)
								{
									valueString = $@"{inboundBuffer[startIndex]:X2} {inboundBuffer[startIndex + 1]:X2} {inboundBuffer[startIndex + 2]:X2} {inboundBuffer[startIndex + 3]:X2}";
								}
								else if (registerDefinition.IsMilliSeconds)
								{
									// Days are folded into the hours. For example, 90061001 ms
									// gives "0025h:01m:01s:001ms".
									var timeSpan = TimeSpan.FromMilliseconds(_ConversionReader.ReadUInt32());

									valueString = $@"{timeSpan.Hours + timeSpan.Days*24:D4}h:{timeSpan.Minutes:D2}m:{timeSpan.Seconds:D2}s:{timeSpan.Milliseconds:D3}ms";
								}
								else if (registerDefinition.IsFrameNumber)
								{
									// Frame numbers are read unsigned, so values above
									// Int32.MaxValue are not shown as negative.
									valueString = $@"{_ConversionReader.ReadUInt32():n0}";
								}
								else
								{
									valueString = $@"{_ConversionReader.ReadInt32():n0}";
								}
							}
							catch (Exception) { valueString = "error"; }
							break;

						case IndustrialProtocolDataType.UINT16:
							Array.Copy(inboundBuffer, startIndex, _ConversionBuffer, 0, sizeof(short));

							try
							{
								if (_ShowHexadecimal)
								{
									valueString = string.Format("{0:X2} {1:X2}", inboundBuffer[startIndex], inboundBuffer[startIndex + 1]);
								}
								else if (registerDefinition.IsMilliSeconds)
								{
									var temp = (int) _ConversionReader.ReadUInt16();
									var seconds = temp/1000;

									temp %= 1000;
									valueString = $@"{seconds:D2}s:{temp:D3}ms";
								}
								else
								{
									valueString = $@"{_ConversionReader.ReadUInt16():n0}";
								}
							}
							catch (Exception) { valueString = "error"; }
							break;

						case IndustrialProtocolDataType.UINT32:
							Array.Copy(inboundBuffer, startIndex, _ConversionBuffer, 0, sizeof(short));
							Array.Copy(inboundBuffer, startIndex + 2, _ConversionBuffer, 2, sizeof(short));

							try
							{
								if (_ShowHexadecimal)
								{
									valueString = $@"{inboundBuffer[startIndex]:X2} {inboundBuffer[startIndex + 1]:X2} {inboundBuffer[startIndex + 2]:X2} {inboundBuffer[startIndex + 3]:X2}";
								}
								else if (registerDefinition.IsMilliSeconds)
								{
									var timeSpan = TimeSpan.FromMilliseconds(_ConversionReader.ReadUInt32());

									valueString = $@"{timeSpan.Hours + timeSpan.Days*24:D4}h:{timeSpan.Minutes:D2}m:{timeSpan.Seconds:D2}s:{timeSpan.Milliseconds:D3}ms";
								}
								else
								{
									valueString = $@"{_ConversionReader.ReadUInt32():n0}";
								}
							}
							catch (Exception) { valueString = "error"; }
							break;

						case IndustrialProtocolDataType.FLOAT:
							// All four bytes are copied as they are and read as a little-endian
							// IEEE 754 single. F4 then rounds it to four decimals.
							_ConversionBuffer[0] = inboundBuffer[startIndex];
							_ConversionBuffer[1] = inboundBuffer[startIndex + 1];
							_ConversionBuffer[2] = inboundBuffer[startIndex + 2];
							_ConversionBuffer[3] = inboundBuffer[startIndex + 3];

							try
							{
								if (_ShowHexadecimal)
								{
									valueString = $@"{inboundBuffer[startIndex]:X2} {inboundBuffer[startIndex + 1]:X2} {inboundBuffer[startIndex + 2]:X2} {inboundBuffer[startIndex + 3]:X2}";
								}
								else
								{
									var floatValue = _ConversionReader.ReadSingle();

									valueString = $@"{floatValue:F4}";
								}
							}
							catch (Exception) { valueString = "error"; }
							break;

						// BITS is handled above, so only types this switch does not list reach
						// this branch.
						default:
							valueString = "error";
							break;
					}
					registerUserControl = registersStackPanel.Children[assignIndex] as IndustrialProtocolRegisterUserControl;
					registerUserControl.SetValue(valueString, !isInitialUpdate);
				}
			}
		}

		/// <summary>
		/// Returns false when there is no capture or no assigned map, and true after the display
		/// has been updated.
		/// </summary>
		public bool ShowDataCapture(IndustrialProtocolDataCapture dataCapture)
		{
			if (dataCapture == null) return false;
			if (!IsMapAssigned) return false;

			// Format and show event data
			if (dataCapture.IPAddressBytes[0] != _ClientIPAddress[0] || dataCapture.IPAddressBytes[1] != _ClientIPAddress[1] || dataCapture.IPAddressBytes[2] != _ClientIPAddress[2] || dataCapture.IPAddressBytes[3] != _ClientIPAddress[3])
			{
				// The address label is redrawn only when the client address changes. Older headers
				// also take the protocol type text from the capture here.
				if (_ProtocolCapture.HeaderVersion < 2)
				{
					_ProtocolTypeTextBlock.Text = dataCapture.ClientTypeID;
				}
				_ClientIPAddress[0] = dataCapture.IPAddressBytes[0];
				_ClientIPAddress[1] = dataCapture.IPAddressBytes[1];
				_ClientIPAddress[2] = dataCapture.IPAddressBytes[2];
				_ClientIPAddress[3] = dataCapture.IPAddressBytes[3];

				_ClientIPAddressTextBlock.Text = $@"{_ClientIPAddress[0]:D}.{_ClientIPAddress[1]:D}.{_ClientIPAddress[2]:D}.{_ClientIPAddress[3]:D}";

				// An all-zero address replaces the dotted text with "No Connection".
				if (_ClientIPAddress[0] > 0  ||  _ClientIPAddress[1] > 0  ||  _ClientIPAddress[2] > 0  ||  _ClientIPAddress[3] > 0)
				{
					_ClientIPAddressPolygon.Fill = CLIENT_CONNECTED_BACKGROUND_BRUSH;
					_ClientIPAddressTextBlock.Background = CLIENT_CONNECTED_BACKGROUND_BRUSH;
					_ClientIPAddressTextBlock.Foreground = CLIENT_CONNECTED_FOREGROUND_BRUSH;
				}
				else
				{
					_ClientIPAddressTextBlock.Text = @"No Connection";
					_ClientIPAddressPolygon.Fill = CLIENT_DISCONNECTED_BACKGROUND_BRUSH;
					_ClientIPAddressTextBlock.Background = CLIENT_DISCONNECTED_BACKGROUND_BRUSH;
					_ClientIPAddressTextBlock.Foreground = CLIENT_DISCONNECTED_FOREGROUND_BRUSH;
				}
			}
			_EventIndexTextBlock.Text = $@"{dataCapture.EventIndex:D9}";
			// Uptime is shown as days:hours:minutes:seconds.milliseconds. For example, 90061001 ms
			// gives "001:01:01:01.001".
			var eventTimeSpan = TimeSpan.FromMilliseconds(dataCapture.UpTimeMsec);
			_EventTimeTextBlock.Text = $@"{eventTimeSpan.Days:D3}:{eventTimeSpan.Hours:D2}:{eventTimeSpan.Minutes:D2}:{eventTimeSpan.Seconds:D2}.{eventTimeSpan.Milliseconds:D3}";
			_InboundChangeIndexTextBlock.Text = $@"{dataCapture.InboundChangeCount:D9}";
			_OutboundChangeIndexTextBlock.Text = $@"{dataCapture.OutboundChangeCount:D9}";

			UpdateRegisterValues(_ProtocolCapture.TotalInboundRegisters, dataCapture.InboundBuffer, _ProtocolCapture.InboundRegisterDefinitions, _InboundRegistersStackPanel, _IsInitialUpdate);
			UpdateRegisterValues(_ProtocolCapture.TotalOutboundRegisters, dataCapture.OutboundBuffer, _ProtocolCapture.OutboundRegisterDefinitions, _OutboundRegistersStackPanel, _IsInitialUpdate);
			// Cleared only after both panels are updated, so the inbound and outbound rows get the
			// same flag value.
			_IsInitialUpdate = false;
			// Saved for the hex toggle, which redraws from this capture.
			_DataCapture = dataCapture;

			if (_SaveCaptureButton.Visibility != Visibility.Visible)
			{
				_SaveCaptureButton.Visibility = Visibility.Visible;
			}
			return true;
		}

		public bool IsMapAssigned => (_ProtocolCapture != null);

		/// <summary>
		/// The label names the mode the next click switches to. Values are redrawn only when both a
		/// map and a shown capture exist, and always as non-initial updates.
		/// </summary>
		private void OnMouseButtonDownShowHexTextBlock(object sender, MouseButtonEventArgs e)
		{
			_ShowHexadecimal = !_ShowHexadecimal;
			_ShowHexTextBlock.Text = _ShowHexadecimal ? @"Show Decimal" : @"Show Hex";
			if (_ProtocolCapture == null) return;
			if (_DataCapture == null) return;

			UpdateRegisterValues(_ProtocolCapture.TotalInboundRegisters, _DataCapture.InboundBuffer, _ProtocolCapture.InboundRegisterDefinitions, _InboundRegistersStackPanel, false);
			UpdateRegisterValues(_ProtocolCapture.TotalOutboundRegisters, _DataCapture.OutboundBuffer, _ProtocolCapture.OutboundRegisterDefinitions, _OutboundRegistersStackPanel, false);
		}

		/// <summary>
		/// Only collapses the control; the map and the last capture are kept.
		/// </summary>
		private void OnCloseViewerHitTestRectangleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Visibility = Visibility.Collapsed;
		}
	}
}
