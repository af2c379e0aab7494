/*
 * Supplies design-time data for the views. In the designer each property builds a new view model
 * filled with sample values; at run time both properties return null.
 */
using System;
using System.Collections.Generic;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;

namespace MarkupWindowLibrary.ViewModels
{
    public class ViewModelLocator
    {
        public AuditActionViewModel AuditActionViewModel
        {
            get
            {
                AuditActionViewModel vm = null;
                if(DesignMode.InDesignMode)
                {
                    // A response marked as results sent now, used only to fill the audit view in
                    // the designer.
                    AuditCompleteResponse acr = new AuditCompleteResponse
                    {
                        AuditCompleteStatus = AuditCompleteStatus.ResultsSent,
                        DateResultsSent = DateTime.Now,
                        ParticleChanges = new Dictionary<int, KeyValuePair<string, double>>()
                    };

                    // The two sample particle changes get random values from 0 up to, but not
                    // including, 1.
                    Random r = new Random();
                    acr.ParticleChanges.Add(1, new KeyValuePair<string, double>("Nematodirus", r.NextDouble()));
                    acr.ParticleChanges.Add(2, new KeyValuePair<string, double>("Strongyle", r.NextDouble()));
                    vm = new AuditActionViewModel(acr);
                }
                return vm;
            }
        }

        public MarkupWindowLibrary.ViewModels.SelectHelpViewModel SelectHelpViewModel
        {
            get
            {
                SelectHelpViewModel helpVM = null;

                if (DesignMode.InDesignMode)
                {
                    // In design mode the constructor skips the topic download, so the three sample
                    // topics set below are the only ones shown.
                    helpVM = new SelectHelpViewModel();

                    var topics = new List<MarkupHelp>();
                    topics.Add(new MarkupHelp { Id = 1, ButtonText = "The Mark-up Window", DocumentLink = "markup interface synopsis.pdf" });
                    topics.Add(new MarkupHelp { Id = 2, ButtonText = "Identifying Eggs", DocumentLink = "markup synopsis1.pdf" });
                    topics.Add(new MarkupHelp { Id = 3, ButtonText = "Sample Issues", DocumentLink = "Sample Issues.pdf" });
                    helpVM.HelpTopics = topics;
                }

                return helpVM;
            }
        }
    }
}
