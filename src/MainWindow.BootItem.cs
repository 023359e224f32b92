/*
 * Declares a data class nested in the main window that pairs a text name with a numeric position;
 * both properties are freely settable.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Shell;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Management;
using static PowerBios.MainWindow;

namespace PowerBios
{
    public partial class MainWindow : Window
    {
        public class BootItem
        {
            public string Name { get; set; }
            /// <summary>
            /// Stored as a double, so fractional values are allowed.
            /// </summary>
            public double Position { get; set; }
        }
    }
}
