// DR_CLASSIFICATION : UNCLASSIFIED

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TOFViewer
{
	/// <summary>
	/// Interaction logic for VerticalMeterUserControl.xaml
	/// </summary>
	public partial class VerticalMeterUserControl : UserControl
	{
		#region static fields

		public static readonly SolidColorBrush BLACK_METER_COLOR_BRUSH;
		public static readonly SolidColorBrush NORMAL_METER_COLOR_BRUSH;
		public static readonly SolidColorBrush WARNING_METER_COLOR_BRUSH;

		#endregion
		
		#region static constructors

		/// <summary>
		/// Brushes are frozen so all meters can share them; the reference comparisons in
		/// UpdateMeterRectangle rely on these exact instances.
		/// </summary>
		static VerticalMeterUserControl()
		{
			// Black
			BLACK_METER_COLOR_BRUSH = new SolidColorBrush( Colors.Black );
			BLACK_METER_COLOR_BRUSH.Freeze();
			// Yellow
			NORMAL_METER_COLOR_BRUSH = new SolidColorBrush( Color.FromArgb( 255, 255, 215, 1 ) );
			NORMAL_METER_COLOR_BRUSH.Freeze();
			// Red
			WARNING_METER_COLOR_BRUSH = new SolidColorBrush( Colors.Red );
			WARNING_METER_COLOR_BRUSH.Freeze();
		}
		
		#endregion

		#region private fields

		double _MinimumValue;
		double _MaximumValue;
		double _AlertValue;
		double _Value;

		#endregion

		#region public constructors
		
		public VerticalMeterUserControl()
		{
			InitializeComponent();
		}

		#endregion

		#region public methods

		public void ResetMeter()
		{
			_MinimumValue = 0;
			_MaximumValue = 0;
			_Value = 0;

			_ValueTextBlock.Text = "####";
			_ValueRectangle.Height = 0;
			// A fixed 0..100 range is used because the range was just cleared to 0..0, which would
			// divide zero by zero; value 0 then clamps the bar to its 2-pixel minimum.
			UpdateMeterRectangle( 0, 100, 0 );
			_AlertRectangle.Visibility = Visibility.Hidden;
		}

		public void InitializeCaptions( string title, string units )
		{
			_TitleTextBlock.Text = title;
			_UnitsTextBlock.Text = "(" + units + ")";
		}

		public void InitializeMeter( double minimumValue, double maximumValue, double alertValue )
		{
			// Resetting first clears the old bar and alert line before the new limits take effect.
			ResetMeter();

			_MinimumValue = minimumValue;
			_MaximumValue = maximumValue;
			_AlertValue = alertValue;

			// If alert value is set above the minimum
			if ( alertValue > minimumValue )
			{
				// Update visual indicator (horizontal bar) of the alert
				UpdateMeterAlertValue( _MinimumValue, _MaximumValue, _AlertValue );
				_AlertRectangle.Visibility = Visibility.Visible;
			}
			else
				_AlertRectangle.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// The text shows the value as given, even outside the range; only the bar is clamped.
		/// </summary>
		public void SetMeterValue( int value )
		{
			_Value = value;

			UpdateMeterRectangle( _MinimumValue, _MaximumValue, _Value );
			_ValueTextBlock.Text = value.ToString();
		}

		#endregion

		#region private methods

		/// <summary>
		/// Updates the meter's visual cue (horizontal warning line rectangle) to the warning level
		/// </summary>
		/// <param name="minimum"></param>
		/// <param name="maximum"></param>
		/// <param name="alertValue"></param>
		private void UpdateMeterAlertValue( double minimum, double maximum, double alertValue )
		{
			// Ignore invalid alert values
			if ( _AlertValue <= minimum )
				return;

			// Positions come from ActualHeight at call time, so they are not recomputed when the
			// control is resized, and are 0 before the first layout pass.
			double maxMeter = _BorderRectangle.ActualHeight;
			double newMeter = 0;

			// Find the meter position that represents the percentage of the alert
			newMeter = (( alertValue - minimum ) / ( maximum - minimum )) * maxMeter;

			// If the new meter position is somehow less than 0, change to 0
			if ( newMeter <= 0 )
				newMeter = 0;
			// If the new meter position is too close to the top, change to max meter - 6
			else if ( newMeter + 6 >= maxMeter )
				newMeter = maxMeter - 6;

			_AlertRectangle.Margin = new Thickness( 0, 0, 0, newMeter );
		}

		/// <summary>
		/// Updates the meter's visual cue (vertical meter bar filling up the border box indicator) for the new reading value
		/// </summary>
		/// <param name="minimum"></param>
		/// <param name="maximum"></param>
		/// <param name="value"></param>
		private void UpdateMeterRectangle(              double minimum, double maximum, double value )
		{
			double maxMeter = _BorderRectangle.ActualHeight;
			double newMeter = 0;

			// Find the meter position that represents the new reading value percentage
			newMeter = (( value - minimum ) / ( maximum - minimum )) * maxMeter;

			// If the new meter position is somehow less than 2 (the meter would no longer be visible), change to 2
			if ( newMeter < 2 )
				newMeter = 2;
			// If the new meter position is too close to the top, change to max meter - 5
			else if ( newMeter >= maxMeter - 5 )
				newMeter = maxMeter - 5;

			_ValueRectangle.Height = newMeter;

			// If alert was initialized
			if ( _AlertValue > minimum )
			{
				// If value is above warning level and new readings are being measured but the alert was not triggered yet
				if ( value > _AlertValue && _ValueRectangle.Fill != WARNING_METER_COLOR_BRUSH )
				{
					_ValueRectangle.Fill = WARNING_METER_COLOR_BRUSH;
					_AlertRectangle.Fill = BLACK_METER_COLOR_BRUSH;
				}
				// If value is below warning level and new readings are being measured but the alert was triggered
				else if ( value <= _AlertValue && _ValueRectangle.Fill != NORMAL_METER_COLOR_BRUSH )
				{
					_ValueRectangle.Fill = NORMAL_METER_COLOR_BRUSH;
					_AlertRectangle.Fill = BLACK_METER_COLOR_BRUSH;
				}
			}
			// Alert was not initialized, so the meter bar needs to be painted back to the normal color
			else if ( _ValueRectangle.Fill != NORMAL_METER_COLOR_BRUSH )
				_ValueRectangle.Fill = NORMAL_METER_COLOR_BRUSH;
		}

		#endregion
	}
}
