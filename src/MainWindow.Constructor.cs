/*
 * Window constructor for the partial class. InitializeComponent creates the controls declared in
 * XAML, such as the named panels, labels and progress bars that the class's other methods use, so
 * it must run before any of them.
 */
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Taskbar;


using System.Management;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace PowerBios
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        public MainWindow()
        {
            InitializeComponent();
            // The editor theme and the saved connections are set up before the window shows.
            ApplyPowerShellDarkTheme();
            LoadCredentialList();
            ConnectionName.Text = GetLastComputer();
        }
    }
}
