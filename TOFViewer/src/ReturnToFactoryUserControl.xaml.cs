using System.Windows.Controls;

namespace TOFViewer
{
	/// <summary>
	/// Interaction logic for ReturnToFactoryUserControl.xaml
	/// </summary>
	public partial class ReturnToFactoryUserControl : UserControl
	{
		/// <summary>
		/// This control holds no state or behavior beyond its markup.
		/// </summary>
		public ReturnToFactoryUserControl()
		{
			this.InitializeComponent();
		}
	}
}
