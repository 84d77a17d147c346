/*
 * Describes one print shop account with login, names, contact, WeChat fields, a creation time and
 * an Istip int flag.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;

namespace SharePint.Context
{
    public class x_printshop
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// A plain string that the class stores and returns as given.
        /// </summary>
        public string UserPwd { get; set; }
        public int Flag { get; set; }
        public string Name { get; set; }
        public string NameAbb { get; set; }
        public string ShopPhone { get; set; }
        public string ShopAddress { get; set; }
        public string ShopPerson { get; set; }
        public string PersonPhone { get; set; }
        public string WxName { get; set; }
        public string WxOpenid { get; set; }
        public System.DateTime CreatTime { get; set; }
        /// <summary>
        /// An int, so any value fits, and nothing here limits it to two states.
        /// </summary>
        public int Istip { get; set; }
        public string WxAppName { get; set; }
        public string WxAppid { get; set; }
        public string WxAppsecret { get; set; }
        public string WxQrCode { get; set; }
  
    }
}
