/*
 * Counts the firmware settings that have a non-empty current value, using a WMI query on the
 * target computer, and builds the main table as text blocks in a wrap panel. FeedMain clears the
 * table and resets both progress bars. It shows the loading indicator and yields so WPF can draw
 * that state, then awaits FeedMainAsync and sets the system bar to 100. Each call to AddMainItem
 * appends a 180-wide name cell followed by a 300-wide value cell, so successive calls lay out as
 * alternating name and value cells.
 */
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Taskbar;

using System;
using System.Management;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace PowerBios
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Connects and runs the query again on every call, and nothing here catches a connection
        /// or query failure. It also writes the result into Str_WMI_Bios_Item, so it must run on
        /// the UI thread.
        /// </summary>
        public int GetBiosItemCount()
        {
            int count = 0;

            ManagementScope wmiScope = new ManagementScope(string.Format("\\\\{0}\\{1}", strComputer, "root\\WMI"), options);
            wmiScope.Connect();
            ObjectQuery wmiQuery = new ObjectQuery("SELECT CurrentSetting FROM Lenovo_BiosSetting");
            using (ManagementObjectSearcher wmiSearcher = new ManagementObjectSearcher(wmiScope, wmiQuery))
            {
                foreach (ManagementObject wmi_obj in wmiSearcher.Get())
                {
                    // Instances whose CurrentSetting is null or empty are not counted; values "A",
                    // "" and null give a count of 1.
                    if (!String.IsNullOrEmpty(wmi_obj["CurrentSetting"]?.ToString()))
                    {
                        count += 1;
                    }
                }
            }

            // A count of 42 is shown as "( 42 items )".
            Str_WMI_Bios_Item.Text = "( " + count.ToString() + " items )";
            return count;
        }

        public async Task FeedMain()
        {
            ClearForRefresh();
            ((WrapPanel)DockPanelBios.FindName("Wrap_Menu_Main")).Children.Clear();
            // Both bars restart at 0, but only the system bar is completed in this method.
            Progress_System.Value = 0;
            Progress_Bios.Value = 0;
            Loading_WMI.Visibility = Visibility.Visible;

            // Awaiting here lets the cleared table and the loading indicator paint before the
            // query work starts.
            await RefreshUI();

            await Task.Delay(10);

            await FeedMainAsync();

            Progress_System.Value = 100;
            await RefreshUI();

        }

        private async Task RefreshUI()
        {
            // The empty callback queued at Render priority completes only after higher-priority
            // layout and render work already queued is processed. The short delay then gives the
            // frame time to appear.
            await this.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Render);
            await Task.Delay(5);
        }

        private void AddMainItem (String MainItemName, String MainItemValue, bool LinePair)
        {
            WrapPanel mainPanel = (WrapPanel)DockPanelBios.FindName("Wrap_Menu_Main");
            string valueText = "";
            string detailText = "";
            // Splits at the first comma only: "V1.2,build 7" gives valueText "V1.2" and
            // detailText "build 7". Text without a comma stays whole in valueText, and a trailing
            // comma leaves detailText empty.
            int i = MainItemValue.IndexOf(",");
            if(i != -1)
            {
                valueText = MainItemValue.Substring(0, i);
                detailText = MainItemValue.Substring(i+1, MainItemValue.Length-i-1);
            }
            else
            {
                valueText = MainItemValue;
            }
            //Item Table
            TextBlock MainItemNameTextBlock = new TextBlock();
            // A true LinePair gives a pale blue cell and false gives white, so alternating values
            // stripe the rows.
            if (LinePair == true)
                MainItemNameTextBlock.Background = new SolidColorBrush(Color.FromArgb(255,228,246,250));
            else
                MainItemNameTextBlock.Background = Brushes.White;
            MainItemNameTextBlock.FontSize = 13;
            MainItemNameTextBlock.FontFamily = new FontFamily("Calibri");
            MainItemNameTextBlock.FontWeight = FontWeights.SemiBold;
            MainItemNameTextBlock.Width = 180;
            MainItemNameTextBlock.Height = 18;
            MainItemNameTextBlock.Padding = new Thickness(5, 1, 0, 0);
            MainItemNameTextBlock.Text = MainItemName;

            mainPanel.Children.Add(MainItemNameTextBlock);

            TextBlock MainItemValueTextBlock = new TextBlock();
            if (LinePair == true)
                MainItemValueTextBlock.Background = new SolidColorBrush(Color.FromArgb(255, 228, 246, 250));
            else
                MainItemValueTextBlock.Background = Brushes.White;
            MainItemValueTextBlock.FontSize = 13;
            MainItemValueTextBlock.FontFamily = new FontFamily("Calibri");
            MainItemValueTextBlock.FontWeight = FontWeights.Medium;
            MainItemValueTextBlock.Width = 300;
            MainItemValueTextBlock.Height = 18;
            MainItemValueTextBlock.Padding = new Thickness(5, 1, 0, 0);
            // When there is text after the comma, it follows the first part after three spaces, in
            // a smaller 11-point run.
            if(detailText != "")
            {
                
                MainItemValueTextBlock.Inlines.Add(valueText + "   ");
                MainItemValueTextBlock.Inlines.Add(new Run(detailText) { FontWeight = FontWeights.Medium, FontSize = 11});
            }
            else
                MainItemValueTextBlock.Text = valueText;
            mainPanel.Children.Add(MainItemValueTextBlock);
        }
    }
}
