/*
 * Backs a product maintenance screen: it loads the product list and a single product from a web
 * API, lets the user edit a product, add one by name, and move a product up or down in sort order,
 * and it sends each change with an upload call. Each request creates its own WebClient, and the
 * completion handler unsubscribes from it, applies the JSON result and disposes it. Product is the
 * copy being edited and OrigProduct is a separately deserialized snapshot. HasChanges compares the
 * two, and that result drives the save prompts on selection change and on close. IsSaving is
 * shared by add, update and list saves, so only one upload runs at a time, and a successful update
 * also starts a full list save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;
using System.ComponentModel;
using System.Net;
using NorvoVio.TableMaintenanceWindows;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Exposes the product list, the selected and edited product, the pending-order flag and seven
    /// commands for binding, and raises CloseView once a save requested while closing has finished.
    /// </summary>
    public class ProductViewModel : ViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Commands are created before the list load starts. Products stays null until the
        /// asynchronous download completes, and the sort and save checks test for that null.
        /// </summary>
        public ProductViewModel()
        {
            SetupCommands();
            LoadLookups();
        }

        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
            EarlierSortCommand = new RelayCommand(EarlierSortCommandExecute);
            LaterSortCommand = new RelayCommand(LaterSortCommandExecute);
            SaveAllCommand = new RelayCommand(SaveAllCommandExecute);
            ChangeOrderCommand = new RelayCommand(ChangeOrderCommandExecute);


        }

        #endregion
        #region Properties



        /// <summary>
        /// Set just before each add, update or list upload starts and cleared first thing in that
        /// upload's completion handler. While it is true, a second save is refused and CloseSave
        /// keeps the view open.
        /// </summary>
        private bool _IsSaving = false;
        public bool IsSaving
        {
            get { return _IsSaving; }
            set
            {
                // The value is compared first, so assigning the same value raises no change
                // notification.
                if (value != this.IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }

        private RelayCommand _ChangeOrderCommand;
        public RelayCommand ChangeOrderCommand
        {
            get
            {
                return _ChangeOrderCommand;
            }
            set
            {
                _ChangeOrderCommand = value;
                RaisePropertyChanged(() => ChangeOrderCommand);
            }
        }

        /// <summary>
        /// Only marks the order as pending when there is a non-empty list. CloseSave reads the
        /// flag, and a successful list save clears it.
        /// </summary>
        public void ChangeOrderCommandExecute()
        {
            if (Products != null && Products.Any())
            { ProductOrderChange = true; }
        }

        /// <summary>
        /// Set by ChangeOrderCommand and cleared after a successful list save. The sort commands do
        /// not set this flag themselves.
        /// </summary>
        private bool _ProductOrderChange;
        public bool ProductOrderChange
        {
            get { return _ProductOrderChange; }
            set
            {
                _ProductOrderChange = value;
                RaisePropertyChanged(() => ProductOrderChange);
            }
        }

        private RelayCommand _EarlierSortCommand;
        public RelayCommand EarlierSortCommand
        {
            get
            {
                return _EarlierSortCommand;
            }
            set
            {
                _EarlierSortCommand = value;
                RaisePropertyChanged(() => EarlierSortCommand);
            }
        }

        private RelayCommand _LaterSortCommand;
        public RelayCommand LaterSortCommand
        {
            get
            {
                return _LaterSortCommand;
            }
            set
            {
                _LaterSortCommand = value;
                RaisePropertyChanged(() => LaterSortCommand);
            }
        }

        /// <summary>
        /// Returns false while the list is not loaded or the selected product is not in it.
        /// </summary>
        private bool EarlierSortCommandCanExecute()
        {
            // Contains is tested before First, so First never runs on an empty list. The first
            // item cannot move earlier.
            return Products != null && Products.Contains(SelectedProduct) && !Equals(Products.First(), SelectedProduct);
        }

        /// <summary>
        /// Swaps SortOrder with the neighbour above and then re-sorts. For example, with A(1),
        /// B(2), C(3) and B selected, B takes 1 and A takes 2, and the list becomes B, A, C. If
        /// both neighbours share a SortOrder, the swap changes nothing and the order stays the
        /// same.
        /// </summary>
        public void EarlierSortCommandExecute()
        {
            if (EarlierSortCommandCanExecute())
            {
                var currItemIndex = Products.IndexOf(SelectedProduct);
                var currOrder = SelectedProduct.SortOrder;

                SelectedProduct.SortOrder = Products.ElementAt(currItemIndex - 1).SortOrder;
                Products.ElementAt(currItemIndex - 1).SortOrder = currOrder;

                // A new list is assigned, not the old one sorted in place, so the Products setter
                // sees a different reference and raises the change.
                Products = Products.OrderBy(v => v.SortOrder).ToList();
            }
        }


        private bool LaterSortCommandCanExecute()
        {
            // This mirrors the earlier check. The last item cannot move later, and Contains guards
            // Last against an empty list.
            return Products != null && Products.Contains(SelectedProduct) && !Equals(Products.Last(), SelectedProduct);
        }

        /// <summary>
        /// Swaps SortOrder with the neighbour below, then re-sorts into a new list in the same way
        /// as the earlier move.
        /// </summary>
        public void LaterSortCommandExecute()
        {
            if (LaterSortCommandCanExecute())
            {
                var currItemIndex = Products.IndexOf(SelectedProduct);
                var currOrder = SelectedProduct.SortOrder;

                SelectedProduct.SortOrder = Products.ElementAt(currItemIndex + 1).SortOrder;
                Products.ElementAt(currItemIndex + 1).SortOrder = currOrder;

                Products = Products.OrderBy(v => v.SortOrder).ToList();
            }
        }

        private RelayCommand _SaveAllCommand;
        public RelayCommand SaveAllCommand
        {
            get
            {
                return _SaveAllCommand;
            }
            set
            {
                _SaveAllCommand = value;
                RaisePropertyChanged(() => SaveAllCommand);
            }
        }

        /// <summary>
        /// Needs both a loaded list and an edited product, because the completion handler looks the
        /// edited product up by ID in the list that comes back.
        /// </summary>
        public bool SaveAllCommandCanExecute()
        {
            return Products != null && Product != null;
        }

        /// <summary>
        /// Uploads the whole Products list as JSON, which includes every SortOrder. The edited
        /// Product is not part of this upload unless it is the same object as one in the list.
        /// </summary>
        public void SaveAllCommandExecute()
        {
            if (!SaveAllCommandCanExecute())
            {
                MessageBox.Show("Changes not detected");
                return;
            }

            // An upload already running makes this call return without any message.
            if (IsSaving)
            {
                return;
            }

            IsSaving = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += saveProducts_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateProductlist/"), JsonConvert.SerializeObject(Products));
        }

        /// <summary>
        /// IsSaving is cleared before the result is checked, so it resets on both success and
        /// failure.
        /// </summary>
        private void saveProducts_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            this.IsSaving = false;

            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= saveProducts_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                // The returned list is re-sorted by SortOrder, which keeps the on-screen order
                // consistent with the sort commands.
                var returnProducts = JsonConvert.DeserializeObject<List<Product>>(e.Result).OrderBy(v => v.SortOrder).ToList();

                // Product, OrigProduct and SelectedProduct all become the same returned object, so
                // HasChanges is false afterwards. The entry with Product's ID must be in the
                // returned list, because First fails when nothing matches.
                OrigProduct = returnProducts.First(v => v.ProductID == this.Product.ProductID);
                Product = returnProducts.First(v => v.ProductID == this.Product.ProductID);
                // Product already equals the returned entry at this point, so when the
                // SelectedProduct setter checks HasChanges it finds no edits and goes straight to
                // LoadProduct.
                SelectedProduct = returnProducts.First(v => v.ProductID == this.Product.ProductID);
                Products = returnProducts;
                // The new order is now saved, so closing no longer prompts for it.
                ProductOrderChange = false;
            }
            else
            {
                // On failure the list, flag and selection stay as they were, so the reordering is
                // still pending.
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }
        #endregion
        #region AddCommand
        private RelayCommand _AddCommand;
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
        /// Rejects only a null or empty name. A name made only of spaces passes.
        /// </summary>
        private bool AddCommandCanExecute()
        {
            return !(String.IsNullOrEmpty(ProductName));
        }

        /// <summary>
        /// Replaces Product with a new object that carries only the entered name. Its ProductID is
        /// the type's default, which CloseSave treats as not yet added when the value is zero or
        /// less.
        /// </summary>
        private void AddCommandExecute()
        {
            if (this.AddCommandCanExecute())
            {
                // The add sends a new product of the name entered.
                Product = new Product { ProductName = ProductName };
                AddProduct();
            }
            else
            {
                ShowMessage("Please enter a product name");
            }
        }


        #endregion

        #region AddNewWindowCommand
        private RelayCommand _AddNewWindowCommand;
        public RelayCommand AddNewWindowCommand
        {
            get
            {
                return _AddNewWindowCommand;
            }
            set
            {
                _AddNewWindowCommand = value;
                RaisePropertyChanged(() => AddNewWindowCommand);
            }
        }

        /// <summary>
        /// ShowDialog blocks until the add window closes. The list is then downloaded again so that
        /// anything added there appears.
        /// </summary>
        private void AddNewWindowCommandExecute()
        {
            AddProductWindow r = new AddProductWindow();
            r.ShowDialog();
            LoadProducts();
        }

        #endregion

        #region Close

        /// <summary>
        /// Raised only from the update completion, when the update was started by the Yes answer in
        /// CloseSave.
        /// </summary>
        public event EventHandler CloseView;

        /// <summary>
        /// Set only by CloseSave just before it calls UpdateProduct, and reset at the end of every
        /// update completion.
        /// </summary>
        bool _closeSave = false;

        /// <summary>
        /// Returns true when the view may close now and false when it must stay open. A pending
        /// order change is handled first, and in that case edits to Product are not checked.
        /// </summary>
        public bool CloseSave()
        {
            if (this.IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            if (this.ProductOrderChange)
            {
                MessageBoxResult Result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                if (Result == MessageBoxResult.No)
                {
                    return true;
                }
                else if (Result == MessageBoxResult.Yes)
                {
                    // The list upload is only started here, and true is returned without waiting
                    // for it to finish.
                    this.SaveAllCommandExecute();
                    return true;
                }
                else return false;
            }

            if (!this.HasChanges())
            {
                return true;
            }

            // Yes starts an add or update and keeps the view open; only the update completion
            // raises CloseView, using _closeSave set for it below.
            MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (result == MessageBoxResult.No)
            {
                return true;
            }
            else if (result == MessageBoxResult.Yes)
            {
                // A product with an ID of zero or less has not been added yet, so it is added
                // instead of updated. Adding never raises CloseView.
                if (this.Product.ProductID <= 0) { this.AddProduct(); }
                else { _closeSave = true; this.UpdateProduct(); }
            }

            // Reached after Yes as well as after any other result that is not No, so the view
            // stays open until CloseView is raised.
            return false;
        }

        #endregion

        /// <summary>
        /// Compares the snapshot with the edited copy. Because they are separate objects, any edit
        /// to Product shows up here.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigProduct, Product);
        }

        #region UpdateCommand
        private RelayCommand _UpdateCommand;
        public RelayCommand UpdateCommand
        {
            get
            {
                return _UpdateCommand;
            }
            set
            {
                _UpdateCommand = value;
                RaisePropertyChanged(() => UpdateCommand);
            }
        }

        private bool UpdateCommandCanExecute()
        {
            return this.HasChanges();
        }

        /// <summary>
        /// Shows a message instead of sending anything when the product has no edits.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (this.UpdateCommandCanExecute())
            {
                this.UpdateProduct();
            }
            else
            {
                MessageBox.Show("Changes not detected");
            }
        }

        #endregion

        #region LoadLookups
        /// <summary>
        /// The list is the only lookup this screen loads.
        /// </summary>
        private void LoadLookups()
        {
            this.LoadProducts();
        }
        #endregion

        #region Load

        #region Load Product
        private List<Product> _Products;
        public List<Product> Products
        {
            get { return _Products; }
            set
            {
                // An equal reference is ignored, which is why the sort and save paths assign a new
                // list.
                if (!Equals(value, Products))
                {
                    _Products = value;
                    RaisePropertyChanged(() => Products);
                }
            }
        }

        /// <summary>
        /// Loads every product without touching Product or the selection.
        /// </summary>
        private void LoadProducts()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Products_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Products/"));
        }

        private void wc_Products_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_Products_DownloadStringCompleted;

            if (e.Error == null)
            {
                // Sorted by SortOrder, so a list's position matches its order and the sort
                // commands can swap neighbours by index.
                Products = JsonConvert.DeserializeObject<List<Product>>(e.Result).OrderBy(v => v.SortOrder).ToList();
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        /// <summary>
        /// Setting SelectedProduct to null calls this method, and it returns here without a
        /// request.
        /// </summary>
        private void LoadProduct()
        {
            if (SelectedProduct == null)
            {
                return;
            }

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += Products_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Product/?productID=" + SelectedProduct.ProductID));
        }

        /// <summary>
        /// The same JSON is deserialized twice so that Product and OrigProduct are separate
        /// objects. Edits to Product then leave the snapshot untouched.
        /// </summary>
        private void Products_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= Products_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                Product returnProduct = (JsonConvert.DeserializeObject<Product>(e.Result));
                OrigProduct = JsonConvert.DeserializeObject<Product>(e.Result);
                // Product is assigned after OrigProduct, so anything bound to Product already has
                // a matching snapshot when the change is raised.
                Product = returnProduct;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }
        #endregion


        #endregion
        #region Tied Properties
        private Product _Product;
        public Product Product
        {
            get { return _Product; }
            set
            {
                // Raises ProductSelected as well, because it is computed from Product.
                if (!Equals(value, Product))
                {
                    _Product = value;

                    RaisePropertyChanged(() => Product);
                    RaisePropertyChanged(() => ProductSelected);
                }
            }
        }

        private Product _origProduct;
        public Product OrigProduct
        {
            get { return _origProduct; }
            set
            {
                if (!Equals(value, OrigProduct))
                {
                    _origProduct = value;
                    RaisePropertyChanged(() => OrigProduct);
                }
            }
        }

        /// <summary>
        /// True whenever there is a product to edit, whether it was loaded, added or created by
        /// AddCommand.
        /// </summary>
        public bool ProductSelected
        {
            get
            {
                return Product != null;
            }
        }

        /// <summary>
        /// Holds the product the user tried to switch to while choosing Yes to save. The update
        /// completion selects it after a successful update and then clears it.
        /// </summary>
        private Product newProductselection;

        private Product _selectedProduct;
        /// <summary>
        /// The setter checks for unsaved edits before switching. With no edits, or with nothing
        /// selected, it switches and loads the new product. Otherwise it prompts: No discards the
        /// edits and switches, Yes saves first and switches afterwards, and Cancel keeps the
        /// current product.
        /// </summary>
        public Product SelectedProduct
        {
            get { return _selectedProduct; }
            set
            {
                if (!Equals(value, SelectedProduct))
                {
                    // The short circuit skips HasChanges when nothing was selected before.
                    if (SelectedProduct == null || !HasChanges())
                    {
                        _selectedProduct = value;
                        RaisePropertyChanged(() => SelectedProduct);

                        LoadProduct();
                    }
                    else
                    {
                        MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                        if (result == MessageBoxResult.No)
                        {
                            _selectedProduct = value;
                            RaisePropertyChanged(() => SelectedProduct);
                            LoadProduct();
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            // The backing field is not changed yet, so the old product stays
                            // selected until the update succeeds.
                            newProductselection = value;
                            UpdateProduct();
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            ReselectProduct();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the backing field directly, which skips the prompt and LoadProduct. The field is
        /// set to null and the change raised, then the old product is restored after a short delay,
        /// so a bound selector that already moved to the rejected item sees a change and shows the
        /// old one again.
        /// </summary>
        private void ReselectProduct()
        {
            var currProduct = SelectedProduct;
            _selectedProduct = null;
            RaisePropertyChanged(() => SelectedProduct);

            BackgroundWorker backgroundWorkerProductSelections = new BackgroundWorker();
            // The pause runs on a worker thread, so the UI stays responsive while it waits.
            backgroundWorkerProductSelections.DoWork += (s, e) => { Thread.Sleep(125); };
            // When the worker was started from the UI thread, this completion runs back on that
            // thread, so raising the change there is allowed.
            backgroundWorkerProductSelections.RunWorkerCompleted += (s, e) =>
            {
                _selectedProduct = currProduct;
                RaisePropertyChanged(() => SelectedProduct);
            };
            backgroundWorkerProductSelections.RunWorkerAsync();
        }

        private string _ProductName;
        public string ProductName
        {
            get { return _ProductName; }
            set
            {
                if (!Equals(value, ProductName))
                {
                    _ProductName = value;
                    RaisePropertyChanged(() => ProductName);
                }
            }
        }
        #endregion



        #region Methods

        /// <summary>
        /// Sends only the edited Product, not the list. The completion then puts the result into
        /// the list and saves the list.
        /// </summary>
        private void UpdateProduct()
        {
            if (this.IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += Product_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateProduct/"), JsonConvert.SerializeObject(Product));
        }

        /// <summary>
        /// Clearing IsSaving first lets the SaveAllCommandExecute call further down start its own
        /// upload.
        /// </summary>
        private void Product_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            this.IsSaving = false;

            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= this.Product_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var productReturned = JsonConvert.DeserializeObject<Product>(e.Result);
                // Product is replaced even when the result reports errors, but OrigProduct changes
                // only on success. After an error, HasChanges therefore compares the old snapshot
                // with the returned object.
                Product = productReturned;
                if (productReturned != null)
                {
                    if (productReturned.HasErrors == false)
                    {
                        // This is a third deserialization of the same result, so the snapshot does
                        // not share an object with Product or with the list entry.
                        OrigProduct = JsonConvert.DeserializeObject<Product>(e.Result);
                        MessageBox.Show("Product Updated");

                        // The returned product replaces the list entry at the same index, keeping
                        // its position; the entry is found by ID, as after a list reload
                        // SelectedProduct is no longer an item of Products. A product added here
                        // is not in Products yet, so its copy goes at the end.
                        var oldProductIndex = Products.FindIndex(v => v.ProductID == productReturned.ProductID);
                        if (oldProductIndex >= 0)
                            Products.RemoveAt(oldProductIndex);
                        else
                            oldProductIndex = Products.Count;
                        var newProduct = JsonConvert.DeserializeObject<Product>(e.Result);
                        Products.Insert(oldProductIndex, newProduct);

                        // Setting null first and then the new entry forces a real change. The null
                        // step passes the edit check because OrigProduct now matches and
                        // LoadProduct returns early on null; the second step finds nothing
                        // selected, so it selects the entry and reloads it from the server.
                        SelectedProduct = null;
                        SelectedProduct = newProduct;
                        // Saves the whole list, order included. Its completion replaces Product,
                        // OrigProduct, SelectedProduct and Products again.
                        SaveAllCommandExecute();

                        if (newProductselection != null)
                        {
                            // Completes the switch that was put off in the SelectedProduct setter.
                            // The check there passes only if Product matches OrigProduct at this
                            // moment.
                            SelectedProduct = newProductselection;
                            newProductselection = null;
                        }

                        if (_closeSave)
                        {
                            CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        // The failed update keeps the old selection in place, and a pending close
                        // is cancelled.
                        ReselectProduct();
                        _closeSave = false;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                // A network or server failure also puts back the previous selection, and the
                // product the user tried to switch to is not selected.
                ReselectProduct();
            }
            _closeSave = false;
            wc.Dispose();
        }

        /// <summary>
        /// Posts the current Product, which is normally the name-only object that AddCommand
        /// builds.
        /// </summary>
        private void AddProduct()
        {
            if (this.IsSaving)
            {
                ShowMessage("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addProduct_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addProduct/"), JsonConvert.SerializeObject(Product));
        }

        /// <summary>
        /// IsSaving is reset before the result is read, so a failed add can be retried.
        /// </summary>
        private void addProduct_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            this.IsSaving = false;

            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= addProduct_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var productReturned = JsonConvert.DeserializeObject<Product>(e.Result);
                // After an add, OrigProduct is a separate copy of the returned product, which is
                // not inserted into Products.
                Product = productReturned;
                OrigProduct = JsonConvert.DeserializeObject<Product>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            // The client is disposed on success and on failure alike.
            wc.Dispose();
        }

        /// <summary>
        /// The WPF call of this screen's messages, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void ShowMessage(string text) { MessageBox.Show(text); }

        #endregion

        #region IDisposable Override
        /// <summary>
        /// disposes of member variables
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand.Dispose();
                AddCommand.Dispose();
                AddNewWindowCommand.Dispose();
                LaterSortCommand.Dispose();
                EarlierSortCommand.Dispose();
                SaveAllCommand.Dispose();
                ChangeOrderCommand.Dispose();
            }
        }
        #endregion
    }
}
