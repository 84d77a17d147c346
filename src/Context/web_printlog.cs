/*
 * Stores one print log entry that ties an order, by number and id, to a file path, a job id, a
 * page count and a raw text payload.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web_printlog
    {
        public int Id { get; set; }
        public string OrderNo { get; set; }
        public int OrderId { get; set; }
        public string FilePath { get; set; }
        public string JobId { get; set; }
        public int Pages { get; set; }
        /// <summary>
        /// Kept as an unparsed string, and nothing here checks its format.
        /// </summary>
        public string Json { get; set; }
        public System.DateTime CreatTime { get; set; }
    }
}
