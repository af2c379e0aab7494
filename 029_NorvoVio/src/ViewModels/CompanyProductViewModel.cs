/*
 * Lets a user link products to companies, and unlink them, for one agent through a web API. The
 * constructor creates the two commands and starts loading the agent's active companies. Picking a
 * company starts two downloads: products not yet linked to it (Products) and its active linked
 * products (CompanyProducts). Each of these requests carries the selected company as user state,
 * so a reply is dropped if the selection has changed by the time it arrives. Add and Remove send
 * one request at a time, guarded by IsUpdating, and each moves the product the server returns from
 * one list to the other.
 */
namespace NorvoVio.ViewModels
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Windows;

    using Newtonsoft.Json;

    using NorvoVio.Models;
    using ObvoTia.Helpers;
    using RalreTra;
    using RalreTra.Shared;
    using RalreTra.ViewModels;

    #endregion

    public class CompanyProductViewModel : ViewModelBase
    {
        #region Variables

        /// <summary>
        /// Set once in the constructor and sent with the company lookup and with every add and
        /// remove request.
        /// </summary>
        private readonly int AgentID;

        /// <summary>
        /// Set to true just before an add or remove request is sent, and cleared at the start of
        /// its completion handler.
        /// </summary>
        private bool _IsUpdating;

        private RelayCommand _AddCommand;

        private RelayCommand _RemoveCommand;

        /// <summary>
        /// Products that the selected company does not have yet; these are the candidates for Add.
        /// </summary>
        private ProductCollection _Products;

        /// <summary>
        /// Active products already linked to the selected company; these are the candidates for
        /// Remove.
        /// </summary>
        private ProductCollection _companyProducts;

        private Product _Product;

        private Product _SelectedProduct;

        private string _ProductName;

        private CompanyCollection _Companies;

        private Company _Company;

        /// <summary>
        /// The entry chosen in CompanyProducts that Remove will unlink.
        /// </summary>
        private Product _selectedCompanyProduct;

        private Company _SelectedCompany;

        private string _CompanyName;

        #endregion
        
        #region Constructor

        /// <summary>
        /// Commands are created before any download starts. Companies stays null until the
        /// asynchronous company request completes.
        /// </summary>
        public CompanyProductViewModel(int AgentID)
        {
            this.AgentID = AgentID;

            SetupCommands();
            LoadLookups();
        }

        private void LoadLookups()
        {
            LoadCompanies();
        }

        private void SetupCommands()
        {
            // Only an execute delegate is passed here, so each execute method repeats its own
            // selection check before acting.
            RemoveCommand = new RelayCommand(RemoveCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
        }
        #endregion
   
        #region Properties

        public bool IsUpdating
        {
            get
            {
                return _IsUpdating;
            }
            set
            {
                // PropertyChanged is raised only when the value actually changes, which avoids
                // redundant notifications when the flag is set to the same value.
                if (value != IsUpdating)
                {
                    _IsUpdating = value;
                    RaisePropertyChanged(() => IsUpdating);
                }
            }
        }

        public RelayCommand AddCommand
        {
            get
            {
                return _AddCommand;
            }

            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }

        /// <summary>
        /// Add needs both a company and a product picked from its unlinked list.
        /// </summary>
        private bool AddCommandCanExecute()
        {
            return SelectedProduct != null && SelectedCompany != null;
        }

        private void AddCommandExecute()
        {
            // With nothing selected the command does nothing and shows no message.
            if (!AddCommandCanExecute())
            {
                return;
            }
            AddCompanyProduct();
        }

        public RelayCommand RemoveCommand
        {
            get
            {
                return _RemoveCommand;
            }

            set
            {
                _RemoveCommand = value;
                RaisePropertyChanged(() => RemoveCommand);
            }
        }

        private bool RemoveCommandCanExecute()
        {
            // Remove needs only a picked linked product.
            return SelectedCompanyProduct != null;
        }

        private void RemoveCommandExecute()
        {
            if (!RemoveCommandCanExecute())
                return;

            RemoveCompanyProduct();
        }

        private void LoadProducts()
        {
            // Clearing the company empties the list right away, so the view does not keep showing
            // the previous company's products.
            if (SelectedCompany == null)
            {
                Products = null;
                return;
            }

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += products_wc_DownloadStringCompleted;
            // The selected company is passed as user state and comes back in e.UserState when the
            // download completes.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnProductsNotLinkedByCompanyID/?CompanyID=" + SelectedCompany.CompanyID.ToString()), SelectedCompany);
        }

        private void products_wc_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            // The handler is unhooked before the client is disposed, so this client never calls it
            // again.
            wc.DownloadStringCompleted -= products_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // This discards stale replies. For example, if A is selected and then B is
                // selected before A's reply arrives, that reply carries A while SelectedCompany is
                // B, so it is ignored.
                if (Equals(e.UserState, SelectedCompany))
                {
                    Products = JsonConvert.DeserializeObject<ProductCollection>(e.Result);
                }
            }
            else
            {
                // On failure the helper handles the error and Products keeps its current value.
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        private void LoadCompanyProducts()
        {
            if (SelectedCompany == null)
            {
                CompanyProducts = null;
                return;
            }

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += companyProducts_wc_DownloadStringCompleted;
            // This follows the same pattern as LoadProducts, and its reply is checked against the
            // selection in the same way.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveProductsByCompanyID/?CompanyID=" + SelectedCompany.CompanyID.ToString()), SelectedCompany);
        }

        private void companyProducts_wc_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= companyProducts_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                if (Equals(e.UserState, SelectedCompany))
                {
                    CompanyProducts = JsonConvert.DeserializeObject<ProductCollection>(e.Result);
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public ProductCollection Products
        {
            get
            {
                return _Products;
            }
            set
            {
                // Assigning the same collection again raises no notification.
                if (!Equals(value, Products))
                {
                    _Products = value;
                    RaisePropertyChanged(() => Products);
                }
            }
        }

        public ProductCollection CompanyProducts
        {
            get
            {
                return _companyProducts;
            }
            set
            {
                if (!Equals(value, CompanyProducts))
                {
                    _companyProducts = value;
                    RaisePropertyChanged(() => CompanyProducts);
                }
            }
        }

        public Product Product
        {
            get
            {
                return _Product;
            }
            set
            {
                if (!Equals(value, Product))
                {
                    _Product = value;
                    RaisePropertyChanged(() => Product);
                }
            }
        }

        public Product SelectedProduct
        {
            get
            {
                return _SelectedProduct;
            }
            set
            {
                if (!Equals(value, SelectedProduct))
                {
                    _SelectedProduct = value;
                    RaisePropertyChanged(() => SelectedProduct);
                }
            }
        }

        public string ProductName
        {
            get
            {
                return _ProductName;
            }
            set
            {
                if (!string.Equals(value, ProductName))
                {
                    _ProductName = value;
                    RaisePropertyChanged(() => ProductName);
                }
            }
        }

        private void LoadCompanies()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Companies_DownloadStringCompleted;
            // There is no user state here because companies load once per instance and no
            // selection can make the reply stale.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveCompanies/?AgentID=" + AgentID));
        }

        private void wc_Companies_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_Companies_DownloadStringCompleted;

            if (e.Error == null)
            {

                // The whole collection is replaced, so bindings see one change notification.
                Companies = JsonConvert.DeserializeObject<CompanyCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public CompanyCollection Companies
        {
            get
            {
                return _Companies;
            }
            set
            {
                if (!Equals(value, Companies))
                {
                    _Companies = value;
                    RaisePropertyChanged(() => Companies);
                }
            }
        }

        public Company Company
        {
            get
            {
                return _Company;
            }
            set
            {
                if (!Equals(value, Company))
                {
                    _Company = value;
                    RaisePropertyChanged(() => Company);
                }
            }
        }

        public Product SelectedCompanyProduct
        {
            get
            {
                return _selectedCompanyProduct;
            }
            set
            {
                if (!Equals(value, SelectedCompanyProduct))
                {
                    _selectedCompanyProduct = value;
                    RaisePropertyChanged(() => SelectedCompanyProduct);
                }
            }
        }

        public Company SelectedCompany
        {
            get
            {
                return _SelectedCompany;
            }
            set
            {
                // On a real change both lists are reloaded, Products first. Both requests are
                // asynchronous, so either reply may land first. Setting null clears both lists
                // synchronously.
                if (!Equals(value, SelectedCompany))
                {
                    _SelectedCompany = value;
                    RaisePropertyChanged(() => SelectedCompany);
                    LoadProducts();
                    LoadCompanyProducts();
                }
            }
        }

        public string CompanyName
        {
            get
            {
                return _CompanyName;
            }
            set
            {
                if (!string.Equals(value, CompanyName))
                {
                    _CompanyName = value;
                    RaisePropertyChanged(() => CompanyName);
                }
            }
        }

        #endregion

        #region methods

        private void RemoveCompanyProduct()
        {
            // Only one add or remove runs at a time. A second click while a request is pending
            // only shows a message.
            if (IsUpdating == true)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsUpdating = true; 

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += RemoveCompanyProduct_wc_DownloadStringCompleted;
            // The URL carries the company, the linked product and the agent. The company is passed
            // as user state so the reply is applied only if it is still selected.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/RemoveCompanyProduct/?companyID=" + SelectedCompany.CompanyID.ToString() + "&productID=" + SelectedCompanyProduct.ProductID.ToString() + "&AgentID=" + AgentID.ToString()), SelectedCompany);
        }

        private void RemoveCompanyProduct_wc_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            // The flag is cleared before the error check, so a failed request does not leave the
            // commands blocked.
            IsUpdating = false; 

            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= RemoveCompanyProduct_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // The server returns the unlinked product, so it is deserialized as a Product
                // despite the variable name.
                var company = JsonConvert.DeserializeObject<Product>(e.Result);
                if (company != null && Equals(e.UserState, SelectedCompany))
                {
                    // If the selection changed meanwhile, the local lists are left alone; the
                    // setter already requested fresh lists for the new company.
                    Products.Add(company);

                    // Matching is by ProductID because the deserialized object is a new instance.
                    // For example, removing product 7 adds the returned 7 to Products and drops
                    // the first CompanyProducts entry whose ProductID is 7.
                    var matchedItems = CompanyProducts.Where(v => v.ProductID == company.ProductID);
                    if (matchedItems.Any())
                    {
                        CompanyProducts.Remove(matchedItems.First());
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error); 
            }
            wc.Dispose();
        }

        private void AddCompanyProduct()
        {
            if (IsUpdating == true)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            // The flag is set before the request is sent, so a click arriving before the reply is
            // refused by the guard above.
            IsUpdating = true;

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += addCompanyProduct_wc_DownloadStringCompleted;
            // This mirrors RemoveCompanyProduct, but the product comes from SelectedProduct, the
            // unlinked list.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addCompanyProduct/?companyID=" + SelectedCompany.CompanyID.ToString() + "&productID=" + SelectedProduct.ProductID.ToString() + "&AgentID=" + AgentID.ToString()), SelectedCompany);
        }

        private void addCompanyProduct_wc_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            IsUpdating = false;

            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= addCompanyProduct_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // The server returns the newly linked product.
                var company = JsonConvert.DeserializeObject<Product>(e.Result);
                if (company != null && Equals(e.UserState, SelectedCompany))
                {
                    // The returned product joins the linked list, and its ProductID match is
                    // removed from the unlinked list. Only the first match is removed.
                    CompanyProducts.Add(company);

                        var matchedItems = Products.Where(v => v.ProductID == company.ProductID);
                    if (matchedItems.Any())
                    {
                        Products.Remove(matchedItems.First());
                    }
                }
            }
            else
            {
                // The lists are left unchanged when the request fails.
                WebErrorHelper.ProcessWebError(e.Error);
            }
        wc.Dispose();
        }
        #endregion

        #region Disposable

        /// <summary>
        /// Only the commands are released here. Each WebClient is disposed in its own completion
        /// handler.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (!disposing)
                return;
            
            AddCommand.Dispose();
            RemoveCommand.Dispose();
        }

        #endregion
    }
}
