/*
 * xUnit tests covering four areas: the event store's round trip through DataBase, host extraction
 * in NetworkRequests.GetUrlHost, subdomain swapping in RequestUrls, and how the UI Automation
 * VirtualizedItemPattern wrapper turns COM failures into exceptions. The event test and the
 * subdomain test change shared static state, so each one clears or saves that state first.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Automation;
using UIAutomationClient;
using Xunit;

namespace Quavoto.Tests
{
    public class UnitTests
    {
        [Fact]
        public void EventStoreReturnsEventsOldestFirstUntilDeleted()
        {
            // Clearing first makes the login event index 0, whatever earlier runs left behind.
            DataBase.DeleteData();
            ApplicationContainer.RecordEvent(Consts.EVENT_NAMES.LOGIN);
            var logEvent = new LogEventModel();
            logEvent.SetLogEventModel(Consts.EVENT_NAMES.IDLE, "Browser", "https://example.com/a?b='c'");
            DataBase.InsertEvents(logEvent);

            var events = DataBase.GetSavedEvents();
            Assert.Equal("Login", (string)events[0]["event_name"]);
            // A recorded login carries no url, so it reads back as null.
            Assert.Null((string)events[0]["url"]);
            // Checks that stored columns come back in exactly this key order.
            Assert.Equal(new[] { "event_name", "app_name", "url", "event_time" }, ((Newtonsoft.Json.Linq.JObject)events[1]).Properties().Select(p => p.Name));
            Assert.Equal("https://example.com/a?b='c'", (string)events[1]["url"]);
            Assert.Equal(logEvent.event_time, (string)events[1]["event_time"]);

            DataBase.DeleteData();
            Assert.Empty(DataBase.GetSavedEvents());
        }

        [Theory]
        [InlineData("https://www.example.com/path", "example.com")]
        [InlineData("sub.example.com", "sub.example.com")]
        [InlineData("", "")]
        [InlineData("localhost", "")]
        [InlineData("http://exa mple.com", "")]
        public void GetUrlHostDropsWwwAndRejectsUnusableAddresses(string url, string host)
        {
            Assert.Equal(host, NetworkRequests.GetUrlHost(url));
        }

        [Fact]
        public void ReplaceUrlSubdomainSwapsTheWebDomainsFirstLabel()
        {
            // The value is saved here so it can be put back after the assertion.
            string webDomain = RequestUrls.WEB_DOMAIN;
            RequestUrls.WEB_DOMAIN = "https://web.tracker.example";
            // The first label "web" of the domain is replaced by "acme", and the path and fragment
            // are kept.
            Assert.Equal("https://acme.tracker.example/log-work#support", RequestUrls.ReplaceUrlSubdomain(RequestUrls.LOGGED_IN_SUPPORT_URL, "acme"));
            RequestUrls.WEB_DOMAIN = webDomain;
        }

        [Fact]
        public void VirtualizedItemPatternRealizesAndConvertsComErrors()
        {
            var item = new VirtualizedItemElement();
            var pattern = (VirtualizedItemPattern)new AutomationElement(item).GetCurrentPattern(VirtualizedItemPattern.Pattern);
            pattern.Realize();
            Assert.True(item.Realized);

            // A known UIA error code maps to ElementNotAvailableException, while any other failing
            // HRESULT stays a plain COMException.
            item.RealizeError = VirtualizedItemElement.UIA_E_ELEMENTNOTAVAILABLE;
            Assert.Throws<ElementNotAvailableException>(() => pattern.Realize());
            item.RealizeError = unchecked((int)0x80004005);
            Assert.IsType<COMException>(Record.Exception(() => pattern.Realize()));
        }
    }
}
