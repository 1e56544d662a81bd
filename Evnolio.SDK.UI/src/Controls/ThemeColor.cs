/*
 * Declares three color values; White, Gray and Black map to 0, 1 and 2.
 */
namespace Evnolio.SDK.UI.Controls
{
    public enum ThemeColor
    {
        White,
        Gray,
        Black
    }
}
