// Fetches a page through WebHelper, following redirects with their cookie, and prints what its
// helpers find in it.
// Usage: WebHelperExample.exe URL [POST_DATA]
using System;
using System.IO;
using System.Net;
using SyvoTia.Helpers;

static class Program
{
    static void Main(string[] args)
    {
        Uri url = new Uri(args[0]);
        HttpWebRequest request = WebHelper.CreateHttpWebRequest(url.ToString());
        // A second argument sends the request as a POST with that form data; otherwise the request
        // is a plain GET.
        HttpWebResponse response = args.Length > 1 ? WebHelper.POST(request, args[1]) : WebHelper.GetResponse(request);
        string cookie = null;
        string redirect;
        // The loop ends when GetRedirectURL returns an empty string, or when GetResponse gives
        // null, as it does for a refused connection. The cookie is passed by ref so that each
        // redirect's cookie is carried into the next hop.
        while (response != null && (redirect = WebHelper.GetRedirectURL(response, ref cookie)) != "")
        {
            Console.WriteLine("Status: " + (int)response.StatusCode + ", redirect: " + redirect + ", cookie: " + cookie);
            response.Close();
            // Resolving against the current address turns a relative Location such as "/form" into
            // an absolute URL on the same host.
            url = new Uri(url, redirect);
            // The cookie string goes out as the Cookie header of the follow-up request.
            response = WebHelper.GetResponse(WebHelper.CreateHttpWebRequest(url.ToString(), cookie, null, false));
        }
        if (response == null)
        {
            Console.WriteLine("No response from " + url);
            return;
        }
        Console.WriteLine("Status: " + (int)response.StatusCode);
        string body = new StreamReader(response.GetResponseStream()).ReadToEnd();
        string clientState = null, viewState = null;
        // Both values come back through ref, percent-encoded.
        WebHelper.GetClientViewState(body, ref clientState, ref viewState);
        Console.WriteLine("__CLIENTSTATE: " + clientState);
        Console.WriteLine("__VIEWSTATE: " + viewState);
        Console.WriteLine(WebHelper.GetTextFromHTML(body));
    }
}
