/*
 * Wraps blocking HTTP GET and form POST calls, plus a picture download, for a WPF client, along
 * with a Windows connectivity check through wininet. Each request method can send a
 * caller-supplied Cookie header and reads the response as UTF-8. On success it stores the
 * response's Set-Cookie value in the static cookie field, which a later call can pass back as its
 * cookie argument. Failures are not thrown: GET returns the server's error body when there is one,
 * POST returns a fixed marker string, and the picture method returns null. The static fields are
 * shared by every caller without any locking.
 */
using System;
using System.Windows;
using System.Net;
using System.IO;
using System.Windows.Controls;
using System.Runtime.InteropServices;
namespace httptool
{
    class httptool
    {
        public static string domainstr = "http://api.service.example/";
        /// <summary>
        /// Overwritten after each successful request with that response's Set-Cookie header, or
        /// null if it sent none. If the response has several Set-Cookie headers, Get joins them
        /// with commas.
        /// </summary>
        public static string cookie;

        [DllImport("wininet")]
        private extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);
        //网络连接状态检测
        public static bool IsConnectedInternet()
        {
            int i = 0;
            // Only the returned bool is used; the connection flags written to i are ignored.
            if (InternetGetConnectedState(out i, 0))
            {
                return true;
            }
            return false;
        }
        //GET请求方法
        public static string httpget(string url, string paramcookie = "")
        {
            Stream stream = null;
            StreamReader streamreader = null;
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest httpwebrequest = WebRequest.Create(url) as HttpWebRequest;
                httpwebrequest.Method = "GET";
                httpwebrequest.KeepAlive = true;
                // The default empty string means no Cookie header is added.
                if (!"".Equals(paramcookie))
                {
                    httpwebrequest.Headers.Add("Cookie", paramcookie);
                }
                response = httpwebrequest.GetResponse() as HttpWebResponse;
                stream = response.GetResponseStream();
                streamreader = new StreamReader(stream, System.Text.Encoding.UTF8);
                string returnString = streamreader.ReadToEnd();
                // Set only on this success path, so a failed request leaves the previous cookie in
                // place.
                cookie = response.Headers.Get("Set-Cookie");
                streamreader.Close();
                stream.Close();
                return returnString;
            }
            catch (WebException ex)
            {
                // Protocol errors such as 404 or 500 carry a response, and its body is returned
                // the same way a success body would be.
                response = (HttpWebResponse)ex.Response;
                // Failures with no response, such as DNS errors or refused connections, yield the
                // marker string "Exception".
                if (response == null)
                {
                    return "Exception";
                }
                stream = response.GetResponseStream();
                streamreader = new StreamReader(stream, System.Text.Encoding.UTF8);
                string returnString = streamreader.ReadToEnd();
                if (streamreader != null)
                {
                    streamreader.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                return returnString;
            }
            catch (Exception)
            {
                // Reached by non-web failures, for example a UriFormatException from
                // WebRequest.Create on a malformed URL.
                if (streamreader != null)
                {
                    streamreader.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                return "Exception";
            }
        }


        //POST请求方法
        public static string httppost(string url, string paraUrlCoded, string paramcookie = "")
        {
            Stream stream = null;
            StreamReader streamreader = null;
            try
            {
                HttpWebRequest httprequest = HttpWebRequest.Create(url) as HttpWebRequest;
                httprequest.Method = "POST";
                httprequest.ContentType = "application/x-www-form-urlencoded";
                httprequest.KeepAlive = true;
                if (!"".Equals(paramcookie))
                {
                    httprequest.Headers.Add("Cookie", paramcookie);
                }
                // ContentLength must be the UTF-8 byte count, not the character count. For
                // example, "a=é" is 3 characters but 4 bytes.
                byte[] bytedata = System.Text.Encoding.UTF8.GetBytes(paraUrlCoded);
                httprequest.ContentLength = bytedata.Length;
                // The body must be written and the request stream closed before GetResponse sends
                // the request.
                Stream requestStream = httprequest.GetRequestStream();
                //设置请求流HTTP的POST方法中，需要从非URI资源数据来源（HTTP请求内容），上传非URI栏信息，通过请求流上传
                requestStream.Write(bytedata, 0, bytedata.Length);
                requestStream.Close();
                HttpWebResponse response = httprequest.GetResponse() as HttpWebResponse;
                stream = response.GetResponseStream();
                streamreader = new StreamReader(stream, System.Text.Encoding.UTF8);
                string returnString = streamreader.ReadToEnd();
                // As in httpget, the shared cookie is updated only when the POST succeeds.
                cookie = response.Headers.Get("Set-Cookie");
                streamreader.Close();
                stream.Close();
                return returnString;
            }
            catch (WebException ex)
            {
                if (streamreader != null)
                {
                    streamreader.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                // Unlike httpget, POST returns the literal "WebException" for every WebException
                // and discards any error body; the error response is closed so its connection is
                // freed.
                if (ex.Response != null)
                {
                    ex.Response.Close();
                }
                return "WebException";
            }
            catch (Exception)
            {
                if (streamreader != null)
                {
                    streamreader.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
                return "Exception";
            }
        }


        //图片获取
        public static Stream httpgetpic(string url, System.Windows.Controls.Image pic, string paramcookie = "")
        {
            Stream stream = null;
            try
            {
                HttpWebRequest httpwebrequest = WebRequest.Create(url) as HttpWebRequest;
                httpwebrequest.Method = "GET";
                httpwebrequest.KeepAlive = true;
                if (!"".Equals(paramcookie))
                {
                    httpwebrequest.Headers.Add("Cookie", paramcookie);
                }
                HttpWebResponse response = httpwebrequest.GetResponse() as HttpWebResponse;
                stream = response.GetResponseStream();
                // The cookie is stored before decoding, so a later decode failure still leaves it
                // updated.
                cookie = response.Headers.Get("Set-Cookie");
                // OnLoad decodes the picture now, as the stream is closed right after.
                pic.Source = System.Windows.Media.Imaging.BitmapFrame.Create(stream, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                stream.Close();
                // The returned stream is already closed, so callers can only compare it with null
                // to learn whether the picture loaded.
                return stream;
            }
            catch (WebException)
            {
                if (stream != null)
                {
                    stream.Close();
                }
                // Any failure, including a decode error, returns null and leaves pic.Source
                // unchanged, because the assignment never runs.
                return null;
            }
            catch (Exception)
            {
                if (stream != null)
                {
                    stream.Close();
                }
                return null;
            }
        }
    }
}
