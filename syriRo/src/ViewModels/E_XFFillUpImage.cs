/*
 * Four images; each of the four later names aliases one of them, sharing values zero to three.
 */
namespace syriRo.ViewModels
{
    public enum E_XFFillUpImage
    {
        Scale,
        BottleOnScale,
        DoFillUp,
        NoFillUp,
        OnScale = Scale,
        Present = BottleOnScale,
        NotPresent = DoFillUp,
        Disconnected = NoFillUp
    }
}
