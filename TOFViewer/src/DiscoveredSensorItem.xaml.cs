/*
 * Displays one discovered sensor as a selectable list item whose icon colour and status text show
 * whether it is connected or answered a ping. The constructor stores the descriptor, pings its IP
 * address once if the address parses, and then draws both the connectivity and the selection
 * state. After that, only the IsSelected and IsConnected setters change what is shown, because the
 * ping result is fixed at construction. The address and name properties read straight from the
 * descriptor.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TOF3DLibrary;


namespace TOFViewer
{
	public partial class DiscoveredSensorItem : UserControl
	{
		private static SolidColorBrush INVALID_SUBNET_BRUSH = new SolidColorBrush( Color.FromArgb( 255, 232, 176, 96 ) );
		private static SolidColorBrush VALID_SUBNET_BRUSH = new SolidColorBrush( Color.FromArgb( 255, 128, 160, 255 ) );
		private static SolidColorBrush CONNECTED_BRUSH = new SolidColorBrush( Color.FromArgb( 255, 0, 255, 0 ) );

		/// <summary>
		/// Freezing makes the shared static brushes read-only, so every instance can reuse them,
		/// including across threads.
		/// </summary>
		static DiscoveredSensorItem()
		{
			INVALID_SUBNET_BRUSH.Freeze();
			VALID_SUBNET_BRUSH.Freeze();
			CONNECTED_BRUSH.Freeze();
		}

		private Ping _Pinger = new Ping();
		private bool _IsConnected = false;
		private bool _IsSelected = false;
		private bool _IsPingable = false;
		private bool _IsReachable = false;

		private SensorDescriptor _Descriptor;


		public DiscoveredSensorItem( SensorDescriptor descriptor )
		{
			InitializeComponent();

			_Descriptor = descriptor;

			// An address that does not parse skips the ping, which leaves the item shown as not
			// reachable.
			if( ValidateIPAddress( _Descriptor.IPAddress ) )
			{
				PingSensor();
			}

			ShowConnectivityState();
			ShowSelectedState();
		}

		//
		//	PUBLIC INTERFACE
		//
		public void UpdateInfo( SensorDescriptor descriptor )
		{
		}

		//
		//	PROPERTIES
		//
		public SensorDescriptor Descriptor
		{
			get { return _Descriptor; }
		}
		

		public string IPAddress
		{
			get { return _Descriptor.IPAddress; }
		}

		public string SubnetMask
		{
			get { return _Descriptor.SubNetMask; }
		}

		public string GatewayAddress
		{
			get { return _Descriptor.GatewayAddress; }
		}

		public string MACAddress
		{
			get { return _Descriptor.MACAddress; }
		}

		public string SensorName
		{
			// Falls back from Name to SerialNumber to a placeholder. For example, an empty name
			// with serial "A1" shows "A1". Both strings must be non-null.
			get { return _Descriptor.Name.Length > 0 ? _Descriptor.Name : (_Descriptor.SerialNumber.Length > 0 ? _Descriptor.SerialNumber : "(??????)"); }
		}

		public bool IsReachable
		{
			get { return _IsReachable; }
		}

		public bool IsPingable
		{
			get { return _IsPingable; }
		}


		public bool IsSelected
		{
			get { return _IsSelected; }
			set
			{
				// Redraws only when the value changes, so setting the same value again does
				// nothing.
				if( value != _IsSelected )
				{
					_IsSelected = value;
					ShowSelectedState();
				}
			}
		}

		public bool IsConnected
		{
			get { return _IsConnected; }
			set
			{
				if( value != _IsConnected )
				{
					_IsConnected = value;
					ShowConnectivityState();
				}
			}
		}

		//
		//	METHODS
		//
		private void PingSensor()
		{
			// A PingException is swallowed, leaving both flags false, so the item shows as not
			// reachable.
			try
			{
				// This call blocks the calling thread for up to 3000 ms when the sensor does not
				// answer.
				PingReply reply = _Pinger.Send( _Descriptor.IPAddress, 3000 );
				_IsPingable = reply.Status == IPStatus.Success;
				_IsReachable = _IsPingable;
			}
			catch( PingException )
			{
			}
		}

		private void ShowSelectedState()
		{
			if( _IsSelected )
			{
				_IconBorder.BorderBrush = new SolidColorBrush( Colors.Black );
				_SensorNameTextBlock.FontWeight = System.Windows.FontWeights.Heavy;
				_IPAddressTextBlock.FontWeight = System.Windows.FontWeights.Heavy;
			}
			else
			{
				_IconBorder.BorderBrush = new SolidColorBrush( Colors.Transparent );
				_SensorNameTextBlock.FontWeight = System.Windows.FontWeights.Regular;
				_IPAddressTextBlock.FontWeight = System.Windows.FontWeights.Regular;
			}
		}

		private void ShowConnectivityState()
		{
			// Connected takes precedence over the ping result, so a connected sensor shows green
			// even if its ping failed.
			if( _IsConnected )
			{
				_IconBorder.Background = CONNECTED_BRUSH;
				_IsReachableTextBlock.Text = "Connected";
			}
			else
			{
				if( _IsPingable )
				{
					_IconBorder.Background = VALID_SUBNET_BRUSH;
					_IsReachableTextBlock.Text = "Ready";
				}
				else
				{
					_IconBorder.Background = INVALID_SUBNET_BRUSH;
					_IsReachableTextBlock.Text = "Not" + Environment.NewLine + "Reachable";
				}
			}
		}

		//
		//	STATIC METHODS
		//
		public static bool ValidateIPAddress( string ipAddress )
		{
			System.Net.IPAddress throwaway;
			// Returns false for null or any text that TryParse rejects, and the parsed address is
			// discarded.
			return System.Net.IPAddress.TryParse( ipAddress, out throwaway );
		}
	}
}
