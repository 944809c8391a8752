// Stand-in for the UI framework MetroIntelGenericUIFramework: the message box's enums and the
// header menu's delegate.
namespace MetroIntelGenericUIFramework.Common
{
    public enum GfxMessageBoxResult
    {
        YES,
        NO,
        OK
    }

    public enum GfxMessageBoxImage
    {
        Warning,
        Question
    }

    public enum GfxMessageBoxButton
    {
        OK,
        YESNO
    }
}

namespace MetroIntelGenericUIFramework.Common.Delegates
{
    public delegate void MenuItemSelected(string menuItem);
}
