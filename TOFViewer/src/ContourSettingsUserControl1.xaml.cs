/*
 * A WPF user control holds four contour settings in fields with fixed starting values. Each
 * checkbox or slider handler copies its control's value into the matching field and raises
 * PropertyChanged with that property's name, so listeners then read the new value through the
 * read-only getters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for ContourSettingsUserControl1.xaml
    /// </summary>
    public partial class ContourSettingsUserControl1 : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void FirePropertyChanged(string propertyName)
        {
            // The delegate goes into a local first, so a listener removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _ShowContours;           //False
        private int _DecimationLevel = 3;       
        private int _StepSize = 50;            
        private int _Offset;                  //0

        public ContourSettingsUserControl1()
        {
            InitializeComponent();
        }

        public bool ShowContours
        {
            get { return _ShowContours; }
        }

        public int DecimationLevel
        {
            get { return _DecimationLevel; }
        }

        public int StepSize
        {
            get { return _StepSize; }
        }

        public int Offset
        {
            get { return _Offset; }
        }

        private void OnShowContoursCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            if (_ShowContoursCheckBox != null)
            {
                // IsChecked is a nullable bool, and a null (indeterminate) value converts to
                // false.
                _ShowContours = Convert.ToBoolean(_ShowContoursCheckBox.IsChecked);
                FirePropertyChanged("ShowContours");
            }
        }

        private void OnDecimationLevelSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The null check skips events raised while InitializeComponent has not yet assigned
            // the named slider, so the field keeps its default.
            if (_DecimationLevelSlider != null)
            {
                // Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4.
                _DecimationLevel = Convert.ToInt32(_DecimationLevelSlider.Value);
                FirePropertyChanged("DecimationLevel");
            }
        }

        private void OnStepSizeSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_StepSizeSlider != null)
            {
                _StepSize = Convert.ToInt32(_StepSizeSlider.Value);
                FirePropertyChanged("StepSize");
            }
        }

        private void OnOffsetSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_OffsetSlider != null)
            {
                _Offset = Convert.ToInt32(_OffsetSlider.Value);
                FirePropertyChanged("Offset");
            }
        }
    }

}
