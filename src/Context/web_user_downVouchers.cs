/*
 * Holds one change to a user's voucher count, with the resulting value, the change, a text note
 * and the time.
 */
using System;

namespace SharePint.Context
{
    public class web_user_downVouchers
    {
        public int id { get; set; }
        public int userId { get; set; }
        public int voucher { get; set; }
        public int change { get; set; }
        public string con { get; set; }
        public DateTime time { get; set; }
    }
}
