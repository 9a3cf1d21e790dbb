namespace SelsaVex
{
	partial class ProjectForm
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
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectForm));
            bindingSource1 = new System.Windows.Forms.BindingSource(components);
            projectSelect = new System.Windows.Forms.ComboBox();
            projectSubmit = new System.Windows.Forms.Button();
            infoLabel = new System.Windows.Forms.Label();
            errorProvider = new System.Windows.Forms.ErrorProvider(components);
            cb_buildingTypeSelection = new System.Windows.Forms.ComboBox();
            label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)bindingSource1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)errorProvider).BeginInit();
            SuspendLayout();
            // 
            // projectSelect
            // 
            projectSelect.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            projectSelect.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            projectSelect.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            projectSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            projectSelect.DropDownWidth = 275;
            projectSelect.FormattingEnabled = true;
            projectSelect.Location = new System.Drawing.Point(150, 31);
            projectSelect.Name = "projectSelect";
            projectSelect.Size = new System.Drawing.Size(440, 21);
            projectSelect.Sorted = true;
            projectSelect.TabIndex = 0;
            projectSelect.SelectedIndexChanged += projectSelect_SelectedIndexChanged;
            projectSelect.DropDownClosed += projectSelect_DropDownClosed;
            // 
            // projectSubmit
            // 
            projectSubmit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            projectSubmit.Location = new System.Drawing.Point(487, 137);
            projectSubmit.Name = "projectSubmit";
            projectSubmit.Size = new System.Drawing.Size(75, 23);
            projectSubmit.TabIndex = 1;
            projectSubmit.Text = "Submit";
            projectSubmit.UseVisualStyleBackColor = true;
            projectSubmit.Click += ProjectSubmitClick;
            // 
            // infoLabel
            // 
            infoLabel.AutoSize = true;
            infoLabel.Location = new System.Drawing.Point(23, 34);
            infoLabel.Name = "infoLabel";
            infoLabel.Size = new System.Drawing.Size(121, 13);
            infoLabel.TabIndex = 2;
            infoLabel.Text = "Linked cove.tool project";
            // 
            // errorProvider
            // 
            errorProvider.ContainerControl = this;
            // 
            // cb_buildingTypeSelection
            // 
            cb_buildingTypeSelection.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            cb_buildingTypeSelection.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            cb_buildingTypeSelection.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            cb_buildingTypeSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cb_buildingTypeSelection.DropDownWidth = 175;
            cb_buildingTypeSelection.FormattingEnabled = true;
            cb_buildingTypeSelection.Location = new System.Drawing.Point(151, 65);
            cb_buildingTypeSelection.Name = "cb_buildingTypeSelection";
            cb_buildingTypeSelection.Size = new System.Drawing.Size(439, 21);
            cb_buildingTypeSelection.Sorted = true;
            cb_buildingTypeSelection.TabIndex = 3;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(23, 68);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(71, 13);
            label1.TabIndex = 4;
            label1.Text = "Building Type";
            // 
            // ProjectForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(605, 178);
            Controls.Add(label1);
            Controls.Add(cb_buildingTypeSelection);
            Controls.Add(infoLabel);
            Controls.Add(projectSubmit);
            Controls.Add(projectSelect);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "ProjectForm";
            Text = "Project Settings";
            ((System.ComponentModel.ISupportInitialize)bindingSource1).EndInit();
            ((System.ComponentModel.ISupportInitialize)errorProvider).EndInit();
            ResumeLayout(false);
            PerformLayout();
		}

		#endregion

		private System.Windows.Forms.BindingSource bindingSource1;
		private System.Windows.Forms.ComboBox projectSelect;
		private System.Windows.Forms.Button projectSubmit;
		private System.Windows.Forms.Label infoLabel;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cb_buildingTypeSelection;
	}
}
