/*
 * Posts a string as UTF-8 text/xml without blocking the caller and reports the result through one
 * event. BeginPost builds the request and starts getting the request stream.
 * GetRequestStreamCallback writes the body and starts getting the response. GetResponseCallBack
 * disposes the response and reports success. RequestAsyncState carries the request and body bytes
 * between these steps. Caught failures raise PostDataComplete with false and the exception
 * message, and may do so on a callback thread rather than the caller's.
 */
namespace Castor.Telemetry
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;

    public class RequestAsyncState
    {
        public HttpWebRequest Request { get; set; }

        public byte[] PostData { get; set; }

        public string IdArrayString { get; set; }
    }

    public class HttpPostHelper
    {
        #region Delegates

        /// <summary>
        /// isSuccess is true only after a response arrived; errorMsg is then empty.
        /// </summary>
        public delegate void PostDataCompleteDelegate(bool isSuccess, string errorMsg);
                                     
        #endregion

        #region Events

        public event PostDataCompleteDelegate PostDataComplete;
        #endregion

        #region Methods and Functions

        public void BeginPost(string url, string data)
        {
            try
            {
                var request = WebRequest.Create(url) as HttpWebRequest;
                if (null == request)
                {
                    throw new WebException("Failt to create HttpWebRequest: " + url);
                }

                request.UseDefaultCredentials = true;
                var encoding = new UTF8Encoding();
                var bytes = encoding.GetBytes(data);
                // Length is in bytes, not characters: "é" is one char but two UTF-8 bytes, and the
                // body written later must match this.
                request.ContentLength = bytes.Length;
                request.Proxy = WebRequest.GetSystemWebProxy();
                request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                request.Method = "POST";
                request.ContentType = "text/xml; charset=UTF-8";

                RequestAsyncState arg = new RequestAsyncState
                                            {
                                                Request = request,
                                                PostData = bytes
                                            };

                // Work continues in GetRequestStreamCallback, which needs arg to reach the request
                // and the bytes.
                request.BeginGetRequestStream(GetRequestStreamCallback, arg);
            }
            catch (WebException ex)
            {
                if (null != PostDataComplete)
                {
                    PostDataComplete(false, ex.Message);
                }
            }
        }

        private void GetRequestStreamCallback(IAsyncResult asyncResult)
        {
            var callbackData = asyncResult.AsyncState as RequestAsyncState;
            if (callbackData != null)
            {
                try
                {
                    HttpWebRequest httpRequest = callbackData.Request;
                    // Disposing the stream ends the body; it must be closed before
                    // BeginGetResponse is called.
                    using (Stream stream = httpRequest.EndGetRequestStream(asyncResult))
                    {
                        stream.Write(callbackData.PostData, 0, callbackData.PostData.Length);
                    }

                    httpRequest.BeginGetResponse(GetResponseCallBack, callbackData);
                }
                catch (Exception ex) when (ex is WebException || ex is IOException)
                {
                    // Write or network errors end the post here, so the response step never runs.
                    if (null != PostDataComplete)
                    {
                        PostDataComplete(false, ex.Message);
                    }
                }
            }
        }

        private void GetResponseCallBack(IAsyncResult asyncResult)
        {
            var callbackData = asyncResult.AsyncState as RequestAsyncState;
            if (callbackData != null)
            {
                HttpWebRequest httpRequest = callbackData.Request;
                try
                {
                    // HttpWebRequest raises error statuses such as 404 or 500 as WebException, so
                    // only a non-error answer reaches the success event.
                    using (var httpResponse = (HttpWebResponse)httpRequest.EndGetResponse(asyncResult))
                    {
                        // The response body is never read; only the status matters.
                        using (httpResponse.GetResponseStream())
                        {
                            if (null != PostDataComplete)
                            {
                                PostDataComplete(true, string.Empty);
                            }
                        }
                    }
                }
                catch (WebException ex)
                {
                    if (null != PostDataComplete)
                    {
                        PostDataComplete(false, ex.Message);
                    }
                }
            }
        }
        #endregion
    }
}
