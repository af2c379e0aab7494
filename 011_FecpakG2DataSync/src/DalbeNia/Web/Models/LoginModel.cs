namespace DalbeNia.Web.Models
{
    /// <summary>
    /// Credentials posted to the sign-in calls of api/accountapi.
    /// </summary>
    public class LoginModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }
    }
}
