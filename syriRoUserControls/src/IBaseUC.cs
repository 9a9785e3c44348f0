namespace syriRo.UserControls
{
    /// <summary>
    /// How the window that hosts a control sizes itself around it (read by the container windows).
    /// </summary>
    public enum E_BaseUCResizeRequiredMode
    {
        WorkAreaSpecified,
        FullScreen,
        Fixed,
        Resizable,
        Resizeable = Resizable,
        FitOnlyBySize,
        CONTENT
    }

    /// <summary>
    /// A page control shown in a container window.
    /// </summary>
    public interface IBaseUC
    {
        E_BaseUCResizeRequiredMode SizeMode { get; }
    }
}
