using System.Net;

namespace Garlelio.Shared.Model
{
    /// <summary>
    /// Pairs a deserialized result with the status, exception and server message of the call.
    /// </summary>
    public class HttpResponse<TResponseObject>
    {
        /// <summary>
        /// Successfully retrieved result
        /// </summary>
        public TResponseObject ResponseObject { get; }

        /// <summary>
        /// Raw HTTP response data (status code, exception information, etc.)
        /// </summary>
        public HttpResponseData Data { get; }

        /// <summary>
        /// Checks if the current HTTP response is successful
        /// </summary>
        public bool IsSuccess => Data != null && Data.IsSuccess;

        /// <summary>
        /// Creates a new HTTP response, usually called by someone 
        /// who already has an object he can return and/or a status code or exception regarding the response
        /// </summary>
        /// <param name="responseObject">Result</param>
        /// <param name="statusCode">HTTP status code</param>
        /// <param name="exception">HTTP exception</param>
        /// <param name="serverRawMessage">Server message (raw, not deserialized)</param>
        public HttpResponse(TResponseObject responseObject, HttpStatusCode? statusCode = HttpStatusCode.OK, System.Exception exception = null, string serverRawMessage = "")
        {
            ResponseObject = responseObject;
            // The default status is OK, so leaving out the status code gives a successful
            // response.
            Data = new HttpResponseData(statusCode, exception, serverRawMessage);
        }

        /// <summary>
        /// Creates a new HTTP response, usually called by our http wrapper method or who already has a fully-functional response (including data and result)
        /// </summary>
        /// <param name="responseObject">Result</param>
        /// <param name="data">Http response data</param>
        public HttpResponse(TResponseObject responseObject, HttpResponseData data)
        {
            ResponseObject = responseObject;
            // Data may be null, and then IsSuccess is false.
            Data = data;
        }
    }
}
