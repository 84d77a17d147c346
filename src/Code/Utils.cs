/*
 * Gathers small web helpers: admin login checks kept in the session, integer parsing with fixed
 * fallbacks, string, date and list extension methods, and reflection-based copying from a posted
 * form into a model and from a model into a ViewBag. IsLogin must run earlier in the request than
 * CheckAction, because CheckAction only reads the admininfo that IsLogin stores in
 * Session["admininfo"].
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using Microsoft.CSharp.RuntimeBinder;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace App.Utils
{
    /// <summary>
    /// 后台登录（会话中的 admininfo）与权限
    /// </summary>
    public class HtmlHelp
    {
        /// <summary>
        /// 管理员已登录时把 admininfo 放入会话并返回 true
        /// </summary>
        public static bool IsLogin(HttpContextBase ctx)
        {
            admininfo admin = ToolCommand.CreateInstance().ValidataAdmin(ctx.Request);
            // Storing the result even when it is null replaces any earlier admin in the session,
            // so CheckAction then denies everything.
            ctx.Session["admininfo"] = admin;
            return admin != null;
        }

        /// <summary>
        /// 当前管理员拥有该权限编号
        /// </summary>
        public static bool CheckAction(HttpContextBase ctx, int permission)
        {
            var admin = ctx.Session["admininfo"] as admininfo;
            return admin != null && StringCommand.CreateInstance().StrsToInts(admin.a_atid, ',').Contains(permission);
        }
    }

    public class CalcHelp
    {
        /// <summary>
        /// 转为正整数，无效时为 1
        /// </summary>
        public static int CheckInt(string s)
        {
            int n;
            // Zero, negatives, non-numbers, null and values beyond int range all give 1; "0" gives
            // 1 and "7" gives 7.
            return int.TryParse(s, out n) && n > 0 ? n : 1;
        }
    }

    /// <summary>
    /// 字符串、日期、集合与表单的扩展方法
    /// </summary>
    public static class UtilsExtensions
    {
        public static bool IsNullOrWhiteSpace(this string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        /// <summary>
        /// 转整数，无效时为 0
        /// </summary>
        public static int String2Int(this string s)
        {
            int n;
            // Null, blank and out-of-range text give 0, so a real "0" and bad input cannot be told
            // apart.
            return int.TryParse(s, out n) ? n : 0;
        }

        public static int ToInt(this string s)
        {
            return s.String2Int();
        }

        public static bool IsDatetime(this string s)
        {
            DateTime d;
            return DateTime.TryParse(s, out d);
        }

        public static DateTime String2Datetime(this string s)
        {
            // Throws on null or on text that IsDatetime rejects, so check with IsDatetime first.
            return DateTime.Parse(s);
        }

        public static string ToStringDate(this DateTime d)
        {
            return d.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// null 或空列表
        /// </summary>
        public static bool IsNull<T>(this List<T> list)
        {
            return list == null || list.Count == 0;
        }

        /// <summary>
        /// 按属性名从表单取值生成对象
        /// </summary>
        public static T Deserialize<T>(this NameValueCollection form) where T : new()
        {
            var obj = new T();
            foreach (var p in typeof(T).GetProperties().Where(p => p.CanWrite && form[p.Name] != null))
            {
                var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                var text = form[p.Name];
                // An empty field on a non-string property is skipped and keeps the default from
                // new T(), while a string property gets "".
                if (text == "" && type != typeof(string)) continue;
                // Conversion uses the invariant culture, so decimals need '.'; text that will not
                // convert, such as "abc" for an int, throws and ends the whole copy.
                p.SetValue(obj, TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text));
            }
            return obj;
        }

        /// <summary>
        /// 把对象的属性逐个放入 ViewBag，返回对象本身
        /// </summary>
        public static T SetIn<T>(this T obj, object viewBag)
        {
            if (obj == null) return obj;
            foreach (var p in typeof(T).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                // Binds at run time the same as writing viewBag.Name = value, so viewBag must be
                // dynamic like ViewBag; a plain object lacking that member makes the call throw.
                var binder = Binder.SetMember(CSharpBinderFlags.None, p.Name, typeof(UtilsExtensions),
                    new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) });
                var site = CallSite<Func<CallSite, object, object, object>>.Create(binder);
                site.Target(site, viewBag, p.GetValue(obj));
            }
            return obj;
        }
    }
}

namespace SharePint.Content.Settings
{
    public class ShareSettings
    {
        /// <summary>
        /// 后台列表每页条数
        /// </summary>
        public const int Page_manageSize = 15;
    }

    /// <summary>
    /// 权限编号（permissioninfo.p_id）
    /// </summary>
    public enum permissionTypes
    {
        OrderList = 12
    }
}
