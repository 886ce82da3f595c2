/*
 * These tests run WebHelper against a small HttpListener site on loopback, started once in the
 * static constructor on a free port. The listener thread stores each request and its body in
 * static fields, which the tests read after their call returns. That only works while no other
 * request reaches this site between a call and its asserts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SyvoTia.Helpers;
using Xunit;

public class WebHelperTests
{
    static readonly string Site;
    static HttpListenerRequest lastRequest;
    static byte[] lastBody;

    public static int FreePort()
    {
        // Port 0 lets the OS choose a free port. The port is released again before returning, so
        // the caller must bind it itself.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // A small site on loopback: /redirect sends a 302 with a cookie to /form, /missing is a 404,
    // every other path answers 200 and keeps the request for the test to look at.
    static WebHelperTests()
    {
        Site = "http://127.0.0.1:" + FreePort() + "/";
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(Site);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                // The body is read before replying, so the POST tests can compare its exact bytes.
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                // Both fields are set before the response is closed, so by the time the client has
                // its response they hold this request.
                lastRequest = context.Request;
                lastBody = body.ToArray();
                if (context.Request.Url.AbsolutePath == "/redirect")
                {
                    context.Response.StatusCode = 302;
                    context.Response.AddHeader("Location", "/form");
                    context.Response.AddHeader("Set-Cookie", "session=abc");
                }
                else if (context.Request.Url.AbsolutePath == "/missing")
                    context.Response.StatusCode = 404;
                // Paths with no status set answer 200, the default.
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    [Fact]
    public void RequestsLookLikeIEAndCarryTheirCookies()
    {
        WebHelper.GetResponse(WebHelper.CreateHttpWebRequest(Site + "page", "a=1", null, false)).Close();
        // Requests carry an IE 8 user agent and a browser-like Accept header.
        Assert.StartsWith("Mozilla/4.0 (compatible; MSIE 8.0;", lastRequest.UserAgent);
        Assert.StartsWith("image/gif, image/jpeg", lastRequest.Headers["Accept"]);
        // A cookie string, or a CookieCollection as below, becomes the Cookie header.
        Assert.Equal("a=1", lastRequest.Headers["Cookie"]);

        CookieCollection cookies = new CookieCollection();
        cookies.Add(new Cookie("b", "2", "/", "127.0.0.1"));
        WebHelper.GetResponse(WebHelper.CreateHttpWebRequest(Site + "page", null, cookies, false)).Close();
        Assert.Equal("b=2", lastRequest.Headers["Cookie"]);
    }

    [Fact]
    public void RedirectsAreFollowedOnlyWhenAsked()
    {
        // By default the 302 itself comes back as Found; with true the request follows it to
        // /form.
        using (HttpWebResponse response = WebHelper.GetResponse(WebHelper.CreateHttpWebRequest(Site + "redirect")))
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        using (HttpWebResponse response = WebHelper.GetResponse(WebHelper.CreateHttpWebRequest(Site + "redirect", true)))
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("/form", response.ResponseUri.AbsolutePath);
        }
    }

    [Fact]
    public void AnHttpErrorIsAResponseAndARefusedConnectionIsNull()
    {
        using (HttpWebResponse response = WebHelper.GetResponse(WebHelper.CreateHttpWebRequest(Site + "missing")))
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        // A fresh free port has no listener, so the connection is refused and GetResponse gives
        // null, while a 404 still gives a response.
        Assert.Null(WebHelper.GetResponse(WebHelper.CreateHttpWebRequest("http://127.0.0.1:" + FreePort() + "/")));
    }

    [Fact]
    public void PostSendsFormDataInCodePage1252OrTheGivenEncoding()
    {
        WebHelper.POST(WebHelper.CreateHttpWebRequest(Site + "post"), "name=\u00e9").Close();
        Assert.Equal("POST", lastRequest.HttpMethod);
        Assert.Equal("application/x-www-form-urlencoded", lastRequest.ContentType);
        // "name=é" is 6 bytes in code page 1252, where é is 0xE9, and 7 bytes in UTF-8, where é is
        // C3 A9.
        Assert.Equal(6, lastRequest.ContentLength64);
        Assert.Equal(new byte[] { (byte)'n', (byte)'a', (byte)'m', (byte)'e', (byte)'=', 0xE9 }, lastBody);

        WebHelper.POST(WebHelper.CreateHttpWebRequest(Site + "post"), "name=\u00e9", Encoding.UTF8).Close();
        Assert.Equal(7, lastRequest.ContentLength64);
        Assert.Equal(new byte[] { 0xC3, 0xA9 }, new[] { lastBody[5], lastBody[6] });
    }

    [Fact]
    public void GetRedirectURLGivesTheLocationAndCookieOfA302()
    {
        string cookie = null;
        using (HttpWebResponse response = WebHelper.GetResponse(WebHelper.CreateHttpWebRequest(Site + "redirect")))
            Assert.Equal("/form", WebHelper.GetRedirectURL(response, ref cookie));
        Assert.Equal("session=abc", cookie);
    }

    [Fact]
    public void GetClientViewStateFindsBothFieldsPercentEncoded()
    {
        string clientState = null, viewState = null;
        WebHelper.GetClientViewState("<input name=\"__CLIENTSTATE\" value=\"a b\" /><input name=\"__VIEWSTATE\" value=\"dDw+/=\" />",
            ref clientState, ref viewState);
        // A space becomes %20 and "+/=" becomes %2b%2f%3d, in lower-case hex.
        Assert.Equal("a%20b", clientState);
        Assert.Equal("dDw%2b%2f%3d", viewState);
    }

    [Fact]
    public void GetTextFromHTMLKeepsLinesAndCellsAndDecodesEntities()
    {
        // Entities are decoded, the paragraph ends in a newline, table cells are separated by a
        // tab, and the text ends in two newlines.
        Assert.Equal("a b <c> & \"d\"\nx\ty \n\n",
            WebHelper.GetTextFromHTML("<p>a&nbsp;b &lt;c&gt; &amp; &quot;d&quot;</p><table><tr><td>x</td><td>y</td></tr></table><BR>"));
    }
}
