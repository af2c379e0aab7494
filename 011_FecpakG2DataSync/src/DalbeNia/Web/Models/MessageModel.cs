namespace DalbeNia.Web.Models
{
    /// <summary>
    /// A message the lab web API returns.
    /// </summary>
    public class MessageModel
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// A record the lab web API returns together with its message.
    /// </summary>
    public class MessageModel<T>
    {
        public T Data { get; set; }
        public MessageModel Message { get; set; }
    }
}
