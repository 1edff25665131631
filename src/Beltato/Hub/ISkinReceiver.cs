/*
 * Takes one skin value; skinSchemeID names the scheme it belongs to.
 */
namespace Beltato.Hub
{
    public interface ISkinReceiver<TSchemeID, TSkinType>
    {
        TSchemeID skinSchemeID { get; }

        void SetSkin(TSkinType p_value);
    }
}
