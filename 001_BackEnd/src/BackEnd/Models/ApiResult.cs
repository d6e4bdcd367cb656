namespace Backend.Models
{
    /// <summary>
    /// Reply of every JSON action: Code "0000" on success, an error code and Msg otherwise.
    /// </summary>
    public class ApiResult<T>
    {
        public string Code { get; set; }
        public string Msg { get; set; }
        public T Data { get; set; }
    }
}
