// Stand-in for MahApps.Metro's MetroWindow, which no registry here serves: a plain WPF window.
using System.Windows;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// The window that SolviRel's windows derive from.
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
