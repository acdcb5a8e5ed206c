using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The assembly's plot resources: two strings from Properties/Resource1.resx (the test
    /// character used to measure text and the delimiter that starts small text in a label) and
    /// the four menu icons, shipped as blank 16x16 PNG placeholders in Properties/Images and read
    /// from the manifest on every call, so each caller gets its own Bitmap.
    /// </summary>
    internal class Resource1
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("ThermoFisher.CommonCore.MassSpecPlot.Properties.Resource1", typeof(Resource1).Assembly);
                }

                return _resourceManager;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string TestCharacter
        {
            get { return ResourceManager.GetString("TestCharacter", Culture); }
        }

        internal static string DelimiterCharacter
        {
            get { return ResourceManager.GetString("DelimiterCharacter", Culture); }
        }

        internal static Bitmap undo16
        {
            get { return GetBitmap("undo16"); }
        }

        internal static Bitmap redo16
        {
            get { return GetBitmap("redo16"); }
        }

        internal static Bitmap resetScale16
        {
            get { return GetBitmap("resetScale16"); }
        }

        internal static Bitmap clipboardAdd16
        {
            get { return GetBitmap("clipboardAdd16"); }
        }

        private static Bitmap GetBitmap(string name)
        {
            Assembly assembly = typeof(Resource1).Assembly;
            using (var stream = assembly.GetManifestResourceStream("ThermoFisher.CommonCore.MassSpecPlot.Properties.Images." + name + ".png"))
            {
                if (stream == null)
                {
                    return new Bitmap(16, 16);
                }

                using (var image = new Bitmap(stream))
                {
                    return new Bitmap(image);
                }
            }
        }
    }
}
