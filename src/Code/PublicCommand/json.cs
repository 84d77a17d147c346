/*
 * Serialises any object with Json.NET and writes it to the current HTTP response as JSON; an
 * active request context is required.
 */
using System.Web;
using Newtonsoft.Json;

namespace SharePint.Code.PublicCommand
{
    /// <summary>
    /// 把对象以 JSON 写入当前响应（void 动作使用）
    /// </summary>
    public class json
    {
        public static void write<T>(T obj)
        {
            var response = HttpContext.Current.Response;
            response.ContentType = "application/json";
            response.Write(JsonConvert.SerializeObject(obj));
        }
    }
}
