/*
 * Plain data row of text fields Name, Phone, Sheng, Shi, Xian and Address, keyed by Id, with int
 * UerId and Isone; it holds no logic.
 */
using System;

namespace SharePint.Context
{
    public class web__useraddress
    {
        public int Id { get; set; }
        public int UerId { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Sheng { get; set; }
        public string Shi { get; set; }
        public string Xian { get; set; }
        public string Address { get; set; }
        public int Isone { get; set; }
    }
}
