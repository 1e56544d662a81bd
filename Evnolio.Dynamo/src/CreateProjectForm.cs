/*
 * Dialog asking for a project name. OK is enabled only while the box holds text. A grey label over
 * the box acts as a placeholder that hides once text is typed and turns clicks into focus on the
 * box. ProjectName is copied from the box when OK is clicked.
 */
using System;
using System.Windows.Forms;

namespace Evnolio.Dynamo
{
    public partial class CreateProjectForm : Form
    {
        public string ProjectName { get; set; }

        public CreateProjectForm()
        {
            InitializeComponent();
        }

        private void tBoxProjectName_TextChanged(object sender, EventArgs e)
        {
            lbCreateNew.Visible = string.IsNullOrEmpty(tBoxProjectName.Text);
            btnOk.Enabled = !string.IsNullOrEmpty(tBoxProjectName.Text);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            ProjectName = tBoxProjectName.Text;
        }

        private void CreateProjectForm_Shown(object sender, EventArgs e)
        {
            tBoxProjectName.Focus();
        }

        private void lbCreateNew_Click(object sender, EventArgs e)
        {
            tBoxProjectName.Focus();
        }
    }
}
