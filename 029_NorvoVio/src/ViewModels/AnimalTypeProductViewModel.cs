/*
 * Maintains links between an animal type and an agent's products, keeping two lists for the
 * selected type: products not yet linked and products already linked. Construction loads the
 * active animal types. Setting SelectedAnimalType starts both product list requests, each tagged
 * with the selected type so that late replies for an earlier choice are dropped. Add and Remove
 * each send a request straight to the server, guarded by IsUpdating so only one runs at a time,
 * and on success move the returned product between the two lists by ProductID. Every completion
 * handler detaches itself and disposes its web client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Net;

using Newtonsoft.Json;
using RalreTra.ViewModels;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.Controls;
using NorvoVio.Models;

namespace NorvoVio.ViewModels
{
    public class AnimalTypeProductViewModel : ViewModelBase
    {
        /// <summary>
        /// Agent whose products are listed and linked; sent with every product request.
        /// </summary>
        int AgentID;
        /// <summary>
        /// Set while an add or remove request is pending and cleared first thing in its completion
        /// handler, whatever the outcome.
        /// </summary>
        private Boolean _IsUpdating;
        private RelayCommand _AddCommand;
        private RelayCommand _RemoveCommand;
        private ProductCollection _Products;
        private ProductCollection _AnimalTypeProducts;
        private Product _Product;
        private Product _SelectedProduct;
        private String _ProductName;
        private AnimalTypeCollection _AnimalTypes;
        private AnimalType _AnimalType;
        private Product _selectedAnimalTypeProduct;
        private AnimalType _SelectedAnimalType;
        private String _AnimalName;
        /// <summary>
        /// Only the animal type list is requested here; the product lists stay unset until an
        /// animal type is selected.
        /// </summary>
        public AnimalTypeProductViewModel(int AgentID)
        {
            this.AgentID = AgentID;
            SetupCommands();
            LoadLookups();
        }
        void LoadLookups()
        {
            LoadAnimalTypes();
        }

        void SetupCommands()
        {
            RemoveCommand = new RelayCommand(RemoveCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
        }

        public Boolean IsUpdating
        {
            get
            {
                return _IsUpdating;
            }
            set
            {
                if (value != this.IsUpdating)
                {
                    _IsUpdating = value;
                    this.RaisePropertyChanged(() => this.IsUpdating);
                }
            }
        }


        public RelayCommand AddCommand
        {
            get { return _AddCommand; }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }
        /// <summary>
        /// Guard checked inside AddCommandExecute; both an unlinked product and an animal type must
        /// be selected.
        /// </summary>
        private Boolean AddCommandCanExecute()
        {
            if (SelectedProduct == null) return false;
            if (SelectedAnimalType == null) return false;
            return true;
        }

        private void AddCommandExecute()
        {
            if (!AddCommandCanExecute()) return;
            AddAnimalTypeProduct();
        }
        public RelayCommand RemoveCommand
        {
            get { return _RemoveCommand; }
            set
            {
                _RemoveCommand = value;
                RaisePropertyChanged(() => RemoveCommand);
            }
        }
        /// <summary>
        /// Only the linked product is checked here; RemoveAnimalTypeProduct also reads
        /// SelectedAnimalType for its ID.
        /// </summary>
        private Boolean RemoveCommandCanExecute()
        {
            if (SelectedAnimalTypeProduct == null) return false;
            return true;
        }

        private void RemoveCommandExecute()
        {
            if (!RemoveCommandCanExecute()) return;
            RemoveAnimalTypeProduct();
        }
        /// <summary>
        /// With no animal type selected, the list is cleared without a request. Otherwise the
        /// current SelectedAnimalType is passed as the user state so the handler can tell which
        /// selection the reply belongs to.
        /// </summary>
        private void LoadProducts()
        {
            if (SelectedAnimalType == null)
            {
                Products = null;
                return;
            }
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += products_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(
                WebFactory.BuildUri(
                    "api/lookupmaintenance/returnProductsNotLinkedByAT/" +
                    "?AnimalTypeID=" + SelectedAnimalType.AnimalTypeID.ToString() +
                    "&AgentID=" + AgentID.ToString()
                 ), SelectedAnimalType);
        }

        private void products_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= products_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // Drops the reply if the selection changed while it was in flight. For example, if
                // the user selects A and then B before A's reply arrives, A's list is ignored and
                // B's reply fills Products.
                if (Equals(e.UserState, SelectedAnimalType))
                    Products =
                        JsonConvert.DeserializeObject<ProductCollection>(e.Result);
            } else {
                WebErrorHelper.ProcessWebError(e.Error);
             }
             wc.Dispose();
        }

        /// <summary>
        /// Same pattern as LoadProducts, but for products already linked to the type.
        /// </summary>
        private void LoadAnimalTypeProducts()
        {
            if (SelectedAnimalType == null) 
            {
                AnimalTypeProducts = null;
                return;
            }
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += AnimalTypeProducts_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(
                 WebFactory.BuildUri(
                     "api/lookupmaintenance/returnProductsByAT/" +
                     "?AnimalTypeID=" + SelectedAnimalType.AnimalTypeID.ToString() +
                     "&AgentID=" + AgentID.ToString()
         ), SelectedAnimalType);
        }

        private void AnimalTypeProducts_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= AnimalTypeProducts_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // Stale replies are discarded the same way as in the unlinked-list handler.
                if (Equals(e.UserState, SelectedAnimalType))
                    AnimalTypeProducts = JsonConvert.DeserializeObject<ProductCollection>(e.Result);
            } else {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        public ProductCollection Products
        {
            get { return _Products; }
            set
            {
                if (!Object.Equals(value, Products))
                {
                    _Products = value;
                    RaisePropertyChanged(() => Products);
                }
            }
        }
        public ProductCollection AnimalTypeProducts
        {
            get { return _AnimalTypeProducts; }
            set
            {
                if (!Object.Equals(value, AnimalTypeProducts))
                {
                    _AnimalTypeProducts = value;
                    RaisePropertyChanged(() => AnimalTypeProducts);
                }
            }
        }

        public Product Product
        {
            get { return _Product; }
            set
            {
                if (!Object.Equals(value, Product))
                {
                    _Product = value;
                    RaisePropertyChanged(() => Product);
                }
            }
        }
        public Product SelectedProduct
        {
            get { return _SelectedProduct; }
            set
            {
                if (!Object.Equals(value, SelectedProduct))
                {
                    _SelectedProduct = value;
                    RaisePropertyChanged(() => SelectedProduct);
                }
            }
        }
        public String ProductName
        {
            get { return _ProductName; }
            set
            {
                if (!Object.Equals(value, ProductName))
                {
                    _ProductName = value;
                    RaisePropertyChanged(() => ProductName);
                }
            }
        }
        /// <summary>
        /// Requests active animal types; nothing is selected automatically when they arrive.
        /// </summary>
        private void LoadAnimalTypes()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_AnimalTypes_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri(
                     "api/lookupmaintenance/returnActiveAnimalTypes/"
             ));
        }

        private void wc_AnimalTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_AnimalTypes_DownloadStringCompleted;
            if (e.Error == null)
            {
                AnimalTypes =
                    JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public AnimalTypeCollection AnimalTypes
        {
            get { return _AnimalTypes; }
            set
            {
                if (!Object.Equals(value, AnimalTypes))
                {
                    _AnimalTypes = value;
                    RaisePropertyChanged(() => AnimalTypes);
                }
            }
        }

        /// <summary>
        /// No method here reads it; unlike SelectedAnimalType, setting it starts no request.
        /// </summary>
        public AnimalType AnimalType
        {
            get { return _AnimalType; }
            set
            {
                if (!Object.Equals(value, AnimalType))
                {
                    _AnimalType = value;
                    RaisePropertyChanged(() => AnimalType);
                }
            }
        }
        public Product SelectedAnimalTypeProduct
        {
            get { return _selectedAnimalTypeProduct; }
            set
            {
                if (!Object.Equals(value, SelectedAnimalTypeProduct))
                {
                    _selectedAnimalTypeProduct = value;
                    RaisePropertyChanged(() => SelectedAnimalTypeProduct);
                }
            }
        }

        /// <summary>
        /// Each change starts two independent requests, one for unlinked and one for linked
        /// products. They can complete in either order because each handler writes only its own
        /// list. Setting null clears both lists without a request.
        /// </summary>
        public AnimalType SelectedAnimalType
        {
            get { return _SelectedAnimalType; }
            set
            {
                if (!Object.Equals(value, SelectedAnimalType))
                {
                    _SelectedAnimalType = value;
                    RaisePropertyChanged(() => SelectedAnimalType);
                    LoadProducts();
                    LoadAnimalTypeProducts();
                }
            }
        }
        public String AnimalName
        {
            get { return _AnimalName; }
            set
            {
                if (!String.Equals(value, AnimalName))
                {
                    _AnimalName = value;
                    RaisePropertyChanged(() => AnimalName);
                }
            }
        }
        /// <summary>
        /// Asks the server to unlink the selected linked product from the selected animal type; the
        /// lists change only when the reply arrives. A second request while one is pending is
        /// refused with a message.
        /// </summary>
        private void RemoveAnimalTypeProduct()
        {
            if (IsUpdating == true)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            // Set before the request so the guard above holds until the completion handler clears
            // it.
            IsUpdating = true;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += RemoveAnimalTypeProduct_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(
                WebFactory.BuildUri(
                    "api/lookupmaintenance/RemoveAnimalTypeProduct/" +
                    "?AnimalTypeID=" + SelectedAnimalType.AnimalTypeID.ToString() +
                    "&productID=" + SelectedAnimalTypeProduct.ProductID.ToString() +
                    "&AgentID=" + AgentID.ToString()                
                ), SelectedAnimalType);
        }

        private void RemoveAnimalTypeProduct_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Cleared before the error check so a failed request does not block later adds and
            // removes.
            IsUpdating = false;
            
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= RemoveAnimalTypeProduct_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                Product AnimalTypeProduct = JsonConvert.DeserializeObject<Product>(e.Result);
                // The lists are changed only if the server returned a product and the selection is
                // still the type the request was made for; otherwise both lists are left as they
                // are.
                if (AnimalTypeProduct != null && Equals(e.UserState, SelectedAnimalType))
                {
                    Products.Add(AnimalTypeProduct);
                    // Matches by ProductID because the returned product is a new deserialized
                    // object, not the instance held in AnimalTypeProducts, and only the first
                    // match is removed. For example, a reply with ProductID 12 is added to
                    // Products, and the linked entry with ID 12 is removed.
                    var x = from v in AnimalTypeProducts where v.ProductID == AnimalTypeProduct.ProductID select v;
                    if (x.Any())
                    {
                        AnimalTypeProducts.Remove(x.First());
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Mirror of RemoveAnimalTypeProduct: links SelectedProduct to SelectedAnimalType through a
        /// GET request carrying both IDs and the agent, with the same pending-request guard.
        /// </summary>
        private void AddAnimalTypeProduct()
        {
            if (IsUpdating == true)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsUpdating = true;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += addAnimalTypeProduct_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri(
                "api/lookupmaintenance/addAnimalTypeProduct/" +
                "?AnimalTypeID=" + SelectedAnimalType.AnimalTypeID.ToString() +
                "&productID=" + SelectedProduct.ProductID.ToString() +
                 "&AgentID=" + AgentID.ToString()                
            ), SelectedAnimalType);
        }

        private void addAnimalTypeProduct_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            IsUpdating = false;

            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= addAnimalTypeProduct_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                Product AnimalTypeProduct = JsonConvert.DeserializeObject<Product>(e.Result);
                // Same checks as the remove handler: a null product or a changed selection leaves
                // both lists untouched.
                if (AnimalTypeProduct != null && Equals(e.UserState, SelectedAnimalType))
                {
                    AnimalTypeProducts.Add(AnimalTypeProduct);
                    // Finds the unlinked entry with the returned ProductID so the same product
                    // does not appear on both sides.
                    var x = from v in Products
                            where v.ProductID == AnimalTypeProduct.ProductID
                            select v;
                    if (x.Any())
                    {
                        Products.Remove(x.First());
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        /// <summary>
        /// When disposing is true, releases the two commands created in SetupCommands.
        /// </summary>
        protected override void DoDispose(Boolean disposing)
        {
            if (disposing)
            {
                AddCommand.Dispose();
                RemoveCommand.Dispose();
            }
        }
    }
}
