/*
 * Software product IDs; the license classes set TintWise_POS and UDCPDriver.
 */
namespace HERO_License
{
    public enum E_SoftwareID { Unknown = 0, TintWise_POS, TintWise_LAB, UDCPDriver, 
        HERO_Artist, OMSPumpManager, PCPDriver, AccuraInfinityPump,
        NotDefine, TintWise, TintWisePOS, hAMS, hAccount, hMake, hAsprova, hSpeCal, HPChampion, HPUltra }
}
