/*
 * Connects to a local or remote machine over WMI, reads its firmware password state, loads the
 * setting catalogue and drives the menu panels, selection counters and confirmation dialog.
 * Do_Check_Local_Remote fills strComputer and the shared options credentials and sets
 * Check_Locale_Remote_Is_OK, and CheckPasswordStatus reuses strComputer and options to open the
 * root\WMI namespace. CreateDico fills GUIdict, which Do_SelectItem_Click reads for menu and
 * submenu names, so it must run before a setting is checked. Function keys store a pending choice
 * in ClickAction, which Action_OK carries out and Action_Cancel clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;
using System.Management;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.Reflection;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Microsoft.WindowsAPICodePack.Shell;

namespace PowerBios
{
    public partial class MainWindow : Window
    {
        // Target host ("." for local) and credentials shared by every WMI query.
        string strComputer;
        ConnectionOptions options = new ConnectionOptions();
        bool Check_Locale_Remote_Is_OK;
        // Choice that waits in the confirmation box for Action_OK.
        string ClickAction = "";
        // Setting catalogue filled by CreateDico, keyed by WMI setting name.
        Dictionary<string, GuiObj> GUIdict = new Dictionary<string, GuiObj>();

        /// <summary>
        /// Connects, then reads the password state, the system rows, the catalogue and the BIOS
        /// settings. Shortcuts and the WMI area are locked while it runs; an error stops the
        /// chain, is shown, and leaves the shortcuts usable again.
        /// </summary>
        private async void Load_WMI_Values()
        {
            Do_Check_Local_Remote();
            if (!Check_Locale_Remote_Is_OK)
            {
                return;
            }
            F2Run.Text = "Yes";
            Lock_Fn.Visibility = Visibility.Visible;
            Lock_WMI.Visibility = Visibility.Visible;
            try
            {
                CheckPasswordStatus();
                await FeedMain();
                CreateDico();
                await ReadWmiBios();
                FirstLaunch.Text = "No";
            }
            catch (Exception ex)
            {
                Loading_WMI.Visibility = Visibility.Collapsed;
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            F2Run.Text = "No";
            Lock_Fn.Visibility = Visibility.Collapsed;
            Lock_WMI.Visibility = Visibility.Collapsed;
        }

        //Check state of connection method and data
        void Do_Check_Local_Remote()
        {
            // The stopwatch times the whole check. Its elapsed milliseconds go to
            // Str_Watch_Check_Locale_Remote on the success path and in each catch block.
            Stopwatch stopWatch = Stopwatch.StartNew();

            // Check which radio button is select
            if (RadioConnectLocal.IsChecked == true)
            {
                // Local mode uses "." as the WMI host and leaves the shared credentials null. It
                // also resets the three remote fields to white, which clears any earlier error
                // highlight.
                strComputer = ".";
                options.Username = null;
                options.Password = null;
                Check_Locale_Remote_Is_OK = true;
                ConnectionName.Background = Brushes.White;
                ConnectionLogin.Background = Brushes.White;
                ConnectionPasswordMasked.Background = Brushes.White;
            }
            else
            {
                // Remote mode needs a name, a login and a password that are all non-empty. Only
                // then are they copied into strComputer and the shared options, and the flag is
                // set true.
                if (ConnectionName.Text != "" && ConnectionLogin.Text != "" && ConnectionPasswordMasked.Password != "")
                    {
                    strComputer = ConnectionName.Text;
                    options.Username = ConnectionLogin.Text;
                    options.Password = ConnectionPasswordMasked.Password;
                    Check_Locale_Remote_Is_OK = true;
                    }
                else
                {
                    // Each missing field is highlighted and added as a bullet line to one message.
                    // For example, a name given with an empty login and password gives a message
                    // that lists only Login and Password, and the flag ends false.
                    string ConnectError = "To use remote WMI connection, you must provide :";

                    if (ConnectionName.Text == "")
                    {
                        TxtRemoteName.Foreground = new SolidColorBrush(Color.FromArgb(255, 192, 0, 0));
                        TxtRemoteName.FontWeight = FontWeights.SemiBold;
                        Check_Locale_Remote_Is_OK = false;
                        ConnectError += "\n\t• IP Address or Computer Name";
                    }
                    if (ConnectionLogin.Text == "")
                    {
                        ConnectionLogin.Background = new SolidColorBrush(Color.FromArgb(255, 255, 199, 206));
                        Check_Locale_Remote_Is_OK = false;
                        ConnectError += "\n\t• Login";
                    }

                    if (ConnectionPasswordMasked.Password == "")
                    {
                        ConnectionPasswordMasked.Background = new SolidColorBrush(Color.FromArgb(255, 255, 199, 206));
                        Check_Locale_Remote_Is_OK = false;
                        ConnectError += "\n\t• Password";
                    }
                                     
                    MessageBox.Show(ConnectError, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    // After the error the lock indicators are hidden. Control then skips the WMI
                    // attempt, because at least one field was empty and the flag is false.
                    Lock_Fn.Visibility = Visibility.Collapsed;
                    Lock_WMI.Visibility = Visibility.Collapsed;
                }                
            }
            // If prechecking is OK, do a real WMI connection
            if (Check_Locale_Remote_Is_OK == true)
            {
                // The connection builds a fresh ConnectionOptions from the same inputs, sets
                // impersonation and targets root\cimv2 on the chosen host. Connect throws here if
                // the host or the credentials are rejected, and the catch blocks below handle
                // that.
                try
                {
                    // Set the connection option
                    ConnectionOptions Connect_Options = new ConnectionOptions();

                    // If local machine, remove all credentials, else set credentials
                    if (strComputer == ".")
                    {
                        Connect_Options.Username = null;
                        Connect_Options.Password = null;
                    }
                    else
                    {
                        Connect_Options.Username = ConnectionLogin.Text;
                        Connect_Options.Password = ConnectionPasswordMasked.Password;
                    }

                    // Set impersonation level
                    Connect_Options.Impersonation = ImpersonationLevel.Impersonate;

                    // Connect to target machine
                    ManagementScope connectionScope = new ManagementScope("\\\\" + strComputer + "\\root\\cimv2", Connect_Options);
                    connectionScope.Connect();

                    // Search among OS the manufacrurer
                    ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(connectionScope, objectQuery);
                    ManagementObjectCollection osList = searcher.Get();

                    string machineName = "";
                    string actualManufacturer = "";

                    // For each operating system instance the vendor is read from
                    // Win32_ComputerSystemProduct. With several products the last one read wins,
                    // and with none the vendor stays an empty string, which fails the vendor test.
                    // A null Vendor makes ToString throw, and the general catch reports it.
                    foreach (ManagementObject os in osList)
                    {
                        machineName = os.GetPropertyValue("csname").ToString() + " - " + os.GetPropertyValue("Manufacturer").ToString();
                        actualManufacturer = "";
                        
                        objectQuery = new ObjectQuery("SELECT Vendor FROM Win32_ComputerSystemProduct");
                        searcher = new ManagementObjectSearcher(connectionScope, objectQuery);
                        ManagementObjectCollection computerSystemProductList = searcher.Get();

                        foreach (ManagementObject computerSystemProduct in computerSystemProductList)
                        {
                            actualManufacturer = computerSystemProduct.GetPropertyValue("Vendor").ToString();
                        }
                        // Stop program if manufacturer is not LENOVO
                        if(actualManufacturer.ToUpper().Contains("LENOVO") == false)
                        {
                            // The test upper-cases the vendor before it checks for the expected
                            // name, so the comparison ignores case. On a mismatch the flag is
                            // cleared and the method returns before it saves credentials or shows
                            // a timing.
                            MessageBox.Show("The target machine is not a Lenovo device.\nThe detected manufacturer is: " + actualManufacturer + ".\n\nThe connection has been cancelled.", "Incompatible Device", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            Check_Locale_Remote_Is_OK = false;
                            return;
                        }
                    }
                    // Save machine into credential list if not "."                          
                    if (strComputer != ".")
                    {
                        //save data on button CheckConnection
                        string ConnectionFormat = ConnectionName.Text;
                        // Only a successful remote connection is remembered. The credentials and
                        // last computer are stored and the saved list is reloaded, then the name
                        // captured just before these calls is written back to the field.
                        SaveCredential(ConnectionName.Text, ConnectionLogin.Text, ConnectionPasswordMasked.Password);
                        // save last computer
                        SaveLastComputer(ConnectionName.Text);
                        // load combo box credential list
                        LoadCredentialList();
                        ConnectionName.Text = ConnectionFormat;
                   }
                }
                catch (System.AccessViolationException exAccess)
                {
                    // Each catch block reports the error, clears the flag, writes the elapsed time
                    // and returns. The blocks run from the most specific types to the general
                    // Exception, so a COMException is reported by its own handler and never by the
                    // general one.
                    MessageBox.Show(exAccess.Message + "\n access exception");
                    Check_Locale_Remote_Is_OK = false;
                    stopWatch.Stop();
                    Str_Watch_Check_Locale_Remote.Text = stopWatch.ElapsedMilliseconds.ToString();
                    return;
                }
                catch (System.Management.ManagementException exManagement)
                {
                    MessageBox.Show(exManagement.Message + "\n management exception");
                    Check_Locale_Remote_Is_OK = false;
                    stopWatch.Stop();
                    Str_Watch_Check_Locale_Remote.Text = stopWatch.ElapsedMilliseconds.ToString();
                    return;
                }
                catch (System.Runtime.InteropServices.COMException exCOM)
                {
                    // 0x800706BA = RPC server unavailable
                    if ((uint)exCOM.ErrorCode == 0x800706BA)
                    {
                        // The unreachable-host code gets a checklist message. Any other COM error
                        // is cast to uint and shows its HRESULT as eight hex digits; for example,
                        // an ErrorCode of -2147024891 prints as 0x80070005.
                        MessageBox.Show("Unable to connect to '" + strComputer + "'.\n\nPlease verify that:\n  • The remote machine is powered on and reachable on the network\n  • Windows Firewall allows WMI traffic (TCP port 135 + dynamic RPC)\n  • The WMI service (winmgmt) is running on the remote machine", "Remote Machine Unreachable", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        MessageBox.Show(exCOM.Message + "\n COM exception (0x" + ((uint)exCOM.ErrorCode).ToString("X8") + ")", "COM Exception", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    Check_Locale_Remote_Is_OK = false;
                    stopWatch.Stop();
                    Str_Watch_Check_Locale_Remote.Text = stopWatch.ElapsedMilliseconds.ToString();
                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n general exception");
                    Check_Locale_Remote_Is_OK = false;
                    stopWatch.Stop();
                    Str_Watch_Check_Locale_Remote.Text = stopWatch.ElapsedMilliseconds.ToString();
                    return;
                }
            }
            // Reached after a successful connection, or after a failed local/remote precheck. Only
            // this path adds the " ms" suffix to the timing.
            stopWatch.Stop();
            Str_Watch_Check_Locale_Remote.Text = stopWatch.ElapsedMilliseconds.ToString() + " ms";
        }
        /// <summary>
        /// Focus on the remote name box restores its label to the normal text colour, after a
        /// missing-name error turned it red and semibold.
        /// </summary>
        private void TextCompNameGetFocus(object sender, RoutedEventArgs e)
        {
            TxtRemoteName.Foreground = new SolidColorBrush(Color.FromArgb(255, 52, 73, 94));
        }
        // Set TextBox background color to white when user want to enter a value
        private void TextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).Background = Brushes.White;
        }
        /// <summary>
        /// These focus handlers set the background back to white, which undoes the pink highlight
        /// given to empty fields. The sender is cast to the matching control type.
        /// </summary>
        private void PasswordGotFocus (object sender, RoutedEventArgs e)
        {
            (sender as PasswordBox).Background = Brushes.White;
        }

        // Analyze Password status
        private void CheckPasswordStatus()
        {          
           // Uses strComputer and options as Do_Check_Local_Remote left them, so that check must
           // succeed first. This Connect is outside any try block, so a failure here goes up to
           // the caller.
           Stopwatch stopWatch = Stopwatch.StartNew();

            //we need to connect to \\Root\Wmi
            ManagementScope connectionScope = new ManagementScope("\\\\" + strComputer + "\\root\\WMI", options);
            connectionScope.Connect();

          // verify if WmiOpCode exist
            try
            {
                // Get throws ManagementException with NotFound when the opcode interface class is
                // missing, which shows "No" and makes the legacy password item visible. Success
                // shows "Yes" and hides that item, and any other error is written into the field
                // text.
                ManagementClass mgClass = new ManagementClass(connectionScope, new ManagementPath("Lenovo_WmiOpcodeInterface"), null);
                mgClass.Get();
                WmiOpcode.Text = "Yes";
                ItemPasswordLegacy.Visibility = Visibility.Collapsed;
            }
            catch (ManagementException mex)
            {
                if (mex.ErrorCode == ManagementStatus.NotFound)
                {
                    WmiOpcode.Text = "No";
                    ItemPasswordLegacy.Visibility = Visibility.Visible;
                }
                else
                {
                    WmiOpcode.Text = "Erreur : " + mex.Message;
                }
            }
            catch (Exception ex)
            {
                WmiOpcode.Text = "Erreur : " + ex.Message;
            }

            //compose the query 
            ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM Lenovo_BIOSPasswordSettings");
            // Each instance of the password settings class updates the same fields, so with
            // several instances the last one decides the display. With no instances, every field
            // keeps its earlier value.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(connectionScope, objectQuery);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mo in queryCollection)
            {
                // dump data
                int data = int.Parse(mo.GetPropertyValue("PasswordState").ToString());
                // BitArray splits PasswordState into bits, least significant first. A state of 5
                // (binary 101) sets bits 0 and 2, so the user and HDD passwords show Yes and the
                // supervisor password shows No. MaxLength gates the last two rows: at 64 or more
                // bit 6 is shown, and at 128 or more bit 7 is shown too. Otherwise that row is
                // dimmed to half opacity and left blank.
                int MaxLength = int.Parse(mo.GetPropertyValue("MaxLength").ToString());
                // conver  password state into a bitArra
                BitArray myBA = new BitArray(new int[] { data });

                // chek if User Password in on
                if (myBA[0] == true)
                {
                    TxtUserPassword.Text = "Yes";
                    TxtUserPassword.FontWeight = FontWeights.Bold;
                    TxtUserPassword.Foreground = new SolidColorBrush(Color.FromArgb(255, 156, 0, 0));
                }
                else
                {
                    TxtUserPassword.Text = "No";
                    TxtUserPassword.FontWeight = FontWeights.Normal;
                    TxtUserPassword.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                }

                // Reset super password field
                ActualSuperPassReveal.Text = "";
                // Both supervisor password inputs are cleared on every refresh, so a value typed
                // before the status check does not survive it.
                ActualSuperPassMasked.Password = "";

                // Check if Super Password is on
                if (myBA[1] == true)
                {
                    // A set supervisor bit enables the password item at full opacity and turns the
                    // masked input pink. A clear bit disables the item at half opacity and turns
                    // the input white again.
                    TxtAdminPassword.Text = "Yes"; // change super password and bios default are possible
                    TxtAdminPassword.FontWeight = FontWeights.Bold;
                    TxtAdminPassword.Foreground = new SolidColorBrush(Color.FromArgb(255, 156, 0, 0));
                    ItemPassword.Opacity = 1;
                    ItemPassword.IsEnabled = true;
                    ActualSuperPassMasked.Background = new SolidColorBrush(Color.FromArgb(255, 255, 199, 206));// set background masked pass to pink
                }
                else
                {
                    TxtAdminPassword.Text = "No";
                    TxtAdminPassword.FontWeight = FontWeights.Normal;
                    TxtAdminPassword.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                    ItemPassword.Opacity = 0.5;
                    ItemPassword.IsEnabled = false;
                    ActualSuperPassMasked.Background = Brushes.White; // set background masked pass to white
                }

                // Check if HDD Password is enabled
                if (myBA[2] == true)
                {
                    TxtHDD.Text = "Yes";
                    TxtHDD.FontWeight = FontWeights.Bold;
                    TxtHDD.Foreground = new SolidColorBrush(Color.FromArgb(255, 156, 0, 0));
                }
                else
                {
                    TxtHDD.Text = "No";
                    TxtHDD.FontWeight = FontWeights.Normal;
                    TxtHDD.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                }

                //System Management Password is shown only is MaxLength is >= 64 (indicate xx40 as the min model applicable)
                if (MaxLength >= 64)
                {
                    // Check if System Management Password is enabled
                    if (myBA[6] == true)
                    {
                        TxtSysManagPassword.Text = "Yes";
                        TxtSysManagPassword.FontWeight = FontWeights.Bold;
                        TxtSysManagPassword.Foreground = new SolidColorBrush(Color.FromArgb(255, 156, 0, 0));
                    }
                    else
                    {
                        TxtSysManagPassword.Text = "No";
                        TxtSysManagPassword.FontWeight = FontWeights.Normal;
                        TxtSysManagPassword.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                    }
                    LabelSysManagPassword.Opacity = 1;
                }
                else
                {
                    LabelSysManagPassword.Opacity = 0.5;
                    TxtSysManagPassword.Text = "";
                }

                //BIOS Certificate is shown only is MaxLength is >= 128 (indicate >=xx60 as the min model applicable)
                if (MaxLength >= 128)
                {
                    // Check if BIOS Certificate is selecte
                    if (myBA[7] == true)
                    {
                        TxtBiosCertificate.Text = "Yes";
                        TxtBiosCertificate.FontWeight = FontWeights.Bold;
                        TxtBiosCertificate.Foreground = new SolidColorBrush(Color.FromArgb(255, 156, 0, 0));
                    }
                    else
                    {
                        TxtBiosCertificate.Text = "No";
                        TxtBiosCertificate.FontWeight = FontWeights.Normal;
                        TxtBiosCertificate.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                    }

                    LabelBiosCertificate.Opacity = 1;
                }
                else
                {
                    LabelBiosCertificate.Opacity = 0.5;
                    TxtBiosCertificate.Text = "";
                }
            }
            stopWatch.Stop();
            Str_Watch_CheckPasswordStatus.Text = stopWatch.ElapsedMilliseconds.ToString() + " ms";
        }

        // Read the dictionnary CSV file and add it into a dictionnary
        public void CreateDico()
        {
            //this will unload the dithcotionnnary for a new read
            GUIdict.Clear();

            // Declare variables
            string ligne;
            // check kind of machine
            string Mtm_First_Char = Settings_PB.Full_MTM_Name.Substring(0, 1);

            // Read dictionnary in the EXE file
            if (Mtm_First_Char == "1" || Mtm_First_Char == "3")
            {
                // The first character of Full_MTM_Name picks the catalogue: "1" or "3" reads one
                // embedded CSV, and anything else reads the other. An empty name makes Substring
                // throw. Clearing GUIdict first lets a reload replace the old entries instead of
                // colliding with them.
                using (Stream stream = GetType().Assembly.GetManifestResourceStream("PowerBios.Resources.ThinkCentreList.csv"))
                using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.Default, true))
                {
                    // Every line, the first one included, is parsed as one setting with at least
                    // eight semicolon-separated fields: key, name, menu, submenu, title, type,
                    // default and help. A shorter line throws IndexOutOfRangeException, and a
                    // repeated key makes Add throw ArgumentException.
                    while ((ligne = reader.ReadLine()) != null)
                    {
                        string[] words = ligne.Split(';');
                        string WMI_Help;

                        WMI_Help = words[7];
                        // The help field's short tags become XAML inline markup for ParseHelp. For
                        // example, "<B>Eco</B><BR>x" becomes
                        // "<Bold>Eco</Bold><LineBreak></LineBreak>x", and each "<Bul>" becomes a
                        // line break followed by a small black dot.
                        WMI_Help = WMI_Help.Replace("<B>", "<Bold>").Replace("</B>", "</Bold>");
                        WMI_Help = WMI_Help.Replace("<BR>", "<LineBreak></LineBreak>");
                        WMI_Help = WMI_Help.Replace("<Bul>", "<LineBreak></LineBreak><Ellipse Height=\"5\" Width=\"5\" Fill=\"Black\" Margin=\"5, 0, 5, 1\"/>");

                        // Save each value into a dictionnary
                        GUIdict.Add(
                            words[0],
                            new GuiObj { WMI_Name = words[1], WMI_Menu = words[2], WMI_SubMenu = words[3], WMI_Title = words[4], WMI_Type = words[5], WMI_Default = words[6], WMI_Help = WMI_Help });
                    }
                }
            }
            else
            {
                // Same parsing as the branch above, applied to the other embedded catalogue.
                using (Stream stream = GetType().Assembly.GetManifestResourceStream("PowerBios.Resources.ThinkPadList.csv"))
                using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.Default, true))
                {
                    while ((ligne = reader.ReadLine()) != null)
                    {
                        string[] words = ligne.Split(';');
                        string WMI_Help;

                        WMI_Help = words[7];
                        WMI_Help = WMI_Help.Replace("<B>", "<Bold>").Replace("</B>", "</Bold>");
                        WMI_Help = WMI_Help.Replace("<BR>", "<LineBreak></LineBreak>");
                        WMI_Help = WMI_Help.Replace("<Bul>", "<LineBreak></LineBreak><Ellipse Height=\"5\" Width=\"5\" Fill=\"Black\" Margin=\"5, 0, 5, 1\"/>");

                        // Save each value into a dictionnary
                        GUIdict.Add(
                            words[0],
                            new GuiObj { WMI_Name = words[1], WMI_Menu = words[2], WMI_SubMenu = words[3], WMI_Title = words[4], WMI_Type = words[5], WMI_Default = words[6], WMI_Help = WMI_Help });
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the help text in a TextBlock that carries the WPF presentation namespace, so
        /// XamlReader can parse the converted tags, then copies the resulting inlines into a list.
        /// Text that is not well-formed XAML makes Parse throw.
        /// </summary>
        private IEnumerable<Inline> ParseHelp(string text)
        {
            var xaml = "<TextBlock xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" + text + "</TextBlock>";
            return ((TextBlock)XamlReader.Parse(xaml)).Inlines.ToList();
        }
        //to reload display into a new BIOS tab (one with different contents)
        private void ComboChanged(object sender, SelectionChangedEventArgs e)
        {
           // Any change of the combo selection runs FeedIniItems again to rebuild the item
           // display.
           FeedIniItems();
        }

        #region Menu Events
        
        // Check if CheckBox/ExpendPanel : set graphical effect
        private void WrapPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            ((StackPanel)sender).Background = new SolidColorBrush(Color.FromArgb(68, 70, 200, 255));
        }
        private void WrapPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            ((StackPanel)sender).Background = Brushes.Transparent;
        }
        private void CheckBox_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as CheckBox).Opacity = 1;
        }
        /// <summary>
        /// An unchecked box fades to 0.2 when the pointer leaves. A checked or indeterminate box
        /// keeps full opacity, because IsChecked is compared with false and null does not match.
        /// </summary>
        private void CheckBox_MouseLeave(object sender, MouseEventArgs e)
        {
            var cb = sender as CheckBox;

            // If The CheckBox is not check, set opacity to 0.2
            if (cb.IsChecked == false)
            {
                cb.Opacity = 0.2;
            }
        }

        // Set graphical animation on Image
        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Image).Opacity = 1;
        }
        /// <summary>
        /// Images rest at half opacity and go to full opacity under the pointer.
        /// </summary>
        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Image).Opacity = 0.5;
        }
        /// <summary>
        /// The supervisor change checkbox is brightened and dimmed directly by its name, not
        /// through the sender.
        /// </summary>
        private void ChangePassOn(object sender, MouseEventArgs e)
        {
            CB_ChangeSuperPass.Opacity = 1;
        }
        private void ChangePassOff(object sender, MouseEventArgs e)
        {
            CB_ChangeSuperPass.Opacity = 0.2;
        }
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a Control-click switches between the hidden status panel and the script canvas,
            // with one visible and the other collapsed. Marking the event handled stops the click
            // from reaching parent handlers, and a plain click does nothing here.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Hidden_Status.Visibility == Visibility.Visible)
                {
                    Hidden_Status.Visibility = Visibility.Collapsed;
                    Canvas_Script.Visibility = Visibility.Visible;
                }
                else
                {
                    Hidden_Status.Visibility = Visibility.Visible;
                    Canvas_Script.Visibility = Visibility.Collapsed;
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Closing the hidden status panel always brings back the script canvas.
        /// </summary>
        private void Close_Hidden_Status(object sender, MouseButtonEventArgs e)
        {          
                Hidden_Status.Visibility = Visibility.Collapsed;
                Canvas_Script.Visibility = Visibility.Visible;            
        }

        // Toggle tab menu
        private void ToggleWrapMenu(object sender, MouseEventArgs e)
        {
            // get parent wrapPanel object, put minheight to 18
            var tab = (WrapPanel)((StackPanel)sender).Parent;
            // The clicked header's parent WrapPanel is the tab. A height of 18 means the tab is
            // collapsed, and its Tag holds the expanded height as an integer string.
            tab.MinHeight = 18;

            // get parent border ocject to set the changing color of border
            var parent = (Border)tab.Parent;

            // when a tab is wnanting to opening, we need to cloase all other one close
            var otherTab = new WrapPanel();
            // Every other WrapPanel under the border's parent whose Height is not 18 counts as
            // open. Each one gets MinHeight 18, and the last one found is kept for closing.
            int otherOpenTab = 0;

            // search and close all others tabs
            var tabs = FindVisualChildren<WrapPanel>(parent.Parent);
            foreach (WrapPanel wr in tabs)
            {
                if ((wr.Height != 18) && (wr != tab))
                {                        
                    otherOpenTab = otherOpenTab + 1;
                    otherTab = wr;
                    otherTab.MinHeight = 18;
                }
            }

            // animation of tab
            DoubleAnimation anim = new DoubleAnimation();
            // The 400 ms animation decelerates over its whole length. Under the default HoldEnd
            // fill the animated height stays in place, so the Height read on the next click is the
            // end value of the last animation.
            anim.Duration = new Duration(TimeSpan.FromMilliseconds(400));
            anim.AutoReverse = false;
            anim.DecelerationRatio = 1;

            // if tab is in small mode (height = 18), we need to open the items panel
            if (tab.Height == 18)
            {
                // Opening animates from 18 to the Tag height and colours the border blue. For
                // example, a Tag of "240" grows the panel from 18 to 240.
                anim.From = 18;
                anim.To = int.Parse(tab.Tag.ToString());
                
                parent.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 62, 141, 221));
                tab.BeginAnimation(HeightProperty, anim);

                // we need to close other open tabs
                if (otherOpenTab == 1)
                {
                    // Another open panel is animated shut only when exactly one was found. With
                    // two or more, none of them is animated closed.
                    var otherBorder = (Border)otherTab.Parent;

                    DoubleAnimation otherAnim = new DoubleAnimation();
                    otherAnim.Duration = new Duration(TimeSpan.FromMilliseconds(400));
                    otherAnim.AutoReverse = false;
                    otherAnim.DecelerationRatio = 1;
                    otherAnim.From = int.Parse(otherTab.Tag.ToString());
                    otherAnim.To = 18;

                    otherTab.BeginAnimation(HeightProperty, otherAnim);

                    // HeightWrapEnd waits 350 ms, a little less than the 400 ms animation, then
                    // makes the border brush transparent. The await resumes on the UI thread, so
                    // the brush change happens there.
                    HeightWrapEnd(otherBorder);
                }
            }
            else
            {
                // Closing animates from the Tag height back to 18 and removes the frame after the
                // delay.
                anim.From = int.Parse(tab.Tag.ToString());
                anim.To = 18;

                // The tab that needs to toggle into small mode 
                tab.BeginAnimation(HeightProperty, anim);
                HeightWrapEnd(parent);
            }
        }

        // Close tab, remove frame after its closed
        public async void HeightWrapEnd(Border element)
        {
            // wait the animation ends
            await Task.Delay(350);

            // set frame style to transparent
            element.BorderBrush = Brushes.Transparent;
        }

        // Open menu, and show help
        private void ShowHelp(object sender, MouseButtonEventArgs e)
        {
            // Get parent Grid, get WrapPanel
            var itemGrid = (Grid)((TextBlock)sender).Parent;
            // The header TextBlock sits in a Grid whose second row holds the help text, and that
            // Grid sits in the tab WrapPanel.
            var tab = (WrapPanel)itemGrid.Parent;

            // on Debug
            if (TestMode == true)
            {
                // In test mode the tab is tinted so that the resized panel stands out.
                tab.Background = Brushes.LightGoldenrodYellow;
            }

            // Toggle help mode
            if (itemGrid.RowDefinitions[1].ActualHeight == 0)
            {
                // A hidden help row is shown, and the tab grows by the row's Tag height. MinHeight
                // and MaxHeight are both pinned to the new value. The tab's Tag rises by the same
                // amount, so ToggleWrapMenu later animates to the larger size; for example, a Tag
                // of 200 and a row Tag of 60 give 260.
                itemGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                tab.MinHeight = (tab.ActualHeight + int.Parse(itemGrid.RowDefinitions[1].Tag.ToString()));
                tab.MaxHeight = tab.MinHeight;

                // Save previous size of height of tab since we modify it
                tab.Tag = int.Parse(tab.Tag.ToString()) + int.Parse(itemGrid.RowDefinitions[1].Tag.ToString());
            }
            else
            {
                // Hiding reverses this: the row collapses, and both the pinned height and the Tag
                // drop by the row's Tag height, back to 200 in the example above.
                itemGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Star);

                tab.MinHeight = (tab.ActualHeight - int.Parse(itemGrid.RowDefinitions[1].Tag.ToString()));
                tab.MaxHeight = tab.MinHeight;

                // Save previous size of height of tab since we modify it
                tab.Tag = int.Parse(tab.Tag.ToString()) - int.Parse(itemGrid.RowDefinitions[1].Tag.ToString());
            }
        }

        // Open menu, and show help text of single item
        private void ShowItemHelp(object sender, MouseButtonEventArgs e)
        {
            // Find visual child, and show textblock with help
            var items = FindVisualChildren<TextBlock>((Grid)((TextBlock)sender).Parent);

            // Only TextBlocks with a font size of 10 inside the clicked item's Grid count as help
            // text. Each one switches between visible and collapsed.
            foreach (TextBlock item in items)
            {
                if (item.FontSize == 10)
                {
                    if (item.Visibility == Visibility.Visible)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        item.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        // Select CheckBox On====================================
        private void SelectItem_Click(object sender, EventArgs e)
        {
            Do_SelectItem_Click((CheckBox)sender);
        }
        /// <summary>
        /// FeedIniItems runs before the counting so the item display matches the new state. The
        /// checkbox Tag is "Select_" plus the GUIdict key, and the entry's menu name is used to
        /// find the tab counter and its border by name.
        /// </summary>
        private void Do_SelectItem_Click(CheckBox cb)
        {
            // Refresh item information into the listbox
            FeedIniItems();

            var mainCountBorder = StackPanelBios.FindName("Border_Count_Tab_" + GUIdict[cb.Tag.ToString().Replace("Select_", "")].WMI_Menu) as Border;
            var mainCountText = StackPanelBios.FindName("Count_Tab_" + GUIdict[cb.Tag.ToString().Replace("Select_", "")].WMI_Menu) as TextBlock;

            // Submenu names become element-name suffixes by replacing spaces, "®", "™", "/" and
            // "-" with underscores; for example, "Power / Sleep" becomes "Power___Sleep". The
            // counter's name starts with the menu, as CreateBiosItem names it. An empty submenu
            // skips the submenu counter.
            var SubName = GUIdict[cb.Tag.ToString().Replace("Select_", "")].WMI_SubMenu.Replace(" ", "_").Replace("®", "_").Replace("™", "_").Replace("/", "_").Replace("-","_");
            var subCountBorder = StackPanelBios.FindName("Border_Count_" + GUIdict[cb.Tag.ToString().Replace("Select_", "")].WMI_Menu + "_" + SubName) as Border;
            var subCountText = StackPanelBios.FindName("Count_" + GUIdict[cb.Tag.ToString().Replace("Select_", "")].WMI_Menu + "_" + SubName) as TextBlock;

            // On CheckBox Selected :
            if (cb.IsChecked == true)
            {
                // Checking a box adds one to the tab counter, and to the submenu counter when
                // there is a submenu. Unchecking subtracts one from each, so the counters match
                // the number of checked items as long as every check and uncheck passes through
                // here.
                mainCountText.Text = (Convert.ToInt32(mainCountText.Text) + 1).ToString();
                if (SubName != "")
                {
                    subCountText.Text = (Convert.ToInt32(subCountText.Text) + 1).ToString();
                }
            }
            
            // On CheckBox Deselecte
            else
            {
                if (SubName != "")
                {
                    subCountText.Text = (Convert.ToInt32(subCountText.Text) - 1).ToString();
                }
                mainCountText.Text = (Convert.ToInt32(mainCountText.Text) - 1).ToString();
            }

            // Hide Mascot Var Limit Counter if 0
            if ((Convert.ToInt32(mainCountText.Text) == 0) || (mainCountText.Text == ""))
            {
                // A counter at zero hides its badge with Hidden instead of Collapsed, so the
                // layout keeps its space. A non-zero count shows the badge.
                mainCountBorder.Visibility = Visibility.Hidden;
            }
            else
            {
                mainCountBorder.Visibility = Visibility.Visible;
            }

            // Hide Tab Var Limit Counter if 0
            if (SubName != "")
            {
                if ((Convert.ToInt32(subCountText.Text) == 0) || (subCountText.Text == ""))
                {
                    subCountBorder.Visibility = Visibility.Hidden;
                }
                else
                {
                    subCountBorder.Visibility = Visibility.Visible;
                }
            }
        }

        // sync dictionnnary with csv dico content
        private void Check_Click(object sender, RoutedEventArgs e)
        {
            // Check clicks only refresh FeedIniItems; the counters are updated by
            // SelectItem_Click.
            FeedIniItems();
        }
        #endregion


        #region FindVisualChildren
        // Search visual element (wpf)
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Walks the visual tree depth first and lazily. Each child is yielded if it is a T,
            // and its own descendants follow before the next sibling. The start element itself is
            // never returned, and a null start yields nothing.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        // Search logical element (wpf)
        public static List<T> GetLogicalChildCollection<T>(object parent) where T : DependencyObject
        {
            // Collects every logical descendant of type T into a new list, in depth-first order. A
            // parent that is not a DependencyObject is passed to the helper as null.
            List<T> logicalCollection = new List<T>();
            GetLogicalChildCollection<T>(parent as DependencyObject, logicalCollection);
            return logicalCollection;
        }

        private static void GetLogicalChildCollection<T>(DependencyObject parent, List<T> logicalCollection) where T : DependencyObject
        {
            IEnumerable children = LogicalTreeHelper.GetChildren(parent);

            foreach (object child in children)
            {
                // Logical children can be plain objects such as strings, so only DependencyObjects
                // are tested and searched further.
                if (child is DependencyObject)
                {
                    DependencyObject depChild = child as DependencyObject;
                    if (child is T)
                    {
                        logicalCollection.Add(child as T);
                    }

                    GetLogicalChildCollection(depChild, logicalCollection);
                }
            }
        }

        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // Returns an empty string when the assembly has no product attribute; otherwise
                // returns the first attribute's product text.
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
        #endregion


        // Open confirmation box on click Fn Key
        private void Click_Fn_Action(object sender, RoutedEventArgs e)
        {
            // The clicked Border's Name selects the action in FnAction.
            FnAction((sender as Border).Name);
        }
        private void FnAction(string Actual_Fn)
        {
            // Names not listed fall through the switch with no effect, and F1 and F9 are listed
            // only so that they do nothing.
            switch (Actual_Fn)
            {
                // F1 and F9 have no action
                case "Border_F1":
                case "Border_F9":
                    break;

                // reload previous values
                case "Border_F2":
                    // When FirstLaunch reads "No", F2 asks for confirmation and stores "Previous"
                    // in ClickAction for Action_OK. Otherwise the previous values load at once,
                    // with no dialog.
                    if (FirstLaunch.Text == "No")
                    {
                        // The title is changed w/ previous value
                        Mask_Confirmation.Visibility = Visibility.Visible;
                        ConfirmBox_Title.Text = "Discard Changes";
                        ConfirmBox_Text.Text = "Load previous configuration now?";
                        Confirmation_Box.Visibility = Visibility.Visible;
                        ClickAction = "Previous";
                    }
                    else
                    {
                        TextBlock_LoadSettings.Text = "Previous Values";
                        Load_WMI_Values();
                    }
                    break;

                // F10 only refreshes the item display.
                case "Border_F10":
                    FeedIniItems();
                    break;

                // ESC == Open exit box
                case "Border_ESC":

                    // ESC == Open exit box
                    if (Mask_Confirmation.Visibility == Visibility.Visible)
                    {
                        // Cancel
                        Mask_Confirmation.Visibility = Visibility.Collapsed;
                        // ESC toggles the dialog. A second press while it is open cancels it and
                        // clears ClickAction, just as Action_Cancel does.
                        Confirmation_Box.Visibility = Visibility.Collapsed;
                        ClickAction = "";
                    }
                    else
                    {
                        // Open dialog box
                        Mask_Confirmation.Visibility = Visibility.Visible;
                        ConfirmBox_Title.Text = "Exit, Discard Changes";
                        ConfirmBox_Text.Text = "Exit without saving changes?";
                        Confirmation_Box.Visibility = Visibility.Visible;
                        // The pending "Exit" choice is carried out only when OK is pressed.
                        ClickAction = "Exit";
                    }
                    break;
            }
        }
        // Open confirmation box on click single Fn Key
        private void Action_Mini_F2(object sender, RoutedEventArgs e)
        {
            // The title is changed w/ previous value 
            TextBlock_LoadSettings.Text = "Previous Values";
            Load_WMI_Values();
        }

        // Action button on confirmation box
        private void Action_OK(object sender, RoutedEventArgs e)
        {
            // ClickAction decides what OK does. "Exit" shuts the application down, and "Previous"
            // closes the dialog, clears the choice and loads the previous values. An empty or
            // other value does nothing and leaves the dialog open.
            switch (ClickAction)
            {
                case "Exit":
                    Application.Current.Shutdown();
                    break;

                case "Previous":
                    Mask_Confirmation.Visibility = Visibility.Collapsed;
                    Confirmation_Box.Visibility = Visibility.Collapsed;
                    ClickAction = "";
                    Load_WMI_Values();
                    break;
            }
        }
        /// <summary>
        /// Cancel hides the mask and the dialog and drops the pending choice, so a later OK cannot
        /// act on it.
        /// </summary>
        private void Action_Cancel(object sender, RoutedEventArgs e)
        {
            Mask_Confirmation.Visibility = Visibility.Collapsed;
            Confirmation_Box.Visibility = Visibility.Collapsed;
            ClickAction = "";
        }
    }
}
