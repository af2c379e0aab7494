/*
 * Drives the window that emails a lab's results report. GenerateEmail stores the lab id and starts
 * four separate web requests: one each for the representatives, the email itself, the PDF bytes
 * and the report file name. Their completion handlers fill the properties the view binds to. Those
 * replies can arrive in any order, so the PDF bytes, the file name and the ResultsEmail each
 * rebuild the single PDF attachment when they land, and IsSendEnabled turns true only once all
 * three are present. The CC and Bcc collections are bound copies kept in step with
 * ResultsEmail.EmailCC and EmailBcc. Sending uploads ResultsEmail as JSON while a modal progress
 * window blocks, and a null reply counts as success.
 */
using NorvoVio.ClientWindows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.TableMaintenanceWindows;
using NorvoVio.TestSubmissionWindows;
using ClientManagementModule.Shared.Models.Email;
using Newtonsoft.Json;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.Windows.PdfViewer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using LorvaTec.Shared.Validation;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Holds one email being prepared. The view must assign pdfViewer and pdfContainer before
    /// GenerateEmail runs: UpdateReport sets PDFReport to null, and that setter calls LoadPdf,
    /// which casts and uses both.
    /// </summary>
    public class EmailResultsViewModel : ViewModelBase
    {
        #region Private Fields
        private RelayCommandGeneric<string> _RemoveBCCCommand;
        private RelayCommand _AddBCCCommand;
        private RelayCommandGeneric<string> _RemoveCCCommand;
        private RelayCommand _AddCCCommand;
        private RelayCommand _AddBCCWindowCommand;
        private RelayCommand _AddCCWindowCommand;
        private RelayCommand _CloseCommand;
        private RelayCommand _SendCommand;
        private RelayCommand _EditClientCommand;
        private RelayCommand _EditRepCommand;
        private RelayCommand _EditTestCommand;
        private RelayCommand _EditPointsToConsiderCommand;
        /// <summary>
        /// Raw report bytes from GetPDFReport; null while a fetch is pending or after UpdateReport
        /// clears it.
        /// </summary>
        private byte[] _PDFReport;
        private bool _sendToRep;
        /// <summary>
        /// Raw text typed into the add dialogs, before it is split into separate addresses.
        /// </summary>
        private string _bccEmail;
        private string _CCEmail;
        private ResultsEmail _resultsEmail;
        private Representative _rep;
        private IEnumerable<Representative> _reps;
        private int _labId;
        private string _filename;
        private int _Progress;
        private string _Transfered;
        private string _Total;
        /// <summary>
        /// Set by ShowProgress and read by the upload progress handler, which skips its work unless
        /// this holds a ProgressWindow.
        /// </summary>
        private object progressWin;
        /// <summary>
        /// Bound lists shown to the user. The add and remove paths change each of them together
        /// with the matching list on ResultsEmail, so the sent email matches what is displayed.
        /// </summary>
        private ObservableCollection<string> _bcc = new ObservableCollection<string>();
        private ObservableCollection<string> _CC = new ObservableCollection<string>();

        #endregion
        #region Public Fields

        // The view hands in its PdfDocumentView and DocumentContainer. They are held as object (like
        // the progress window) so the class loads (e.g. under test) where WPF cannot be loaded.
        internal object pdfViewer;
        internal object pdfContainer;
        bool IsPDFReport = true;
        #endregion
        #region Contructors

        public EmailResultsViewModel()
        {
            SetupCommands();
        }

        /// <summary>
        /// Entry point; pdfViewer and pdfContainer must already be set. LabId is set first because
        /// every request URL built by the following calls appends it. Each call only starts an
        /// asynchronous request and returns at once, so none of the data is ready when this method
        /// returns.
        /// </summary>
        public void GenerateEmail(int labId)
        {
            LabId = labId;
            // Rep starts as an empty Representative; RemoveCC and AddCCCommandExecute compare
            // addresses against its RepEmail.
            Rep = new Representative();
            LoadRep();
            GetEmailAddress();
            UpdateReport();
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Only execute delegates are passed here, so each Execute method repeats its own
        /// CanExecute check before acting.
        /// </summary>
        private void SetupCommands()
        {
            CloseCommand = new RelayCommand(CloseCommandExecute);
            SendCommand = new RelayCommand(SendCommandExecute);
            EditClientCommand = new RelayCommand(EditClientCommandExecute);
            EditRepCommand = new RelayCommand(EditRepCommandExecute);
            EditTestCommand = new RelayCommand(EditTestCommandExecute);
            EditPointsToConsiderCommand = new RelayCommand(EditPointsToConsiderCommandExecute);
            RemoveBCCCommand = new RelayCommandGeneric<string>(RemoveBCCCommandExecute);
            RemoveCCCommand = new RelayCommandGeneric<string>(RemoveCCCommandExecute);
            AddBCCCommand = new RelayCommand(AddBCCCommandExecute);
            AddBCCWindowCommand = new RelayCommand(AddBCCWindowCommandExecute);
            AddCCCommand = new RelayCommand(AddCCCommandExecute);
            AddCCWindowCommand = new RelayCommand(AddCCWindowCommandExecute);
        }

        #region BCC Commands

        public RelayCommandGeneric<string> RemoveBCCCommand
        {
            get
            {
                return _RemoveBCCCommand;
            }
            set
            {
                _RemoveBCCCommand = value;
                RaisePropertyChanged(() => RemoveBCCCommand);
            }
        }

        private bool RemoveBCCCommandCanExecute(string emailBCC)
        {
            return emailBCC != null;
        }

        /// <summary>
        /// A null address is ignored rather than passed to RemoveBCC.
        /// </summary>
        private void RemoveBCCCommandExecute(string emailBCC)
        {
            if (RemoveBCCCommandCanExecute(emailBCC))
                RemoveBCC(emailBCC);
        }

        /// <summary>
        /// Both lists must lose the address so the sent email matches what the user sees.
        /// </summary>
        private void RemoveBCC(string emailBCC)
        {
            ResultsEmail.EmailBcc.Remove(emailBCC);
            Bcc.Remove(emailBCC);
        }

        public RelayCommand AddBCCCommand
        {
            get
            {
                return _AddBCCCommand;
            }
            set
            {
                _AddBCCCommand = value;
                RaisePropertyChanged(() => AddBCCCommand);
            }
        }


        /// <summary>
        /// Accepts one or many addresses typed at once, validates each, and keeps an address out of
        /// Bcc if it is already in CC.
        /// </summary>
        private void AddBCCCommandExecute()
        {
            bool allAccepted = true;
            // Whitespace-only text passes this check. Every piece is then skipped, nothing is
            // added, allAccepted stays true and the dialog is told to close.
            if (BccEmail != null && BccEmail != "" && BccEmail != string.Empty)
            {
                foreach (var email in Regex.Split(BccEmail, "[(\r\n);]").Distinct().ToArray())
                {
                    if (!string.IsNullOrWhiteSpace(email))
                    {
                        string emailStripped = email.Trim();
                        if (TGRegularExpressions.IsValidEmail(emailStripped))
                        {
                            // An address may sit in only one of CC and Bcc, so the other list is
                            // checked first.
                            if (!CC.Contains(emailStripped))
                            {
                                if (!Bcc.Contains(emailStripped))
                                {
                                    // Accepted addresses are added at once, even if a later piece
                                    // is rejected. A rejection keeps the text and the dialog open,
                                    // so resubmitting the same text then reports these addresses
                                    // as already added.
                                    ResultsEmail.EmailBcc.Add(emailStripped);
                                    Bcc.Add(emailStripped);
                                }
                                else
                                {
                                    allAccepted = false;
                                    // Unlike the CC path, these messages go to MessageBox.Show
                                    // directly rather than through the overridable ShowMessage.
                                    MessageBox.Show("This Email Address " + emailStripped + " has already been added.");
                                }
                            }
                            else
                            {
                                allAccepted = false;
                                MessageBox.Show("This Email Address " + emailStripped + " has already been added in CC.");
                            }
                        }
                        else
                        {
                            allAccepted = false;
                            MessageBox.Show(emailStripped + " is not a valid Email Address! Please enter valid Email Address.");
                        }
                    }
                }
                // CloseBccView is raised only when every piece was accepted; any rejection leaves
                // the typed text in place for correction.
                if (allAccepted == true)
                {
                    BccEmail = "";
                    CloseBccView?.Invoke(this, EventArgs.Empty);
                }
            }
            else
            {
                MessageBox.Show("Please enter valid Email Address.");
            }
        }

        public event EventHandler CloseBccView;

        #endregion

        #region CC Commands

        public RelayCommandGeneric<string> RemoveCCCommand
        {
            get
            {
                return _RemoveCCCommand;
            }
            set
            {
                _RemoveCCCommand = value;
                RaisePropertyChanged(() => RemoveCCCommand);
            }
        }

        private bool RemoveCCCommandCanExecute(string emailCC)
        {
            return emailCC != null;
        }

        private void RemoveCCCommandExecute(string emailCC)
        {
            if (RemoveCCCommandCanExecute(emailCC))
                RemoveCC(emailCC);
        }

        /// <summary>
        /// If the removed address equals Rep.RepEmail, SendToRep is cleared. Its setter then
        /// removes every representative's address from both lists, not only this one.
        /// </summary>
        private void RemoveCC(string emailCC)
        {
            ResultsEmail.EmailCC.Remove(emailCC);
            CC.Remove(emailCC);
            if (HasRep && string.Equals(emailCC, Rep.RepEmail))
            {
                SendToRep = false;
            }
        }

        public RelayCommand AddCCCommand
        {
            get
            {
                return _AddCCCommand;
            }
            set
            {
                _AddCCCommand = value;
                RaisePropertyChanged(() => AddCCCommand);
            }
        }

        /// <summary>
        /// Same splitting, trimming and cross-list rules as AddBCCCommandExecute, with the two
        /// lists swapped and messages routed through ShowMessage.
        /// </summary>
        private void AddCCCommandExecute()
        {
            bool allAccepted = true;
            if (CCEmail != null & CCEmail != "" && CCEmail != string.Empty)
            {
                foreach (var email in Regex.Split(CCEmail, "[(\r\n);]").Distinct().ToArray())
                {
                    if (!string.IsNullOrWhiteSpace(email))
                    {
                        string emailStripped = email.Trim();
                        if (TGRegularExpressions.IsValidEmail(emailStripped))
                        {
                            if (!Bcc.Contains(emailStripped))
                            {
                                if (!CC.Contains(emailStripped))
                                {
                                    ResultsEmail.EmailCC.Add(emailStripped);
                                    CC.Add(emailStripped);
                                }
                                else
                                {
                                    allAccepted = false;
                                    ShowMessage("This Email Address " + emailStripped + " has already been added.");
                                }
                            }
                            else
                            {
                                allAccepted = false;
                                ShowMessage("This Email Address " + emailStripped + " has already been added in Bcc.");
                            }
                        }
                        else
                        {
                            allAccepted = false;
                            ShowMessage(emailStripped + " is not a valid Email Address! Please enter valid Email Address.");
                        }

                        // Runs for every non-blank piece, whether or not it was accepted. A match
                        // with Rep.RepEmail sets SendToRep, whose setter adds each
                        // representative's address that is not yet in CC.
                        if (HasRep)
                        {
                            if (emailStripped.Equals(Rep.RepEmail))
                            {
                                SendToRep = true;
                            }
                        }
                    }
                }
                if (allAccepted == true)
                {
                    CCEmail = "";
                    // Raised only when every piece was accepted, mirroring CloseBccView.
                    CloseCCView?.Invoke(this, EventArgs.Empty);
                }

            }
            else
            {
                ShowMessage("Please enter valid Email Address.");
            }
        }

        public event EventHandler CloseCCView;



        public RelayCommand AddBCCWindowCommand
        {
            get
            {
                return _AddBCCWindowCommand;
            }
            set
            {
                _AddBCCWindowCommand = value;
                RaisePropertyChanged(() => AddBCCWindowCommand);
            }
        }

        private bool AddBCCWindowCommandCanExecute()
        {
            return true;
        }
        private void AddBCCWindowCommandExecute()
        {
            AddBCCWindow();
        }
        /// <summary>
        /// BccEmail is cleared before ShowDialog so the dialog opens empty. ShowDialog blocks until
        /// the dialog closes, and ResultsEmail is then re-raised so bindings on it pick up the
        /// added addresses.
        /// </summary>
        private void AddBCCWindow()
        {
            AddBCCWindow addBCCWindow = new AddBCCWindow(this);
            BccEmail = "";
            addBCCWindow.ShowDialog();
            RaisePropertyChanged(() => ResultsEmail);
        }

        public RelayCommand AddCCWindowCommand
        {
            get
            {
                return _AddCCWindowCommand;
            }
            set
            {
                _AddCCWindowCommand = value;
                RaisePropertyChanged(() => AddCCWindowCommand);
            }
        }

        private bool AddCCWindowCommandCanExecute()
        {
            return true;
        }
        private void AddCCWindowCommandExecute()
        {
            AddCCWindow();
        }
        /// <summary>
        /// Same sequence as AddBCCWindow, for CC.
        /// </summary>
        private void AddCCWindow()
        {
            AddCCWindow addCCWindow = new AddCCWindow(this);
            CCEmail = "";
            addCCWindow.ShowDialog();
            RaisePropertyChanged(() => ResultsEmail);
        }

        #endregion

        public RelayCommand CloseCommand
        {
            get
            {
                return _CloseCommand;
            }
            set
            {
                _CloseCommand = value;
                RaisePropertyChanged(() => CloseCommand);
            }
        }

        private bool CloseCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// The PDF is unloaded before Close is raised, while the viewer is still there to unload
        /// it.
        /// </summary>
        private void CloseCommandExecute()
        {
            UnloadPdf();
            Close?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Close;

        public event EventHandler ReloadTestResults;

        /// <summary>
        /// Clears the old report, then fetches it again. Setting Filename and PDFReport to null can
        /// rebuild an attachment with empty data, so Attachments is nulled afterwards, which keeps
        /// IsSendEnabled false until both replies arrive. GetPDFReport and GetFilename start
        /// separate requests, and their handlers set PDFReport and Filename in whichever order they
        /// finish.
        /// </summary>
        private void UpdateReport()
        {
            Filename = null;
            PDFReport = null;

            if (ResultsEmail != null)
                ResultsEmail.Attachments = null;

            GetPDFReport();
            GetFilename();
        }

        /// <summary>
        /// Rebuilds the one-entry attachment map from whatever Filename and PDFReport hold now. It
        /// is called when either of them changes and when ResultsEmail arrives, so whichever of the
        /// three replies lands last yields the complete attachment. For example, Filename "Lab42"
        /// with 10 000 bytes gives {"Lab42.pdf": those bytes}; with neither set it gives {".pdf":
        /// empty array}.
        /// </summary>
        private void UpdateAttachment()
        {
            // Before GetEmailAddress replies there is no email to attach to; that reply calls this
            // method again.
            if (ResultsEmail == null) return;

            var fileName = string.Empty;

            if (!string.IsNullOrEmpty(Filename)) { fileName = Filename; }

            var data = new byte[] { };
            if (PDFReport != null && PDFReport.Any()) 
            { 
                data = PDFReport; 
            }

            // This method always builds exactly one entry, so the Count check in IsSendEnabled
            // holds whenever it has run; the byte and file name checks there decide readiness.
            var attachment = new Dictionary<string, byte[]> { { fileName + ".pdf", data } };
            ResultsEmail.Attachments = attachment;
        }

        public RelayCommand SendCommand
        {
            get
            {
                return _SendCommand;
            }
            set
            {
                _SendCommand = value;
                RaisePropertyChanged(() => SendCommand);
            }
        }

        private bool SendCommandCanExecute()
        {
            return ResultsEmail != null;
        }

        /// <summary>
        /// Send does nothing until GetEmailAddress has produced a ResultsEmail.
        /// </summary>
        private void SendCommandExecute()
        {
            if (SendCommandCanExecute())
                SendEmail();
        }

        public RelayCommand EditClientCommand
        {
            get
            {
                return _EditClientCommand;
            }
            set
            {
                _EditClientCommand = value;
                RaisePropertyChanged(() => EditClientCommand);
            }
        }

        private bool EditClientCommandCanExecute()
        {
            return ResultsEmail != null;
        }

        /// <summary>
        /// After the modal window closes, the representatives and the report are fetched again;
        /// ResultsEmail and the CC list are not refetched.
        /// </summary>
        private void EditClientCommandExecute()
        {
            if (EditClientCommandCanExecute())
            {
                EditClientWindow editClientWindow = new EditClientWindow(ResultsEmail.ClientId);
                editClientWindow.ShowDialog();
                LoadRep();
                UpdateReport();
            }
        }

        public RelayCommand EditRepCommand
        {
            get
            {
                return _EditRepCommand;
            }
            set
            {
                _EditRepCommand = value;
                RaisePropertyChanged(() => EditRepCommand);
            }
        }

        /// <summary>
        /// Needs at least one loaded representative, yet the window opened below edits Rep.AgentID,
        /// not an entry of Reps.
        /// </summary>
        private bool EditRepCommandCanExecute()
        {
            return HasRep;
        }

        private void EditRepCommandExecute()
        {
            if (EditRepCommandCanExecute())
            {
                EditRepresentativeWindow editRepresentativeWindow = new EditRepresentativeWindow(Rep.AgentID);
                editRepresentativeWindow.ShowDialog();
                UpdateReport();
            }
        }

        public RelayCommand EditTestCommand
        {
            get
            {
                return _EditTestCommand;
            }
            set
            {
                _EditTestCommand = value;
                RaisePropertyChanged(() => EditTestCommand);
            }
        }

        private bool EditTestCommandCanExecute()
        {
            return ResultsEmail != null;
        }

        /// <summary>
        /// After the edit window closes, only the report and file name are fetched again.
        /// </summary>
        private void EditTestCommandExecute()
        {
            if (EditTestCommandCanExecute())
            {
                EditTestWindow editTestWindow = new EditTestWindow(LabId);
                editTestWindow.ShowDialog();
                UpdateReport();
            }
        }

        public RelayCommand EditPointsToConsiderCommand
        {
            get { return _EditPointsToConsiderCommand; }
            set
            {
                _EditPointsToConsiderCommand = value;
                RaisePropertyChanged(() => EditPointsToConsiderCommand);
            }
        }



        private bool EditPointsToConsiderCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// The window loads its data for LabId before ShowDialog, and the report is fetched again
        /// once it closes.
        /// </summary>
        private void EditPointsToConsiderCommandExecute()
        {
            if (EditPointsToConsiderCommandCanExecute())
            {
                SubmissionPointsToConsiderWindow editTestWindow = new SubmissionPointsToConsiderWindow();
                editTestWindow.LoadSubmissionPointsToConsider(LabId);
                editTestWindow.ShowDialog();
                UpdateReport();
            }
        }



        /// <summary>
        /// Computed with no setter, so it raises no change notice of its own; the PDFReport setter
        /// and the GetEmailAddress handler raise it by hand.
        /// </summary>
        public bool IsSendEnabled
        {
            get
            {
                return PDFReport != null
                       && PDFReport.Count() != 0 //Report was generated
                       && !string.IsNullOrWhiteSpace(Filename) //Report Name was generated                                                             
                       && ResultsEmail != null //There was no error generating the json for the email
                       && ResultsEmail.Attachments != null //An attachment was created
                       && ResultsEmail.Attachments.Count > 0 //At least one attachment was created
                    ;
            }
        }

        /// <summary>
        /// WebBrowserVisible and PDFBrowserVisible are exact opposites: the PDF view shows as soon
        /// as any bytes are set, even an empty array.
        /// </summary>
        public Visibility WebBrowserVisible
        {
            get
            {
                if (PDFReport != null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility PDFBrowserVisible
        {
            get
            {
                if (PDFReport == null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// No equality check: every assignment, including null over null, reloads the viewer and
        /// rebuilds the attachment.
        /// </summary>
        public byte[] PDFReport
        {
            get
            {
                return _PDFReport;
            }
            set
            {
                _PDFReport = value;

                // LoadPdf reads _PDFReport, so the field has to be written before it is called.
                LoadPdf();
                UpdateAttachment();

                RaisePropertyChanged(() => PDFReport);
                // By name, so the setter runs where WPF's Visibility type cannot be loaded (e.g.
                // under test).
                RaisePropertyChanged(nameof(PDFBrowserVisible));
                RaisePropertyChanged(nameof(WebBrowserVisible));
                RaisePropertyChanged(() => IsSendEnabled);
            }
        }

        /// <summary>
        /// Turning this on adds each representative's address to both lists unless either list
        /// already has it. Turning it off removes each representative's address from both. Both
        /// branches use ResultsEmail, so it has to be loaded before this flag changes.
        /// </summary>
        public bool SendToRep
        {
            get { return _sendToRep; }
            set
            {
                // The equality check stops RemoveCC and AddCCCommandExecute from adding or
                // removing the addresses again when the flag already has that value.
                if (!Equals(value, SendToRep))
                {
                    _sendToRep = value;
                    RaisePropertyChanged(() => SendToRep);

                    if (value)
                    {
                        // With no representatives loaded, turning this on only changes the flag.
                        if (HasRep)
                        {
                            foreach (Representative rep in Reps)
                            {
                                if (!CC.Contains(rep.RepEmail) && !ResultsEmail.EmailCC.Contains(rep.RepEmail))
                                {
                                    ResultsEmail.EmailCC.Add(rep.RepEmail);
                                    CC.Add(rep.RepEmail);
                                }
                            }
                        }
                    }
                    else if (Reps != null)
                    {
                        foreach (Representative rep in Reps)
                        {
                            ResultsEmail.EmailCC.Remove(rep.RepEmail);
                            CC.Remove(rep.RepEmail);
                        }
                    }
                }
            }
        }
        public ObservableCollection<string> Bcc
        {
            get { return _bcc; }
            set
            {
                if (!Equals(value, Bcc))
                {
                    _bcc = value;
                    RaisePropertyChanged(() => Bcc);
                }
            }
        }

        public string BccEmail
        {
            get { return _bccEmail; }
            set
            {
                if (!Equals(value, BccEmail))
                {
                    _bccEmail = value;
                    RaisePropertyChanged(() => BccEmail);
                }
            }
        }
        public ObservableCollection<string> CC
        {
            get { return _CC; }
            set
            {
                if (!Equals(value, CC))
                {
                    _CC = value;
                    RaisePropertyChanged(() => CC);
                }
            }
        }

        public string CCEmail
        {
            get { return _CCEmail; }
            set
            {
                if (!Equals(value, CCEmail))
                {
                    _CCEmail = value;
                    RaisePropertyChanged(() => CCEmail);
                }
            }
        }

        public ResultsEmail ResultsEmail
        {
            get { return _resultsEmail; }
            set
            {
                if (!Equals(value, ResultsEmail))
                {
                    _resultsEmail = value;
                    RaisePropertyChanged(() => ResultsEmail);
                }
            }
        }

        public Representative Rep
        {
            get { return _rep; }
            set
            {
                if (!Equals(value, Rep))
                {
                    _rep = value;
                    RaisePropertyChanged(() => Rep);
                }
            }
        }

        public IEnumerable<Representative> Reps
        {
            get { return _reps; }
            set
            {
                if (!Equals(value, Reps))
                {
                    _reps = value;
                    RaisePropertyChanged(() => Reps);
                }
            }
        }

        /// <summary>
        /// True once LoadRep's reply contains at least one representative; that handler raises it
        /// by hand.
        /// </summary>
        public bool HasRep
        {
            get { return Reps != null && Reps.Any(); }
        }

        public int LabId
        {
            get { return _labId; }
            set
            {
                if (!Equals(value, LabId))
                {
                    _labId = value;
                    RaisePropertyChanged(() => LabId);
                }
            }
        }

        /// <summary>
        /// A new name rebuilds the attachment key; null and empty both give ".pdf".
        /// </summary>
        public string Filename
        {
            get { return _filename; }
            set
            {
                if (!Equals(value, Filename))
                {
                    _filename = value;
                    UpdateAttachment();
                    RaisePropertyChanged(() => Filename);
                }
            }
        }

        public int Progress
        {
            get { return _Progress; }
            set
            {
                if (!Equals(value, Progress))
                {
                    _Progress = value;
                    RaisePropertyChanged(() => Progress);
                }
            }
        }

        public string Transfered
        {
            get { return _Transfered; }
            set
            {
                if (!Equals(value, Transfered))
                {
                    _Transfered = value;
                    RaisePropertyChanged(() => Transfered);
                }
            }
        }

        public string Total
        {
            get { return _Total; }
            set
            {
                if (!Equals(value, Total))
                {
                    _Total = value;
                    RaisePropertyChanged(() => Total);
                }
            }
        }

        /// <summary>
        /// Serializes ResultsEmail as UTF-8 JSON and uploads it. The completion handler is attached
        /// before the upload starts and before ShowProgress adds its own, so it runs first.
        /// </summary>
        private void SendEmail()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.UploadDataCompleted += wc_UploadEmail_UploadDataCompleted;
            var resultsEmailData = JsonConvert.SerializeObject(ResultsEmail);
            var bytes = new UTF8Encoding().GetBytes(resultsEmailData);
            // UploadDataAsync returns at once; ShowProgress then blocks in a modal loop until the
            // upload completes.
            wc.UploadDataAsync(WebFactory.BuildUri("api/email/SendEmail/"), bytes);
            ShowProgress(wc);
        }

        /// <summary>
        /// The upload's events reach this thread only once ShowDialog runs its loop, so the window
        /// made here gets every progress report. ShowDialog blocks until the upload completes: the
        /// handler added here closes it after the completed handler. Kept apart so the email is
        /// sent (e.g. under test) where the window types cannot be loaded.
        /// </summary>
        protected virtual void ShowProgress(WebClient wc)
        {
            progressWin = new ProgressWindow(wc) { Status = "Sending Email" };
            wc.UploadProgressChanged += wc_UploadProgressChanged;
            wc.UploadDataCompleted += (s, e) => ((ProgressWindow)progressWin).Close();
            ((ProgressWindow)progressWin).ShowDialog();
        }

        /// <summary>
        /// Overridable so messages can be captured where no window can be shown; the Bcc path does
        /// not go through it.
        /// </summary>
        protected virtual void ShowMessage(string message, string caption = "")
        {
            MessageBox.Show(message, caption);
        }

        /// <summary>
        /// Uses double division so partial progress is not lost: 512 of 2048 bytes gives 0.25 * 100
        /// = 25, where integer division would give 0.
        /// </summary>
        private void wc_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            // The local shadows the field; the as-cast yields null when no ProgressWindow was
            // made, and the update is then skipped.
            var progressWin = this.progressWin as ProgressWindow;
            if (progressWin != null)
            {
                progressWin.Progress = (double)e.BytesSent / e.TotalBytesToSend * 100;
                progressWin.Transfered = MarkupImage.BytesValueToString(e.BytesSent);
                progressWin.Total = MarkupImage.BytesValueToString(e.TotalBytesToSend);
            }
        }

        /// <summary>
        /// The server's reply is read as a ResultsEmail. A body that deserializes to null means the
        /// email was sent; any other object is an email returned with an error.
        /// </summary>
        private void wc_UploadEmail_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            // The cancelled branch and the normal branch both dispose the client; the progress
            // window, closed after this, releases the blocked ShowDialog in ShowProgress.
            WebClient wc = (WebClient)sender;

            if (e.Cancelled)
            {
                ShowMessage("Email cancelled.");
            }
            else
            {
                wc.UploadDataCompleted -= wc_UploadEmail_UploadDataCompleted;

                if (e.Error == null)
                {
                    ResultsEmail data = JsonConvert.DeserializeObject<ResultsEmail>(Encoding.UTF8.GetString(e.Result));
                    // The returned object replaces ResultsEmail even on success, where it becomes
                    // null, and Send's guard then refuses to send again.
                    ResultsEmail = data;

                    if (data == null)
                    {
                        ShowMessage("Results Successfully Sent", "Success");
                        Close?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        ShowMessage("Error Sending Email", "Error");
                        // On failure the report is fetched again, which rebuilds the attachment on
                        // the returned ResultsEmail.
                        UpdateReport();
                    }
                }
                else
                {
                    WebErrorHelper.ProcessWebError(e.Error);
                }
            }
            wc.Dispose();
        }

        /// <summary>
        /// Fetches every representative for the lab. Reps feeds HasRep and SendToRep, but Rep is
        /// not set from it.
        /// </summary>
        private void LoadRep()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadRep_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/Lookupmaintenance/RepresentativesByLabID/?labId=" + LabId));
        }

        void LoadRep_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LoadRep_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                Reps = JsonConvert.DeserializeObject<IEnumerable<Representative>>(e.Result);
                // HasRep depends on Reps and has no setter, so its change notice is raised here.
                RaisePropertyChanged(() => HasRep);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Fetches the ResultsEmail for the lab as JSON; its handler also fills the bound CC list.
        /// </summary>
        private void GetEmailAddress()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += GetEmail_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/email/GetEmailAddresses/?labId=" + LabId));
        }

        void GetEmail_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= GetEmail_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                ResultsEmail = JsonConvert.DeserializeObject<ResultsEmail>(e.Result);
                // The PDF or file name may already have arrived, so the attachment is rebuilt now
                // that there is an email to hold it.
                UpdateAttachment();
                RaisePropertyChanged(() => IsSendEnabled);
                // The bound CC list is filled from the server's list without touching
                // ResultsEmail.EmailCC, which already holds these addresses; CC is not cleared
                // first.
                if (ResultsEmail.EmailCC.Any())
                {
                    foreach (string address in ResultsEmail.EmailCC)
                    {
                        CC.Add(address);
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }     

        private void GetPDFReport()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadDataCompleted += GetPDF_wc_DownloadDataCompleted;
            wc.DownloadDataAsync(WebFactory.BuildUri("api/email/GetPDFReport/?labId=" + LabId));
        }

        void GetPDF_wc_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadDataCompleted -= GetPDF_wc_DownloadDataCompleted;
            if (e.Error == null)
            {
                // Goes through the setter so the viewer, the attachment and the send state all
                // update.
                PDFReport = e.Result;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        /// <summary>
        /// Virtual so tests can skip the viewer. UnloadPdf runs first and also removes the
        /// LayoutUpdated handler, so subscribing again below never stacks handlers. The tooltip
        /// takes Filename as it is now; a name that arrives later does not update it.
        /// </summary>
        protected virtual void LoadPdf()
        {
            var pdfViewer = (PdfDocumentView)this.pdfViewer;
            UnloadPdf();
            ((DocumentContainer)pdfContainer).IsInMDIMaximizedState = true;
            pdfViewer.ToolTip = Filename;

            // Null bytes leave the viewer empty, as happens during UpdateReport.
            if (_PDFReport != null)
            {
                pdfViewer.Load(new MemoryStream(_PDFReport));
            }

            pdfViewer.LayoutUpdated += PdfViewer_LayoutUpdated;
        }

        /// <summary>
        /// Fires on every layout pass; once a document is loaded it raises the zoom to at least 50
        /// percent, so 35 becomes 50 while 80 is left alone.
        /// </summary>
        void PdfViewer_LayoutUpdated(object sender, EventArgs e)
        {
            var pdfViewer = (PdfDocumentView)this.pdfViewer;
            if (pdfViewer.IsLoaded)
            {
                if (pdfViewer.ZoomPercentage < 50)
                {
                    pdfViewer.ZoomTo(50);
                }
            }
        }

        /// <summary>
        /// Removing a handler that was never added does nothing, so this can run before any load,
        /// as it does on the first LoadPdf. Unload is called only while a document is loaded.
        /// </summary>
        protected virtual void UnloadPdf()
        {
            var pdfViewer = (PdfDocumentView)this.pdfViewer;
            pdfViewer.LayoutUpdated -= PdfViewer_LayoutUpdated;
            if (pdfViewer.IsLoaded ) 
            {
                pdfViewer.Unload();
            }       
        }

        /// <summary>
        /// The reply is a JSON string literal, so it is deserialized rather than used as is: a body
        /// holding Lab42 in quotes becomes Lab42 without them.
        /// </summary>
        private void GetFilename()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += GenerateFilename_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/clientreport/generatefilename/?labId=" + LabId));
        }

        void GenerateFilename_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= GenerateFilename_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                Filename = JsonConvert.DeserializeObject<string>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Disposes the close and send commands when disposing is true; nothing else is released
        /// here.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                CloseCommand?.Dispose();
                SendCommand?.Dispose();

            }
        }
        #endregion
    }
}
