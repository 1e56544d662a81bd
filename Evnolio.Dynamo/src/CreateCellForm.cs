/*
 * Dialog that collects a new key's name and optional description. Grey labels laid over each text
 * box act as placeholders: each is visible only while its box is empty, and clicking one focuses
 * its box. OK stays disabled until the name is non-empty, so CellName is only set to non-empty
 * text, while CellDescription may be empty.
 */
using System;
using System.Windows.Forms;

namespace Evnolio.Dynamo
{
    public partial class CreateCellForm : Form
    {
        public string CellName { get; set; }
        public string CellDescription { get; set; }

        public CreateCellForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs before the form closes with the OK dialog result, so callers read both properties
        /// after ShowDialog returns OK.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            CellName = tBoxCellName.Text;
            CellDescription = tBoxCellDescription.Text;

            cellName_lbl.Visible = string.IsNullOrEmpty(tBoxCellName.Text);
            cellDescription_lbl.Visible = string.IsNullOrEmpty(tBoxCellDescription.Text);
        }

        private void tBoxCellName_TextChanged(object sender, EventArgs e)
        {
            btnOk.Enabled = !string.IsNullOrEmpty(tBoxCellName.Text);
            cellName_lbl.Visible = string.IsNullOrEmpty(tBoxCellName.Text);
        }

        private void CreateCellForm_Shown(object sender, EventArgs e)
        {
            tBoxCellName.Focus();
        }

        private void tBoxCellDescription_TextChanged(object sender, EventArgs e)
        {
            cellDescription_lbl.Visible = string.IsNullOrEmpty(tBoxCellDescription.Text);
        }

        private void cellName_lbl_Click(object sender, EventArgs e)
        {
            tBoxCellName.Focus();
        }

        private void cellDescription_lbl_Click(object sender, EventArgs e)
        {
            tBoxCellDescription.Focus();
        }
    }
}
