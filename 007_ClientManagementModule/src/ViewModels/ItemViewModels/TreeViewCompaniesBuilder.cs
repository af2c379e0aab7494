/*
 * Builds and keeps a fixed-shape tree of view models: one Companies root, each company holding a
 * Sample Type node, a Products node under that, and Properties and Service Type nodes under each
 * product. The public Add methods and the selection dialogs insert leaf items, and
 * TreeViewNodesCheck then walks the tree and creates any missing structural nodes, so the nodes
 * below a new entry appear only once that check has run. Adds and deletes made here are appended
 * to a private change log that HasChanges reports on. When the MessageBox callback is set, it
 * confirms each delete.
 */
using FecpakG2DataSync.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ClientManagementModule.ViewModels.ItemViewModels.Changes;
using ClientManagementModule.Views;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    public class TreeViewCompaniesBuilder : PropertyChangedBase
    {
        static public readonly string COMPANIES = "Companies";
        static public readonly string PRODUCTS = "Products";
        static public readonly string PROPERTIES = "Properties";
        static public readonly string SERVICE_TYPE = "Service Type";
        static public readonly string SAMPLE_TYPE = "Sample Type";
        /// <summary>
        /// Builds the Companies root at once, so Root.First() in AddCompany is valid right after
        /// construction.
        /// </summary>
        public TreeViewCompaniesBuilder()
        {
            Root = new ObservableCollection<TreeViewItemViewModel>();
            TreeViewNodesCheck();
        }

        /// <summary>
        /// Receives the prompt text and returns whether to go ahead; when null, deletions happen
        /// without asking.
        /// </summary>
        public Func<string, Task<bool>> MessageBox { get; internal set; }        
        /// <summary>
        /// Every add and delete in this class appends here and nothing clears it, so HasChanges
        /// stays true once anything has changed.
        /// </summary>
        private List<ChangeLogItem> Tree_Changes = new List<ChangeLogItem>();
        public bool HasChanges
        {
            get { return Tree_Changes.Count != 0; }
        }

        /// <summary>
        /// It is async void because it runs from the parameterless Close action; the entry is
        /// logged before removal and keeps the owning list, so the log records where the item was.
        /// </summary>
        private async void OnDeleteAction(ObservableCollection<TreeViewItemViewModel> list, TreeViewItemViewModel viewModel)
        {
            if(MessageBox != null)
            {
                string message = $"Do you really want to delete '{viewModel.Data.Text}'?";
                bool deleteThis = await MessageBox(message);
                if (!deleteThis)
                {
                    return;
                }
            }
            Tree_Changes.Add(new ChangeLogItem() { id = viewModel.Data.ID, change = ChangeLogItem.Change_Type.Deleted_Value, owner = list });
            list.Remove(viewModel);
        }
        private void InitTreeViewItemViewModel(TreeViewItemViewModel viewModel)
        {
            viewModel.Children = new ObservableCollection<TreeViewItemViewModel>();
        }
        /// <summary>
        /// Always the ObservableCollection made in the constructor; after TreeViewNodesCheck it
        /// holds exactly one entry, the Companies node.
        /// </summary>
        public IEnumerable<TreeViewItemViewModel> Root { get; private set; }

        /// <summary>
        /// Names are matched exactly against the Companies node's children, so an existing name
        /// returns that node instead of a duplicate; a new company gets its Sample Type and
        /// Products nodes from TreeViewNodesCheck.
        /// </summary>
        public TreeViewItemViewModel AddCompany(string company)
        {
            var companyItem = ((ObservableCollection<TreeViewItemViewModel>)Root.First()
                .Children).Where(child => company == child.Data.Text);
            if (companyItem.Count() == 0)
            {
                var companies = Root.First().Children as ObservableCollection<TreeViewItemViewModel>;
                var ret = CreateSubItem(companies, company);
                TreeViewNodesCheck();
                return ret;
            }
            return companyItem.First();
        }
        /// <summary>
        /// Writes the values onto the company's first child, which TreeViewSampleTypeCheck makes
        /// the Sample Type node; no change is logged and the node check is not rerun.
        /// </summary>
        public TreeViewItemViewModel AddSampleType(TreeViewItemViewModel companyView, IEnumerable<string> samples)
        {
            var sample = ((ObservableCollection<TreeViewItemViewModel>)companyView.Children).First();
            sample.Data.Values = samples;
            return sample;
        }

        /// <summary>
        /// Returns the existing child whose text equals the product name, or creates one and reruns
        /// the node check.
        /// </summary>
        public TreeViewItemViewModel AddProduct(TreeViewItemViewModel companyView, string product)
        {
            var products = ((ObservableCollection<TreeViewItemViewModel>)companyView.Children).First().Children
                as ObservableCollection<TreeViewItemViewModel>;
            var productItem = products.Where(child => child.Data.Text == product);
            if (productItem.Count() != 0)
            {
                return productItem.First();
            }

            var ret = CreateSubItem(products, product);
            TreeViewNodesCheck();
            return ret;
        }

        /// <summary>
        /// Single throws unless the product has exactly one child named Properties, so the product
        /// must already have passed TreeViewProductCheck; an existing property of the same name is
        /// returned rather than duplicated.
        /// </summary>
        public TreeViewItemViewModel AddProperty(TreeViewItemViewModel product, string property)
        {
            var properties = product.Children.Where(x => x.Data.Text == PROPERTIES).Single().Children as
                ObservableCollection<TreeViewItemViewModel>;
            var props = properties.Where(child => child.Data.Text == property);
            if (props.Count() != 0)
            {
                return props.First();
            }
            var ret = CreateSubItem(properties, property);
            TreeViewNodesCheck();
            return ret;
        }

        /// <summary>
        /// Same lookup as AddProperty but under the Service Type node; Single throws if that node
        /// is missing or repeated.
        /// </summary>
        public TreeViewItemViewModel AddServiceType(TreeViewItemViewModel product, string service)
        {
            var serviceType = product.Children.Where(x => x.Data.Text == SERVICE_TYPE).Single().Children as 
                ObservableCollection<TreeViewItemViewModel>;
            var services = serviceType.Where(child => child.Data.Text == service);
            if (services.Count() != 0)
            {
                return services.First();
            }
            var ret =  CreateSubItem(serviceType, service);
            TreeViewNodesCheck();
            return ret;
        }
        /// <summary>
        /// Structural nodes show only the add button and get no Children collection here, so
        /// callers must call InitTreeViewItemViewModel themselves.
        /// </summary>
        private TreeViewItemViewModel CreateMainItem(string title)
        {
            return new TreeViewItemViewModel(new TreeViewItem() { Text = title, AddButton = Visibility.Visible, CloseButton = Visibility.Collapsed });
        }
        /// <summary>
        /// Leaf nodes show only the close button; the Close action captures both the item and its
        /// list, so deleting removes it from the list it was created in.
        /// </summary>
        private TreeViewItemViewModel CreateSubItem(ObservableCollection<TreeViewItemViewModel> list, string title)
        {
            var item = new TreeViewItemViewModel(new TreeViewItem() { Text = title, AddButton = Visibility.Collapsed, CloseButton = Visibility.Visible });
            InitTreeViewItemViewModel(item);
            item.Data.Close = () =>
            {
                OnDeleteAction(list, item);
            };
            list.Add(item);
            return item;
        }
        //=====================================================
        //======= Treeview nodes manual check
        //=====================================================
        private List<string> GetOutputList(TreeViewItemViewModel item)
        {
            List<string> result = new List<string>();
            foreach (var node in item.Children)
            {
                result.Add(node.Data.Text);
            }
            return result;
        }
        /// <summary>
        /// Entries from the dialogs pass -1 as id; the owner is the node or collection that
        /// changed.
        /// </summary>
        private void RecordAddChanges(int id, object trackItem)
        {
            Tree_Changes.Add(new ChangeLogItem()
            {
                id = id,
                change = ChangeLogItem.Change_Type.Added_Value,
                owner = trackItem
            });
        }
        private void OnAddCompany(TreeViewItemViewModel item)
        {
        }

        /// <summary>
        /// The list is filled with the current child names, handed to the dialog, and after an
        /// accepted dialog read back as the new selection; TreeViewNodesCheck then gives new
        /// products their Properties and Service Type nodes.
        /// </summary>
        private void OnAddProduct(TreeViewItemViewModel item)
        {
            List<string> outputList = GetOutputList(item);
            var view = new Views.ProductSelectionWindow();            
            view.SetOutputList(outputList);
            if (view.ShowDialog() == true)
            {
                ApplySettingsToTreeViewItemModel(item, outputList);
                TreeViewNodesCheck();
            }
        }

        /// <summary>
        /// Sample types are kept as Values on the node rather than as children, so the list is
        /// copied from Values; the fresh list also gives Values a new reference, which is what
        /// makes its Name notification fire.
        /// </summary>
        private void OnAddSample(TreeViewItemViewModel item)
        {
            List<string> outputList = new List<string>();
            if (item.Data.Values != null)
            {
                foreach (var val in item.Data.Values)
                {
                    outputList.Add(val);
                }
            }
            var view = new Views.SampleTypeSelectionWindow();
            view.SetOutputList(outputList);
            if (view.ShowDialog() == true)
            {
                ApplyValuesToTreeViewItemModel(item, outputList);
                TreeViewNodesCheck();
            }
        }
        private void OnAddProperty(TreeViewItemViewModel item)
        {
            List<string> outputList = GetOutputList(item);
            var view = new Views.HostedPropertySelectionWindow();
            view.SetOutputList(outputList);
            if (view.ShowDialog() == true)
            {
                ApplySettingsToTreeViewItemModel(item, outputList);
                TreeViewNodesCheck();
            }
        }
        private void OnAddServiceType(TreeViewItemViewModel item)
        {
            List<string> outputList = GetOutputList(item);
            var view = new Views.ServiceTypeSelectionWindow();
            view.SetOutputList(outputList);
            if (view.ShowDialog() == true)
            {
                ApplySettingsToTreeViewItemModel(item, outputList);
                TreeViewNodesCheck();
            }
        }

        private void ApplyValuesToTreeViewItemModel(TreeViewItemViewModel viewModel, List<string> settings)
        {            
            viewModel.Data.Values = settings;
            RecordAddChanges(-1, viewModel);
        }
        /// <summary>
        /// Rebuilds the children in settings order; a new child whose text matches an old one takes
        /// over that child's Children, so subtrees survive. Example: old [A, B] and settings [B, C]
        /// give [B with its old subtree, C empty], drop A and log two Added entries.
        /// </summary>
        private void ApplySettingsToTreeViewItemModel(TreeViewItemViewModel viewModel, List<string> settings)
        {
            // The old collection must be captured before InitTreeViewItemViewModel replaces it
            // with an empty one.
            var oldChildren = viewModel.Children as ObservableCollection<TreeViewItemViewModel>;
            InitTreeViewItemViewModel(viewModel);
            foreach (var textService in settings)
            {
                var node = viewModel.Children as ObservableCollection<TreeViewItemViewModel>;
                var child = CreateSubItem(node, textService);
                var matches = oldChildren.Where(val => val.Data.Text == textService);
                if (matches != null && matches.Any())
                {
                    child.Children = matches.First().Children;
                }
                RecordAddChanges(-1, node);
            }
        }

        /// <summary>
        /// Returns false only if Root is not an ObservableCollection; otherwise trims Root to its
        /// first entry and fills in missing structural nodes down the tree.
        /// </summary>
        private bool TreeViewNodesCheck()
        {
            var list = Root as ObservableCollection<TreeViewItemViewModel>;
            if (list == null)
            {
                return false;
            }
            if (list.Count() > 1)
            {
                // Counts down and stops at index 1 so index 0 stays; with three entries, indexes 2
                // and 1 are removed.
                for (int i = list.Count() - 1; i != 0; i--)
                {
                    list.RemoveAt(i);
                }
            }
            TreeViewCompaniesCheck(list);
            return true;
        }
        /// <summary>
        /// Creates the Companies node when the root list is empty, then checks every company under
        /// it.
        /// </summary>
        private void TreeViewCompaniesCheck(ObservableCollection<TreeViewItemViewModel> companyList)
        {
            TreeViewItemViewModel item;
            if (companyList.Count() == 0)
            {
                item = CreateMainItem(COMPANIES);
                companyList.Add(item);
                item.Data.Add = () =>
                {
                    OnAddCompany(item);
                };
                InitTreeViewItemViewModel(item);
            }

            foreach (var companyItem in companyList.First().Children)
            {
                TreeViewCompanyCheck(companyItem);
            }
        }

        /// <summary>
        /// Adds a Sample Type node only when the company has no children at all, and returns the
        /// first child whatever its text.
        /// </summary>
        private TreeViewItemViewModel TreeViewSampleTypeCheck(TreeViewItemViewModel sample)
        {
            TreeViewItemViewModel item;
            var sampleList = sample.Children as ObservableCollection<TreeViewItemViewModel>;
            if (sampleList.Count() == 0)
            {
                item = CreateMainItem(SAMPLE_TYPE);
                sampleList.Add(item);
                item.Data.Add = () =>
                {
                    OnAddSample(item);
                };
                InitTreeViewItemViewModel(item);
            }
            return sampleList.First();
        }

        /// <summary>
        /// Properties and Service Type are added together, in that order, only when the product has
        /// no children, so a product with any child is left as it is.
        /// </summary>
        private void TreeViewProductCheck(TreeViewItemViewModel product)
        {
            var productList = product.Children as ObservableCollection<TreeViewItemViewModel>;
            if (productList.Count() == 0)
            {
                var property = CreateMainItem(PROPERTIES);
                InitTreeViewItemViewModel(property);
                property.Data.Add = () =>
                {
                    OnAddProperty(property);
                };
                productList.Add(property);

                var serviceType = CreateMainItem(SERVICE_TYPE);
                InitTreeViewItemViewModel(serviceType);
                serviceType.Data.Add = () =>
                {
                    OnAddServiceType(serviceType);
                };
                productList.Add(serviceType);
            }
        }
        /// <summary>
        /// The Products node goes under the Sample Type node, so companyList here holds that node's
        /// children; every product under Products is then checked.
        /// </summary>
        private void TreeViewCompanyCheck(TreeViewItemViewModel company)
        {
            TreeViewItemViewModel item;
            var companyList = TreeViewSampleTypeCheck(company).Children as ObservableCollection<TreeViewItemViewModel>;
            if (companyList.Count() == 0)
            {
                item = CreateMainItem(PRODUCTS);
                item.Data.Add = () =>
                {
                    OnAddProduct(item);
                };
                companyList.Add(item);
                InitTreeViewItemViewModel(item);
            }
            foreach (var productItem in companyList.First().Children as ObservableCollection<TreeViewItemViewModel>)
            {
                TreeViewProductCheck(productItem);
            }
        }
    }
}
