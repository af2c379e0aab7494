namespace DalbeNia.Web.Models
{
    /// <summary>
    /// A trainee as the lab web API sends it; the local trainee login record builds on it.
    /// </summary>
    public class TraineeInformation
    {
        public virtual bool MustChangePassword { get; set; }
    }
}
