using MahApps.Metro.Controls;

namespace SolviRel
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            // Set after InitializeComponent; the XAML bindings resolve against this view model.
            this.DataContext = new MainWindowViewModel();
        }
    }
}
