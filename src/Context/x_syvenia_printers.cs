/*
 * Describes one printer with its Mac, location, price, owner openids and percentages, server
 * connection, model, and shop id, all as plain properties.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class x_syvenia_printers
    {
        public int Id { get; set; }
        public int Ayid { get; set; }
        public string Mac { get; set; }
        public string Logo { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A string, while UpdateTime is a nullable DateTime, and no conversion between them
        /// happens here.
        /// </summary>
        public string CreatTime { get; set; }
        public int Price { get; set; }
        public string Address { get; set; }
        public int PublicUse { get; set; }
        public string Point { get; set; }
        public string Tel { get; set; }
        public int Level { get; set; }
        public string Notes { get; set; }
        public int Enabled { get; set; }
        public string WireOpenid { get; set; }
        /// <summary>
        /// Percentage and DealerPercentage are ints, so only whole values fit, and nothing checks
        /// their range or their sum.
        /// </summary>
        public int Percentage { get; set; }
        public string WiredealerOpenid { get; set; }
        public int DealerPercentage { get; set; }
        public string PrinterServer { get; set; }
        public int PrinterPortNumber { get; set; }
        public string Connection { get; set; }
        public int Modelid { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays null rather than 0.
        /// </summary>
        public Nullable<int> SyncCups { get; set; }
        public Nullable<System.DateTime> UpdateTime { get; set; }
        public int PrintShopId { get; set; }
        public int OnlyBlackPrint { get; set; }
    }
}
