using System;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
namespace SyvoTia.Helpers
{
  public static class WebHelper
  {
    /// <summary>
    /// Create a better HttpWebRequest to appear like IE
    /// </summary>
    public static HttpWebRequest CreateHttpWebRequest(string url)
    {
      return CreateHttpWebRequest(url, null, null, false);
    }

    public static HttpWebRequest CreateHttpWebRequest(string url, bool AutoRedirect)
    {
      return CreateHttpWebRequest(url, null, null, AutoRedirect);
    }
    /// <summary>
    /// Create a better HttpWebRequest appear like IE, with Cookie
    /// </summary>
    public static HttpWebRequest CreateHttpWebRequest(string url, string cookieHeader, CookieCollection cookieCollection, bool AutoRedirect)
    {
      HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(url);

      httpReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; WOW64; Trident/4.0; SLCC1; .NET CLR 2.0.50727; .NET CLR 3.5.30729; InfoPath.2; .NET CLR 3.0.30618; .NET CLR 1.1.4322; OfficeLiveConnector.1.3; OfficeLivePatch.0.0)";
      httpReq.Accept = "image/gif, image/jpeg, image/pjpeg, application/x-ms-application, application/vnd.ms-xpsdocument, application/xaml+xml, application/x-ms-xbap, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, application/x-silverlight, application/x-shockwave-flash, */*";
      // Raises the per-host connection cap so that many parallel requests to one server do not
      // queue.
      httpReq.ServicePoint.ConnectionLimit = 150;
      httpReq.KeepAlive = true;
      httpReq.AllowAutoRedirect = AutoRedirect;
      httpReq.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.Default); 
      httpReq.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
      // The cookie collection and the raw cookie header are independent: either, both or neither
      // may be applied.
      if (cookieCollection != null)
      {
        httpReq.CookieContainer = new CookieContainer();
        httpReq.CookieContainer.Add(cookieCollection);
      }
      if (cookieHeader != null)
        httpReq.Headers.Add("Cookie", cookieHeader);

      return httpReq;
    }

    /// <summary>
    /// Get HttpWebResponse, with error handling
    /// </summary>
    public static HttpWebResponse GetResponse(HttpWebRequest httpReq)
    {
      // Retries only when the thread pool reports too few free threads, waiting 4 seconds each
      // time. The loop allows at most 5 attempts. If every attempt hits that error, an
      // ApplicationException is thrown.
      HttpWebResponse httpResp = null;
      try
      {
        int i = 0;
        while(i<5)
        {
          try
          {
            httpResp = (HttpWebResponse)httpReq.GetResponse();
            break;
          } 
          catch(InvalidOperationException e)
          {
            if(e.Message.IndexOf("not enough free threads in the ThreadPool") != -1)
            {
              System.Threading.Thread.Sleep(4000);

              i++;
            }
            else
              throw;
          }
        }
        if(i>=5)
          throw new ApplicationException("WARNING : Not enough resources to download " + httpReq.RequestUri.ToString());

        return httpResp;
      }
      catch (WebException e)
      {
        // A protocol error (an HTTP 4xx or 5xx status) still returns the server's response so the
        // caller can read it. Any other WebException yields null, so callers must check for null.
        if (e.Status == WebExceptionStatus.ProtocolError)
          return (HttpWebResponse)e.Response;
        else
          return null;
      }
    }

    /// <summary>
    /// Perform HTTP POST with data, return HttpWebResponse. The default character encoding is ANSI.
    /// </summary>
    public static HttpWebResponse POST(HttpWebRequest httpReq, string postData)
    {
      // Code page 1252 is used as the default, so characters outside it are lost when encoded.
      return POST(httpReq, postData, System.Text.Encoding.GetEncoding(1252));
    }
    /// <summary>
    /// Perform HTTP POST with data, return HttpWebResponse. You may set the character encoding of the post data.
    /// </summary>
    public static HttpWebResponse POST(HttpWebRequest httpReq, string postData, System.Text.Encoding encoding)
    {
      byte[] sendData = encoding.GetBytes(postData);

      // prepare the request
      httpReq.ContentType = "application/x-www-form-urlencoded";
      // The length comes from the encoded bytes, not the character count, because multi-byte
      // encodings differ. It has to be set before GetRequestStream is called.
      httpReq.ContentLength = sendData.Length;
      httpReq.Method = "POST";

      // The bytes counted above are written as they are: a StreamWriter would add the encoding's
      // preamble (the UTF-8 BOM) beyond ContentLength.
      using (Stream reqStream = httpReq.GetRequestStream())
      {
        //perform post
        reqStream.Write(sendData, 0, sendData.Length);
      }

      return GetResponse(httpReq);
    }

    /// <summary>
    /// When a HttpWebResponse returns HttpStatusCode.Found, get the new redirect URL, also the Cookie set can be retrieve from the header "Set-Cookie"
    /// </summary>
    public static string GetRedirectURL(HttpWebResponse webresponse, ref string Cookie)
    {
      string Url = "";
      WebHeaderCollection whCollection = webresponse.Headers;

      if (webresponse.StatusCode == HttpStatusCode.Found ||
        webresponse.StatusCode == HttpStatusCode.MovedPermanently)
      {
        Url = whCollection["Location"];
        Url = Url.Trim();
      }
      if (whCollection["Set-Cookie"] != null)
        Cookie = whCollection["Set-Cookie"];
      return Url;
    }

    /// <summary>
    /// Get the value of view state in the HTML
    /// </summary>
    public static void GetClientViewState(string body, ref string CLIENTSTATE, ref string VIEWSTATE)
    {
      string strBoundary1 = "name=\"__CLIENTSTATE\" value=\"";
      string strBoundary2 = "\" />";
      string strBoundary3 = "name=\"__VIEWSTATE\" value=\"";
      string strBoundary4 = "\" />";
      int index = body.IndexOf(strBoundary1);
      if (index != -1)
      {
        index += strBoundary1.Length;
        int index2 = body.IndexOf(strBoundary2, index);
        CLIENTSTATE = body.Substring(index, index2 - index);
        CLIENTSTATE = GetHTMLSafeText(CLIENTSTATE);
      }
      int index3 = body.IndexOf(strBoundary3);
      if (index3 != -1)
      {
        index3 += strBoundary3.Length;
        int index4 = body.IndexOf(strBoundary4, index3);
        VIEWSTATE = body.Substring(index3, index4 - index3);
        VIEWSTATE = GetHTMLSafeText(VIEWSTATE);
      }
    }

    /// <summary>
    /// Get URL HTML safe encoding
    /// </summary>
    public static string GetHTMLSafeText(string text)
    {
      string _strSafeString = "";
      foreach (char ch in text)
      {
        int _num = ch;
        if ((_num >= 48 && _num <= 57) || (_num >= 65 && _num <= 90) || (_num >= 97 && _num <= 122))
          _strSafeString += ch;
        else
          _strSafeString += "%" + _num.ToString("x");
      }
      return _strSafeString;
    }

    /// <summary>
    /// Turns an HTML fragment into plain text. Patterns run in array order, each on the previous
    /// output, so the two arrays must stay index-aligned.
    /// </summary>
    public static string GetTextFromHTML(string htmlStr)
    {
      string[] aryReg ={
                                 @"<br />",
                                 @"<br>",
                                 @"<hr>",
                                 @"<hr />",
                                 @"</p>",
                                 @"</td><td>",
                                 @"</tr>",
                                 @"</td>",
                                 @"<([^<])*>",
                                 @"&nbsp;",
                                 @"&lt;",
                                 @"&gt;",
                                 @"&amp;",
                                 @"&quot;",
                                 "\u00AD"
                               };
      string[] aryRep ={
                                 "\n",
                                 "\n",
                                 "\n",
                                 "\n",
                                 "\n",
                                 "\t",
                                 "\n",
                                 " ",
                                 "",
                                 " ",
                                 "<",
                                 ">",
                                 "&",
                                 "\"",
                                 "-"
                               };

      string strOutput = htmlStr;
      Regex regEx;
      // Order matters: line-break tags and "</td><td>" must become newlines or tabs before
      // "<([^<])*>" deletes every remaining tag. "</td><td>" must also come before "</td>", or the
      // cell pair would turn into a space instead of a tab.
      for (int i = 0; i < aryReg.Length; i++)
      {
        // A new Regex is built for every pattern on every call. IgnoreCase lets "<BR>" match as
        // well as "<br>".
        regEx = new Regex(aryReg[i], RegexOptions.IgnoreCase | RegexOptions.Compiled);
        strOutput = regEx.Replace(strOutput, aryRep[i]);
      }

      return strOutput;
    }
  }
}
