using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TOF3DLibrary;
namespace TOFViewer
{
	/// <summary>
	/// Contains the WPF MainWindow of the TOF Viewer application along with data members and methods with distinct functionality
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// After every received command, including responses, this method is called to display and store it if command interface logging is enabled
		/// The command interface logging window is in <i>Analysis</i> tab
		/// </summary>
		/// <param name="sender">Sender of this event object</param>
		/// <param name="e">Information about the event</param>
		private void OnBannerCommandPortCommandOperationEvent(object sender, CommandOperationEventArgs e)
		{
			// Log the command and response operations only if the command interface logging checkbox is checked
			if (!_IsCommandInterfaceLoggingEnabled)
			{
				// This is checked before anything is dispatched, so with logging off no UI work is
				// queued. An entry is kept only if logging was on when the event arrived.
				return;
			}
			// TextBlock creation and list box changes all happen inside this delegate, because WPF
			// elements belong to the thread that created them and the list box may only be changed
			// from its own thread.
			Helpers.Invoke(
				new Action(
					delegate
					{
						string theMessageText;
						bool isValidCommand = true;
						// Binary payloads are never matched against the error texts, so they are
						// never flagged as invalid.
						if (e.IsBinaryData == false)
						{	
							// This check applies to both sent and received entries. Only an exact
							// whole-text match, after upper-casing, flags an entry. Text with any
							// extra characters, such as a trailing CR or LF, is not flagged.
							switch (e.Text.ToUpper())
							{
								case "INVALID ARGS":
								case "UNKNOWN ERROR":
								case "VALUE OUT OF RANGE":
								case "INVALID COMMAND":
								case "TARGET OBJECT NOT FOUND":
								case "SYSTEM BUSY":
								case "NOT SUPPORTED":
								case "FAILED UPLOAD":
								case "FAILED EEPROM SAVE":
								case "COMMAND NOT FOUND":
									isValidCommand = false;
									break;
							}
						}

						// Colorize command and responses with a minor variation
						if (e.Operation == CommandOperationType.TRANSMITTED)
						{
							theMessageText = "TX=> ";
							if (e.IsBinaryData == true)
							{
								theMessageText += "{BINARY PAYLOAD}";
							}
							else if (e.Text.ToUpper().Contains("PASSWORD") == true)
							{
								// Any sent text that contains PASSWORD, in any letter case, is
								// replaced as a whole. Received text is never masked.
								theMessageText += "{LOGIN CREDENTIALS NOT SHOWN}";
							}
							else
							{
								theMessageText += e.Text;
							}
						}
						else
						{
							// Received entries are shown verbatim, and IsBinaryData is not
							// consulted on this side.
							theMessageText = "RX<= ";
							theMessageText += e.Text;
						}

						// Display CR and LF as the extended characters for convenience
						theMessageText = theMessageText.Replace("\r", "<CR>");
						theMessageText = theMessageText.Replace("\n", "<LF>");
                        var listViewItem = new TextBlock();
                        // Rows have a fixed height of 12, font size 11, and no margin or padding.
                        // Replacing CR and LF above keeps each entry on one line so it fits that
                        // height.
                        listViewItem.Height = 12;
					    listViewItem.Text = theMessageText;
					    listViewItem.FontSize = 11;
					    listViewItem.FontFamily = new System.Windows.Media.FontFamily("Courier New");
					    listViewItem.Margin = new Thickness(0, 0, 0, 0);
					    listViewItem.Padding = new Thickness(0, 0, 0, 0);
						if (isValidCommand == false)
						{
							listViewItem.Background = _CommandInterfaceInvalidEntryBackgroundBrush;
						}
						_CommandInterfaceListBox.Items.Add(listViewItem);
							// If there are more entries than the maximum one allowed, remove the older entries
							while (_CommandInterfaceListBox.Items.Count > COMMAND_INTERFACE_MAXIMUM_HISTORY_ENTRIES)
							{
								// Index 0 is always the oldest entry because new ones are appended
								// at the end.
								_CommandInterfaceListBox.Items.RemoveAt(0);
							}
						// Count - 1 points at the entry just added. If the history limit removed
						// every entry, -1 clears the selection.
						_CommandInterfaceListBox.SelectedIndex = _CommandInterfaceListBox.Items.Count - 1;
					}
				)
			);
		}

		/// <summary>
		/// Contains common sensor initialization methods associated to BenewakeCapturePort class object managing capture events and communications
		/// </summary>
		private void BenewakeSensorInitializer()
		{
			_benewakeCapturePort.Updated += OnBenewakeCapturePortEvent;
		}

		/// <summary>
		/// Handles updates from the BenewakeCapturePort class object informing about events and data available to be read
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Object containing event information</param>
		private void OnBenewakeCapturePortEvent(object sender, CommandPortEventArgs e)
		{
			// Work that touches the UI is queued through Helpers.BeginInvoke. Receive requests and
			// timer calls run directly in this handler.
			if (e.EventType == CommandPortEventType.CONNECTED)
			{
				// Production sensors can broadcast data continously so there is no need to send
				// specific commands to set sensor configuration and to start data capture
				// Start socket receive operatation to retrieve 3D data captured from sensor
				_benewakeCapturePort.StartReceiveExportedData(30000);
				// Start the timer to refresh display periodically
				// Make sure to run the following code at the main thread context
				StartRenderingTimer();
				// The connected state is queued only after reception and the rendering timer have
				// started, so frames may arrive before the UI shows the connection.
				Helpers.BeginInvoke(
					new Action(
						delegate
						{
							SetConnectionEstablishedState();
						}
					)
				);
				return;
			}
			if (e.EventType == CommandPortEventType.CONNECTION_FAILED)
			{
				// Make sure to run the following code at the main thread context
				Helpers.BeginInvoke(
					new Action(
						delegate
						{
							// Close the connection to the sensor and take actions
							this.TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
							// TerminateSensorConnection runs before the message box because
							// MessageBox.Show blocks until it is dismissed. The UI already shows
							// the sensor as not available while the box is open.
							MessageBox.Show("The connection to sensor failed");
						}
					)
				);
				return;
			}
			if (e.EventType == CommandPortEventType.DISCONNECTED)
			{
				// Rendering stops before the port is closed. An error message is queued only when
				// the port recorded an error.
				StopRenderingTimer();
				_benewakeCapturePort.Disconnect(false);
				if (_benewakeCapturePort.PortInfo.ErrorDetected == true)
				{
					Helpers.BeginInvoke(
						new Action(
							delegate
							{
								// ErrorDescription is read when the queued delegate runs, not when
								// it is queued.
								MessageBox.Show(_benewakeCapturePort.PortInfo.ErrorDescription);
							}
					)
					);
				}
			}
			else if (e.EventType == CommandPortEventType.RECEIVE_TIMEOUT)
			{
				StopRenderingTimer();
				_benewakeCapturePort.Disconnect(false);
				// A timeout with no recorded error only stops rendering and closes the port. The
				// UI connection is terminated only when an error was recorded.
				if (_benewakeCapturePort.PortInfo.ErrorDetected == true)
				{
					Helpers.BeginInvoke(
						new Action(
							delegate
							{
								TerminateSensorConnection(SensorDescriptor.State.Disconnected, false);
								MessageBox.Show(_benewakeCapturePort.PortInfo.ErrorDescription);
							}
					)
					);
				}
			}
			else if (e.EventType == CommandPortEventType.DATA_EXPORT_COMPLETED)
			{
				// Reuse the capture object if possible rather than re-instantiating it 
				BenewakeCapture theBenewakeCapture = null;
				int dataStreamReceivedSize = 0;
				// The pool is scanned from the front under _CaptureLock. Entries of other capture
				// types ahead of the first BenewakeCapture are removed and dropped, so the pool
				// ends empty when it holds no BenewakeCapture.
				lock (_CaptureLock)
				{
					while (_CapturePool.Count > 0)
					{
						if (_CapturePool[0] is BenewakeCapture == true)
						{
							theBenewakeCapture = _CapturePool[0] as BenewakeCapture;
							_CapturePool.RemoveRange(0, 1);
							break;
						}
						_CapturePool.RemoveRange(0, 1);
					}
				}
				if (theBenewakeCapture == null)
				{
					theBenewakeCapture = new BenewakeCapture();
				}

				// Stream 3D capture from ports is just read at this point
				// The method ParseFromStream() needs to be called to parse bytes acquired
				if (_benewakeCapturePort.ReadData(_RawDataBuffer, ref dataStreamReceivedSize) == false)
				{
					// A failed read or parse returns before the receive request at the end. This
					// event then does not re-arm reception, and the capture taken from the pool is
					// not put back.
					return;
				}
				if (theBenewakeCapture.ParseFromStream(_SensorID, _RawDataReader, dataStreamReceivedSize, _benewakeCapturePort.FrameNumber, _SensorParameters) == false)
				{
					return;
				}
				// Systems that outputs fixed pattern noise cannot compute the following data before subtracting the FPN correction data
				// Depending on your application, you may need to apply other data manipulation and/or adjustment functions (e.g. gamma correction)
				if (theBenewakeCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_RADIAL_DISTANCES) == true)
				{
					// The transform and ComputeRawStatistics run only when package 1 is present
					// and at least one of 10, 11 or 12 is missing. Statistics are computed after
					// the transform. With all four packages present, no statistics are computed
					// here.
					if (theBenewakeCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_Xs) == false || theBenewakeCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_Ys) == false || theBenewakeCapture.HasDataPackage(TOFCapture.DATA_SET_RAW_Zs) == false)
					{
						// Support special cases where the sensor outputs radial distances but not X,Y,Z coordinate planes
						// We need to compute cartesian coordinates from given distance data
						ApplyPolarToCartesionTransform(theBenewakeCapture, false);
						theBenewakeCapture.ComputeRawStatistics();
					}
				}
				// Add the new capture from a Benewake sensor
				AddNewLiveCapture(theBenewakeCapture);

				// Request for more 3D data
				if (_benewakeCapturePort.IsConnected == true)
				{
					// Reception is re-armed only after the frame is handed to AddNewLiveCapture
					// and only while the port is still connected, so each frame makes at most one
					// new request.
					_benewakeCapturePort.StartReceiveExportedData(30000);
				}
			}
		}

		/// <summary>
		/// Contains common sensor initialization methods associated to ZennetraO3X1xx class objects managing capture events and communications
		/// </summary>
		private void ZennetraO3XSensorInitializer()
		{
			_zenneTraO3X1xxCapturePort.Updated += OniFmO3X1xxCapturePortEvent;
		}

		/// <summary>
		/// Handles updates from the iFMO3X1xxCapturePort class object informing about events and data available to be read
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Object containing event information</param>
		private void OniFmO3X1xxCapturePortEvent(object sender, CommandPortEventArgs e)
		{
			if (e.EventType == CommandPortEventType.CONNECTED)
			{
				// Production sensors can broadcast data continously so there is no need to send
				// specific commands to set sensor configuration and to start data capture
				// Start socket receive operation given server address
				_zenneTraO3X1xxCapturePort.StartReceiveExportedData();
				// Start the timer to refresh display periodically
				// Make sure to run the following code at the main thread context
				StartRenderingTimer();
				Helpers.BeginInvoke(
					new Action(
						delegate
						{
							SetConnectionEstablishedState();
						}
					)
				);
				return;
			}
			if (e.EventType == CommandPortEventType.CONNECTION_FAILED)
			{
				// A failed connection only stops rendering. The port is not disconnected and no
				// message is shown.
				StopRenderingTimer();
				return;
			}
			if (e.EventType == CommandPortEventType.DISCONNECTED)
			{
				StopRenderingTimer();
				_zenneTraO3X1xxCapturePort.Disconnect(false);
				return;
			}
			if (e.EventType == CommandPortEventType.DATA_EXPORT_COMPLETED)
			{
				// Reuse the capture object if possible rather than re-instantiating it 
				zenneTraO3X1xxCapture theiFmO3X1xxCapture = null;
				int dataStreamReceivedSize = 0;
				// This is filled by ReadData and passed to ParseFromStream along with the byte
				// count.
				UInt32 totalExposureTimeMicroSeconds = 0;
				// This is the same pool scan as for Benewake: other capture types ahead of the
				// first zenneTraO3X1xxCapture are dropped.
				lock (_CaptureLock)
				{
					while (_CapturePool.Count > 0)
					{
						if (_CapturePool[0] is zenneTraO3X1xxCapture == true)
						{
							theiFmO3X1xxCapture = _CapturePool[0] as zenneTraO3X1xxCapture;
							_CapturePool.RemoveRange(0, 1);
							break;
						}
						_CapturePool.RemoveRange(0, 1);
					}
				}
				if (theiFmO3X1xxCapture == null)
				{
					theiFmO3X1xxCapture = new zenneTraO3X1xxCapture();
				}
				else
				{
					// A pooled object is reset before use so nothing from its previous frame
					// carries into this one.
					theiFmO3X1xxCapture.ResetAll();
				}

				// Stream 3D capture from ports is just read at this point
				// The method ParseFromStream() needs to be called to parse bytes acquired
				if (_zenneTraO3X1xxCapturePort.ReadData(_RawDataBuffer, ref dataStreamReceivedSize, ref totalExposureTimeMicroSeconds) == false)
				{
					// On a failed read or parse, no new receive request is made from this event.
					return;
				}
				if (theiFmO3X1xxCapture.ParseFromStream(_SensorID, _RawDataReader, dataStreamReceivedSize, _zenneTraO3X1xxCapturePort.FrameNumber, totalExposureTimeMicroSeconds, _SensorParameters) == false)
				{
					return;
				}
				// Systems that outputs fixed pattern noise cannot compute the following data before subtracting the FPN correction data
				// Depending on your application, you may need to apply other data manipulation and/or adjustment functions (e.g. gamma correction)
				theiFmO3X1xxCapture.ComputeCorrectedStatistics();

				// Add the new capture from the IFMD sensor
				AddNewLiveCapture(theiFmO3X1xxCapture);

				// Request more data
				if (_zenneTraO3X1xxCapturePort.IsConnected == true)
				{
					_zenneTraO3X1xxCapturePort.StartReceiveExportedData();
				}
				return;
			}
		}

		/// <summary>
		/// Contains common sensor initialization methods associated to ZENNETRACapturePort class object managing capture events and communications
		/// </summary>
		private void ZennetraO3DSensorInitializer()
		{
			_zenneTraCapturePort.Updated += OniFmCapturePortEvent;
		}

		/// <summary>
		/// Handles updates from the zenneTraCapturePort class object informing about events and data available to be read
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Object containing event information</param>
		private void OniFmCapturePortEvent(object sender, CommandPortEventArgs e)
		{
			if (e.EventType == CommandPortEventType.CONNECTED)
			{
				// Production sensors can broadcast data continously so there is no need to send
				// specific commands to set sensor configuration and to start data capture
				// Start socket receive operation given server address
				_zenneTraCapturePort.StartReceiveExportedData();
				// Start the timer to refresh display periodically
				// Make sure to run the following code at the main thread context
				StartRenderingTimer();
				Helpers.BeginInvoke(
					new Action(
						delegate
						{
							SetConnectionEstablishedState();
						}
					)
				);
			}
			else if (e.EventType == CommandPortEventType.CONNECTION_FAILED)
			{
				// Connection failures on this port are ignored, and the rendering timer is left as
				// it is.
				return;
			}
			else if (e.EventType == CommandPortEventType.DISCONNECTED)
			{
				StopRenderingTimer();
				_zenneTraCapturePort.Disconnect(false);
				return;
			}
			else if (e.EventType == CommandPortEventType.DATA_EXPORT_COMPLETED)
			{
				// Create a new capture object
				zenneTraCapture theiFmCapture = new zenneTraCapture();
				// A new zenneTraCapture is allocated for every frame. This handler takes nothing from
				// _CapturePool.
				int dataStreamReceivedSize = 0;
				UInt32 totalExposureTimeMicroSeconds = 0;
				// Stream 3D capture from ports is just read at this point
				// The method ParseFromStream() needs to be called to parse bytes acquired
				if (_zenneTraCapturePort.ReadData(_RawDataBuffer, ref dataStreamReceivedSize, ref totalExposureTimeMicroSeconds) == false)
				{
					return;
				}
				if (theiFmCapture.ParseFromStream(_SensorID, _RawDataReader, dataStreamReceivedSize, _zenneTraCapturePort.FrameNumber, totalExposureTimeMicroSeconds, _SensorParameters) == false)
				{
					return;
				}
				// Systems that outputs fixed pattern noise cannot compute the following data before subtracting the FPN correction data
				// Depending on your application, you may need to apply other data manipulation and/or adjustment functions (e.g. gamma correction)
				theiFmCapture.ComputeCorrectedStatistics();

				// Add the new capture from the IFMD sensor
				AddNewLiveCapture(theiFmCapture);

				// Request more data
				if (_zenneTraCapturePort.IsConnected == true)
				{
					_zenneTraCapturePort.StartReceiveExportedData();
				}
				return;
			}
		}

		/// <summary>
		/// Contains common Melexis sensor initialization methods associated to MelexisCommandPort and MelexisCapturePort class objects managing capture events and communications
		/// </summary>
		private void MelexisSensorInitializer()
		{
			// Nothing is configured or subscribed when there is no Melexis command port. The
			// capture port's handler is also attached only inside this check.
			if (_melexisCommandPort != null)
			{
				// Defaults are written to the command port before any handler is attached.
				_melexisCommandPort.ModulationFreq = 20;
				_melexisCommandPort.Integration_Time = 100;
				_melexisCommandPort.IlluminationPower = 50;
				_melexisCommandPort.FPS = 5;

				// Each call adds one subscription per port. Calling this again would make every
				// event be handled twice.
				_melexisCommandPort.Updated += OnMelexisCommandPortEvent;
				_melexisCapturePort.Updated += OnMelexisCapturePortEvent;
			}
		}

		/// <summary>
		/// Handles updates from the melexis sensor data port class object informing about events and data available to be read
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Object containing event information</param>
		private void OnMelexisCapturePortEvent(object sender, CommandPortEventArgs e)
		{
			if (e.EventType == CommandPortEventType.CONNECTED)
			{
				// Production sensors can broadcast data continously so there is no need to send
				// specific commands to set sensor configuration and to start data capture
				// Start socket receive operation given server address
				_melexisCapturePort.StartReceiveExportedData();
				// Start the timer to refresh display periodically
				// Make sure to run the following code at the main thread context
				StartRenderingTimer();
				Helpers.BeginInvoke(
					new Action(
						delegate
						{
							SetConnectionEstablishedState();
						}
					)
				);
				return;
			}

			if (e.EventType == CommandPortEventType.CONNECTION_FAILED)
			{
				StopRenderingTimer();
				// A failure on the capture port also disconnects the command port, so it is not
				// left open alone.
				_melexisCommandPort.Disconnect();
				return;
			}

			if (e.EventType == CommandPortEventType.DISCONNECTED)
			{
				StopRenderingTimer();
				_melexisCommandPort.Disconnect();
				_melexisCapturePort.Disconnect(false);
				return;
			}

			if (e.EventType == CommandPortEventType.DATA_EXPORT_COMPLETED)
			{
				// Create a new capture object
				MelexisCapture theMelexisCapture = new MelexisCapture();
				int dataStreamReceivedSize = 0;
				if (_melexisCapturePort.ReadData(_RawDataBuffer, ref dataStreamReceivedSize) == false)
				{
					return;
				}
				if (theMelexisCapture.ParseFromStream(_SensorID, _RawDataReader, dataStreamReceivedSize, _melexisCapturePort.FrameNumber, _SensorParameters) == false)
				{
					return;
				}
				if (_SensorCommandPort is MelexisCommandPort)
				{
					// IlluminationPower is copied after ParseFromStream, so this frame was parsed
					// with the earlier value. Convert.ToUInt32 throws OverflowException for a
					// negative value.
					_SensorParameters.IlluminationPowerControl = Convert.ToUInt32((_SensorCommandPort as MelexisCommandPort).IlluminationPower);
				}

				// Melexis devspec defines only amplitude values; we need to compute x and y
				ApplyPolarToCartesionTransform(theMelexisCapture, false);

				// Add the new capture from Melexis sensor
				AddNewLiveCapture(theMelexisCapture);
				return;
			}
		}

		/// <summary>
		/// Handles updates from the melexis sensor command port class object informing about events and data available to be read
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Object containing event information</param>
		private void OnMelexisCommandPortEvent(object sender, CommandPortEventArgs e)
		{
			// On the command port only failure and disconnection are handled, and both also close
			// the capture port. Other event types are ignored.
			if (e.EventType == CommandPortEventType.CONNECTION_FAILED)
			{
				// Stop rendering timer since no more capture data to display at this point
				StopRenderingTimer();
				_melexisCapturePort.Disconnect(false);
			}
			else if (e.EventType == CommandPortEventType.DISCONNECTED)
			{
				// Stop rendering timer since no more capture data to display at this point
				StopRenderingTimer();
				_melexisCommandPort.Disconnect();
				_melexisCapturePort.Disconnect(false);
			}
		}

		/// <summary>
		/// Ensures the input string into FPS edit box is a number.
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Information about the event</param>
		private void _FPSEditBox_Pasting(object sender, DataObjectPastingEventArgs e)
		{
			// A paste with no string content is always cancelled. String content is cancelled
			// unless TextIsNumeric accepts it.
			if (e.DataObject.GetDataPresent(typeof(string)))
			{
				string stringValue = (String)e.DataObject.GetData(typeof(String));
				if (!TextIsNumeric(stringValue))
				{
					e.CancelCommand();
				}
			}
			else
			{
				e.CancelCommand();
			}
		}

		/// <summary>
		/// Set FPS for Melexis once the umeric text box loses keyboard focus
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Information about the event</param>
		private void _FPSEditBox_LostFocus(object sender, RoutedEventArgs e)
		{
			int updatedFPS;
			// Text that does not parse as an int is ignored: no command is sent and the box keeps
			// its text.
			if (int.TryParse((sender as TextBox).Text.ToString(), out updatedFPS) == false)
			{
				return;
			}
			// Only a Melexis command port takes the new rate. For other sensors the parsed value
			// is discarded.
			if (_SensorCommandPort is MelexisCommandPort)
			{
				MelexisCommandPort theMelexisCommandPort = _SensorCommandPort as MelexisCommandPort;
				// At application initialization, the text box content changed to send the command; we need to filter out this case
				if (updatedFPS != theMelexisCommandPort.FPS)
				{
					theMelexisCommandPort.SetFPS(updatedFPS);
				}
			}
		}

		/// <summary>
		/// Contains common sensor initialization methods associated to SICK Visionary T sensor class object managing capture events and communications
		/// </summary>
		private void SickVisionaryTSensorInitializer()
		{
			_sickCapturePort.Updated += OnSickCapturePortEvent;
		}

		/// <summary>
		/// Handles updates from the SICK Visionary-T sensor class object informing about events and data available to be read
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Object containing event information</param>
		private void OnSickCapturePortEvent(object sender, CommandPortEventArgs e)
		{
			if (e.EventType == CommandPortEventType.CONNECTED)
			{
				// Production sensors can broadcast data continously so there is no need to send
				// specific commands to set sensor configuration and to start data capture
				// Start socket receive operation given server address
				_sickCapturePort.StartReceiveExportedData();
				// Start the timer to refresh display periodically
				// Make sure to run the following code at the main thread context
				StartRenderingTimer();
				Helpers.BeginInvoke(
					new Action(
						delegate
						{
							SetConnectionEstablishedState();
						}
					)
				);
			}
			else if (e.EventType == CommandPortEventType.CONNECTION_FAILED)
			{
				return;
			}
			else if (e.EventType == CommandPortEventType.DISCONNECTED)
			{
				StopRenderingTimer();
				_sickCapturePort.Disconnect(false);
				return;
			}
			else if (e.EventType == CommandPortEventType.DATA_EXPORT_COMPLETED)
			{
				// Create a new capture object
				SickCapture theSickCapture = new SickCapture();
				int dataStreamReceivedSize = 0;
				UInt32 totalExposureTimeMicroSeconds = 0;
				// Stream 3D capture from ports is just read at this point
				// The method ParseFromStream() needs to be called to parse bytes acquired
				if (_sickCapturePort.ReadData(_RawDataBuffer, ref dataStreamReceivedSize, ref totalExposureTimeMicroSeconds) == false)
				{
					return;
				}
				if (theSickCapture.ParseFromStream(_SensorID, _RawDataReader, dataStreamReceivedSize, _sickCapturePort.FrameNumber, totalExposureTimeMicroSeconds, _SensorParameters) == false)
				{
					return;
				}
				// If any special adjustments (correction, calibration, ...), need to be applied they should be done from here
				ApplyPolarToCartesionTransform(theSickCapture, true);
				// Statistics are computed after the transform, as in the TOFGuard handler.
				theSickCapture.ComputeCorrectedStatistics();

				// Add the new capture from the SICK sensor
				AddNewLiveCapture(theSickCapture);

				// Request more data
				if (_sickCapturePort.IsConnected == true)
				{
					_sickCapturePort.StartReceiveExportedData();
				}
				return;
			}
		}

		/// <summary>
		/// Contains common sensor initialization methods associated to TOFGuard sensor class object managing capture events and communications
		/// </summary>
		private void TOFGuardSensorInitializer()
		{
			_tofGuardCapturePort.Updated += OnTOFGuardCapturePortEvent;
		}

		/// <summary>
		/// Handles updates from the TOFGuard sensor class object informing about events and data available to be read
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Object containing event information</param>
		private void OnTOFGuardCapturePortEvent(object sender, CommandPortEventArgs e)
		{
			if (e.EventType == CommandPortEventType.CONNECTED)
			{
				// Production sensors can broadcast data continously so there is no need to send
				// specific commands to set sensor configuration and to start data capture
				// Start socket receive operation given server address
				_tofGuardCapturePort.StartReceiveExportedData();
				// Start the timer to refresh display periodically
				StartRenderingTimer();
				return;
			}
			else if (e.EventType == CommandPortEventType.CONNECTION_FAILED)
			{
				return;
			}
			else if (e.EventType == CommandPortEventType.DISCONNECTED)
			{
				StopRenderingTimer();
				_tofGuardCapturePort.Disconnect(false);
				return;
			}
			else if (e.EventType == CommandPortEventType.DATA_EXPORT_COMPLETED)
			{
				// Create a new capture object
				TOFGuardCapture theTOFGuardCapture = new TOFGuardCapture();
				int dataStreamReceivedSize = 0;
				// Stream 3D capture from ports is just read at this point
				// The method ParseFromStream() needs to be called to parse bytes acquired
				if (_tofGuardCapturePort.ReadData(_RawDataBuffer, ref dataStreamReceivedSize) == false)
				{
					return;
				}
				if (theTOFGuardCapture.ParseFromStream(_SensorID, _RawDataReader, dataStreamReceivedSize, _tofGuardCapturePort.FrameNumber, _SensorParameters) == false)
				{
					return;
				}
				// If any special adjustments (correction, calibration, ...), need to be applied they should be done from here
				ApplyPolarToCartesionTransform(theTOFGuardCapture, true);
				theTOFGuardCapture.ComputeCorrectedStatistics();

				// Add the new capture from the TOFGuard sensor
				AddNewLiveCapture(theTOFGuardCapture);

				// Request more data
				if (_tofGuardCapturePort.IsConnected == true)
				{
					_tofGuardCapturePort.StartReceiveExportedData();
				}
				return;
			}
		}
	}
}
