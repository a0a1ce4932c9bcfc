/*
 * Wraps Unity's WWW request behind the IWWW2 interface. The constructor validates the URL,
 * resolves the HTTP method and builds the request headers, and Execute then starts the transfer.
 * The caller polls IsDone, whose first completed read invokes the stored callback. The result
 * properties read the raw response, or, with useHeaderFix on and a body that parses, a JSON
 * envelope in RequestJson that carries its own status, headers and body.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using JsonFx.Json;
using UnityEngine;

public class WWWLegacy : IWWW2
{
    private WWW request;
    private Dictionary<string, string> headers;
    private byte[] payload;
    private Action<IWWW2> callback;

    private RequestJson requestJson;

    private bool useHeaderFix;

    private string customError;

    public WWWLegacy( string url, byte[] payload = null, Hashtable customHeaders = null, IWWW2_HttpMethod httpMethod = IWWW2_HttpMethod.AUTO, string contentType = null )
    {
        this.headers = new Dictionary<string, string>();
        this.Url = url;

        Uri uriResult;
        // Only absolute URLs are accepted; a relative or malformed one makes the constructor throw
        // FormatException.
        bool result = Uri.TryCreate(url, UriKind.Absolute, out uriResult);
        if (result == false)
            throw new FormatException("[WWWLegacy]Invalid URL format");

        // AUTO becomes GET, or POST when a payload is given; a non-null empty array still counts
        // as a payload.
        if (httpMethod == IWWW2_HttpMethod.AUTO)
        {
            httpMethod = IWWW2_HttpMethod.GET;
            if (payload != null)
                httpMethod = IWWW2_HttpMethod.POST;
        }
        else if ((httpMethod == IWWW2_HttpMethod.DELETE) || (httpMethod == IWWW2_HttpMethod.PUT) || (httpMethod == IWWW2_HttpMethod.UPDATE))
            headers.Add("X-HTTP-Method-Override", httpMethod.ToString());

        // WWW picks GET or POST only by whether a payload is passed, so DELETE, PUT and UPDATE
        // travel in the override header. HTTPMethod just records the enum name.
        this.payload = payload;
        this.HTTPMethod = httpMethod.ToString();

        // Headers are added with Dictionary.Add, so a custom header that repeats a key already
        // present, such as the method override, throws ArgumentException; so does a custom
        // Content-Type combined with a contentType argument.
        if (customHeaders != null)
            foreach (DictionaryEntry item in customHeaders)
                headers.Add(item.Key.ToString(), item.Value.ToString());

        if (!string.IsNullOrEmpty(contentType))
            headers.Add("Content-Type", contentType);

        // With useHeaderFix on, this header is sent and IsDone later parses the reply as a JSON
        // envelope.
        if (useHeaderFix)
            headers.Add("X-Unity-Response", "True");
    }

    public WWWLegacy( string url, byte[] payload, IWWW2_HttpMethod httpMethod, string contentType = null )
        : this(url, payload, null, httpMethod, contentType)
    {

    }

    /// <summary>
    /// Returns the live dictionary that Execute passes to WWW, so entries added before Execute are
    /// sent.
    /// </summary>
    public Dictionary<string, string> Headers
    {
        get
        {
            return this.headers;
        }
    }

    public string Text
    {
        get
        {
            if (this.request != null)
            {
                // An envelope's body takes precedence over the raw text; before Execute this
                // returns an empty string.
                if (requestJson != null)
                    return requestJson.Body;
                else if (this.request.text != null)
                    return this.request.text;
            }
            return string.Empty;
        }
    }

    public bool IsDone
    {
        get
        {
            if (this.request != null)
            {
                // The envelope is parsed on the first completed read. A parse failure sets
                // customError and leaves requestJson null, so each later read retries the parse.
                if (useHeaderFix && this.request.isDone && requestJson == null)
                {
                    if (this.request.error != null)
                        Debug.LogWarning("[WWWLegacy]error :" + this.request.error + " url:" + this.Url);
                    else
                    {
                        if (this.request.text != null)
                            Debug.Log("Done! url :" + this.Url + " text :" + this.request.text);

                        try
                        {
                            requestJson = new RequestJson(this.request.text);
                        }
                        catch
                        {
                            customError = "Cannot parse json";
                        }
                    }
                }

                // Reading IsDone is the only place where the stored callback is delivered.
                if (this.request.isDone)
                    markDoneAndRaiseCallBack();

                return this.request.isDone;
            }
            else
                return false;
        }
    }

    public string Error
    {
        get
        {
            if (this.request != null)
            {
                // A transport error from WWW hides any parse error; null means neither occurred.
                if (this.request.error != null)
                    return this.request.error;
            }

            if (customError != null)
                return customError;

            return null;
        }
    }

    public HttpStatusCode StatusCode
    {
        get
        {
            if (this.request != null && this.request.responseHeaders != null)
            {
                var status = string.Empty;

                // An envelope's status wins. Otherwise a status line such as HTTP/1.1 200 OK is
                // split on spaces, and its second token, 200, becomes HttpStatusCode.OK.
                if (requestJson != null)
                    return (HttpStatusCode)requestJson.Status;
                else if (this.request.responseHeaders.ContainsKey("STATUS"))
                    status = this.request.responseHeaders["STATUS"];
                else if (this.request.responseHeaders.ContainsKey("X-ANDROID-RESPONSE-SOURCE"))
                    status = this.request.responseHeaders["X-ANDROID-RESPONSE-SOURCE"];
                else
                    return HttpStatusCode.NotFound;

                var delimiterArray = status.Split(new Char[] { ' ' });

                try
                {
                    var result = (HttpStatusCode)int.Parse(delimiterArray[1]);

                    return result;
                }
                catch ( Exception e )
                {
                    // A line with fewer than two tokens or a non-numeric code ends here as
                    // BadRequest. A missing request or header set gives NotFound instead.
                    Debug.LogWarning(string.Format("[WWWLegacy]Code: '{0}'; Error: '{1}'", status, e.ToString()));

                    return HttpStatusCode.BadRequest;
                }
            }
            else
                return HttpStatusCode.NotFound;
        }
    }

    public int XErrorCode
    {
        get
        {
            if (this.request != null && this.request.responseHeaders != null)
            {
                try
                {
                    // Returns -1 when the header is absent or cannot be converted, as with abc; a
                    // value of 1042 gives 1042.
                    if (requestJson != null)
                    {
                        if (requestJson.Headers.ContainsKey("X-Error-Code"))
                            return Convert.ToInt32(requestJson.Headers["X-Error-Code"]);
                        else
                            return -1;
                    }
                    else if (this.request.responseHeaders.ContainsKey("X-Error-Code"))
                        return Convert.ToInt32(this.request.responseHeaders["X-Error-Code"]);
                    else
                        return -1;
                }
                catch (Exception e)
                {
                    DebugEx.Print(Channel.Errors, e.ToString());

                    return -1;
                }
            }
            else
                return -1;
        }
    }

    public string HTTPMethod { get; set; }

    public string Url { get; set; }

    /// <summary>
    /// Returns an empty string when the reply has no Content-Type header.
    /// </summary>
    public string ContentType
    {
        get
        {
            if (this.request != null)
            {
                string value;
                // When an envelope was parsed, its headers replace the response headers entirely,
                // even if the real response carried a Content-Type.
                if (requestJson != null)
                    return requestJson.Headers.TryGetValue("Content-Type", out value) ? value : string.Empty;
                else if (this.request.responseHeaders != null && this.request.responseHeaders.TryGetValue("Content-Type", out value))
                    return value;
                else
                    return string.Empty;
            }
            else
                return string.Empty;
        }
    }

    /// <summary>
    /// The callback is stored and invoked the first time IsDone is read after the request has
    /// finished. A failure to start is logged and leaves the request null, so IsDone stays false.
    /// </summary>
    public void Execute( Action<IWWW2> callback = null )
    {
        try
        {
            // The callback is stored before the request is built. Calling Execute again replaces
            // both the request and the callback.
            this.callback = callback;
            this.request = new WWW(this.Url, this.payload, this.headers);
        }
        catch ( Exception e )
        {
            Debug.LogWarning("[WWWLegacy]Unable to execute WWW request : " + e.ToString());
        }
    }

    private void markDoneAndRaiseCallBack()
    {
        // The field is cleared before the call, so a read of IsDone inside the callback does not
        // invoke it again.
        var cb = this.callback;
        this.callback = null;
        if (cb != null)
            cb(this);
    }

    private class RequestJson
    {
        /// <summary>
        /// Expects an object with status, headers and body keys, for example
        /// {"status":200,"headers":{"Content-Type":"text/plain"},"body":{"a":1}}. Body is the body
        /// value written back out as JSON text. A missing key or a mismatched type throws, which
        /// IsDone catches.
        /// </summary>
        public RequestJson( string json )
        {
            var reader = new JsonFx.Json.JsonReader(json);
            var output = reader.Deserialize<Dictionary<string, object>>();

            this.Status = (int)output["status"];

            var headers = (IDictionary<string, object>)output["headers"];
            this.Headers = new Dictionary<string, string>();

            // Each header value must be a string; a number or a nested object makes the cast
            // throw.
            foreach (var item in headers)
                this.Headers.Add(item.Key, (string)item.Value);

            var jsonString = new StringBuilder();

            var writer = new JsonFx.Json.JsonWriter(jsonString);

            writer.Write(output["body"]);

            this.Body = jsonString.ToString();
        }

        public int Status { get; private set; }

        public IDictionary<string, string> Headers { get; private set; }

        public string Body { get; private set; }
    }
}
