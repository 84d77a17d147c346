/*
 * Plain data row with a KeyWord, int TypeReply and IsUsed, and text Title, Context, ImgUrl and
 * LinkUrl; it holds no logic.
 */
using System;

namespace SharePint.Context
{
    public class web_wxreply
    {
        public int Id { get; set; }
        public string KeyWord { get; set; }
        public int TypeReply { get; set; }
        public string Title { get; set; }
        public string Context { get; set; }
        public string ImgUrl { get; set; }
        public string LinkUrl { get; set; }
        public int IsUsed { get; set; }
    }
}
