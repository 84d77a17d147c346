/*
 * Builds order numbers from the local time to the millisecond (17 digits) plus a shared counter
 * modulo 1000 in three digits, so calls within one millisecond still differ.
 */
using System;
using System.Threading;

namespace SharePint.Code
{
    public class DateTimeHelper
    {
        private static int _seq;

        /// <summary>
        /// 按时间生成的订单号
        /// </summary>
        public static string CreateOrderNo()
        {
            return string.Format("{0:yyyyMMddHHmmssfff}{1:D3}", DateTime.Now, Interlocked.Increment(ref _seq) % 1000);
        }
    }
}
