namespace Cyrotor.Services
{
    /// <summary>
    /// Outcome of RestService.GetJsonREST: the body when _result is true, otherwise the reason.
    /// </summary>
    public class RestResponse
    {
        public bool _result;
        public string _jsonText;
        public string _resultMessage;
    }
}
