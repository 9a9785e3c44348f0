/*
 * Carries one result as three public values, a success flag, an integer and an IsCut flag; the
 * shorter constructors chain to the full one and default the missing values to false and zero.
 */
namespace syriRo.Protocol
{
    //Hex Value Helper
    public class GetIntFromHexStringResult
    {
        public bool Success;
        public int Result;
        public bool IsCut;

        public GetIntFromHexStringResult() : this(false, 0, false) { }
        
        public GetIntFromHexStringResult(bool pSuccess, int pResult) : this(pSuccess, pResult, false) { }
        
        public GetIntFromHexStringResult(bool pSuccess, int pResult, bool pIsCut)
        {
            Success = pSuccess;
            Result = pResult;
            IsCut = pIsCut;
        }
    }
}
