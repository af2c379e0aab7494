using System;
using System.Net;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.Models;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// AddProductViewModel Class
    /// </summary>
    public class AddProductViewModel : ViewModelBase
    {
        #region Variables

        private RelayCommand _AddCommand;
        /// <summary>
        /// Starts as a blank Product. After a successful add it is replaced by the copy the service
        /// returns, so bindings then show the saved values.
        /// </summary>
        private Product _Product;
        /// <summary>
        /// True from the start of an upload until its completion handler runs, whether that request
        /// succeeded or failed.
        /// </summary>
        private bool _IsSaving;

        #endregion //Variables

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public AddProductViewModel()
        {
            // Setup Commands
            SetupCommands();

            // Create blank Product
            Product = new Product();
        }

        #endregion //Constructors

        #region Setup
        /// <summary>
        /// SetupCommands: Method to initialize property commands for this page
        /// </summary>
        private void SetupCommands()
        {
            // AddCommand
            AddCommand = new RelayCommand(AddCommandExecute);
        }
 
        #endregion //Setup

        #region Properties

        /// <summary>
        /// AddCommand Property
        /// </summary>
        public RelayCommand AddCommand
        {
            get
            {
                return _AddCommand;
            }
            set
            {
                _AddCommand = value;
                // Raised on every assignment. The command is assigned only once, in SetupCommands.
                RaisePropertyChanged(() => AddCommand);
            }
        }

        /// <summary>
        /// AddCommandCanExecute
        /// </summary>
        /// <returns>if Command can execute or not</returns>
        private bool AddCommandCanExecute()
        {
            // The && short-circuits, so ProductName is never read when Product is null. A null
            // Product, or a name that is null, empty or only whitespace such as "  ", each give
            // false, and the user gets a message instead of a request.
            var result = Product != null &&
                !string.IsNullOrWhiteSpace(Product.ProductName);

            return result;
        }

        /// <summary>
        /// AddCommandExecute
        /// </summary>
        private void AddCommandExecute()
        {
            // Check if command can execute or not
            if (AddCommandCanExecute())
                AddProduct();
            else
                MessageBox.Show("Please enter a product name.");
        }

        /// <summary>
        /// Product Property
        /// </summary>
        public Product Product
        {
            get
            {
                return _Product;
            }
            set 
            { 
                // Static Equals compares by reference unless Product overrides Equals. An
                // identical or equal value is neither stored nor announced.
                if(!Equals(value, Product))
                {
                    _Product = value;
                    RaisePropertyChanged(() => Product);
                }
            }
        }
        /// <summary>
        /// IsSaving Property
        /// </summary>
        public bool IsSaving
        {
            get
            {
                return _IsSaving;
            }
            set
            {
                // Check if value is different
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    // Raised only when the flag flips, once when an upload starts and once when it
                    // completes.
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }
        #endregion //Properties

        #region Methods
        /// <summary>
        /// AddProduct: Method to call web service to add Product
        /// </summary>
        private void AddProduct()
        {
            // Check if web service request has been initiated
            if(IsSaving)
            {
                // A click during a pending upload is dropped, not queued. The name check runs
                // before this one, so an empty name is reported even while a save is pending.
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
            }
            else
            {
                // Set Flag
                IsSaving = true;

                // Get Web Client
                WebClient wc = WebFactory.ReturnWebClient();

                // Add Event Handler
                wc.UploadStringCompleted += addProduct_wc_uploadStringCompleted;

                // Upload
                wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addProduct/"), JsonConvert.SerializeObject(Product));
            }
        }

        #endregion //Methods

        #region Events

        /// <summary>
        /// addProduct_wc_uploadStringCompleted
        /// handler for Add Product completed
        /// </summary>
        private void addProduct_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Save Flag
            IsSaving = false;

            // Set Web Client
            WebClient wc = (WebClient)sender;

            // Remove Event handler
            wc.UploadStringCompleted -= addProduct_wc_uploadStringCompleted;

            // Check for error
            if (e.Error == null)
            {
                // Get New Product
                Product newProduct = JsonConvert.DeserializeObject<Product>(e.Result);

                // Set Current
                Product = newProduct;
            }
            else
            {
                // Process Error
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }

            // Dispose of local web client
            wc.Dispose();

            // Check if was succefsull
            if (e.Error == null && Product != null && Equals(Product.HasErrors, false))
            {
                // Notify New Product was added
                if(ProductAdded != null)
                {
                    // Notify View
                    ProductAdded(this, EventArgs.Empty);
                }
            }
        }

        #endregion //Event Handlers

        #region Interface Event Implementation
    	
        /// <summary>
        /// ProductAdded Event Handler
        /// </summary>
        public event EventHandler ProductAdded;
    
        #endregion //Interface Event Implementation

        #region IDisposable
        /// <summary>
        /// Calls the MustOverride DoDispose
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            // Check if Disposeable object
            if (disposing)
            {
                // Dispose Commands
                AddCommand.Dispose();
            }
        }
        #endregion
    }
}
