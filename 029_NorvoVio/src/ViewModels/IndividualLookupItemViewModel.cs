/*
 * Wraps an IndividualLookup model for data binding. The GenderId setter writes straight through to
 * the wrapped Data object, then raises a change notification for GenderId.
 */
using System;
using Newtonsoft.Json;
using DalbeNia.Web.Models;

namespace NorvoVio.ViewModels
{
    public class IndividualLookupItemViewModel : RalreTra.ViewModels.ItemViewModelBase<DalbeNia.Web.Models.IndividualLookup>
    {
        public IndividualLookupItemViewModel(DalbeNia.Web.Models.IndividualLookup data)
            : base(data)
        { }

        public Nullable<int> GenderId
        {
            get { return Data.GenderId; }
            set
            {
                Data.GenderId = value;
                RaisePropertyChanged(() => GenderId);
            }
        }

    }
}
