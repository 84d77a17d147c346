namespace SharePint.Code
{
    /// <summary>
    /// t_user_coupon.isUsed
    /// </summary>
    public enum UserCouponState
    {
        待使用 = 0,
        已使用 = 1,
        已过期 = 2
    }

    /// <summary>
    /// t_coupon.useMode（2 为指定机器可用）
    /// </summary>
    public enum CouponUseMode
    {
        通用 = 0,
        打印 = 2
    }

    /// <summary>
    /// NewCouponInfo.Type（1 为金额券，即储值卡）
    /// </summary>
    public enum CouponType
    {
        Normal = 0,
        RechargeCard = 1
    }

    /// <summary>
    /// 打印店批量设置打印机（DeviceController 的 state 参数）
    /// </summary>
    public enum SetStateEnum
    {
        PubicYes = 1,
        PubicNo = 2,
        OpenYes = 3,
        OpenNo = 4,
        OpenChoice = 5
    }

    /// <summary>
    /// wky_order.PrintState（6 为打印成功，10 为补纸后重打）
    /// </summary>
    public enum printState
    {
        未打印 = 0,
        已打印 = 1
    }

    /// <summary>
    /// wky_order.PayState
    /// </summary>
    public enum payState
    {
        已付款 = 1
    }

    /// <summary>
    /// s_printorder.payState
    /// </summary>
    public enum PayState
    {
        未支付 = 0,
        已支付 = 1
    }

    /// <summary>
    /// web__userprintorderdetial.PrintState（6 为已提交打印）
    /// </summary>
    public enum PrintState
    {
        未打印 = 0
    }

    /// <summary>
    /// web_userprintorder.PrintSetting
    /// </summary>
    public enum PrintSetting
    {
        打印自己定义 = 1
    }

    /// <summary>
    /// web_userprintorder.PorP：0 用户自己的文件，1 平台文档
    /// </summary>
    public enum PorP
    {
        打印 = 1
    }

    /// <summary>
    /// web_word.Flag
    /// </summary>
    public enum WordFlag
    {
        通过 = 1
    }

    /// <summary>
    /// web_con_collect.type（3 为课程）
    /// </summary>
    public enum CollectType
    {
        文档 = 1
    }

    /// <summary>
    /// s_project.type
    /// </summary>
    public enum ProjectType
    {
        复试资料 = 1,
        提分服务 = 2
    }

    /// <summary>
    /// cpconfiginfo.no
    /// </summary>
    public enum WebSetting
    {
        分享打文档全免费 = 21,
        分享打自己文档全免费 = 22,
        分享时长 = 24
    }
}
