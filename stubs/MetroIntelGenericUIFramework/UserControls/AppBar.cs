// Stand-in for the UI framework MetroIntelGenericUIFramework: the bar of buttons at the bottom of
// the window. A click on any of its buttons raises AppButtonClick with that button as OriginalSource.
using System.Windows;
using System.Windows.Controls;

namespace MetroIntelGenericUIFramework.UserControls
{
    public class AppBar : StackPanel
    {
        public event RoutedEventHandler AppButtonClick;

        public AppBar()
        {
            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Right;
        }

        public void AddButton(AppBarButton button)
        {
            button.Click += (sender, e) =>
            {
                if (null != AppButtonClick)
                {
                    AppButtonClick(this, e);
                }
            };
            Children.Add(button);
        }
    }
}
