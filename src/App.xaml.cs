using System.Windows;

// Reads the log4net section of SolviRel.exe.config when the first logger is made.
[assembly: log4net.Config.XmlConfigurator]

namespace SolviRel
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
    }
}
