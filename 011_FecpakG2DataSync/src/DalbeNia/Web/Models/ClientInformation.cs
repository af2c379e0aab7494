namespace DalbeNia.Web.Models
{
    /// <summary>
    /// A client as the lab web API sends it; the local client login record builds on it.
    /// </summary>
    public class ClientInformation
    {
        public virtual int ClientID { get; set; }
        public virtual int? AgentId { get; set; }
        public virtual string ClientName { get; set; }
        public virtual string ClientAddress { get; set; }
        public virtual string ClientPhone { get; set; }
        public virtual string ClientEmail { get; set; }
        public virtual string PropertyName { get; set; }
        public virtual bool IsActive { get; set; }
        public virtual bool MustChangePassword { get; set; }
        public virtual bool UseTestICDParameters { get; set; }
    }
}
