/*
 * Six view customizations for deprecated Evnolio nodes, all with the same body. The first
 * CustomizeView that runs while MigrationManager has no Dynamo view model stores that node view's
 * Dispatcher and view model in MigrationManager's static fields and marks its own node as
 * modified. Any later call finds the view model already set and does nothing, so only one node is
 * marked this way while the stored view model stays set. None of them subscribes to anything, so
 * each Dispose is empty.
 */
using System.Windows.Controls;
using Dynamo.Controls;
using Dynamo.Wpf;
using Evnolio.Dynamo.NodeModels.Deprecated;
using Evnolio.Dynamo.NodeModels;
using System.Windows.Threading;

namespace Evnolio.Dynamo.NodeModelsWpf.Deprecated
{
    /// <summary>
    /// NodeModel customization for EvnolioModeSwitcher.
    /// </summary>
    public class EvnolioModeSwitcherCustomization : INodeViewCustomization<EvnolioModeSwitcher>
    {
        /// <summary>
        /// The null check makes the static hand-off happen only once, whichever deprecated node
        /// type is shown first.
        /// </summary>
        public void CustomizeView(EvnolioModeSwitcher model, NodeView nodeView)
        {
            if (MigrationManager.CurrentDynamoViewModel == null)
            {
                // Here the view model is stored before the dispatcher, unlike the other five
                // customizations.
                MigrationManager.CurrentDynamoViewModel = nodeView.ViewModel.DynamoViewModel;
                MigrationManager.Dispatcher = nodeView.Dispatcher;
                // Marks only this node as modified; other deprecated nodes already on the canvas
                // are not marked by this check.
                model.OnNodeModified(true);
            }
        }

        /// <summary>
        /// Nothing to release, since CustomizeView adds no handlers.
        /// </summary>
        public void Dispose()
        { }
    }

    /// <summary>
    /// NodeModel customization for EvnolioSelector.
    /// </summary>
    public class EvnolioSelectorCustomization : INodeViewCustomization<EvnolioSelector>
    {
        public void CustomizeView(EvnolioSelector model, NodeView nodeView)
        {
            if (MigrationManager.CurrentDynamoViewModel == null)
            {
                // Same hand-off as above: the dispatcher and view model are kept only if none is
                // stored yet.
                MigrationManager.Dispatcher = nodeView.Dispatcher;
                MigrationManager.CurrentDynamoViewModel = nodeView.ViewModel.DynamoViewModel;
                model.OnNodeModified(true);
            }
        }

        public void Dispose()
        { }
    }

    /// <summary>
    /// NodeModel customization for ToEvnolio.
    /// </summary>
    public class ToEvnolioCustomization : INodeViewCustomization<ToEvnolio>
    {
        public void CustomizeView(ToEvnolio model, NodeView nodeView)
        {
            if (MigrationManager.CurrentDynamoViewModel == null)
            {
                MigrationManager.Dispatcher = nodeView.Dispatcher;
                MigrationManager.CurrentDynamoViewModel = nodeView.ViewModel.DynamoViewModel;
                model.OnNodeModified(true);
            }
        }

        public void Dispose()
        { }
    }

    /// <summary>
    /// NodeModel customization for FromEvnolio.
    /// </summary>
    public class FromEvnolioCustomization : INodeViewCustomization<FromEvnolio>
    {
        public void CustomizeView(FromEvnolio model, NodeView nodeView)
        {
            if (MigrationManager.CurrentDynamoViewModel == null)
            {
                MigrationManager.Dispatcher = nodeView.Dispatcher;
                MigrationManager.CurrentDynamoViewModel = nodeView.ViewModel.DynamoViewModel;
                model.OnNodeModified(true);
            }
        }

        public void Dispose()
        { }
    }

    /// <summary>
    /// NodeModel customization for EvnolioProjectKeys.
    /// </summary>
    public class EvnolioProjectKeysCustomization : INodeViewCustomization<EvnolioProjectKeys>
    {
        public void CustomizeView(EvnolioProjectKeys model, NodeView nodeView)
        {
            if (MigrationManager.CurrentDynamoViewModel == null)
            {
                MigrationManager.Dispatcher = nodeView.Dispatcher;
                MigrationManager.CurrentDynamoViewModel = nodeView.ViewModel.DynamoViewModel;
                model.OnNodeModified(true);
            }
        }

        public void Dispose()
        { }
    }

    /// <summary>
    /// NodeModel customization for EvnolioProjects.
    /// </summary>
    public class EvnolioProjectsCustomization : INodeViewCustomization<EvnolioProjects>
    {
        public void CustomizeView(EvnolioProjects model, NodeView nodeView)
        {
            if (MigrationManager.CurrentDynamoViewModel == null)
            {
                MigrationManager.Dispatcher = nodeView.Dispatcher;
                MigrationManager.CurrentDynamoViewModel = nodeView.ViewModel.DynamoViewModel;
                model.OnNodeModified(true);
            }
        }

        public void Dispose()
        { }
    }
}
