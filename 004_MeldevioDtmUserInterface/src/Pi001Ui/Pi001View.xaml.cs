using System.Windows.Controls;

namespace Meldevio.Dtm.UserInterface.Pi001Ui
{
    /// <summary>
    /// Interaction logic for Pi001View.xaml
    /// </summary>
    public partial class Pi001View : UserControl
    {
        public Pi001View()
        {
            // The named controls from the XAML stay null until this call runs.
            this.InitializeComponent();
        }
    }
}
