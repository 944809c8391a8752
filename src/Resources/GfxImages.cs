/*
 * Loads PNG images by name from the assembly's compiled WPF resources. InitResourceManager must
 * run before GetImageSource, or m_resourceManager is null.
 */
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Resources
{
    /// <summary>
    /// The program's images, Resources\Images\NAME.png built in as WPF resources.
    /// </summary>
    public static class GfxImages
    {
        private static ResourceManager m_resourceManager;

        public static void InitResourceManager()
        {
            Assembly assembly = typeof(GfxImages).Assembly;
            // WPF stores compiled resources in the resource set named after the assembly plus
            // ".g".
            m_resourceManager = new ResourceManager(assembly.GetName().Name + ".g", assembly);
        }

        public static ImageSource GetImageSource(string name)
        {
            // Keys are lower-case paths, so "Monitor" becomes "resources/images/monitor.png".
            using (Stream stream = m_resourceManager.GetStream("resources/images/" + name.ToLowerInvariant() + ".png"))
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the stream can be disposed on
                // return. Freeze then lets other threads use the image.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
