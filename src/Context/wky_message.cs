/*
 * Plain data row with a UserId, Title, MContent, SendTime and an int IsRead; it carries no logic.
 */
using System;

namespace SharePint.Context
{
    public class wky_message
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Title { get; set; }
        public string MContent { get; set; }
        public DateTime SendTime { get; set; }
        public int IsRead { get; set; }
    }
}
