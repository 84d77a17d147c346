/*
 * Records that a user downloaded a word, with the time.
 */
using System;

namespace SharePint.Context
{
   public class web_word_down
    {
        public int id { get; set; }
        public int userId { get; set; }
        public int wordId { get; set; }
        public DateTime time { get; set; }
    }
}
