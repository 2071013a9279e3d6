using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using TOF3DLibrary;

namespace TOFViewer
{
    /// <summary>
    /// The live view of several sensors at once: one MultiViewInstanceCustomControl tile per sensor,
    /// laid out in a grid. The tiles share one set of display parameters and each keeps its own
    /// connection.
    /// </summary>
    public partial class MultiViewAllInstancesUserControl : UserControl
    {
        private readonly DisplayParameters _SharedDisplayParameters = new DisplayParameters();
        private readonly List<MultiViewInstanceCustomControl> _Instances = new List<MultiViewInstanceCustomControl>();
        private bool _IsFullScreenMode = false;

        public MultiViewAllInstancesUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ends every tile's connection and removes the tiles.
        /// </summary>
        public void DestroyAllEntries()
        {
            foreach (MultiViewInstanceCustomControl instance in _Instances)
            {
                instance.TerminateConnection();
            }
            _Instances.Clear();
            _InstancesUniformGrid.Children.Clear();
            UpdateTitle();
        }

        /// <summary>
        /// Adds a tile for the sensor; its connection starts with InitiateConnections.
        /// </summary>
        public void AddSensor(SensorDescriptor descriptor)
        {
            MultiViewInstanceCustomControl instance = new MultiViewInstanceCustomControl();
            instance.SetSensor(descriptor, _SharedDisplayParameters);
            _Instances.Add(instance);
            _InstancesUniformGrid.Children.Add(instance);
            UpdateTitle();
        }

        public void InitiateConnections()
        {
            foreach (MultiViewInstanceCustomControl instance in _Instances)
            {
                instance.InitiateConnection();
            }
        }

        /// <summary>
        /// In full screen mode only the tiles are shown, without the title line.
        /// </summary>
        public bool IsFullScreenMode
        {
            get { return _IsFullScreenMode; }
            set
            {
                _IsFullScreenMode = value;
                _TitleTextBlock.Visibility = _IsFullScreenMode ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void UpdateTitle()
        {
            _TitleTextBlock.Text = "Live view of " + _Instances.Count.ToString() + " sensor(s)";
        }
    }
}
