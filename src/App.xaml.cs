/*
 * Shared static state: the program's data folder, its export folder and file name, and machine
 * details such as model, serial number, firmware version and vendor; GuiObj holds one setting's
 * text fields.
 */
using System;
using System.Linq;
using System.Reflection;

namespace PowerBios
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }

    public class Settings_PB
    {
        private static string GetMyPath()
        {
            // A base directory containing "WindowsApps" sends data to
            // LocalApplicationData\PowerBios; any other path uses the assembly's own folder.
            if (AppDomain.CurrentDomain.BaseDirectory.Contains("WindowsApps"))
            { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PowerBios"); }
            else { return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }
        public static string MyPath = GetMyPath();
        /// <summary>
        /// Static initializers run in textual order, so MyPath must stay above this line or
        /// Path.Combine receives null and throws; the trailing backslash lets a file name be
        /// appended directly.
        /// </summary>
        public static string ExportWmiItemPath = System.IO.Path.Combine(MyPath, "Export") + @"\";
        public static string ExportWmiItemFileName;
        public static string Full_MTM_Name;
        public static string Full_Family_Version;
        public static string Full_Serial_Number;
        public static string Full_Bios_Version;
        public static string Full_Bios_Date;
        public static bool IsThinkPad;
        public static string Full_Vendor_Name;
    }

    class GuiObj
    {
        public string WMI_Name { get; set; }
        public string WMI_Menu { get; set; }
        public string WMI_SubMenu { get; set; }
        public string WMI_Title { get; set; }
        public string WMI_Type { get; set; }
        public string WMI_Default { get; set; }
        public string WMI_Help { get; set; }
    }
}
