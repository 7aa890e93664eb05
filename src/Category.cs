using System.Collections.Generic;
using SQLite;

namespace Quaveno
{
    /// <summary>
    /// A category of the tree the server sends. The loader stores it flattened: hasChild marks a
    /// parent and parentId links a sub-category to it; child is not stored.
    /// </summary>
    [Table("Category")]
    public class Category
    {
        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }
        public string id { get; set; }
        public string slug { get; set; }
        public string term_id { get; set; }
        public string nepalias_en { get; set; }
        public bool hasChild { get; set; }
        public string parentId { get; set; }
        [Ignore]
        public List<Category> child { get; set; }
    }

    public class CategoryResponse
    {
        public int code { get; set; }
        public string status { get; set; }
        public List<Category> data { get; set; }
    }
}
