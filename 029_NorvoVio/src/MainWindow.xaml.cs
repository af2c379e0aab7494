/*
 * Serves as the application's hub window: each menu or button handler opens another window,
 * usually as a modal dialog. Many handlers first ask the user to choose an agent, or a country,
 * and pass the chosen id to the next window. The view model is read from DataContext and disposed
 * when the window closes. Logout ends the web session, shows a login window able to build a fresh
 * hub, and closes this one. Test submission loops through client search and an inactive-client
 * prompt until a usable client is chosen or the user gives up.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NorvoVio.ClientWindows;
using NorvoVio.StaffWindows;
using NorvoVio.TestSubmissionWindows;
using NorvoVio.ViewModels;
using LorvaTec.Shared;
using RalreTra.Controls;
using RalreTra.Login;
using RalreTra.Shared;
using MarkupWindowLibrary.Markup;
using NorvoVio.Markup;


namespace NorvoVio
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : CysavelWindow
	{
		/// <summary>
		/// Returns null when DataContext is unset or holds another type, so every caller must check
		/// for null, as MainWindow_Closed does.
		/// </summary>
		private MainWindowViewModel vm
		{
			get
			{
				return DataContext as MainWindowViewModel;
			}
		}

		public MainWindow()
		{
			InitializeComponent();

			// These subscriptions must follow InitializeComponent, because the named controls
			// MnuLogout, BtnOpenMarkup and BtnReferredSamples are created only when the XAML is
			// loaded.
			Loaded += MainWindow_Loaded;
			Closed += MainWindow_Closed;
			MnuLogout.Click += MnuLogout_Click;
			BtnOpenMarkup.Click += BtnOpenMarkup_Click;
			BtnReferredSamples.Click += BtnReferredSamples_Click;
		}

		void MainWindow_Closed(object sender, EventArgs e)
		{
			// The null check covers a DataContext that was never set to a MainWindowViewModel;
			// disposal runs on Closed, after the window has gone, so nothing on screen still uses
			// the view model.
			if (vm != null)
			{
				vm.Dispose();
			}
		}

		void MnuLogout_Click(object sender, RoutedEventArgs e)
		{
			// The session is ended before the login window appears, so the next login starts a new
			// session rather than reusing the old one.
			WebFactory.Logout();
			// The factory lambda builds a brand-new MainWindow after a successful login, since
			// this instance is closed a few lines below and cannot be shown again.
			var loginWindow = new LoginWindow(true,
			  () =>
			  {
				  return new MainWindow();
			  }, false);
			// Under WPF's default OnLastWindowClose shutdown mode, showing the login window before
			// closing this one keeps a window open, so the application does not exit in between.
			loginWindow.Show();
			Close();
		}

        void BtnOpenMarkup_Click(object sender, RoutedEventArgs e)
        {
            // The manager decides when to invoke the callback and which sample id it supplies;
            // each invocation opens its own modal EditSampleWindow, constructed with false, for
            // that id.
            SampleMarkupManager.AutoRetrieveSampleMarkup(new Action<int>((id) =>
            {
                var win = new TestSubmissionWindows.EditSampleWindow(false);
                // The sample must be loaded before ShowDialog, because ShowDialog blocks until the
                // user closes the editor.
                win.LoadExistingSample(id);
                win.ShowDialog();
            }));
        }

        void BtnReferredSamples_Click(object sender, RoutedEventArgs e)
        {
            // Opened modally, so the hub stays blocked until the markup controller window is
            // closed.
            MarkupControllerWindow win = new MarkupControllerWindow();
            win.ShowDialog();
        }

		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{

		}

		private void TestSubmission(object sender, RoutedEventArgs e)
		{
			// Only a positive id opens AddNewTestWindow; any result of zero or less is ignored and
			// nothing further opens.
			var clientid = SearchForActiveClientID();
			if (clientid > 0)
			{
				AddNewTestWindow win = new AddNewTestWindow(clientid);
				win.ShowDialog();
			}
		}

		/// <summary>
		/// Loops on the current search window's ClientActive flag. A cancelled search (null or
		/// false result) breaks out at once. A confirmed active client ends the loop through its
		/// condition. A confirmed inactive client triggers ClientInactiveWindow: a true result
		/// breaks out and returns that inactive client's id, while any other result starts a fresh
		/// search. Example: the user picks inactive client 42 and declines the prompt, then picks
		/// active client 7; the method returns 7.
		/// </summary>
		private int SearchForActiveClientID()
		{
			var win = new SearchClientWindow(false);
			while (!win.ClientActive)
			{
				var val = win.ShowDialog();
				if (val != null && val.Value)
				{
					if (!win.ClientActive)
					{
						ClientInactiveWindow inwin = new ClientInactiveWindow(win.ClientId);
						if (inwin.ShowDialog().Value) break;
						// A new search window is needed because a WPF window cannot be shown again
						// once it has closed.
						win = new SearchClientWindow(false); 
					}
				}
				else break;
			}
			// After a cancelled search this is whatever ClientId the last search window holds
			// without a selection, and TestSubmission relies on it not being positive.
			return win.ClientId;
		}

		private void EditClientClick(object sender, RoutedEventArgs e)
		{
			SearchClientWindow win = new SearchClientWindow(false);
			// Only a confirmed search opens the editor, which receives the chosen ClientId.
			if (win.ShowDialog().Value)
			{
				EditClientWindow win2 = new EditClientWindow(win.ClientId);
				win2.ShowDialog();
			}
		}

		private void GeneralClientReportClick(object sender, RoutedEventArgs e)
		{
			GeneralClientReportWindow win = new GeneralClientReportWindow();
			// Show rather than ShowDialog makes this report modeless, so the hub stays usable
			// while it is open; the usage, rejected-sample and staff reports follow the same
			// pattern.
			win.Show();
		}

		private void UsageReportClick(object sender, RoutedEventArgs e)
		{
			UsageReportWindow win = new UsageReportWindow();
			win.Show();
		}

		private void RejectedSamplesReportClick(object sender, RoutedEventArgs e)
		{
			RejectedReportWindow win = new RejectedReportWindow();
			win.Show();
		}

		private void AllTestSubmissions(object sender, RoutedEventArgs e)
		{
			TestSubmissionsClientsWindow win = new TestSubmissionsClientsWindow();
			win.ShowDialog();
		}

		private void RegisterClientButtonClick(object sender, RoutedEventArgs e)
		{
			// Agent-first pattern used by many handlers below: GetValueOrDefault(false) treats a
			// null or false dialog result as a cancel, so the follow-up window opens only for a
			// confirmed agent and receives its AgentID.
			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				// The second constructor argument is passed as null here.
				RegisterClientWindow win = new RegisterClientWindow(agtsel.AgentID, null);
				win.ShowDialog();
			}
		}

        private void EditAnimalType_Click(object sender, RoutedEventArgs e)
        {
			// Opens with no agent selection, unlike the agent-scoped maintenance windows.
			TableMaintenanceWindows.EditAnimalTypeWindow win = new TableMaintenanceWindows.EditAnimalTypeWindow();
			win.ShowDialog();
        }

        private void EditSampleTypeRate_Click(object sender, RoutedEventArgs e)
        {
			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				TableMaintenanceWindows.EditSampleTypeRateWindow win = new TableMaintenanceWindows.EditSampleTypeRateWindow(agtsel.AgentID);
				win.ShowDialog();
			}
        }

        private void EditSampleTypeDiscount_Click(object sender, RoutedEventArgs e)
        {
			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				TableMaintenanceWindows.EditSampleTypeDiscountWindow win = new TableMaintenanceWindows.EditSampleTypeDiscountWindow(agtsel.AgentID);
				win.ShowDialog();
			}
        }

        private void EditAnimalTypeSampleType_Click(object sender, RoutedEventArgs e)
        {
			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				TableMaintenanceWindows.EditAnimalTypeSampleTypeWindow win = new TableMaintenanceWindows.EditAnimalTypeSampleTypeWindow(agtsel.AgentID);
				win.ShowDialog();

			}        
		}

        private void EditStockClass_Click(object sender, RoutedEventArgs e)
        {
			TableMaintenanceWindows.EditStockClassWindow win = new TableMaintenanceWindows.EditStockClassWindow();
			win.ShowDialog();
        }

        private void EditBreed_Click(object sender, RoutedEventArgs e)
        {
			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				TableMaintenanceWindows.EditBreedWindow win = new TableMaintenanceWindows.EditBreedWindow(agtsel.AgentID);
				win.ShowDialog();
			}        
		}

        private void EditDrench_Click(object sender, RoutedEventArgs e)
        {

			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				// This editor comes from the TestSubmissionWindows namespace rather than
				// TableMaintenanceWindows, but it still takes the selected agent's id.
				NorvoVio.TestSubmissionWindows.EditDrenchWindow win = new TestSubmissionWindows.EditDrenchWindow(agtsel.AgentID);
				win.ShowDialog();
			}
        }

        private void EditDrenchSmartDrench_Click(object sender, RoutedEventArgs e)
        {

			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				TableMaintenanceWindows.EditDrenchSmartDrenchWindow win = new TableMaintenanceWindows.EditDrenchSmartDrenchWindow(agtsel.AgentID);
				win.ShowDialog();
			}        
		}

        private void EditProduct_Click(object sender, RoutedEventArgs e)
        {
			// Opens directly; products are not scoped by agent here, whereas company-product and
			// animal-type-product maintenance below first ask for an agent.
			TableMaintenanceWindows.EditProductWindow win = new TableMaintenanceWindows.EditProductWindow();
			win.ShowDialog();
        }

        private void EditCompany_Click(object sender, RoutedEventArgs e)
        {
			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				TableMaintenanceWindows.EditCompanyWindow win = new TableMaintenanceWindows.EditCompanyWindow(agtsel.AgentID);
				win.ShowDialog();
			}        
		}

        private void EditCompanyProduct_Click(object sender, RoutedEventArgs e)
        {
			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				TableMaintenanceWindows.EditCompanyProductWindow win = new TableMaintenanceWindows.EditCompanyProductWindow(agtsel.AgentID);
				win.ShowDialog();
			}        
		}

        private void EditAnimalTypeProduct_Click(object sender, RoutedEventArgs e)
        {
			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				TableMaintenanceWindows.EditAnimalTypeProductWindow win = new TableMaintenanceWindows.EditAnimalTypeProductWindow(agtsel.AgentID);
				win.ShowDialog();
			}
		}

        private void EditAgents_Click(object sender, RoutedEventArgs e)
        {
			TableMaintenanceWindows.EditAgentWindow win = new TableMaintenanceWindows.EditAgentWindow();
			win.ShowDialog();
        }

        private void EditICDParameters_Click(object sender, RoutedEventArgs e)
        {
			TableMaintenanceWindows.EditICDParametersWindow win = new TableMaintenanceWindows.EditICDParametersWindow();
			win.ShowDialog();
        }

        private void EditRep_Click(object sender, RoutedEventArgs e)
        {
			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				TableMaintenanceWindows.EditRepresentativeWindow win = new TableMaintenanceWindows.EditRepresentativeWindow(agtsel.AgentID);
				win.ShowDialog();
			}        
		}

        private void MarkupDelegation_Click(object sender, RoutedEventArgs e)
        {
			// Opens modally with no agent or country chosen first.
			TableMaintenanceWindows.StaffMarkupDelegationWindow win = new TableMaintenanceWindows.StaffMarkupDelegationWindow();
			win.ShowDialog();

        }

        private void EditCompanyServiceType_Click(object sender, RoutedEventArgs e)
        {
			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				TableMaintenanceWindows.EditCompanyServiceTypeWindow win = new TableMaintenanceWindows.EditCompanyServiceTypeWindow(agtsel.AgentID);
				win.ShowDialog();


			}        
		}

        private void EditServiceType_Click(object sender, RoutedEventArgs e)
        {
			TableMaintenanceWindows.EditServiceTypeWindow win = new TableMaintenanceWindows.EditServiceTypeWindow();
			win.ShowDialog();
        }

        private void EditServiceTypeAnimalType_Click(object sender, RoutedEventArgs e)
        {
			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				TableMaintenanceWindows.EditServiceTypeAnimalTypeWindow win = new TableMaintenanceWindows.EditServiceTypeAnimalTypeWindow(agtsel.AgentID);
				win.ShowDialog();
			}
        }

        private void EditSampleType_Click(object sender, RoutedEventArgs e)
        {
			TableMaintenanceWindows.EditSampleTypeWindow win = new TableMaintenanceWindows.EditSampleTypeWindow();
			win.ShowDialog();
        }
          		
        private void EditMob_Click(object sender, RoutedEventArgs e)
        {
			TableMaintenanceWindows.EditMobWindow win = new TableMaintenanceWindows.EditMobWindow();
			win.ShowDialog();
        }

        private void EditStaff(object sender, RoutedEventArgs e)
        {
			NorvoVio.StaffWindows.SearchStaffWindow win = new NorvoVio.StaffWindows.SearchStaffWindow();
			// Only a confirmed staff search opens EditStaffWindow, which receives the selected
			// StaffId.
			if (win.ShowDialog().Value)
			{
				NorvoVio.StaffWindows.EditStaffWindow win2 = new NorvoVio.StaffWindows.EditStaffWindow(win.StaffId);
				win2.ShowDialog();
			}
        }

        private void RegisterStaff_Click(object sender, RoutedEventArgs e)
        {
			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				// New staff registration is tied to the agent chosen in the preceding dialog.
				NorvoVio.StaffWindows.RegisterStaffWindow win = new NorvoVio.StaffWindows.RegisterStaffWindow(agtsel.AgentID);
				win.ShowDialog();
			}
        }

        private void EditIndividual_Click(object sender, RoutedEventArgs e)
        {
			TableMaintenanceWindows.EditIndividualWindow win = new TableMaintenanceWindows.EditIndividualWindow();
			win.ShowDialog();
        }

        private void SuperSearch(object sender, RoutedEventArgs e)
        {
			// Whatever text is in BarcodeTextBox, including an empty string, is handed to the
			// search window as its starting input.
			var win = new SearchWindows.SearchAllWindow(BarcodeTextBox.Text);
			win.ShowDialog();
        }

        private void ResultsReport(object sender, RoutedEventArgs e)
        {
			var win = new Reports.ExportResultsRecommendationWindow();
			// The export window must be confirmed first; its LabId then selects what
			// EmailResultsWindow works on.
			if(win.ShowDialog().Value)
			{
				var win2 = new NorvoVio.ClientWindows.EmailResultsWindow(win.LabId);
				win2.ShowDialog();
			}
        }

        private void Invoicing(object sender, RoutedEventArgs e)
        {
			// Invoicing and monthly reporting open modally, unlike the general reports, which use
			// Show.
			var win = new Reports.ServiceTypeInvoiceWindow();
			win.ShowDialog();
        }

        private void MonthlyReporting(object sender, RoutedEventArgs e)
        {
			var win = new Reports.MonthlyReportWindow();
			win.ShowDialog();
        }


        private void GeneralStaffReportClick(object sender, RoutedEventArgs e)
        {
            GeneralStaffReportWindow win = new GeneralStaffReportWindow();
            win.Show();
        }

        private void EditAnimalTypeParticleType_Click(object sender, RoutedEventArgs e)
        {

        }

        private void EditParticleType_Click(object sender, RoutedEventArgs e)
        {
            TableMaintenanceWindows.EditParticleTypeWindow win = new TableMaintenanceWindows.EditParticleTypeWindow();
            win.ShowDialog();
        }

        private void EditLabels_Click(object sender, RoutedEventArgs e)
        {
			TableMaintenanceWindows.EditLabelWindow win = new TableMaintenanceWindows.EditLabelWindow();
			win.ShowDialog();
        }

        private void EditICDRecord_Click(object sender, RoutedEventArgs e)
        {
            TableMaintenanceWindows.EditICDRecordWindow win = new TableMaintenanceWindows.EditICDRecordWindow();
            win.ShowDialog();
        }

        private void EditStockCondition_Click(object sender, RoutedEventArgs e)
        {
            TableMaintenanceWindows.EditStockConditionsWindow win = new TableMaintenanceWindows.EditStockConditionsWindow();
            win.ShowDialog();
        }

        private void EditDisclaimer_Click(object sender, RoutedEventArgs e)
        {
            TableMaintenanceWindows.EditDisclaimerWindow win = new TableMaintenanceWindows.EditDisclaimerWindow();
            win.ShowDialog();
        }

        private void EditParticleTypeGroup_Click(object sender, RoutedEventArgs e)
        {
            TableMaintenanceWindows.ParticleTypeGroupsWindow win = new TableMaintenanceWindows.ParticleTypeGroupsWindow();
            win.ShowDialog();
        }

        private void EditEventTypes_Click(object sender, RoutedEventArgs e)
        {
            // The event-type editor comes from AnimalHealthManagementModule rather than
            // TableMaintenanceWindows.
            AnimalHealthManagementModule.MobEventTypeWindow mobEventType = new AnimalHealthManagementModule.MobEventTypeWindow();
            mobEventType.ShowDialog();
        }

        private void ExportClientDetails(object sender, RoutedEventArgs e)
        {
            var win = new Reports.ExportClientDetailsByProductWindow();
            win.ShowDialog();
        }

        private void EditGenericPointsToConsider_Click(object sender, RoutedEventArgs e)
        {
			var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
			if (agtsel.ShowDialog().GetValueOrDefault(false))
			{
				// Generic points to consider are kept per agent, so this editor is built with the
				// chosen AgentID.
				TableMaintenanceWindows.EditGenericPointsToConsiderWindow win = new TableMaintenanceWindows.EditGenericPointsToConsiderWindow(agtsel.AgentID);
				win.ShowDialog();
			}
        }

        private void MaintainCountryPerm_Click(object sender, RoutedEventArgs e)
        {
            // Country maintenance opens directly; subscription maintenance below first asks for a
            // country.
            TableMaintenanceWindows.EditCountryWindow win = new TableMaintenanceWindows.EditCountryWindow();
            win.ShowDialog();
        }

        private void SubscriptionMaintenancePerm_Click(object sender, RoutedEventArgs e)
        {
            // Country-first variant of the selection pattern: a cancelled or null result from
            // SelectCountryWindow skips the editor, and a confirmed one passes its CountryId.
            TableMaintenanceWindows.SelectCountryWindow selectCountryWindowWin = new TableMaintenanceWindows.SelectCountryWindow();
            if (selectCountryWindowWin.ShowDialog().GetValueOrDefault(false))
            {
                TableMaintenanceWindows.EditSubscriptionTypeWindow win = new TableMaintenanceWindows.EditSubscriptionTypeWindow(selectCountryWindowWin.CountryId);
                win.ShowDialog();
            }
        }

        private void ChemicalMaintenance_Click(object sender, RoutedEventArgs e)
        {
            TableMaintenanceWindows.ChemicalMaintenanceWindow wnd = new TableMaintenanceWindows.ChemicalMaintenanceWindow();
            wnd.ShowDialog();
        }

        private void AnimalTypeDrenchMaintenance_Click(object sender, RoutedEventArgs e)
        {
            var agtsel = new NorvoVio.TableMaintenanceWindows.SelectAgentWindow();
            if (agtsel.ShowDialog().GetValueOrDefault(false))
            {
                // The drench maintenance window for animal types is scoped to the agent chosen
                // just before.
                TableMaintenanceWindows.AnimalTypeDrenchMaintenanceWindow wnd = new TableMaintenanceWindows.AnimalTypeDrenchMaintenanceWindow(agtsel.AgentID);
                wnd.ShowDialog();
            }
        }

        private void DefaultDecisionSupportMaintenance_Click(object sender, RoutedEventArgs e)
        {
            // Default decision support settings open without choosing an agent or country first.
            TableMaintenanceWindows.DefaultDecisionSupportWindow wnd = new TableMaintenanceWindows.DefaultDecisionSupportWindow();
            wnd.ShowDialog();
        }
    }
}
