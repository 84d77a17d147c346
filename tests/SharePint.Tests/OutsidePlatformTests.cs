using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using SharePint.Code;
using Xunit;

namespace SharePint.Tests
{
    /// <summary>
    /// UserCenterHelper's coupon calls go to the fixed platform hosts; the proxy setting sends them
    /// to the stand-in server started with the program.
    /// </summary>
    [Collection("site")]
    public class OutsidePlatformTests
    {
        private readonly SiteFixture site;

        public OutsidePlatformTests(SiteFixture site)
        {
            this.site = site;
            // In the site the setting comes from Web.config's system proxy (http_proxy in start.sh).
            WebRequest.DefaultWebProxy = new WebProxy(site.StandinUrl);
        }

        [Fact]
        public void CouponIsBoundListedAndUsedOnlyOnce()
        {
            using (var client = new HttpClient())
            {
                var body = new StringContent("{\"unionid\":\"u-coupon\",\"reductionmoney\":150}", Encoding.UTF8, "application/json");
                Assert.True(client.PostAsync(site.StandinUrl + "/_standin/add/coupons", body).Result.IsSuccessStatusCode);
            }
            var coupon = UserCenterHelper.GetOrderUseCouponList("u-coupon", 1).Single();

            Assert.True(UserCenterHelper.SetCouponBindingNew("u-coupon", 1, coupon.Id, "T0001"));
            Assert.True(UserCenterHelper.SetCouponUsedNew("u-coupon", 1, coupon.Id, "T0001"));
            Assert.False(UserCenterHelper.SetCouponUsedNew("u-coupon", 1, coupon.Id, "T0002"));
        }
    }
}
