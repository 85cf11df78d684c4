// Stand-in for MahApps.Metro's MetroWindow: MahApps.Metro is not served here. A plain WPF window.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
