/*
 * Plain data row with an Id, text Name, Image and Remark, and int Sort, BelongId, IsShare and
 * CreatId; it holds no logic.
 */
using System;

namespace SharePint.Context
{
    public class web_styletype
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string Remark { get; set; }
        public int Sort { get; set; }
        public int BelongId { get; set; }
        public int IsShare { get; set; }
        public int CreatId { get; set; }
    }
}
