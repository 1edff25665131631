/*
 * Extends the inherited leave attributes with a transaction type and three integer open-tile
 * fields.
 */
namespace Beltato
{
    public class SecurityInfoCardLeaveAttributes : InfoCardLeaveAttributes
    {
        public SecurityInfoCard.TypeOfTransaction typeOfTransaction;

        public int startOpenTiles;
        public int numberLongOpenTiles;
        public int numberShortOpenTiles;
    }
}
