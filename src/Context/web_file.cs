/*
 * Row class for a stored file, holding optional user and word ids, its URL, name, extension, type
 * flags and an add time.
 */
namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_file
    {
        public int Id { get; set; }
        /// <summary>
        /// UerId and WordId are nullable, so a file can belong to neither, and queries must allow
        /// for null.
        /// </summary>
        public Nullable<int> UerId { get; set; }
        public Nullable<int> WordId { get; set; }
        public string Url { get; set; }
        public System.DateTime AddTime { get; set; }
        /// <summary>
        /// Rows carry a DelFlag, so code listing files has to filter on it, because the DbSet
        /// returns every row.
        /// </summary>
        public int DelFlag { get; set; }
        public string Name { get; set; }
        public int IsPic { get; set; }
        public string Ext { get; set; }
        public int Type { get; set; }
        public int DownId { get; set; }
    }
}
