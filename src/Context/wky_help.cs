/*
 * Holds one help entry with a type, a title, content and a Sort position.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class wky_help
    {
        public int Id { get; set; }
        public int HelpType { get; set; }
        public string Title { get; set; }
        public string HContent { get; set; }
        public int Sort { get; set; }
    }
}
