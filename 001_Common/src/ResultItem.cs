using System.Net;

/// <summary>
/// This is the ResultItem class
/// </summary>
public class ResultItem<T>
{
    /// <summary>
    /// This property is used to get or set the IsOk
    /// </summary>
    public bool IsOk { get; set; }
    /// <summary>
    /// This property is used to get or set the Data
    /// </summary>
    public T Data { get; set; } = default(T);
    /// <summary>
    /// This property is used to get or set the DataObject
    /// </summary>
    public object DataObject { get; set; }
    /// <summary>
    /// This property is used to get or set the TotalRowCount
    /// </summary>
    public long TotalRowCount { get; set; }
    /// <summary>
    /// This property is used to get or set the Message
    /// </summary>
    public string Message { get; set; }
    /// <summary>
    /// This property is used to get or set the ProcessCode
    /// </summary>
    public string ProcessCode { get; set; }
    /// <summary>
    /// This property is used to get or set the StatusCode
    /// </summary>
    public HttpStatusCode StatusCode { get; set; }

    /// <summary>
    /// Constructor of ResultItem class
    /// </summary>
    /// <param name="isOk"></param>
    /// <param name="data"></param>
    /// <param name="message"></param>
    /// <param name="httpStatusCode"></param>
    /// <param name="processCode"></param>
    public ResultItem(bool isOk = true,
        T data = default,
        string message = "",
        HttpStatusCode httpStatusCode = HttpStatusCode.OK,
        string processCode = "")
    {
        // With no arguments the result is success, empty message, HTTP 200 and an empty process
        // code.
        IsOk = isOk;
        Data = data;
        Message = message;
        StatusCode = httpStatusCode;
        ProcessCode = processCode;
    }
}
