/*
 * Purge-specific circuit entry of a dispensing can item, adding nothing to its base.
 */
using velveVex;

using hDispenserInterfaces;


namespace syriRo.Dispenser
{
    public class TELREVEXPurgeDispensingCanItemCircuit : hDispensingCanItemCircuit
    {


        public TELREVEXPurgeDispensingCanItemCircuit() : base()
        {

        }


    }



}
