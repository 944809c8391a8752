// Stand-in for the UI framework MetroIntelGenericUIFramework: the page header, showing the page
// title and the menu title. Menu items are not drawn.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using MetroIntelGenericUIFramework.Common.Delegates;

namespace MetroIntelGenericUIFramework.UserControls
{
    public class Header : StackPanel
    {
        private readonly TextBlock m_pageTitle = new TextBlock() { FontSize = 24 };
        private readonly TextBlock m_menuTitle = new TextBlock() { FontSize = 16 };

        public Header()
        {
            Children.Add(m_pageTitle);
            Children.Add(m_menuTitle);
        }

        public string PageTitle
        {
            get { return m_pageTitle.Text; }
            set { m_pageTitle.Text = value; }
        }

        public void AddMenu(ObservableCollection<string> menuItems, string menuTitle, MenuItemSelected menuItemSelected)
        {
            if (null != menuTitle)
            {
                m_menuTitle.Text = menuTitle;
            }
        }
    }
}
