// Stand-in for Syncfusion's Theme (commercial, not served): a named visual theme.
namespace Syncfusion.SfSkinManager
{
    public class Theme
    {
        public Theme()
        {
        }

        public Theme(string themeName)
        {
            ThemeName = themeName;
        }

        public string ThemeName { get; set; }
    }
}
