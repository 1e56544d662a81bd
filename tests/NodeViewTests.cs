using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Evnolio.Dynamo;
using Evnolio.Dynamo.ZeroTouch;
using Evnolio.SDK.DataTableAPI;
using Xunit;

namespace Evnolio.Tests
{
    /// <summary>
    /// What the key pickers' "+" button does (Evnolio.Dynamo.NodeModelsWpf, whose WPF views Mono cannot load): the "create key" dialog,
    /// driven as a user drives it (under xvfb-run), then the key made from its answers as the button's handler makes it.
    /// </summary>
    [Collection("Store")]
    public class NodeViewTests
    {
        private readonly StoreFixture store;

        public NodeViewTests(StoreFixture store)
        {
            this.store = store;
        }

        /// <summary>
        /// Shows the dialog modally, types the name and the description once it is shown and clicks OK, as the user does.
        /// </summary>
        private static CreateCellForm Answer(string name, string description)
        {
            var form = new CreateCellForm();
            form.Shown += (sender, e) =>
            {
                form.Controls["tBoxCellName"].Text = name;
                form.Controls["tBoxCellDescription"].Text = description;
                ((Button)form.Controls["btnOk"]).PerformClick();
                if (form.DialogResult != DialogResult.OK)
                    form.Close();
            };
            Assert.Equal(DialogResult.OK, form.ShowDialog());
            return form;
        }

        /// <summary>
        /// A name alone enables OK: the description may be left empty.
        /// </summary>
        [Fact]
        public void OkIsEnabledOnlyWithAName()
        {
            using (var form = new CreateCellForm())
            {
                var ok = form.Controls["btnOk"];
                Assert.False(ok.Enabled);
                form.Controls["tBoxCellName"].Text = "Height";
                Assert.True(ok.Enabled);
                form.Controls["tBoxCellDescription"].Text = "about";
                form.Controls["tBoxCellName"].Text = string.Empty;
                Assert.False(ok.Enabled);
            }
        }

        [Fact]
        public void KeyMadeFromTheDialogsAnswersIsListedFirst()
        {
            var project = store.NewProject("Width");
            using (var form = Answer("Height", "of the tower"))
            {
                Assert.Equal(new[] { "Height", "of the tower" }, new[] { form.CellName, form.CellDescription });
                ZeroTouchCoreWrapper.SetDocumentName();
                project.DataTable.CreateCell(Stream.Null, new ClientMetadata { Label = form.CellName, Description = form.CellDescription });
            }

            var first = ZeroTouchCoreWrapper.GetProjectCells(string.Empty, Guid.NewGuid().ToString(), string.Empty, project.Id).First().Cell;
            Assert.Equal(new[] { "Height", "of the tower" }, new[] { first.ClientMetadata.Label, first.ClientMetadata.Description });
        }
    }
}
