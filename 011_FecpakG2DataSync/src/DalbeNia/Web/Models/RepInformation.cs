namespace DalbeNia.Web.Models
{
    /// <summary>
    /// A company representative as the lab web API sends it at sign-in.
    /// </summary>
    public class RepInformation
    {
        public virtual bool MustChangePassword { get; set; }
    }
}
