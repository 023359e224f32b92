/*
 * Builds the on-screen control for one firmware setting inside a menu panel that must already
 * exist, creating the setting's submenu section and title heading the first time each is needed
 * and reusing them for later items. Each call adds a row with a label, a selection checkbox and
 * help text, then a value control chosen by the item type: a text box for times, a combo box for
 * choice lists, a switch for two-state enable lists, or a full boot-order editor with a canvas,
 * drop zone and device lists. Elements are registered under names built from the item, submenu and
 * title text, so other handlers can find them with FindName, and some of those names are also
 * recorded in ToDeleteDict. Each submenu's running content height is summed in SubMenuHeightdict
 * and copied into the section panel's Tag, while the panel itself stays at its 18-pixel header
 * height. Items should arrive in display order, since new rows go at the end of their section or
 * just before their title's hidden marker.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Management;
using System.Collections.Generic;
using Path = System.IO.Path;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using ICSharpCode.AvalonEdit;
using System.Windows.Media.Animation;

namespace PowerBios
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {  
        // TestMode colours the layout regions; it stays off in use.
        readonly bool TestMode = false;
        // Generated names to remove on refresh ("action,name"), and each submenu's summed height.
        Dictionary<string, string> ToDeleteDict = new Dictionary<string, string>();
        Dictionary<string, int> SubMenuHeightdict = new Dictionary<string, int>();

        /// <summary>
        /// Builds one setting row. MyType picks the value control (Time, Drop, Toggle, Boot;
        /// anything else gets an error label), MyList is the comma-separated choice list, MyActual
        /// the current value, and MyDisabled disables the controls only when it is exactly "Yes".
        /// MyMenu must name a WrapPanel registered as Wrap_Menu_&lt;MyMenu&gt;; otherwise nothing
        /// is built and a message box reports the missing menu.
        /// </summary>
        private void CreateBiosItem(string MyItem, string MyActual, string MyName, string MyMenu, string MySubMenu, string MyTitle, string MyType, string MyDefault, string MyList, string MyHelp, string MyDisabled)
        {
            // Derives the name suffix used by every per-item element by deleting spaces and the
            // listed punctuation, so "Boot Mode (UEFI)" becomes "BootModeUEFI". Two items whose
            // text differs only in these characters get the same suffix, and the
            // unregister-before-register steps below then hand the shared names to the later item.
            string MyElement = MyItem.Replace(" ", "").Replace("-", "").Replace("<", "").Replace(">", "").Replace("(", "").Replace(")", "").Replace(".", "").Replace(":", "").Replace("/", "").Replace("[", "").Replace("]", "");
          
            // FindName returns null when no such name is registered; the type pattern below then
            // fails and control goes to the error message at the end.
            var tmpMenu = StackPanelBios.FindName("Wrap_Menu_" + MyMenu);

            if (tmpMenu is WrapPanel theMenu)
            {
                // Keys combine the action and the element name, e.g. "ToRemove,Wrap_Menu_Main",
                // with the action repeated as the value. The ContainsKey check keeps the key from
                // being added again as more items for the same menu arrive. Names not recorded in
                // ToDeleteDict, such as Actual_ or Count_, rely on the unregister-before-register
                // checks instead.
                if (!ToDeleteDict.ContainsKey("ToRemove,Wrap_Menu_" + MyMenu))
                    ToDeleteDict.Add("ToRemove,Wrap_Menu_" + MyMenu, "ToRemove");

                // Throughout this method TestMode only sets background colours and grid lines,
                // which makes the layout regions visible.
                if(TestMode)
                    theMenu.Background = Brushes.LightBlue;
                // The menu itself holds an item with no section; it is replaced whenever a section
                // panel is found or created below.
                WrapPanel mySubMenu = theMenu;

                // Submenu and title names replace characters with underscores rather than deleting
                // them, and a submenu name starts with its menu, so "Power Management" in menu
                // Config maps to the panel name Wrap_Config_Power_Management and to the same
                // SubMenuHeightdict key.
                string MySubMenuName = MyMenu + "_" + MySubMenu.Replace(" ", "_").Replace("®", "_").Replace("™", "_").Replace("/", "_").Replace("-", "_");
                // Reuse check: the first item of a submenu creates and registers the panel under
                // this name, and later items of the same submenu find it here and are added to it.
                var tmpSubMenu = StackPanelBios.FindName("Wrap_" + MySubMenuName);

                if (tmpSubMenu is WrapPanel)
                {
                    mySubMenu = (WrapPanel)tmpSubMenu;
                }
                else if (MySubMenu.Length > 0)
                {
                    // Outer frame of a new section, as wide as the header strip inside it.
                    Border mainsubmenuborder = new Border();
                        mainsubmenuborder.BorderBrush = Brushes.Transparent;
                        mainsubmenuborder.BorderThickness = new Thickness(2);
                        mainsubmenuborder.Width = 470;
                        mainsubmenuborder.Margin = new Thickness(0, 0, 0, 5);

                        // Registered so the frame can be found by name; the ToUnregister entry
                        // records that this name has to be unregistered later.
                        theMenu.RegisterName("Border_" + MySubMenuName, mainsubmenuborder);
                        if (!ToDeleteDict.ContainsKey("ToUnregister,Border_" + MySubMenuName))
                            ToDeleteDict.Add("ToUnregister,Border_" + MySubMenuName, "ToUnregister");

                        // Boot-order sections go to the top of the menu instead of the end. Boot,
                        // Primary Boot Sequence, BootOrder and Boot Priority Order are inserted at
                        // index 0; Error and Automatic Boot Sequence at index 1, just after the
                        // section already at the top. Inserting at 1 needs at least one child in
                        // the menu already, or Insert throws. Each of the six names tested here
                        // has its own insert below.
                        if (MySubMenu == "Boot" || MySubMenu == "Primary Boot Sequence" || MySubMenu == "Error Boot Sequence" || MySubMenu == "Automatic Boot Sequence" || MySubMenu == "BootOrder" || MySubMenu == "Boot Priority Order")
                        {
                            if (MySubMenu == "Boot")
                                theMenu.Children.Insert(0, mainsubmenuborder);
                            if (MySubMenu == "Primary Boot Sequence")
                                theMenu.Children.Insert(0, mainsubmenuborder);
                            if (MySubMenu == "BootOrder")
                                theMenu.Children.Insert(0, mainsubmenuborder);
                            if (MySubMenu == "Boot Priority Order")
                               theMenu.Children.Insert(0, mainsubmenuborder);
                            if (MySubMenu == "Error Boot Sequence")
                                theMenu.Children.Insert(1, mainsubmenuborder);
                            if (MySubMenu == "Automatic Boot Sequence")
                                theMenu.Children.Insert(1, mainsubmenuborder);
                        }
                        else
                        {
                            // All other sections keep the order in which their first items arrive.
                            theMenu.Children.Add(mainsubmenuborder);
                        }

                        // Add a border panel to it
                        WrapPanel submenuborder = new WrapPanel();

                        // Vertical, so the header, headings, item rows and boot grids stack in one
                        // column.
                        submenuborder.Orientation = Orientation.Vertical;

                    // The section starts collapsed to its 18-pixel header; the full content height
                    // is summed separately in SubMenuHeightdict and placed in Tag at the end of
                    // the method.
                    submenuborder.Height = 18;

                        submenuborder.Name = "Wrap_" + MySubMenuName;
                        // RegisterName throws when the name is already in use in the scope, so the
                        // panel is registered only while the name is still free.
                        if (theMenu.FindName("Wrap_" + MySubMenuName) == null)
                        {
                            theMenu.RegisterName("Wrap_" + MySubMenuName, submenuborder);
                        }
                        if (!ToDeleteDict.ContainsKey("ToUnregister," + "Wrap_" + MySubMenuName))
                            ToDeleteDict.Add("ToUnregister,Wrap_" + MySubMenuName, "ToUnregister");

                    mainsubmenuborder.Child = submenuborder;

                        // Header strip of the section: the whole strip, not only its text, reacts
                        // to hover and runs ToggleWrapMenu on a left click.
                        StackPanel expandborder = new StackPanel();
                        expandborder.Width = 470;
                        expandborder.Background = Brushes.White;
                        expandborder.Orientation = Orientation.Horizontal;
                        expandborder.MouseEnter += WrapPanel_MouseEnter;
                        expandborder.MouseLeave += WrapPanel_MouseLeave;
                        expandborder.MouseLeftButtonDown += ToggleWrapMenu;
                        submenuborder.Children.Add(expandborder);

                        TextBlock mySubTitle = new TextBlock();
                        mySubTitle.Text = MySubMenu;
                        mySubTitle.FontFamily = new FontFamily("Calibri");
                        mySubTitle.FontSize = 14;
                        mySubTitle.FontWeight = FontWeights.SemiBold;
                        mySubTitle.Foreground = new SolidColorBrush(Color.FromArgb(255, 62, 141, 221));
                        mySubTitle.Height = 18;
                        mySubTitle.Cursor = Cursors.Hand;
                        mySubTitle.Padding = new Thickness(5, 0, 0, 0);
                        expandborder.Children.Add(mySubTitle);

                        // Starts the section's height total with 23 for the header. Add throws on
                        // an existing key, so this depends on no panel named Wrap_<name> having
                        // been found for this submenu earlier.
                        SubMenuHeightdict.Add(MySubMenuName, 23);

                        // From here on the item's row is built into the new section.
                        mySubMenu = submenuborder;

                        // Counter badge beside the header text, created hidden and showing 0; it
                        // is registered under Border_Count_ and Count_ names so it can be looked
                        // up and updated by name.
                        Border countBorder = new Border();
                        countBorder.Background = Brushes.Blue;
                        countBorder.MinWidth = 5;
                        countBorder.Height = 11;
                        countBorder.CornerRadius = new CornerRadius(4);
                        countBorder.Padding = new Thickness(3, 0, 3, 0);
                        countBorder.Margin = new Thickness(5, 0, 0, 4);
                        countBorder.HorizontalAlignment = HorizontalAlignment.Left;
                        countBorder.Visibility = Visibility.Collapsed;
                        countBorder.Name = "Border_Count_" + MySubMenuName;
                        // An earlier registration of the same name is removed first because
                        // RegisterName throws on a name already in use; every named element below
                        // follows this pattern, so the newest element always takes the name.
                        if (theMenu.FindName("Border_Count_" + MySubMenuName) != null)
                        {
                            theMenu.UnregisterName("Border_Count_" + MySubMenuName);
                        }
                        theMenu.RegisterName("Border_Count_" + MySubMenuName, countBorder);
                        expandborder.Children.Add(countBorder);

                        TextBlock countText = new TextBlock();
                        countText.FontSize = 9;
                        countText.FontFamily = new FontFamily("Arial");
                        countText.FontWeight = FontWeights.DemiBold;
                        countText.Foreground = Brushes.White;
                        countText.Text = "0";
                        countText.Name = "Count_" + MySubMenuName;
                        if (theMenu.FindName("Count_" + MySubMenuName) != null)
                        {
                            theMenu.UnregisterName("Count_" + MySubMenuName);
                        }
                        theMenu.RegisterName("Count_" + MySubMenuName, countText);
                        countBorder.Child = countText;

                }
                if (MyTitle.Length > 0)
                {
                    //Title Generation
                    string titleName = "Title_" + MyTitle.Replace(" ", "_").Replace("®", "_").Replace("™", "_").Replace("/", "_").Replace("-", "_");
                    // A heading is built only once per section: the first item carrying this title
                    // creates it, and later items with the same title go straight to adding their
                    // rows.
                    if (!mySubMenu.Children.OfType<TextBlock>().Any(tb => tb.Name == titleName))
                    {
                        // A stale registration under the same name is removed through the window
                        // before the new heading claims it; an exception from the removal is
                        // ignored so building continues.
                        if (StackPanelBios.FindName(titleName) != null)
                        {
                            try
                            {
                                this.UnregisterName(titleName);
                            }
                            catch { }
                        }

                        TextBlock myTitle = new TextBlock();
                        myTitle.Text = MyTitle;
                        myTitle.FontFamily = new FontFamily("Calibri");
                        myTitle.FontWeight = FontWeights.Bold;
                        myTitle.FontSize = 12;
                        myTitle.Foreground = Brushes.Purple;
                        myTitle.Height = 18;
                        if (TestMode)
                            myTitle.Background = Brushes.LightYellow;
                        // Each new heading adds 23 to the section's height total.
                        if (MySubMenu.Length > 0)
                            SubMenuHeightdict[MySubMenuName] += 23;
                        myTitle.Width = 250;
                        myTitle.HorizontalAlignment = HorizontalAlignment.Left;
                        myTitle.VerticalAlignment = VerticalAlignment.Bottom;
                        myTitle.Cursor = Cursors.Arrow;
                        // The negative bottom margin pulls the first row up closer to the heading.
                        myTitle.Margin = new Thickness(10, 10, 0, -5);
                        myTitle.Name = titleName;
                        // Headings are registered through the window itself, whereas section parts
                        // are registered through theMenu.
                        this.RegisterName(titleName, myTitle);
                        if (!ToDeleteDict.ContainsKey("ToUnregister," + titleName))
                            ToDeleteDict.Add("ToUnregister," + titleName, "ToUnregister");

                        // Hidden marker whose Text is the title name. Rows carrying this title are
                        // inserted just before it, so it stays last in the title's group: heading,
                        // row 1, row 2, marker.
                        TextBlock tmpNameBlock = new TextBlock();
                        tmpNameBlock.Text = titleName;
                        tmpNameBlock.FontSize = 14;
                        tmpNameBlock.Visibility = Visibility.Collapsed;

                        if (MySubMenu.Length > 0)
                        {
                            mySubMenu.Children.Add(myTitle);
                            mySubMenu.Children.Add(tmpNameBlock);
                        }
                        else {
                            // Outside a section the heading and its marker go straight into the
                            // menu.
                            theMenu.Children.Add(myTitle);
                            theMenu.Children.Add(tmpNameBlock);
                        }
                    }

                }

                // Row layout: row 0 holds the label, selection checkbox and value control; row 1
                // holds the help text under all three.
                Grid newGrid = new Grid();
                newGrid.Width = 450;
                newGrid.ShowGridLines = false;
                if (TestMode)
                    newGrid.ShowGridLines = true;
                newGrid.Background = new SolidColorBrush(Colors.Transparent);
                newGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Pixel) });
                // Row 1 has a zero star height, so it gets no share of the space and the help
                // stays out of view until the row definition is changed; the help's natural height
                // is kept in this row's Tag below.
                newGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Star) });
                newGrid.HorizontalAlignment = HorizontalAlignment.Left;
                newGrid.VerticalAlignment = VerticalAlignment.Top;
                // Titled rows are indented 20 pixels and use a first column 20 narrower, so 20 +
                // 215 = 235 matches the untitled first column of 235 and the checkbox and value
                // columns line up.
                if (MyTitle.Length > 0)
                {
                    newGrid.Margin = new Thickness(20, 0, 0, 5);
                    newGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(215, GridUnitType.Pixel) });
                    newGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30, GridUnitType.Pixel) });
                    newGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(180, GridUnitType.Pixel) });
                    string titleName = "Title_" + MyTitle.Replace(" ", "_").Replace("®", "_").Replace("™", "_").Replace("/", "_").Replace("-", "_");
                    // Finds the title's marker by its Text and inserts the row in front of it.
                    // With heading, row A and marker at indices 0 to 2, the new row goes to index
                    // 2 and the marker moves to 3.
                    for (int child = 0; child < mySubMenu.Children.Count; child++)
                        if (mySubMenu.Children[child] is TextBlock subMenu && subMenu.Text == titleName)
                        {
                            mySubMenu.Children.Insert(child, newGrid);
                            break;
                        }
                }
                else
                {
                    newGrid.Margin = new Thickness(0, 5, 0, 0);
                    newGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(235, GridUnitType.Pixel) });
                    newGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30, GridUnitType.Pixel) });
                    newGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(180, GridUnitType.Pixel) });
                    // Untitled rows go to the end of their section, or of the menu when there is
                    // no section.
                    if (MySubMenu.Length > 0)
                        mySubMenu.Children.Add(newGrid);
                    else
                        theMenu.Children.Add(newGrid);

                }

                TextBlock itemTitle = new TextBlock();
                itemTitle.Text = MyName;
                itemTitle.FontFamily = new FontFamily("Calibri");
                itemTitle.FontWeight = FontWeights.SemiBold;
                itemTitle.FontSize = 12;
                itemTitle.Foreground = Brushes.Black;
                // Disabled items keep their label, shown grey and italic; the checkbox and value
                // control are disabled further down.
                if (MyDisabled == "Yes")
                {
                    itemTitle.Foreground = Brushes.Gray;
                    itemTitle.FontStyle = FontStyles.Italic;
                }
                if (TestMode)
                    itemTitle.Background = Brushes.LightCoral;
                itemTitle.Height = 16;
                // Inside a section the label adds 20 to the height total and opens help through
                // ShowHelp; labels placed directly in the menu use ShowItemHelp instead.
                if (MySubMenu.Length > 0)
                {
                    SubMenuHeightdict[MySubMenuName] += 20;
                    itemTitle.MouseLeftButtonDown += ShowHelp;
                }
                else { itemTitle.MouseLeftButtonDown += ShowItemHelp; }

                itemTitle.Width = 210;
                itemTitle.HorizontalAlignment = HorizontalAlignment.Left;
                itemTitle.VerticalAlignment = VerticalAlignment.Bottom;
                itemTitle.Cursor = Cursors.Hand;
                itemTitle.Margin = new Thickness(10, 0, 0, 0);
                Grid.SetRow(itemTitle, 0);
                Grid.SetColumn(itemTitle, 0);
                newGrid.Children.Add(itemTitle);

                // FindResource throws when the key is not found, which also holds for the
                // ComboBoxBios and CheckBoxStyle1 styles looked up below.
                Style styleCheckbox = FindResource("SelectCheckboxStyle") as Style;

                CheckBox selectItem = new CheckBox();
                // Name uses the stripped suffix while Tag keeps the raw item text with the same
                // prefix, so the original item name can still be read from the checkbox. Unlike
                // the value controls, the checkbox is not passed to RegisterName.
                selectItem.Name = "Select_" + MyElement;
                selectItem.Tag = "Select_" + MyItem;
                selectItem.Style = styleCheckbox;
                selectItem.Opacity = 0.2;
                Grid.SetRow(selectItem, 0);
                Grid.SetColumn(selectItem, 1);
                selectItem.HorizontalAlignment = HorizontalAlignment.Left;
                selectItem.Click += SelectItem_Click;
                selectItem.MouseEnter+= CheckBox_MouseEnter;
                selectItem.MouseLeave += CheckBox_MouseLeave;
                if (MyDisabled == "Yes")
                {
                    // Disabled items still get a checkbox, but it cannot be clicked, so they
                    // cannot be selected.
                    selectItem.IsEnabled = false;
                }
                newGrid.Children.Add(selectItem);


                TextBlock itemHelp = new TextBlock();
                itemHelp.TextWrapping = TextWrapping.Wrap;

                // ParseHelp turns the raw help string into inline runs, which are appended to the
                // block.
                itemHelp.Inlines.AddRange(ParseHelp(MyHelp));
                itemHelp.FontFamily = new FontFamily("Calibri");
                itemHelp.FontSize = 10;
                itemHelp.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                if (TestMode)
                    itemHelp.Background = Brushes.WhiteSmoke;
                itemHelp.Width = 400;
                itemHelp.HorizontalAlignment = HorizontalAlignment.Left;

                // Inside a section the help adds 5 to the height total; outside one it starts
                // collapsed.
                if (MySubMenu.Length > 0)
                {
                    SubMenuHeightdict[MySubMenuName] += 5;
                    itemHelp.MouseLeftButtonDown += ShowHelp;
                }
                else
                {
                    itemHelp.Visibility = Visibility.Collapsed;
                    itemHelp.MouseLeftButtonDown += ShowItemHelp;
                }
                // Titled rows narrow the help from 400 to 370 pixels to allow for their extra
                // indent.
                if (MyTitle.Length > 0)
                    itemHelp.Width = 370;

                itemHelp.Cursor = Cursors.Hand;
                itemHelp.Margin = new Thickness(30, 0, 0, 0);

                Grid.SetRow(itemHelp, 1);
                Grid.SetColumn(itemHelp, 0);
                // Spans all three columns so the help text runs under the label, checkbox and
                // value control.
                Grid.SetColumnSpan(itemHelp, 3);
                newGrid.Children.Add(itemHelp);

                // Measuring with unlimited space leaves the fixed width to decide the wrapping, so
                // DesiredSize.Height is the height of the wrapped text. It is rounded up before
                // being stored: a measured 27.4 pixels is kept as 28.
                itemHelp.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                newGrid.RowDefinitions[1].Tag = Math.Ceiling(itemHelp.DesiredSize.Height);

                // Chooses the value control by the exact, case-sensitive type text. Each branch
                // that builds a value registers it as Actual_<suffix>, but as a TextBox, ComboBox,
                // CheckBox or, for boot lists, a TextBlock, so code that reads values back by that
                // name meets a different control type per item type.
                switch (MyType)
                {
                    // Free-text time value: a bordered TextBox holding MyActual as given, with no
                    // format enforced here.
                    case "Time":
                        Border timeBorder = new Border();
                        timeBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 62, 141, 221));
                        timeBorder.Background = new SolidColorBrush(Color.FromArgb(32, 206, 206, 206));
                        timeBorder.BorderThickness = new Thickness(1);
                        timeBorder.Margin = new Thickness(0, 0, 0, 0);
                        timeBorder.CornerRadius = new CornerRadius(3);
                        timeBorder.HorizontalAlignment = HorizontalAlignment.Left;
                        timeBorder.MinWidth = 60;
                        timeBorder.MaxWidth = 150;
                        timeBorder.Height = 20;
                        Grid.SetRow(timeBorder, 0);
                        Grid.SetColumn(timeBorder, 2);
                        newGrid.Children.Add(timeBorder);

                        TextBox timeBox = new TextBox();
                        timeBox.Name = "Actual_" + MyElement;
                        if (theMenu.FindName("Actual_" + MyElement) != null)
                        {
                            theMenu.UnregisterName("Actual_" + MyElement);
                        }
                        theMenu.RegisterName("Actual_" + MyElement, timeBox);
                        timeBox.Text = MyActual;
                        timeBox.FontSize = 15;
                        timeBox.Height = 20;
                        timeBox.MinWidth = 60;
                        timeBox.MaxWidth = 140;
                        timeBox.Background = Brushes.Transparent;
                        timeBox.BorderThickness = new Thickness(0);
                        timeBox.Margin = new Thickness(1, -3, 0, 0);
                        timeBox.Padding = new Thickness(0);
                        timeBox.VerticalAlignment = VerticalAlignment.Top;
                        timeBox.HorizontalAlignment = HorizontalAlignment.Left;
                        timeBorder.Child = timeBox;
                        if (MyDisabled == "Yes")
                        {
                            timeBox.IsEnabled = false;
                            timeBox.Opacity = 0.5;
                        }
                        break;
                    case "Drop":

                        //Combobox Num
                        Style LargeComboBoxCursorStyle = FindResource("ComboBoxBios") as Style;


                        ComboBox comboNum = new ComboBox();
                        comboNum.Style = LargeComboBoxCursorStyle;
                        comboNum.Name = "Actual_" + MyElement;
                        if (theMenu.FindName("Actual_" + MyElement) != null)
                        {
                            theMenu.UnregisterName("Actual_" + MyElement);
                        }
                        theMenu.RegisterName("Actual_" + MyElement, comboNum);
                        comboNum.Height = 20;
                        if (MyTitle.Length > 0)
                            comboNum.Width = 180;
                        else
                            comboNum.Width = 180;
                        comboNum.Margin = new Thickness(0, 0, 0, 0);
                        comboNum.VerticalAlignment = VerticalAlignment.Top;
                        comboNum.HorizontalAlignment = HorizontalAlignment.Left;
                        // The handler is attached before the choices are added and the current
                        // value selected, so ComboChanged can also run for that initial selection.
                        comboNum.SelectionChanged += ComboChanged;
                        // Each comma-separated entry becomes one choice, spaces kept; an empty
                        // list yields a single empty choice. The entry equal to MyActual (exact,
                        // case-sensitive) is selected, and if none matches the box shows no
                        // selection. With "Auto,On,Off" and actual "On", the second entry is
                        // selected.
                        string[] arrItems = MyList.Split(',');
                        foreach (string value in arrItems)
                        {
                            comboNum.Items.Add(value);
                            if (value == MyActual)
                            {
                                comboNum.SelectedValue = value;
                            }
                        }

                        Grid.SetRow(comboNum, 0);
                        Grid.SetColumn(comboNum, 2);
                        newGrid.Children.Add(comboNum);
                        if (MyDisabled == "Yes")
                        {
                            comboNum.IsEnabled = false;
                            comboNum.Opacity = 0.5;
                        }

                        break;
                    case "Toggle":
                        Style CheckboxCusorStyle = FindResource("CheckBoxStyle1") as Style;

                        // Only these four exact two-value lists become a switch; any other list
                        // text, including different casing or a space after the comma, falls to
                        // the else branch.
                        if (MyList == "Disable,Enable" || MyList == "Enable,Disable" || MyList == "Disabled,Enabled" || MyList == "Enabled,Disabled")
                        {


                            CheckBox CheckNum = new CheckBox();
                            CheckNum.Name = "Actual_" + MyElement;
                            if (theMenu.FindName("Actual_" + MyElement) != null)
                            {
                                theMenu.UnregisterName("Actual_" + MyElement);
                            }
                            theMenu.RegisterName("Actual_" + MyElement, CheckNum);
                            // Checked when the actual value is Enable or Enabled in any casing;
                            // every other value, such as Disabled, leaves the switch unchecked.
                            if (MyActual.ToUpper() == "ENABLE" || MyActual.ToUpper() == "ENABLED")
                                CheckNum.IsChecked = true;
                            else
                                CheckNum.IsChecked = false;
                            CheckNum.Style = CheckboxCusorStyle;
                            Grid.SetRow(CheckNum, 0);
                            Grid.SetColumn(CheckNum, 2);
                            CheckNum.HorizontalAlignment = HorizontalAlignment.Left;
                            // Setting IsChecked in code raises no Click event, so Check_Click only
                            // runs for user clicks.
                            CheckNum.Click += Check_Click;
                            newGrid.Children.Add(CheckNum);
                            if (MyDisabled == "Yes")
                            {
                                CheckNum.IsEnabled = false;
                                CheckNum.Opacity = 0.5;
                            }
                        }
                        else
                        {
                            // For an unsupported list, a red label naming the item goes into the
                            // value column, and a message box shows the suffix followed directly
                            // by the list text.
                            TextBlock textBlockValue = new TextBlock();
                            textBlockValue.TextWrapping = TextWrapping.Wrap;
                            textBlockValue.Text = "Not Toggle for " + MyElement;
                            System.Windows.MessageBox.Show("Not Toggle for " + MyElement + MyList);
                            textBlockValue.FontFamily = new FontFamily("Calibri");
                            textBlockValue.FontSize = 10;
                            textBlockValue.Foreground = Brushes.Red;
                            textBlockValue.HorizontalAlignment = HorizontalAlignment.Left;
                            textBlockValue.Cursor = Cursors.Hand;
                            textBlockValue.Margin = new Thickness(10, 0, 0, 0);

                            Grid.SetRow(textBlockValue, 0);
                            Grid.SetColumn(textBlockValue, 2);
                            newGrid.Children.Add(textBlockValue);
                        }

                        break;

                    case "Boot":

                        // Boot-order editor: a separate 440 by 310 grid appended to the end of the
                        // section, with a 135-pixel column for the order canvas and a 305-pixel
                        // column for the device lists.
                        Grid GridBoot = new Grid();
                        GridBoot.Width = 440;
                        GridBoot.Height = 310;
                        GridBoot.Margin = new Thickness(0, 0, 0, 0);
                        GridBoot.ShowGridLines = false;
                        GridBoot.HorizontalAlignment = HorizontalAlignment.Left;
                        GridBoot.VerticalAlignment = VerticalAlignment.Top;
                        GridBoot.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(135, GridUnitType.Pixel) });
                        GridBoot.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(305, GridUnitType.Pixel) });
                        // The top row takes the remaining 265 pixels (310 - 45) for the canvas and
                        // lists; the 45-pixel bottom row holds the drop zone, icons and hidden
                        // data blocks.
                        GridBoot.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        GridBoot.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(45, GridUnitType.Pixel) });
                        GridBoot.Name = "Grid" + MyElement;
                        if (theMenu.FindName("Grid" + MyElement) != null)
                        {
                            theMenu.UnregisterName("Grid" + MyElement);
                        }
                        theMenu.RegisterName("Grid" + MyElement, GridBoot);

                        // Adds the editor's 310 pixels to the section total. MySubMenu must be
                        // non-empty here, since the indexer throws for a key that was never added.
                        SubMenuHeightdict[MySubMenuName] += 310;

                        mySubMenu.Children.Add(GridBoot);

                        // Left column: a bordered canvas for the boot order, registered as
                        // Canvas<suffix> and filled by FeedBoot at the end.
                        Border CanvasBorder = new Border();
                        CanvasBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 187, 187, 187));
                        CanvasBorder.BorderThickness = new Thickness(2);
                        CanvasBorder.Margin = new Thickness(10, 2, 0, 0);
                        CanvasBorder.CornerRadius = new CornerRadius(3);
                        CanvasBorder.HorizontalAlignment = HorizontalAlignment.Left;
                        CanvasBorder.Width = 120;
                        Grid.SetRow(CanvasBorder, 0);
                        Grid.SetColumn(CanvasBorder, 0);
                        GridBoot.Children.Add(CanvasBorder);

                        Canvas myCanvas = new Canvas();
                        myCanvas.Name = "Canvas" + MyElement;
                        if (theMenu.FindName("Canvas" + MyElement) != null)
                        {
                            theMenu.UnregisterName("Canvas" + MyElement);
                        }
                        theMenu.RegisterName("Canvas" + MyElement, myCanvas);
                        myCanvas.Background = Brushes.White;
                        CanvasBorder.Child = myCanvas;

                        // Drop zone for excluding entries, spanning both columns of the bottom row
                        // behind the icons.
                        Border FeedBorder = new Border();
                        FeedBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 255, 206, 206));
                        FeedBorder.Background = new SolidColorBrush(Color.FromArgb(64, 255, 206, 206));
                        FeedBorder.BorderThickness = new Thickness(2);
                        FeedBorder.Margin = new Thickness(10, 2, 0, 0);
                        FeedBorder.CornerRadius = new CornerRadius(3);
                        FeedBorder.HorizontalAlignment = HorizontalAlignment.Left;
                        FeedBorder.Width = 160;

                        FeedBorder.Height = 40;
                        Grid.SetColumn(FeedBorder, 0);
                        Grid.SetRow(FeedBorder, 1);
                        Grid.SetColumnSpan(FeedBorder, 2);
                        GridBoot.Children.Add(FeedBorder);
                        // ZIndex -2 draws the zone, its caption and the recycle icon beneath
                        // GridBoot children left at the default of 0.
                        Panel.SetZIndex(FeedBorder, -2);

                        TextBlock FeedTxt = new TextBlock();
                        FeedTxt.Text = "Drop here To\nexclude item.";
                        FeedTxt.TextAlignment = TextAlignment.Center;
                        FeedTxt.FontFamily = new FontFamily("Calibri");
                        FeedTxt.FontSize = 12;
                        FeedTxt.FontWeight = FontWeights.SemiBold;
                        FeedTxt.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 206, 206));
                        FeedTxt.HorizontalAlignment = HorizontalAlignment.Left;
                        FeedTxt.Margin = new Thickness(40, 10, 0, 0);
                        Grid.SetColumn(FeedTxt, 0);
                        Grid.SetRow(FeedTxt, 1);
                        GridBoot.Children.Add(FeedTxt);
                        Panel.SetZIndex(FeedTxt, -2);




                        // Recycle icon, half transparent until hovered through Image_MouseEnter
                        // and Image_MouseLeave; a left click runs ClearList.
                        Image imageRecycle = new Image();
                        imageRecycle.Height = 28;
                        imageRecycle.HorizontalAlignment = HorizontalAlignment.Left;
                        imageRecycle.Margin = new Thickness(8, 4, 0, 0);
                        imageRecycle.Source = new BitmapImage(new Uri("images/RecycleBin.png", UriKind.Relative));
                        imageRecycle.Opacity = 0.5;
                        imageRecycle.MouseEnter += Image_MouseEnter;
                        imageRecycle.MouseLeave += Image_MouseLeave;
                        imageRecycle.MouseLeftButtonDown += ClearList;
                        imageRecycle.Name = "RecycleBin" + MyElement;
                        if (theMenu.FindName("RecycleBin" + MyElement) != null)
                        {
                            theMenu.UnregisterName("RecycleBin" + MyElement);
                        }
                        theMenu.RegisterName("RecycleBin" + MyElement, imageRecycle);
                        Grid.SetColumn(imageRecycle, 1);
                        Grid.SetRow(imageRecycle, 1);
                        GridBoot.Children.Add(imageRecycle);
                        Panel.SetZIndex(imageRecycle, -2);

                        ToolTip ttRecycle = new ToolTip()
                        {
                            Content = "Clear Boot Order list."
                        };
                        // A NaN height means automatic sizing, so the tooltip fits its text.
                        ttRecycle.Height = Double.NaN;
                        ttRecycle.FontSize = 11;
                        ttRecycle.Padding = new Thickness(5, 0, 5, 1);
                        ttRecycle.HorizontalOffset = 10;
                        ttRecycle.VerticalOffset = -30;
                        ttRecycle.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 204));
                        imageRecycle.ToolTip = ttRecycle;

                        // Previous icon, 50 pixels to the right of the recycle icon in the same
                        // cell; a left click runs ReplaceWithPrevious.
                        Image imagePrev = new Image();
                        imagePrev.Height = 28;
                        imagePrev.HorizontalAlignment = HorizontalAlignment.Left;
                        imagePrev.Margin = new Thickness(50, 4, 0, 0);
                        imagePrev.Source = new BitmapImage(new Uri("images/Previous_64.png", UriKind.Relative));
                        imagePrev.Opacity = 0.5;
                        imagePrev.MouseEnter += Image_MouseEnter;
                        imagePrev.MouseLeave += Image_MouseLeave;
                        imagePrev.MouseLeftButtonDown += ReplaceWithPrevious;
                        imagePrev.Name = "ImgPrev" + MyElement;
                        if (theMenu.FindName("ImgPrev" + MyElement) != null)
                        {
                            theMenu.UnregisterName("ImgPrev" + MyElement);
                        }
                        theMenu.RegisterName("ImgPrev" + MyElement, imagePrev);
                        Grid.SetColumn(imagePrev, 1);
                        Grid.SetRow(imagePrev, 1);
                        GridBoot.Children.Add(imagePrev);

                        ToolTip ttPrev = new ToolTip()
                        {
                            Content = "Revert to actual Bios value."
                        };
                        ttPrev.Height = Double.NaN;
                        ttPrev.FontSize = 11;
                        ttPrev.Padding = new Thickness(5, 0, 5, 1);
                        ttPrev.HorizontalOffset = 10;
                        ttPrev.VerticalOffset = -30;
                        ttPrev.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 204));
                        imagePrev.ToolTip = ttPrev;

                        // Three hidden captions for the hidden value blocks that follow; all of
                        // them share the bottom-right cell and are placed by their top margins.
                        TextBlock txtRemoved = new TextBlock();
                        txtRemoved.Visibility = Visibility.Collapsed;
                        txtRemoved.Text = "Read : ";
                        txtRemoved.Width = 50;
                        txtRemoved.Height = 10;
                        txtRemoved.FontSize = 8;
                        txtRemoved.HorizontalAlignment = HorizontalAlignment.Left;
                        txtRemoved.VerticalAlignment = VerticalAlignment.Top;
                        txtRemoved.TextAlignment = TextAlignment.Right;
                        txtRemoved.Margin = new Thickness(5, 0, 0, 0);
                        Grid.SetColumn(txtRemoved, 1);
                        Grid.SetRow(txtRemoved, 1);
                        GridBoot.Children.Add(txtRemoved);

                        TextBlock txtActual = new TextBlock();
                        txtActual.Visibility = Visibility.Collapsed;
                        txtActual.Text = "Actual : ";
                        txtActual.Width = 50;
                        txtActual.Height = 10;
                        txtActual.FontSize = 8;
                        txtActual.HorizontalAlignment = HorizontalAlignment.Left;
                        txtActual.VerticalAlignment = VerticalAlignment.Top;
                        txtActual.TextAlignment = TextAlignment.Right;
                        txtActual.Margin = new Thickness(5, 14, 0, 0);
                        Grid.SetColumn(txtActual, 1);
                        Grid.SetRow(txtActual, 1);
                        GridBoot.Children.Add(txtActual);

                        TextBlock txtAll = new TextBlock();
                        txtAll.Visibility = Visibility.Collapsed;
                        txtAll.Text = "All : ";
                        txtAll.Width = 50;
                        txtAll.Height = 10;
                        txtAll.FontSize = 8;
                        txtAll.HorizontalAlignment = HorizontalAlignment.Left;
                        txtAll.VerticalAlignment = VerticalAlignment.Top;
                        txtAll.TextAlignment = TextAlignment.Right;
                        txtAll.Margin = new Thickness(5, 14, 0, 0);
                        Grid.SetColumn(txtAll, 1);
                        Grid.SetRow(txtAll, 1);
                        GridBoot.Children.Add(txtAll);


                        // Read<suffix> is a hidden second copy of the value as read, kept apart
                        // from the displayed Actual_ copy created next.
                        TextBlock txtRemovedData = new TextBlock();
                        txtRemovedData.Visibility = Visibility.Collapsed;
                        txtRemovedData.Text = MyActual;
                        txtRemovedData.Background = Brushes.LightCyan;
                        txtRemovedData.Height = 10;
                        txtRemovedData.FontSize = 8;
                        txtRemovedData.TextWrapping = TextWrapping.WrapWithOverflow;
                        txtRemovedData.HorizontalAlignment = HorizontalAlignment.Left;
                        txtRemovedData.VerticalAlignment = VerticalAlignment.Top;
                        txtRemovedData.Margin = new Thickness(55, 0, 0, 0);
                        txtRemovedData.Name = "Read" + MyElement;
                        if (theMenu.FindName("Read" + MyElement) != null)
                        {
                            theMenu.UnregisterName("Read" + MyElement);
                        }
                        theMenu.RegisterName("Read" + MyElement, txtRemovedData);
                        Grid.SetColumn(txtRemovedData, 1);
                        Grid.SetRow(txtRemovedData, 1);
                        GridBoot.Children.Add(txtRemovedData);


                        // The visible current value goes into the item's own row (column 2), not
                        // into GridBoot, and is registered as Actual_<suffix> like the other
                        // types' value controls.
                        TextBlock txtActualData = new TextBlock();
                        txtActualData.Visibility = Visibility.Visible;
                        txtActualData.Text = MyActual;
                        txtActualData.Height = 10;
                        txtActualData.Width = 180;
                        txtActualData.FontSize = 8;
                        txtActualData.FontWeight = FontWeights.SemiBold;
                        txtActualData.HorizontalAlignment = HorizontalAlignment.Left;
                        txtActualData.VerticalAlignment = VerticalAlignment.Top;
                        txtActualData.Margin = new Thickness(0, 3, 5, 0);
                        txtActualData.Name = "Actual_" + MyElement;
                        if (theMenu.FindName("Actual_" + MyElement) != null)
                        {
                            theMenu.UnregisterName("Actual_" + MyElement);
                        }
                        theMenu.RegisterName("Actual_" + MyElement, txtActualData);
                        Grid.SetRow(txtActualData, 0);
                        Grid.SetColumn(txtActualData, 2);
                        newGrid.Children.Add(txtActualData);


                        // All<suffix> holds the full MyList text, hidden, in a 42-pixel wrapping
                        // block.
                        TextBlock txtAllData = new TextBlock();
                        txtAllData.Visibility = Visibility.Collapsed;
                        txtAllData.Text = MyList;
                        txtAllData.Background = Brushes.LightCyan;
                        txtAllData.Height = 42;
                        txtAllData.FontSize = 8;
                        txtAllData.TextWrapping = TextWrapping.Wrap;
                        txtAllData.HorizontalAlignment = HorizontalAlignment.Left;
                        txtAllData.VerticalAlignment = VerticalAlignment.Top;
                        txtAllData.Margin = new Thickness(55, 14, 0, 0);
                        txtAllData.Name = "All" + MyElement;
                        if (theMenu.FindName("All" + MyElement) != null)
                        {
                            theMenu.UnregisterName("All" + MyElement);
                        }
                        theMenu.RegisterName("All" + MyElement, txtAllData);
                        Grid.SetColumn(txtAllData, 1);
                        Grid.SetRow(txtAllData, 1);
                        GridBoot.Children.Add(txtAllData);


                        // Right column: a stack holding the main and other device lists; ZIndex
                        // -10 draws it beneath every other GridBoot child it overlaps.
                        StackPanel SuperPanel = new StackPanel();
                        SuperPanel.Orientation = Orientation.Vertical;
                        Panel.SetZIndex(SuperPanel, -10);
                        Grid.SetColumn(SuperPanel, 1);
                        Grid.SetRow(SuperPanel, 0);
                        GridBoot.Children.Add(SuperPanel);

                        Border borderEnabled = new Border();
                        borderEnabled.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 130, 70, 175));
                        borderEnabled.BorderThickness = new Thickness(0, 0, 0, 1);
                        borderEnabled.Margin = new Thickness(5, 5, 0, 0);
                        SuperPanel.Children.Add(borderEnabled);
                        TextBlock EnabledDevice = new TextBlock();
                        EnabledDevice.Text = "Main Boot Device items.";
                        EnabledDevice.Foreground = new SolidColorBrush(Color.FromArgb(255, 130, 70, 175));
                        EnabledDevice.FontFamily = new FontFamily("Calibri");
                        EnabledDevice.FontWeight = FontWeights.SemiBold;
                        EnabledDevice.FontSize = 12;

                        borderEnabled.Child = EnabledDevice;
                        // Registered as MainDevice<suffix> so it can be filled by name; the
                        // 200-pixel minimum height keeps an empty list from collapsing.
                        WrapPanel FeedEnabled = new WrapPanel();
                        FeedEnabled.MinHeight = 200;
                        FeedEnabled.Name = "MainDevice" + MyElement;
                        if (theMenu.FindName("MainDevice" + MyElement) != null)
                        {
                            theMenu.UnregisterName("MainDevice" + MyElement);
                        }
                        theMenu.RegisterName("MainDevice" + MyElement, FeedEnabled);
                        SuperPanel.Children.Add(FeedEnabled);


                        Border borderToRemove = new Border();
                        borderToRemove.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 130, 70, 175));
                        borderToRemove.BorderThickness = new Thickness(0, 0, 0, 1);
                        borderToRemove.Margin = new Thickness(5, 15, 0, 0);
                        SuperPanel.Children.Add(borderToRemove);

                        // Header grid for the second list: caption, a 28-pixel icon column and a
                        // star column for the hint text, 300 pixels wide in all.
                        Grid GridOtherBootDev = new Grid();
                        GridOtherBootDev.Width = 300;
                        GridOtherBootDev.Margin = new Thickness(0, 0, 0, 0);
                        GridOtherBootDev.ShowGridLines = false;
                        GridOtherBootDev.HorizontalAlignment = HorizontalAlignment.Left;
                        GridOtherBootDev.VerticalAlignment = VerticalAlignment.Bottom;
                        GridOtherBootDev.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(130, GridUnitType.Pixel) });
                        GridOtherBootDev.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(28, GridUnitType.Pixel) });
                        GridOtherBootDev.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        GridOtherBootDev.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                        borderToRemove.Child = GridOtherBootDev;

                        TextBlock ToRemove = new TextBlock();
                        ToRemove.Text = "Other Boot Device items.";
                        ToRemove.Foreground = new SolidColorBrush(Color.FromArgb(255, 130, 70, 175));
                        ToRemove.FontFamily = new FontFamily("Calibri");
                        ToRemove.FontWeight = FontWeights.SemiBold;
                        ToRemove.FontSize = 12;
                        ToRemove.VerticalAlignment = VerticalAlignment.Bottom;


                        Grid.SetRow(ToRemove, 0);
                        Grid.SetColumn(ToRemove, 0);
                        GridOtherBootDev.Children.Add(ToRemove);



                        // Minus and plus icons share one cell and the ToggleDeviceBoot handler;
                        // only the plus icon is visible at first, matching the collapsed list
                        // below.
                        Image MinusBootItem = new Image();
                        MinusBootItem.Height = 12;
                        MinusBootItem.HorizontalAlignment = HorizontalAlignment.Left;
                        MinusBootItem.VerticalAlignment = VerticalAlignment.Bottom;
                        MinusBootItem.Source = new BitmapImage(new Uri("images/BootItemMinus.png", UriKind.Relative));
                        MinusBootItem.Opacity = 0.5;
                        MinusBootItem.Visibility = Visibility.Collapsed;
                        MinusBootItem.MouseEnter += Image_MouseEnter;
                        MinusBootItem.MouseLeave += Image_MouseLeave;
                        MinusBootItem.MouseLeftButtonDown += ToggleDeviceBoot;
                        MinusBootItem.Name = "OtherDevice_Minus_" + MyElement;
                        if (theMenu.FindName("OtherDevice_Minus_" + MyElement) != null)
                        {
                            theMenu.UnregisterName("OtherDevice_Minus_" + MyElement);
                        }
                        theMenu.RegisterName("OtherDevice_Minus_" + MyElement, MinusBootItem);

                        Grid.SetColumn(MinusBootItem, 1);
                        Grid.SetRow(MinusBootItem, 0);
                        GridOtherBootDev.Children.Add(MinusBootItem);

                        Image PlusBootItem = new Image();
                        PlusBootItem.Height = 12;
                        PlusBootItem.HorizontalAlignment = HorizontalAlignment.Left;
                        PlusBootItem.VerticalAlignment = VerticalAlignment.Bottom;
                        PlusBootItem.Source = new BitmapImage(new Uri("images/BootItemPlus.png", UriKind.Relative));
                        PlusBootItem.Opacity = 0.5;
                        PlusBootItem.MouseEnter += Image_MouseEnter;
                        PlusBootItem.MouseLeave += Image_MouseLeave;
                        PlusBootItem.MouseLeftButtonDown += ToggleDeviceBoot;
                        PlusBootItem.Name = "OtherDevice_Plus_" + MyElement;
                        if (theMenu.FindName("OtherDevice_Plus_" + MyElement) != null)
                        {
                            theMenu.UnregisterName("OtherDevice_Plus_" + MyElement);
                        }
                        theMenu.RegisterName("OtherDevice_Plus_" + MyElement, PlusBootItem);

                        Grid.SetColumn(PlusBootItem, 1);
                        Grid.SetRow(PlusBootItem, 0);
                        GridOtherBootDev.Children.Add(PlusBootItem);


                        // Hint text in the third column, right-aligned and hidden at first.
                        TextBlock txtAddBootItem = new TextBlock();
                        txtAddBootItem.Text = "(Click to add item.)";
                        txtAddBootItem.Foreground = Brushes.Black;
                        txtAddBootItem.FontFamily = new FontFamily("Calibri");
                        txtAddBootItem.FontWeight = FontWeights.SemiBold;
                        txtAddBootItem.FontSize = 10;
                        txtAddBootItem.TextAlignment = TextAlignment.Right;
                        txtAddBootItem.VerticalAlignment = VerticalAlignment.Bottom;
                        txtAddBootItem.Visibility = Visibility.Collapsed;
                        txtAddBootItem.Name = "AddTxt_OtherDevice" + MyElement;
                        if (theMenu.FindName("AddTxt_OtherDevice" + MyElement) != null)
                        {
                            theMenu.UnregisterName("AddTxt_OtherDevice" + MyElement);
                        }
                        theMenu.RegisterName("AddTxt_OtherDevice" + MyElement, txtAddBootItem);

                        Grid.SetRow(txtAddBootItem, 0);
                        Grid.SetColumn(txtAddBootItem, 2);
                        GridOtherBootDev.Children.Add(txtAddBootItem);

                        // OtherDevice<suffix> list, collapsed at first and given a 300-pixel
                        // minimum height for when it is shown.
                        WrapPanel FeedOtherBootDev = new WrapPanel();
                        FeedOtherBootDev.Visibility = Visibility.Collapsed;
                        FeedOtherBootDev.MinHeight = 300;
                        FeedOtherBootDev.Name = "OtherDevice" + MyElement;
                        if (theMenu.FindName("OtherDevice" + MyElement) != null)
                        {
                            theMenu.UnregisterName("OtherDevice" + MyElement);
                        }
                        theMenu.RegisterName("OtherDevice" + MyElement, FeedOtherBootDev);
                        SuperPanel.Children.Add(FeedOtherBootDev);

                        // Fills the canvas and device lists. Both calls receive only a name or
                        // suffix, so they come after every part of the editor has been created and
                        // registered.
                        FeedBoot("Canvas" + MyElement);
                        FeedDeviceBoot(MyElement);


                        break;
                    default:
                        // Unknown types get a red notice in the checkbox column; the row then has
                        // no value control and nothing is registered as Actual_<suffix>.
                        TextBlock MissingBlock = new TextBlock();
                        MissingBlock.TextWrapping = TextWrapping.Wrap;
                        MissingBlock.Text = "Type Doesn't exist.";
                        MissingBlock.FontFamily = new FontFamily("Calibri");
                        MissingBlock.FontSize = 10;
                        MissingBlock.Foreground = Brushes.Red;

                        Grid.SetRow(MissingBlock, 0);
                        Grid.SetColumn(MissingBlock, 1);
                        newGrid.Children.Add(MissingBlock);
                        break;
                }
                if (MySubMenu.Length > 0)
                {
                    // Stores the section's running height in the panel's Tag, overwriting the
                    // previous total after each item. Example: header 23 + heading 23 + one item's
                    // label 20 and help 5 gives 71; a boot item adds a further 310.
                    mySubMenu.Tag = SubMenuHeightdict[MySubMenuName];
                }

            }
            else
                System.Windows.MessageBox.Show("Error When reading embeded CSV file :\nMenu \"" + MyMenu + "\" doesn't exist !");
        }

    }
}
