using velveVex;


using hDispenserInterfaces;
using syriRo.Dispenser;

namespace syriRo.Dispenser
{
    /// <summary>
    /// A can type whose info object is always a TELREVEXPurgeDispensingCanInfo.
    /// </summary>
    public class TELREVEXPurgeDispensingCan : hDispensingCan
    {
        /// <summary>
        /// This hides the base CastedInfo. It is null if Info has been replaced by another type.
        /// </summary>
        new public TELREVEXPurgeDispensingCanInfo CastedInfo => Info as TELREVEXPurgeDispensingCanInfo;
        public override IDispensingCanInfo GetNewCanInfoInstance()
        {
            return new TELREVEXPurgeDispensingCanInfo();
        }
    }



}
