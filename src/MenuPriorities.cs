/// <summary>
/// Shared menu priority integers. DEV_OPTIONS, SAVES and LOCALIZATION all use -400, and TIPS sits
/// one above them at -399.
/// </summary>
public static class MenuPriorities
{
    public const int TIPS = -399;
    public const int DEV_OPTIONS = -400;
    public const int SAVES = -400;
    public const int LOCALIZATION = -400;
    public const int ASSETS = 100;
    public const int CAMERA = -10;
}
