/*
 * Fetches all of a user's coupons from a remote coupon service and keeps only those usable for one
 * order. The unionId and the class-level key are posted as JSON, and the raw reply is logged when
 * debug is 1. Each returned coupon is then checked with GetUserCouponInPrintingCanUse. Type 1
 * coupons must also have a threshold below the order amount. Coupons that pass are copied into
 * NewCouponInfo objects, with cent amounts turned into two-decimal strings, and a transport or
 * service failure yields null rather than an empty list.
 */
using CsharpHttpHelper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PublicCommand;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Text;
using Senparc.Weixin.TenPay;
using Senparc.Weixin.TenPay.V2;
using System.Data.Entity.Migrations;

namespace SharePint.Code
{
	public static partial class UserCenterHelper
	{
		#region 优惠券相关
		/// <summary>
		/// 某笔订单可用优惠券列表
		/// </summary>
		/// <param name="unionId"></param>
		/// <param name="printingId">如果为0取订单的可用优惠券</param>
		/// <returns></returns>
		public static List<NewCouponInfo> GetOrderUseCouponList(string unionId, int printingId, int orderMoney = 0)
		{
			// Only key and unionId are sent; printingId and orderMoney are applied locally after
			// the reply arrives.
			var postParamer = new
			{
				key,
				unionId
			};
			HttpHelper httpHelper = new HttpHelper();
			HttpItem httpItem = new HttpItem()
			{
				URL = $"http://api.coupon-platform.example/platform-framework/api/coupon/userCouponList",
				Method = "post",
				Encoding = Encoding.UTF8,
				ContentType = "application/json",
				PostEncoding = Encoding.UTF8,
				Postdata = Codeplex.Data.DynamicJson.Serialize(postParamer),
				Expect100Continue = false,
			};

			HttpResult httpResult = httpHelper.GetHtml(httpItem);
			if (debug == 1)
			{
				FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, "[获取用户订单可用打印券]" + httpResult.Html + "[请求]" + unionId);
			}
			// A non-200 status returns null before the body is parsed.
			if (httpResult.StatusCode != HttpStatusCode.OK)
				return null;

			dynamic obj = Codeplex.Data.DynamicJson.Parse(httpResult.Html.Trim());
			// Calling errno() and data() as methods tests whether those properties exist in the
			// parsed JSON, so a reply missing either, or with a nonzero errno, falls through to
			// null.
			if (obj.errno() && obj.errno == 0 && obj.data())
			{
				List<NewCouponInfo> list = new List<NewCouponInfo>();
				foreach (dynamic item in obj.data)
				{
					// The usability check runs once for each returned item.
					if (UserCenterHelper.GetUserCouponInPrintingCanUse(printingId, (int)item.id))
					{
						// The threshold test is strict: satisfymoney 1000 with orderMoney 1000
						// drops the coupon, while orderMoney 1001 keeps it. With the default
						// orderMoney of 0, only a negative threshold would pass.
						if ((int)item.type == 1)
						{
							//满减可用
							if (orderMoney > (int)item.satisfymoney)
								list.Add(new NewCouponInfo
								{
									Id = (int)item.id,
									CouponName = item.couponname.ToString(),
									CouponUseCondition = item.couponusecondition.ToString(),
									CouponTimeStart = item.coupontimestart.ToString(),
									CouponTimeEnd = item.coupontimeend.ToString(),
									SatisfyMoney = (int)item.satisfymoney,
									SatisfyMoneyStr = ((decimal)item.satisfymoney / 100m).ToString("F2"),
									ReductionMoney = (int)item.reductionmoney,
									ReductionMoneyStr = ((decimal)item.reductionmoney / 100m).ToString("F2"),
									PrintingId = (int)item.printingid,
									UseMode = (int)item.usemode,
									UseModeStr = GetUseModelName((int)item.usemode),
									UseType = (int)item.usetype,
									ObtainSource = (int)item.obtainsource,
									State = (int)item.state,
									MediaType = (int)item.mediatype == 1001 ? "普通纸" : "",
									PageSize = PageSizeChangeCode(item.pagesize.ToString()),
									Color = (int)item.colour == 4001 ? "黑白" : "彩色",
									Duplex = (int)item.duplex == 2001 ? "单面" : "双面",
									GivePaperCount = (int)item.givepapercount,
									Memo = item.memo.ToString(),
									Type = (int)item.type
								}); //列表可用
						}
						else
						{
							// Coupons of any other type are listed without an amount check, using
							// the same field mapping as the type 1 branch.
							list.Add(new NewCouponInfo
							{
								Id = (int)item.id,
								CouponName = item.couponname.ToString(),
								CouponUseCondition = item.couponusecondition.ToString(),
								CouponTimeStart = item.coupontimestart.ToString(),
								CouponTimeEnd = item.coupontimeend.ToString(),
								SatisfyMoney = (int)item.satisfymoney,
								SatisfyMoneyStr = ((decimal)item.satisfymoney / 100m).ToString("F2"),
								ReductionMoney = (int)item.reductionmoney,
								ReductionMoneyStr = ((decimal)item.reductionmoney / 100m).ToString("F2"),
								PrintingId = (int)item.printingid,
								UseMode = (int)item.usemode,
								UseModeStr = GetUseModelName((int)item.usemode),
								UseType = (int)item.usetype,
								ObtainSource = (int)item.obtainsource,
								State = (int)item.state,
								MediaType = (int)item.mediatype == 1001 ? "普通纸" : "",
								PageSize = PageSizeChangeCode(item.pagesize.ToString()),
								Color = (int)item.colour == 4001 ? "黑白" : "彩色",
								Duplex = (int)item.duplex == 2001 ? "单面" : "双面",
								GivePaperCount = (int)item.givepapercount,
								Memo = item.memo.ToString(),
								Type = (int)item.type
							}); //列表可用
						}
					}
				}
				// An empty list means the service answered but no coupon passed the filters, which
				// differs from the null returned on failure.
				return list; //列表可用
			}

			return null;
		}
		#endregion
	}
}
