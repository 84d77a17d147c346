/*
 * Builds HTML paging navigation from these parts: a count summary, first and previous links, a
 * window of up to nine page numbers around the current page, and next and last links. Each link is
 * the given url with its page= value rewritten by the single link helper.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace SharePint.Code.PublicCommand
{
    /// <summary>
    /// 分页导航
    /// </summary>
    public class PageCommand
    {
        private static volatile PageCommand _instance = null;
        private static readonly object LockHelper = new object();

        protected PageCommand()
        {

        }

        public static PageCommand CreateInstance()
        {
            if (_instance == null)
            {
                lock (LockHelper) { if (_instance == null) _instance = new PageCommand(); }
            }

            return _instance;
        }

        /// <summary>
        /// 分页导航HTML，url 中须带 page=N，链接替换其值
        /// </summary>
        public string pageNav(int currentPage, int pageSize, int totalCount, string url)
        {
            // This is ceiling division: 45 items at 10 per page gives (45+9)/10 = 5 pages. Zero
            // items, or a non-positive pageSize, ends as one page.
            int pageCount = pageSize > 0 ? (totalCount + pageSize - 1) / pageSize : 1;
            if (pageCount < 1) pageCount = 1;
            if (currentPage < 1) currentPage = 1;
            if (currentPage > pageCount) currentPage = pageCount;
            // The lookbehind replaces only the value after a page= that follows ? or &. A url
            // without that parameter therefore yields links identical to url.
            Func<int, string> link = p => Regex.Replace(url ?? "", @"(?<=[?&]page=)[^&]*", p.ToString());
            var sb = new StringBuilder();
            sb.AppendFormat("<span>共{0}条 第{1}/{2}页</span> ", totalCount, currentPage, pageCount);
            if (currentPage > 1)
            {
                sb.AppendFormat("<a href=\"{0}\">首页</a> <a href=\"{1}\">上一页</a> ", link(1), link(currentPage - 1));
            }
            // For page 7 of 20 this lists 3 to 11; near either end the window is cut, not shifted.
            for (int i = Math.Max(1, currentPage - 4); i <= Math.Min(pageCount, currentPage + 4); i++)
            {
                sb.Append(i == currentPage ? string.Format("<span class=\"current\">{0}</span> ", i) : string.Format("<a href=\"{0}\">{1}</a> ", link(i), i));
            }
            if (currentPage < pageCount)
            {
                sb.AppendFormat("<a href=\"{0}\">下一页</a> <a href=\"{1}\">尾页</a>", link(currentPage + 1), link(pageCount));
            }
            return sb.ToString();
        }
    }
}
