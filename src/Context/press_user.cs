/*
 * Row class for a press account, with login name and password fields, display names, app and pay
 * setting strings, three rate fields and promotion fields.
 */
namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class press_user
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string UserPwd { get; set; }
        public int Flag { get; set; }
        public string Name { get; set; }
        public string NameAbb { get; set; }
        public string Appid { get; set; }
        public string Appserct { get; set; }
        public string Apptoken { get; set; }
        public string Appaeskey { get; set; }
        public string Payid { get; set; }
        public string Paykey { get; set; }
        /// <summary>
        /// CreatTime keeps the model's spelling, and renaming it here without changing the model
        /// breaks materialisation.
        /// </summary>
        public System.DateTime CreatTime { get; set; }
        /// <summary>
        /// ShareRate, SharePutRate and PutRate are ints, so any rate they hold is a whole number.
        /// Records in press_putmoney and press_shareputmoney also store a PutRate column of their
        /// own.
        /// </summary>
        public int ShareRate { get; set; }
        public int SharePutRate { get; set; }
        public int PutRate { get; set; }
        public string PutName { get; set; }
        public string PutOpenid { get; set; }
        public int IsNav { get; set; }
        public string Tgqrcode { get; set; }
        public string Tgcode { get; set; }
        public int IsTui { get; set; }
    }
}
