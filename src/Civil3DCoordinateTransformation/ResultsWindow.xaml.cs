using System.Windows;

namespace BelretecCoordinateTransformation
{
    /// <summary>
    /// Interaction logic for ResultsWindow.xaml
    /// </summary>
    public partial class ResultsWindow
    {
        public ResultsWindow()
        {
            // Loads the XAML layout; named controls stay null until this runs.
            InitializeComponent();
        }      
    }
}
