namespace HERO_MPUSBDrv
{
    /// <summary>
    /// Command byte of a USB packet to the board.
    /// </summary>
    public enum E_MPUSBCmd
    {
        READ = 1,
        WRITE = 2,
        SAVE_EEPROM = 3,
        PROGRAM = 4,
    }
}
