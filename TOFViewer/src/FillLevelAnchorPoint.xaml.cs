/*
 * Code-behind for a user control whose constructor only loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace TOFViewer
{
    /// <summary>
    /// Interaction logic for FillLevelAnchorPoint.xaml
    /// </summary>
    public partial class FillLevelAnchorPoint : UserControl
    {
        public FillLevelAnchorPoint()
        {
            this.InitializeComponent();
        }
    }
}
