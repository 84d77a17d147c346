/*
 * Row class for a banner entry with a name, image, link, sort position, type, PressId, Flag and
 * Bohui.
 */
namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_flash
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string Url { get; set; }
        public int Sort { get; set; }
        /// <summary>
        /// Type and Flag are ints whose meanings live in reading code. Bohui is a free string
        /// stored beside them.
        /// </summary>
        public int Type { get; set; }
        public int PressId { get; set; }
        public int Flag { get; set; }
        public string Bohui { get; set; }
    }
}
