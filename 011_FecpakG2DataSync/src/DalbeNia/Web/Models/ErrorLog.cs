namespace DalbeNia.Web.Models
{
    /// <summary>
    /// An error report posted to api/ErrorLog/Log; the local upload queue builds on it.
    /// </summary>
    public class ErrorLog
    {
    }
}
