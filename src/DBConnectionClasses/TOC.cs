/*
 * One table-of-contents entry with a type, title, content and order number, linked to a parent by
 * parent_id and tagged with region, mode, scenario and level.
 */
namespace DBConnectionClasses
{
    public class TOC
    {
        public int id { get; set; }
        public string type { get; set; }
        public int parent_id { get; set; }
        public string title { get; set; }
        public int numOrder { get; set; }
        public string region { get; set; }
        public string mode { get; set; }
        public string content { get; set; }
        public int scenario { get; set; }
        public int level { get; set; }
    }
}
