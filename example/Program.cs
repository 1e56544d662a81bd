using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Dynamo.Graph.Nodes;
using Dynamo.Models;
using Dynamo.ViewModels;
using Evnolio.Dynamo;
using Evnolio.Dynamo.Converters;
using Evnolio.Dynamo.NodeModels;
using Evnolio.Dynamo.ZeroTouch;
using Evnolio.Measure;
using Evnolio.SDK;
using Evnolio.SDK.ConnectionManager.UI;
using Evnolio.SDK.DataTableAPI;
using Evnolio.SDK.UI.Dialogs;
using Evnolio.Serialization;
using Evnolio.Serialization.Serializers;
using Utils = Evnolio.Dynamo.Converters.Utils;
using CM = Evnolio.SDK.ConnectionManager;

namespace Evnolio.Example
{
    /// <summary>
    /// Short uses of the project's parts. The first argument names the example, the rest are its input.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            try
            {
                switch (args.Length > 0 ? args[0] : string.Empty)
                {
                    case "measure":
                        return Measure(args);
                    case "geometry":
                        return GeometryJson();
                    case "plugin":
                        return Plugin(args);
                    case "graph":
                        return Graph(args);
                    case "connections":
                        return Connections(args.Length > 1 ? args[1] : "42");
                    default:
                        Console.Error.WriteLine("usage: Evnolio.Example measure <value> <from units> <to units> | geometry"
                            + " | plugin <user> <password> <project> <key> <number>..."
                            + " | graph <user> <password> <project> <key> <code block value> [<graph file>] | connections [value]");
                        return 2;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Converts a value between two unit expressions, e.g. "measure 12 inches feet" or "measure 1 ft/s^2 m/s^2".
        /// </summary>
        private static int Measure(string[] args)
        {
            var value = double.Parse(args[1], CultureInfo.InvariantCulture);
            var result = new Registry().Convert(Registry.parseUnits(args[2]), Registry.parseUnits(args[3]), value);
            Console.WriteLine("{0} {1} = {2} {3}", args[1], args[2], result.ToString("R", CultureInfo.InvariantCulture), args[3]);
            return 0;
        }

        /// <summary>
        /// Writes a few geometries to JSON as the plug-in writes a cell value, then reads them back.
        /// </summary>
        private static int GeometryJson()
        {
            var settings = new SerializationSettings { EnableUnitsSupport = true, StoreDictionaryToObject = SerializationSettings.StoreDictionaryMode.NotStore };
            settings.CustomSerializers.Add(new ConvertersSerializer(Utils.ConverterTypes));
            var origin = Point.ByCoordinates(0, 0, 0);
            var value = new List<object>
            {
                Line.ByStartPointEndPoint(origin, Point.ByCoordinates(3, 4, 0)),
                Arc.ByThreePoints(Point.ByCoordinates(1, 0, 0), Point.ByCoordinates(0, 1, 0), Point.ByCoordinates(-1, 0, 0)),
                new List<object> { origin, Circle.ByPlaneRadius(Plane.ByOriginNormal(origin, Vector.ZAxis()), 2) },
            };

            var json = DataProcessor.StoreObject(value, settings);
            Console.WriteLine(json);
            foreach (var item in (IList)DataProcessor.PopulateObject<DynamoDataWrapper>(DataSerializer.Deserialize<object>(json), settings).Value)
                Console.WriteLine(Show(item));
            return 0;
        }

        /// <summary>
        /// The plug-in's functions as Dynamo's VM calls them, against the store that EVNOLIO_STORE names: signs in,
        /// lists the keys of a project, pushes the numbers given and a line to a key and pulls the value back.
        /// </summary>
        private static int Plugin(string[] args)
        {
            var sdk = SDKHolder.Instance;
            sdk.EvnolioSDK.Login(args[1], args[2], false);
            sdk.UpdateProjects();
            var project = sdk.Projects.First(p => p.Name == args[3]);
            var keys = ZeroTouchCoreWrapper.GetProjectCells(string.Empty, Guid.NewGuid().ToString(), string.Empty, project.Id).ToList();
            Console.WriteLine("keys of {0}: {1}", project.Name, string.Join(", ", keys));

            var key = keys.First(k => k.ToString() == args[4]);
            var value = args.Skip(5).Select(a => (object)double.Parse(a, CultureInfo.InvariantCulture)).ToList();
            value.Add(Line.ByStartPointEndPoint(Point.ByCoordinates(0, 0, 0), Point.ByCoordinates(1, 1, 0)));
            var mode = Dynamo.Mode.AlwaysUpToDate.ToString();
            ZeroTouchCoreWrapper.ToEvnolio(keys, mode, value, string.Empty, false, key.Cell.CellId, string.Empty, Guid.NewGuid().ToString());
            Console.WriteLine("pushed to {0}: {1}", key, string.Join(", ", value));

            var back = (IList)ZeroTouchCoreWrapper.GetFromEvnolioData(keys, mode, string.Empty, Guid.NewGuid().ToString(), key.Cell.CellId, string.Empty);
            Console.WriteLine("pulled from {0}: {1}", key, string.Join(", ", back.Cast<object>()));
            return 0;
        }

        /// <summary>
        /// The plug-in's nodes as Dynamo runs them, against the store that EVNOLIO_STORE names: a graph with Project →
        /// Send to (fed by Flow Control's "always" mode and a code block's value) and Project → Receive from. The
        /// project and the key are chosen on the nodes, as the user chooses them on their views; then the graph is
        /// saved, opened again and run with the project its Project node kept.
        /// </summary>
        private static int Graph(string[] args)
        {
            SDKHolder.Instance.EvnolioSDK.Login(args[1], args[2], false);
            var model = new DynamoModel();
            var view = new DynamoViewModel(model);
            ZeroTouchCoreWrapper.CurrentDynamoViewModel = view;
            var projects = new ProjectsNodeModel();
            var flow = new FlowControlNodeModel { CurrentMode = Dynamo.Mode.AlwaysUpToDate };
            var value = new CodeBlockNodeModel(args[5]);
            var to = new ToEvnolioNodeModel();
            var from = new FromEvnolioNodeModel { DynamoView = view };
            foreach (var node in new NodeModel[] { projects, flow, value, to, from })
                model.ExecuteCommand(new DynamoModel.CreateNodeCommand(node, 0, 0, true, true));
            void Wire(NodeModel start, NodeModel end, int input)
            {
                model.ExecuteCommand(new DynamoModel.MakeConnectionCommand(start.GUID, 0, PortType.Output, DynamoModel.MakeConnectionCommand.Mode.Begin));
                model.ExecuteCommand(new DynamoModel.MakeConnectionCommand(end.GUID, input, PortType.Input, DynamoModel.MakeConnectionCommand.Mode.End));
            }
            Wire(projects, to, 0);
            Wire(flow, to, 1);
            Wire(value, to, 2);
            Wire(projects, from, 0);

            projects.CurrentProject = SDKHolder.Instance.Projects.First(p => p.Name == args[3]);
            projects.OnNodeModified(true);
            to.CurrentCellId = SDKHolder.Instance.GetProjectCells(projects.CurrentProject.Id).First(k => k.ToString() == args[4]).Cell.CellId;
            to.OnNodeModified(true);
            from.CurrentCellId = to.CurrentCellId;
            SDKHolder.Instance.GuidsPullData.Add(from.GUID.ToString());
            from.OnNodeModified(true);
            PrintNodes("ran", model);

            var path = args.Length > 6 ? args[6] : Path.Combine(Path.GetTempPath(), "evnolio-graph.dyn");
            model.CurrentWorkspace.SaveAs(path);
            model.OpenFileFromPath(path, true);
            var nodes = model.CurrentWorkspace.Nodes.ToList();
            projects = nodes.OfType<ProjectsNodeModel>().Single();
            Console.WriteLine("opened {0}: project {1}, Send to key {2}, Receive from key {3} holding {4}, Flow Control {5}", path,
                projects.LoadedProjectId, nodes.OfType<ToEvnolioNodeModel>().Single().LoadedKeyId,
                nodes.OfType<FromEvnolioNodeModel>().Single().CurrentCellId, nodes.OfType<FromEvnolioNodeModel>().Single().ValueJson,
                nodes.OfType<FlowControlNodeModel>().Single().CurrentMode);
            projects.CurrentProject = SDKHolder.Instance.Projects.First(p => p.Id == projects.LoadedProjectId);
            model.ForceRun();
            PrintNodes("ran again", model);
            return 0;
        }

        private static void PrintNodes(string title, DynamoModel model)
        {
            Console.WriteLine(title + ":");
            foreach (var node in model.CurrentWorkspace.Nodes)
                Console.WriteLine("  {0}: {1}{2}", node.Name, Show(node.CachedValue == null ? null : node.CachedValue.Data),
                    node.State == ElementState.Active ? string.Empty : " (" + node.ToolTipText + ")");
        }

        private static string Show(object value)
        {
            return value is IList ? "[" + string.Join(", ", ((IList)value).Cast<object>().Select(Show)) + "]"
                : value == null ? "null" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Uses the connection manager as a host plug-in does, on a store made for the run in a temp folder: signs in,
        /// links a new key, writes the value to it and reads it back. On Windows it signs in through the login library's
        /// dialog, then shows the connections grid, the SDK UI library's connection panel and its About dialog, and the
        /// login library's update prompt.
        /// </summary>
        private static int Connections(string value)
        {
            var store = Path.Combine(Path.GetTempPath(), "evnolio-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(store);
            File.WriteAllText(Path.Combine(store, "users.json"), "{ \"demo\": { \"Password\": \"demo\", \"FirstName\": \"Demo\" } }");
            Environment.SetEnvironmentVariable("EVNOLIO_STORE", store);
            try
            {
                var sdk = new EvnolioSDK("Example", "1.0", null);
                IEvnolioSDK session = sdk;
                var windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
                // On Windows the login library's dialog signs in: enter demo / demo.
                if ((windows ? session.ShowLoginDialog() : sdk.Login("demo", "demo", false)) == null)
                {
                    Console.Error.WriteLine("error: not signed in");
                    return 1;
                }
                var project = sdk.CurrentUser.CreateNewProject("Example");
                var key = project.DataTable.Create(userMetadata: new ClientMetadata { Label = "Height" });

                var manager = new CM.EvnolioConnectionManager(sdk);
                var connection = new CM.EvnolioConnection(CM.ConnectionDirection.ToEvnolio)
                {
                    ProjectId = project.Id, ProjectName = project.Name, CellId = key.CellId, CellLabel = key.ClientMetadata.Label,
                };
                manager.AddConnection(connection);
                manager.SDK.Set(connection, StreamUtils.GenerateStreamFromString(value));
                Console.WriteLine("{0} / {1}: {2}", connection.ProjectName, connection.CellLabel, manager.SDK.Get(connection));

                if (windows)
                {
                    ShowConnections(sdk, manager, connection, value);
                    ShowPanel(sdk, manager, value);
                    session.ShowUpdatePrompt();
                }
                return 0;
            }
            finally
            {
                Directory.Delete(store, true);
            }
        }

        /// <summary>
        /// The connections grid in a window, joined as a host joins it: Add and Edit open the key picker, Update sends the
        /// value (To Evnolio) or prints the key's value (From Evnolio); Delete drops the connection by itself.
        /// </summary>
        private static void ShowConnections(IEvnolioSDK sdk, CM.EvnolioConnectionManager manager, CM.EvnolioConnection connection, string value)
        {
            manager.UI.CreateConnection += (sender, e) =>
            {
                var added = new CM.EvnolioConnection(e.Direction);
                if (PickKey(sdk, added))
                    manager.AddConnection(added);
            };
            manager.UI.ConnectionChanged += (sender, e) => PickKey(sdk, e.Connection);
            manager.UI.ConnectionDataChanged += (sender, e) => Transfer(manager, e.Connection, value);
            manager.UI.HighlightConnection(connection);
            new System.Windows.Window { Title = "Connections", Width = 480, Height = 320, Content = manager.UI.ConnectionsViewControl }.ShowDialog();
        }

        /// <summary>
        /// Sends the value (To Evnolio) or prints the key's value (From Evnolio).
        /// </summary>
        private static void Transfer(CM.EvnolioConnectionManager manager, CM.EvnolioConnection connection, string value)
        {
            if (connection.Direction == CM.ConnectionDirection.ToEvnolio)
                manager.SDK.Set(connection, StreamUtils.GenerateStreamFromString(value));
            else
                Console.WriteLine("{0}: {1}", connection.CellLabel, manager.SDK.Get(connection));
            CM.SDKManager.Progress.Report(100);
        }

        /// <summary>
        /// The SDK UI library's connection panel on the same manager, joined as a host joins it: a key picked after
        /// From/To Evnolio becomes a connection, a row's Send or Receive transfers; then the About dialog.
        /// </summary>
        private static void ShowPanel(EvnolioSDK sdk, CM.EvnolioConnectionManager manager, string value)
        {
            var panel = new Evnolio.SDK.UI.ConnectionsUI(manager);
            panel.OnConnectionAdded += e =>
            {
                var project = sdk.CurrentUser.Projects.First(p => p.Id == e.ProjectId);
                manager.AddConnection(new CM.EvnolioConnection(e.Direction)
                {
                    ProjectId = project.Id, ProjectName = project.Name, CellId = e.KeyViewModel.CellId, CellLabel = e.KeyViewModel.CellLabel,
                });
            };
            manager.SendReceive += (sender, e) => Transfer(manager, e.Connection, value);
            new System.Windows.Window { Title = "Evnolio", Width = 360, Height = 480, Content = panel.EvnolioTabView }.ShowDialog();
            new InfoDialog(sdk, "Example", "1.0").ShowDialog();
        }

        /// <summary>
        /// The project and key picker in a dialog; the key picked when it closes goes into the connection.
        /// </summary>
        private static bool PickKey(IEvnolioSDK sdk, CM.EvnolioConnection connection)
        {
            var picker = new ProjectKeySelectionViewModel(sdk);
            var dialog = new DialogHolder { Header = "Select a key", WindowContent = new ProjectKeySelectionControl { ViewModel = picker } };
            picker.FillValues(connection);
            dialog.ShowDialog();
            if (picker.SelectedCell == null)
                return false;
            connection.ProjectId = picker.SelectedProject.Project.Id;
            connection.ProjectName = picker.SelectedProject.Project.Name;
            connection.CellId = picker.SelectedCell.CellInfo.CellId;
            connection.CellLabel = picker.SelectedCell.ItemName;
            return true;
        }
    }
}
