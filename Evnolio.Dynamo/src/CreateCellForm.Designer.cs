namespace Evnolio.Dynamo
{
    partial class CreateCellForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tBoxCellName = new System.Windows.Forms.TextBox();
            this.tBoxCellDescription = new System.Windows.Forms.TextBox();
            this.cellDescription_lbl = new System.Windows.Forms.Label();
            this.cellName_lbl = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.AutoSize = true;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Enabled = false;
            this.btnOk.Location = new System.Drawing.Point(127, 76);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(41, 26);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.AutoSize = true;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(174, 76);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(57, 26);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // tBoxCellName
            // 
            this.tBoxCellName.Font = new System.Drawing.Font("Segoe UI", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.tBoxCellName.Location = new System.Drawing.Point(12, 12);
            this.tBoxCellName.Name = "tBoxCellName";
            this.tBoxCellName.Size = new System.Drawing.Size(219, 25);
            this.tBoxCellName.TabIndex = 3;
            this.tBoxCellName.TextChanged += new System.EventHandler(this.tBoxCellName_TextChanged);
            // 
            // tBoxCellDescription
            // 
            this.tBoxCellDescription.Font = new System.Drawing.Font("Segoe UI", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.tBoxCellDescription.Location = new System.Drawing.Point(12, 43);
            this.tBoxCellDescription.Name = "tBoxCellDescription";
            this.tBoxCellDescription.Size = new System.Drawing.Size(219, 25);
            this.tBoxCellDescription.TabIndex = 4;
            this.tBoxCellDescription.TextChanged += new System.EventHandler(this.tBoxCellDescription_TextChanged);
            // 
            // cellDescription_lbl
            // 
            this.cellDescription_lbl.AutoEllipsis = true;
            this.cellDescription_lbl.BackColor = System.Drawing.SystemColors.Window;
            this.cellDescription_lbl.Font = new System.Drawing.Font("Segoe UI", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cellDescription_lbl.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(155)))), ((int)(((byte)(155)))), ((int)(((byte)(155)))));
            this.cellDescription_lbl.Location = new System.Drawing.Point(17, 47);
            this.cellDescription_lbl.Margin = new System.Windows.Forms.Padding(3);
            this.cellDescription_lbl.Name = "cellDescription_lbl";
            this.cellDescription_lbl.Size = new System.Drawing.Size(211, 18);
            this.cellDescription_lbl.TabIndex = 6;
            this.cellDescription_lbl.Text = "Enter key description...";
            this.cellDescription_lbl.Click += new System.EventHandler(this.cellDescription_lbl_Click);
            // 
            // cellName_lbl
            // 
            this.cellName_lbl.AutoEllipsis = true;
            this.cellName_lbl.BackColor = System.Drawing.SystemColors.Window;
            this.cellName_lbl.Font = new System.Drawing.Font("Segoe UI", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.cellName_lbl.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(155)))), ((int)(((byte)(155)))), ((int)(((byte)(155)))));
            this.cellName_lbl.Location = new System.Drawing.Point(17, 15);
            this.cellName_lbl.Margin = new System.Windows.Forms.Padding(3);
            this.cellName_lbl.Name = "cellName_lbl";
            this.cellName_lbl.Size = new System.Drawing.Size(211, 18);
            this.cellName_lbl.TabIndex = 7;
            this.cellName_lbl.Text = "Enter key name...";
            this.cellName_lbl.Click += new System.EventHandler(this.cellName_lbl_Click);
            // 
            // CreateCellForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(243, 111);
            this.ControlBox = false;
            this.Controls.Add(this.cellName_lbl);
            this.Controls.Add(this.cellDescription_lbl);
            this.Controls.Add(this.tBoxCellDescription);
            this.Controls.Add(this.tBoxCellName);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "CreateCellForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create new Key";
            this.Shown += new System.EventHandler(this.CreateCellForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox tBoxCellName;
        private System.Windows.Forms.TextBox tBoxCellDescription;
        private System.Windows.Forms.Label cellDescription_lbl;
        private System.Windows.Forms.Label cellName_lbl;
    }
}
