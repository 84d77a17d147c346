/*
 * Holds one payment order of a user, with amount, type, status and times, plus optional links to a
 * print order, course, word, code or chapter.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web_userwxorder
    {
        public int Id { get; set; }
        public string OrderNo { get; set; }
        public int UerId { get; set; }
        public decimal Balance { get; set; }
        public int OrderType { get; set; }
        public string Instroduce { get; set; }
        public System.DateTime AddTime { get; set; }
        public int OrderFlag { get; set; }
        public Nullable<System.DateTime> DoTime { get; set; }
        /// <summary>
        /// These links are nullable ints. The class neither requires any one of them nor checks
        /// that they match OrderType.
        /// </summary>
        public Nullable<int> PrintOrderId { get; set; }
        public Nullable<int> CourseId { get; set; }
        public Nullable<int> IsCoupon { get; set; }
        public Nullable<int> WordId { get; set; }
        public Nullable<int> CodeId { get; set; }
        public Nullable<int> ChapterId { get; set; }
        public int PressId { get; set; }
        /// <summary>
        /// Fromid and Entranceid are plain ints that default to 0 when not set.
        /// </summary>
        public int Fromid { get; set; }
        public int Entranceid { get; set; }
    }
}
