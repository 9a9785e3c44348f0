/*
 * Selects what an operator confirmation prompt asks about: refill done or scale connection.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXAskOperatorConfirmationVMMode
    {
        None = 0,

        RefillDone = 1,
        RefillDoneAfterLastDispense = 2,

        ScaleConnection = 3,
    }
}
