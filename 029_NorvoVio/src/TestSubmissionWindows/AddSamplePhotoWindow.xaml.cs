/*
 * Backs a window for adding photos to a sample, with the flag passed in telling the view model
 * whether all photos are already added. When the view model raises Close, the window copies two
 * flags from it and then closes. This lets the caller read AllPhotosAddedClicked and
 * AddingViaMicroI100 after Closed has disposed the view model and set it to null.
 */
using System;
using System.Windows;
using NorvoVio.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.TestSubmissionWindows
{
    public partial class AddSamplePhotoWindow : CysavelWindow
    {
        private AddSamplePhotoViewModel vm;
        /// <summary>
        /// Both flags stay false unless the window was closed through the view model's Close event.
        /// </summary>
        private bool _allPhotosAddedClicked = false;
        private bool _addingViaMicroI100 = false;

        public AddSamplePhotoWindow(int sampleId, bool allPhotosAdded)
        {
            InitializeComponent();

            this.Loaded += AddSamplePhotoWindow_Loaded;
            this.Closed += AddSamplePhotoWindow_Closed;

            vm = new AddSamplePhotoViewModel(sampleId, allPhotosAdded);
            vm.Close += vm_Close;
        }

        private void AddSamplePhotoWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = vm;
        }

        private void AddSamplePhotoWindow_Closed(object sender, EventArgs e)
        {
            this.Loaded -= AddSamplePhotoWindow_Loaded;
            this.Closed -= AddSamplePhotoWindow_Closed;

            if(vm != null)
            {
                vm.Close -= vm_Close;
                vm.Dispose();
                this.DataContext = null;
                vm = null;
            }
        }

        /// <summary>
        /// Meant to be read after the window has closed, once vm is gone.
        /// </summary>
        public bool AllPhotosAddedClicked
        {
            get { return _allPhotosAddedClicked; }
        }

        public bool AddingViaMicroI100
        {
            get { return _addingViaMicroI100; }
        }

        private void vm_Close(object sender, EventArgs e)
        {
            if (vm != null)
            {
                // The copy has to happen before Close, because the Closed handler disposes vm and
                // sets it to null.
                _allPhotosAddedClicked = vm.AllPhotosAddedClicked;
                _addingViaMicroI100 = vm.AddingViaMicroI100;
            }
            
            this.Close();
        }
    }
}
