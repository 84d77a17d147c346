/*
 * Runs a phone-registration flow kept in session state. GetVerificationCode stores a picture code
 * and returns it as a GIF. SendSms checks that picture code and a 120-second throttle, then texts
 * a new code and stores the phone and the texted code. PaperWordDo compares the submitted phone
 * and code with those session values and saves one z_data_paperword row per unionId. PaperWord
 * flags in ViewBag whether the logged-in user already has such a row. The calls must come in the
 * order picture, SMS, submit, because each step reads session values written by the one before.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SharePint.Code;
using SharePint.Context;
using SharePint.Code.PublicCommand;

namespace SharePint.Controllers
{
    public class WebController : Controller
    {


        /// <summary>
        /// 思路，数字验证码+图片验证码结合，图片验证码暂时并不标准但可以防止黑客的注册的暴力行为（暴力创建账号防止图片验证码为突破点）
        /// 第二点：防止验证玛发送频繁，产生服务器压力（可以有效制止服务器钓鱼）
        /// </summary>

        #region 验证码
        public void GetVerificationCode()
        {
            //1.生成验证码
            //2.暂存验证码，供后台做验证使用

            //创建图片验证码
            string code = StringHelper.RandCode(4);

            //控制验证码发送频率，放置暴力注册消耗短信服务资源
            SessionHelper.Add(PubVar.SessionSendCode, code, 30);

            // Seeds the send-time key with the "1900-01-01 00:00:00" sentinel when it is missing.
            // SendSms then finds a non-empty value and treats the sentinel as never sent; without
            // it, SendSms returns "图片验证码错误001".
            if (string.IsNullOrEmpty(SessionHelper.Get(PubVar.SessionSendCodeTime)))
            {
                SessionHelper.Add(PubVar.SessionSendCodeTime, "1900-01-01 00:00:00", 30);  //服务器开启防止程序猿不可预料的bug
            }

            // The code is already stored in session at this point. A blank code only skips
            // drawing, so the response carries no image.
            if (code.Trim() == string.Empty)
            {
                return;
            }

            // Allows 16 pixels of width per character, rounded up, at a fixed height of 27; a
            // 4-character code gives a 64×27 bitmap.
            Bitmap image = new Bitmap((int)Math.Ceiling(code.Length * 16.0), 27);
            Graphics g = Graphics.FromImage(image);

            try
            {
                Random random = new Random();
                //清空图片背景色
                g.Clear(Color.White);
                //画图片的干扰线
                for (int i = 0; i < 25; i++)
                {
                    int x1 = random.Next(image.Width);
                    int x2 = random.Next(image.Width);
                    int y1 = random.Next(image.Height);
                    int y2 = random.Next(image.Height);
                    // Draws 25 silver noise lines from random coordinates inside the bitmap,
                    // underneath the text.
                    g.DrawLine(new Pen(Color.Silver), x1, x2, y1, y2);
                }
                Font font = new Font("Arial", 18, FontStyle.Bold | FontStyle.Italic);
                // The gradient spans the whole image, so each character gets a different shade
                // between the two blues.
                System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, image.Width, image.Height), Color.SteelBlue, Color.DeepSkyBlue, 1.5f, true);
                g.DrawString(code, font, brush, 3, 2);
                //画图片的前景干扰点
                for (int i = 0; i < 100; i++)
                {
                    int x = random.Next(image.Width);
                    int y = random.Next(image.Height);
                    // Random.Next() never returns a negative value, so the packed ARGB int keeps
                    // alpha between 0 and 127 while the colour channels vary freely.
                    image.SetPixel(x, y, Color.FromArgb(random.Next()));
                }
                //保存图片数据
                MemoryStream stream = new MemoryStream();
                image.Save(stream, ImageFormat.Gif);
                //输出图片流
                Response.ClearContent();
                Response.ContentType = "image/Gif";
                Response.BinaryWrite(stream.ToArray());
            }
            finally
            {
                // Runs even when drawing or writing throws, so the GDI graphics and bitmap handles
                // are released on every path.
                g.Dispose();
                image.Dispose();
            }

        }

        public JsonResult SendSms(string phone, string code)
        {
            try
            {
                //数字验证码发送控制：

                string dates = SessionHelper.Get(PubVar.SessionSendCodeTime);
                // Logs the stored send time, the phone and the submitted picture code before any
                // check, so rejected attempts are recorded too.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【图片验证码】：{0} {1}   {2} ", dates, phone, code));

                if (!string.IsNullOrEmpty(dates))
                {
                    // Passes on the sentinel or when more than 120 s have gone by since the last
                    // successful send. With a last send at 10:00:00, a request at 10:01:30 is 90 s
                    // and gets "验证码发送频繁", while one at 10:02:01 is 121 s and proceeds.
                    if (dates == "1900-01-01 00:00:00" || (DateTime.Now - Convert.ToDateTime(dates)).TotalSeconds > 120)
                    {
                        // Compares the picture code with the current culture and ignoring case, so
                        // "ab3k" matches "AB3K".
                        if (string.Equals(SessionHelper.Get(PubVar.SessionSendCode), code, StringComparison.CurrentCultureIgnoreCase))
                        {
                            //创建注册码
                            string phonecode = StringHelper.RandCode(6);

                            // The send time, phone and code are written only after the SMS helper
                            // reports success. A failed send therefore leaves the throttle and the
                            // earlier phone/code pair unchanged.
                            if (SmsHelper.SendSms(phone, phonecode))
                            {
                                //短信接口发送成功后，才重置时间，否则发送多条数据容易造成，时间后推发送失败
                                SessionHelper.SetSession(PubVar.SessionSendCodeTime, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                //发送成功后方可缓存，不然会发生发送失败后更改用户提交数据，导致发送验证码与提交任务内容不一致问题
                                SessionHelper.SetSession(PubVar.SessionPhone, phone);
                                SessionHelper.SetSession(PubVar.SessionPhoneCode, phonecode);

                                return Json(new JsonMsg { state = true, msg = "短信发送成功" });
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "短信接口错误，请联系客服" });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "图片验证码错误" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "验证码发送频繁" });
                    }
                }
                else
                {
                    // An empty send time means the session lost the value or the picture code was
                    // never requested.
                    return Json(new JsonMsg { state = false, msg = "图片验证码错误001" });
                }
            }
            catch
            {
                // Any exception, such as an unparsable stored date in Convert.ToDateTime or a
                // throw from the SMS helper, collapses to this one generic reply.
                return Json(new JsonMsg { state = false, msg = "验证码发送失败" });
            }
        }

        #endregion

        /*
        描述：群发助手页面
       */
        public ActionResult PaperWord()
        {
            // Called with this page's own path before the user is read from session.
            PubVar.UserLoginState("/Web/PaperWord");
            using (SPContext context = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Defaults to "0" and becomes "1" only when a logged-in user already has a
                // paperword row for their unionId.
                ViewBag.isToUrl = "0";

                if (user != null)
                {
                    if (context.z_data_paperword.Count(m => m.UnionId == user.unionId) > 0)
                    {
                        ViewBag.isToUrl = "1";
                    }
                }
            }
            return View();
        }

        /*
        描述：群发助手报名逻辑
        */
        public JsonResult PaperWordDo(string name, string school, string major, string year, string phone, string code)
        {
            // Required fields are checked in this order, and the first empty one decides the
            // message. Phone and code are not checked for emptiness here, only by the session
            // comparisons below.
            if (PubVar.UserIsLogin())
            {
                if (string.IsNullOrEmpty(name))
                {
                    return Json(new JsonMsg { state = false, msg = "姓名不能为空" });
                }
                if (string.IsNullOrEmpty(school))
                {
                    return Json(new JsonMsg { state = false, msg = "学校不能为空" });
                }
                if (string.IsNullOrEmpty(major))
                {
                    return Json(new JsonMsg { state = false, msg = "专业不能为空" });
                }
                if (string.IsNullOrEmpty(year))
                {
                    return Json(new JsonMsg { state = false, msg = "入学年份不能为空" });
                }
                // Phone and code must equal the values SendSms stored after a successful send.
                // These use exact case-sensitive equality, unlike the picture-code check.
                if (phone == SessionHelper.Get(PubVar.SessionPhone))
                {
                    if (code == SessionHelper.Get(PubVar.SessionPhoneCode))
                    {
                        using (SPContext context = new SPContext())
                        {
                            var jsessionid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                            // Looks the user up directly by the session openid, rather than
                            // through PubVar.GetLoginUser as PaperWord does.
                            web_user user = context.web_user.FirstOrDefault(m => m.OpenId == jsessionid);
                            if (user != null)
                            {
                                // Keeps at most one row per unionId. A repeat submission skips the
                                // insert and the sync but still returns the success reply "跳转".
                                if (context.z_data_paperword.Count(m => m.UnionId == user.unionId) == 0)
                                {
                                    //添加群发数据
                                    context.z_data_paperword.Add(
                                      new z_data_paperword
                                      {
                                          OpenId = user.OpenId,
                                          UnionId = user.unionId,
                                          Name = name,
                                          Phone = phone,
                                          XueXiao = school,
                                          ZhuanYe = major,
                                          NianJi = year,
                                          Time = DateTime.Now
                                      }
                                  );
                                    context.SaveChanges();
                                    // Runs only after SaveChanges has stored the row. An exception
                                    // thrown here is not caught in this method.
                                    UserCenterHelper.SyncUserInfo(user.unionId, phone);
                                }
                                return Json(new JsonMsg { state = true, msg = "跳转" });
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "用户不存在" });
                            }
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "手机验证码错误" });
                    }
                }
                else
                {
                    return Json(new JsonMsg { state = false, msg = "手机号码错误" });
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户信息错误，请刷新后重试" });
            }
        }
    }
}
