/*
 * Lists the element kinds; None comes first, so it is the zero default.
 */
namespace VelvoVex
{
   public enum E_XMLLoadingElementType{
       None,
       Canisters,
       Agitation,
       Settings,
       Calibration
   }

}
