// Stand-in for the UI framework MetroIntelGenericUIFramework: its message box, shown here with
// WPF's own MessageBox. The button labels, the check box and the default button are not used.
using System;
using System.Collections.Generic;
using System.Windows;
using MetroIntelGenericUIFramework.Common;

namespace MetroIntelGenericUIFramework.UserControls
{
    public static class GfxMessageBoxControl
    {
        public static GfxMessageBoxResult ShowDialogMe(Window owner, WindowStartupLocation startupLocation, string message, string title,
            GfxMessageBoxImage image, GfxMessageBoxButton button, List<string> buttonLabels, bool bShowCheckBox, int iDefaultButton, string detail)
        {
            string text = String.IsNullOrEmpty(detail) ? message : message + Environment.NewLine + Environment.NewLine + detail;
            MessageBoxResult result = MessageBox.Show(owner, text, title,
                (GfxMessageBoxButton.YESNO == button) ? MessageBoxButton.YesNo : MessageBoxButton.OK,
                (GfxMessageBoxImage.Question == image) ? MessageBoxImage.Question : MessageBoxImage.Warning);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    return GfxMessageBoxResult.YES;
                case MessageBoxResult.No:
                    return GfxMessageBoxResult.NO;
                default:
                    return GfxMessageBoxResult.OK;
            }
        }
    }
}
