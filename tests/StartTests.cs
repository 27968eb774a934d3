/*
 * Smoke test that a balloon whose script is now shows on page load with its content and exactly
 * one X button.
 */
using System.Html;
using Xunit;
using static ElneLix.Tests.Host;

namespace ElneLix.Tests
{
    public class StartTests
    {
        [Fact]
        public void BalloonFromThePageShowsItsContentAndXButton()
        {
            Page(PlfElement("plf-balloon", "b", "{\"content\":\"Hello\",\"script\":\"now\"}"));
            Assert.True(Visible("#b"));
            Assert.Contains("Hello", El("#b").GetHtml());
            Assert.Equal(1, El("#b .PopupCloser").Length);
        }
    }
}
