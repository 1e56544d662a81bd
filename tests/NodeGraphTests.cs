/*
 * Runs Evnolio nodes in Dynamo graphs built through DynamoModel commands. Each test makes a
 * project in the shared store, wires project, flow-control, send and receive nodes, and checks the
 * values that reach the store or the nodes. Graph helpers build a node first, wire it, then set
 * its project or key and mark it modified so that it runs. The static constructor puts every test
 * inside Revit with one document whose units start in metres. The unit test changes those units on
 * that same shared document.
 */
using System.Collections;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using CoreNodeModels.Input;
using Dynamo.Applications;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Workspaces;
using Dynamo.Models;
using Dynamo.ViewModels;
using Evnolio.Dynamo;
using Evnolio.Dynamo.NodeModels;
using Evnolio.Dynamo.NodeModels.Deprecated;
using Evnolio.Dynamo.ZeroTouch;
using Evnolio.SDK;
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.Types;
using RevitServices.Persistence;
using Xunit;

namespace Evnolio.Tests
{
    /// <summary>
    /// The nodes in graphs run by the host's stand-in, against a fresh store. The test does what the nodes' views do:
    /// it gives them the view model, chooses the project and the key, and asks for a push or a pull.
    /// </summary>
    [Collection("Store")]
    public class NodeGraphTests
    {
        /// <summary>
        /// A single document for all tests, because it is set once in the static constructor.
        /// </summary>
        private static readonly Document document = new Document(DisplayUnitType.DUT_METERS);
        private readonly StoreFixture store;
        private readonly DynamoModel model = new DynamoModel();

        /// <summary>
        /// The graphs run inside Revit, with a document in metres: the units watcher asks once per process.
        /// </summary>
        static NodeGraphTests()
        {
            // A non-null ControlledApplication makes AddIdleAction run actions at once instead of
            // throwing. It also lets Document.SetUnits raise DocumentChanged.
            DynamoRevitApp.ControlledApplication = new ControlledApplication();
            DocumentManager.Instance.CurrentDBDocument = document;
        }

        public NodeGraphTests(StoreFixture store)
        {
            this.store = store;
            // The nodes reach the view model through this static property, so each test sets it to
            // the view model of its own new model.
            ZeroTouchCoreWrapper.CurrentDynamoViewModel = new DynamoViewModel(model);
        }

        private HomeWorkspaceModel Workspace => (HomeWorkspaceModel)model.CurrentWorkspace;

        private T Add<T>(T node) where T : NodeModel
        {
            // Nodes are created by command at (0, 0), as the view would create them.
            model.ExecuteCommand(new DynamoModel.CreateNodeCommand(node, 0, 0, true, true));
            if (node is FromEvnolioNodeModel from)
                from.DynamoView = ZeroTouchCoreWrapper.CurrentDynamoViewModel;
            return node;
        }

        private void Connect(NodeModel start, NodeModel end, int input)
        {
            // A connection takes two commands: begin on output 0 of the start node, then end on
            // the given input of the end node.
            model.ExecuteCommand(new DynamoModel.MakeConnectionCommand(start.GUID, 0, PortType.Output, DynamoModel.MakeConnectionCommand.Mode.Begin));
            model.ExecuteCommand(new DynamoModel.MakeConnectionCommand(end.GUID, input, PortType.Input, DynamoModel.MakeConnectionCommand.Mode.End));
        }

        private ProjectsNodeModel ProjectNode(Project project)
        {
            var node = Add(new ProjectsNodeModel());
            node.CurrentProject = project;
            // Marking the node modified runs it with the chosen project, so CachedValue holds that
            // project's keys.
            node.OnNodeModified(true);
            return node;
        }

        private FlowControlNodeModel Always()
        {
            return Add(new FlowControlNodeModel { CurrentMode = Mode.AlwaysUpToDate });
        }

        /// <summary>
        /// Project → Send to, with a code block's value and the key chosen.
        /// </summary>
        private ToEvnolioNodeModel Send(NodeModel projects, CellWrapper key, string code)
        {
            var to = Add(new ToEvnolioNodeModel());
            Connect(projects, to, 0);
            // The value goes to input 2. Input 1 is left for a flow-control node, which the tests
            // connect later.
            Connect(Add(new CodeBlockNodeModel(code)), to, 2);
            to.CurrentCellId = key.Cell.CellId;
            to.OnNodeModified(true);
            return to;
        }

        /// <summary>
        /// Project → Receive from, with the key chosen and pulled.
        /// </summary>
        private FromEvnolioNodeModel Receive(NodeModel projects, CellWrapper key)
        {
            var from = Add(new FromEvnolioNodeModel());
            Connect(projects, from, 0);
            from.CurrentCellId = key.Cell.CellId;
            // Listing the node's GUID in GuidsPullData asks for a pull, so the run below reads the
            // key's value.
            SDKHolder.Instance.GuidsPullData.Add(from.GUID.ToString());
            from.OnNodeModified(true);
            return from;
        }

        private static void SetInStore(CellWrapper key, string json)
        {
            key.Project.DataTable.SetCell(key.Cell.CellId, StreamUtils.GenerateStreamFromString(json));
        }

        [Fact]
        public void ProjectListsItsKeysAndTakesTheFilter()
        {
            var projects = ProjectNode(store.NewProject("Height", "Footprint"));
            // The expected order, Footprint before Height, is not the order in which the keys were
            // made.
            Assert.Equal(new[] { "Footprint", "Height" }, projects.CachedValue.GetElements().Select(k => k.Data.ToString()));

            Connect(Add(new StringInput { Value = "Hei" }), projects, 0);
            // A string connected to input 0 becomes the project node's filter.
            Assert.Equal("Hei", projects.Filter);
        }

        [Fact]
        public void SendToPushesTheValueOnRequest()
        {
            var key = StoreFixture.Key(store.NewProject("Height"), "Height");
            var to = Send(ProjectNode(key.Project), key, "12.5");
            // Without a push request, the run leaves the key empty.
            Assert.Equal(string.Empty, StoreFixture.ValueOf(key));

            to.PushData = true;
            to.OnNodeModified(true);
            Assert.Equal("12.5", StoreFixture.ValueOf(key));
            // The push request is used up by the run that performs it.
            Assert.False(to.PushData);
        }

        [Fact]
        public void FlowControlsModeMakesSendToPushOnEveryRun()
        {
            var key = StoreFixture.Key(store.NewProject("Height"), "Height");
            var to = Send(ProjectNode(key.Project), key, "3");

            // The always mode on input 1 makes the node push as soon as it runs, with no PushData.
            Connect(Always(), to, 1);
            Assert.Equal("3", StoreFixture.ValueOf(key));
        }

        [Fact]
        public void ReceiveFromReturnsTheValueAndFollowsUpdatesInTheAlwaysMode()
        {
            var key = StoreFixture.Key(store.NewProject("Height"), "Height");
            SetInStore(key, "7");
            var from = Receive(ProjectNode(key.Project), key);
            // The JSON integer 7 reads as the long 7L.
            Assert.Equal(7L, from.CachedValue.Data);

            Connect(Always(), from, 1);
            // In the always mode, a change in the store reaches the node's cached value without
            // another pull request.
            SetInStore(key, "8");
            Assert.Equal(8L, from.CachedValue.Data);
        }

        [Fact]
        public void DeletedNodesLetGoOfTheirProject()
        {
            var key = StoreFixture.Key(store.NewProject("Height"), "Height");
            var projects = ProjectNode(key.Project);
            var from = Receive(projects, key);
            Connect(Always(), from, 1);
            model.ExecuteCommand(new DynamoModel.DeleteModelCommand(from.GUID));
            model.ExecuteCommand(new DynamoModel.DeleteModelCommand(projects.GUID));
            // The test takes the GUID out itself. The check below then shows that the changes in
            // the store do not put it back.
            SDKHolder.Instance.GuidsPullData.Remove(from.GUID.ToString());

            SetInStore(key, "9");
            key.Project.DataTable.CreateCell(Stream.Null, new ClientMetadata { Label = "Width" });

            Assert.DoesNotContain(from.GUID.ToString(), SDKHolder.Instance.GuidsPullData);
            // A new key in the project no longer marks the deleted project node modified.
            Assert.False(projects.IsModified);
        }

        [Fact]
        public void SendToThatCouldNotSubscribeWarnsAndSubscribesWhenItsProjectIsChosenAgain()
        {
            var key = StoreFixture.Key(store.NewProject("Height"), "Height");
            var other = store.NewProject("Width");
            var projects = ProjectNode(key.Project);
            var to = Send(projects, key, "3");
            var changes = 0;
            to.CellChanged = () => changes++;

            // Signed out, the node cannot subscribe to the newly chosen project and turns to a
            // warning. The finally block signs in again so that later tests still have a user.
            SDKHolder.Instance.EvnolioSDK.Logout();
            try
            {
                projects.CurrentProject = other;
                to.UpdateModelValue(ModelProperty.CellId, other.Id);
                Assert.Equal(ElementState.Warning, to.State);
            }
            finally
            {
                store.SignIn();
            }
            projects.CurrentProject = key.Project;
            to.UpdateModelValue(ModelProperty.CellId, key.Project.Id);
            // The count of 1 shows that choosing the project again after signing in subscribed the
            // node once.
            key.Project.DataTable.CreateCell(Stream.Null, new ClientMetadata { Label = "Width" });

            Assert.Equal(1, changes);
        }

        [Fact]
        public void SavedGraphReloadsWithItsProjectKeysModeAndValue()
        {
            var key = StoreFixture.Key(store.NewProject("Height"), "Height");
            var projects = ProjectNode(key.Project);
            Connect(Always(), Send(projects, key, "5"), 1);
            Receive(projects, key);
            var path = Path.Combine(store.Root, "graph.dyn");
            Workspace.SaveAs(path);
            // The store is changed to 6 after saving, so the 5 read later comes from the reloaded
            // graph's push.
            SetInStore(key, "6");

            model.OpenFileFromPath(path, true);
            var nodes = model.CurrentWorkspace.Nodes.ToList();
            projects = nodes.OfType<ProjectsNodeModel>().Single();
            Assert.Equal(key.Project.Id, projects.LoadedProjectId);
            Assert.Equal(key.Cell.CellId, nodes.OfType<ToEvnolioNodeModel>().Single().LoadedKeyId);
            Assert.Equal(Mode.AlwaysUpToDate, nodes.OfType<FlowControlNodeModel>().Single().CurrentMode);
            // The loaded project node keeps only the id. The test chooses the matching project, as
            // the view would.
            projects.CurrentProject = SDKHolder.Instance.Projects.First(p => p.Id == projects.LoadedProjectId);
            Workspace.Run();
            // 5, not 6: on this run, the always-mode send wrote its 5 over the 6 before the
            // receive read the key.
            Assert.Equal(5L, nodes.OfType<FromEvnolioNodeModel>().Single().CachedValue.Data);
        }

        [Fact]
        public void OldGraphWithDeprecatedNodesLoadsAndRuns()
        {
            var path = Path.Combine(store.Root, "old.dyn");
            // A graph in the older XML format: the project, keys, selector and mode-switch nodes
            // feed a ToEvnolio and a FromEvnolio node.
            File.WriteAllText(path, @"<Workspace Name=""Old"" RunType=""Automatic""><Elements>
<EvnolioPipe.Dynamo.NodeModels.EvnolioProjects guid=""00000000-0000-0000-0000-000000000001"" />
<EvnolioPipe.Dynamo.NodeModels.EvnolioProjectKeys guid=""00000000-0000-0000-0000-000000000002"" />
<EvnolioPipe.Dynamo.NodeModels.EvnolioSelector guid=""00000000-0000-0000-0000-000000000003""><instance type=""EvnolioPipe.Dynamo.Utilities.MyEvnolioKey"" id=""height"" /></EvnolioPipe.Dynamo.NodeModels.EvnolioSelector>
<EvnolioPipe.Dynamo.NodeModels.EvnolioModeSwitcher guid=""00000000-0000-0000-0000-000000000004""><instance data=""Push"" /></EvnolioPipe.Dynamo.NodeModels.EvnolioModeSwitcher>
<EvnolioPipe.Dynamo.NodeModels.ToEvnolio guid=""00000000-0000-0000-0000-000000000005"" />
<EvnolioPipe.Dynamo.NodeModels.FromEvnolio guid=""00000000-0000-0000-0000-000000000006"" />
</Elements><Connectors>
<C start=""00000000-0000-0000-0000-000000000001"" start_index=""0"" end=""00000000-0000-0000-0000-000000000002"" end_index=""0"" />
<C start=""00000000-0000-0000-0000-000000000002"" start_index=""0"" end=""00000000-0000-0000-0000-000000000003"" end_index=""0"" />
<C start=""00000000-0000-0000-0000-000000000003"" start_index=""0"" end=""00000000-0000-0000-0000-000000000005"" end_index=""0"" />
<C start=""00000000-0000-0000-0000-000000000004"" start_index=""0"" end=""00000000-0000-0000-0000-000000000005"" end_index=""1"" />
<C start=""00000000-0000-0000-0000-000000000003"" start_index=""0"" end=""00000000-0000-0000-0000-000000000006"" end_index=""0"" />
</Connectors></Workspace>");

            model.OpenFileFromPath(path);
            var nodes = model.CurrentWorkspace.Nodes.ToList();
            Assert.Equal(6, nodes.Count);
            // The old mode-switch data "Push" loads as the always mode.
            Assert.Equal(Mode.AlwaysUpToDate, nodes.OfType<EvnolioModeSwitcher>().Single().CurrentMode);
            // The key id "height" chosen in the old selector is carried into both the send and the
            // receive node.
            Assert.Equal("height", nodes.OfType<ToEvnolio>().Single().CellId);
            Assert.Equal("height", nodes.OfType<FromEvnolio>().Single().CellId);
            // The old receive node runs and gives an empty list.
            Assert.Empty((IList)nodes.OfType<FromEvnolio>().Single().CachedValue.Data);
        }

        [Fact]
        public void UnitChangeInTheDocumentRunsSendToAgainInTheAlwaysMode()
        {
            var key = StoreFixture.Key(store.NewProject("Height"), "Height");
            Connect(Always(), Send(ProjectNode(key.Project), key, "3"), 1);
            // The store is set back to 0 after the first push, so a "3" afterwards can only come
            // from a new push.
            SetInStore(key, "0");

            var units = document.GetUnits();
            units.SetFormatOptions(UnitType.UT_Length, new FormatOptions(DisplayUnitType.DUT_DECIMAL_FEET));
            // SetUnits raises DocumentChanged, and the always-mode send runs again and pushes its
            // 3.
            document.SetUnits(units);
            Assert.Equal("3", StoreFixture.ValueOf(key));
        }

        [Fact]
        public void NodesWarnOfInputsTheyCannotTake()
        {
            var projects = ProjectNode(store.NewProject("Height"));
            var from = Add(new FromEvnolioNodeModel());
            Connect(projects, from, 0);
            Connect(Add(new StringInput { Value = "Sometimes" }), from, 1);
            // Only a flow-control mode is accepted on input 1. A plain string there is reported as
            // an incorrect mode.
            Assert.Equal("Incorrect mode connected", from.ToolTipText);

            var to = Add(new ToEvnolioNodeModel());
            Connect(Add(new StringInput { Value = "Height" }), to, 0);
            // The send node's input 0 takes keys from a project node, not a string.
            Assert.Equal("Expected Evnolio Keys", to.ToolTipText);

            Connect(Add(new FlowControlNodeModel()), projects, 0);
            Assert.Equal("Invalid filter input", projects.ToolTipText);
            // A flow-control node on the filter input is refused, and the project node gives null
            // instead of keys.
            Assert.Null(projects.CachedValue.Data);
        }

        [Fact]
        public void SendToFedByReceiveFromOnTheSameKeyStopsAsACycle()
        {
            var key = StoreFixture.Key(store.NewProject("Height"), "Height");
            // Manual runs let the test decide when each run happens.
            Workspace.RunSettings.RunType = RunType.Manual;
            var projects = ProjectNode(key.Project);
            var to = Send(projects, key, "1");
            var flow = Always();
            Connect(flow, to, 1);
            var from = Receive(projects, key);
            Connect(flow, from, 1);
            // The receive node's output feeds the send node's value on the same key, which closes
            // a loop through the store.
            Connect(from, to, 2);
            Workspace.Run();
            var pushed = key.Project.DataTable.Cells.Single().Metadata.Modify.Time;

            Workspace.Run();
            Assert.Equal("Cyclic dependence", to.ToolTipText);
            // On the second run, the send node reports the cycle and does not push: the modify
            // time stays as the first run left it.
            Assert.Equal(pushed, key.Project.DataTable.Cells.Single().Metadata.Modify.Time);
        }
    }
}
