/*
 * Exposes a display colour as three separate integer channels: blue, green and red.
 */
namespace hDispenserInterfaces
{
    public interface IHasDisplayColor
    {
        int DisplayColor_B { get; set; }

        int DisplayColor_G { get; set; }

        int DisplayColor_R { get; set; }
    }
}
