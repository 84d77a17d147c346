/*
 * Parses a separated list of integers through a singleton and treats the list as all-or-nothing.
 */
using System.Collections.Generic;

namespace SharePint.Code.PublicCommand
{
    /// <summary>
    /// 字符串处理
    /// </summary>
    public class StringCommand
    {
        private static volatile StringCommand _instance = null;
        private static readonly object LockHelper = new object();

        protected StringCommand()
        {

        }

        public static StringCommand CreateInstance()
        {
            if (_instance == null)
            {
                lock (LockHelper) { if (_instance == null) _instance = new StringCommand(); }
            }

            return _instance;
        }

        /// <summary>
        /// "1,2,3" 转为整数数组；有一项不是整数则返回空数组
        /// </summary>
        public int[] StrsToInts(string strs, char separator = ',')
        {
            var list = new List<int>();
            // Null or empty input returns an empty array, the same result as an invalid item, so
            // callers cannot tell the two apart.
            if (string.IsNullOrEmpty(strs)) return list.ToArray();
            // RemoveEmptyEntries drops the gap in "1,,2" and Trim lets " 3" parse. "1,x,3" returns
            // an empty array as soon as it reaches x.
            foreach (var s in strs.Split(new[] { separator }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                int n;
                if (!int.TryParse(s.Trim(), out n)) return new int[0];
                list.Add(n);
            }
            return list.ToArray();
        }
    }
}
