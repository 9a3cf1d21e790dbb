using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using SelsaVex.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelsaVex
{
	public partial class ProjectForm : Form
	{
		/// <summary>
		/// Static, so the building type from the last submit stays readable after the dialog closes
		/// and is shared by every instance.
		/// </summary>
		public static string BuildingTypeSelection { get; set; }
		public ProjectForm() : this(Globals.DbDoc) { }

		/// <summary>
		/// The project link is stored in this document.
		/// </summary>
		public ProjectForm(Autodesk.Revit.DB.Document document)
		{
			Globals.DbDoc = document;
			InitializeComponent();
			var success = Utils.GetProjects(out List<CoveProject> projects, out string error);

			if (!success)
			{
				errorProvider.SetError(projectSubmit, error);
				projectSubmit.Enabled = false;
			}
			else if (projects.Count > 0)
			{
				projectSelect.DataSource = projects;
				projectSelect.DisplayMember = "Name";
				projectSelect.ValueMember = "FirstRunSet";
				cb_buildingTypeSelection.DataBindings.Clear();
				cb_buildingTypeSelection.DataSource = null;
				// No project is preselected after binding, so the type list stays empty until the
				// user picks a project.
				projectSelect.SelectedItem = null;
				Utils.GetProjectInfo(out string projectId, out string projectName);
			}
			else
			{
				projectSubmit.Enabled = false;
				errorProvider.SetError(projectSubmit,
					"There are no projects created in cove.tool or your trial has expired. Please sign in to the web app to check."
				);
			}

		}

		private void ProjectSubmitClick(object sender, EventArgs e)
		{
			if (projectSelect.SelectedItem is not CoveProject project)
			{
				errorProvider.SetError(projectSubmit, "Please select a cove.tool project.");
			}
			else
			{
				try
				{
					Utils.SetProjectInfo(
						Convert.ToString(project.Id),
						project.Name,
						cb_buildingTypeSelection.Text
					);

					BuildingTypeSelection = cb_buildingTypeSelection.Text;
					DialogResult = DialogResult.OK;
					Close();
				}
				catch (ArgumentOutOfRangeException _)
				{
					errorProvider.SetError(projectSubmit,
						"The selected cove.tool project is incomplete. Please finish all the steps up to Building Geometry and try again."
					);
				}

			}
		}

		private void projectSelect_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A project changed with the arrow keys closes no list, so its building types are loaded
			// here. A change while the list is open is loaded when it closes, and the binding in the
			// constructor runs before the form is shown.
			if (Visible && !projectSelect.DroppedDown)
			{
				projectSelect_DropDownClosed(sender, e);
			}
		}

		private void projectSelect_DropDownClosed(object sender, EventArgs e)
		{
			if (projectSelect.SelectedItem is not CoveProject project)
			{
				errorProvider.SetError(projectSubmit, "Please select a cove.tool project.");
			}
			else
			{
				// Cleared first so types from the previously picked project never stay in the
				// list.
				cb_buildingTypeSelection.Items.Clear();
				string path = $"projects/{project.Id}";
				var project_request = Utils.GetRequest(path);

				JArray json_data = project_request["data"]["building_types"];
				var items = json_data.ToObject<List<object>>();
				List<string> buildingTypes = json_data.Select(entry => entry.ToString()).ToList();

				foreach (String buildingType in buildingTypes)
				{
					cb_buildingTypeSelection.Items.Add(buildingType);
				}

				if (cb_buildingTypeSelection.Items.Count > 0)
				{
					// The list is sorted, so the first entry alphabetically is preselected.
					cb_buildingTypeSelection.SelectedIndex = 0;
				}
			}
		}
	}
}
