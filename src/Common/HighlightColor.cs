namespace SyvoRix.VS10X.Common
{
    /// <summary>
    /// Block colours. Blue, Red and GrayHistory are other names for ForNavigate, CodeMapFavorite
    /// and CodeMapHistory, so Gizmo paints and matches them with the code-map colours.
    /// </summary>
    public enum HighlightColor
    {
        Yellow,
        Green,
        Cyan,
        Magenta,
        ForNavigate,
        CodeMapFavorite,
        CodeMapHistory,
        Orange,
        Plug,
        Any,
        Blue = ForNavigate,
        Red = CodeMapFavorite,
        GrayHistory = CodeMapHistory
    }
}
