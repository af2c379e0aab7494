namespace DalbeNia.Web.Models
{
    /// <summary>
    /// A lab staff member as the lab web API sends it, with the permissions the lab windows check.
    /// </summary>
    public class StaffInformation
    {
        public virtual int StaffId { get; set; }
        public virtual int? AgentId { get; set; }
        public virtual bool IsAdmin { get; set; }
        public virtual bool MustChangePassword { get; set; }
        public virtual bool MarkupPerm { get; set; }
        public virtual bool MarkupControllerPerm { get; set; }
        public virtual bool CanDoValidationMarkup { get; set; }
        public virtual bool ClientMaintenancePerm { get; set; }
        public virtual bool StaffMaintenacePerm { get; set; }
        public virtual bool TestSubmissionPerm { get; set; }
        public virtual bool LookupMaintenancePerm { get; set; }
        public virtual bool ClientReportingPerm { get; set; }
        public virtual bool StaffReportingPerm { get; set; }
        public virtual bool ResultsandRecommendationPerm { get; set; }
        public virtual string AgentName { get; set; }
    }
}
