/*
 * Holds one request's outcome: success flag, HTTP status and body text.
 */
using System.Net;

public class BackendResult{
    public bool Success { get; set; }
    public HttpStatusCode StatusCode { get; set;}
    public string Body { get; set; }
}
