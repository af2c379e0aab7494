/*
 * Lets the user pick a product, fetches the clients linked to it from the web API, saves them as
 * an Excel workbook or a CSV file, and then opens the saved file. The constructor wires
 * ExportCommand and starts an asynchronous download of the product list into Products.
 * ExportCommand requires SelectedProduct and then requests that product's clients. When that
 * response arrives, the handler fills Clients and, if any came back, runs
 * ExportDataCommandExecute, which asks for a file name and writes the chosen format. IsExporting
 * is the shared flag that refuses a second export while one is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Newtonsoft.Json;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class ExportClientDetailsViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Set just before the save dialog opens and cleared once the file is written or the dialog
        /// is cancelled; while it is true, ExportDataCommandExecute shows a wait message and does
        /// nothing else.
        /// </summary>
        private bool _IsExporting;
        private RelayCommand _ExportCommand;
        #endregion

        public ExportClientDetailsViewModel()
        {
            SetupCommands();
            // The product download only starts here and completes later, so Products stays null
            // until its response is handled.
            LoadLookups();
        }

        private void LoadLookups()
        {
            LoadProducts();
        }

        private void SetupCommands()
        {
            ExportCommand = new RelayCommand(ExportCommandExecute);
        }

        #region Properties

        public bool IsExporting
        {
            get { return _IsExporting; }
            set
            {
                if (value != IsExporting)
                {
                    _IsExporting = value;
                    RaisePropertyChanged(() => IsExporting);
                }
            }
        }
        public RelayCommand ExportCommand
        {
            get { return _ExportCommand; } set { _ExportCommand = value; RaisePropertyChanged(() => ExportCommand); }
        }
        private void ExportCommandExecute()
        {
            // LoadClients builds its request from SelectedProduct.ProductID, so nothing is fetched
            // without a selection.
            if (SelectedProduct == null)
            {
                MessageBox.Show("Please select a Product");
                return;
            }

            // This only starts the download; the save dialog and file writing happen later in
            // loadClients_wc_DownloadStringCompleted, once the clients have arrived.
            LoadClients();
        }

        private ProductCollection _Products;

        public ProductCollection Products
        {
            get { return _Products; }
            set
            {
                if (!Equals(value, Products))
                {
                    _Products = value;
                    RaisePropertyChanged(() => Products);
                }
            }
        }

        private Product _SelectedProduct;

        public Product SelectedProduct
        {
            get { return _SelectedProduct; }
            set
            {
                if (!Equals(value, SelectedProduct))
                {
                    _SelectedProduct = value;
                    RaisePropertyChanged(() => SelectedProduct);
                }
            }
        }

        private ObservableCollection<ProductClientDetailsView> _Clients;

        public ObservableCollection<ProductClientDetailsView> Clients
        {
            get { return _Clients; }
            set
            {
                if (!Equals(value, Clients))
                {
                    _Clients = value;
                    RaisePropertyChanged(() => Clients);
                }
            }
        }

        private RelayCommand _ExportDataCommand;

        public RelayCommand ExportDataCommand
        {
            get { return _ExportDataCommand; }
            set
            {
                _ExportDataCommand = value;
                RaisePropertyChanged(() => ExportDataCommand);
            }
        }

        /// <summary>
        /// Checks the loaded product list rather than Clients, so it is true as soon as the product
        /// lookup has succeeded.
        /// </summary>
        private bool ExportDataCommandCanExecute()
        {
            return Products != null;
        }

        private void ExportDataCommandExecute()
        {
            if (ExportDataCommandCanExecute())
            {
                // Refuses to start while an earlier export is still under way, for example when
                // another client download completes during a save.
                if (IsExporting)
                {
                    MessageBox.Show("Exporting in progress. " + Environment.NewLine + "Please wait.");
                    return;
                }

                IsExporting = true;
                var saveFileDialog1 = new SaveFileDialog();

                // The suggested name joins the product name, a fixed phrase and today's short
                // date; slashes from the date become dashes so that the name holds no path
                // separators.
                saveFileDialog1.FileName = (SelectedProduct.ProductName + " associated client details " + DateTime.Now.ToShortDateString()).Replace("/","-");

                saveFileDialog1.Filter = "Excel documents (.xlsx)|*.Xlsx|Comma Seperated Values (.csv)|*.csv";

                if (saveFileDialog1.ShowDialog() == true)
                {
                    // FilterIndex is one-based and follows the order of entries in Filter: 1 is
                    // the Excel entry and 2 is the CSV entry.
                    if (saveFileDialog1.FilterIndex == 1)
                    {
                        try
                        {
                            ExportDataXlsx(saveFileDialog1.FileName);
                        }
                        finally
                        {
                            // Cleared in finally so that a failed write does not block every later
                            // export; when the write throws, the exception skips the Process.Start
                            // that follows.
                            IsExporting = false;
                        }
                        // Opens the saved workbook with whatever program the system associates
                        // with its extension.
                        Process.Start(saveFileDialog1.FileName);
                    }
                    else if (saveFileDialog1.FilterIndex == 2)
                    {
                        using (var stream = new StreamWriter(saveFileDialog1.FileName))
                        {
                            // With no clients the CSV file is still created, left empty, and
                            // opened.
                            if (Clients != null && Clients.Count != 0)
                            {
                                ExportCollectionAsCSV.WriteToFile(stream, Clients);
                            }

                            IsExporting = false;
                            Process.Start(saveFileDialog1.FileName);
                        }
                    }
                }
                else
                {
                    // Cancelling the dialog clears the flag so the next export is not refused.
                    IsExporting = false;
                    return;
                }
            }
            else
            {
                MessageBox.Show("There is no client data to export");
            }
        }

        /// <summary>
        /// Builds a single-sheet workbook with a header row in row 1 and one row per entry of
        /// Clients from row 2 on, so Clients must not be null here. The worksheet is filled and
        /// saved first. The Sheets list is added to the workbook afterwards and names the sheet,
        /// linking to it by the relationship id of its part.
        /// </summary>
        private void ExportDataXlsx(string filename)
        {
            using (var document = SpreadsheetDocument.Create(filename, SpreadsheetDocumentType.Workbook))
            {
                document.AddWorkbookPart();
                document.WorkbookPart.Workbook = new Workbook();

                document.WorkbookPart.AddNewPart<WorksheetPart>();
                document.WorkbookPart.WorksheetParts.First().Worksheet = new Worksheet();

                SheetData sheetData = new SheetData();
                document.WorkbookPart.WorksheetParts.First().Worksheet.AppendChild(sheetData);

                // Cells are placed by position, so these header labels must stay in the same order
                // as the seven values built for each client below.
                var v = new List<string>() { "Client", "PropertyName", "ClientEmail", "CompanyName", "ClientPhone", "ClientFax", "FarmLocation" };
                var row = CreateNewRow(1, v.ToArray());
                sheetData.AppendChild(row);
                var i = 2;
                foreach (var clientExport in Clients)
                {
                    // A null field is written as the text N/A, so every data row has all seven
                    // cells, matching the header.
                    var clientName = clientExport.ClientName == null ? "N/A" : clientExport.ClientName.ToString();
                    var propertyName = clientExport.PropertyName == null ? "N/A" : clientExport.PropertyName.ToString();
                    var clientEmail = clientExport.ClientEmail == null ? "N/A" : clientExport.ClientEmail.ToString();
                    var companyName = clientExport.CompanyName == null ? "N/A" : clientExport.CompanyName.ToString();
                    var clientPhone = clientExport.ClientPhone == null ? "N/A" : clientExport.ClientPhone.ToString();
                    var clientFax = clientExport.ClientFax == null ? "N/A" : clientExport.ClientFax.ToString();
                    var farmLocation = clientExport.FarmLocation == null ? "N/A" : clientExport.FarmLocation.ToString();

                    v = new List<string>() { clientName, propertyName, clientEmail, companyName, clientPhone, clientFax, farmLocation };
                    row = CreateNewRow(i, v.ToArray());
                    sheetData.AppendChild(row);
                    i++;
                }
                document.WorkbookPart.WorksheetParts.First().Worksheet.Save();

                document.WorkbookPart.Workbook.AppendChild(new Sheets());

                // Id ties this sheet entry to the worksheet part created above, and Name is the
                // tab label shown as Client Data.
                document.WorkbookPart.Workbook.GetFirstChild<Sheets>().AppendChild(new Sheet()
                {
                    Id = document.WorkbookPart.GetIdOfPart(document.WorkbookPart.WorksheetParts.First()),
                    SheetId = 1,
                    Name = "Client Data"
                });
                document.WorkbookPart.Workbook.Save();
            }
        }

        /// <summary>
        /// Builds one row of inline-string cells, one per value, with columns starting at A. Each
        /// column letter is the character with code 65 plus the position, so position 0 gives A and
        /// position 6 gives G; this yields single letters only, which covers 26 columns. Example:
        /// rowIndex 2 with seven values gives cells A2 through G2.
        /// </summary>
        private static Row CreateNewRow(int rowIndex, params string[] data)
        {
            var row = new Row { RowIndex = (UInt32)rowIndex };
            for (int i = 0; i < data.Length; i++)
            {
                string refs = ((char)(65 + i)).ToString();
                // An inline string keeps the text in the cell itself, so the workbook needs no
                // shared string table part.
                var cell = new Cell { DataType = CellValues.InlineString, CellReference = refs + rowIndex.ToString() };
                Text t = new Text { Text = data[i] };
                InlineString inlineString = new InlineString();
                inlineString.AppendChild(t);
                cell.AppendChild(inlineString);
                row.AppendChild(cell);
            }

            return row;
        }

        private void LoadProducts()
        {
            var wc = WebFactory.ReturnWebClient();
            // The handler is subscribed before the download starts, so the completion cannot be
            // missed.
            wc.DownloadStringCompleted += Products_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Products/"));
        }

        void Products_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            // Each completion handler unsubscribes and disposes the client it was given, so each
            // web client serves exactly one request.
            wc.DownloadStringCompleted -= Products_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                Products = JsonConvert.DeserializeObject<ProductCollection>(e.Result);
            }
            else
            {
                // On failure Products keeps its earlier value, which is null on the first load.
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        private void LoadClients()
        {
            if (SelectedProduct == null)
            {
                return;
            }

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += loadClients_wc_DownloadStringCompleted;
            // The product id goes in the query string, and the response is deserialized as a JSON
            // array of client detail rows.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/ClientReport/returnClientsByProduct/?productId=" + SelectedProduct.ProductID));
        }

        void loadClients_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= loadClients_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // Replaces Clients with a new collection rather than refilling the old one, so
                // bindings receive a property change.
                Clients = JsonConvert.DeserializeObject<ObservableCollection<ProductClientDetailsView>>(e.Result);

                if (Clients.Any())
                {
                    // The export starts directly from this response handler, so the save dialog
                    // appears as soon as the data is back.
                    ExportDataCommandExecute();
                }
                else
                {
                    MessageBox.Show("No clients were found");
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }
        #endregion Properties

        #region IDisposable Members

        /// <summary>
        /// Disposes ExportCommand when disposing is true; nothing else is released here.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                ExportCommand.Dispose();
            }
        }
        #endregion
    }
}
