/*
 * A tax lot's status: either open or closed.
 */
namespace Beltato
{
    public enum TaxLotStatus
    {
        OPEN,
        CLOSED
    }
}
