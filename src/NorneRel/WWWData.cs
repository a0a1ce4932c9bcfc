/*
 * Wraps one Unity WWW request behind IWWW2. The constructor builds the headers and picks the HTTP
 * method. Execute starts the transfer, and the caller then polls IsDone. On the first poll after
 * completion, IsDone parses the reply as a JSON envelope with status, headers and body when
 * useHeaderFix is set, then invokes the stored callback once. Text, StatusCode and ContentType
 * read from that parsed envelope when it exists, and from the raw WWW otherwise. Error reports a
 * transport error before a parse error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;
using JsonFx.Json;

namespace NorneRel
{
    public class WWWData : IWWW2
    {
        // A reference to the current request.
        private WWW request = null;

        // Headers sent with the request
        private Dictionary<string, string> headers = null;

        private byte[] payload = null;

        private Action<IWWW2> callback = null;

        private RequestJson requestJson = null;
        /// <summary>
        /// Never changed here, so it is always true. It adds the X-Unity-Response request header
        /// and makes IsDone parse the reply as an envelope.
        /// </summary>
        private bool useHeaderFix = true;
        /// <summary>
        /// Set only when envelope parsing fails, and only reported by Error when the WWW itself has
        /// no error.
        /// </summary>
        private string customError = null;

        public WWWData(string url, byte[] payload = null, Hashtable customHeaders = null, IWWW2_HttpMethod httpMethod = IWWW2_HttpMethod.AUTO, string contentType = null)
        {
            headers = new Dictionary<string, string> { };

            Url = url;

            Uri uri;
            // Relative or malformed URLs throw here, before any header is built.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) == false)
            {
                throw new System.FormatException("[WWWData]Invalid URL format: " + url);
            }

            // AUTO becomes GET with a null payload and POST with any payload, including an empty
            // array.
            if (httpMethod == IWWW2_HttpMethod.AUTO)
            {
                // Auto-determine what type of request were doing.
                httpMethod = IWWW2_HttpMethod.GET;

                if (payload != null)
                {
                    httpMethod = IWWW2_HttpMethod.POST;
                }

            }
            else if (httpMethod == IWWW2_HttpMethod.DELETE || httpMethod == IWWW2_HttpMethod.PUT || httpMethod == IWWW2_HttpMethod.UPDATE)
            {
                // The unity WWW class doesnt support sending these methods directly, so the method is passed in an override header.
                headers.Add("X-HTTP-Method-Override", httpMethod.ToString());
            }




            this.payload = payload;

            HTTPMethod = httpMethod.ToString();

            if (customHeaders != null)
            {
                foreach (DictionaryEntry entry in customHeaders)
                {
                    // Dictionary.Add throws on a duplicate key. For example, a custom
                    // "Content-Type" header combined with the contentType argument, or a custom
                    // X-Unity-Response header, makes the constructor throw.
                    headers.Add(entry.Key.ToString(), entry.Value.ToString());
                }
            }

            if (!System.String.IsNullOrEmpty(contentType))
            {
                headers.Add("Content-Type", contentType);
            }

            if (useHeaderFix) { headers.Add("X-Unity-Response", "True"); }
        }
        public WWWData(string url, byte[] payload, IWWW2_HttpMethod httpMethod, string contentType = null)
            : this(url, payload, null, httpMethod, contentType)
        { }


        /// <summary>
        /// Request headers
        /// </summary>
        public Dictionary<string, string> Headers { get { return headers; } }

        /// <summary>
        /// Text response, or an empty string
        /// </summary>
        public string Text
        {
            get
            {
                if (request != null)
                {
                    // With an envelope, the text is its body written back out as JSON, even when
                    // the WWW also reports an error.
                    if (requestJson != null)
                    {
                        return requestJson.Body;
                    }
                    else if (request.error == null && request.text != null)
                    {
                        return request.text;
                    }
                }
                return string.Empty;

            }
        }

        public bool IsDone
        {
            get
            {
                if (request != null)
                {
                    // Parses at most once. A requestJson that is still null on a later poll means
                    // that either the WWW failed or parsing failed and customError was set.
                    if (useHeaderFix && request.isDone && requestJson == null)
                    {

                        if (request.error != null)
                        {
                            UnityEngine.Debug.LogWarning("[WWWData]error :" + request.error + " url:" + Url);

                        }
                        else
                        {
                            try
                            {
                                requestJson = new RequestJson(request.text);

                            }catch
                            {
                                customError = "Cannot parse json";
                            }


                        }

                    }
                    // Runs on every completed poll, but markDoneAndRaiseCallBack clears the
                    // callback, so the callback fires only on the first.
                    if (request.isDone)
                    {
                        markDoneAndRaiseCallBack();
                    }
                    return request.isDone;
                }
                else
                {
                    return false;
                }
            }
        }

        public string Error
        {
            get
            {
                // A transport error takes precedence over a parse error. Null means neither
                // occurred.
                if (request != null && request.error != null)
                {
                    return request.error;
                }
                else if (customError != null)
                {
                    return customError;
                }
                return null;
            }
        }

        /// <summary>
        /// The HTTP Status code returned, retrieved from headers,
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get
            {
                // Returns NotFound if no request has been executed or there are no response
                // headers, even when an envelope exists.
                if (request != null && request.responseHeaders != null)
                {
                    var status = string.Empty;
                    // An envelope status wins over any header, cast straight to the enum.
                    if (requestJson != null)
                    {
                        return (HttpStatusCode)requestJson.Status;
                    }
                    else if (request.responseHeaders.ContainsKey("STATUS"))
                    {
                        status = request.responseHeaders["STATUS"];
                    }
                    else if (request.responseHeaders.ContainsKey("X-ANDROID-RESPONSE-SOURCE"))
                    {
                        status = request.responseHeaders["X-ANDROID-RESPONSE-SOURCE"];
                    }
                    else
                    {
                        var coce = HttpStatusCode.NotFound;


                        return coce;
                    }

                    try
                    {
                        if (!string.IsNullOrEmpty(status))
                        {
                            // A status line such as "HTTP/1.1 201 Created" splits on spaces into
                            // "201", which becomes 201. A line with no second token, or a
                            // non-numeric one, falls through to NotFound.
                            var splitA = status.Split(new char[] { ' ' });
                            int val;
                            if (splitA.Length > 1 && int.TryParse(splitA[1], out val))
                            {
                                return (HttpStatusCode)val;
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    if (!string.IsNullOrEmpty(request.error))
                    {
                        Debug.LogError("[WWWData]Unable to get status code: " + request.error);
                    }

                }
                return HttpStatusCode.NotFound;
            }
        }


        /// <summary>
        /// The true flag makes any compiled use of this property an error, and a call by reflection
        /// still throws.
        /// </summary>
        [System.Obsolete("X-Error-Code no longer supported", true)]
        public int XErrorCode { get { throw new System.NotSupportedException("X-Error-Code no longer supported in Services"); } }

        public string HTTPMethod { get; set; }

        public string Url { get; set; }

        public string ContentType
        {
            get
            {
                if (request != null)
                {
                    string value;
                    if (requestJson != null)
                    {
                        // Looks up the exact key "Content-Type" in the envelope headers. Other
                        // casing gives an empty string.
                        return requestJson.Headers.TryGetValue("Content-Type", out value) ? value : string.Empty;
                    }
                    else
                    {
                        // A reply without a Content-Type header gives an empty string.
                        return request.responseHeaders.TryGetValue("Content-Type", out value) ? value : string.Empty;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Start the request
        /// </summary>
        /// <param name="callback"></param>
        public void Execute(Action<IWWW2> callback = null)
        {

            try
            {
                // The WWW starts at once; the callback is stored and invoked the first time IsDone
                // is read after the request has finished.
                this.callback = callback;
                // The WWW starts as soon as it is constructed. If construction throws, the
                // exception is only logged, request keeps its old value, and with no earlier
                // request IsDone stays false, so the callback never fires.
                request = new WWW(Url, payload, headers);

            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("[WWWData]Unable to execute WWW request : " + ex);

            }
        }

        /// <summary>
        /// Parses the reply envelope. A missing "status", "headers" or "body" key, or a value of
        /// the wrong type, throws, and IsDone turns that into customError.
        /// </summary>
        private class RequestJson
        {
            public RequestJson(string json)
            {
                var reader = new JsonReader(json);

                Dictionary<string, object> jo = reader.Deserialize<Dictionary<string, object>>();

                // The unbox needs the reader to produce a boxed int. Any other numeric type
                // throws.
                Status = (int)jo["status"];

                var innerHeader = (IDictionary<string, object>)jo["headers"];

                Headers = new Dictionary<string, string>();

                foreach (var item in innerHeader)
                {
                    // Every header value must be a string, or the cast throws and the whole
                    // envelope is rejected.
                    Headers.Add(item.Key, (string)item.Value);
                }

                var body = new StringBuilder();

                var writer = new JsonWriter(body);


                // The body is re-encoded rather than copied, so an object body becomes JSON text
                // and a string body comes back quoted.
                writer.Write(jo["body"]);

                Body = body.ToString();
            }

            public int Status { get; private set; }

            public IDictionary<string, string> Headers { get; private set; }

            public string Body { get; private set; }
        }

        private void markDoneAndRaiseCallBack()
        {
            // Clearing the callback before invoking it keeps the callback from running twice, even
            // if it reads IsDone again itself.
            var cb = callback;
            callback = null;
            if (cb != null)
            {
                cb(this);
            }
        }
    }
}
