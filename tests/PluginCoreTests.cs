/*
 * Drives the static ZeroTouchCoreWrapper entry points against the shared store: listing a
 * project's keys, pushing and pulling values, reporting errors to a node, and signing out and back
 * in. Node puts a recording callback into the process-wide UpdateModelValueDictionary under a node
 * guid, so a test can see what the push path sends to that node. Push and Pull wrap ToEvnolio and
 * GetFromEvnolioData for a single key. Tests that sign out call store.SignIn in a finally block,
 * so the next test in the collection starts with a session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Evnolio.Dynamo;
using Evnolio.Dynamo.ZeroTouch;
using Xunit;

namespace Evnolio.Tests
{
    /// <summary>
    /// The functions Dynamo's VM calls when a graph runs, against a fresh store.
    /// </summary>
    [Collection("Store")]
    public class PluginCoreTests
    {
        private readonly StoreFixture store;

        /// <summary>
        /// xunit passes in the single StoreFixture shared by the "Store" collection, so projects
        /// made by earlier tests stay in the same store.
        /// </summary>
        public PluginCoreTests(StoreFixture store)
        {
            this.store = store;
        }

        /// <summary>
        /// Registers a node's callback as a node model does, and records what the functions send it.
        /// </summary>
        private static List<KeyValuePair<ModelProperty, string>> Node(string nodeGuid)
        {
            var sent = new List<KeyValuePair<ModelProperty, string>>();
            // The indexer assignment replaces any callback already registered for this guid. The
            // list keeps every (property, value) pair in the order the code under test sent them.
            ZeroTouchCoreWrapper.UpdateModelValueDictionary[nodeGuid] = (property, value) => sent.Add(new KeyValuePair<ModelProperty, string>(property, value));
            return sent;
        }

        private static object Push(CellWrapper key, string mode, object value, bool onRequest, string nodeGuid = "")
        {
            // Sends a single key and its own CellId, with a new random guid on each call, so no
            // two pushes share that argument.
            return ZeroTouchCoreWrapper.ToEvnolio(new[] { key }, mode, value, "", onRequest, key.Cell.CellId, nodeGuid, Guid.NewGuid().ToString());
        }

        private static object Pull(CellWrapper key, string mode, string nodeGuid = "")
        {
            // Reads through the same single key and CellId, with a new random guid on each call.
            return ZeroTouchCoreWrapper.GetFromEvnolioData(new[] { key }, mode, "", Guid.NewGuid().ToString(), key.Cell.CellId, nodeGuid);
        }

        [Fact]
        public void ProjectKeysAreListedNewestFirst()
        {
            var project = store.NewProject("first", "second", "third");

            var keys = ZeroTouchCoreWrapper.GetProjectCells("", Guid.NewGuid().ToString(), "", project.Id);

            // Keys made as first, second, third come back reversed. The second check shows the
            // wrapper keeps the SDK holder's order, compared by CellId.
            Assert.Equal(new[] { "third", "second", "first" }, keys.Select(k => k.ToString()));
            Assert.Equal(keys.Select(k => k.Cell.CellId), SDKHolder.Instance.GetProjectCells(project.Id).Select(k => k.Cell.CellId));
        }

        [Fact]
        public void ValuePushedAlwaysIsPulledBackAsEqualDynamoValues()
        {
            var key = StoreFixture.Key(store.NewProject("beam"), "beam");
            // Mixes a long, a double, a string, a Point and a nested list that holds a Line, so
            // one push covers both scalars and geometry.
            var value = new List<object> { 1L, 2.5, "text", Point.ByCoordinates(1, 2, 3), new List<object> { Line.ByStartPointEndPoint(Point.ByCoordinates(0, 0, 0), Point.ByCoordinates(1, 0, 0)) } };

            Push(key, Mode.AlwaysUpToDate.ToString(), value, false);

            // The point is stored as a JSON object, which is why the stored text opens a "{" after
            // the three scalars.
            Assert.StartsWith("[1,2.5,\"text\",{", StoreFixture.ValueOf(key));
            var back = (object[])Pull(key, Mode.AlwaysUpToDate.ToString());
            // Lists come back as object[] at every depth, while 1L stays a long and the geometry
            // compares equal to the original objects.
            Assert.Equal(new object[] { 1L, 2.5, "text", value[3], new object[] { ((List<object>)value[4])[0] } }, back);
        }

        [Fact]
        public void OnceModePushesOnlyOnRequestAndResetsTheRequest()
        {
            var key = StoreFixture.Key(store.NewProject("slab"), "slab");
            var sent = Node("once-node");

            // In once mode a push with onRequest false stores nothing, so the key's value stays an
            // empty string.
            Push(key, Mode.OnlyOnceOnCreation.ToString(), 1.0, false, "once-node");
            Assert.Equal(string.Empty, StoreFixture.ValueOf(key));

            // With onRequest true the value is written (2.0 is stored as "2") and PushData "false"
            // goes to the node, which clears its request.
            Push(key, Mode.OnlyOnceOnCreation.ToString(), 2.0, true, "once-node");
            Assert.Equal("2", StoreFixture.ValueOf(key));
            Assert.Contains(new KeyValuePair<ModelProperty, string>(ModelProperty.PushData, "false"), sent);
        }

        [Fact]
        public void ErrorsOfAForbiddenKeyAnUnsupportedValueAndASignedOutSessionReachTheNode()
        {
            var project = store.NewProject("open", "protected");
            var open = StoreFixture.Key(project, "open");
            var forbidden = StoreFixture.Key(project, "protected");
            var cellFile = Path.Combine(store.Root, "projects", project.Id, "cells", forbidden.Cell.CellId + ".json");
            // Marks the key as protected by editing its JSON file on disk. This depends on the
            // exact text "\"Protected\": false" in that file.
            File.WriteAllText(cellFile, File.ReadAllText(cellFile).Replace("\"Protected\": false", "\"Protected\": true"));
            var sent = Node("error-node");

            Push(forbidden, Mode.Push.ToString(), 1.0, false, "error-node");
            Assert.Equal(new KeyValuePair<ModelProperty, string>(ModelProperty.Error, "Failed to push data. Please add your protection key with \"Edit in Evnolio\" option."), sent.Last());

            Push(open, Mode.Push.ToString(), new List<object> { 1.0, CoordinateSystem.Identity() }, false, "error-node");
            // The CoordinateSystem is not a supported type. It is stored as null beside the 1, and
            // the node still gets a type error.
            Assert.Equal("[1,null]", StoreFixture.ValueOf(open));
            Assert.Contains(new KeyValuePair<ModelProperty, string>(ModelProperty.Error, "Evnolio: Type not supported"), sent);
            Assert.True(SDKHolder.Instance.HasUnsupportedData(new List<object> { 1.0, CoordinateSystem.Identity() }));
            Assert.False(SDKHolder.Instance.HasUnsupportedData(new List<object> { 1.0, Line.ByStartPointEndPoint(Point.ByCoordinates(0, 0, 0), Point.ByCoordinates(1, 0, 0)) }));

            // Once signed out, listing, pushing and pulling all return empty results instead of
            // throwing.
            SDKHolder.Instance.LogOut();
            try
            {
                Assert.Empty(ZeroTouchCoreWrapper.GetProjectCells("", "", "", project.Id));
                Assert.Empty((IEnumerable<object>)Push(open, Mode.Push.ToString(), 2.0, true));
                Assert.Empty((IEnumerable<object>)Pull(open, Mode.Push.ToString()));
            }
            finally
            {
                store.SignIn();
            }
            // The stored value is still "[1,null]", so the signed-out push of 2.0 wrote nothing.
            Assert.Equal("[1,null]", StoreFixture.ValueOf(open));
        }

        [Fact]
        public void LogInAfterLogOutSignsInTheUserThatEvnolioUserNames()
        {
            var project = store.NewProject();
            var loggedIn = 0;
            Action count = () => loggedIn++;
            SDKHolder.Instance.LoggedIn += count;
            try
            {
                SDKHolder.Instance.LogOut();
                // With the user variable cleared, LogIn signs no one in and LoggedIn is not
                // raised.
                Environment.SetEnvironmentVariable("EVNOLIO_USER", null);
                SDKHolder.Instance.LogIn();
                Assert.False(SDKHolder.Instance.IsLoggedIn);

                Environment.SetEnvironmentVariable("EVNOLIO_USER", StoreFixture.User);
                SDKHolder.Instance.LogIn();
                // The counter is 1, so the LoggedIn event fired once, and only for the second
                // LogIn.
                Assert.Equal(1, loggedIn);
                SDKHolder.Instance.UpdateProjects();
                Assert.Contains(SDKHolder.Instance.Projects, p => p.Id == project.Id);
            }
            finally
            {
                // Clears the variable, removes the same delegate instance and signs in again, so
                // later tests see the fixture's session and no extra handler.
                Environment.SetEnvironmentVariable("EVNOLIO_USER", null);
                SDKHolder.Instance.LoggedIn -= count;
                store.SignIn();
            }
        }
    }
}
