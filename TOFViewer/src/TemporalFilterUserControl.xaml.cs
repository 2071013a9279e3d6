/*
 * Lets the user switch a temporal filter on or off with a checkbox and pick its depth with a
 * slider. Changes are reported through PropertyChanged as "FilterEnabled" or "FilterDepth". The
 * public setters write to the checkbox and slider. When the control values change, WPF raises
 * their events, and the handlers below update the fields and raise the notifications. The depth
 * slider is enabled only while the filter is off.
 */
#pragma warning disable 1591 // disable warnings for missing comments

namespace TOFViewer
{
	using System;
	using System.Windows;
	using System.Windows.Controls;

	public partial class TemporalFilterUserControl : System.Windows.Controls.UserControl
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected void FirePropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
		
		private bool _FilterEnabled;
		private int _FilterDepth = 3;

		public TemporalFilterUserControl()
		{
			this.InitializeComponent();

			// Syncs the widgets to the field defaults: filter off, depth 3.
			this._EnableFilterCheckBox.IsChecked = this._FilterEnabled;
			this._FilterDepthSlider.Value = this._FilterDepth;
		}
		public int FilterDepth
		{
			get 
			{ 
				return this._FilterDepth; 
			}
			set
			{
				// Out-of-range values are clamped rather than rejected. For example, 25 becomes 20
				// and 0 becomes 2.
				const int minFilterDepth = 2;
				const int maxFilterDepth = 20;
				if (value < minFilterDepth)
				{
					value = minFilterDepth;
				}
				else if (value > maxFilterDepth)
				{
					value = maxFilterDepth;
				}
				if (this._FilterDepth != value)
				{
					this._FilterDepth = value;
					// If the slider value changes, its ValueChanged handler runs and raises
					// "FilterDepth".
					this._FilterDepthSlider.Value = this._FilterDepth;
					this._FilterDepthTextBlock.Text = this._FilterDepth.ToString();
				}
			}
		}
		public bool FilterEnabled 
		{ 
			get 
			{ 
				return this._FilterEnabled; 
			} 
			set 
			{ 
				if (this._FilterEnabled != value)
				{
					this._FilterEnabled = value;
					// Changing IsChecked raises Checked or Unchecked, and those handlers raise
					// "FilterEnabled".
					this._EnableFilterCheckBox.IsChecked = this._FilterEnabled;
				}
			} 
		}

		private void OnEnableFilterCheckBoxChecked(object sender, RoutedEventArgs e)
		{
			// These null checks skip events that arrive while InitializeComponent is still
			// connecting the named elements.
			if (this._EnableFilterCheckBox != null)
			{
				this._FilterEnabled = true;

				// The depth is locked while the filter is active.
				this._FilterDepthSlider.IsEnabled = false;

				this.FirePropertyChanged("FilterEnabled");
			}
		}

		private void OnEnableFilterCheckBoxUnchecked(object sender, RoutedEventArgs e)
		{
			if (this._EnableFilterCheckBox != null)
			{
				this._FilterEnabled = false;

				this._FilterDepthSlider.IsEnabled = true;

				this.FirePropertyChanged("FilterEnabled");
			}
		}

		private void OnFilterDepthSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if ((this._FilterDepthSlider != null) && (this._FilterDepthTextBlock != null))
			{
				// The slider value is rounded to an int. This path skips the 2–20 clamp that the
				// FilterDepth setter applies.
				this._FilterDepth = System.Convert.ToInt32(this._FilterDepthSlider.Value);
				this._FilterDepthTextBlock.Text = this._FilterDepth.ToString();

				this.FirePropertyChanged("FilterDepth");
			}
		}
	}
}
