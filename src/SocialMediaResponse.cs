/*
 * SQLite row for table SocialMedia holding a response's code, status and data, keyed by
 * auto-increment _id.
 */
using SQLite;

namespace Quaveno
{
    [Table("SocialMedia")]
    public class SocialMediaResponse
    {
        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }
        public int code { get; set; }
        public string status { get; set; }
        public string data { get; set; }

    }
}
