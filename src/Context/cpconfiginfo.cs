/*
 * Plain data record with an integer key, two strings and an extra number.
 */
namespace SharePint.Context
{
    public  class cpconfiginfo
    {
        public int c_id { get; set; }
        public string c_title { get; set; }
        public string c_ht { get; set; }
        public int no { get; set; }
    }
}
