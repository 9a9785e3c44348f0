namespace SelbeBex.HeroMessageBox
{
    /// <summary>
    /// Where the message box opens on one axis: centred on its owner (on the screen when it has
    /// none), centred on the screen, at Left/TopValue pixels, or at Left/TopValue percent of the screen.
    /// </summary>
    public enum E_MessageLocationType
    {
        CenterOwner = 0,
        CenterScreen,
        Pixels,
        ScreenPercent
    }

    /// <summary>
    /// How big the message box is on one axis: fitted to its text (up to MaxWidth/MaxHeight when
    /// they are above 0), Width/HeightValue pixels, or Width/HeightValue percent of the screen.
    /// </summary>
    public enum E_MessageSizeType
    {
        AutoSize = 0,
        Pixels,
        ScreenPercent
    }
}
