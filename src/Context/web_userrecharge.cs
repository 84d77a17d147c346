/*
 * Describes one recharge option: a decimal amount, an int GiveSum and a sort position.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web_userrecharge
    {
        public int Id { get; set; }
        public decimal Rechargebalance { get; set; }
        public int GiveSum { get; set; }
        public int Sort { get; set; }
        
    }
}
