namespace Intel.UMP.WebRuntimeEngine.Data
{
    /// <summary>
    /// The answer to an API call: its HTTP status, a message for the log, and the object sent as JSON on 200
    /// </summary>
    public class ApiResponse
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public object Response { get; set; }

        public void Populate(int statusCode, string message, object response = null)
        {
            StatusCode = statusCode;
            Message = message;
            Response = response;
        }
    }
}
