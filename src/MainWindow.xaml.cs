/*
 * Lets a technician assemble, preview and save a PowerShell script that applies BIOS settings,
 * remember chosen folders between runs, and create a shared CSV log with a live monitor script.
 * RefreshScript sets the editor text to four cached pieces joined in order: _scriptComment,
 * _scriptHeader, _scriptBody and _scriptFooter. Option handlers rebuild the header or footer from
 * the current controls and then call RefreshScript. Folder choices are kept as string values under
 * the LastComputerRegistryPath key in HKCU and seed each dialog, falling back to
 * Settings_PB.MyPath. Expanding the editor animates both script panels together over 450 ms.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;       // Thêm cho Highlighting
using ICSharpCode.AvalonEdit.Highlighting;            // Thêm cho HighlightingManager
using System.Windows.Media;          // Dòng này cực kỳ quan trọng cho Brushes
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace PowerBios
{
    public partial class MainWindow : Window
    {
        // Folder choices and the last computer are stored beside the saved credentials.
        readonly string LastComputerRegistryPath = "SOFTWARE\\_PowerBios";
        string _scriptComment, _scriptHeader, _scriptBody, _scriptFooter;
        string _savedLogFolderText, _savedScriptPathText;
        // One entry per SliderFontSize step (Minimum 0, Maximum 4 in MainWindow.xaml).
        readonly (double Size, FontWeight Weight)[] _fontPresets =
        {
            (11, FontWeights.Normal), (12, FontWeights.Normal), (13, FontWeights.Normal),
            (14, FontWeights.SemiBold), (16, FontWeights.SemiBold)
        };
        // Script editor and generator positions on the window's overlay canvas, matching the
        // Canvas.Left/Top, Width and Height set for them in MainWindow.xaml.
        readonly double ExpandWidth = 880, ExpandHeight = 470;
        readonly double NormalLeft = 905, NormalTop = 345, NormalWidth = 360, NormalHeight = 325;
        readonly double ScriptGenExpandLeft = 905, ScriptGenExpandTop = 5, ScriptGenExpandWidth = 360, ScriptGenExpandHeight = 665;
        readonly double ScriptGenNormalLeft = 905, ScriptGenNormalTop = 5, ScriptGenNormalWidth = 300, ScriptGenNormalHeight = 330;

        /// <summary>
        /// Returns the LastComputer value from the HKCU key, or null when the key or value is
        /// missing or any registry error is thrown.
        /// </summary>
        private string GetLastComputer()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(LastComputerRegistryPath))
                {
                    return key?.GetValue("LastComputer")?.ToString();
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Copies the new-items text, swaps the icon glyph for one second, then puts the copy glyph
        /// back.
        /// </summary>
        private async void BtnCopyLog_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(TxtNewItems.Text);
            TxtCopyIcon.Text = "\uE8FB";  // Icon đã copy
            // Awaiting the delay frees the UI thread, so the window stays responsive while the
            // glyph is swapped.
            await System.Threading.Tasks.Task.Delay(1000);  // Giữ lại 1 giây
            TxtCopyIcon.Text = "\uE16F";  // Quay lại icon Copy  
        }
        private void BtnSaveNewItems_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = "PowerBios_New_Bios_Items_" + Settings_PB.Full_MTM_Name.Substring(0, 4);
            // The name is "NewBiosItems_", today's date as yyyyMMdd, an underscore, then the first
            // four characters of Full_MTM_Name; DefaultExt supplies ".txt".
            dialog.FileName = "NewBiosItems_" + DateTime.Now.ToString("yyyyMMdd") + "_" + Settings_PB.Full_MTM_Name.Substring(0, 4);
            dialog.DefaultExt = ".txt";
            dialog.Filter = "Text files (.txt)|*.txt";

            // A saved folder is used only if it still exists; otherwise the dialog opens in
            // MyPath.
            string lastPath = Get_SavePath_NewItems();
            if (!string.IsNullOrEmpty(lastPath) && Directory.Exists(lastPath))
            {
                dialog.InitialDirectory = lastPath;
            }
            else
            {
                dialog.InitialDirectory = Settings_PB.MyPath;
            }

            if (dialog.ShowDialog() == true)
            {
                // Encoding.UTF8 writes a byte order mark ahead of the text.
                File.WriteAllText(dialog.FileName, TxtNewItems.Text, Encoding.UTF8);
                // The folder is remembered only after a confirmed save; a null directory is stored
                // as an empty string, which the next lookup treats as no saved path.
                SavePath_NewItems(Path.GetDirectoryName(dialog.FileName) ?? "");
            }
        }
        /// <summary>
        /// Returns null when the key is missing or the value is absent or not a string.
        /// </summary>
        private string Get_SavePath_NewItems()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(LastComputerRegistryPath))
            {
                if (key == null) return null;
                return key.GetValue("SavePath_NewItems") as string;
            }
        }
        /// <summary>
        /// CreateSubKey opens the key or creates it, so the first save works on a fresh profile.
        /// </summary>
        private void SavePath_NewItems(string path)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(LastComputerRegistryPath))
            {
                key.SetValue("SavePath_NewItems", path);
            }
        }
        /// <summary>
        /// Moves and resizes the script editor panel, its border and shadow, and resizes the
        /// generator panel beside it, all with the same 450 ms ease-in-out.
        /// </summary>
        private void AnimateScriptPanel(double toLeft, double toTop, double toWidth, double toHeight)
        {
            var ease = new QuadraticEase { EasingMode = EasingMode.EaseInOut };
            var duration = new Duration(TimeSpan.FromMilliseconds(450));

            // Builds a new animation for each property, all sharing one duration and easing so the
            // panels move in step.
            DoubleAnimation Anim(double to) => new DoubleAnimation(to, duration) { EasingFunction = ease };

            // Animations hold their end value by default, so a later direct assignment to these
            // properties will not show while the animation still owns them.
            Canvas_Script.BeginAnimation(Canvas.LeftProperty, Anim(toLeft));
            Canvas_Script.BeginAnimation(Canvas.TopProperty, Anim(toTop));
            Canvas_Script.BeginAnimation(FrameworkElement.WidthProperty, Anim(toWidth));
            Canvas_Script.BeginAnimation(FrameworkElement.HeightProperty, Anim(toHeight));

            Border_Script.BeginAnimation(FrameworkElement.WidthProperty, Anim(toWidth));
            Border_Script.BeginAnimation(FrameworkElement.HeightProperty, Anim(toHeight));

            Shadow_Script.BeginAnimation(FrameworkElement.WidthProperty, Anim(toWidth));
            Shadow_Script.BeginAnimation(FrameworkElement.HeightProperty, Anim(toHeight));

            // Expansion is recognised only by a target top of 10, which is what
            // BtnExpandScript_Click passes; NormalTop must not be 10 or shrinking would take the
            // expanded layout.
            bool isExpand = toTop == 10;

            // Animate Script Generator khi mở rộng Script Editor
            Canvas_ScriptGen.BeginAnimation(Canvas.LeftProperty, Anim(isExpand ? ScriptGenExpandLeft : ScriptGenNormalLeft));
            Canvas_ScriptGen.BeginAnimation(Canvas.TopProperty, Anim(isExpand ? ScriptGenExpandTop : ScriptGenNormalTop));
            Canvas_ScriptGen.BeginAnimation(FrameworkElement.WidthProperty, Anim(isExpand ? ScriptGenExpandWidth : ScriptGenNormalWidth));
            Canvas_ScriptGen.BeginAnimation(FrameworkElement.HeightProperty, Anim(isExpand ? ScriptGenExpandHeight : ScriptGenNormalHeight));
            Border_Script_Generator.BeginAnimation(FrameworkElement.WidthProperty, Anim(isExpand ? ScriptGenExpandWidth : ScriptGenNormalWidth));
            Border_Script_Generator.BeginAnimation(FrameworkElement.HeightProperty, Anim(isExpand ? ScriptGenExpandHeight : ScriptGenNormalHeight));
            Shadow_ScriptGen.BeginAnimation(FrameworkElement.WidthProperty, Anim(isExpand ? ScriptGenExpandWidth : ScriptGenNormalWidth));
            Shadow_ScriptGen.BeginAnimation(FrameworkElement.HeightProperty, Anim(isExpand ? ScriptGenExpandHeight : ScriptGenNormalHeight));

            // The tool dock and BIOS panel fade out while the editor covers them, and fade back in
            // on shrink.
            if (isExpand)
            {
                DockTools.BeginAnimation(UIElement.OpacityProperty, Anim(0));
                DockPanelBios.BeginAnimation(UIElement.OpacityProperty, Anim(0));
            }
            else
            {
                DockTools.BeginAnimation(UIElement.OpacityProperty, Anim(1));
                DockPanelBios.BeginAnimation(UIElement.OpacityProperty, Anim(1));
            }
        }

        // ── Expand / Shrink Script Panel ────────────────────────────
        private void BtnExpandScript_Click(object sender, RoutedEventArgs e)
        {
            // Shadows are shown before the animation starts so they grow with the panels.
            Shadow_Script.Visibility    = Visibility.Visible;
            Shadow_ScriptGen.Visibility = Visibility.Visible;
            // Left and top of 10 place the panel near the corner, and the top of 10 makes
            // AnimateScriptPanel pick the expanded generator layout.
            AnimateScriptPanel(10, 10, ExpandWidth, ExpandHeight);
            BtnExpandScript.Visibility = Visibility.Collapsed;
            BtnShrinkScript.Visibility = Visibility.Visible;
            BtnCloseScript.Visibility  = Visibility.Visible;
            FontControls.Visibility    = Visibility.Visible;
        }

        private void BtnShrinkScript_Click(object sender, RoutedEventArgs e)
        {
            // Shadows stay visible here; the timer below hides them once the shrink has played.
            AnimateScriptPanel(NormalLeft, NormalTop, NormalWidth, NormalHeight);
            BtnExpandScript.Visibility = Visibility.Visible;
            BtnShrinkScript.Visibility = Visibility.Collapsed;
            BtnCloseScript.Visibility  = Visibility.Collapsed;
            FontControls.Visibility    = Visibility.Collapsed;

            // Ẩn shadow sau khi animation hoàn tất
            var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(450) };
            timer.Tick += (s, _) =>
            {
                Shadow_Script.Visibility    = Visibility.Collapsed;
                Shadow_ScriptGen.Visibility = Visibility.Collapsed;
                // Stopping inside the tick makes the timer fire once.
                timer.Stop();
            };
            timer.Start();
        }

        // Font size: (fontSize, fontWeight) — áp dụng cho Export_Script (text editor)
        private void SliderFontSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is truncated to an index into _fontPresets, so the slider range
            // must stay within that array's bounds.
            int idx = (int)SliderFontSize.Value;
            Export_Script.FontSize   = _fontPresets[idx].Size;
            Export_Script.FontWeight = _fontPresets[idx].Weight;
        }

        // Áp dụng theme cho Export_Script từ file .xshd
        private void ApplyPowerShellDarkTheme()
        {
            // Loads the highlighting definition from the app's embedded resources;
            // HighlightingManager.Instance resolves any definitions it references.
            using (var stream = Application.GetResourceStream(new Uri("/PowerBios;component/Resources/PowerShell-Dark.xshd", UriKind.Relative)).Stream)
            using (var reader = new System.Xml.XmlTextReader(stream))
            {
                Export_Script.SyntaxHighlighting =
                    ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(reader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
            }
        }

        /// <summary>
        /// Builds the default script name from the model text. The three listed words and all
        /// spaces are removed from the version text, then the first four characters of the model
        /// name are added. A version text of one removed word plus " X1 Alpha" and a model name
        /// "ABCD1234" give "X1Alpha_ABCD_Set_Bios". A model name shorter than four characters is
        /// used whole.
        /// </summary>
        private void InitScriptFileName()
        {
            string modelName = Str_Model_Version.Text
                .Replace("ThinkPad", "").Replace("ThinkCentre", "").Replace("ThinkStation", "")
                .Replace(" ", "").Trim();
            string modelCode = Str_Model_Name.Text.Length >= 4
                ? Str_Model_Name.Text.Substring(0, 4)
                : Str_Model_Name.Text;
            TxtScriptFileName.Text = modelName + "_" + modelCode + "_Set_Bios";
        }
                
            // Hiện Searching khi giữ chuột trái vào thanh đường dẫn
        private void BtnBrowsePath_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The placeholder is shown only when a saved path exists; the LostMouseCapture
            // handler restores the text once the press ends.
            if (!string.IsNullOrEmpty(GetSavedScriptPath()))
            {
                // The current text is stashed so it can be put back.
                _savedScriptPathText = TxtScriptPath.Text;
                TxtScriptPath.Text = "Searching saved path...";
                TxtScriptPath.Foreground = Brushes.Red;
            }
        }
        // The button releases the mouse at the end of every press, before any Click and before
        // the dialog opens, so the stashed text and normal colour come back here.
        private void BtnBrowsePath_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (TxtScriptPath.Text == "Searching saved path...") { TxtScriptPath.Text = _savedScriptPathText; TxtScriptPath.Foreground = Brushes.Black; }
        }
                private void BtnBrowsePath_Click(object sender, RoutedEventArgs e)
                {
                     var dialog = new CommonOpenFileDialog();
                     dialog.IsFolderPicker = true;
                     dialog.Title = "Select Script Folder";

                     string lastPath = GetSavedScriptPath();
                    if (!string.IsNullOrEmpty(lastPath))
                    {
                        bool dirExists = Directory.Exists(lastPath);
                        if (dirExists)
                        {
                            dialog.InitialDirectory = lastPath;
                        }
                        else
                        {
                            dialog.InitialDirectory = Settings_PB.MyPath;
                        }
                    }
                    else
                    {
                        dialog.InitialDirectory = Settings_PB.MyPath;
                    }

                    // Only a confirmed pick changes the shown path and the stored one; cancelling
                    // keeps the restored text.
                    if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                    {
                        TxtScriptPath.Text = dialog.FileName;
                        SaveScriptPath(dialog.FileName);
                    }
                }

        /// <summary>
        /// Returns null when the key is missing or SavePath_Script is not a string.
        /// </summary>
        private string GetSavedScriptPath()
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(LastComputerRegistryPath))
                    {
                        if (key == null) return null;
                        return key.GetValue("SavePath_Script") as string;
                    }
                }

        
                private void SaveScriptPath(string path)
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(LastComputerRegistryPath))
                    {
                        key.SetValue("SavePath_Script", path);
                    }
                }

        /// <summary>
        /// Checks run in order: both fields filled, folder exists, then the global log fields when
        /// that mode is on. The first failure shows a message and stops without writing.
        /// </summary>
        private void BtnSaveScript_Click(object sender, RoutedEventArgs e)
        {
            string folder = TxtScriptPath.Text.Trim();
            string fileName = TxtScriptFileName.Text.Trim();

            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(fileName))
            {
                MessageBox.Show("Script path and file name must be specified.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!Directory.Exists(folder))
            {
                MessageBox.Show($"Path does not exist:\n{folder}", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The global footer embeds the log folder and file name into $csvPath, so the script
            // is not saved while either is blank.
            if (ChkWriteLog.IsChecked == true && RadGlobal.IsChecked == true)
            {
                if (string.IsNullOrEmpty(TxtLogFolder.Text.Trim()) || string.IsNullOrEmpty(TxtLogGlobalFile.Text.Trim()))
                {
                    MessageBox.Show("Global Log path and file name must be specified.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // ".ps1" is appended, so a name "X1Alpha_ABCD_Set_Bios" in folder F becomes
            // F\X1Alpha_ABCD_Set_Bios.ps1; an existing file of that name is overwritten.
            string filePath = Path.Combine(folder, fileName + ".ps1");
            File.WriteAllText(filePath, Export_Script.Text, Encoding.UTF8);
            MessageBox.Show($"Script saved:\n{filePath}", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Returns an empty string unless the model condition is checked.
        /// </summary>
        private string BuildScriptHeader()
        {
            var sb = new System.Text.StringBuilder();

            if (ChkCondModel.IsChecked == true)
            {
                // $MT is the first four characters of the product name reported by
                // Win32_ComputerSystemProduct.
                sb.AppendLine("$MT = (Get-CimInstance -ClassName Win32_ComputerSystemProduct).Name.Substring(0,4)");
                // The test is a wildcard substring match, so the condition text can list several
                // types. "ABCD,EFGH" accepts a machine reporting ABCD or EFGH; any other type
                // prints a message and exits with code 1 before any setting runs.
                sb.AppendLine("if (\"" + TxtCondModel.Text + "\" -notlike \"*$MT*\") { Write-Host \"Model not supported: $MT\"; exit 1 }");
                sb.AppendLine("Write-Host \"Model Type $MT OK\" -ForegroundColor Green");
                sb.AppendLine();
            }

            return sb.ToString();
        }
        /// <summary>
        /// The footer is rebuilt on every call because it reads several check boxes and text boxes.
        /// The other three pieces are used as cached, so callers that change the header must
        /// rebuild it first.
        /// </summary>
        private void RefreshScript()
        {
            _scriptFooter = BuildScriptFooter();
            Export_Script.Text = _scriptComment + _scriptHeader + _scriptBody + _scriptFooter;
        }
        private void ChkCondModel_Changed(object sender, RoutedEventArgs e)
        {
            _scriptHeader = BuildScriptHeader();
            RefreshScript();
        }
        private void TxtCondModel_TextChanged(object sender, TextChangedEventArgs e)
        {
            _scriptHeader = BuildScriptHeader();
            RefreshScript();
        }
        /// <summary>
        /// Display and pause options affect only the footer, which RefreshScript rebuilds.
        /// </summary>
        private void ChkDisplayLog_Changed(object sender, RoutedEventArgs e) { RefreshScript(); }

        private void ChkAddPause_Changed(object sender, RoutedEventArgs e) { RefreshScript(); }
        /// <summary>
        /// Shows the global log fields; the footer then emits the CSV section instead of the
        /// per-machine one.
        /// </summary>
        private void RadGlobal_Checked(object sender, RoutedEventArgs e)
        {
            Stack_GlobalLog.Visibility = Visibility.Visible;
            RefreshScript();
        }

        private void RadDetail_Checked(object sender, RoutedEventArgs e)
        {
            Stack_GlobalLog.Visibility = Visibility.Collapsed;
            RefreshScript();
        }
        private void BtnBrowseLogFolder_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            dialog.Title = "Select Log Folder";
            string lastPath = GetSavedLogPath();
            if (!string.IsNullOrEmpty(lastPath))
            {
                bool dirExists = Directory.Exists(lastPath);
                if (dirExists)
                {
                    dialog.InitialDirectory = lastPath;
                }
                else
                {
                    dialog.InitialDirectory = Settings_PB.MyPath;
                }
            }
            else
            {
                dialog.InitialDirectory = Settings_PB.MyPath;
            }

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // The new folder flows into the generated script through TxtLogFolder_TextChanged.
                TxtLogFolder.Text = dialog.FileName;
                SaveLogPath(dialog.FileName);
            }
        }
        /// <summary>
        /// Same stash-and-placeholder step as the script path, using SavePath_Log and
        /// _savedLogFolderText.
        /// </summary>
        private void BtnBrowseLogFolder_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(GetSavedLogPath()))
            {
                _savedLogFolderText = TxtLogFolder.Text;
                TxtLogFolder.Text = "Searching saved path...";
                TxtLogFolder.Foreground = Brushes.Red;
            }
       
        }
        // Assigning the text fires TxtLogFolder_TextChanged, which regenerates the footer with
        // the restored folder.
        private void BtnBrowseLogFolder_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (TxtLogFolder.Text == "Searching saved path...") { TxtLogFolder.Text = _savedLogFolderText; TxtLogFolder.Foreground = Brushes.Black; }
        }

        private string GetSavedLogPath()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(LastComputerRegistryPath))
            {
                if (key == null) return null;
                return key.GetValue("SavePath_Log") as string;
            }
        }
        private void SaveLogPath(string path)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(LastComputerRegistryPath))
            {
                key.SetValue("SavePath_Log", path);
            }
        }

        /// <summary>
        /// The emitted PowerShell reads $results, which neither the header nor footer defines, so
        /// the body placed before it must fill that array.
        /// </summary>
        private string BuildScriptFooter()
        {
            // Guards calls made while the window's controls are still being created, when change
            // events can fire before this box exists.
            if (ChkDisplayLog == null) return "";
            var sb = new System.Text.StringBuilder();

            if (ChkDisplayLog.IsChecked == true)
            {
                sb.AppendLine("# ========================================");
                sb.AppendLine("# Display all results");
                sb.AppendLine("# ========================================");
                sb.AppendLine(@"foreach ($res in $results) {");
                // In a wildcard pattern "[[]" matches a literal '[', so lines containing "[Step"
                // print cyan, lines matching "Success" green, and all others red.
                sb.AppendLine(@"    if ($res -like ""*[[]Step*"") {");
                sb.AppendLine(@"        Write-Host $res -ForegroundColor Cyan");
                sb.AppendLine(@"    } elseif ($res -match ""Success"") {");
                sb.AppendLine(@"        Write-Host $res -ForegroundColor Green");
                sb.AppendLine(@"    } else {");
                sb.AppendLine(@"        Write-Host $res -ForegroundColor Red");
                sb.AppendLine(@"    }");
                sb.AppendLine(@"}");
                sb.AppendLine(@"Write-Host """"");
                sb.AppendLine();
            }

            // Writes one log per machine, named MT_COMPUTERNAME_yyyy-MM-dd_HH-mm.log. A machine of
            // type ABCD named PC01 gets a file beginning "ABCD_PC01_" in the chosen folder.
            if (ChkWriteLog.IsChecked == true && RadDetail.IsChecked == true)
            {
                sb.AppendLine("# ========================================");
                sb.AppendLine("# Detail Log");
                sb.AppendLine("# ========================================");
                sb.AppendLine(@"$csp      = Get-CimInstance -ClassName Win32_ComputerSystemProduct");
                sb.AppendLine(@"$bios     = Get-CimInstance -ClassName Win32_BIOS");
                sb.AppendLine(@"$MT       = $csp.Name.Substring(0,4)");
                sb.AppendLine(@"$serial   = $csp.IdentifyingNumber");
                // Removes the word "Version" from the BIOS version string before it is logged.
                sb.AppendLine(@"$biosVer  = $bios.SMBIOSBIOSVersion -replace ""Version"", """"");
                sb.AppendLine(@"$biosDate = $bios.ReleaseDate.ToString(""yyyy-MM-dd"")");
                sb.AppendLine(@"$logFile  = $MT + ""_"" + $env:COMPUTERNAME + ""_"" + (Get-Date -Format ""yyyy-MM-dd_HH-mm"") + "".log""");
                // The folder text is inserted verbatim between double quotes and joined to the
                // file name with a backslash.
                sb.AppendLine(@"$logPath  = """ + TxtLogFolder.Text.Trim() + @"\"" + $logFile");
                // The first write has no -Append, so it creates or replaces the file; every later
                // line appends.
                sb.AppendLine(@"""Machine    : "" + $env:COMPUTERNAME | Out-File $logPath -Encoding UTF8");
                sb.AppendLine(@"""Serial     : "" + $serial | Out-File $logPath -Append -Encoding UTF8");
                sb.AppendLine(@"""MTM        : "" + $MT | Out-File $logPath -Append -Encoding UTF8");
                sb.AppendLine(@"""BIOS Ver   : "" + $biosVer | Out-File $logPath -Append -Encoding UTF8");
                sb.AppendLine(@"""BIOS Date  : "" + $biosDate | Out-File $logPath -Append -Encoding UTF8");
                sb.AppendLine(@""""" | Out-File $logPath -Append -Encoding UTF8");
                sb.AppendLine(@"$results | Out-File $logPath -Append -Encoding UTF8");
                sb.AppendLine();
            }

            // Builds one semicolon-separated row per run and appends it to the shared CSV.
            if (ChkWriteLog.IsChecked == true && RadGlobal.IsChecked == true)
            {
                sb.AppendLine("# ========================================");
                sb.AppendLine("# Global Log");
                sb.AppendLine("# ========================================");
                sb.AppendLine(@"$csvValues2 = """"");
                sb.AppendLine(@"foreach ($res in $results) {");
                // Supervisor and Global Save lines keep only the text after their last colon.
                sb.AppendLine(@"    if ($res -like ""*Supervisor*"") {");
                sb.AppendLine(@"        $csvValues2 += "";"" + $res.Split("":"")[-1].Trim()");
                sb.AppendLine(@"    } elseif ($res -like ""*Global Save*"") {");
                sb.AppendLine(@"        $csvValues2 += "";"" + $res.Split("":"")[-1].Trim()");
                // "[Step" lines add no field. A success line keeps the text between the first '='
                // and the next colon, so "X=Enable: Success" adds "Enable". Any other line keeps
                // the text after its last colon, so "X: Invalid" adds "Invalid".
                sb.AppendLine(@"    } elseif ($res -notlike ""*[[]Step*"") {");
                sb.AppendLine(@"        if ($res -like ""*: Success*"") {");
                sb.AppendLine(@"            $csvValues2 += "";"" + $res.Split(""="")[1].Split("":"")[0].Trim()");
                sb.AppendLine(@"        } else {");
                sb.AppendLine(@"            $csvValues2 += "";"" + $res.Split("":"")[-1].Trim()");
                sb.AppendLine(@"        }");
                sb.AppendLine(@"    }");
                sb.AppendLine(@"}");
                sb.AppendLine(@"$biosObj    = Get-CimInstance -ClassName Win32_ComputerSystemProduct -Namespace root\CIMV2");
                sb.AppendLine(@"$serial     = $biosObj.IdentifyingNumber");
                sb.AppendLine(@"$MT         = $biosObj.Name.Substring(0,4)");
                // The row opens with four fixed fields (computer name, serial, type, timestamp),
                // the same four the monitor prints in white.
                sb.AppendLine(@"$csvValues1 = $env:COMPUTERNAME + "";"" + $serial + "";"" + $MT + "";"" + (Get-Date -Format ""yyyy-MM-dd HH:mm"")");
                sb.AppendLine(@"$csvValues  = $csvValues1 + $csvValues2");
                sb.AppendLine(@"$csvPath = """ + TxtLogFolder.Text.Trim() + @"\" + TxtLogGlobalFile.Text.Trim() + @".csv""");
                // Several machines may append to the same shared file at once. A failed write is
                // retried up to five times after a random pause of 100 to 499 ms. After the fifth
                // failure the loop ends and the row is not written.
                sb.AppendLine(@"$retries = 0");
                sb.AppendLine(@"while ($retries -lt 5) {");
                sb.AppendLine(@"    try { [System.IO.File]::AppendAllText($csvPath, $csvValues + ""`n""); break }");
                sb.AppendLine(@"    catch { $retries++; Start-Sleep -Milliseconds (Get-Random -Minimum 100 -Maximum 500) }");
                sb.AppendLine(@"}");
                sb.AppendLine();
            }

            // The pause is emitted last so every earlier output stays on screen.
            if (ChkAddPause.IsChecked == true)
            {
                sb.AppendLine(@"Read-Host ""Press Enter to continue...""");
            }

            return sb.ToString();
        }
        /// <summary>
        /// Creates the shared CSV holding only the header line, remembers its folder, and writes a
        /// matching monitor script beside it.
        /// </summary>
        private void BtnCreateGlobalLog_Click(object sender, RoutedEventArgs e)
        {
            string folder = TxtLogFolder.Text.Trim();
            string fileName = TxtLogGlobalFile.Text.Trim();

            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(fileName))
            {
                MessageBox.Show("Please specify a folder and a file name.", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!Directory.Exists(folder))
            {
                MessageBox.Show($"Folder does not exist:\n{folder}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string csvPath = Path.Combine(folder, fileName + ".csv");

            // An existing CSV is never overwritten, and returning here also skips regenerating its
            // monitor script.
            if (File.Exists(csvPath))
            {
                MessageBox.Show($"File already exists:\n{csvPath}", "Info",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            File.WriteAllText(csvPath, _csvHeader + Environment.NewLine, Encoding.UTF8);
            SaveGlobalLogPath(folder);
            MessageBox.Show($"Log file created:\n{csvPath}", "Success",
                MessageBoxButton.OK, MessageBoxImage.Information);

            // Tạo file monitor kèm theo
            string monitorPath = Path.Combine(folder, fileName + "_Monitor.ps1");
            var mb = new System.Text.StringBuilder();
            // Get-Content -Wait keeps printing lines as they are appended. Any line containing
            // "MachineName" is shown as a header, so data rows must not contain that word.
            mb.AppendLine(@"Get-Content """ + csvPath + @""" -Wait | ForEach-Object {");
            mb.AppendLine(@"    if ($_ -match ""MachineName"") {");
            mb.AppendLine(@"        Write-Host $_ -ForegroundColor Yellow");
            mb.AppendLine(@"    } else {");
            mb.AppendLine(@"        $fields = $_.Split("";"")");
            mb.AppendLine(@"        for ($i = 0; $i -lt $fields.Count; $i++) {");
            // The four fixed fields print white. Later fields print red when they match Invalid,
            // Error, Busy or Denied, otherwise green. The semicolons are printed back between
            // fields.
            mb.AppendLine(@"            if ($i -lt 4) {");
            mb.AppendLine(@"                Write-Host $fields[$i] -ForegroundColor White -NoNewline");
            mb.AppendLine(@"            } elseif ($fields[$i] -match ""Invalid|Error|Busy|Denied"") {");
            mb.AppendLine(@"                Write-Host $fields[$i] -ForegroundColor Red -NoNewline");
            mb.AppendLine(@"            } else {");
            mb.AppendLine(@"                Write-Host $fields[$i] -ForegroundColor Green -NoNewline");
            mb.AppendLine(@"            }");
            mb.AppendLine(@"            if ($i -lt $fields.Count - 1) { Write-Host "";"" -NoNewline }");
            mb.AppendLine(@"        }");
            mb.AppendLine(@"        Write-Host """"");
            mb.AppendLine(@"    }");
            mb.AppendLine("}");
            File.WriteAllText(monitorPath, mb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Returns null when the key is missing or SavePath_GlobalLog is not a string.
        /// </summary>
        private string GetSavedGlobalLogPath()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(LastComputerRegistryPath))
            {
                if (key == null) return null;
                return key.GetValue("SavePath_GlobalLog") as string;
            }
        }

        private void SaveGlobalLogPath(string path)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(LastComputerRegistryPath))
            {
                key.SetValue("SavePath_GlobalLog", path);
            }
        }

        private void ChkWriteLog_Changed(object sender, RoutedEventArgs e)
        {
            // Skips the call that can arrive while the window is still being created and the log
            // area does not exist yet.
            if (Stack_LogArea2 == null) return;
            // The log options can be edited only while writing a log is switched on.
            Stack_LogArea2.IsEnabled = ChkWriteLog.IsChecked == true;
            RefreshScript();
        }
        /// <summary>
        /// Every keystroke regenerates the footer, so the paths embedded in the script always match
        /// the text boxes.
        /// </summary>
        private void TxtLogFolder_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshScript();
        }

        private void TxtLogGlobalFile_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshScript();
        }
     
    private void ImgOpenScriptFolder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Explorer opens only for a folder that exists; otherwise the click does nothing.
            string folder = TxtScriptPath.Text.Trim();
            if (Directory.Exists(folder))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = folder,
                    UseShellExecute = true
                });
            }
        }

        private void ImgOpenLogFolder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string folder = TxtLogFolder.Text.Trim();
            if (Directory.Exists(folder))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = folder,
                    UseShellExecute = true
                });
            }
        }
        /// <summary>
        /// Shows the loading overlay, resets the bar to a 0–100 range, then runs SuiteReadWmiBios
        /// with the item count. The short delays keep the overlay on screen long enough to be seen.
        /// </summary>
        public async System.Threading.Tasks.Task ReadWmiBios() {
            await System.Threading.Tasks.Task.Delay(500);

            Loading_WMI.Visibility = Visibility.Visible;
            int totalItems = GetBiosItemCount();
            Progress_Bios.Value = 0;
            Progress_Bios.Maximum = 100;

            await RefreshUI();
    
            await System.Threading.Tasks.Task.Delay(500);

            // Progress<int> captures the UI thread's context when created here, so each reported
            // percentage updates the bar on the UI thread.
            var progress = new System.Progress<int>(percentage =>
            {
                Progress_Bios.Value = percentage;
            });

            await SuiteReadWmiBios(progress, totalItems);
            await System.Threading.Tasks.Task.Delay(700);
            Loading_WMI.Visibility = Visibility.Collapsed;

        }

    }
}
