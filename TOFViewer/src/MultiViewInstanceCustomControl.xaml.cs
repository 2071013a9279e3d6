/*
 * A WPF user control that shows one time-of-flight sensor's live output in a multi-view layout.
 * SetSensor creates the TOFSensor and per-view display parameters, and InitiateConnection
 * configures the capture export, connects and starts a 10 ms DispatcherTimer. Each tick reads the
 * sensor's latest capture and skips it unless its frame number is newer than the one last handled.
 * For a new frame it pushes a selected scalar into a fixed-depth queue that drives the trend
 * graph, renders the amplitude or Z image, optionally auto-ranging it from a histogram, and shows
 * the time between frames against an expected period. The blue highlight on the selector borders
 * is also the state that decides which image is rendered, and the property setters that touch
 * _Sensor need SetSensor to have run first.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Net;
using System.Collections.Generic;

using TOF3DLibrary;

namespace TOFViewer
{
	/// <summary>
	/// Interaction logic for MultiViewInstanceCustomControl.xaml
	/// </summary>
	public partial class MultiViewInstanceCustomControl : UserControl
	{
		/// <summary>
		/// Kept as passed to SetSensor; rendering, flips and auto-ranging all work on
		/// _InstanceDisplayParameters, which is built from it.
		/// </summary>
		TOF3DLibrary.DisplayParameters  _SharedDisplayParameters;
		TOF3DLibrary.DisplayParameters  _InstanceDisplayParameters;
		DispatcherTimer                 _UpdateTimer = new DispatcherTimer();
		/// <summary>
		/// Stays -1 until the first new frame, and any value of zero or less makes the delta
		/// display show "XXXX".
		/// </summary>
		long                            _PreviousTimeStampMsec = -1;
		SensorDescriptor                _Descriptor;
		TOFSensor                       _Sensor;
		DisplayImage                    _DisplayImage;
		/// <summary>
		/// Highest frame number already handled; captures whose number is not greater are ignored
		/// by the tick.
		/// </summary>
		int                             _DisplayedFrameNumber;
		
		ImageSourceType                 _ImageSource;
		bool                            _IsHorizontalFlipped;
		bool                            _IsVerticalFlipped;
		/// <summary>
		/// Delta times more than 3 ms away from this value are shown orange.
		/// </summary>
		int                             _ExpectedPeriodMsec;
		/// <summary>
		/// Added to every measured frame delta before it is shown or compared.
		/// </summary>
		int                             _PeriodErrorMsec;
		/// <summary>
		/// 0 plots the bin fill percent, 1 plots peak height as a percentage of BinFillInputParam6,
		/// and any other value falls back to fill percent; SendRawCommand changes it.
		/// </summary>
		int                             _SourceValueIndex;

		/// <summary>
		/// False makes the next new frame rebuild the chart and the live value band from that
		/// frame's sample.
		/// </summary>
		bool                            _PlotConfigured;
		/// <summary>
		/// Band of roughly 5% either side of the first sample after a reconfiguration; later
		/// samples outside it turn the live value orange.
		/// </summary>
		int                             _LiveValueLowerLimit;
		int                             _LiveValueUpperLimit;

		TOF3DLibrary.TOFHistogram       amplitudeHistogram = new TOF3DLibrary.TOFHistogram();
		TOF3DLibrary.TOFHistogram       zHistogram = new TOF3DLibrary.TOFHistogram();

		/// <summary>
		/// Histograms the filtered amplitudes, takes threshold limits from it and writes them into
		/// the instance amplitude limits with a buffer of 50; returns false only when there is no
		/// capture.
		/// </summary>
		private bool AutoRangeAmplitudes(TOF3DLibrary.TOFCapture capture, TOF3DLibrary.TOFHistogram histogram, bool forceValues)
		{
			const int ControlBuffer = (25 * 2);
			int minimumLimit = 0;
			int maximumLimit = 0;

			if (capture == null)
				return false;

			histogram.ComputeHistogram(102,"Amplitude","",10,3000,10,capture.FilteredAmplitudes,capture.FilteredAmplitudes.Length);
			histogram.ComputeThresholdLimits(3.0,out minimumLimit,out maximumLimit);


			// Trims limits ending in 1 down to a multiple of ten, e.g. 2011 becomes 2010 and 11
			// becomes 10; values of 10 or less are left alone.
			if (minimumLimit > 10 && (minimumLimit % 10) == 1)
				minimumLimit--;

			if (maximumLimit > 10 && (maximumLimit % 10) == 1)
				maximumLimit--;

			// we are going to force the range ourselves
			_InstanceDisplayParameters.AmplitudeLimits.SetLimits(minimumLimit, maximumLimit, ControlBuffer, forceValues);

			return true;
		}

		/// <summary>
		/// Histograms the filtered Z values, lets AutoLimitsGenerator write ZMMLimits minimum and
		/// maximum by reference, then calls SetLimits on the same limits with the histogram
		/// thresholds and a standoff of 50; returns false only when there is no capture.
		/// </summary>
		private bool AutoRangeZs(TOF3DLibrary.TOFCapture capture, TOF3DLibrary.TOFHistogram histogram, bool forceValues)
		{
			// Minimum standoff of 25, and the maximum is double that, 50.
			int ControlMinimumStandoff = 25;
			int ControlMaximumStandoff = (ControlMinimumStandoff * 2);

			int minimumLimit = 0;
			int maximumLimit = 0;

			if (capture == null)
				return false;

			histogram.ComputeHistogram(112, "Cartesian Z", "mm", 50, 3500, 25, capture.FilteredZsMM, capture.FilteredZsMM.Length);
			histogram.ComputeThresholdLimits(2.5, out minimumLimit, out maximumLimit);

			TOF3DLibrary.AutoLimitsGenerator.GenerateLimits(minimumLimit, maximumLimit, histogram.MinimumValue, histogram.MaximumValue,
				                                            ControlMinimumStandoff, ControlMaximumStandoff,
															ref _InstanceDisplayParameters.ZMMLimits.Minimum, ref _InstanceDisplayParameters.ZMMLimits.Maximum); 
				

			// we are going to force the range ourselves
			_InstanceDisplayParameters.ZMMLimits.SetLimits(minimumLimit, maximumLimit, ControlMaximumStandoff, forceValues);

			return true;
		}

		/// <summary>
		/// Trend samples for the graph; each new frame enqueues one and then trims from the oldest
		/// end back to _MaximumValueQueueDepth.
		/// </summary>
		Queue<double>           _PrimaryValueQueue = new Queue<double>();

		/// <summary>
		/// Also passed to the chart as its sample count and axis label.
		/// </summary>
		int                     _MaximumValueQueueDepth = 120;

		/// <summary>
		/// When true, every rendered frame re-derives its display limits from a fresh histogram.
		/// </summary>
		bool                    _IsAutoRendering = true;

		bool  _IsImageCaptureEnabled = true;

		/// <summary>
		/// The timer is only configured here; it starts in InitiateConnection. The initial red
		/// indicator and blue auto-render highlight match the starting field values.
		/// </summary>
		public MultiViewInstanceCustomControl()
		{
			this.InitializeComponent();

			// config our update timer at 10 msec

			this._UpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            this._UpdateTimer.Tick += new EventHandler(this.OnUpdateTimerTick);

			this._ActivityEllipse.Fill = System.Windows.Media.Brushes.Red;
			this._AutoRenderingBorder.Background = System.Windows.Media.Brushes.Blue;

		}

		/// <summary>
		/// Toggles through the property so the highlight follows the state.
		/// </summary>
		void OnAutoRenderingMouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.IsAutoRendering = !this.IsAutoRendering;
		}
		/// <summary>
		/// Goes through the property, which also forwards the state to the sensor.
		/// </summary>
		void OnPauseImageMouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.IsImageCaptureEnabled = false;
		}
		public void OnPlayImageMouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.IsImageCaptureEnabled = true;
		}
		/// <summary>
		/// Goes through ImageSource, which also changes the payload the sensor exports.
		/// </summary>
		public void OnDisplayAmplitudeImageMouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.ImageSource = ImageSourceType.CORRECTED_AMPLITUDE;
		}
		void OnDisplayZImageMouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.ImageSource = ImageSourceType.CORRECTED_Zmm;
		}
		void OnHorizontalFlipMouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.IsHorizontalFlipped = !this.IsHorizontalFlipped;
		}
		void OnVerticalFlipMouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.IsVerticalFlipped = !this.IsVerticalFlipped;
		}


		/// <summary>
		/// Stops the timer while it works and restarts it at the end, so the next 10 ms interval
		/// counts from when this tick finishes.
		/// </summary>
		private void OnUpdateTimerTick(object sender, EventArgs e)
		{
			TOF3DLibrary.TOFCapture capture = null;

			// Stays light green when no new frame arrived and becomes yellow once one is
			// processed.
			SolidColorBrush userActivityIndicator = System.Windows.Media.Brushes.LightGreen;
			Int16 sourceValue = 0;


			{
				this._UpdateTimer.Stop();

				capture = this._Sensor.LatestCapture;

				if (capture != null)
				{
					if (capture.FrameNumber > this._DisplayedFrameNumber)
					{

						switch (this._SourceValueIndex)
						{
							case 0:
								sourceValue = capture.SensorParameters.BinFillResultFillPercent;
								break;
							// Example: peak height 450 with BinFillInputParam6 400 gives 450 * 100
							// / 400 = 112.5, which Convert.ToInt16 rounds to even, 112; a divisor
							// of 100 or less gives 0.
							case 1:
								if (capture.SensorParameters.BinFillInputParam6 > 100)
									sourceValue = Convert.ToInt16((capture.SensorParameters.BinFillResultPeakHeight * 100.0) / capture.SensorParameters.BinFillInputParam6);
								else
									sourceValue = 0;
								break;
							default:
								sourceValue = capture.SensorParameters.BinFillResultFillPercent;
								break;
						}


						// The first sample after a reset or source change fixes the legend, chart
						// scale and live value band.
						if (this._PlotConfigured == false)
						{
							string legendName = "";

							this.ResetValues();

							switch (this._SourceValueIndex)
							{
								case 0:
									legendName = "Fill";
									break;
								case 1:
									legendName = "Peak";
									break;
								default:
									legendName = "Fill";
									break;
							}


							// Example: sample 40 gives 38 and 42; sample 0 gives 0 and 0, which
							// the next check widens to -1 and 1; sample 112 gives 106 and 118, the
							// upper clamps to 100, then 99 and 101.
							this._LiveValueLowerLimit = Convert.ToInt32(sourceValue * 0.95);
							this._LiveValueUpperLimit = Convert.ToInt32(sourceValue * 1.05);

							if (this._LiveValueLowerLimit < 0)
								this._LiveValueLowerLimit = 0;
							if (this._LiveValueUpperLimit > 100)
								this._LiveValueUpperLimit = 100;

							if (this._LiveValueLowerLimit >= this._LiveValueUpperLimit)
							{
								this._LiveValueLowerLimit = this._LiveValueUpperLimit - 1;
								this._LiveValueUpperLimit = this._LiveValueUpperLimit + 1;
							}

							// The chart's upper value is the band's upper limit and its width is
							// the queue depth.
							this._MultiViewTrendGraph.ConfigureChart(legendName,
						  															"Samples",
						  															"Counts",
						  															this._MaximumValueQueueDepth.ToString(), this._LiveValueUpperLimit,
						  															this._MaximumValueQueueDepth,
						  															false);

							this._LiveValueTitleTextBlock.Text = legendName;

							this._PlotConfigured = true;
						}

						// Enqueued before the trim below, so the queue ends each frame at no more
						// than the depth.
						this._PrimaryValueQueue.Enqueue(sourceValue);

						this._LiveValueTextBlock.Text = sourceValue.ToString();

						// Orange outside the band, light green inside; the brush is only assigned
						// when it differs.
						if (sourceValue < this._LiveValueLowerLimit || sourceValue > this._LiveValueUpperLimit)
						{
							if (this._LiveValueTextBlock.Background == System.Windows.Media.Brushes.Orange)
								;
							else
								this._LiveValueTextBlock.Background = System.Windows.Media.Brushes.Orange;
						}
						else
						{
							if (this._LiveValueTextBlock.Background == System.Windows.Media.Brushes.LightGreen)
								;
							else
								this._LiveValueTextBlock.Background = System.Windows.Media.Brushes.LightGreen;
						}


						while (this._PrimaryValueQueue.Count > this._MaximumValueQueueDepth)
							this._PrimaryValueQueue.Dequeue();


						userActivityIndicator = System.Windows.Media.Brushes.Yellow;
						this._DisplayedFrameNumber = capture.FrameNumber;

						//   if we don't have a display image, or the size of the incoming data has
						// changed, we need to create a display image with the correct dimensions

						if (this._DisplayImage != null)
						{
							// A new display image is created when the capture's dimensions differ
							// from the current one.
							if (this._DisplayImage.Width != capture.ImageWidth || this._DisplayImage.Height != capture.ImageHeight)
								this._DisplayImage = null;
						}

						if (this._DisplayImage == null)
							this._DisplayImage = new DisplayImage(capture.ImageWidth, capture.ImageHeight, 0, 0);


						//   we need to ensure that the data packages are available within the queue
						// in order to process either the amplitude or the distance image

						if (this._DisplayAmplitudeImageBorder.Background != null && capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_AMPLITUDES))
						{
							if (this._IsAutoRendering)
							{
								// Forces limits from this frame's histogram before rendering.
								this.AutoRangeAmplitudes(capture, this.amplitudeHistogram, true);
							}

							this._DisplayImage.RenderAmplitudeImage(capture, this._InstanceDisplayParameters, true, false, true);
							this._SensorImage.Source = this._DisplayImage.DisplayBitmap;
						}
						else if (this._DisplayZImageBorder.Background != null && capture.HasDataPackage(TOFCapture.DATA_SET_CORRECTED_Zs))
						{
							if (this._IsAutoRendering)
							{
								this.AutoRangeZs(capture, this.amplitudeHistogram, true);
							}

							this._DisplayImage.RenderDistanceImage(capture, this._InstanceDisplayParameters, true, true, false, true);
							this._SensorImage.Source = this._DisplayImage.DisplayBitmap;
						}
						else
							this._SensorImage.Source = null;

						if (this._PlotConfigured)
							this._MultiViewTrendGraph.UpdateEntries(this._PrimaryValueQueue);


						// Switches from the dark blue set in SetSensor once frames are arriving.
						if (this._ParentBorder.BorderBrush != System.Windows.Media.Brushes.LightBlue)
							this._ParentBorder.BorderBrush = System.Windows.Media.Brushes.LightBlue;

						//   update our time display.  if the difference exceeds 4 digits,
						// we display a text value instead

						if (this._PreviousTimeStampMsec <= 0)
						{
							this._DeltaTimeTextBlock.Text = "XXXX";
						}
						else
						{
							// Example: uptime 1000 then 1040 with period error 0 gives 40; with an
							// expected period of 33 the gap is 7, above 3, so it turns orange.
							long deltaTime = capture.SensorParameters.UpTimeMsec - this._PreviousTimeStampMsec;

							// apply the period error to this time, as it contains the last
							// readback that we were able to determine the period error from

							deltaTime = deltaTime + this._PeriodErrorMsec;

							// Keeps the text to four digits by showing a capped label.
							if (deltaTime > 9999)
							{
								this._DeltaTimeTextBlock.Text = "9999+";

								if (this._DeltaTimeTextBlock.Background != System.Windows.Media.Brushes.Blue)
									this._DeltaTimeTextBlock.Background = System.Windows.Media.Brushes.LightBlue;
							}
							else if (deltaTime < -9999)
							{
								this._DeltaTimeTextBlock.Text = "-9999";

								if (this._DeltaTimeTextBlock.Background != System.Windows.Media.Brushes.DarkBlue)
									this._DeltaTimeTextBlock.Background = System.Windows.Media.Brushes.LightBlue;
							}
							else
							{
								this._DeltaTimeTextBlock.Text = deltaTime.ToString();

								if (System.Math.Abs(this._ExpectedPeriodMsec - deltaTime) > 3)
								{
									if (this._DeltaTimeTextBlock.Background != System.Windows.Media.Brushes.Orange)
										this._DeltaTimeTextBlock.Background = System.Windows.Media.Brushes.Orange;
								}
								else
								{
									if (this._DeltaTimeTextBlock.Background != System.Windows.Media.Brushes.LightGreen)
										this._DeltaTimeTextBlock.Background = System.Windows.Media.Brushes.LightGreen;
								}
							}
						}

						// Stored for every new frame so the next delta is measured from this one.
						this._PreviousTimeStampMsec = capture.SensorParameters.UpTimeMsec;
					}
				}

				if (this._ActivityEllipse.Fill != userActivityIndicator)
					this._ActivityEllipse.Fill = userActivityIndicator;


			}
			{
				// Restarted even when no capture was available, so polling continues.
				this._UpdateTimer.Start();
			}
		}

		/// <summary>
		/// Creates the sensor from the descriptor's IP address without connecting and always
		/// returns true; it must run before InitiateConnection and the setters that touch _Sensor.
		/// </summary>
		public bool SetSensor(SensorDescriptor descriptor, TOF3DLibrary.DisplayParameters displayParameters)
		{
			this._SharedDisplayParameters = displayParameters;
			this._InstanceDisplayParameters = new TOF3DLibrary.DisplayParameters(displayParameters);

			this._Descriptor = descriptor;
			this._Sensor = new TOF3DLibrary.TOFSensor(descriptor.IPAddress);

			this._SensorIDTextBlock.Text = descriptor.IPAddress;

			this._ParentBorder.BorderBrush = System.Windows.Media.Brushes.DarkBlue;

			return (true);
		}

		/// <summary>
		/// Fills the queue with zeros so the graph starts at full width, and clears _PlotConfigured
		/// so the next frame rebuilds the chart.
		/// </summary>
		public void ResetValues()
		{
			this._DeltaTimeTextBlock.Text = "XXXX";

			this._PrimaryValueQueue.Clear();

			for (int index = 0; index < this._MaximumValueQueueDepth; index++)
				this._PrimaryValueQueue.Enqueue(0);

			this._PlotConfigured = false;
		}

		/// <summary>
		/// Returns false without a sensor and true if already connected, without restarting the
		/// timer; an unparsable address throws inside the try and returns false.
		/// </summary>
		public bool InitiateConnection()
		{
			if (this._Sensor == null)
				return(false);

			if (this._Sensor.IsConnected)
				return(true);

			try
			{
				IPAddress sensorIPAddress = IPAddress.Parse(this._Descriptor.IPAddress);

				// Sets the amplitude highlight directly, so ticks render amplitude until
				// ImageSource changes it.
				this._DisplayAmplitudeImageBorder.Background = System.Windows.Media.Brushes.Blue;
				this._DisplayZImageBorder.Background = null;

				// Zeros are added to whatever the queue holds; the tick trims the excess on the
				// next frame.
				for (int index = 0; index < this._MaximumValueQueueDepth; index++)
					this._PrimaryValueQueue.Enqueue(0);

				// while we are going to utilize filtered data for auto-ranging, we
				// are going to change our mode to the more leanient "continuous" capture
				// input.  this will offer a better tradeoff in terms of reliability, since
				// there is enough data for a 'successful' filter decision to be made on
				// even mildly narrow performance envelopes

				this._Sensor.CapturePortExportMode = BannerCapturePortCommand.VALUE_EXPORT_MODE_CONTINUOUS;
				// Payload and list settings are applied before BeginConnection, and the timer
				// starts only after it.
				this._Sensor.CapturePortPayloadType = BannerCapturePortCommand.PAYLOADS_CORRECTED_A;
				this._Sensor.CapturePortListMaximumEntries = 3;

				this._Sensor.BeginConnection(sensorIPAddress);
				this._UpdateTimer.Start();

				return (true);
			}
			catch (Exception)
			{
				return (false);
			}
		}

		/// <summary>
		/// Returns false only when no sensor has been set.
		/// </summary>
		public bool TerminateConnection()
		{
			if (this._Sensor == null)
				return (false);

			this._Sensor.EndConnection();
			return (true);
		}

		/// <summary>
		/// Returns false unless the sensor and its command port are both connected.
		/// </summary>
		public bool FlushAllRXBuffers()
		{
			if (this._Sensor == null)
				return (false);
			if (this._Sensor.IsConnected == false)
				return (false);
			if (this._Sensor.CommandPort.IsConnected == false)
				return (false);

			return (this._Sensor.CommandPort.FlushRXBuffers());
		}

		/// <summary>
		/// Same connection guards as the flush; a changed source index is stored and forces the
		/// chart rebuild only when those guards pass.
		/// </summary>
		public bool SendRawCommand(string commandText, bool waitForACK, int sourceValueIndex)
		{
			if (this._Sensor == null)
				return(false);

			if (this._Sensor.IsConnected == false)
				return(false);

			if (this._Sensor.CommandPort.IsConnected == false)
				return(false);

			if (sourceValueIndex != this._SourceValueIndex)
			{
				this._SourceValueIndex = sourceValueIndex;

				this._PlotConfigured = false;
			}

			if (waitForACK)
			{
				// With acknowledgement the text goes through the command executor; otherwise it is
				// sent raw with CRLF appended.
				return(this._Sensor.CommandPort.ExeuteCommand(waitForACK, commandText, null));
			}
			else
			{
				return (this._Sensor.CommandPort.SendRawPortText(commandText + "\r\n"));
			}
		}

		public int ExpectedPeriodMsec
		{
			get {return this._ExpectedPeriodMsec;}
			set {this._ExpectedPeriodMsec = value;}
		}

		/// <summary>
		/// Write-only; the tick adds it to every frame delta.
		/// </summary>
		public int PeriodErrorMsec
		{
			set {this._PeriodErrorMsec = value;}
		}

		public bool IsAutoRendering
		{
			get
			{
				return (this._IsAutoRendering);
			}
			set
			{
				this._IsAutoRendering = value;

				if (this._IsAutoRendering)
					this._AutoRenderingBorder.Background = System.Windows.Media.Brushes.Blue;
				else
					this._AutoRenderingBorder.Background = null;
			}

		}

		/// <summary>
		/// The setter dereferences _Sensor, so SetSensor must have run.
		/// </summary>
		public bool IsImageCaptureEnabled
		{
			get
			{
				return (this._IsImageCaptureEnabled);
			}
			set
			{
				this._IsImageCaptureEnabled = value;

				if (this._IsImageCaptureEnabled)
				{
					this._PauseImageBorder.Background = null;
					this._PlayImageBorder.Background = System.Windows.Media.Brushes.Blue;

					this._Sensor.IsImageCaptureEnabled = true;
				}
				else
				{
					this._PlayImageBorder.Background = null;
					this._PauseImageBorder.Background = System.Windows.Media.Brushes.Blue;

					this._Sensor.IsImageCaptureEnabled = false;
				}
			}

		}

		/// <summary>
		/// Only the two corrected types change highlight and payload; any other value is just
		/// stored.
		/// </summary>
		public ImageSourceType ImageSource
		{
			get
			{
				return(this._ImageSource);
			}
			set
			{
				this._ImageSource = value;

				//   ensure that the underlying sensor is commanded to export
				// the appropriate payload

				if (this._ImageSource == ImageSourceType.CORRECTED_AMPLITUDE)
				{
					this._DisplayZImageBorder.Background = null;
					this._DisplayAmplitudeImageBorder.Background = System.Windows.Media.Brushes.Blue;
					this._Sensor.CapturePortPayloadType = BannerCapturePortCommand.PAYLOADS_CORRECTED_A;
				}
				else if (this._ImageSource == ImageSourceType.CORRECTED_Zmm)
				{
					this._DisplayAmplitudeImageBorder.Background = null;
					this._DisplayZImageBorder.Background = System.Windows.Media.Brushes.Blue;
					this._Sensor.CapturePortPayloadType = BannerCapturePortCommand.PAYLOADS_CORRECTED_Z;
				}

			}
		}

		/// <summary>
		/// Writes into the instance parameters, so the flip shows on the next rendered frame.
		/// </summary>
		public bool IsHorizontalFlipped
		{
			get
			{
				return (this._IsHorizontalFlipped);
			}
			set
			{
				this._IsHorizontalFlipped = value;

				this._InstanceDisplayParameters.HorizontalFlip = this._IsHorizontalFlipped;

				if (this._InstanceDisplayParameters.HorizontalFlip)
					this._HorizontalFlipGrid.Background = System.Windows.Media.Brushes.Blue;
				else
					this._HorizontalFlipGrid.Background = null;

			}

		}

		public bool IsVerticalFlipped
		{
			get
			{
				return (this._IsVerticalFlipped);
			}
			set
			{
				this._IsVerticalFlipped = value;

				this._InstanceDisplayParameters.VerticalFlip = this._IsVerticalFlipped;


				if (this._InstanceDisplayParameters.VerticalFlip)
					this._VerticalFlipGrid.Background = System.Windows.Media.Brushes.Blue;
				else
					this._VerticalFlipGrid.Background = null;


			}

		}
	}
}
