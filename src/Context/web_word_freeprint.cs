/*
 * Records one free print of a word by a user, with printer ids, a count, print options and the
 * print time.
 */
using System;

namespace SharePint.Context
{
   public class web_word_freeprint
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int WordId { get; set; }
        public int PrintingId { get; set; }
        public int PrintId { get; set; }   
        public int Num { get; set; }   
        /// <summary>
        /// The options are free strings and Multi is an int, and none of them is checked here.
        /// </summary>
        public string PageType { get; set; }
        public string PrintColor { get; set; }
        public string Duplex { get; set; }
        public string Direction { get; set; }
       
        public int Multi { get; set; } 
        public DateTime PrintTime { get; set; }   
    }
}
