/*
 * Describes one menu item with name, description, picture, link, colours, Zhiling, a Sort value
 * and an IsAd int flag.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class wky_menu
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Describe { get; set; }
        public string Picture { get; set; }
        public string Linker { get; set; }
        /// <summary>
        /// The colours are kept as three separate strings, and none is checked or derived.
        /// </summary>
        public string Color { get; set; }
        public int Sort { get; set; }
        public string Color1 { get; set; }
        public string Color2 { get; set; }
        public string Zhiling { get; set; }

         public int IsAd { get; set; }



    }
}
