/*
 * A WinForms panel that drives a measurement device through an IxvoTra.API.LanviZa instance and
 * edits that instance's MeldatroProperties. Init builds the buttons, labels, focus-height list and
 * checkbox only when the instance is already set through TheLanviZa, and UpdateProperties then
 * copies the properties into those controls. Button clicks call into the API. The API's events
 * come back through theLanviZa_TheMeldatroEventHandler, which updates the status labels and opens
 * or closes small floating dialogs that wait for a cassette or offer calibration results. The
 * waitingForCassetteStarted flag and the single cancelForm field are shared by the click handlers,
 * the event handler and those dialogs, and two static helpers read and write the settings as XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ElbeRen;
using ElbeRen.Async;
using ElbeRen.IO;

using IxvoTra.API;

using LanviZa;

using IxvoTra.Camera;


namespace IxvoTra.UserControls
{
	public class LanviZaUserControl : UserControlBase
	{
		private Button buttonTakeMeasurement;
		private Button buttonGetStatus;
		private Button buttonAbort;
		private Button buttonEject;
		private Label labelCameraStatus;
		private Label labelCassetteStatus;
		private Label labelInitialWait;
		private Label labelAfterMoveWait;
		private Label labelIllumValue;
		private Label labelManualFocusHeights;
		private ListBox listViewManualFocusHeights;
		private ContextMenuStrip listboxContextMenu;
		private Button buttonSettingsDefault;
		private Button buttonSettingsSave;
		private Button buttonCalibrateSystem;
		private Button buttonCaptureHotPixelImage;
		private CheckBox focusStackCheckBox;

		/// <summary>
		/// Holds whichever floating dialog was opened last; each Show method overwrites it with a
		/// new form, and CloseCancelForm and the accept button close whatever it holds at that
		/// moment.
		/// </summary>
		private Form cancelForm;


		/// <summary>
		/// Set by the measurement, calibration and hot-pixel buttons so that the next
		/// CassetteResetToStart event opens a waiting dialog; cleared when any dialog built here
		/// closes, and again by CloseCancelForm.
		/// </summary>
		private bool waitingForCassetteStarted = false;

		private IxvoTra.API.LanviZa theLanviZa; 

		/// <summary>
		/// Sample-name box of the non-calibrating waiting dialog, created anew each time that
		/// dialog is built and read by CloseWaitingForCassetteMessage.
		/// </summary>
		private TextBox cancelFormTextBox;
		/// <summary>
		/// Save-path label of that same waiting dialog, filled from MicroscopeImage.SavePath when
		/// the dialog is built.
		/// </summary>
		private Label tempLabelSavePath;

        /// <summary>
        /// Used by the Save Settings button, and by SaveSettings when it is given no name;
        /// SaveSettings resolves it against the executable's directory.
        /// </summary>
        private const string DefaultFileName = "MeldatroProperties.xml";

		public LanviZaUserControl()
		{
		}

        public LanviZaUserControl(String aName)
            : base (aName)
        {
        }

        /// <summary>
        /// Builds a fallback from MeldatroProperties.GetDefault, with images saved locally, a 10 s
        /// initial wait and a 5 s after-move wait, and passes it as the default to
        /// NorrotraSerializer.LoadFromXmlIfExists. The name is used exactly as given and is not
        /// resolved against the executable directory as SaveSettings does. Any exception is logged
        /// and shown in a message box, and the method then returns null, so callers must handle a
        /// null result.
        /// </summary>
        public static MeldatroProperties LoadFromFileIfExist(string fileName)
        {
            try
            {
                MeldatroProperties def = MeldatroProperties.GetDefault();
                def.SaveImagesLocally = true;
                def.WaitTimeBeforeMeasuremntInitialSec = 10;
                def.WaitTimeBeforeMeasuremntAfterMoveSec = 5;
                
                MeldatroProperties props = (MeldatroProperties)NorrotraSerializer.LoadFromXmlIfExists(fileName, def);
                

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.SETTING, "Loading MeldatroProperties from: " + fileName);
                // Logs the whole resulting object as XML at DEBUG level, so the effective values,
                // fallback values included, can be checked.
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.DEBUG, ("MeldatroProperties: ").AddNewLine() + NorrotraSerializer.SerializeObjectToXml(props));

                return props;
            }
            catch (Exception e)
            {
                MessageHandler.Instance.ExceptionOccured("LoadFromFileIfExist(" + fileName + "): ", e);
                MessageBox.Show("Error: read/write settings file: " + fileName + " " + e);
            }

            return null;
        }

        public static void SaveSettings(string fileName, MeldatroProperties someMeldatroProperties)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = DefaultFileName;
            }
            // Path.Combine returns the second argument unchanged when it is rooted, so an absolute
            // fileName is kept; a relative one, such as the default, ends up in the executable's
            // directory.
            fileName = System.IO.Path.Combine(MessageHandler.GetExecutableDirectory(), fileName);

            // There is no catch here, unlike the loader, so a serializer error reaches the caller,
            // which for the Save Settings button is the click handler.
            NorrotraSerializer.SaveToXml(fileName, someMeldatroProperties);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.SETTING, "Saved MeldatroProperties to: " + fileName);
        }

        /// <summary>
        /// The API this panel drives. Setting it subscribes the panel to the API's events and
        /// hands the panel the API's core, which builds the panel's controls.
        /// </summary>
        public IxvoTra.API.LanviZa TheLanviZa
        {
            get
            {
                return this.theLanviZa;
            }
            set
            {
                // Assigning null only clears the field; the core handed over earlier and any
                // earlier subscription stay as they were.
                this.theLanviZa = value;
                if (this.theLanviZa != null)
                {
                    this.theLanviZa.TheMeldatroEventHandler += theLanviZa_TheMeldatroEventHandler;
                    this.TheMeldatroCore = this.theLanviZa.TheMeldatroCore;
                }
            }
        }

        /// <summary>
        /// Writes the checkbox state straight into the live properties; UpdateProperties unhooks
        /// this handler while it sets the box from stored values.
        /// </summary>
        void FocusStackCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.theLanviZa.Properties.FocusStackImages = focusStackCheckBox.Checked;
        }

		void ButtonSettingsDefaultClick(object sender, EventArgs e)
		{
            // Uses plain GetDefault values, without the local-save and wait-time overrides that
            // LoadFromFileIfExist applies, then refreshes every control from them.
            this.theLanviZa.Properties = MeldatroProperties.GetDefault();
            UpdateProperties();
		}
		
		void ButtonSettingsSaveClick(object sender, EventArgs e)
		{
			// Always writes DefaultFileName, which SaveSettings places in the executable's
			// directory.
			SaveSettings(DefaultFileName, theLanviZa.Properties);
		}

        void ButtonCalibrateSystem(object sender, EventArgs e)
        {
            // The flag is raised before the call, so a CassetteResetToStart event reported during
            // calibration finds it set and opens a waiting dialog.
            this.waitingForCassetteStarted = true;
            theLanviZa.CalibrateSystem();
        }

        void ButtonCaptureHotPixelImage(object sender, EventArgs e)
        {
            // As with calibration, the flag goes up first so the cassette-reset event opens a
            // waiting dialog for the hot-pixel capture.
            this.waitingForCassetteStarted = true;
            theLanviZa.CaptureHotPixelImage();
        }


        void ListViewManualFocusHeightsMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // IndexFromPoint returns -1 when the pointer is below the last row, and assigning
                // -1 clears the selection, so the Opening handler then builds the no-selection
                // menu.
                this.listViewManualFocusHeights.SelectedIndex = this.listViewManualFocusHeights.IndexFromPoint(e.Location);
                if (this.listViewManualFocusHeights.SelectedIndex != -1)
                {
                    listboxContextMenu.Show();
                }
            }
        }

        /// <summary>
        /// Rebuilds the menu on every opening from the current selection. With no row selected, a
        /// non-empty list offers Add, Clear and Sort, and an empty list offers only Add. With a row
        /// selected it offers Remove, Add above, Add below, Change, Clear and Sort.
        /// </summary>
        void ListboxContextMenuOpening(object sender, CancelEventArgs e)
        {
            listboxContextMenu.Items.Clear();

            if (this.listViewManualFocusHeights.SelectedItem == null)
            {
                if (this.listViewManualFocusHeights.Items.Count > 0)
                {
                    // The selection is null, so the item text is just "Add ". SelectedIndex is -1
                    // when the item is clicked, and AddBelowToList turns that into an append: with
                    // 3 entries, the new value goes to index 3.
                    this.AddMenuItem("Add " + this.listViewManualFocusHeights.SelectedItem, delegate(object s, EventArgs args)
                    {
                        this.AddBelowToList(this.listViewManualFocusHeights.SelectedIndex);
                    });
                

                    this.AddMenuItem("Clear List", delegate(object s, EventArgs args)
                    {
                        this.ClearList();
                    });

                    this.AddMenuItem("Sort List", delegate(object s, EventArgs args)
                    {
                        this.SortList();
                    });


                }
                else
                {
                    // On an empty list AddAboveToList maps -1 to 0, so the first value becomes the
                    // only entry.
                    this.AddMenuItem("Add " + this.listViewManualFocusHeights.SelectedItem, delegate(object s, EventArgs args)
                    {
                        this.AddAboveToList(this.listViewManualFocusHeights.SelectedIndex);
                    });
                }

                return;
            }

            if (this.listViewManualFocusHeights.Items.Count > 0)
            {
                // Each delegate reads SelectedItem or SelectedIndex when it is clicked, not when
                // the menu was built.
                this.AddMenuItem("Remove " + this.listViewManualFocusHeights.SelectedItem, delegate(object s, EventArgs args)
                {
                    this.RemoveFromList(this.listViewManualFocusHeights.SelectedItem);
                });

                this.AddMenuItem("Add above " + this.listViewManualFocusHeights.SelectedItem, delegate(object s, EventArgs args)
                {
                    this.AddAboveToList(this.listViewManualFocusHeights.SelectedIndex);
                });

                this.AddMenuItem("Add below " + this.listViewManualFocusHeights.SelectedItem, delegate(object s, EventArgs args)
                {
                    this.AddBelowToList(this.listViewManualFocusHeights.SelectedIndex);
                });

                this.AddMenuItem("Change " + this.listViewManualFocusHeights.SelectedItem, delegate(object s, EventArgs args)
                {
                    this.ChangeToList(this.listViewManualFocusHeights.SelectedIndex);
                });

                this.AddMenuItem("Clear List", delegate(object s, EventArgs args)
                {
                    this.ClearList();
                });

                this.AddMenuItem("Sort List", delegate(object s, EventArgs args)
                {
                    this.SortList();
                });

                
			}
            else
            {
                this.AddMenuItem("Add " + this.listViewManualFocusHeights.SelectedItem, delegate(object s, EventArgs args)
                {
                    this.AddAboveToList(this.listViewManualFocusHeights.SelectedIndex);
                });
            }

		}

        private void AddMenuItem(string title, EventHandler eventHandler)
        {
            // Creates an item with the given text, no image, and the handler run on click, and
            // appends it after the items added so far.
            System.Windows.Forms.ToolStripMenuItem item = new System.Windows.Forms.ToolStripMenuItem(title, null, eventHandler);
            this.listboxContextMenu.Items.Add(item);
        }

        void SortList()
        {
            // Sorts the stored list, then UpdateProperties rebuilds the listbox from it, so both
            // keep the same order.
            this.theLanviZa.Properties.ManualFocusHeights.Sort();
            this.UpdateProperties();
        }

        /// <summary>
        /// Clears the listbox and the stored list together so their positions stay aligned; the
        /// index-based edits below rely on that alignment.
        /// </summary>
        void ClearList()
        {
            this.listViewManualFocusHeights.Items.Clear();
            this.theLanviZa.Properties.ManualFocusHeights.Clear();
        }

        void RemoveFromList(object selectedItem)
        {
            // The listbox removes by value, taking the first entry equal to the selected one. The
            // stored list is given the same value, unboxed to int, which works because every entry
            // is added as an int.
            this.listViewManualFocusHeights.Items.Remove(selectedItem);
            this.theLanviZa.Properties.ManualFocusHeights.Remove((int)selectedItem);

           
        }

        void ChangeToList(int selectedIndex)
        {
            // No selection falls back to the first row. Both collections are written at the same
            // index, so changing row 2 to 150 puts 150 at index 2 in each.
            if (selectedIndex < 0)
            {
                selectedIndex = 0;
            }
           
            IntegerPickerForm f = new IntegerPickerForm();
            f.Text = "Manual focus height:";
            // The picker opens before the API is checked, so if the API or its properties are
            // missing, the chosen value is dropped.
            if (f.ShowDialog() == DialogResult.OK)
            {
                if (this.theLanviZa != null && this.theLanviZa.Properties != null)
                {
                    int theInt = f.TheInteger();
                    this.listViewManualFocusHeights.Items[selectedIndex] = theInt;
                    this.theLanviZa.Properties.ManualFocusHeights[selectedIndex] = theInt;
                }
            }
        }

        /// <summary>
        /// Inserts at the selected index, so the new value lands above the selected row, which
        /// moves down one place; with no selection the value goes to the top.
        /// </summary>
        void AddAboveToList(int selectedIndex)
        {
            if (selectedIndex < 0)
            {
                selectedIndex = 0;
            }

            IntegerPickerForm f = new IntegerPickerForm();
            f.Text = "Manual focus height:";
            if (f.ShowDialog() == DialogResult.OK)
            {
                if (this.theLanviZa != null && this.theLanviZa.Properties != null)
                {
                    int theInt = f.TheInteger();
                    this.listViewManualFocusHeights.Items.Insert(selectedIndex, theInt);
                    this.theLanviZa.Properties.ManualFocusHeights.Insert(selectedIndex, theInt);
                }
            }
        }

        void AddBelowToList(int selectedIndex)
        {
            if (selectedIndex < 0)
            {
                // No selection becomes Count-1, so the insert at index+1 appends: with 3 entries,
                // -1 becomes 2 and the value goes to index 3. On an empty list -1 stays -1 and the
                // insert is at 0.
                selectedIndex = this.listViewManualFocusHeights.Items.Count - 1;
            }
           
            IntegerPickerForm f = new IntegerPickerForm();
            f.Text = "Manual focus height:";
            if (f.ShowDialog() == DialogResult.OK)
            {
                if (this.theLanviZa != null && this.theLanviZa.Properties != null)
                {
                    int theInt = f.TheInteger();
                    this.listViewManualFocusHeights.Items.Insert(selectedIndex + 1, theInt);
                    this.theLanviZa.Properties.ManualFocusHeights.Insert(selectedIndex + 1, theInt);
                }
            }
        }

        /// <summary>
        /// Opens on a single click, unlike the two wait labels, which need a double click.
        /// </summary>
        void LabelIllumValueClick(object sender, MouseEventArgs e)
        {
            IntegerPickerForm f = new IntegerPickerForm();
            f.Text = "Illumination value of the well [0-255]";
            if (f.ShowDialog() == DialogResult.OK)
            {
                if (this.theLanviZa != null && this.theLanviZa.Properties != null)
                {
                    int illVal = f.TheInteger();
                    // Values outside 0 to 255 are ignored without a message; entering 300 leaves
                    // both the stored value and the label unchanged.
                    if (illVal >= 0 && illVal <= 255)
                    {
                        this.theLanviZa.Properties.IlluminationValue = illVal;
                        this.UpdateProperties();
                    }
                }
            }
        }

        void LabelAfterMoveWaitMouseDoubleClick(object sender, MouseEventArgs e)
        {
            IntegerPickerForm f = new IntegerPickerForm();
            f.Text = "Time to wait after move before capture [sec]";
            if (f.ShowDialog() == DialogResult.OK)
            {
                if (this.theLanviZa != null && this.theLanviZa.Properties != null)
                {

                    // There is no range check here, so any integer the picker returns is stored as
                    // the after-move wait.
                    this.theLanviZa.Properties.WaitTimeBeforeMeasuremntAfterMoveSec = f.TheInteger();
                    this.UpdateProperties();
                }
            }
        }

        void LabelInitialWaitMouseDoubleClick(object sender, MouseEventArgs e)
        {
            IntegerPickerForm f = new IntegerPickerForm();
            f.Text = "Initial time to wait after before capture [sec]";
            if (f.ShowDialog() == DialogResult.OK)
            {
                if (this.theLanviZa != null && this.theLanviZa.Properties != null)
                {

                    // Like the after-move wait, the initial wait is stored unchecked, and the
                    // label is then refreshed.
                    this.theLanviZa.Properties.WaitTimeBeforeMeasuremntInitialSec = f.TheInteger();
                    this.UpdateProperties();

                }
            }
        }


        /// <summary>
        /// Copies the properties into every editable control: the three value labels, the
        /// focus-height list and the checkbox. Does nothing while the API or its properties are
        /// missing.
        /// </summary>
        void UpdateProperties()
        {
            if (this.theLanviZa != null && this.theLanviZa.Properties != null)
            {
                labelInitialWait.Text = "Initial wait: " + this.theLanviZa.Properties.WaitTimeBeforeMeasuremntInitialSec.ToString() + " sec";
                labelAfterMoveWait.Text = "After move wait: " + this.theLanviZa.Properties.WaitTimeBeforeMeasuremntAfterMoveSec.ToString() + " sec";
                labelIllumValue.Text = "Illumination [0-255]: " + this.theLanviZa.Properties.IlluminationValue.ToString();

                // Rebuilding from scratch makes the listbox mirror the stored list position for
                // position, which the index-based edit methods depend on.
                this.listViewManualFocusHeights.Items.Clear();
                foreach (int focusHeight in this.theLanviZa.Properties.ManualFocusHeights)
                {
                    this.listViewManualFocusHeights.Items.Add(focusHeight);
                }


                // Unhooking keeps this programmatic assignment from running
                // FocusStackCheckBoxCheckedChanged, which would write the value straight back into
                // the properties.
                this.focusStackCheckBox.CheckedChanged -= FocusStackCheckBoxCheckedChanged;
                this.focusStackCheckBox.Checked = this.theLanviZa.Properties.FocusStackImages;
                this.focusStackCheckBox.CheckedChanged += FocusStackCheckBoxCheckedChanged;
            }
        }

		void ButtonGetStatusClick(object sender, EventArgs e)
		{
			if (theLanviZa != null)
			{
				this.theLanviZa.Status();
			}
		}
		
		void ButtonTakeMeasurementClick(object sender, EventArgs e)
		{
			if (theLanviZa != null)
			{
                // Raised before TakeMeasurement so that a cassette reset reported during the call
                // opens the waiting dialog with the sample-name box.
                this.waitingForCassetteStarted = true;
                this.theLanviZa.TakeMeasurement();
			}
		}
		
		private void UpdateCassetteState(string aStatus)
		{
			labelCassetteStatus.Text = "Cassette state: " + aStatus;
		}
		
		private void UpdateCameraState(string aStatus)
		{
			labelCameraStatus.Text = "Camera state: " + aStatus;
		}
		
		void ButtonAbortCassetteClick(object sender, EventArgs e)
		{
			if (theLanviZa != null)
			{
                // This button is the only panel control that MicroBusy leaves enabled.
                this.theLanviZa.AbortTakeMeasurement();
			}
		}
		
		void ButtonEjectCassetteClick(object sender, EventArgs e)
		{
			if (this.theLanviZa != null)
			{
                this.theLanviZa.EjectCassette();
			}
		}

        /// <summary>
        /// Reacts to the API's events; every branch hands its UI work to Async.UI instead of
        /// touching controls directly, and event types not listed are ignored.
        /// </summary>
        private void theLanviZa_TheMeldatroEventHandler(object sender, MeldatroEventArgs args)
        {

            switch (args.EventType)
            {
                
                // The waiting dialog opens only for runs started from this panel. The core's
                // Calibrating flag picks the variant, and the calibrating one has no sample-name
                // box.
                case MeldatroConstants.EventTypes.CassetteResetToStart:
                    if (waitingForCassetteStarted)
                    {
						if (this.theMeldatroCore.Calibrating)
						{
							Async.UI(() => this.ShowWaitingForCassetteMessageCalibrating(), this, true);
						}
						else
						{
	                     	Async.UI(() => this.ShowWaitingForCassetteMessage(), this, true);
						}
                    }
                    break;

                // A detected cassette closes the waiting dialog; the non-calibrating close also
                // stores the typed sample name.
                case MeldatroConstants.EventTypes.DetectedCassette:
                    if (waitingForCassetteStarted)
                    {
						if (this.theMeldatroCore.Calibrating)
						{
							Async.UI(() => this.CloseWaitingForCassetteMessageCalibrating(), this, true);
						}
						else
						{
							Async.UI(() => this.CloseWaitingForCassetteMessage(), this, true);
						}
                    }
                    break;
                // An event of this type closes the dialog exactly as a detected cassette does.
                case MeldatroConstants.EventTypes.MeldatroCore:
                    if (waitingForCassetteStarted)
                    {

						if (this.theMeldatroCore.Calibrating)
						{
							Async.UI(() => this.CloseWaitingForCassetteMessageCalibrating(), this, true);
						}
						else
						{
							Async.UI(() => this.CloseWaitingForCassetteMessage(), this, true);
						}
                    }
                    break;
                case MeldatroConstants.EventTypes.CameraDriveState:
                    Async.UI(() => this.UpdateCameraState(args.Message), this, true);
                    break;
                case MeldatroConstants.EventTypes.CassetteStates:
                    Async.UI(() => this.UpdateCassetteState(args.Message), this, true);
				    break;
				// Not gated by waitingForCassetteStarted, so results are offered whenever the core
				// reports that calibration is done.
				case MeldatroConstants.EventTypes.CalibrateDone:
					Async.UI(() => this.ShowAcceptCalibrationResults(), this, true);
					break;
            }
        }

        
		
		private void CloseWaitingForCassetteMessage()
		{
			// Copies the typed sample name into MicroscopeImage before the dialog closes; this
			// relies on ShowWaitingForCassetteMessage having created cancelFormTextBox.
			MicroscopeImage.SampleName = cancelFormTextBox.Text;
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.DEBUG, "CloseWaitingForCassetteMessage: SampleName: " + MicroscopeImage.SampleName + " SavePath: " + MicroscopeImage.SavePath);
			this.CloseCancelForm();
		}
		
		
		private void CloseWaitingForCassetteMessageCalibrating()
		{
			MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.DEBUG, "CloseWaitingForCassetteMessage");
			
			this.CloseCancelForm();
		}
		
		/// <summary>
		/// Same layout as ShowWaitingForCassetteMessage but without the sample-name box and the
		/// save-path label, which is why calibrating runs close through
		/// CloseWaitingForCassetteMessageCalibrating.
		/// </summary>
		private void ShowWaitingForCassetteMessageCalibrating()
		{
			int width = 400;
			cancelForm = new Form() { Size = new Size(width , 200), Text = "Waiting for Cassette",  TopMost = true };

			FlowLayoutPanel flowLayoutPanel1 = new FlowLayoutPanel() {Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown};

			Label newLabel = GetLabel("Please insert Cassette", width - 20);
			newLabel.Height = 40;
			// Every way of closing, whether Cancel or the window's close box, runs
			// CancelFormFormClosing, which cancels the core's cassette wait and clears the flag.
			cancelForm.FormClosing += CancelFormFormClosing;
			
			Button cancelButton2 = GetButton("Cancel", width - 20);
			cancelButton2.Margin = new Padding(10);
			cancelButton2.Click += ButtonCancelFormCancelClick;	
			
			cancelForm.Controls.Add(flowLayoutPanel1);
			
			flowLayoutPanel1.Controls.Add(newLabel);
			flowLayoutPanel1.Controls.Add(cancelButton2);


			// Show is modeless, so this method returns at once and later events can close the
			// dialog.
			cancelForm.Show();
			
		}
		
		/// <summary>
		/// Builds one of two dialogs from the core's calibration results. On failure it lists both
		/// well centers and the camera center, with only Cancel. Otherwise it asks for acceptance:
		/// it lists well and camera centers for VersionOne hardware and only the camera center for
		/// other versions, with Cancel and Accept Values.
		/// </summary>
		private void ShowAcceptCalibrationResults()
		{
			int width = 400;
			
			if (this.theMeldatroCore.theCalibrationResults.Failed)
			{
				cancelForm = new Form() { Size = new Size(width , 200), Text = "The Calibration failed!",  TopMost = true };

				FlowLayoutPanel flowLayoutPanel1 = new FlowLayoutPanel() {Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown};
	
				Label newLabel = GetLabel("Results from the failed calibration: ", width - 20);
				newLabel.Height = 40;
				
				Label resLabel = GetLabel("W1: " + TheMeldatroCore.theCalibrationResults.Well1Res.CenterPos.ToString() 
				+ " W2: " + TheMeldatroCore.theCalibrationResults.Well2Res.CenterPos.ToString()
				+ " Camera: " + TheMeldatroCore.theCalibrationResults.CameraRes2.CenterPos.ToString(), width - 20);
				resLabel.Height = 40;
				
				cancelForm.FormClosing += CancelFormFormClosing;
				
				Button cancelButton2 = GetButton("Cancel", width - 20);
				cancelButton2.Margin = new Padding(10);
				cancelButton2.Click += ButtonCancelFormCancelClick;	
				
				cancelForm.Controls.Add(flowLayoutPanel1);	
				flowLayoutPanel1.Controls.Add(newLabel);
				flowLayoutPanel1.Controls.Add(resLabel);
				flowLayoutPanel1.Controls.Add(cancelButton2);
	
				cancelForm.Show();	
				
			}
			else
			{
			
				cancelForm = new Form() { Size = new Size(width , 200), Text = "Accept Calibration Results",  TopMost = true };

				FlowLayoutPanel flowLayoutPanel1 = new FlowLayoutPanel() {Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown};
	
				Label newLabel = GetLabel("Accept the calibration results?", width - 20);
				newLabel.Height = 40;
				
				Label resLabel = null;
				if(theMeldatroCore.HardwareVersion == MeldatroCore.HardwareVersions.VersionOne)
				{
					resLabel = GetLabel("W1: " + TheMeldatroCore.theCalibrationResults.Well1Res.CenterPos.ToString() 
					                               + " W2: " + TheMeldatroCore.theCalibrationResults.Well2Res.CenterPos.ToString()
					                               + " Camera: " + TheMeldatroCore.theCalibrationResults.CameraRes2.CenterPos.ToString(), width - 20);
					resLabel.Height = 40;
				}
				else
				{
					resLabel = GetLabel(" Camera: " + TheMeldatroCore.theCalibrationResults.CameraRes2.CenterPos.ToString(), width - 20);
					resLabel.Height = 40;
				}
				
				
				
				cancelForm.FormClosing += CancelFormFormClosing;
				
				Button cancelButton2 = GetButton("Cancel", width - 20);
				cancelButton2.Margin = new Padding(10);
				cancelButton2.Click += ButtonCancelFormCancelClick;	
					
				Button acceptButton3 = GetButton("Accept Values", width - 20);
				acceptButton3.Margin = new Padding(10);
				acceptButton3.Click += ButtonAcceptCalibrationClick;	
				
				cancelForm.Controls.Add(flowLayoutPanel1);	
				flowLayoutPanel1.Controls.Add(newLabel);
				flowLayoutPanel1.Controls.Add(resLabel);
				flowLayoutPanel1.Controls.Add(cancelButton2);
				flowLayoutPanel1.Controls.Add(acceptButton3);

				cancelForm.Show();
			}
		}
		
		private void ButtonAcceptCalibrationClick(object sender, EventArgs e)
		{
			// Accepts first and closes afterwards, so the FormClosing handler's cancel of the
			// cassette wait runs only after the results are taken.
			TheMeldatroCore.AcceptCalibrationResults();
			if (cancelForm != null && !cancelForm.IsDisposed)
			{
				Async.UI(() => this.cancelForm.Close(), this, false);
			}		
		}

		
		private void ShowWaitingForCassetteMessage()
		{
			int width = 400;

			cancelForm = new Form() { Size = new Size(width , 200), Text = "Waiting for Cassette",  TopMost = true };

			FlowLayoutPanel flowLayoutPanel1 = new FlowLayoutPanel() {Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown};

			Label newLabel = GetLabel("Please insert Cassette", width - 20);
			newLabel.Height = 40;

			Label newLabel2 = GetLabel("Sample Name:", width - 20);
			// A fresh box each time, so a name typed into an earlier dialog is not carried over.
			cancelFormTextBox = new TextBox() { Width = width - 20 };

			cancelForm.FormClosing += CancelFormFormClosing;
			
			Button cancelButton2 = GetButton("Cancel", width - 20);
			cancelButton2.Margin = new Padding(10);
			cancelButton2.Click += ButtonCancelFormCancelClick;	
			
			tempLabelSavePath = GetLabel("Save Path:" + IxvoTra.Camera.MicroscopeImage.SavePath , width - 10);

			
			cancelForm.Controls.Add(flowLayoutPanel1);

			flowLayoutPanel1.Controls.Add(newLabel);
			flowLayoutPanel1.Controls.Add(newLabel2);
			flowLayoutPanel1.Controls.Add(cancelFormTextBox);

			flowLayoutPanel1.Controls.Add(cancelButton2);
			flowLayoutPanel1.Controls.Add(tempLabelSavePath);


			cancelForm.Show();
			
		}
		
		/// <summary>
		/// Runs on every close of any dialog built here, including closes started by
		/// CloseCancelForm and by the accept button.
		/// </summary>
		void CancelFormFormClosing(object sender, FormClosingEventArgs e)
		{
            this.theMeldatroCore.CancelWaitForCassette();
			waitingForCassetteStarted = false;
		}
		
		void ButtonCancelFormCancelClick(object sender, EventArgs e)
		{
			// Both branches call AbortTakeMeasurement, so Cancel aborts the same way whether or
			// not the core is calibrating, and then closes the dialog.
			if (this.theMeldatroCore.Calibrating)
			{
				this.theLanviZa.AbortTakeMeasurement();
			}
			else
			{
                this.theLanviZa.AbortTakeMeasurement();
			}
			
			this.CloseCancelForm();
		}

		private void CloseCancelForm()
		{
			// The IsDisposed check skips a dialog that has already closed. The flag is cleared
			// here as well as in the FormClosing handler.
			if (cancelForm != null && !cancelForm.IsDisposed)
			{
				Async.UI(() => this.cancelForm.Close(), this, false);
			}

			waitingForCassetteStarted = false;
		}

		protected override void Init()
		{
			this.Dock = DockStyle.Fill;
			// The base setup runs before the controls are built, and the controls are then added
			// to its FlowLayoutPanel1.
			this.Initbase();

			// The controls are built once the API has been handed in; until then the panel stays
			// empty.
			if (this.theLanviZa != null)
			{
				buttonTakeMeasurement = GetButton("Take Measurement", WidthMarginFull);
				buttonTakeMeasurement.Click += ButtonTakeMeasurementClick;
				buttonGetStatus = GetButton("Get Status", WidthMarginHalf);
				buttonGetStatus.Click += ButtonGetStatusClick;
				buttonAbort = GetButton("Abort", WidthMarginHalf);
				buttonAbort.Click += ButtonAbortCassetteClick;
				buttonEject = GetButton("Eject Cassette", WidthMarginFull);
				buttonEject.Click += ButtonEjectCassetteClick;
				buttonCalibrateSystem = GetButton("Calibrate System", WidthMarginHalf);
				buttonCalibrateSystem.Click += ButtonCalibrateSystem;
				buttonCaptureHotPixelImage = GetButton("Hot Pixel Image", WidthMarginHalf);
				buttonCaptureHotPixelImage.Click += ButtonCaptureHotPixelImage;

				labelCameraStatus = GetLabel("Camera state: ", WidthMarginFull);
				labelCassetteStatus = GetLabel("Cassette state: ", WidthMarginFull);
				labelInitialWait = GetLabel("Initial wait: ", WidthMarginFull);
				labelInitialWait.MouseDoubleClick += LabelInitialWaitMouseDoubleClick;
				labelAfterMoveWait = GetLabel("After move wait: ", WidthMarginFull);
				labelAfterMoveWait.MouseDoubleClick += LabelAfterMoveWaitMouseDoubleClick;
				labelIllumValue = GetLabel("Illumination [0-255]: ", WidthMarginFull);
				labelIllumValue.MouseClick += LabelIllumValueClick;
				labelManualFocusHeights = GetLabel("Manual focus heights:", WidthMarginFull);

				listboxContextMenu = new ContextMenuStrip();
				listboxContextMenu.Opening += ListboxContextMenuOpening;
				listViewManualFocusHeights = new ListBox() { Width = WidthMarginFull, Height = 80, ContextMenuStrip = listboxContextMenu };
				listViewManualFocusHeights.MouseDown += ListViewManualFocusHeightsMouseDown;

				focusStackCheckBox = new CheckBox() { Text = "Focus stack images", Width = WidthMarginFull };
				focusStackCheckBox.CheckedChanged += FocusStackCheckBoxCheckedChanged;
				buttonSettingsDefault = GetButton("Default Settings", WidthMarginHalf);
				buttonSettingsDefault.Click += ButtonSettingsDefaultClick;
				buttonSettingsSave = GetButton("Save Settings", WidthMarginHalf);
				buttonSettingsSave.Click += ButtonSettingsSaveClick;

				// Removes whatever the panel already holds, then adds the controls in this order,
				// which is the order in which they flow on screen.
				FlowLayoutPanel1.Controls.Clear();
				FlowLayoutPanel1.Controls.AddRange(new Control[] {
					buttonTakeMeasurement, buttonGetStatus, buttonAbort, buttonEject,
					buttonCalibrateSystem, buttonCaptureHotPixelImage, labelCameraStatus, labelCassetteStatus,
					labelInitialWait, labelAfterMoveWait, labelIllumValue, labelManualFocusHeights,
					listViewManualFocusHeights, focusStackCheckBox, buttonSettingsDefault, buttonSettingsSave });
				// Fills the labels, list and checkbox from the properties now that the controls
				// exist.
				UpdateProperties();
			}
		}
		/// <summary>
		/// Core events are not handled here; this panel reacts only to the API's events, through
		/// theLanviZa_TheMeldatroEventHandler.
		/// </summary>
		protected override void TheMeldatroCore_TheMeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args)
		{
		}


        /// <summary>
        /// With b true, disables every direct child of FlowLayoutPanel1 except Abort, so a running
        /// job can still be aborted; with b false, re-enables them all. The floating dialogs are
        /// separate forms and are not affected.
        /// </summary>
        public void MicroBusy(bool b)
        {
            foreach (Control c in this.FlowLayoutPanel1.Controls)
            {
                if (c != this.buttonAbort)
                {
                    c.Enabled = !b;
                }

            }
        }
	}
}
