/*
 * Reports whether the app runs on a device whose idiom is desktop.
 */
namespace LeftForYou.Services;

public static class DesktopShell
{
    public static bool IsDesktop => DeviceInfo.Current.Idiom == DeviceIdiom.Desktop;
}
