/*
 * Row class for one collected item, holding a user, a type, a class value, a content id and a
 * time.
 */
namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_con_collect
    {
        public int id { get; set; }
        public int userId { get; set; }
        public int type { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword class serve as a property name, and at runtime the
        /// property is simply named class, which is the name the model mapping matches.
        /// </summary>
        public int @class { get; set; }
        public int conId { get; set; }
        public System.DateTime time { get; set; }
    }
}
