/*
 * Row class for one menu entry tied to a press account by PressId. It declares no navigation
 * property, so the owner is fetched by querying on that id.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class press_menu
    {
        public int Id { get; set; }
        public int PressId { get; set; }
        public string Name { get; set; }
        public string Pic { get; set; }
        public int Sort { get; set; }
        public string Url { get; set; }
        public int Flag { get; set; }
        public string Bohui { get; set; }
    }
}
