/*
 * Code-behind that only loads the XAML; `CreateUserInterface` supplies its `DataContext`.
 */
using System.Windows.Controls;

namespace PointCommunication.Dtm.UserInterface.PointCommunicationUi
{
    public partial class PointCommunicationView: UserControl
    {
        public PointCommunicationView()
        {
            InitializeComponent();
        }
    }
}
