/*
 * Holds one change to a user's integral, with the resulting value, the change, a text note and the
 * time.
 */
using System;

namespace SharePint.Context
{
   public class web_user_integrals
    {
        public int id { get; set; }
        public int userId { get; set; }
        public int integral { get; set; }
        public int change { get; set; }
        public string con { get; set; }
        public DateTime time { get; set; }
    }
}
