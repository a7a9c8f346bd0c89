/*
 * An exception that carries a failed HTTP response's data. The message includes the status code,
 * which is left blank when responseData is null.
 */
using Garlelio.Shared.Model;
using System;

namespace Garlelio.Shared.Exceptions;

public class HttpWrapperException : Exception
{
    public HttpWrapperException(HttpResponseData responseData)
        : base($"HTTP request failed with status code {responseData?.StatusCode}")
    {
        ResponseData = responseData;
    }

    public HttpResponseData ResponseData { get; }
}
