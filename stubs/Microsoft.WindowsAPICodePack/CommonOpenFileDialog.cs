/*
 * Stand-in for Microsoft.WindowsAPICodePack's CommonOpenFileDialog as PowerBios uses it, a folder
 * picker only (every caller sets IsFolderPicker): WPF's own OpenFolderDialog does the picking.
 */
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            var dialog = new OpenFolderDialog { Title = Title, InitialDirectory = InitialDirectory };
            bool? picked = dialog.ShowDialog();
            FileName = dialog.FolderName;
            return picked == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>Stand-in: PowerBios imports this namespace and uses nothing in it.</summary>
    public static class ShellNamespace { }
}

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    /// <summary>Stand-in: PowerBios imports this namespace and uses nothing in it.</summary>
    public static class TaskbarNamespace { }
}
