/*
 * Serves the admin area's captcha image, login view, logout and dashboard. GetVerificationCode
 * makes a four-character code, puts it DES-encrypted in the "yzmcode" cookie and writes it to the
 * response as a GIF. LogOut expires the two admin cookies, whose names are MD5 hashes, and
 * redirects to the login page. Index passes the request to PubVar.AdminViewLogin and
 * ToolCommand.ValidataAdmin, then loads the admin's top-level permissions and their types for the
 * view.
 */
using Newtonsoft.Json;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class AdminController : Controller
    {
        public void GetVerificationCode()
        {
            string Char = string.Empty;
            RandomNumberGenerator Code = RandomNumberGenerator.Create();
            byte[] Buf = new byte[4];
            // Each pass draws four fresh random bytes and turns them into one character.
            for (int I = 0; I < 4; I++)
            {
                Code.GetBytes(Buf);
                // Masking with int.MaxValue clears the sign bit, so J is never negative and the
                // modulo stays in range. An even J gives an odd digit, for example J=14 gives '5'.
                // An odd J gives a letter, for example J=27 gives 'B'.
                int J = BitConverter.ToInt32(Buf, 0) & int.MaxValue;
                if (J % 2 == 0)
                    Char += (char)('1' + (char)(J % 10));
                else
                    Char += (char)('A' + (char)(J % 26));
            }
            // The code is kept only in this cookie, encrypted, so the client carries it between
            // requests.
            Response.Cookies.Add(new HttpCookie("yzmcode", Encrypt.CreateInstance().EncryptDES(Char)));
            if (Char.Trim() == string.Empty)
                return;
            Bitmap Img = new Bitmap(110, 39);
            Graphics Grap = Graphics.FromImage(Img);
            try
            {
                Grap.Clear(System.Drawing.Color.White);
                Font MyFont = new Font("Arial", 24, FontStyle.Bold | FontStyle.Italic);
                LinearGradientBrush MyBush = new LinearGradientBrush(new Rectangle(0, 0, Img.Width, Img.Height), System.Drawing.Color.CornflowerBlue, System.Drawing.Color.DodgerBlue, 1.5f, true);
                Grap.DrawString(Char, MyFont, MyBush, 2, 2);
                MemoryStream T = new MemoryStream();
                Img.Save(T, System.Drawing.Imaging.ImageFormat.Gif);
                // Clearing first drops any buffered output, so the body holds only the GIF bytes.
                Response.ClearContent();
                Response.ContentType = "image/Gif";
                Response.BinaryWrite(T.ToArray());
            }
            finally
            {
                Grap.Dispose();
                Img.Dispose();
            }
        }


        public ActionResult Login()
        {
            return View();
        }

        public void LogOut()
        {
            string adminip = StringHelper.GetIP2();
            HttpCookie adminidcookie = Response.Cookies[Encrypt.CreateInstance().MD5("AdminId")];
            // An expiry date in the past tells the browser to delete the cookie.
            if (adminidcookie != null)
                adminidcookie.Expires = DateTime.Now.AddDays(-1);
            HttpCookie adminnamecookie = Response.Cookies[Encrypt.CreateInstance().MD5("AdminName")];
            if (adminnamecookie != null)
                adminnamecookie.Expires = DateTime.Now.AddDays(-10);
            Response.Redirect("/Manager/Admin/Login");
            // Ending the response stops any further output after the redirect.
            Response.End();
        }


        public ActionResult Index()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                ViewBag.adminmodel = adminmodel;
                // a_atid is a comma-separated list of permission ids; "3,7" becomes 3 and 7.
                var ids = StringCommand.CreateInstance().StrsToInts(adminmodel.a_atid, ',');
                // Keeps the types that own at least one top-level permission (p_pid 0) granted to
                // this admin, sorted by sort in descending order.
                var pertypelist = db.permissiontypes.Where(c => db.permissioninfoes.Where(d=>d.p_pid==0 && ids.Contains(d.p_id)).Select(d=>d.p_ptid).Contains(c.pt_id)).OrderByDescending(m => m.sort).ToList();
                ViewBag.pertypelist = pertypelist;
                var perinfolist = db.permissioninfoes.Where(c => c.p_pid == 0 && ids.Contains(c.p_id)).OrderByDescending(m => m.sort).ToList();
                ViewBag.perinfolist = perinfolist;
                return View();
            }
        }

    }
}
