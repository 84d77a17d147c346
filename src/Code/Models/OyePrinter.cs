/*
 * Shape of a nearby-printer entry with a distance used for sorting, plus the printer states 0
 * (disabled) and 2 (under maintenance).
 */
namespace SharePint.Code.Models
{
    /// <summary>
    /// 附近打印机（按距离排序）
    /// </summary>
    public class OyePrinter
    {
        public string mac { get; set; }
        public int state { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string point { get; set; }
        public double distance { get; set; }
    }

    /// <summary>
    /// 打印机状态
    /// </summary>
    public enum PrinterStateEnum
    {
        停用 = 0,
        维护中 = 2
    }
}
