/*
 * Row class for a profession, carrying the same names, images, Header, login and Wx members as
 * stu_college plus two parent ids.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class stu_profession
    {
        public int Id { get; set; }
        /// <summary>
        /// Both SchoolId and CollegeId are stored, so professions can be filtered by school without
        /// joining through stu_college. Nothing in this class keeps the two ids consistent with
        /// each other, and neither has a navigation property.
        /// </summary>
        public int SchoolId { get; set; }
        public int CollegeId { get; set; }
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
        /// <summary>
        /// The login members follow the same shape as the other stu_ classes. Their values are
        /// whatever the writing code stores, since this class holds no logic.
        /// </summary>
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
    }
}
