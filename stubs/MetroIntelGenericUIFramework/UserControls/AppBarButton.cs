// Stand-in for the UI framework MetroIntelGenericUIFramework: a button of the app bar. It shows
// its label, and the first (rest) image where images are given; Tag holds the label.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MetroIntelGenericUIFramework.UserControls
{
    public class AppBarButton : Button
    {
        public enum AppBarButtonType
        {
            Normal
        }

        public AppBarButton(string label, AppBarButtonType buttonType)
        {
            Tag = label;
            Content = label;
            Margin = new Thickness(5);
            Padding = new Thickness(5);
        }

        /// <summary>
        /// images: rest, hover, pressed and disabled.
        /// </summary>
        public AppBarButton(string label, ObservableCollection<ImageSource> images) : this(label, AppBarButtonType.Normal)
        {
            StackPanel content = new StackPanel() { Orientation = Orientation.Horizontal };
            content.Children.Add(new Image() { Source = images[0], Width = 24, Height = 24 });
            content.Children.Add(new TextBlock() { Text = label, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) });
            Content = content;
        }
    }
}
