/*
 * Exposes bitmap images as static getters that return Properties.Resources members directly, and
 * passes a culture setting through to the same resource class.
 */
using System.Drawing;
using System.Globalization;

namespace ThermoFisher.CommonCore.Basics
{
	public class Images
	{
		public static Bitmap ArrowAll3D
		{
			get
			{
				return Properties.Resources.ArrowAll3D;
			}
		}
		public static Bitmap ArrowDown3D
		{
			get
			{
				return Properties.Resources.ArrowDown3D;
			}
		}
		public static Bitmap ArrowLeft3D
		{
			get
			{
				return Properties.Resources.ArrowLeft3D;
			}
		}
		public static Bitmap ArrowRight3D
		{
			get
			{
				return Properties.Resources.ArrowRight3D;
			}
		}
		public static Bitmap ArrowUp3D
		{
			get
			{
				return Properties.Resources.ArrowUp3D;
			}
		}
		public static Bitmap Collapsed
		{
			get
			{
				return Properties.Resources.Collapsed;
			}
		}
		public static Bitmap Expanded
		{
			get
			{
				return Properties.Resources.Expanded;
			}
		}
		public static Bitmap Reload3D
		{
			get
			{
				return Properties.Resources.Reload3D;
			}
		}
		public static Bitmap Save
		{
			get
			{
				return Properties.Resources.Save;
			}
		}
		/// <summary>
		/// Although this is an instance property, it reads and writes the static
		/// Properties.Resources.Culture, so a value set through any Images instance is seen by
		/// every other instance and by the resource class behind the static getters.
		/// </summary>
		public CultureInfo Culture
		{
			get
			{
				return Properties.Resources.Culture;
			}
			set
			{
				Properties.Resources.Culture = value;
			}
		}
	}
}
