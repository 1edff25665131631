/*
 * Base for data-fetching models, adding an overridable DataRequest that does nothing.
 */
using Beltato.Backend.Connector;
using SimpleJSON;
namespace Beltato.Models
{
    public class SyncModel : DatabaseModel
    {
        public virtual void DataRequest() { }
    }
}
