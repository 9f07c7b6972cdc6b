// Stand-in for MahApps.Metro (not the real library): a plain WPF window.
using System.Windows;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// The program's main window type; dialogs of <see cref="Dialogs.DialogManager"/> open over it.
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
