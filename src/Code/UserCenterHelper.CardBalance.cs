/*
 * Totals a user's recharge card balances, which are held in hundredths, and returns them as a
 * two-decimal string.
 */
using System.Collections.Generic;
using System.Linq;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        public static string GetUserRechargeCardBalance(int id, string unionId)
        {
            List<RechargeCard> rs = GetUserRechargeCardList(id, unionId);
            if (rs == null)
            {
                return "0.00";
            }
            else
            {
                // Sums the balances and then divides by 100, so balances 150 and 275 give "4.25".
                return ((decimal)rs.Sum(m => m.Balance) / new decimal(100)).ToString("F");
            }
        }
    }
}
