/*
 * Captures the result of one HTTP call: its status code, any exception, the parsed server message
 * and the UTC time it was built. The static factory reads a response body and turns it into this
 * shape, falling back to exception-only data when reading fails.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Garlelio.Shared.Model
{
    public class HttpResponseData
    {
        public HttpResponseData(HttpStatusCode? statusCode, System.Exception exception = null, string serverRawMessage = "")
        {
            StatusCode = statusCode;
            Exception = exception;
            // The raw text is parsed here and is not kept. A blank message leaves ServerMessage
            // null.
            this.ServerMessage = DeserializeServerMessage(serverRawMessage);
            ReceivedAtUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Http Status code
        /// </summary>
        public HttpStatusCode? StatusCode { get; }

        /// <summary>
        /// Exception which may have occurred during the http request
        /// </summary>
        public System.Exception Exception { get; private set; }

        /// <summary>
        /// Returned server message (possibly null)
        /// </summary>
        public ServerMessage ServerMessage { get; private set; }

        /// <summary>
        /// Set once at construction, so it records when the object was built, not when the server
        /// replied.
        /// </summary>
        public DateTime ReceivedAtUtc { get; }

        public bool IsSuccess
        {
            get
            {
                // Only codes 200 to 299 inclusive count as success. For example, 204 is true,
                // while 301 or a null status is false.
                if(StatusCode.HasValue)
                    if((int) StatusCode >= 200 && (int) StatusCode <= 299)
                        return true;

                return false;
            }
        }

        /// <summary>
        /// Creates HttpResponseData object from a given HttpResponseMessage and Exception
        /// </summary>
        /// <param name="message">HttpResponse message</param>
        /// <param name="exception">Exception that occurred</param>
        /// <returns>New instance of HttpResponseData</returns>
        public static async Task<HttpResponseData> CreateResponseDataFromHttpResponseMessageAsync(HttpResponseMessage message, System.Exception exception)
        {
            if(message == null)
                return exception == null ? null : new HttpResponseData(null, exception);

            try
            {
                var status            = message.StatusCode;
                var ex                = exception;
                var serverRawResponse = await GetServerMessageAsync(message);

                return new HttpResponseData(status, ex, serverRawResponse);
            }
            catch
            {
                // Any failure here drops the status code. Only the exception survives, or the
                // result is null if there was no exception.
                return exception == null ? null : new HttpResponseData(null, exception);
            }
        }

        /// <summary>
        /// Text that is not valid JSON is kept as the message with code -1, so the caller still
        /// sees what the server sent.
        /// </summary>
        internal static ServerMessage DeserializeServerMessage(string serverRawMessage)
        {
            if(string.IsNullOrWhiteSpace(serverRawMessage))
                return null;

            try
            {
                return JsonSerializer.Deserialize<ServerMessage>(serverRawMessage);
            }
            catch
            {
                return new ServerMessage()
                {
                    message = serverRawMessage,
                    code    = -1
                };
            }
        }

        /// <summary>
        /// Returns an empty string when there is no message or the read fails. An empty string then
        /// produces a null ServerMessage.
        /// </summary>
        private static async Task<string> GetServerMessageAsync(HttpResponseMessage httpResponseMessage)
        {
            if(httpResponseMessage == null)
                return string.Empty;

            try
            {
                return await httpResponseMessage.Content.ReadAsStringAsync();
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
