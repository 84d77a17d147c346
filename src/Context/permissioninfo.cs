/*
 * Holds one permission row as loaded from the model, with its category reachable through the
 * permissiontype navigation property.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class permissioninfo
    {
		//权限Id
        public int p_id { set; get; }

		//权限名称
        public string p_name { set; get; }

		//权限URL
        public string p_url { set; get; }

		//权限分类Id
        public int p_ptid { set; get; }

		//父节点Id
        public int p_pid { set; get; }
        //级别
        public int p_level { get; set; }
        //执行码
        public string p_zhixing { get; set; }

        public  int sort { get; set; }

        /// <summary>
        /// With EF's default proxies this loads the category on first access, and that access needs
        /// the owning context to still be open.
        /// </summary>
        public virtual permissiontype permissiontype { get; set; }
    }
}
