/*
 * Each boot list's order is kept as a colon-separated string in an "Actual_" TextBlock, and the
 * list is redrawn from that string. FeedBoot lays out the current order as draggable tiles on a
 * Canvas. FeedDeviceBoot lays out the comma-separated "All" list as clickable tiles, split into
 * main and other device panels, and dims the devices already in the order. Every control is found
 * by a name built from one list key plus a prefix such as "Canvas", "Actual_", "MainDevice",
 * "OtherDevice", "All", "Read", "RecycleBin" or "ImgPrev", so renaming an element in XAML breaks
 * the lookups. Adding, removing, clearing, restoring and dragging all edit the "Actual_" string
 * first and then rebuild the views, while drag state (SelectedWrap, start position, offsets,
 * EmptyPosition, DeleteItem, _isMoving) is shared by the mouse-down, move and up handlers and must
 * be set by mouse-down before a move does anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;


namespace PowerBios
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // Drag state shared by the mouse-down, move and up handlers of the order tiles.
        WrapPanel SelectedWrap;
        bool _isMoving, DeleteItem;
        double _buttonPositionX, _buttonPositionY, deltaX, deltaY, offsetX, offsetY, EmptyPosition;

        /// <summary>
        /// Shows the ImgPrev restore image of one boot list while its order in "Actual_" differs
        /// from the order read at load in "Read", and hides it when they match.
        /// </summary>
        private void CheckPrevious(string key)
        {
            var actual = DockPanelBios.FindName("Actual_" + key) as TextBlock;
            var read = DockPanelBios.FindName("Read" + key) as TextBlock;
            var prev = DockPanelBios.FindName("ImgPrev" + key) as Image;
            prev.Visibility = actual.Text == read.Text ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Draws the element above its siblings by giving it the highest ZIndex of its panel.
        /// </summary>
        private void BringToFront(UIElement element)
        {
            var panel = VisualTreeHelper.GetParent(element) as Panel;
            Panel.SetZIndex(element, panel.Children.Cast<UIElement>().Max(Panel.GetZIndex) + 1);
        }

        // Device tiles rest at full opacity and lighten under the pointer.
        private void BootList_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as WrapPanel).Opacity = 0.7;
        }
        private void BootList_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as WrapPanel).Opacity = 1;
        }

        /// <summary>
        /// Rebuilds the tiles of one boot list from its "Actual_" text; CanvasName must contain
        /// "Canvas", since replacing that word yields both the text block name and the key passed
        /// to CheckPrevious.
        /// </summary>
        private void FeedBoot(string CanvasName)
        {
            var ActualCanvas = DockPanelBios.FindName(CanvasName) as Canvas;
            var MyActualBootorder = DockPanelBios.FindName(CanvasName.Replace("Canvas", "Actual_")) as TextBlock;
            CheckPrevious(CanvasName.Replace("Canvas", ""));
            // Old tiles are dropped on every call, so any drag offsets on them are discarded and
            // the string stays the only record of the order.
            ActualCanvas.Children.Clear();
            if (MyActualBootorder.Text != "")
            {
                // Starts at -1 so the first tile gets index 0 and top 3; each later tile sits 25
                // units lower (3, 28, 53), the spacing EndMove divides by to recover the order.
                int YPosition = -1;

                foreach (var item in MyActualBootorder.Text.Split(':'))
                {
                    YPosition += 1;
                    var p = new WrapPanel();
                    p.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    p.Height = 20;
                    p.Width = 100;
                    p.Background = Brushes.WhiteSmoke;
                    // Spaces, dots and hyphens are stripped to form the element name, e.g. "M.2
                    // Drive 2" becomes "Boot_Item__M2Drive2"; the raw text stays in Tag for the
                    // string edits.
                    p.Name = "Boot_Item__" + item.Replace(" ", "").Replace(".", "").Replace("-", "");
                    p.Tag = item;
                    // Preview handlers tunnel through the tile before its children, so the drag
                    // starts even when the press lands on the icon or label.
                    p.PreviewMouseLeftButtonDown += BootTile_PreviewMouseDown;
                    p.PreviewMouseMove += BootTile_PreviewMouseMove;
                    p.PreviewMouseLeftButtonUp += BootTile_PreviewMouseUp;
                    p.MouseEnter += BootList_MouseEnter;
                    p.MouseLeave += BootList_MouseLeave;
                    p.Effect = new DropShadowEffect()
                    {
                        Color = new Color { A = 255, R = 200, G = 200, B = 200 },
                        Direction = 320,
                        ShadowDepth = 1,
                        BlurRadius = 2,
                        Opacity = 1
                    };
                    Canvas.SetLeft(p, 5); Canvas.SetTop(p, 3 + 25 * YPosition);

                    ActualCanvas.Children.Add(p);

                    // The small "x" glyph removes this device from the order; the mouse-down
                    // handler checks for this exact text so a press on it does not start a drag.
                    var i = new TextBlock();
                    i.Text = "x";
                    i.FontSize = 10;
                    i.FontWeight = FontWeights.Bold;
                    i.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 204, 204, 204));
                    i.Cursor = Cursors.Hand;
                    i.Margin = new Thickness(93, -3, 0, 0);
                    i.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    i.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    i.Tag = item;
                    i.MouseEnter += (s, e) => { (s as TextBlock).Foreground = Brushes.Red; };
                    i.MouseLeave += (s, e) => { (s as TextBlock).Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 204, 204, 204)); };
                    i.MouseLeftButtonUp += (s, e) =>
                    {
                        var x = (s as TextBlock).Parent as WrapPanel;
                        var d = x.Tag.ToString();
                        // Drops the entry equal to the device and joins the rest, so "A:B:C"
                        // without B gives "A:C"; entries that only contain its name stay.
                        MyActualBootorder.Text = string.Join(":", MyActualBootorder.Text.Split(':').Where(entry => entry != d));
                        // Both views are rebuilt: the tiles to drop this one, and the device
                        // panels so the removed device is no longer dimmed.
                        FeedBoot(ActualCanvas.Name);
                        FeedDeviceBoot(ActualCanvas.Name.Replace("Canvas", ""));
                    };
                    p.Children.Add(i);

                    var img = new System.Windows.Controls.Image();
                    img.Height = 16;
                    img.Margin = new Thickness(2, -9, 5, 2);
                    // Each test overrides the one before, so the last matching keyword picks the
                    // icon: "USB FDD" first gets the USB image and then the FDD one. An item
                    // matching no keyword keeps no image source.
                    if (item.Contains("HDD") || item.Contains("SATA")) { img.Source = new BitmapImage(new Uri("images/HDD_64.png", UriKind.Relative)); }
                    if (item.Contains("USB")) { img.Source = new BitmapImage(new Uri("images/USB_32.png", UriKind.Relative)); }
                    if (item.Contains("CD")) { img.Source = new BitmapImage(new Uri("images/DVD_64.png", UriKind.Relative)); }
                    if (item.Contains("NVM") || item.Contains("M.2")) { img.Source = new BitmapImage(new Uri("images/NVME_32.png", UriKind.Relative)); }
                    if (item.Contains("LAN") || item.Contains("Network")) { img.Source = new BitmapImage(new Uri("images/LAN_32.png", UriKind.Relative)); }
                    if (item.Contains("PXE")) { img.Source = new BitmapImage(new Uri("images/LAN_32.png", UriKind.Relative)); }
                    if (item.Contains("FDD")) { img.Source = new BitmapImage(new Uri("images/FDD_64.png", UriKind.Relative)); }
                    if (item.Contains("ODEV") || item.Contains("Other")) { img.Source = new BitmapImage(new Uri("images/NODEV_32.png", UriKind.Relative)); }
                    if (item.Contains("HTTPS")) { img.Source = new BitmapImage(new Uri("images/HTTPS_64.png", UriKind.Relative)); }
                    if (item.Contains("PREMISE")) { img.Source = new BitmapImage(new Uri("images/HTTPS_64.png", UriKind.Relative)); }
                    if (item.Contains("CLOUD")) { img.Source = new BitmapImage(new Uri("images/CLOUD_64.png", UriKind.Relative)); }
                    if (item.Contains("PCIe Drive") || item.Contains("PCIE Drive") || item.Contains("Internal Bay")) { img.Source = new BitmapImage(new Uri("images/PCIe_32.png", UriKind.Relative)); }
                    if (item.Contains("VMD")) { img.Source = new BitmapImage(new Uri("images/VMD_32.png", UriKind.Relative)); }
                    p.Children.Add(img);

                    var l = new TextBlock();
                    l.Text = item;
                    l.FontSize = 10;
                    l.Margin = new Thickness(0, -7, 0, 2);
                    // Longer labels get smaller fonts to fit the 100-wide tile: 12 or 13
                    // characters give size 9, 14 or 15 give size 8, 16 or more give size 7,
                    // because each later test overrides the earlier one.
                    if (l.Text.Length >= 12) { l.FontSize = 9; l.Margin = new Thickness(0, -5, 0, 2); }
                    if (l.Text.Length >= 14) { l.FontSize = 8; l.Margin = new Thickness(0, -5, 0, 2); }
                    if (l.Text.Length >= 16) { l.FontSize = 7; l.Margin = new Thickness(0, -5, 0, 2); }
                    // Two fixed run-together names get spaced labels with their own size; only the
                    // shown text changes, and Tag keeps the raw name.
                    if (l.Text.ToUpper() == "HTTPSBOOT") { l.FontSize = 10; l.Margin = new Thickness(0, -7, 0, 2); l.Text = "HTTPS BOOT"; }
                    if (l.Text.ToUpper() == "LENOVOCLOUD") { l.FontSize = 8; l.Margin = new Thickness(0, -3, 0, 2); l.Text = "LENOVO CLOUD"; }
                    // The match ignores case but Replace does not, so only the exact text
                    // "Internal Bay Slot" is shortened to "Int. Bay".
                    if (l.Text.IndexOf("Internal Bay", StringComparison.OrdinalIgnoreCase) >= 0) { l.FontSize = 8; l.Margin = new Thickness(0, -7, 0, 2); l.Text = l.Text.Replace("Internal Bay Slot", "Int. Bay"); }
                    l.FontWeight = FontWeights.SemiBold;
                    p.Children.Add(l);

                }
            }
        }
        /// <summary>
        /// Click handler on a device tile that appends its Tag to the end of its list's order
        /// string; the list key is the parent panel name with "MainDevice" or "OtherDevice"
        /// removed.
        /// </summary>
        private void AddBootItem(object sender, RoutedEventArgs e)
        {
            WrapPanel cur = sender as WrapPanel;
            string Action = (cur.Parent as WrapPanel).Name.Replace("MainDevice", "").Replace("OtherDevice", "");
            TextBlock dest = DockPanelBios.FindName("Actual_" + Action) as TextBlock;
            // An empty order gets the bare name; otherwise a colon goes first, so the string never
            // starts with a separator.
            if (dest.Text == "")
            {
                dest.Text = cur.Tag.ToString();
            }
            else
            {
                dest.Text = dest.Text + ":" + cur.Tag.ToString();
            }
            // Both views are rebuilt from the new string, and the device panels dim the added
            // device so it cannot be picked twice.
            FeedDeviceBoot(Action);
            FeedBoot("Canvas" + Action);
        }
        /// <summary>
        /// Shows or hides a list's device panel and swaps the plus and minus images. The clicked
        /// image name is split on '_': parts 0 and 2 joined name the panel and part 1 is "Plus" or
        /// "Minus", so "Main_Plus_K" targets "MainK". A name with fewer than three parts throws.
        /// </summary>
        private void ToggleDeviceBoot(object sender, RoutedEventArgs e)
        {
            Image MyImg = sender as Image;
            string[] result = MyImg.Name.Split('_');

            WrapPanel MyBootList = DockPanelBios.FindName(result[0] + result[2]) as WrapPanel;
            TextBlock p = DockPanelBios.FindName("AddTxt_" + MyBootList.Name) as TextBlock;
            Image plus;
            Image minus;

            // The partner image is found by swapping the word in the name, so both images must
            // exist with otherwise identical names.
            if (result[1] == "Plus") { plus = MyImg; minus = DockPanelBios.FindName(plus.Name.Replace("Plus", "Minus")) as Image; }
            else { minus = MyImg; plus = DockPanelBios.FindName(minus.Name.Replace("Minus", "Plus")) as Image; }

            // A visible panel collapses and shows the plus image; a hidden one opens and shows the
            // minus image, and the "AddTxt_" caption follows the panel.
            if (MyBootList.Visibility == System.Windows.Visibility.Visible)
            {
                MyBootList.Visibility = System.Windows.Visibility.Collapsed;
                plus.Visibility = System.Windows.Visibility.Visible;
                minus.Visibility = System.Windows.Visibility.Collapsed;
                p.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                MyBootList.Visibility = System.Windows.Visibility.Visible;
                plus.Visibility = System.Windows.Visibility.Collapsed;
                minus.Visibility = System.Windows.Visibility.Visible;
                p.Visibility = System.Windows.Visibility.Visible;
            }

        }
        /// <summary>
        /// Rebuilds the two device pickers of one list from the comma-separated "All" text. Each
        /// device goes to the other panel or the main panel, and devices already in the current
        /// order are disabled.
        /// </summary>
        private void FeedDeviceBoot(string BootListName)
        {
            WrapPanel MainDevicesBootList = DockPanelBios.FindName("MainDevice" + BootListName) as WrapPanel;
            WrapPanel OthersDevicesBootList = DockPanelBios.FindName("OtherDevice" + BootListName) as WrapPanel;
            TextBlock CurrentListmodel = DockPanelBios.FindName("Actual_" + BootListName) as TextBlock;
            TextBlock AllList = DockPanelBios.FindName("All" + BootListName) as TextBlock;

            MainDevicesBootList.Children.Clear(); OthersDevicesBootList.Children.Clear();
            if (AllList.Text != "")
            {
                bool alreadyinCurrent;
                bool isOther;
                int curPosition = -1;
                // Colon-joined names that belong in the other panel; an item belongs when it
                // equals one of them.
                string OtherDevice = "ON-PREMISE:HDD2:HDD3:HDD4:ATAPICD1:ATAPICD2:USBFDD:OtherHDD:OtherCD:NODEV:M.2 Drive 2:Other Device:USB FDD:Network 2:Network 3:Network 4:Network 5:Network 6:Network 7:Network 8:SATA 2:SATA 3:SATA 4";

                foreach (var item in AllList.Text.Split(','))
                {
                    alreadyinCurrent = false;
                    isOther = false;
                    curPosition += 1;
                    // A device is present when it equals one entry of the colon-separated order.
                    if (CurrentListmodel.Text.Split(':').Contains(item)) { alreadyinCurrent = true; }
                    if (OtherDevice.Split(':').Contains(item)) { isOther = true; }

                    var p = new WrapPanel();
                    p.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    p.Height = 20;
                    // These tiles are 93 wide with margins because the WrapPanel flows them,
                    // unlike the absolutely placed 100-wide order tiles.
                    p.Width = 93;
                    p.Margin = new Thickness(6, 6, 0, 0);
                    p.Background = Brushes.WhiteSmoke;
                    p.Name = "Boot_Item__" + item.Replace(" ", "").Replace(".", "").Replace("-", "");
                    p.Tag = item;
                    p.MouseLeftButtonDown += AddBootItem;
                    p.MouseEnter += BootList_MouseEnter;
                    p.MouseLeave += BootList_MouseLeave;
                    p.Effect = new DropShadowEffect()
                    {
                        Color = new Color { A = 255, R = 200, G = 200, B = 200 },
                        Direction = 320,
                        ShadowDepth = 1,
                        BlurRadius = 2,
                        Opacity = 1
                    };
                    var img = new System.Windows.Controls.Image();
                    img.Height = 16;
                    img.Margin = new Thickness(2, 2, 5, 2);
                    // Same last-match icon rules as FeedBoot, except that "Other D" is tested here
                    // where FeedBoot tests "Other".
                    if (item.Contains("HDD") || item.Contains("SATA")) { img.Source = new BitmapImage(new Uri("images/HDD_64.png", UriKind.Relative)); }
                    if (item.Contains("USB")) { img.Source = new BitmapImage(new Uri("images/USB_32.png", UriKind.Relative)); }
                    if (item.Contains("CD")) { img.Source = new BitmapImage(new Uri("images/DVD_64.png", UriKind.Relative)); }
                    if (item.Contains("NVM") || item.Contains("M.2")) { img.Source = new BitmapImage(new Uri("images/NVME_32.png", UriKind.Relative)); }
                    if (item.Contains("LAN") || item.Contains("Network")) { img.Source = new BitmapImage(new Uri("images/LAN_32.png", UriKind.Relative)); }
                    if (item.Contains("PXE")) { img.Source = new BitmapImage(new Uri("images/LAN_32.png", UriKind.Relative)); }
                    if (item.Contains("FDD")) { img.Source = new BitmapImage(new Uri("images/FDD_64.png", UriKind.Relative)); }
                    if (item.Contains("ODEV") || item.Contains("Other D")) { img.Source = new BitmapImage(new Uri("images/NODEV_32.png", UriKind.Relative)); }
                    if (item.Contains("HTTPS")) { img.Source = new BitmapImage(new Uri("images/HTTPS_64.png", UriKind.Relative)); }
                    if (item.Contains("PREMISE")) { img.Source = new BitmapImage(new Uri("images/HTTPS_64.png", UriKind.Relative)); }
                    if (item.Contains("CLOUD")) { img.Source = new BitmapImage(new Uri("images/CLOUD_64.png", UriKind.Relative)); }
                    if (item.Contains("PCIe Drive") || item.Contains("PCIE Drive") || item.Contains("Internal Bay")) { img.Source = new BitmapImage(new Uri("images/PCIe_32.png", UriKind.Relative)); }
                    if (item.Contains("VMD")) { img.Source = new BitmapImage(new Uri("images/VMD_32.png", UriKind.Relative)); }
                    p.Children.Add(img);

                    var l = new TextBlock();
                    l.Text = item;
                    l.FontSize = 10;
                    // Same length thresholds as FeedBoot, but the top margins here are positive
                    // where the order tiles use negative ones.
                    l.Margin = new Thickness(0, 4, 0, 2);
                    if (l.Text.Length >= 12) { l.FontSize = 9; l.Margin = new Thickness(0, 6, 0, 2); }
                    if (l.Text.Length >= 14) { l.FontSize = 8; l.Margin = new Thickness(0, 6, 0, 2); }
                    if (l.Text.Length >= 16) { l.FontSize = 7; l.Margin = new Thickness(0, 6, 0, 2); }
                    if (l.Text.ToUpper() == "HTTPSBOOT") { l.FontSize = 10; l.Margin = new Thickness(0, 4, 0, 2); l.Text = "HTTPS BOOT"; }
                    if (l.Text.ToUpper() == "LENOVOCLOUD") { l.FontSize = 8; l.Margin = new Thickness(0, 8, 0, 2); l.Text = "LENOVO CLOUD"; }
                    if (l.Text.IndexOf("Internal Bay", StringComparison.OrdinalIgnoreCase) >= 0) { l.FontSize = 8; l.Margin = new Thickness(0, 4, 0, 2); l.Text = l.Text.Replace("Internal Bay Slot", "Int. Bay"); }

                    l.FontWeight = FontWeights.SemiBold;
                    p.Children.Add(l);

                    // A device already in the order is shown at 30% opacity and disabled, so it
                    // receives no clicks and AddBootItem cannot add it again.
                    if (alreadyinCurrent)
                    {
                        p.IsEnabled = false;
                        p.Opacity = 0.3;
                    }

                    if (isOther) { OthersDevicesBootList.Children.Add(p); } else { MainDevicesBootList.Children.Add(p); }
                }
            }
        }
        /// <summary>
        /// Empties the order whose key is the clicked image name with "RecycleBin" removed, then
        /// redraws the tiles and undims the devices in the pickers.
        /// </summary>
        private void ClearList(object sender, RoutedEventArgs e)
        {
            var x = sender as Image;
            var rl = DockPanelBios.FindName(x.Name.Replace("RecycleBin", "Actual_")) as TextBlock;
            rl.Text = "";
            FeedBoot(x.Name.Replace("RecycleBin", "Canvas"));
            FeedDeviceBoot(x.Name.Replace("RecycleBin", ""));
        }
        /// <summary>
        /// Restores the order read earlier by copying the "Read" text of the same key into
        /// "Actual_", then rebuilds both views.
        /// </summary>
        private void ReplaceWithPrevious(object sender, RoutedEventArgs e)
        {
            var i = sender as Image;
            var t = DockPanelBios.FindName(i.Name.Replace("ImgPrev", "Actual_")) as TextBlock;
            var h = DockPanelBios.FindName(i.Name.Replace("ImgPrev", "Read")) as TextBlock;
            t.Text = h.Text;
            FeedBoot(i.Name.Replace("ImgPrev", "Canvas"));
            FeedDeviceBoot(i.Name.Replace("ImgPrev", ""));
        }

        /// <summary>
        /// Starts a drag on an order tile; a press on the "x" glyph is ignored so that the glyph's
        /// own click removes the tile instead.
        /// </summary>
        private void BootTile_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock cx = e.OriginalSource as TextBlock;
            if (cx != null && cx.Text == "x") { return; }
            SelectedWrap = sender as WrapPanel;
            Canvas p = SelectedWrap.Parent as Canvas;
            SelectedWrap.Effect = new DropShadowEffect()
            {
                Color = new Color { A = 255, R = 200, G = 200, B = 200 },
                Direction = 320,
                ShadowDepth = 2,
                BlurRadius = 10,
                Opacity = 1
            };

            // Bringing the tile to the front keeps it drawn above the others while it passes over
            // them.
            if (p.Children.Count > 1) { BringToFront(SelectedWrap); }
            // The start position and the pointer's offset inside the tile are kept so that each
            // move can turn the pointer position into a displacement from the start.
            _buttonPositionX = Canvas.GetLeft(SelectedWrap);
            _buttonPositionY = Canvas.GetTop(SelectedWrap);
            // EmptyPosition starts as the tile's own slot, so a release that passes no other tile
            // drops it back where it was.
            EmptyPosition = _buttonPositionY;
            Point position = Mouse.GetPosition(p);

            // Example: a tile at top 28 pressed at Y 35 gives deltaY 7.
            deltaX = position.X - _buttonPositionX;
            deltaY = position.Y - _buttonPositionY;
            this._isMoving = true;
            // The tile keeps the mouse until EndMove, so a release off the tile still ends the drag.
            SelectedWrap.CaptureMouse();
        }

        /// <summary>
        /// Moves the dragged tile with a render transform, clamps it, flags the delete band and
        /// shifts any tile it passes into the slot it left.
        /// </summary>
        private void BootTile_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Reset on every move, so the tile is deleted only if the last move before release was
            // inside the delete band.
            DeleteItem = false;
            SelectedWrap = sender as WrapPanel;
            Canvas p = SelectedWrap.Parent as Canvas;

            if (this._isMoving == false)
            {
                return;
            }

            Point position = Mouse.GetPosition(p);
            // Displacement from the start slot: with deltaY 7 and start top 28, pointer Y 60 gives
            // offsetY (60-7)-28 = 25, one slot down.
            offsetX = (position.X - deltaX) - _buttonPositionX;
            offsetY = (position.Y - deltaY) - _buttonPositionY;

            // Horizontal movement is held between 15 units left and 30 right.
            if (offsetX < -15) { offsetX = -15; }
            if (offsetX > 30) { offsetX = 30; }
            // Above the canvas the tile is held where it would sit with the pointer at Y 0, so it
            // cannot be dragged further up.
            if (position.Y < 0) { offsetY = (0 - deltaY) - _buttonPositionY; }
            // Past Y 285 the drag ends at once; DeleteItem is still false at this point, so
            // EndMove places the tile rather than removing it, and the rebuilt tiles stay put.
            if (position.Y > 285) { EndMove(sender); return; }
            // A pointer strictly between 240 and 285 marks the tile for removal on release.
            if (position.Y > 240 && position.Y < 285) { DeleteItem = true; }
            // The transform moves only the drawing; Canvas.Top keeps the start slot until EndMove.
            SelectedWrap.RenderTransform = new TranslateTransform(offsetX, offsetY);

            // Every canvas child is cast to WrapPanel, so any other element type placed here would
            // throw an invalid cast.
            foreach (WrapPanel x in p.Children)
            {
                if (x != SelectedWrap)
                {
                    // Gap is the other tile's top minus the dragged tile's current top; a ceiling
                    // in (-5,0) means the dragged tile has risen to just under that tile's top.
                    // That tile moves down one slot and its old top becomes the drop slot; e.g.
                    // dragged from 28 to 7.5 past a tile at 3 gives ceiling(-4.5) = -4, so the
                    // tile moves to 28 and EmptyPosition becomes 3.
                    if (Math.Ceiling(Canvas.GetTop(x) - (_buttonPositionY + offsetY)) > -5 && Math.Ceiling(Canvas.GetTop(x) - (_buttonPositionY + offsetY)) < 0)
                    {
                        EmptyPosition = Canvas.GetTop(x);
                        Canvas.SetTop(x, Canvas.GetTop(x) + 25);
                    }
                    // Mirror case for dragging down: dragged from 3 to 50 past a tile at 53 gives
                    // a gap of 3, so that tile moves up to 28 and EmptyPosition becomes 53.
                    if (Math.Ceiling(Canvas.GetTop(x) - (_buttonPositionY + offsetY)) < 5 && Math.Ceiling(Canvas.GetTop(x) - (_buttonPositionY + offsetY)) > 0)                   
                    {
                        EmptyPosition = Canvas.GetTop(x);
                        Canvas.SetTop(x, Canvas.GetTop(x) - 25);
                    }
                    
                }
            }
            
        }

        private void BootTile_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button finishes the drag through the same path as leaving the bottom
            // of the canvas.
            EndMove(sender);
        }

        /// <summary>
        /// Finishes a drag: either removes the tile's device from the order, or snaps the tile into
        /// EmptyPosition and rewrites the order from the tiles' vertical positions.
        /// </summary>
        private void EndMove(object sender)
        {
            SelectedWrap = sender as WrapPanel;
            Canvas p = SelectedWrap.Parent as Canvas;
            if (DeleteItem)
            {
                _isMoving = false;
                var actItem = DockPanelBios.FindName(p.Name.Replace("Canvas", "Actual_"));
                // Uses the same whole-entry removal as the "x" glyph; nothing changes when no
                // "Actual_" TextBlock exists for this canvas.
                if (actItem is TextBlock tx) { var d = SelectedWrap.Tag.ToString(); tx.Text = string.Join(":", tx.Text.Split(':').Where(entry => entry != d)); FeedBoot(p.Name); FeedDeviceBoot(p.Name.Replace("Canvas", "")); }
            }
            else
            {
                // The transform is dropped and the tile is moved to the freed slot for real, so
                // its Canvas.Top now reflects the new order.
                SelectedWrap.RenderTransform = new TranslateTransform(0,0);
                Canvas.SetLeft(SelectedWrap, 5);
                Canvas.SetTop(SelectedWrap, EmptyPosition);
                offsetX = 0;
                offsetY = 0;
                _isMoving = false;
                SelectedWrap.Effect = new DropShadowEffect()
                {
                    Color = new Color { A = 255, R = 200, G = 200, B = 200 },
                    Direction = 320,
                    ShadowDepth = 1,
                    BlurRadius = 3,
                    Opacity = 1
                };
                int mycount = VisualTreeHelper.GetChildrenCount(p);
                List<BootItem> TempList = new List<BootItem>();
                for (int i =0; i< mycount; i++) 
                { 
                    WrapPanel myWrap = VisualTreeHelper.GetChild(p, i) as WrapPanel;
                    // Slot index is (top - 3) / 25, so tops 3, 28 and 53 give 0, 1 and 2. Tile
                    // tops only move by 25 or take another tile's old top, so they stay on this
                    // grid.
                    TempList.Add(new BootItem() { Name = myWrap.Tag.ToString(), Position = (Canvas.GetTop(myWrap) -3 )/25 });
                }
                // OrderBy is stable, so tiles sharing a slot keep their order as children.
                TempList = TempList.OrderBy(a => a.Position).ToList();
                string NewOrder = "";
                // Joined with ':' and no leading separator, the same form FeedBoot splits.
                foreach (var item in TempList) { if (NewOrder == "") { NewOrder = item.Name; } else { NewOrder = NewOrder + ":" + item.Name; } }
                var actItem = DockPanelBios.FindName(p.Name.Replace("Canvas", "Actual_"));
                if (actItem is TextBlock tx) { tx.Text = NewOrder; }
                FeedBoot(p.Name); FeedDeviceBoot(p.Name.Replace("Canvas", ""));
            }

            // Runs for both outcomes, after the string has been rewritten, so CheckPrevious gets
            // the final order.
            CheckPrevious(p.Name.Replace("Canvas", ""));
            SelectedWrap.ReleaseMouseCapture();
        }

        /// <summary>
        /// Removes generated menu content listed in ToDeleteDict before a refresh. Each key is
        /// "action,name": "ToRemove" empties the named WrapPanel and "ToUnregister" removes the
        /// name from the window's name scope.
        /// </summary>
        private void ClearForRefresh()
        {
            foreach (var fullname in ToDeleteDict.Keys)
            {
                string[] result = fullname.Split(',');

                if (result[0] == "ToRemove")
                {
                    var el = DockPanelBios.FindName(result[1]);
                    // Removes at most the first 99 children; a panel with more keeps the rest.
                    if (el is WrapPanel wp) { wp.Children.RemoveRange(0, Math.Min(99, wp.Children.Count));}
                }
                if (result[0] == "ToUnregister") 
                { 
                    // A failed unregistration is written to the console and skipped, so the
                    // remaining keys are still processed.
                    try
                    { 
                        UnregisterName(result[1]); 
                    }
                    catch(Exception ex) { System.Console.WriteLine("*** Error in ClearForRefresh for item : " + result[1] + " - "+ ex.Message + "***"); }
                }
            }
            // The dictionary is cleared only after the loop, because changing it while its keys
            // are enumerated would throw.
            ToDeleteDict.Clear(); SubMenuHeightdict.Clear(); Wrap_Menu_New.Children.Clear(); TxtNewItems.Text = "";
            Tab_New.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Click handler that only forwards to Do_Check_Local_Remote and ignores the sender and
        /// event data.
        /// </summary>
        private void Check_Local_Remote(object sender, RoutedEventArgs e)
        {
            Do_Check_Local_Remote();
        }
    }
}
