/*
 * Fetches a user's recharge-card history by union id with an HTTP POST to the platform API. It
 * parses the JSON reply dynamically and turns each list entry into a RechargeCardRecord, with card
 * details looked up through GetUserRechargeCardInfo. It returns null when the status is not OK or
 * the reply lacks code 0 or a list.
 */
using Codeplex.Data;
using CsharpHttpHelper;
using LiYinPrint;
using Newtonsoft.Json;
using PagedList;
using PublicCommand;
using SharePint.Code;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.CommonAPIs;
using Senparc.Weixin.TenPay.V3;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Text;
using System.Web;
namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        #region 获取用户充值卡历史记录
        /// <summary>
        /// Callers must check for null, since every failure returns null instead of an empty list;
        /// an empty list comes back only when code is 0 and the list has no entries.
        /// </summary>
        public static List<RechargeCardRecord> GetUserAllRechargeCardRecords(string unionId)
        {
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = pathurl + "platform-framework/api/Si0037/queryAll?unionid="+ unionId,//URL     必需项
                Method = "post",//URL     可选项 默认为Get
                Encoding = Encoding.UTF8,//编码格式（utf-8,gb2312,gbk）     可选项 默认类会自动识别
                ContentType = "application/json",//返回类型    可选项有默认值
                PostEncoding = Encoding.UTF8,     //Post的数据编码格式（utf-8,gb2312,gbk）     可选项 默认为Default
                Expect100Continue = false,   //Expect100Continue 默认false
            };
            //请求并获取请求后从HTML中返回的结果   
            HttpResult result = http.GetHtml(item);
            // When debug is 1, the address, post data and raw response are logged together.
            if (debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", item.URL, item.Postdata, result.Html));
            }
            // Any status other than 200 returns null before the body is parsed.
            if (result.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }

            var dynamicJObject = DynamicJson.Parse(result.Html.Trim());
            // code() and list() test whether those members exist, so a reply missing either one,
            // or carrying a nonzero code, ends in null.
            if (dynamicJObject.code() && (int)dynamicJObject.code == 0 && dynamicJObject.list())
            {
                List<RechargeCardRecord> rechargeCardRecords = new List<RechargeCardRecord>();
                foreach (var item1 in dynamicJObject.list)
                {
                    // Amounts arrive as integer hundredths: a paymoney of 1250 is divided by 100m
                    // into 12.5 and formatted with F as 12.50. GetUserRechargeCardInfo is called
                    // once per record.
                    rechargeCardRecords.Add(new RechargeCardRecord
                    {
                        Id = (int)item1.id,
                        CardId=(int)item1.cardId,
                        RechargeCard = GetUserRechargeCardInfo((int)item1.cardId),
                        CreateTime=item1.createTime.ToString(),
                        OrderNo=item1.orderNo.ToString(),
                        PrintingId=(int)item1.printingid,
                        PrintingName=item1.printingname.ToString(),
                        PayMoney=(int)item1.paymoney,
                        PayMoneyStr=string.Format("{0:F}",(int)item1.paymoney / 100m),
                        CardBalance=(int)item1.cardbalance,
                        CardBalanceStr = string.Format("{0:F}", (int)item1.cardbalance / 100m)
                    });
                }
                return rechargeCardRecords;
            }
            else
            {
                return null;
            }
        }
        #endregion
    }

}
