// Stand-in for the maker's framework: the response envelopes of the API.
using System.Net;

namespace GALREVAN.Framework.ApiUtils.Responses;

public class Response
{
    public HttpStatusCode Code { get; set; } = HttpStatusCode.OK;
    public string? Message { get; set; }

    public Response() { }

    public Response(HttpStatusCode code, string? message)
    {
        Code = code;
        Message = message;
    }
}

public class ResponseError : Response
{
    public ResponseError(HttpStatusCode code, string? message) : base(code, message) { }
}

public class ResponseObject<T> : Response
{
    public T? Data { get; set; }

    public ResponseObject(T? data, string? message = null) : base(HttpStatusCode.OK, message)
    {
        Data = data;
    }
}

public class ResponseList<T> : Response
{
    public List<T> Data { get; set; }

    public ResponseList(List<T> data, string? message = null) : base(HttpStatusCode.OK, message)
    {
        Data = data;
    }
}

public class ResponsePagination<T> : Response
{
    public List<T> Data { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }

    public ResponsePagination(List<T> data, int pageNumber, int pageSize, int totalCount)
    {
        Data = data;
        PageNumber = pageNumber;
        PageSize = pageSize;
        TotalCount = totalCount;
    }
}
