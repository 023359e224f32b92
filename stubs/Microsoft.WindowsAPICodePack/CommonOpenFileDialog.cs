/*
 * Stand-in for Microsoft.WindowsAPICodePack's CommonOpenFileDialog: WPF's own OpenFolderDialog
 * and OpenFileDialog do the picking.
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
            bool? picked;
            if (IsFolderPicker)
            {
                var folders = new OpenFolderDialog { Title = Title, InitialDirectory = InitialDirectory };
                picked = folders.ShowDialog();
                FileName = folders.FolderName;
            }
            else
            {
                var files = new OpenFileDialog { Title = Title, InitialDirectory = InitialDirectory };
                picked = files.ShowDialog();
                FileName = files.FileName;
            }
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
