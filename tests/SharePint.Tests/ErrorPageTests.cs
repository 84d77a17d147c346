/*
 * Requests the error page with a message as the last path segment, using a SiteFixture client, and
 * expects a 200 reply that shows that message inside the msg paragraph.
 */
using System.Net;
using Xunit;

namespace SharePint.Tests
{
    [Collection("site")]
    public class ErrorPageTests
    {
        private readonly SiteFixture site;

        public ErrorPageTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void ErrorPageShowsTheMessageGivenInThePath()
        {
            using (var client = site.NewClient())
            {
                var response = client.GetAsync("/Error/Index/hello").Result;
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("<p class=\"msg\">hello</p>", response.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
