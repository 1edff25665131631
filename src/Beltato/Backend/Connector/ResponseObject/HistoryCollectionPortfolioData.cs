namespace Beltato.Backend.Connector.ResponseObject
{
    /// <summary>
    /// Hands a sandbox collection on to the view that opens next.
    /// </summary>
    public class HistoryCollectionPortfolioData
    {
        public CardSerializedCollectionData collectionData;

        public HistoryCollectionPortfolioData(CardSerializedCollectionData p_collectionData)
        {
            collectionData = p_collectionData;
        }
    }
}
