/*
 * Exposes view models for XAML bindings. Each property getter builds a fresh instance on every
 * read, so nothing is cached or shared between views. When DesignMode.InDesignMode reports that
 * the code runs in the designer, some getters fill the new view model with fixed sample data so
 * the designer has something to draw.
 */
using System.Windows;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Controls;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// This class creates the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {

        public MicroIOverrideViewModel MicroIOverrideViewModel
        {
            get
            {

                MicroIOverrideViewModel context = new MicroIOverrideViewModel();
                // In the designer only, this loads override parameters for a fixed literal
                // identifier; at run time the view model is returned without them.
                if (DesignMode.InDesignMode)
                {
                    context.LoadOverrideParams("ABD632465543000BS");
                }
                return context;
            }
        }

        public StaffMarkupDelegationViewModel StaffMarkupDelegationViewModel
        {
            get
            {
                return new StaffMarkupDelegationViewModel();
            }
        }

        public DefaultDecisionSupportViewModel DefaultDecisionSupportViewModel
        {
            get
            {
                return new DefaultDecisionSupportViewModel();
            }
        }

        public AgentSampleAuditViewModel AgentSampleAuditViewModel
        {
            get
            {
                AgentSampleAuditViewModel vm = new AgentSampleAuditViewModel();
                if (DesignMode.InDesignMode)
                {
                    // The sample tree has one root agent with a count of 15 and one child agent
                    // with a count of 140, expanded and selected so both nodes show.
                    AgentTree tree = new AgentTree()
                    {
                        AgentID = 1,
                        Name = "Agent 1",
                        Count = 15
                    };
                    tree.Children.Add(new AgentTree()
                    {
                        AgentID = 2,
                        Name = "Agent 2",
                        Count = 140
                    });
                    tree.IsExpanded = true;
                    tree.IsSelected = true;

                    vm.Agents.Add(tree);
                    // The root is also made the selected agent and the message overlay is hidden,
                    // so the designer shows the tree rather than the overlay.
                    vm.SelectedAgent = tree;
                    vm.ShowMessageOverlay = false;
                }
                return vm;
            }
        }

        public AgentSampleAuditToNotifyViewModel AgentSampleAuditToNotifyViewModel
        {
            get
            {
                AgentSampleAuditToNotifyViewModel vm = new AgentSampleAuditToNotifyViewModel();
                if (DesignMode.InDesignMode)
                {
                    // This is the same sample data as the audit view model above, built separately
                    // for this view model.
                    AgentTree tree = new AgentTree()
                    {
                        AgentID = 1,
                        Name = "Agent 1",
                        Count = 15
                    };
                    tree.Children.Add(new AgentTree()
                    {
                        AgentID = 2,
                        Name = "Agent 2",
                        Count = 140
                    });
                    tree.IsExpanded = true;
                    tree.IsSelected = true;

                    vm.Agents.Add(tree);
                    vm.SelectedAgent = tree;
                    vm.ShowMessageOverlay = false;
                }
                return vm;
            }
        }
    }
}
