/*
 * Offers singleton checks for required parameters and digit-only strings.
 */
using System.Linq;

namespace SharePint.Code.PublicCommand
{
    /// <summary>
    /// 参数校验
    /// </summary>
    public class ValidataCommand
    {
        private static volatile ValidataCommand _instance = null;
        private static readonly object LockHelper = new object();

        protected ValidataCommand()
        {

        }

        public static ValidataCommand CreateInstance()
        {
            if (_instance == null)
            {
                lock (LockHelper) { if (_instance == null) _instance = new ValidataCommand(); }
            }

            return _instance;
        }

        /// <summary>
        /// 参数均不为空
        /// </summary>
        public bool isString(params object[] values)
        {
            // Fails on a null array, or on any item that is null or whose ToString is empty. A
            // call with no arguments passes, because All over no items is true.
            return values != null && values.All(v => v != null && v.ToString() != "");
        }

        /// <summary>
        /// 纯数字
        /// </summary>
        public bool isNum(string s)
        {
            // Accepts only ASCII 0-9, so signs, decimal points and full-width digits fail; length
            // is unbounded.
            return !string.IsNullOrEmpty(s) && s.All(c => c >= '0' && c <= '9');
        }
    }
}
