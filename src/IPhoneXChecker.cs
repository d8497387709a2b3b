/// <summary>
/// True for tall screens, where the height is more than twice the width: 2436 &gt; 2×1125.
/// </summary>
public static class IPhoneXChecker
{
    public static bool isX
    {
        get { return ScreenController.height > 2 * ScreenController.width; }
    }
}
