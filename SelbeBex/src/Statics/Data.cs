/*
 * Two plain data holders with no behaviour: one carries five unit objects, each created with its
 * instance so none starts null, and the other carries five matching integer identifiers that start
 * at zero.
 */
using System.Windows.Forms;

namespace SelbeBex.Statics
{
    public class GetTintWiseUnitSettingsResult
    {
        public HERO_UnitText.Unit ComponentsUnit = new HERO_UnitText.Unit();
        public HERO_UnitText.Unit BasesUnit = new HERO_UnitText.Unit();
        public HERO_UnitText.Unit CanisterLevelUnit = new HERO_UnitText.Unit();
        public HERO_UnitText.Unit CanisterFillUpUnit = new HERO_UnitText.Unit();
        public HERO_UnitText.Unit CanisterCapacityUnit = new HERO_UnitText.Unit();
    }

    public class GetTintWiseUnitIdSettingsResult
    {
        public int ComponentsID;
        public int BasesID;
        public int CanisterLevelID;
        public int CanisterFillUpID;
        public int CanisterCapacityID;
    }

}
