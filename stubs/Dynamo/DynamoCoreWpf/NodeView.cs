// Stand-in of part of Dynamo's WPF host: a node's view, whose input grid and context menu customizations fill.
using System.Windows.Controls;
using Dynamo.ViewModels;

namespace Dynamo.ViewModels
{
    public class NodeViewModel
    {
        public NodeViewModel(DynamoViewModel dynamoViewModel)
        {
            DynamoViewModel = dynamoViewModel;
        }

        public DynamoViewModel DynamoViewModel { get; }
    }
}

namespace Dynamo.Controls
{
    /// <summary>
    /// The node's body holds the input grid; right-clicking it opens the main context menu.
    /// </summary>
    public class NodeView : UserControl
    {
        public Grid inputGrid = new Grid();
        public ContextMenu MainContextMenu = new ContextMenu();

        public NodeView(NodeViewModel viewModel)
        {
            ViewModel = viewModel;
            Content = inputGrid;
            ContextMenu = MainContextMenu;
        }

        public NodeViewModel ViewModel { get; }
    }
}
