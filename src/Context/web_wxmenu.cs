/*
 * Plain data row with an Id, a FatherId, a Sort value and text Name, Type, KeyOrUrl, MediaId,
 * Appid and Pagepath; any meaning of the fields rests with the code that reads them.
 */
using System;

namespace SharePint.Context
{
    public class web_wxmenu
    {
        public int Id { get; set; }
        public int FatherId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string KeyOrUrl { get; set; }
        public string MediaId { get; set; }
        public string Appid { get; set; }
        public string Pagepath { get; set; }
        public int Sort { get; set; }
    }
}
