/*
 * Collects the chosen firmware settings, applies them to a local or remote machine over WMI, and
 * keeps per-computer logins in the registry. FeedIniItems turns the checked Select_ controls into
 * BiosItemDict and the export texts. Apply_Settings then reads BiosItemDict and calls the
 * password, set and save methods in the target's root\WMI namespace. It writes each returned
 * string into the log text blocks and builds a matching PowerShell script and CSV header in shared
 * fields. Logins are DPAPI-encrypted for the current Windows user and stored under HKCU, next to
 * the last export folder and last computer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace PowerBios
{
    public partial class MainWindow : Window
    {
        // Settings chosen for Apply_Settings (name, value), the script step number, and the CSV
        // header that the global log starts with.
        Dictionary<string, string> BiosItemDict = new Dictionary<string, string>();
        int _stepCounter;
        string _csvHeader;
        // Parent key of the per-computer credential subkeys.
        readonly string CredentialRegistryPath = "SOFTWARE\\_PowerBios\\Credentials";

        /// <summary>
        /// Shortcut keys call the same FnAction entries as the on-screen borders, but only while
        /// F2Run reads "No"; any other text there turns every shortcut off.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (F2Run.Text == "No")
            {
                if (e.Key == Key.F1)
                {
                    FnAction("Border_F1");
                }
                if (e.Key == Key.F2)
                {
                    FnAction("Border_F2");
                }
                if (e.Key == Key.F9)
                {
                    FnAction("Border_F9");
                }
                if (e.Key == Key.Escape)
                {
                    FnAction("Border_ESC");
                }
                // WPF reports F10 as a system key, so it arrives in SystemKey rather than Key.
                // Marking it handled keeps Windows from moving focus to the window menu.
                if (e.SystemKey == System.Windows.Input.Key.F10)
                {
                    FnAction("Border_F10");
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// The remote name box is greyed and disabled whenever the local radio button is checked.
        /// Both radio buttons share this handler, so whichever one fires, the state is read from
        /// RadioConnectLocal.
        /// </summary>
        private void RadioConnect_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton)
            {
                if (RadioConnectLocal.IsChecked.GetValueOrDefault())
                {
                    TxtRemote.IsEnabled = false;
                    TxtRemote.Opacity = 0.5;
                    return;
                }
                TxtRemote.IsEnabled = true;
                TxtRemote.Opacity = 1.0;
            }
        }
        /// <summary>
        /// Press-to-reveal: the masked password is copied into a plain text control, which is shown
        /// in place of the PasswordBox while the mouse button is held down.
        /// </summary>
        private void RevealPassword(object sender, MouseButtonEventArgs e)
        {
            PasswordReveal.Text = ConnectionPasswordMasked.Password;
            ConnectionPasswordMasked.Visibility = Visibility.Collapsed;
            PasswordReveal.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Hiding only swaps visibility back. The plain copy keeps its text, and
        /// PasswordChangedHandler keeps it in step with the masked box.
        /// </summary>
        private void HidePassword(object sender, MouseButtonEventArgs e)
        {
            ConnectionPasswordMasked.Visibility = Visibility.Visible;
            PasswordReveal.Visibility = Visibility.Collapsed;
        }
        private void ConnectionLogin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && F2Run.Text == "No")
            {
                FnAction("Border_F2");
            }
        }
        /// <summary>
        /// Same press-to-reveal swap for the current supervisor password field.
        /// </summary>
        private void RevealActualSuperPass(object sender, MouseButtonEventArgs e)
        {
            ActualSuperPassReveal.Text = ActualSuperPassMasked.Password;
            ActualSuperPassMasked.Visibility = Visibility.Collapsed;
            ActualSuperPassReveal.Visibility = Visibility.Visible;
        }
        private void HideActualSuperPass(object sender, MouseButtonEventArgs e)
        {
            ActualSuperPassMasked.Visibility = Visibility.Visible;
            ActualSuperPassReveal.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Same press-to-reveal swap for the new supervisor password field.
        /// </summary>
        private void RevealNewSuperPass(object sender, MouseButtonEventArgs e)
        {
            NewSuperPassReveal.Text = NewSuperPassMasked.Password;
            NewSuperPassMasked.Visibility = Visibility.Collapsed;
            NewSuperPassReveal.Visibility = Visibility.Visible;
        }
        private void HideNewSuperPass(object sender, MouseButtonEventArgs e)
        {
            NewSuperPassMasked.Visibility = Visibility.Visible;
            NewSuperPassReveal.Visibility = Visibility.Collapsed;
        }
        private void Event_PasswordChangedHandler(object sender, RoutedEventArgs args)
        {
            this.PasswordChangedHandler();
        }
        /// <summary>
        /// Mirrors both supervisor PasswordBoxes into their plain text controls on every change.
        /// Apply_Settings reads ActualSuperPassReveal.Text, not the PasswordBox, so it depends on
        /// this copy being current. Resetting the background to white clears any highlight that
        /// other code put on the field.
        /// </summary>
        private void PasswordChangedHandler()
        {
            ActualSuperPassReveal.Text = ActualSuperPassMasked.Password;
            NewSuperPassReveal.Text = NewSuperPassMasked.Password;
            ActualSuperPassMasked.Background = Brushes.White;
        }
        /// <summary>
        /// The new-password area is visible only while the change-supervisor-password box is
        /// checked; unchecked or indeterminate hides it.
        /// </summary>
        private void CBChangeSuperPass(object sender, RoutedEventArgs e)
        {
            if (CB_ChangeSuperPass.IsChecked.GetValueOrDefault())
            {
                HideShowNewPass.Visibility = Visibility.Visible;
                return;
            }
            HideShowNewPass.Visibility = Visibility.Collapsed;
        }
        private void comboBox_LayoutChanged(object sender, SelectionChangedEventArgs e)
        {
            string text = CBKeyb.SelectedValue.ToString();
        }
        /// <summary>
        /// SelectionChanged can fire while the XAML is still loading, before the keyboard controls
        /// exist, so nothing runs until the window is loaded.
        /// </summary>
        private void comboBox_EncodingChanged(object sender, SelectionChangedEventArgs e)
        {
            if(!IsLoaded)
            {
                return;
            }
            ComboBoxItem comboBoxItem = CBEncoding.SelectedItem as ComboBoxItem;
            if (comboBoxItem == null)
            {
                return;
            }
            string text = comboBoxItem.Content as string;
            if (text == null)
            {
                return;
            }
            // The keyboard layout picker only matters for "ascii" encoding, which is the only case
            // where Apply_Settings adds a layout to the password argument. It is Hidden rather
            // than Collapsed so the layout keeps its space.
            if (text == "ascii")
            {
                CBKeyb.Visibility = Visibility.Visible;
                Title_Keyboard.Visibility = Visibility.Visible;
                return;
            }
            CBKeyb.Visibility = Visibility.Hidden;
            Title_Keyboard.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Applies every entry of BiosItemDict to the target machine and builds the matching script
        /// in the same pass. The order is: connection check, optional supervisor password before
        /// the settings, each SetBiosSetting call, optional password after the settings,
        /// SaveBiosSettings, then the optional supervisor password change. Every script step
        /// increments _stepCounter and every call adds a CSV column, so the script steps, the CSV
        /// header and the on-screen rows stay in the same order.
        /// </summary>
        private void Apply_Settings(object sender, RoutedEventArgs e)
        {
            // Do_Check_Local_Remote is expected to set this flag to true when the target can be
            // used; it is cleared first so a stale success cannot let the method go on.
            Check_Locale_Remote_Is_OK = false;
            this.Do_Check_Local_Remote();
            if (!Check_Locale_Remote_Is_OK)
            {
                return;
            }
            ItemLog.Visibility = Visibility.Visible;
            ItemBios.Visibility = Visibility.Hidden;
            Sel_Log_Item.Text = "";
            Sel_Log_Value.Text = "";
            Sel_Log_Result.Text = "";
            Txt_Global_Save.Text = "";
            Label_Global_Save.Text = "";
            Txt_Pass_Desktop.Text = "";
            Label_Pass_Desktop.Text = "";
            // The desktop password row is collapsed to zero height here and only expanded again if
            // the pre-settings password step runs.
            RowPassDesktop.Height = new GridLength(0.0, GridUnitType.Pixel);

            var _step = new System.Text.StringBuilder();
            var _comment = new System.Text.StringBuilder();
            _comment.AppendLine("# Lenovo BIOS Configuration Script");
            _comment.AppendLine("# Generated    : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            _comment.AppendLine("# From         : " + Settings_PB.Full_Family_Version);
            _comment.AppendLine("# MTM          : " + Settings_PB.Full_MTM_Name);
            _comment.AppendLine("# BIOS Version : " + Settings_PB.Full_Bios_Version);
            _comment.AppendLine("# BIOS Date    : " + Settings_PB.Full_Bios_Date);
            _comment.AppendLine();
            _comment.AppendLine("# Initialize results array");
            _comment.AppendLine("$results = @()");
            _comment.AppendLine();
            // The script header text is kept in shared fields so RefreshScript can put header,
            // comment and _scriptBody together once the body is finished.
            _scriptComment = _comment.ToString();
            _scriptHeader = BuildScriptHeader();
            _stepCounter = 0;
            _csvHeader = "MachineName;Serial;Model;DateTime";

            // passwordEnabled means the supervisor password section is enabled. opcodeMode means
            // opcode mode, where the password is sent once through the opcode interface and not
            // attached to each call.
            bool passwordEnabled = ItemPassword.IsEnabled;
            bool opcodeMode = WmiOpcode.Text == "Yes";
            string arg = "";
            string password = "";
            // In non-opcode mode the password is appended to every set and save call as
            // "password,encoding" or, for ascii, "password,encoding,layout". For example, password
            // abc, encoding ascii and layout us give "abc,ascii,us". When there is no password, or
            // in opcode mode, arg stays empty.
            if (passwordEnabled)
            {
                password = ActualSuperPassReveal.Text;
                if (!opcodeMode)
                {
                    string encoding = CBEncoding.SelectedValue.ToString();
                    if (encoding == "ascii")
                    {
                        arg = password + "," + encoding + "," + CBKeyb.SelectedValue.ToString();
                    }
                    else
                    {
                        arg = password + "," + encoding;
                    }
                }
            }
            // One scope on root\WMI of the target machine serves every query below. Connect raises
            // an exception if the machine or credentials in options cannot be reached, and that
            // exception is not caught here.
            ManagementScope managementScope = new ManagementScope(
                "\\\\" + strComputer + "\\root\\WMI", options);
            managementScope.Connect();
            // Opcode mode on the model family that is not flagged by Settings_PB.IsThinkPad: the
            // supervisor password is set before any setting is changed, and the result appears in
            // the desktop password row.
            if (passwordEnabled && opcodeMode && !Settings_PB.IsThinkPad)
            {
                RowPassDesktop.Height = new GridLength(1.0, GridUnitType.Star);
                _stepCounter++;
                _step.AppendLine("# STEP " + _stepCounter + " : Set Supervisor Password (ThinkCentre/ThinkStation)");
                _step.AppendLine(
                    "$opcodeObj = Get-CimInstance -ClassName Lenovo_WmiOpcodeInterface -Namespace root\\wmi");
                // The parameter written into the script matches the one sent below, including the
                // trailing semicolon that this variant uses.
                _step.AppendLine(
                    "$result = Invoke-CimMethod -InputObject $opcodeObj -MethodName WmiOpcodeInterface -Arguments @{ Parameter = \"WmiOpcodePasswordAdmin:" +
                    password + ";\" }");
                _step.AppendLine("$results += \"[STEP " + _stepCounter + "]\"");
                _step.AppendLine("$results += \"Set Supervisor Password : \" + $result.return");
                _step.AppendLine();
                _csvHeader += ";SupervisorPassword";
                try
                {
                    ObjectQuery wmiQuery = new ObjectQuery("SELECT * FROM Lenovo_WmiOpcodeInterface");
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, wmiQuery))
                    {
                        // The call is made once per returned instance, and each return string adds
                        // one run to the row.
                        foreach (ManagementObject managementObject in searcher.Get())
                        {
                            ManagementBaseObject methodParameters = managementObject.GetMethodParameters("WmiOpcodeInterface");
                            methodParameters["parameter"] = "WmiOpcodePasswordAdmin:" + password + ";";
                            string result = managementObject.InvokeMethod("WmiOpcodeInterface", methodParameters, null)["return"] as string;
                            Label_Pass_Desktop.Inlines.Add(new Run("Set Supervisor Password  :"));
                            if (passwordEnabled)
                            {
                                // An empty password still makes the call, but shows a highlighted
                                // "no password set" note in place of the returned text.
                                if (password != "")
                                {
                                    if (result == "Success")
                                    {
                                        Txt_Pass_Desktop.Inlines.Add(new Run(result)
                                        {
                                            Foreground = Brushes.Green
                                        });
                                    }
                                    else
                                    {
                                        // A failure shows the full return string in red, with a
                                        // tooltip that appears after 50 ms and stays for 10
                                        // seconds.
                                        Run run = new Run(result)
                                        {
                                            Foreground = Brushes.Red,
                                            ToolTip = result
                                        };
                                        ToolTipService.SetInitialShowDelay(run, 50);
                                        ToolTipService.SetBetweenShowDelay(run, 10);
                                        ToolTipService.SetShowDuration(run, 10000);
                                        Txt_Pass_Desktop.Inlines.Add(run);
                                    }
                                }
                                else
                                {
                                    Txt_Pass_Desktop.Inlines.Add(new Run("* No password set *")
                                    {
                                        Foreground = Brushes.Red,
                                        Background = Brushes.LightYellow
                                    });
                                }
                            }
                            Console.WriteLine("WmiOpcodeInterface result: " + result);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures in the opcode step are only written to the console, so the settings
                    // step below still runs.
                    Console.WriteLine("Erreur WmiOpcodeInterface: " + ex.Message);
                }
            }
            _stepCounter++;
            _step.AppendLine("# STEP " + _stepCounter + " : Apply BIOS Settings");
            _step.AppendLine(
                "$setObj = Get-CimInstance -ClassName Lenovo_SetBiosSetting -Namespace root\\wmi");
            _step.AppendLine("$results += \"[STEP " + _stepCounter + "]\"");
            // One SetBiosSetting call per dictionary entry, each sent as "name,value" or
            // "name,value,arg". For example, entry WakeOnLAN → Primary with arg "abc,ascii,us"
            // sends "WakeOnLAN,Primary,abc,ascii,us". Errors from this query and call are not
            // caught here, unlike in the password steps.
            foreach (string name in BiosItemDict.Keys)
            {
                string value = BiosItemDict[name];
                if (!passwordEnabled || opcodeMode)
                {
                    _step.AppendLine(
                        "$result = Invoke-CimMethod -InputObject $setObj -MethodName SetBiosSetting -Arguments @{ parameter = \"" +
                        name + "," + value + "\" }");
                }
                else
                {
                    _step.AppendLine(
                        "$result = Invoke-CimMethod -InputObject $setObj -MethodName SetBiosSetting -Arguments @{ parameter = \"" +
                        name + "," + value + "," + arg + "\" }");
                }
                _step.AppendLine("$results += \"" + name + " = " + value + " : \" + $result.return");
                // Each setting name becomes a CSV column in the order the dictionary returns its
                // keys.
                _csvHeader = _csvHeader + ";" + name;
                ObjectQuery wmiQuery = new ObjectQuery("SELECT * FROM Lenovo_SetBiosSetting");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, wmiQuery))
                {
                    foreach (ManagementObject managementObject in searcher.Get())
                    {
                        ManagementBaseObject methodParameters = managementObject.GetMethodParameters("SetBiosSetting");
                        if (!passwordEnabled || opcodeMode)
                        {
                            methodParameters["parameter"] = name + "," + value;
                        }
                        else
                        {
                            methodParameters["parameter"] = name + "," + value + "," + arg;
                        }
                        string result = managementObject.InvokeMethod("SetBiosSetting", methodParameters, null)["return"] as string;
                        // The first item goes in without a leading newline, so the item, value and
                        // result columns stay line-aligned.
                        if (Sel_Log_Item.Text == "")
                        {
                            Sel_Log_Item.Inlines.Add(name);
                        }
                        else
                        {
                            Sel_Log_Item.Inlines.Add("\n" + name);
                        }
                        if (Sel_Log_Value.Text == "")
                        {
                            Sel_Log_Value.Inlines.Add(value);
                        }
                        else
                        {
                            Sel_Log_Value.Inlines.Add("\n" + value);
                        }
                        // The result column checks its inline count rather than its text, because
                        // it holds coloured runs.
                        if (Sel_Log_Result.Inlines.Count > 0)
                        {
                            Sel_Log_Result.Inlines.Add(new Run("\n"));
                        }
                        if (result == "Success")
                        {
                            Sel_Log_Result.Inlines.Add(new Run("Success")
                            {
                                Foreground = Brushes.Green
                            });
                        }
                        else
                        {
                            Run run = new Run(result)
                            {
                                Foreground = Brushes.Red,
                                ToolTip = result
                            };
                            ToolTipService.SetInitialShowDelay(run, 50);
                            ToolTipService.SetBetweenShowDelay(run, 10);
                            ToolTipService.SetShowDuration(run, 10000);
                            Sel_Log_Result.Inlines.Add(run);
                        }
                    }
                }
            }
            _step.AppendLine();
            // On the model family flagged by Settings_PB.IsThinkPad, the opcode password is set
            // after the settings and before the save. Its result goes into the global save rows,
            // ahead of the save result. This variant sends the parameter without a trailing
            // semicolon.
            if (passwordEnabled && opcodeMode && Settings_PB.IsThinkPad)
            {
                _stepCounter++;
                _step.AppendLine("# STEP " + _stepCounter + " : Supervisor Password (ThinkPad)");
                _step.AppendLine(
                    "$opcodeObj = Get-CimInstance -ClassName Lenovo_WmiOpcodeInterface -Namespace root\\wmi");
                _step.AppendLine(
                    "$result = Invoke-CimMethod -InputObject $opcodeObj -MethodName WmiOpcodeInterface -Arguments @{ Parameter = \"WmiOpcodePasswordAdmin:" +
                    password + "\" }");
                _step.AppendLine("$results += \"[STEP " + _stepCounter + "]\"");
                _step.AppendLine("$results += \"Supervisor Password : \" + $result.return");
                _step.AppendLine();
                _csvHeader += ";SupervisorPassword";
                try
                {
                    ObjectQuery wmiQuery = new ObjectQuery("SELECT * FROM Lenovo_WmiOpcodeInterface");
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, wmiQuery))
                    {
                        foreach (ManagementObject managementObject in searcher.Get())
                        {
                            ManagementBaseObject methodParameters = managementObject.GetMethodParameters("WmiOpcodeInterface");
                            methodParameters["parameter"] = "WmiOpcodePasswordAdmin:" + password;
                            string result = managementObject.InvokeMethod("WmiOpcodeInterface", methodParameters, null)["return"] as string;
                            Label_Global_Save.Inlines.Add(new Run("Set Supervisor Password  :"));
                            if (result == "Success")
                            {
                                Txt_Global_Save.Inlines.Add(new Run(result)
                                {
                                    Foreground = Brushes.Green
                                });
                            }
                            else
                            {
                                Run run = new Run(result)
                                {
                                    Foreground = Brushes.Red,
                                    ToolTip = result
                                };
                                ToolTipService.SetInitialShowDelay(run, 50);
                                ToolTipService.SetBetweenShowDelay(run, 10);
                                ToolTipService.SetShowDuration(run, 10000);
                                Txt_Global_Save.Inlines.Add(run);
                            }
                            Console.WriteLine("WmiOpcodeInterface result: " + result);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Erreur WmiOpcodeInterface: " + ex.Message);
                }
            }
            _stepCounter++;
            _step.AppendLine("# STEP " + _stepCounter + " : Save BIOS Settings");
            _step.AppendLine(
                "$saveObj = Get-CimInstance -ClassName Lenovo_SaveBiosSettings -Namespace root\\wmi");
            // The save call gets an empty parameter unless the password is attached per call, in
            // which case it gets the same "password,encoding[,layout]" string as the settings.
            if (!passwordEnabled || opcodeMode)
            {
                _step.AppendLine("$result = Invoke-CimMethod -InputObject $saveObj -MethodName SaveBiosSettings");
            }
            else
            {
                _step.AppendLine(
                    "$result = Invoke-CimMethod -InputObject $saveObj -MethodName SaveBiosSettings -Arguments @{ parameter = \"" +
                    arg + "\" }");
            }
            _step.AppendLine("$results += \"[STEP " + _stepCounter + "]\"");
            _step.AppendLine("$results += \"Global Save Result : \" + $result.return");
            _step.AppendLine();
            _csvHeader += ";GlobalSave";
            ObjectQuery saveQuery = new ObjectQuery("SELECT * FROM Lenovo_SaveBiosSettings");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, saveQuery))
            {
                foreach (ManagementObject managementObject in searcher.Get())
                {
                    ManagementBaseObject methodParameters = managementObject.GetMethodParameters("SaveBiosSettings");
                    if (!passwordEnabled || opcodeMode)
                    {
                        methodParameters["parameter"] = "";
                    }
                    else
                    {
                        methodParameters["parameter"] = arg;
                    }
                    string result = managementObject.InvokeMethod("SaveBiosSettings", methodParameters, null)["return"] as string;
                    // If the post-settings password step already wrote a line, the save result is
                    // added on a new line beneath it, so label and value rows stay paired.
                    if (Label_Global_Save.Inlines.Count > 0)
                    {
                        Label_Global_Save.Inlines.Add(new Run("\nGlobal Save Result  :"));
                    }
                    else
                    {
                        Label_Global_Save.Inlines.Add("Global Save Result  :");
                    }
                    if (Txt_Global_Save.Inlines.Count > 0)
                    {
                        Txt_Global_Save.Inlines.Add(new Run("\n"));
                    }
                    if (result == "Success")
                    {
                        Txt_Global_Save.Inlines.Add(new Run("Success")
                        {
                            Foreground = Brushes.Green
                        });
                    }
                    else
                    {
                        Txt_Global_Save.Inlines.Add(new Run(result)
                        {
                            Foreground = Brushes.Red,
                            ToolTip = result
                        });
                    }
                }
            }
            // The new supervisor password is set after the save, so the save still signs in with
            // the current one. Outside opcode mode one SetBiosPassword call sends
            // "pap,current,new,encoding[,layout]"; arg past its leading password is the
            // ",encoding[,layout]" part. Opcode mode sends type, current, new and update in turn,
            // with the same trailing semicolon rule as the admin password steps, and the last
            // return is the step's result.
            if (passwordEnabled && CB_ChangeSuperPass.IsChecked.GetValueOrDefault())
            {
                string newPassword = NewSuperPassReveal.Text;
                string terminator = Settings_PB.IsThinkPad ? "" : ";";
                string wmiClass = opcodeMode ? "Lenovo_WmiOpcodeInterface" : "Lenovo_SetBiosPassword";
                string wmiMethod = opcodeMode ? "WmiOpcodeInterface" : "SetBiosPassword";
                string[] parameters = opcodeMode
                    ? new[] { "WmiOpcodePasswordType:pap" + terminator, "WmiOpcodePasswordCurrent01:" + password + terminator, "WmiOpcodePasswordNew01:" + newPassword + terminator, "WmiOpcodePasswordSetUpdate" + terminator }
                    : new[] { "pap," + password + "," + newPassword + arg.Substring(password.Length) };
                _stepCounter++;
                _step.AppendLine("# STEP " + _stepCounter + " : Change Supervisor Password");
                _step.AppendLine("$passObj = Get-CimInstance -ClassName " + wmiClass + " -Namespace root\\wmi");
                foreach (string parameter in parameters)
                {
                    _step.AppendLine(
                        "$result = Invoke-CimMethod -InputObject $passObj -MethodName " + wmiMethod + " -Arguments @{ Parameter = \"" +
                        parameter + "\" }");
                }
                _step.AppendLine("$results += \"[STEP " + _stepCounter + "]\"");
                _step.AppendLine("$results += \"Change Supervisor Password : \" + $result.return");
                _step.AppendLine();
                _csvHeader += ";ChangeSupervisorPassword";
                try
                {
                    ObjectQuery wmiQuery = new ObjectQuery("SELECT * FROM " + wmiClass);
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, wmiQuery))
                    {
                        foreach (ManagementObject managementObject in searcher.Get())
                        {
                            string result = "";
                            foreach (string parameter in parameters)
                            {
                                ManagementBaseObject methodParameters = managementObject.GetMethodParameters(wmiMethod);
                                methodParameters["parameter"] = parameter;
                                result = managementObject.InvokeMethod(wmiMethod, methodParameters, null)["return"] as string;
                            }
                            Label_Global_Save.Inlines.Add(new Run((Label_Global_Save.Inlines.Count > 0 ? "\n" : "") + "Change Supervisor Password  :"));
                            if (Txt_Global_Save.Inlines.Count > 0)
                            {
                                Txt_Global_Save.Inlines.Add(new Run("\n"));
                            }
                            Run run = new Run(result) { Foreground = result == "Success" ? Brushes.Green : Brushes.Red };
                            if (result != "Success")
                            {
                                run.ToolTip = result;
                                ToolTipService.SetInitialShowDelay(run, 50);
                                ToolTipService.SetBetweenShowDelay(run, 10);
                                ToolTipService.SetShowDuration(run, 10000);
                            }
                            Txt_Global_Save.Inlines.Add(run);
                            Console.WriteLine(wmiMethod + " result: " + result);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Erreur " + wmiMethod + ": " + ex.Message);
                }
            }
            // Only after every WMI call has finished is the body handed over, followed by the
            // script refresh and the file name setup.
            _scriptBody = _step.ToString();
            RefreshScript();
            InitScriptFileName();
        }
        private void Clear_Settings(object sender, EventArgs e)
        {
            Do_Clear_Settings();
        }
        /// <summary>
        /// Unchecks every checked Select_ box in the BIOS panel and clears the logs. Setting
        /// IsChecked from code raises no Click event, so Do_SelectItem_Click is called by hand to
        /// run the same follow-up as a user click; the box is then dimmed to 0.2.
        /// </summary>
        private void Do_Clear_Settings()
        {
            BiosItemDict.Clear();
            using (List<CheckBox>.Enumerator enumerator = GetLogicalChildCollection<CheckBox>(StackPanelBios).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    CheckBox chk_box = enumerator.Current;
                    // The length test comes before Substring so that names shorter than seven
                    // characters are skipped and do not throw.
                    if (chk_box.Name.Length >= 7 && chk_box.Name.Substring(0, 7) == "Select_")
                    {
                        if (chk_box.IsChecked.GetValueOrDefault())
                        {
                            chk_box.IsChecked = false;
                            Do_SelectItem_Click(chk_box);
                            chk_box.Opacity = 0.2;
                        }
                    }
                }
            }
            Clear_Logs();
        }
        /// <summary>
        /// Empties the log and script text areas. BiosItemDict is left alone; Do_Clear_Settings
        /// clears it itself.
        /// </summary>
        private void Clear_Logs()
        {
            Sel_Log_Item.Text = "";
            Sel_Log_Value.Text = "";
            Sel_Log_Result.Text = "";
            Txt_Global_Save.Text = "";
            Export_Script.Text = "";
            TxtScriptFileName.Text = "";
            Str_WMI_Bios_Item.Text = "";
        }
        /// <summary>
        /// Writes a plain-text test plan: machine details, then the menu-path list and the
        /// name,value list that FeedIniItems last built, then the time and the assembly version.
        /// Full_MTM_Name must be at least four characters long, because its first four characters
        /// go into both the default file name and the model line.
        /// </summary>
        private void Export_Settings(object sender, EventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = "BiosTestPlan_" + DateTime.Now.ToString("yyyyMMdd") + "_" + Settings_PB.Full_MTM_Name.Substring(0, 4);
            saveFileDialog.DefaultExt = ".txt";
            saveFileDialog.Filter = "Text files (.txt)|*.txt";
            // The last folder the user saved to is offered if it still exists; otherwise the
            // program's own path is used.
            string savedPath = GetSavedExportPath();
            if (!string.IsNullOrEmpty(savedPath) && Directory.Exists(savedPath))
            {
                saveFileDialog.InitialDirectory = savedPath;
            }
            else
            {
                saveFileDialog.InitialDirectory = Settings_PB.MyPath;
            }
            if (saveFileDialog.ShowDialog() == true)
            {
                Settings_PB.ExportWmiItemFileName = saveFileDialog.FileName;
                using (StreamWriter streamWriter = File.CreateText(Settings_PB.ExportWmiItemFileName))
                {
                    streamWriter.WriteLine(" Model :");
                    streamWriter.WriteLine("----------------------------------------");
                    streamWriter.WriteLine("System Family  : " + Settings_PB.Full_Family_Version);
                    streamWriter.WriteLine("System MTM     : " + Settings_PB.Full_MTM_Name.Substring(0, 4) + " - (" + Settings_PB.Full_MTM_Name + ")");
                    streamWriter.WriteLine("Serial Number  : " + Settings_PB.Full_Serial_Number);
                    streamWriter.WriteLine("Bios Version   : " + Settings_PB.Full_Bios_Version);
                    streamWriter.WriteLine("Bios Date      : " + Settings_PB.Full_Bios_Date + " (YYYY-MM-DD)");
                    streamWriter.WriteLine("----------------------------------------");
                    streamWriter.WriteLine("");
                    streamWriter.WriteLine(" BIOS Modifications from Default :");
                    streamWriter.WriteLine("---------------------------------------------------------------");
                    streamWriter.Write(Export_Bios_Item.Text);
                    streamWriter.WriteLine("---------------------------------------------------------------");
                    streamWriter.Write(Export_WMI_Item.Text);
                    streamWriter.WriteLine("---------------------------------------------------------------");
                    streamWriter.WriteLine("");
                    streamWriter.WriteLine(" Actual Date Time  : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "   (YYYY-MM-DD HH:MM:SS)");
                    streamWriter.WriteLine(" PowerBios Version : " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
                }
                // The chosen folder is stored for the next export, and the file is then opened
                // with the shell's default handler for .txt files.
                SaveExportPath(System.IO.Path.GetDirectoryName(saveFileDialog.FileName));
                Process.Start(new ProcessStartInfo(Settings_PB.ExportWmiItemFileName) { UseShellExecute = true });
            }
        }
        /// <summary>
        /// Returns null when the registry key or value is missing, and the caller then falls back
        /// to the program path.
        /// </summary>
        private string GetSavedExportPath()
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(LastComputerRegistryPath))
            {
                if (rk == null) return null;
                return rk.GetValue("SavePath_Export") as string;
            }
        }
        /// <summary>
        /// CreateSubKey opens the key, or creates it if it does not exist yet, so the first export
        /// also creates the key.
        /// </summary>
        private void SaveExportPath(string path)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(LastComputerRegistryPath))
            {
                rk.SetValue("SavePath_Export", path);
            }
        }
        /// <summary>
        /// Rebuilds BiosItemDict and the selection, export and button states from the checked
        /// Select_ boxes. Each box's Tag, minus "Select_", gives the setting name. Replacing
        /// "Select_" with "Actual_" in the box's name gives the control that holds the value. The
        /// name must also be a key of GUIdict, and two checked boxes must not share a Tag, or the
        /// Add below throws.
        /// </summary>
        private void FeedIniItems()
        {
            ItemLog.Visibility = Visibility.Collapsed;
            BiosItemDict.Clear();
            string name = "";
            string value = "";
            string exportBios = "";
            string exportWmi = "";
            Sel_Bios_Item.Text = "";
            Sel_Bios_Value.Text = "";
            using (List<CheckBox>.Enumerator enumerator = GetLogicalChildCollection<CheckBox>(StackPanelBios).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    CheckBox chk_box = enumerator.Current;
                    if (chk_box.Name.Length >= 7 && chk_box.Name.Substring(0, 7) == "Select_")
                    {
                        if (chk_box.IsChecked.GetValueOrDefault())
                        {
                            name = chk_box.Tag.ToString().Replace("Select_", "");
                            object obj = this.DockPanelBios.FindName(chk_box.Name.Replace("Select_", "Actual_"));
                            // The value is read according to the control type. A ComboBox uses its
                            // selected item's ToString, text controls use their Text, and a
                            // CheckBox is mapped to an enable word. A CheckBox must not be
                            // indeterminate, because IsChecked.Value throws on null.
                            if (obj is ComboBox comboBox)
                            {
                                value = comboBox.SelectedItem.ToString();
                            }
                            if (obj is CheckBox checkBox)
                            {
                                value = checkBox.IsChecked.Value.ToString();
                                if (value.ToUpper() == "TRUE")
                                {
                                    // The enable word depends on whether the logo tab is visible:
                                    // "Enable"/"Disable" when it is, "Enabled"/"Disabled" when it
                                    // is not.
                                    if (Tab_ThinkPad_Logo.Visibility == Visibility.Visible)
                                    {
                                        value = "Enable";
                                    }
                                    else
                                    {
                                        value = "Enabled";
                                    }
                                }
                                if (value.ToUpper() == "FALSE")
                                {
                                    if (Tab_ThinkPad_Logo.Visibility == Visibility.Visible)
                                    {
                                        value = "Disable";
                                    }
                                    else
                                    {
                                        value = "Disabled";
                                    }
                                }
                            }
                            if (obj is TextBlock textBlock)
                            {
                                value = textBlock.Text;
                            }
                            if (obj is TextBox textBox)
                            {
                                value = textBox.Text;
                            }
                            BiosItemDict.Add(name, value);
                            if (Sel_Bios_Item.Text != "")
                            {
                                Sel_Bios_Item.Text += "\n";
                            }
                            Sel_Bios_Item.Text += name;
                            if (Sel_Bios_Value.Text != "")
                            {
                                Sel_Bios_Value.Text += "\n";
                            }
                            Sel_Bios_Value.Text += value;
                            // Builds the readable export line as Menu > SubMenu > Name : value,
                            // leaving out the submenu part when it is empty. For example, menu
                            // Config, no submenu, name Wake on LAN and value Enabled give "Config
                            // > Wake on LAN : Enabled".
                            exportBios =
                                exportBios + GUIdict[name].WMI_Menu + " > "
                                + ((GUIdict[name].WMI_SubMenu != "") ? GUIdict[name].WMI_SubMenu + " > " : "")
                                + GUIdict[name].WMI_Name + " : " + value + "\n";
                            exportWmi = exportWmi + name + "," + value + "\n";
                            if (Sel_Bios_Item.Text != "")
                            {
                                Border_Sel_Bios_Item.Height = double.NaN;
                                Border_Sel_Bios_Value.Height = double.NaN;
                                ItemBios.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    // The value is reset for every checkbox, so a value read for one setting
                    // cannot carry over to the next.
                    value = "";
                }
            }
            Export_Bios_Item.Text = exportBios;
            Export_WMI_Item.Text = exportWmi;
            Stack_Button_Item.IsEnabled = true;
            Stack_Button_Item.Opacity = 1.0;
            // With nothing selected, the selection panel is collapsed and the action buttons are
            // disabled and dimmed.
            if (Sel_Bios_Item.Text == "")
            {
                Border_Sel_Bios_Item.Height = 0.0;
                Border_Sel_Bios_Value.Height = 0.0;
                ItemBios.Visibility = Visibility.Collapsed;
                Stack_Button_Item.IsEnabled = false;
                Stack_Button_Item.Opacity = 0.5;
            }
        }
        /// <summary>
        /// DPAPI with CurrentUser scope and no extra entropy means only the same Windows user
        /// account can decrypt the result. Base64 turns the bytes into a registry string.
        /// </summary>
        private string EncryptString(string plainText)
        {
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            byte[] encryptedBytes = ProtectedData.Protect(plainBytes, null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedBytes);
        }
        /// <summary>
        /// Throws on null or malformed Base64, or when the data was protected for another user;
        /// LoadCredential relies on catching that.
        /// </summary>
        private string DecryptString(string encryptedBase64)
        {
            byte[] encryptedBytes = Convert.FromBase64String(encryptedBase64);
            byte[] plainBytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plainBytes);
        }
        /// <summary>
        /// Each computer gets its own subkey of CredentialRegistryPath, holding the encrypted login
        /// and password. A computer name containing a backslash creates nested subkeys.
        /// </summary>
        private void SaveCredential(string computerName, string login, string password)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(CredentialRegistryPath + "\\" + computerName))
                {
                    rk.SetValue("Login", EncryptString(login));
                    rk.SetValue("Password", EncryptString(password));
                }
            }
            catch (Exception err)
            {
                MessageBox.Show("Erreur sauvegarde credential : " + err.Message, "PowerBios", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Returns (null, null) when the computer has no subkey. A missing value gives null to
        /// DecryptString, which throws, so missing values and data that cannot be decrypted also
        /// end in (null, null).
        /// </summary>
        private (string login, string password) LoadCredential(string computerName)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(CredentialRegistryPath + "\\" + computerName))
                {
                    if (rk == null) return (null, null);
                    string login = DecryptString(rk.GetValue("Login")?.ToString());
                    string password = DecryptString(rk.GetValue("Password")?.ToString());
                    return (login, password);
                }
            }
            catch
            {
                return (null, null);
            }
        }
        /// <summary>
        /// Fills the computer dropdown with the subkey names under the credentials key. If the key
        /// is missing or cannot be read, the list is left empty.
        /// </summary>
        private void LoadCredentialList()
        {
            ConnectionName.Items.Clear();
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(CredentialRegistryPath))
                {
                    if (rk == null) return;
                    foreach (string name in rk.GetSubKeyNames())
                        ConnectionName.Items.Add(name);
                }
            }
            catch { }
        }
        /// <summary>
        /// Fills login and password from the stored entry. When nothing can be loaded, the fields
        /// keep whatever they already hold.
        /// </summary>
        private void ComboBox_ComputerChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ConnectionName.SelectedItem == null) return;
            string computerName = ConnectionName.SelectedItem.ToString();
            var (login, password) = LoadCredential(computerName);
            if (login != null)
            {
                ConnectionLogin.Text = login;
                ConnectionPasswordMasked.Password = password;
            }
        }
        /// <summary>
        /// A missing subkey is ignored. DeleteSubKey throws if the subkey has subkeys of its own,
        /// and that error is shown as a warning.
        /// </summary>
        private void DeleteCredential(string computerName)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(CredentialRegistryPath, writable: true))
                {
                    rk?.DeleteSubKey(computerName, throwOnMissingSubKey: false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur suppression credential : " + ex.Message, "PowerBios", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Uses the dropdown's text, so a typed name can be removed as well as a selected one.
        /// After the user confirms, the fields are cleared and the list is reloaded from the
        /// registry.
        /// </summary>
        private void DeleteSelectedCredential(object sender, MouseButtonEventArgs e)
        {
            string computerName = ConnectionName.Text;
            if (string.IsNullOrEmpty(computerName)) return;

            var result = MessageBox.Show(
                "Remove the credentials of \"" + computerName + "\" ?",
                "PowerBios", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                DeleteCredential(computerName);
                ConnectionName.Text = "";
                ConnectionLogin.Text = "";
                ConnectionPasswordMasked.Password = "";
                LoadCredentialList();
            }
        }
        private void DeleteBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).Foreground =
                new SolidColorBrush(Color.FromArgb(255, 0xC0, 0x00, 0x00)); // red-ish
        }
        private void DeleteBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).Foreground =
                new SolidColorBrush(Color.FromArgb(255, 0x99, 0x99, 0x99)); // gray
        }

        /// <summary>
        /// Stored under the same key as the export folder, but as a separate value.
        /// </summary>
        private void SaveLastComputer(string computerName)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(LastComputerRegistryPath))
            {
                rk.SetValue("LastComputer", computerName);
            }
        }
    }
}
