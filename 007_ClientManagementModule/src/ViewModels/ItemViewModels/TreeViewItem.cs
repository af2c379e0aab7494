/*
 * Holds a tree node's display data (text, optional values, button visibilities and the add and
 * close callbacks) and raises change notifications so bound views refresh; Name joins text and
 * values for display.
 */
using FecpakG2DataSync.Helpers;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    public class TreeViewItem : PropertyChangedBase
    {
        /// <summary>
        /// Shared by all instances and raised in the constructor, so IDs run 1, 2, 3 in creation
        /// order.
        /// </summary>
        static private int counterID = 0;
        public TreeViewItem()
        {
            counterID++;
            ID = counterID;
        }
        public int ID { get; private set; }
        public Action Close { get; set; }
        public Action Add { get; set; }
        private Visibility _AddButton;
        public Visibility AddButton
        {
            get { return _AddButton; }
            set
            {
                if (_AddButton != value)
                {
                    _AddButton = value;
                    RaisePropertyChanged("AddButton");
                }
            }
        }
        private Visibility _CloseButton;
        public Visibility CloseButton
        {
            get { return _CloseButton; }
            set
            {
                if (_CloseButton != value)
                {
                    _CloseButton = value;
                    RaisePropertyChanged("CloseButton");
                }
            }
        }
        private string _Text;
        public string Text
        {
            get { return _Text; }
            set
            {
                if (_Text != value)
                {
                    _Text = value;
                    RaisePropertyChanged("Text");
                    // Name is built from Text, so it is announced as changed too.
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        private IEnumerable<string> _Values;
        public IEnumerable<string> Values
        {
            get { return _Values; }
            set
            {
                // Only a new reference counts as a change, so editing the same collection in place
                // raises nothing and Name is not refreshed.
                if (_Values != value)
                {
                    _Values = value;
                    RaisePropertyChanged("Values");
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        /// <summary>
        /// Puts Values, joined with ", ", in parentheses after Text: Text "Sample Type" with values
        /// [Soil, Water] gives "Sample Type (Soil, Water)"; null or all-empty values give Text
        /// alone.
        /// </summary>
        public string Name
        {
            get {
                string valuesText = "";
                if(Values != null)
                {
                    foreach(var val in Values)
                    {
                        if(!string.IsNullOrEmpty(valuesText))
                        {
                            valuesText += ", ";
                        }
                        valuesText += val;
                    }
                }
                return Text + (string.IsNullOrEmpty(valuesText) ? "" : $" ({valuesText})"); }
        }
    }
}
