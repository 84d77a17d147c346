/*
 * Plain data row with int Id, UserId, WordId and FromUserId and a DateTime ExpireTime; no logic.
 */
using System;

namespace SharePint.Context
{
    public class web_usershareword
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int WordId { get; set; }
        public int FromUserId { get; set; }
        public DateTime ExpireTime { get; set; }
    }
}
