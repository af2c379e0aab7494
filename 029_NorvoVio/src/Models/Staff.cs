/*
 * Holds one staff member's identity, agent and a long set of boolean permission flags, plus a
 * collection type for binding lists of staff. Most flags are plain settable properties.
 * LookupMaintenancePerm is the only computed member: it derives a single "may maintain any lookup"
 * answer from the individual maintenance flags, so screens can check one property. StaffCollection
 * supplies a bulk CopyFrom that replaces its contents and raises one Reset notification. A new
 * maintenance flag only counts toward LookupMaintenancePerm if it is added to that expression by
 * hand.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ValvaRex.Validation;
using System.Collections.ObjectModel;

namespace NorvoVio.Models
{
    public class Staff : BaseValidate
    {
        public int StaffID { get; set; }
        public string StaffName { get; set; }
        public string StaffEmail { get; set; }
        public string StaffUsername { get; set; }
        public bool MustChangePassword { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// These first six permission flags are independent settings and are not folded into
        /// LookupMaintenancePerm.
        /// </summary>
        public bool MarkupPerm { get; set; }
        public bool ClientMaintenancePerm { get; set; }
        public bool TestSubmissionPerm { get; set; }
        public bool ClientReportingPerm { get; set; }
        public bool StaffReportingPerm { get; set; }
        public bool MarkupControllerPerm { get; set; }
        /// <summary>
        /// Getter-only, so it cannot be assigned and is recomputed on every read. It ORs 34 flags:
        /// every property from AnimalTypeMaintenancePerm through
        /// DefaultDecisionSupportMaintenancePerm except UsingTestingParameters.
        /// StaffMaintenacePerm, ResultsandRecommendationPerm and the flags above are not part of
        /// it. Example: a staff member with only LabelMaintenancePerm true reads true, and one with
        /// only StaffMaintenacePerm true reads false.
        /// </summary>
        public bool LookupMaintenancePerm
        {
            get
            {
                return AnimalTypeMaintenancePerm || StockClassMaintenancePerm ||
                    BreedMaintenancePerm || MobMaintenancePerm || IndividualMaintenancePerm || DrenchMaintenancePerm ||
                    DrenchSmartDrenchMaintenancePerm || CompanyProductMaintenancePerm || ProductMaintenancePerm || ParticleTypeMaintenancePerm ||
                    AnimalTypeProductMaintenancePerm || AnimalTypeParticleTypeMaintenancePerm || SampleTypeMaintenancePerm
                    || SampleTypeRateMaintenancePerm || SampleTypeDiscountMaintenancePerm || AnimalTypeSampleTypeMaintenancePerm
                    || CompanyMaintenancePerm || RepMaintenancePerm || CompanyServiceTypeMaintenancePerm || ServiceTypeMaintenancePerm
                    || ServiceTypeAnimalTypeMaintenancePerm || AgentMaintenancePerm || ICDParametersMaintenancePerm || LabelMaintenancePerm || ICDRecordMaintenancePerm
                    || DisclaimerMaintenancePerm || ParticleTypeGroupMaintenancePerm || GenericPointsToConsiderMaintenancePerm || MaintainCountryPerm || SubscriptionMaintenancePerm
                    || StockConditionMaintenancePerm || MobEventTypeMaintenancePerm || StaffDelegateMaintenancePerm || DefaultDecisionSupportMaintenancePerm;
            }
        }
        /// <summary>
        /// Not counted by LookupMaintenancePerm, so staff maintenance is granted separately from
        /// lookup maintenance.
        /// </summary>
        public bool StaffMaintenacePerm { get; set; }
        public bool ResultsandRecommendationPerm { get; set; }
        public bool AnimalTypeMaintenancePerm { get; set; }
        public bool StockClassMaintenancePerm { get; set; }
        public bool BreedMaintenancePerm { get; set; }
        public bool MobMaintenancePerm { get; set; }
        public bool IndividualMaintenancePerm { get; set; }
        public bool DrenchMaintenancePerm { get; set; }
        public bool DrenchSmartDrenchMaintenancePerm { get; set; }
        public bool CompanyProductMaintenancePerm { get; set; }
        public bool ProductMaintenancePerm { get; set; }
        public bool ParticleTypeMaintenancePerm { get; set; }
        public bool AnimalTypeProductMaintenancePerm { get; set; }
        public bool AnimalTypeParticleTypeMaintenancePerm { get; set; }
        public bool SampleTypeMaintenancePerm { get; set; }
        public bool SampleTypeRateMaintenancePerm { get; set; }
        public bool SampleTypeDiscountMaintenancePerm { get; set; }
        public bool AnimalTypeSampleTypeMaintenancePerm { get; set; }
        public bool CompanyMaintenancePerm { get; set; }
        public bool RepMaintenancePerm { get; set; }
        public bool CompanyServiceTypeMaintenancePerm { get; set; }
        public bool ServiceTypeMaintenancePerm { get; set; }
        public bool ServiceTypeAnimalTypeMaintenancePerm { get; set; }
        public bool AgentMaintenancePerm { get; set; }
        public bool ICDParametersMaintenancePerm { get; set; }
        public bool ICDRecordMaintenancePerm { get; set; }
        public bool LabelMaintenancePerm { get; set; }
        /// <summary>
        /// Sits among the maintenance flags but is left out of LookupMaintenancePerm.
        /// </summary>
        public bool UsingTestingParameters { get; set; }
        public bool DisclaimerMaintenancePerm { get; set; }
        public bool ParticleTypeGroupMaintenancePerm { get; set; }
        public bool GenericPointsToConsiderMaintenancePerm { get; set; }
        public bool MaintainCountryPerm { get; set; }
        public bool SubscriptionMaintenancePerm { get; set; }
        public bool StockConditionMaintenancePerm { get; set; }
        public bool MobEventTypeMaintenancePerm { get; set; }
        public bool StaffDelegateMaintenancePerm { get; set; }
        public bool DefaultDecisionSupportMaintenancePerm { get; set; }
        public bool IsTutor { get; set; }
        public bool Active { get; set; }
        public bool ClientManager { get; set; }
        public bool CanManageMessages { get; set; }
        public bool IsAdmin { get; set; }
        public bool CanDoValidationMarkup { get; set; }
        public int AgentID { get; set; }
        public bool SampleAuditPerm { get; set; }
    }
    public class StaffCollection : ObservableCollection<Staff>
    {
        /// <summary>
        /// Clears and refills Items directly and then raises one Reset, so bound views refresh
        /// once; a null argument throws after the clear.
        /// </summary>
        public void CopyFrom(IEnumerable<Staff> Staffs)
        {
            this.Items.Clear();
            foreach (var p in Staffs)
            {
                Items.Add(p);
            }
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }

}
