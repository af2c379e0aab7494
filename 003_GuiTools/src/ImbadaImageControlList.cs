/*
 * Hosts one image control at a time, docked to fill this user control, and keeps the set of
 * switchable image controls in an IImbadaDisplayImageList. The constructor creates a default list
 * and a first control, and registers that control in the list. A caller may later replace the
 * list; setupEmptyImageControl then registers the same control in the new one.
 * SetImageContainerActive swaps the hosted control for another list entry on the UI thread. The
 * image, overlay and capture members all forward to whichever control is hosted at that moment.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Interfaces;
using GuiTools.OverlayObjects;

namespace GuiTools
{
	/// <summary>
	/// Description of ImbadaImageControlList.
	/// </summary>
	public class ImbadaImageControlList: UserControl, IImageOwner, IImageListOwner
	{
		/// <summary>
		/// Signature used to re-enter SetImageContainerActive through Invoke with the key string.
		/// </summary>
		public delegate void TextDelegate(string aText);
		/// <summary>
		/// Replaceable through the ImbadaDisplayImageList property. Replacing it does not change
		/// the hosted control, so that control is not in the new list until setupEmptyImageControl
		/// adds it.
		/// </summary>
		IImbadaDisplayImageList imbadaDisplayImageList;
		/// <summary>
		/// The control currently inside this.Controls. Every forwarding member reads this field, so
		/// their target changes when SetImageContainerActive swaps it.
		/// </summary>
		private ImbadaImageControl activeImbadaImageControl;
		private System.ComponentModel.IContainer components;

        public ImbadaImageControlList()
        {
			InitializeComponent();
            InitializeCustomComponent();
            init();
        }
        /// <summary>
        /// Must run after InitializeComponent. Layout is suspended so that the many property writes
        /// and the Controls.Add lead to a single layout pass at PerformLayout.
        /// </summary>
        private void InitializeCustomComponent()
        {
            imbadaDisplayImageList = new NorrotraDisplayImageList();
            
            activeImbadaImageControl = new ImbadaImageControl();
            this.SuspendLayout();
            // 
			// ImbadaImageControlUserControl
			// 
			this.activeImbadaImageControl.CausesValidation = false;
            this.activeImbadaImageControl.DisplayImage = true;
            // With Dock set to Fill, the Location and Size set below are overridden by the
            // parent's client area.
            this.activeImbadaImageControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.activeImbadaImageControl.FlipUpDownOn = false;
            this.activeImbadaImageControl.Image = null;
            this.activeImbadaImageControl.Location = new System.Drawing.Point(0, 24);
            this.activeImbadaImageControl.Name = "EmptyImageControl";
            this.activeImbadaImageControl.DisplayName = "EmptyImageControl";
            this.activeImbadaImageControl.NumberOfPointsToSelect = 4;
            this.activeImbadaImageControl.OverlayCirclesOn = true;
            this.activeImbadaImageControl.OverlayObjectList = null;
            this.activeImbadaImageControl.OverlayOn = true;
            // An offset of 0,0 with a scale of 1 is an identity transform for the overlay objects.
            OverlayObjTransform overlayObjTransform = new OverlayObjTransform();
            overlayObjTransform.OffsetX = 0.0F;
            overlayObjTransform.OffsetY = 0.0F;
            overlayObjTransform.Scale = 1.0F;
            this.activeImbadaImageControl.ScaleTrans = overlayObjTransform;
            this.activeImbadaImageControl.Size = new System.Drawing.Size(610, 418);
            this.activeImbadaImageControl.TabIndex = 2;
            this.Controls.Add(this.activeImbadaImageControl);
            this.ResumeLayout(false);
            this.PerformLayout();

            // Registered here in the default list; if the list is replaced later, this
            // registration stays in the old list.
            imbadaDisplayImageList.AddImageControl(activeImbadaImageControl);
        }

        public IImbadaImageControl ActiveImbadaImageControl
        {
            get { return activeImbadaImageControl; }
        }
        private void init()
        {

        }

        /// <summary>
        /// Marks the initial control active under a new display name and adds it to the current
        /// list. ImbadaImageForm calls this after its designer code has installed a different list,
        /// so this is the call that puts the hosted control into that list.
        /// </summary>
        public void setupEmptyImageControl()
        {
            activeImbadaImageControl.Name = "Imbada Image";
            activeImbadaImageControl.DisplayName = "Imbada Image";
            activeImbadaImageControl.IsActive = true;
            imbadaDisplayImageList.AddImageControl(activeImbadaImageControl);
        }

        public Bitmap Image
        {
            get { return activeImbadaImageControl.Image; }
            set { activeImbadaImageControl.Image = value; }
        }

        [Browsable(false)]
        public List<IOverlayObj> OverlayObjectList
        {
            get { return activeImbadaImageControl.OverlayObjectList; }
            set { activeImbadaImageControl.OverlayObjectList = value; }
        }
        public bool OverlayOn
        {
            get { return activeImbadaImageControl.OverlayOn; }
            set { activeImbadaImageControl.OverlayOn = value; }
        }
        public InteractiveOverlayEditCommands InteractiveOverlayEditCommand
        {
            get { return activeImbadaImageControl.InteractiveOverlayEditCommand; }
        }
        public void InteractiveEditObject(IOverlayObj anOverlayObj, InteractiveOverlayEditCommands aComamnd)
        {
            activeImbadaImageControl.InteractiveEditObject(anOverlayObj, aComamnd);
        }
        public void AddOverlayObjectEditedCallBack(OverlayObjectEditedCallBack aOverlayObjectEditedCallBack)
        {
            activeImbadaImageControl.AddOverlayObjectEditedCallBack(aOverlayObjectEditedCallBack);
        }
       
        public Bitmap ControlToImage()
        {
            return activeImbadaImageControl.ControlToImage();
        }

        public IImbadaDisplayImageList ImbadaDisplayImageList
        {
            get { return imbadaDisplayImageList; }
            set { imbadaDisplayImageList = value; }
        }

        /// <summary>
        /// Swaps only when the entry under key is inactive or is a different object from the hosted
        /// one. The entry must be an ImbadaImageControl, because both comparisons and the
        /// assignment cast to that type.
        /// </summary>
        public void SetImageContainerActive(string key)
        {
            if (!((ImbadaImageControl)imbadaDisplayImageList[key]).IsActive
                || activeImbadaImageControl != (ImbadaImageControl)imbadaDisplayImageList[key])
            {
                // Invoke blocks the calling thread until the UI thread has run this method with
                // the same key. The condition is then checked again on the UI thread.
                if (this.InvokeRequired)
                {
                   // it's on a different thread, so use Invoke
                    this.Invoke(new TextDelegate(SetImageContainerActive), new object[] { key });
                   
                    return;
                }
                this.SuspendLayout();
                // The outgoing control is marked inactive and removed before the new one is added,
                // so only one control is docked at a time.
                activeImbadaImageControl.IsActive = false;
                this.Controls.Remove(activeImbadaImageControl);
                activeImbadaImageControl =
                    (ImbadaImageControl)imbadaDisplayImageList[key];
                // Docking is set on every swap so the incoming entry fills the area whatever Dock
                // it had before.
                activeImbadaImageControl.CausesValidation = false;
                activeImbadaImageControl.Dock = System.Windows.Forms.DockStyle.Fill;
                
                activeImbadaImageControl.IsActive = true;
                this.Controls.Add(activeImbadaImageControl);
                this.ResumeLayout(false);
                this.PerformLayout();
            }
        }
        /// <summary>
        /// Adds a control to the list and returns its key for later SetImageContainerActive calls.
        /// Unlike the form's method of the same name, it attaches no mouse callback.
        /// </summary>
        public string AddImageControl(string aDisplayName)
        {
            return imbadaDisplayImageList.AddImageControl(aDisplayName);
        }


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		#region Designer generated code
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // ImbadaImageControlListUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ImbadaImageControlList";
            this.Size = new System.Drawing.Size(524, 375);
            this.ResumeLayout(false);

		}
		#endregion

     
	}
}
