/*
 * Walks every firmware setting instance in the root\WMI namespace of the machine named by
 * strComputer, splits each "item,value" string and looks the item up in GUIdict for its display
 * metadata before passing everything to CreateBiosItem. The choice list for an item comes either
 * from bracketed markers inside the value or from a GetBiosSelections method call for that item.
 * Items with no GUIdict entry take the KeyNotFoundException path: they are registered under a
 * "New" menu and get an entry on Tab_New, and a line is appended to TxtNewItems under a one-time
 * header with machine details. A percentage is reported through progress, and the elapsed time is
 * written to Str_Watch_ReadWmiBios at the end.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Threading;
using System.Security.Principal;
using ICSharpCode.AvalonEdit;
using System.Threading.Tasks;
using System.Linq;

namespace PowerBios
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reports whole percentages through progress, which may be null; totalItems must be
        /// positive, because zero makes the division below throw, and the general catch then
        /// reports that exception for each item.
        /// </summary>
        private async Task SuiteReadWmiBios(IProgress<int> progress, int totalItems)
        {
            // Timing starts before the WMI connection, so the displayed milliseconds include
            // connecting, every query and the final 200 ms pause.
            Stopwatch Watch_ReadWmiBios = Stopwatch.StartNew();
            int WmiErrorCount = 0;
            // Counts only items that reach CreateBiosItem through the GUIdict path; empty, unknown
            // and reserved items never advance it.
            int currentItem = 0;

            ManagementScope WmiScope = new ManagementScope(@"\\" + strComputer + "\\root\\WMI", options);
            WmiScope.Connect();
            ObjectQuery query = new ObjectQuery("SELECT * FROM Lenovo_BiosSetting");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(WmiScope, query);

            foreach (ManagementObject WmiObj in searcher.Get())
            {
                // Settings whose string is empty are skipped entirely at the next check and add
                // nothing to progress.
                string StrCurrentSetting = WmiObj["CurrentSetting"].ToString() ?? "";

                if (StrCurrentSetting.Length > 0)
                {
                    try
                    {
                        // Splits at the first comma only, so commas inside the value survive:
                        // "BootOrder,USB:NVMe0;[Excluded from boot order:PXE]" gives item
                        // "BootOrder" and value "USB:NVMe0;[Excluded from boot order:PXE]".
                        string[] itemAndValue = StrCurrentSetting.Split(new[] { ',' }, 2);
                        string WmiItem = itemAndValue[0];
                        string WmiActual = itemAndValue[1];
                        // An item missing from GUIdict throws KeyNotFoundException here, before
                        // any entry is built, which sends control to the unknown-item handler
                        // below.
                        string WmiName = GUIdict[WmiItem].WMI_Name;
                        string WmiMenu = GUIdict[WmiItem].WMI_Menu;
                        string WmiSubMenu = GUIdict[WmiItem].WMI_SubMenu;
                        string WmiTitle = GUIdict[WmiItem].WMI_Title;
                        string WmiType = GUIdict[WmiItem].WMI_Type;
                        string WmiDefault = GUIdict[WmiItem].WMI_Default;
                        string WmiList = "";
                        string WmiHelp = GUIdict[WmiItem].WMI_Help;
                        string WmiShowOnly = "No";
                        // Date and time items are matched by format text in the name or by a fixed
                        // set of names; they end up with an empty choice list.
                        bool IsDateTime = (WmiItem.IndexOf("HH:MM:SS") > 0) || (WmiItem.IndexOf("MM/DD/YYYY") > 0) || (WmiItem == "User Defined Alarm Time") || (WmiItem == "UserDefinedAlarmTime") || (WmiItem == "AlarmDate") || (WmiItem == "AlarmTime");

                        // The value is parsed locally when it carries an optional list, an
                        // exclusion list, belongs to a boot order item or is a date or time; every
                        // other item asks the firmware for its choices instead.
                        if ((WmiActual.IndexOf("[Optional:") > 0) || (WmiItem.IndexOf("Boot Sequence") > 0) || (WmiItem.IndexOf("BootSequence") > 0) || (WmiItem.IndexOf("BootOrder") > 0) || (WmiActual.IndexOf("[Excluded from boot order:") > 0) || IsDateTime)
                        {
                            // The ShowOnly marker is stripped from the value and recorded as
                            // WmiShowOnly "Yes", so it never reaches the displayed value.
                            if (WmiActual.IndexOf("[Status:ShowOnly]") > 0)
                            {
                                WmiShowOnly = "Yes"; WmiActual = WmiActual.Replace("[Status:ShowOnly]", "");
                            }
                            // Splits at the first semicolon; the branches that read valueAndList[1]
                            // need one, otherwise IndexOutOfRangeException goes to the general
                            // catch.
                            string[] valueAndList = WmiActual.Split(new[] { ';' }, 2);
                            WmiActual = valueAndList[0];
                            if ((WmiItem.IndexOf("Boot Sequence") > 0) || (WmiItem.IndexOf("BootSequence") > 0) || (WmiItem.EndsWith("BootOrder")))
                            {
                                // Current order plus excluded devices form the list: "USB:NVMe0"
                                // with "[Excluded from boot order:PXE]" yields "USB,NVMe0,PXE".
                                WmiList = WmiActual.Replace(":", ",") + "," + valueAndList[1].Replace("[Optional:", "").Replace("[Excluded from boot order:", "").Replace("]", "").Replace(":", ",");
                            }
                            else if (IsDateTime)
                            {
                                WmiList = "";
                            }
                            else
                            {
                                // "Enable;[Optional:Disable:Enable]" leaves value "Enable" and
                                // list "Disable,Enable".
                                WmiList = valueAndList[1].Replace("[Optional:", "").Replace("[Excluded from boot order:", "").Replace("]", "").Replace(":", ",");
                            }
                        }
                        else
                        {
                            ManagementScope SelectionScope = new ManagementScope(@"\\" + strComputer + "\\root\\WMI", options);
                            SelectionScope.Connect();
                            ObjectQuery SelectionQuery = new ObjectQuery("SELECT * FROM Lenovo_GetBiosSelections");
                            ManagementObjectSearcher SelectionSearcher = new ManagementObjectSearcher(SelectionScope, SelectionQuery);
                            // The method is invoked on every instance returned, and each call
                            // overwrites WmiList, so the last instance's Selections wins.
                            foreach (ManagementObject SelectionObj in SelectionSearcher.Get())
                            {
                                ManagementBaseObject InParams = SelectionObj.GetMethodParameters("GetBiosSelections");
                                InParams["Item"] = WmiItem;
                                ManagementBaseObject OutParams = SelectionObj.InvokeMethod("GetBiosSelections", InParams, null);
                                WmiList = OutParams["Selections"].ToString();
                            }
                        }

                        CreateBiosItem(WmiItem, WmiActual, WmiName, WmiMenu, WmiSubMenu, WmiTitle, WmiType, WmiDefault, WmiList, WmiHelp, WmiShowOnly);
                        currentItem++;

                        // Integer division truncates: item 3 of 40 gives 300 / 40 = 7 percent.
                        int percent = (currentItem * 100) / totalItems;
                        progress?.Report(percent);

                        // Every fifth item awaits a short delay, yielding to the caller's context
                        // before the loop continues.
                        if (currentItem % 5 == 0) await Task.Delay(1);
                    }
                    catch (KeyNotFoundException)
                    {
                        {
                            // The counter drives the one-time header below: only the first counted
                            // unknown item sees the value 1.
                            WmiErrorCount++;
                            string WmiList = "";
                            var parts = StrCurrentSetting.Split(new char[] { ',' }, 2);
                            string wmiItem = parts[0];
                            string wmiActual = parts[1];
                            // Reserved items are uncounted again and skipped; continue here moves
                            // the foreach to the next setting.
                            if (wmiItem.ToUpper().Contains("RESERVED")) { WmiErrorCount--; continue; }

                            // With IsThinkPad set, choices come from GetBiosSelections; otherwise
                            // they are parsed from the value's optional suffix, and a value with
                            // no semicolon gets an empty list.
                            if (Settings_PB.IsThinkPad)
                            {
                                ManagementScope scope = new ManagementScope(@"\\" + strComputer + "\\root\\WMI", options);
                                scope.Connect();
                                ObjectQuery selectionQuery = new ObjectQuery("SELECT * FROM Lenovo_GetBiosSelections");
                                ManagementObjectSearcher selectionSearcher = new ManagementObjectSearcher(scope, selectionQuery);
                                foreach (ManagementObject queryObj in selectionSearcher.Get())
                                {
                                    ManagementBaseObject InParams = queryObj.GetMethodParameters("GetBiosSelections");
                                    InParams["Item"] = wmiItem;
                                    ManagementBaseObject OutParams = queryObj.InvokeMethod("GetBiosSelections", InParams, null);
                                    WmiList = OutParams["Selections"].ToString();
                                }
                            }
                            else
                            {
                                string[] valueAndList = wmiActual.Split(new[] { ';' }, 2);
                                wmiActual = valueAndList[0];
                                WmiList = valueAndList.Length > 1 ? valueAndList[1].Replace("[Optional:", "").Replace("]", "").Replace(":", ",") : "";
                            }

                            // Registering the item means a later occurrence of the same name finds
                            // it in GUIdict and takes the normal path instead of this handler.
                            GUIdict.Add(wmiItem, new GuiObj
                            {
                                WMI_Name = wmiItem,
                                WMI_Menu = "New",
                                WMI_SubMenu = "",
                                WMI_Title = "",
                                WMI_Type = "Drop",
                                WMI_Default = "",
                                WMI_Help = ""
                            }
                            );

                            // Dispatcher.Invoke runs the block on the window's thread and waits
                            // for it, so the tab and the entry exist before logging continues.
                            this.Dispatcher.Invoke(() =>
                            {
                                Tab_New.Visibility = Visibility.Visible;
                                CreateBiosItem(wmiItem, wmiActual, wmiItem, "New", "", "", "Drop", "", WmiList, "", "No");
                            }
                            );

                            string SystemFamily = "";
                            string ModelTypeM = "";
                            string BiosVer = "";

                            // These identity queries run again for each unknown item; only the
                            // first item's header prints their results.
                            ManagementScope scopeDetail = new ManagementScope(@"\\" + strComputer + @"\root\CIMV2", options);
                            scopeDetail.Connect();
                            ObjectQuery queryDetail = new ObjectQuery("SELECT * FROM Win32_ComputerSystemProduct");
                            ManagementObjectSearcher searcherDetail = new ManagementObjectSearcher(scopeDetail, queryDetail);
                            foreach (ManagementObject queryObj in searcherDetail.Get())
                            {
                                SystemFamily = queryObj.GetPropertyValue("Version").ToString() ?? "";
                                ModelTypeM = queryObj.GetPropertyValue("Name").ToString() ?? "";
                            }
                            queryDetail = new ObjectQuery("SELECT * FROM Win32_Bios");
                            searcherDetail = new ManagementObjectSearcher(scopeDetail, queryDetail);
                            foreach (ManagementObject queryObj in searcherDetail.Get())
                            {
                                // The last Win32_Bios instance returned supplies the version.
                                BiosVer = queryObj.GetPropertyValue("smbiosbiosversion").ToString() ?? "";
                            }

                            this.Dispatcher.Invoke(() =>
                            {
                                if (WmiErrorCount == 1)
                                {
                                    TxtNewItems.Text += "New WMI Bios item have been found on this computer.";
                                    TxtNewItems.Text += "\nPlease, send this log file to :";
                                    TxtNewItems.Text += "\n   support@vendor.example\n";
                                    TxtNewItems.Text += "\n-------------------------------------";
                                    TxtNewItems.Text += "\nFamily    : " + SystemFamily;
                                    TxtNewItems.Text += "\nModel MTM : " + ModelTypeM;
                                    TxtNewItems.Text += "\n-------------------------------------";
                                    TxtNewItems.Text += "\nBios Ver. : " + BiosVer;
                                    TxtNewItems.Text += "\nBios Date : " + Settings_PB.Full_Bios_Date + " (YYYY-MM-DD)";
                                    TxtNewItems.Text += "\n-------------------------------------";
                                    TxtNewItems.Text += "\nPowerBios Version : " + Assembly.GetExecutingAssembly().GetName().Version;
                                    TxtNewItems.Text += "\nActual Date Time  : " + System.DateTime.Now.ToString("yyyy-MM-dd");
                                    TxtNewItems.Text += "\n-------------------------------------";
                                }
                                // Each unknown item appends one line with its name and raw value,
                                // header or not.
                                TxtNewItems.Text += "\n   Item  : " + wmiItem + "  ( " + wmiActual + " )";
                                TxtNewItems.Text += "\n";
                            }
                            );
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is shown with the raw setting string, and the loop
                        // continues with the next setting.
                        MessageBox.Show("***ExceptionERR : " + ex.Source + " - " + ex.Message + " - " + ex.GetType() + "\nStrCurrentSetting   : " + StrCurrentSetting);
                    }
                }
            }

            // A final 100 is needed because skipped and unknown items keep the per-item percentage
            // below 100.
            progress?.Report(100);
            await Task.Delay(200);

            Watch_ReadWmiBios.Stop();
            // Written directly, without the dispatcher, after the stopwatch has stopped.
            Str_Watch_ReadWmiBios.Text = Watch_ReadWmiBios.ElapsedMilliseconds.ToString() + " ms";
        }
    }
}
