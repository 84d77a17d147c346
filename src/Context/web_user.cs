/*
 * Carries one user's profile, contact, balance and school fields as settable properties, with no
 * validation or derived values. Callers read and write each column directly, and unset ints become
 * 0 and unset strings null.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web_user
    {
        public int Id { get; set; }
        public string OpenId { get; set; }
        public string NickName { get; set; }
        public string Remark { get; set; }
        public string HeadImgUrl { get; set; }
        public int Sex { get; set; }
        public string Country { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        /// <summary>
        /// Balance and Profit are decimal, while counters such as integral and downVouher are plain
        /// ints and so hold whole numbers only.
        /// </summary>
        public decimal Balance { get; set; }
        public decimal Profit { get; set; }
        public string ZfbAccount { get; set; }
        public string ZfbName { get; set; }
        public string Phone { get; set; }
        public string Mail { get; set; }
        public System.DateTime AddTime { get; set; }
        public int IsVip { get; set; }
        /// <summary>
        /// A single string that the class neither splits nor checks.
        /// </summary>
        public string Ccids { get; set; }
        public int ShowQrcode { get; set; }
        public string Usershengri { get; set; }
        public string Userdianhua { get; set; }
        public string Userdiqu { get; set; }
        public string Userxuexiao { get; set; }
        public string Userzhuanye { get; set; }
        public int Renzheng { get; set; }
        public int PressId { get; set; }
        public string SharedQrcodeUrl { get; set; }
        /// <summary>
        /// The only nullable date here, so a user who was never shared keeps null. AddTime, a
        /// non-nullable DateTime, becomes DateTime.MinValue when unset.
        /// </summary>
        public DateTime? SharedTime { get; set; }
        public string SharedImage { get; set; }
        public int stu_schoolid { get; set; }
        public int stu_collegeid { get; set; }
        public int stu_profession { get; set; }

        public int integral { get; set; }
        public int downVouher { get; set; }

        public string unionId { get; set; }

    }
}
