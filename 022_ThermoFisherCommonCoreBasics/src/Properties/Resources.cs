using System.Drawing;
using System.Globalization;
using System.IO;

namespace ThermoFisher.CommonCore.Basics.Properties
{
	/// <summary>
	/// The assembly's image resources. Each image ships as an embedded PNG beside this file
	/// (Properties/Images/NAME.png, blank 16x16 placeholders) and is read from the manifest on
	/// every call, so each caller gets its own Bitmap. Culture is the culture of the lookup; the
	/// images have no culture-specific versions.
	/// </summary>
	internal class Resources
	{
		private static CultureInfo _resourceCulture;

		internal static CultureInfo Culture
		{
			get
			{
				return _resourceCulture;
			}
			set
			{
				_resourceCulture = value;
			}
		}

		internal static Bitmap ArrowAll3D
		{
			get
			{
				return GetBitmap("ArrowAll3D");
			}
		}

		internal static Bitmap ArrowDown3D
		{
			get
			{
				return GetBitmap("ArrowDown3D");
			}
		}

		internal static Bitmap ArrowLeft3D
		{
			get
			{
				return GetBitmap("ArrowLeft3D");
			}
		}

		internal static Bitmap ArrowRight3D
		{
			get
			{
				return GetBitmap("ArrowRight3D");
			}
		}

		internal static Bitmap ArrowUp3D
		{
			get
			{
				return GetBitmap("ArrowUp3D");
			}
		}

		internal static Bitmap Collapsed
		{
			get
			{
				return GetBitmap("Collapsed");
			}
		}

		internal static Bitmap Expanded
		{
			get
			{
				return GetBitmap("Expanded");
			}
		}

		internal static Bitmap Reload3D
		{
			get
			{
				return GetBitmap("Reload3D");
			}
		}

		internal static Bitmap Save
		{
			get
			{
				return GetBitmap("Save");
			}
		}

		private static Bitmap GetBitmap(string name)
		{
			using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("ThermoFisher.CommonCore.Basics.Properties.Images." + name + ".png"))
			{
				// The Bitmap is copied so that it does not depend on the stream staying open.
				using (Bitmap image = new Bitmap(stream))
				{
					return new Bitmap(image);
				}
			}
		}
	}
}
