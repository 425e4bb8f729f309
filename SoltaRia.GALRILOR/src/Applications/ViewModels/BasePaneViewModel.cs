using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Foundation;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    /// <summary>
    /// A node of a library explorer pane: a key (an entity, a value or a NodeType), its books and
    /// its child nodes.
    /// </summary>
    public class PaneNode : Model
    {
        private bool isSelected;

        public PaneNode(string name, object item, IEnumerable<Book> books)
        {
            Name = name;
            Item = item;
            Books = books.Distinct().ToList();
        }

        public string Name { get; }

        public object Item { get; }

        public List<Book> Books { get; }

        public int Count
        {
            get { return Books.Count; }
        }

        public List<PaneNode> Children { get; } = new List<PaneNode>();

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }
    }

    /// <summary>
    /// A pane of the library explorer: the nodes built from the library's books, and the selected
    /// node, which the explorer hands on as its SelectedItem so the book list shows that node's
    /// books. The view is held as IView because IPaneView's own members carry WPF types.
    /// </summary>
    public abstract class BasePaneViewModel : ViewModel<IView>
    {
        private readonly Func<IEnumerable<PaneNode>> createNodes;
        private List<PaneNode> nodes;
        private PaneNode selectedNode;

        protected BasePaneViewModel(IView view, Func<IEnumerable<PaneNode>> createNodes) : base(view)
        {
            this.createNodes = createNodes;
        }

        /// <summary>
        /// Built from the books on the first read after a refresh.
        /// </summary>
        public List<PaneNode> Nodes
        {
            get { return nodes ?? (nodes = createNodes().ToList()); }
        }

        public PaneNode SelectedNode
        {
            get { return selectedNode; }
            set
            {
                if (selectedNode != null) selectedNode.IsSelected = false;
                selectedNode = value;
                if (value != null) value.IsSelected = true;
                RaisePropertyChanged("SelectedNode");
                var explorer = ApplicationController.Container.GetExportedValue<LibraryExplorerViewModel>();
                if (explorer.CurrentPaneViewModel == this)
                {
                    explorer.SelectedItem = value;
                }
            }
        }

        /// <summary>
        /// Selects the node whose key is the item (none when no node has it).
        /// </summary>
        public void SelectViewItem(object item)
        {
            SelectedNode = Find(Nodes, item);
            (View as IPaneView)?.SelectItem();
        }

        public void ClearSelection()
        {
            SelectedNode = null;
        }

        /// <summary>
        /// Rebuilds the nodes from the books, keeping the node of the selected key selected.
        /// </summary>
        public void Refresh()
        {
            var item = selectedNode?.Item;
            nodes = null;
            RaisePropertyChanged("Nodes");
            if (item != null) SelectedNode = Find(Nodes, item);
        }

        public void Reset()
        {
            ClearSelection();
            Refresh();
        }

        /// <summary>
        /// One node per key that a book has (a book may have several), skipping null and unnamed
        /// keys; sorted by key where keys compare, else by name.
        /// </summary>
        protected static List<PaneNode> Group<TKey>(IEnumerable<Book> books, Func<Book, IEnumerable<TKey>> keys, Func<TKey, string> name, bool ascending = true)
        {
            return Sort(books.SelectMany(b => keys(b).Where(k => k != null && !string.IsNullOrWhiteSpace(name(k))).Select(k => new { k, b }))
                .GroupBy(p => p.k, p => p.b)
                .Select(g => new PaneNode(name(g.Key), g.Key, g)), ascending);
        }

        protected static List<PaneNode> Sort(IEnumerable<PaneNode> nodes, bool ascending)
        {
            Func<PaneNode, object> key = n => n.Item as IComparable ?? n.Name;
            return (ascending ? nodes.OrderBy(key) : nodes.OrderByDescending(key)).ToList();
        }

        private static PaneNode Find(IEnumerable<PaneNode> nodes, object item)
        {
            return nodes.Select(n => Equals(n.Item, item) ? n : Find(n.Children, item)).FirstOrDefault(n => n != null);
        }
    }
}
