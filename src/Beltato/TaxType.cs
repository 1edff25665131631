/*
 * The two tax classes: short term and long term.
 */
namespace Beltato
{
    public enum TaxType
    {
        SHORTTERM,
        LONGTERM
    }
}
