/*
 * Report rows that tie a completed sample to its staff member, product, animal and individual or
 * mob. The collection reloads those rows in one batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace NorvoVio.Models
{
    public class IndividualStaffReportView
    {
        /// <summary>
        /// Nullable, so a row without a completion time can still be held.
        /// </summary>
        public Nullable<DateTime> Completed { get; set; }

        public int StaffID { get; set; }

        public int SampleID { get; set; }

        public int LabID { get; set; }

        public string MobName { get; set; }

        public string IndividualName { get; set; }

        public string StaffName { get; set; }

        public string ProductName { get; set; }

        public string AnimalName { get; set; }

        /// <summary>
        /// Nullable, so a row can carry no time value.
        /// </summary>
        public Nullable<int> TimeTaken { get; set; }

        public bool Rejected { get; set; }

        public string Comments { get; set; }
    }

    public class IndividualStaffReportViewCollection : ObservableCollection<IndividualStaffReportView>
    {
        public void CopyFrom(IEnumerable<IndividualStaffReportView> individualStaffReportViews)
        {
            // Filling through Items means binders get one Reset after all rows are in, rather than
            // one Add per row.
            Items.Clear();
            foreach (var individualStaffReportView in individualStaffReportViews)
            {
                Items.Add(individualStaffReportView);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
