/*
 * Holds one fill-up-during-dispense reservation: the reserved can item, the kind of amount, a
 * static fill-up amount, and whether that static amount is a weight.
 */
namespace hDispenserInterfaces
{
    public class hCanisterFillUpDuringDispenseReservation : ICanisterFillUpDuringDispenseReservation
    {
        public IDispensingCanItem ReservedCanItem
        {
            get;
            set;
        }

        public E_FillUpDuringDispenseReservationAmountType AmountType
        {
            get;
            set;
        }

        public double FillUpStaticAmount
        {
            get;
            set;
        }

        public bool IsFillUpStaticAmountByWeight
        {
            get;
            set;
        }
    }
}
