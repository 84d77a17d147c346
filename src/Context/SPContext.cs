/*
 * Gives the application one Entity Framework 6 unit of work over its database: each instance opens
 * its connection from the configuration entry named SPContext and exposes one DbSet per row class
 * in this namespace, through which callers query, add and remove rows that the context tracks
 * until SaveChanges. The mapping is not built from these classes by convention. OnModelCreating
 * refuses to run, so the model has to come from metadata referenced by that connection string. EF
 * matches entity classes to that model by type and property name, so renaming a class or property
 * without updating the model breaks loading at runtime.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace SharePint.Context
{
    /// <summary>
    /// Each instance owns its own change tracker and connection. DbContext is not thread-safe, so
    /// one instance must not serve concurrent callers, and disposing it releases the connection.
    /// </summary>
    public class SPContext : DbContext
    {
        /// <summary>
        /// The name= form makes EF look the string up only in the application configuration file.
        /// If no entry named SPContext exists, the first use of the context throws instead of
        /// falling back to a database chosen by convention.
        /// </summary>
        public SPContext()
            : base("name=SPContext")
        {
        }

        /// <summary>
        /// EF calls this only when it has to build the model from code, which happens when the
        /// connection string carries no model metadata.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here turns a wrong connection string into an immediate error, rather than
            // letting Code First conventions quietly derive a different mapping from the entity
            // classes.
            throw new UnintentionalCodeFirstException();
        }

        /// <summary>
        /// DbContext assigns a set to every public DbSet property with a setter while the context
        /// is constructed, so these are never null on a live instance. Being virtual, they can be
        /// overridden by a subclass or test double.
        /// </summary>
        public virtual DbSet<admininfo> admininfoes { get; set; }
        public virtual DbSet<cpconfiginfo> cpconfiginfoes { get; set; }
        public virtual DbSet<permissioninfo> permissioninfoes { get; set; }
        public virtual DbSet<permissiontype> permissiontypes { get; set; }
        /// <summary>
        /// Set names mix styles. A few are pluralised (admininfoes, cpconfiginfoes,
        /// permissioninfoes, permissiontypes), while the rest repeat their type name, double
        /// underscores included, so callers must use each name exactly as declared.
        /// </summary>
        public virtual DbSet<web__userbalance> web__userbalance { get; set; }
        public virtual DbSet<web_album> web_album { get; set; }
        public virtual DbSet<web_cart> web_cart { get; set; }
        public virtual DbSet<web_chapter> web_chapter { get; set; }
        public virtual DbSet<web_classtype> web_classtype { get; set; }
        public virtual DbSet<web_course> web_course { get; set; }
        public virtual DbSet<web_file> web_file { get; set; }
        public virtual DbSet<web_flash> web_flash { get; set; }
        public virtual DbSet<web_givecoupon> web_givecoupon { get; set; }
        public virtual DbSet<web_styletype> web_styletype { get; set; }
        public virtual DbSet<web_user> web_user { get; set; }
        public virtual DbSet<web_usercollection> web_usercollection { get; set; }
        public virtual DbSet<web_usercoupon> web_usercoupon { get; set; }
        public virtual DbSet<web_userprofit> web_userprofit { get; set; }
        public virtual DbSet<web_userrecharge> web_userrecharge { get; set; }
        public virtual DbSet<web_userwithdraw> web_userwithdraw { get; set; }
        public virtual DbSet<web_userwordbuy> web_userwordbuy { get; set; }
        public virtual DbSet<web_userwxorder> web_userwxorder { get; set; }
        public virtual DbSet<web__userprintorderdetial> web__userprintorderdetial { get; set; }
        public virtual DbSet<web_userprintorder> web_userprintorder { get; set; }
        public virtual DbSet<web_userprinters> web_userprinters { get; set; }
        public virtual DbSet<wky_facebook> wky_facebook { get; set; }
        public virtual DbSet<wky_file> wky_file { get; set; }
        public virtual DbSet<wky_help> wky_help { get; set; }
        public virtual DbSet<wky_menu> wky_menu { get; set; }
        public virtual DbSet<wky_message> wky_message { get; set; }
        public virtual DbSet<wky_order> wky_order { get; set; }
        public virtual DbSet<wky_scanfile> wky_scanfile { get; set; }
        public virtual DbSet<web_coursecode> web_coursecode { get; set; }
        public virtual DbSet<x_syvenia_printers> x_syvenia_printers { get; set; }
        public virtual DbSet<press_user> press_user { get; set; }
        public virtual DbSet<web_word> web_word { get; set; }
        public virtual DbSet<web__useraddress> web__useraddress { get; set; }
        public virtual DbSet<press_putmoney> press_putmoney { get; set; }
        public virtual DbSet<press_shareputmoney> press_shareputmoney { get; set; }
        public virtual DbSet<x_ordertip> x_ordertip { get; set; }
        public virtual DbSet<x_printmoney> x_printmoney { get; set; }
        public virtual DbSet<x_printorder> x_printorder { get; set; }
        public virtual DbSet<x_printshop> x_printshop { get; set; }
        public virtual DbSet<press_menu> press_menu { get; set; }
        public virtual DbSet<web_printlog> web_printlog { get; set; }
        public virtual DbSet<x_printprice> x_printprice { get; set; }
        public virtual DbSet<stu_college> stu_college { get; set; }
        public virtual DbSet<stu_profession> stu_profession { get; set; }
        public virtual DbSet<stu_school> stu_school { get; set; }
        public virtual DbSet<stu_subject> stu_subject { get; set; }
        public virtual DbSet<stu_subject_class> stu_subject_class { get; set; }
        public virtual DbSet<web_coupongroupshop> web_coupongroupshop { get; set; }
        public virtual DbSet<web_coupontype> web_coupontype { get; set; }
        public virtual DbSet<web_usercouponshop> web_usercouponshop { get; set; }
        public virtual DbSet<web_usersharedshop> web_usersharedshop { get; set; }
        public virtual DbSet<web_wxmenu> web_wxmenu { get; set; }
        public virtual DbSet<y_order> y_order { get; set; }
        public virtual DbSet<y_orderinfo> y_orderinfo { get; set; }
        public virtual DbSet<z_printorderstatistics> z_printorderstatistics { get; set; }
        public virtual DbSet<web_wxreply> web_wxreply { get; set; }
        public virtual DbSet<z_appentrance> z_appentrance { get; set; }
        public virtual DbSet<stu_schoolarea> stu_schoolarea { get; set; }
        public virtual DbSet<web_coursegroup> web_coursegroup { get; set; }
        public virtual DbSet<web_feat_a> web_feat_a { get; set; }
        public virtual DbSet<web_feat_b> web_feat_b { get; set; }
        public virtual DbSet<web_feat_c> web_feat_c { get; set; }
        public virtual DbSet<web_feat_d> web_feat_d { get; set; }
        public virtual DbSet<web_feat_e> web_feat_e { get; set; }
        public virtual DbSet<s_order> s_order { get; set; }
        public virtual DbSet<s_orderinfo> s_orderinfo { get; set; }
        public virtual DbSet<s_project> s_project { get; set; }
        public virtual DbSet<web_con_collect> web_con_collect { get; set; }
        public virtual DbSet<web_user_downVouchers> web_user_downVouchers { get; set; }
        public virtual DbSet<web_user_integrals> web_user_integrals { get; set; }
        public virtual DbSet<web_word_down> web_word_down { get; set; }
        public virtual DbSet<s_printorder> s_printorder { get; set; }
        public virtual DbSet<web_course_talk> web_course_talk { get; set; }
        public virtual DbSet<web_user_buyvip> web_user_buyvip { get; set; }
        public virtual DbSet<web_word_freeprint> web_word_freeprint { get; set; }
        public virtual DbSet<web_usershareword> web_usershareword { get; set; }
        /// <summary>
        /// context.Set&lt;T&gt;() reaches any type in the model even without a property here, so a
        /// new table only needs a DbSet line when callers want a named property for it.
        /// </summary>
        public virtual DbSet<z_data_paperword> z_data_paperword { get; set; }
    }
}
