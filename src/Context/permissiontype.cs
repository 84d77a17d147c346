/*
 * Holds one permission category and the permissions that belong to it.
 */
namespace SharePint.Context
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class permissiontype
    {
        public permissiontype()
        {
            // Starting with an empty HashSet lets a new category take Add calls at once instead of
            // failing on null. permissioninfo does not override Equals, so set membership goes by
            // reference.
            this.permissioninfoes = new HashSet<permissioninfo>();
        }

		//权限分类ID
        public int pt_id { set; get; }

		//权限分类名称
        public string pt_name { set; get; }
        //权限分类图片
        public string pt_img { set; get; }
        //排序
        public int sort { get; set; }
        public virtual ICollection<permissioninfo> permissioninfoes { get; set; }
    }
}
