/*
 * Row class for a school, with the same name, image, Header, login and Wx members as the other
 * stu_ classes, plus areaId and IsShow.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class stu_school
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string AllName { get; set; }
        public string Logo { get; set; }
        public string Image { get; set; }
        public int Sort { get; set; }
        public string HeaderName { get; set; }
        public string HeaderPhone { get; set; }
        public string HeaderCard { get; set; }
        public string HeaderCardImageA { get; set; }
        public string HeaderCardImageB { get; set; }
        public string HeaderAddress { get; set; }
        public string HeaderChatName { get; set; }
        public string HeaderOpenId { get; set; }
        public string UserName { get; set; }
        public string UserPassWord { get; set; }
        public string UserSafeWord { get; set; }
        public string WxName { get; set; }
        public string WxLogo { get; set; }
        public string WxQrCode { get; set; }
        public string WxAppId { get; set; }
        public string WxAppSecret { get; set; }
        public string WxMerchantNo { get; set; }
        public string WxMerchantKey { get; set; }
        public string WxMerChantCert { get; set; }
        /// <summary>
        /// areaId is lower-case, unlike its neighbours, and must keep that exact spelling to match
        /// the model. It is a plain int with no navigation property.
        /// </summary>
        public int areaId { get; set; }
        /// <summary>
        /// IsShow is an int rather than a bool, so which values count as shown is decided by the
        /// code that reads it. An unset value is 0.
        /// </summary>
        public int IsShow { get; set; }
    }
}
