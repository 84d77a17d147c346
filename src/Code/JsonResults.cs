/*
 * Holds the JSON shapes used between the front end and the back end. Small result holders use
 * property names that become the keys the pages read, and generic holders have their types chosen
 * at each call. FormItemModel is the multipart form part consumed by PubVar.PostForm, and
 * ResponseHelper builds anonymous objects for the mini-program API, where code tells success apart
 * from each kind of failure.
 */
using System.IO;

namespace SharePint.Code
{
    /// <summary>
    /// 前台 AJAX 返回
    /// </summary>
    public class JsonMsg
    {
        public bool state { get; set; }
        public string msg { get; set; }
        public object obj { get; set; }

        /// <summary>
        /// Sets all three fields and returns this same instance, so the call can be returned
        /// straight from an action or chained.
        /// </summary>
        public JsonMsg TransmitResult(bool state, string msg, object obj = null)
        {
            this.state = state;
            this.msg = msg;
            this.obj = obj;
            return this;
        }
    }

    /// <summary>
    /// 后台 AJAX 返回
    /// </summary>
    public class jsonback
    {
        public bool state { get; set; }
        public string msg { get; set; }
        public object data { get; set; }

        /// <summary>
        /// The two-argument form calls the full constructor with data set to null.
        /// </summary>
        public jsonback(bool state, string msg) : this(state, msg, null) { }

        public jsonback(bool state, string msg, object data)
        {
            this.state = state;
            this.msg = msg;
            this.data = data;
        }
    }

    /// <summary>
    /// state and msg take whatever types the caller picks, e.g. JsonMsg1&lt;bool, string&gt;; the
    /// three-type overload below adds obj between them in constructor order.
    /// </summary>
    public class JsonMsg1<T1, T2>
    {
        public T1 state { get; set; }
        public T2 msg { get; set; }

        public JsonMsg1(T1 state, T2 msg)
        {
            this.state = state;
            this.msg = msg;
        }
    }

    public class JsonMsg1<T1, T2, T3>
    {
        public T1 state { get; set; }
        public T2 obj { get; set; }
        public T3 msg { get; set; }

        public JsonMsg1(T1 state, T2 obj, T3 msg)
        {
            this.state = state;
            this.obj = obj;
            this.msg = msg;
        }
    }

    /// <summary>
    /// 客服消息发送结果
    /// </summary>
    public class bh<T1, T2>
    {
        public T1 state { get; set; }
        public T2 msg { get; set; }

        public bh(T1 state, T2 msg)
        {
            this.state = state;
            this.msg = msg;
        }
    }

    /// <summary>
    /// 学校数据（school.json）
    /// </summary>
    public class aa<T1, T2, T3>
    {
        public T1 state { get; set; }
        public T2 msg { get; set; }
        public T3 data { get; set; }

        public aa(T1 state, T2 msg, T3 data)
        {
            this.state = state;
            this.msg = msg;
            this.data = data;
        }
    }

    /// <summary>
    /// 纸张默认设置
    /// </summary>
    public class bb<T1, T2, T3>
    {
        public T1 PagerType { get; set; }
        public T2 PagerColor { get; set; }
        public T3 PagerDuplex { get; set; }

        public bb(T1 pagerType, T2 pagerColor, T3 pagerDuplex)
        {
            PagerType = pagerType;
            PagerColor = pagerColor;
            PagerDuplex = pagerDuplex;
        }
    }

    /// <summary>
    /// 优惠券平台请求体
    /// </summary>
    public class ao<T1, T2, T3, T4, T5, T6>
    {
        /// <summary>
        /// The property names are written exactly as they should appear as keys in the serialized
        /// request body.
        /// </summary>
        public T1 key { get; set; }
        public T2 unionId { get; set; }
        public T3 printingId { get; set; }
        public T4 couponId { get; set; }
        public T5 satisfyMoney { get; set; }
        public T6 type { get; set; }

        public ao(T1 key, T2 unionId, T3 printingId, T4 couponId, T5 satisfyMoney, T6 type)
        {
            this.key = key;
            this.unionId = unionId;
            this.printingId = printingId;
            this.couponId = couponId;
            this.satisfyMoney = satisfyMoney;
            this.type = type;
        }
    }

    /// <summary>
    /// multipart 表单项（FileContent 不为空时是文件）
    /// </summary>
    public class FormItemModel
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string FileName { get; set; }
        public Stream FileContent { get; set; }

        /// <summary>
        /// A part counts as a file only through FileContent; FileName alone does not make it one,
        /// and PostForm then writes Value instead.
        /// </summary>
        public bool IsFile
        {
            get { return FileContent != null; }
        }
    }

    /// <summary>
    /// 小程序接口返回：code 0 成功
    /// </summary>
    public class ResponseHelper
    {
        /// <summary>
        /// Codes are 0 for success, 1 for failure with a message, 2 for not logged in, 3 for an
        /// interface error and 4 for a save failure; only Success carries data, which may be null.
        /// </summary>
        public static object Success(string msg, object data = null)
        {
            return new { code = 0, msg, data };
        }

        public static object Fail(string msg)
        {
            return new { code = 1, msg };
        }

        public static object NoLogin()
        {
            return new { code = 2, msg = "未登录或登录已过期" };
        }

        public static object ApiError()
        {
            return new { code = 3, msg = "接口错误" };
        }

        public static object SqlError()
        {
            return new { code = 4, msg = "数据保存失败" };
        }
    }

    /// <summary>
    /// 课程资源文件
    /// </summary>
    public class SourceFile
    {
        public int id { get; set; }
        public string file { get; set; }
        public string name { get; set; }
        public int jifen { get; set; }
    }
}
