using System;

namespace CfgEditor
{
    /// <summary>
    /// Dialogs the text-and-button control can open
    /// </summary>
    public enum DialogType
    {
        OpenFileDialog,
        FolderBrowserDialog,
        FolderBrowser = FolderBrowserDialog,
        RangePair
    }
}
