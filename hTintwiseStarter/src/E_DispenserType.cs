namespace hTintWiseLogDrv
{
    /// <summary>
    /// The dispenser (device) types of the TintWise log driver, listed by the internal drivers.
    /// </summary>
    public enum E_DispenserType
    {
        Invalid = 0,
        Elettropompa,
        DispenserElettronico,
        Compteur,
        Gettone,
        Gettoniera,
        CompteurGpl,
        Bilancia,
        Cambiodenaro,
        Cassetto,
        Porta,
        DPR,
        Monetica,
        GestoreServizi,
        NoDispenser,
        Periferica,
        Totalizzatore,
        CambioContanti,
        PosKeyboard,
        Newton,
        SnagBoy
    }
}
