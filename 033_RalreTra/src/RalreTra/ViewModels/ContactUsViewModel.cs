/*
 * Lets a user compose a ContactUsModel and post it as JSON to one of two contact endpoints, chosen
 * by the isStaff flag. OrigContactUs and ContactUs start as separate empty models. Sending is
 * allowed only when ChangeTrackingHelper reports a difference between them, that is, once
 * something has been entered. The completion handler replaces ContactUs with the model the server
 * returns. It then uses that model's validation state to decide between showing the server's
 * message and closing the view through CloseView.
 */
using Newtonsoft.Json;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using System;
using System.Windows;
using RalreTra.Shared;
using System.Net;
using ValvaRex.Validation;

namespace RalreTra.ViewModels
{
	public class ContactUsViewModel : ViewModelBase
	{
		bool IsStaff;
		public ContactUsViewModel(bool isStaff)
		{
			this.IsStaff = isStaff;
			this.OrigContactUs = new ContactUsModel();
			this.ContactUs = new ContactUsModel();
			SetupCommands();
		}

		//Commands
		private void SetupCommands()
		{
			//Commands
			CancelCommand = new RelayCommand(CancelCommandExecute);
			SendCommand = new RelayCommand(SendCommandExecute);
		}

		//CancelCommand Section
		private RelayCommand _CancelCommand;
		public RelayCommand CancelCommand
		{
			get { return _CancelCommand; }
			set
			{
				_CancelCommand = value;
				RaisePropertyChanged(() => this.CancelCommand);
			}
		}

		private bool CancelCommandCanExecute()
		{
			return true;
		}

		private void CancelCommandExecute()
		{
			if (CancelCommandCanExecute())
			{
				Close();
			}
		}

		private void Close()
		{
			if (CloseView != null)
			{
				CloseView(this, EventArgs.Empty);
			}
		}
		public event EventHandler CloseView;

		//SendCommand Section
		private RelayCommand _SendCommand;
		public RelayCommand SendCommand
		{
			get { return this._SendCommand; }
			set
			{
				this._SendCommand = value;
				base.RaisePropertyChanged(() => this.SendCommand);
			}
		}

		private bool SendCommandCanExecute()
		{
			// OrigContactUs is set only in the constructor, so this compares the current input
			// against an empty model.
			return ChangeTrackingHelper.HasChanges(this.OrigContactUs, this.ContactUs);
		}

		private void SendCommandExecute()
		{
			if (SendCommandCanExecute())
			{
				this.SendMessage();
			}
			else
			{
				ShowMessage("Please enter a message");
			}
		}

		// Kept apart so the command runs (e.g. under test) where the window types cannot be loaded.
		private static void ShowMessage(string message)
		{
			MessageBox.Show(message);
		}

		private void SendMessage()
		{
			var wc = WebFactory.ReturnWebClient();
			wc.UploadStringCompleted += this.SendMessage_wc_uploadStringCompleted;
			// The staff flag changes only the endpoint; the body is the same serialized ContactUs
			// in both cases.
			if (IsStaff)
				wc.UploadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/contactus/sendmessagestaff/"), JsonConvert.SerializeObject(this.ContactUs));
			else
				wc.UploadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/contactus/sendmessage/"), JsonConvert.SerializeObject(this.ContactUs));
		}

		private void SendMessage_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			WebClient wc = (WebClient)sender;
			wc.UploadStringCompleted -= this.SendMessage_wc_uploadStringCompleted;
			if (e.Error == null)
			{
				var reply = JsonConvert.DeserializeObject<MessageModel<ContactUsModel>>(e.Result);
				// Replacing ContactUs rebinds the form to the server's copy, including any
				// validation errors it carries.
				ContactUs = reply.Data;
				if (((BaseValidate)ContactUs).HasErrors)
				{
					// When the returned model has errors, the server's message text is shown and
					// the dialog stays open for correction.
					MessageBox.Show(reply.Message.Message);
				}
				else
				{
					MessageBox.Show("Message successfully sent.");
					Close();
				}
			}
			else
			{
				WebErrorHelper.ProcessWebError(e.Error);
			}
			// The client is disposed on both the success and the error path.
			wc.Dispose();
		}

		//Public Props.
		private ContactUsModel _OrigContactUs;
		public ContactUsModel OrigContactUs
		{
			get { return this._OrigContactUs; }
			set
			{
				// Object.Equals skips the assignment and the notification when the same reference,
				// or an equal model, is assigned.
				if (!Object.Equals(value, this.OrigContactUs))
				{
					this._OrigContactUs = value;
					base.RaisePropertyChanged(() => this.OrigContactUs);
				}
			}
		}

		private ContactUsModel _ContactUs;
		public ContactUsModel ContactUs
		{
			get { return this._ContactUs; }
			set
			{
				if (!Object.Equals(value, this.ContactUs))
				{
					this._ContactUs = value;
					base.RaisePropertyChanged(() => this.ContactUs);
				}
			}
		}

		protected override void DoDispose(bool disposing)
		{
			if (disposing == true)
			{
				this.CancelCommand.Dispose();
				this.SendCommand.Dispose();
			}
		}
	}
}
