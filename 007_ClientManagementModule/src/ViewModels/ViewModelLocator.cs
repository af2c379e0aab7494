/*
 * Supplies the view models that views bind to, and registers service factories by interface with
 * the base locator. Each view model property builds a new instance on every read. It passes mock
 * services when ObvoTia.Helpers.DesignMode.InDesignMode is true and ClientService implementations
 * otherwise. In design mode several view models are also filled with sample data, keyed by
 * ClientId or by the fixed id 1, so the designer has something to show. At run time most are
 * returned unloaded for the caller to fill. RegisterServices applies the same mock-or-real choice
 * per interface.
 */
using ClientManagementModule.ClientService.Clients;
using ClientManagementModule.ClientService.Companies;
using ClientManagementModule.ClientService.Contacts;
using ClientManagementModule.ClientService.Resources;
using ClientManagementModule.ClientService.Subscriptions;
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Interfaces.Companies;
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Interfaces.Resources;
using ClientManagementModule.Interfaces.Staff;
using ClientManagementModule.Interfaces.Subscriptions;
using ClientManagementModule.Shared.Models.Clients;
using ClientManagementModule.MockClientService.Clients;
using ClientManagementModule.MockClientService.Contacts;
using ClientManagementModule.MockClientService.Staff;
using ClientManagementModule.MockClientService.Subscriptions;
using ClientManagementModule.ViewModels.ItemViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using ClientManagementModule.MockClientService.Companies;
using ClientManagementModule.MockClientService.Resources;

namespace ClientManagementModule.ViewModels
{
    /// <summary>
    /// RegisterService and the RegisterServices override point come from
    /// RalreTra.ViewModels.ViewModelLocatorBase.
    /// </summary>
    public class ViewModelLocator : RalreTra.ViewModels.ViewModelLocatorBase
    {
        /// <summary>
        /// Defaults to 1. It is read by the design-time loads of PropertyViewModel and
        /// ClientViewModel, and by HostedPropertySelectionViewModel in both modes, so set it before
        /// reading those properties.
        /// </summary>
        private int _ClientId = 1;
        public int ClientId
        {
            get { return _ClientId; }
            set { _ClientId = value; }
        }

        public SubscriptionTypeViewModel SubscriptionTypeViewModel
        {
            get
            {
                // No instance is cached, so two bindings to this property each get their own view
                // model and service.
                SubscriptionTypeViewModel result = null;
                if (ObvoTia.Helpers.DesignMode.InDesignMode)
                {
                    result = new SubscriptionTypeViewModel(new ClientManagementModule.MockClientService.Subscriptions.SubscriptionTypeService());
                }
                else
                {
                    result = new SubscriptionTypeViewModel(new ClientManagementModule.ClientService.Subscriptions.SubscriptionTypeService());
                }
                return result;
            }
        }

        public SubscriptionTypeParameterViewModel SubscriptionTypeParameterViewModel
        {
            get
            {
                SubscriptionTypeParameterViewModel result = null;
                if (ObvoTia.Helpers.DesignMode.InDesignMode)
                {
                    result = new SubscriptionTypeParameterViewModel(new ClientManagementModule.MockClientService.Subscriptions.SubscriptionTypeParameterService());
                    // Only the designer preloads parameters, here for id 1; at run time the caller
                    // is left to load them.
                    result.LoadParameters(1);
                }
                else
                {
                    result = new SubscriptionTypeParameterViewModel(new ClientManagementModule.ClientService.Subscriptions.SubscriptionTypeParameterService());
                }
                return result;
            }
        }
        public ClientTypeViewModel ClientTypeViewModel
        {
            get
            {
                ClientTypeViewModel result = null;
                if (ObvoTia.Helpers.DesignMode.InDesignMode)
                {
                    result = new ClientTypeViewModel();
                }
                else
                {
                    result = new ClientTypeViewModel();
                }
                return result;
            }
        }
        /// <summary>
        /// Adds sample nodes to the client's tree. It creates two companies, then a sample type
        /// under the first company, then two products under that sample type. Last come a service
        /// type under the first product and a property under the second. Each Add call takes a
        /// value returned by an earlier call, so this order must be kept.
        /// </summary>
        private void InitTestingDetail(ClientViewModel result)
        {
            var comp1 = result.TreeBuilder.AddCompany("Cysavel Group");
            var comp2 = result.TreeBuilder.AddCompany("Greenvale Farms");
            var samp = result.TreeBuilder.AddSampleType(comp1, new[] { "Fluke" });
            var prod1 = result.TreeBuilder.AddProduct(samp, "Basic");
            var prod2 = result.TreeBuilder.AddProduct(samp, "Hosted");
            result.TreeBuilder.AddServiceType(prod1, "Lamb Plan");
            result.TreeBuilder.AddProperty(prod2, "Property 1");
        }

        public ContactViewModel ContactViewModel
        {
            get
            {
                // Built without services or loading in either mode.
                return new ContactViewModel();
            }
        }
        public PropertyViewModel PropertyViewModel
        {
            get
            {

                PropertyViewModel result = null;
                if (ObvoTia.Helpers.DesignMode.InDesignMode)
                {
                    result = new PropertyViewModel();
                    // Only the designer loads the properties for ClientId; at run time an empty
                    // view model is returned.
                    result.LoadPropertiesForClient(ClientId);
                }
                else
                {
                    result = new PropertyViewModel();
                }
                return result;
            }
        }

        /// <summary>
        /// Builds design-time delegates and hands them to SelectContacts: a fetch that returns the
        /// contacts of property 1, and add and remove handlers that do nothing.
        /// </summary>
        private void SetupContactSelectionViewModel(ContactSelectionViewModel viewModel)
        {
            IPropertyContactService propContactSvc;
            IContactService contactSvc;


            // Both services come from the same branch, so mock and real implementations are never
            // mixed.
            if (ObvoTia.Helpers.DesignMode.InDesignMode)
            {
                propContactSvc = new ClientManagementModule.MockClientService.Clients.PropertyContactService();
                contactSvc = new ClientManagementModule.MockClientService.Contacts.ContactService();
            }
            else
            {
                propContactSvc = new ClientManagementModule.ClientService.Clients.PropertyContactService();
                contactSvc = new ClientManagementModule.ClientService.Contacts.ContactService();
            }

            // Each call starts a new task that reads the property contacts for property 1,
            // collects their contact ids, then keeps only those contacts from the full list whose
            // Id is among them. For example, if property 1 lists contact ids 3 and 7, only
            // contacts 3 and 7 are returned. A repeated id in the list does not repeat the
            // contact, because the filter runs over the contacts, not the ids.
            Func<Task<System.Collections.Generic.IEnumerable<ClientManagementModule.Shared.Models.Contacts.Contact>>> ContactTaskUpdateFunction = () =>
            {
                return Task.Factory.StartNew<System.Collections.Generic.IEnumerable<ClientManagementModule.Shared.Models.Contacts.Contact>>(() =>
                {

                    var propTask = propContactSvc.ReturnPropertyContacts(1);
                    // ToList fixes the id list once, before the contact filter runs against it.
                    var list = propTask.Result.Select(v => v.ContactId).ToList();

                    var contactTask = contactSvc.ReturnContacts();
                    var contResult = contactTask.Result.Where(v => list.Contains(v.Id));
                    // ToList runs the filter inside the started task, so the caller gets a
                    // finished list rather than a deferred query.
                    return contResult.ToList();
                });
            };

            // Completes as soon as an empty pool task finishes; the id is ignored.
            Func<int, Task> addContactTaskFunction = async (id) =>
            {
                await Task.Run(() => { });
            };

            Func<int, Task> removeContactTaskFunction = async (id) =>
            {
                await Task.Run(() => { });
            };

            // The last two arguments are passed as null.
            viewModel.SelectContacts(ContactTaskUpdateFunction, addContactTaskFunction, removeContactTaskFunction, null, null);
        }

        public ContactSelectionViewModel ContactSelectionViewModel
        {
            get
            {
                ContactSelectionViewModel result = null;
                if (ObvoTia.Helpers.DesignMode.InDesignMode)
                {
                    result = new ContactSelectionViewModel(new ClientManagementModule.MockClientService.Contacts.ContactService());
                    // Only the designer gets the sample contact delegates; at run time the window's
                    // caller attaches its own through SelectContacts.
                    SetupContactSelectionViewModel(result);
                }
                else
                {
                    result = new ContactSelectionViewModel(new ClientManagementModule.ClientService.Contacts.ContactService());
                }
                return result;

            }
        }
        /// <summary>
        /// The client and the sample tree are loaded only in design mode; at run time the window
        /// loads its client.
        /// </summary>
        public ClientViewModel ClientViewModel
        {
            get
            {
                ClientViewModel result = new ClientViewModel();
                if (ObvoTia.Helpers.DesignMode.InDesignMode)
                {
                    // Uses ClientId, which is 1 unless it was set before this property was read.
                    result.LoadClient(ClientId);
                    InitTestingDetail(result);
                }
                return result;

            }
        }

        public ControlPanelViewModel ControlPanelViewModel
        {
            get
            {
                // A new instance with no services or data on every read.
                return new ControlPanelViewModel();
            }
        }

        /// <summary>
        /// Unlike ContactSelectionViewModel in the designer, no contact delegates are attached to this
        /// instance.
        /// </summary>
        public ContactSelectionViewModel RepresentitivesSelectionViewModel
        {
            get
            {
                // No initial value is needed because both branches assign it.
                ContactSelectionViewModel result;

                if (ObvoTia.Helpers.DesignMode.InDesignMode)
                {
                    result = new ContactSelectionViewModel(new ClientManagementModule.MockClientService.Contacts.ContactService());
                }
                else
                {
                    result = new ContactSelectionViewModel(new ClientManagementModule.ClientService.Contacts.ContactService());
                }
                return result;
            }
        }
        public RepresentitivesEditViewModel RepresentitivesEditViewModel
        {
            get
            {
                RepresentitivesEditViewModel result = null;
                if (ObvoTia.Helpers.DesignMode.InDesignMode)
                {
                    // The mock service class is named RepresentitvesService while the
                    // ClientService one is RepresentitivesService; both serve the same constructor
                    // parameter.
                    result = new RepresentitivesEditViewModel(new ClientManagementModule.MockClientService.Contacts.ContactService(), new ClientManagementModule.MockClientService.Contacts.RepresentitvesService());
                    // Representatives added in the designer go to company 1.
                    result.LoadCompanyRepresentitives(1);
                }
                else
                {
                    result = new RepresentitivesEditViewModel(new ClientManagementModule.ClientService.Contacts.ContactService(), new ClientManagementModule.ClientService.Contacts.RepresentitivesService());
                }
                return result;
            }
        }

        /// <summary>
        /// These three selection view models use the mock selection services in both modes; they do
        /// not check design mode.
        /// </summary>
        public ItemSelectionViewModel ProductSelectionViewModel
        {
            get { return new ItemSelectionViewModel(new ClientManagementModule.MockClientService.Clients.ClientProductSelectionService()); }
        }
        public ItemSelectionViewModel SampleTypeSelectionViewModel
        {
            get { return new ItemSelectionViewModel(new ClientManagementModule.MockClientService.Clients.ClientSampleTypeSelectionService()); }
        }
        public ItemSelectionViewModel ServiceTypeSelectionViewModel
        {
            get { return new ItemSelectionViewModel(new ClientManagementModule.MockClientService.Clients.ClientServiceTypeSelectionService()); }
        }
        /// <summary>
        /// Staff and client subscription services are registered with mock implementations in
        /// both modes (the web services have none for them); the rest follow the design-mode switch.
        /// </summary>
        public override void RegisterServices()
        {
            RegisterService(typeof(IStaffService), () => { return new ClientManagementModule.MockClientService.Staff.StaffService(); });

            if (ObvoTia.Helpers.DesignMode.InDesignMode)
            {
                // Each registration passes a factory lambda, so no service object is constructed
                // here; one is made only when its lambda is invoked.
                RegisterService(typeof(IContactService), () => { return new ClientManagementModule.MockClientService.Contacts.ContactService(); });
                RegisterService(typeof(ISubscriptionService), () => { return new ClientManagementModule.MockClientService.Subscriptions.SubscriptionService(); });
                RegisterService(typeof(ISubscriptionTypeService), () => { return new ClientManagementModule.MockClientService.Subscriptions.SubscriptionTypeService(); });
                RegisterService(typeof(IRepresentitvesService), () => { return new ClientManagementModule.MockClientService.Contacts.RepresentitvesService(); });
                RegisterService(typeof(ICompanyService), () => { return new ClientManagementModule.MockClientService.Companies.CompanyService(); });
                RegisterService(typeof(IPropertyContactService), () => { return new ClientManagementModule.MockClientService.Clients.PropertyContactService(); });
                RegisterService(typeof(ICountryService), () => { return new ClientManagementModule.MockClientService.Resources.CountryService(); });
                // In design mode IPropertyService maps to the mock PropertyExtensionService; at
                // run time it maps to PropertyService.
                RegisterService(typeof(IPropertyService), () => { return new ClientManagementModule.MockClientService.Clients.PropertyExtensionService(); });
                RegisterService(typeof(IClientExtensionService), () => { return new ClientManagementModule.MockClientService.Clients.ClientExtensionService(); });
                RegisterService(typeof(IClientTypeService), () => { return new ClientManagementModule.MockClientService.Clients.ClientTypeService(); });
            }
            else
            {
                RegisterService(typeof(IContactService), () => { return new ClientManagementModule.ClientService.Contacts.ContactService(); });
                RegisterService(typeof(ISubscriptionService), () => { return new ClientManagementModule.ClientService.Subscriptions.SubscriptionService(); });
                RegisterService(typeof(ISubscriptionTypeService), () => { return new ClientManagementModule.ClientService.Subscriptions.SubscriptionTypeService(); });
                RegisterService(typeof(IRepresentitvesService), () => { return new ClientManagementModule.ClientService.Contacts.RepresentitivesService(); });
                RegisterService(typeof(ICompanyService), () => { return new ClientManagementModule.ClientService.Companies.CompanyService(); });
                RegisterService(typeof(IPropertyContactService), () => { return new ClientManagementModule.ClientService.Clients.PropertyContactService(); });
                RegisterService(typeof(ICountryService), () => { return new ClientManagementModule.ClientService.Resources.CountryService(); });
                RegisterService(typeof(IPropertyService), () => { return new ClientManagementModule.ClientService.Clients.PropertyService(); });
                RegisterService(typeof(IClientExtensionService), () => { return new ClientManagementModule.ClientService.Clients.ClientExtensionService(); });
                RegisterService(typeof(IClientTypeService), () => { return new ClientManagementModule.ClientService.Clients.ClientTypeService(); });
            }

            RegisterService(typeof(IClientSubscriptionService), () => { return new ClientManagementModule.MockClientService.Clients.ClientSubscriptionService(); });
        }

        public HostedPropertySelectionViewModel HostedPropertySelectionViewModel
        {
            get
            {
                // Unlike PropertyViewModel, this loads the properties for ClientId in both modes,
                // on every read.
                var hpsvm = new HostedPropertySelectionViewModel();
                hpsvm.LoadPropertiesForClient(this.ClientId);
                return hpsvm;
            }
        }


    }
}
