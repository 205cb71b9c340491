namespace Dradetix;

public static class ProductEdition
{
    public static readonly bool IsPro =
#if DRADETIX_PRO
        true;
#else
        false;
#endif
    public static string Name => IsPro ? "Dradetix Pro" : "Dradetix Free";
    public static bool CanUse(ToolMode mode) => IsPro ||
        mode is not (ToolMode.Line or ToolMode.Arrow or ToolMode.Rectangle or ToolMode.Ellipse);
}
