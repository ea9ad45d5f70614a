// Stand-in for DevExpress.Maui.Core's theming (not available here): the app picks a theme colour at start
// and opts out of Android's system colours; nothing draws here, so the choice is only kept.
using Microsoft.Maui.Graphics;

namespace DevExpress.Maui.Core;

public static class ThemeManager
{
    public static bool UseAndroidSystemColor { get; set; }
    public static Theme? Theme { get; set; }
}

public class Theme
{
    public Theme(Color seedColor)
    {
    }
}
