/*
 * Links a composite index code to a region under an integer id.
 */
namespace DBConnectionClasses
{
    public class CompositeIndexPerRegion
    {
        public int id{get;set;}
        public string compositeIndex{get;set;}
        public string region{get;set;}
    }
}
