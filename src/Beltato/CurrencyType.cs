/*
 * Currencies that amounts can be in; USD is the only member.
 */
namespace Beltato
{
    public enum CurrencyType
    {
        USD
    }
}
