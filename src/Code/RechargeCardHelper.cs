using System;
using System.Collections.Generic;
using System.Linq;

namespace SharePint.Code
{
    /// <summary>
    /// 储值卡（SharePrintEntities 的 t_recharge_card / t_recharge_card_record）
    /// </summary>
    public class RechargeCardHelper
    {
        /// <summary>
        /// 储值卡记录转为 RechargeCard（与 UserCenterHelper.GetRechargeCard 相同的字段）
        /// </summary>
        public static List<RechargeCard> GetDic(IQueryable<t_recharge_card> cards)
        {
            return cards.ToList().Select(card => new RechargeCard
            {
                Id = card.id,
                PrintingId = card.printingId,
                PrintingName = card.t_printing?.name,
                Name = card.name,
                Memo = card.memo,
                Balance = card.balance,
                BalanceStr = card.balance <= 0 ? "0" : (card.balance / 100.0).ToString("0.00"),
                BuyMoney = card.buyMoney,
                BuyMoneyStr = card.buyMoney <= 0 ? "0" : (card.buyMoney / 100.0).ToString("0.00"),
                Money = card.money,
                MoneyStr = card.money <= 0 ? "0" : (card.money / 100.0).ToString("0.00"),
                IsLimit = card.isLimit,
                Valid = card.isValid,
                StTime = card.startTime.ToString("yyyy-MM-dd"),
                EdTime = card.isLimit == 1 ? card.endTime.ToString("yyyy-MM-dd") : "长期有效",
                CardNumber = card.cardNumber,
                Discount = card.t_recharge_group == null ? 100 : (int)Math.Round((decimal)card.t_recharge_group.discount)
            }).ToList();
        }

        /// <summary>
        /// 从储值卡扣款（分）并记一条消费记录（payMethod 4）；waitMoney 为仍需支付的金额
        /// </summary>
        public static bool ConsumeCard(int cardId, int accountId, string orderNo, int orderMoney, out int waitMoney)
        {
            waitMoney = orderMoney;
            using (var db = new SharePrintEntities())
            {
                var card = db.t_recharge_card.FirstOrDefault(a => a.id == cardId && a.accountId == accountId && a.isValid == 1);
                if (card == null || card.balance <= 0 || (card.isLimit == 1 && (card.startTime > DateTime.Now || card.endTime < DateTime.Now)))
                {
                    return false;
                }
                int pay = Math.Min(card.balance, orderMoney);
                card.balance -= pay;
                waitMoney = orderMoney - pay;
                db.t_recharge_card_record.Add(new t_recharge_card_record
                {
                    cardId = card.id,
                    createTime = DateTime.Now,
                    payMethod = 4,
                    amount = pay,
                    residue = card.balance,
                    orderNo = orderNo,
                    printingId = card.printingId
                });
                return db.SaveChanges() > 0;
            }
        }
    }
}
