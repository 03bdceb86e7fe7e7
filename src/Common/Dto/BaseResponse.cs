/*
 * Base for API responses whose error state also sets the HTTP reply. Assigning a non-empty
 * ErrorCode sets the current response status to 208 and writes one console line with the request
 * path, query, body, user name and code. Reading ErrorCode puts 208 back if the status has
 * changed, and IsError and GetErrorMessage both read it. BaseResponse<T> has the same error fields
 * plus a Data payload, with no status or logging side effects.
 */
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace Common.Dto
{
    public class BaseResponse
    {
        private string errorCode;

        /// <summary>
        /// A new HttpContextAccessor still finds the current request through its async-local
        /// context. It is null outside a request, and then the status and logging steps are
        /// skipped.
        /// </summary>
        private HttpContext httpContext => new HttpContextAccessor().HttpContext;

        public string ErrorCode
        {
            get
            {
                // Any read, including one through IsError, sets the status back to 208 while an
                // error code is stored.
                if (!string.IsNullOrEmpty(errorCode) && httpContext != null &&
                    httpContext.Response.StatusCode != 208) httpContext.Response.StatusCode = 208;

                return errorCode;
            }
            set
            {
                errorCode = value;
                if (!string.IsNullOrEmpty(value) && httpContext != null)
                {
                    httpContext.Response.StatusCode = 208;
                    var path = httpContext.Request.Path;
                    var queryParams = string.IsNullOrEmpty(httpContext.Request.QueryString.ToString())
                        ? string.Empty
                        : $" [QueryParams: {httpContext.Request.QueryString}]";
                    var postParams = string.Empty;
                    // The body is read only when a positive length is declared; a null
                    // ContentLength skips it.
                    if (httpContext.Request.ContentLength > 0)
                    {
                        var body = Task.Run(async () =>
                        {
                            return await GetRequestBodyAsStringAsync(httpContext.Request);
                        }).ConfigureAwait(false).GetAwaiter().GetResult();;
                        // Newlines are replaced so the body stays on the single log line.
                        postParams = $" [PostParams: {body?.Replace('\n', ' ')}]";
                    }

                    Console.WriteLine(
                        $"[ECODE] [BaseResponseLog] [{path}] [AccountId: {httpContext.User?.Identity?.Name}]{queryParams}{postParams} {value}");
                }
            }
        }

        public string[] MessageParameters { get; set; }

        public bool IsError()
        {
            return !string.IsNullOrEmpty(ErrorCode);
        }

        public string GetErrorMessage()
        {
            // Example: code E1 with parameters a and b gives "E1, a, b". Null parameters give "E1,
            // ", and an empty array makes Aggregate throw InvalidOperationException.
            return ErrorCode + ", " + MessageParameters?.Aggregate((x, y) => x + ", " + y);
        }

        private async Task<string> GetRequestBodyAsStringAsync(HttpRequest request)
        {
            try
            {
                request.Body.Position = 0;
                if (!httpContext.Request.Body.CanSeek) httpContext.Request.EnableBuffering();
                // A length above int.MaxValue makes Convert.ToInt32 throw, and the catch then
                // returns null.
                var buffer = new byte[Convert.ToInt32(request.ContentLength)];
                await request.Body.ReadAsync(buffer, 0, buffer.Length);
                return System.Text.Encoding.UTF8.GetString(buffer);
            }
            catch
            {
                return null;
            }
        }
    }

    public sealed class BaseResponse<T>
    {
        public string ErrorCode { get; set; }
        public string[] MessageParameters { get; set; }
        public T Data { get; set; }

        public bool IsError()
        {
            return !string.IsNullOrEmpty(ErrorCode);
        }

        public string GetErrorMessage()
        {
            return ErrorCode + ", " + MessageParameters?.Aggregate((x, y) => x + ", " + y);
        }
    }
}
