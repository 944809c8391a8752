// Stand-in for the UI framework MetroIntelGenericUIFramework: its styled window, here a plain Window.
using System.Windows;

namespace MetroIntelGenericUIFramework.CustomControls
{
    public class MetroStyledWindow : Window
    {
    }
}
