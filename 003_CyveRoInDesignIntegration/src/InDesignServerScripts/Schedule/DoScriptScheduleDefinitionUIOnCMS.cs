/*
 * Builds the Web Forms controls a scheduled job shows for picking templates and output folders,
 * and moves their values to and from stored form. GetParameterControls creates a message label, a
 * template dropdown, an add button, a selected-templates list box and two folder dropdowns. It
 * also wires two postback handlers that share those same control instances through closures. The
 * template dropdown's handler enables the add button only for fully described templates, and the
 * button copies the chosen item into the list box. SetValue and GetValue restore and read each
 * control by its type and ID, and flatten the list box into one delimited string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using PELSALIA.Framework.Models.Services;
using CyveRo.InDesignIntegration.InDesignServerScripts.Schedule.Extensions;
using CyveRo.InDesignIntegration.Utils;
using WebForms = System.Web.UI.WebControls;
using System.Drawing;

namespace CyveRo.InDesignIntegration.InDesignServerScripts.Schedule
{
	/// <summary>
	/// Supplies the job's parameter controls and the value conversion for each of them. All three
	/// methods go by control type and ID, so the IDs set in GetParameterControls must stay in step
	/// with SetValue and GetValue.
	/// </summary>
	public class DoScriptScheduleDefinitionUIOnCMS : IParameterDefinitions
	{
		public IEnumerable<ParameterControlDTO> GetParameterControls()
		{
			// Controls are returned in the order they are added here. The message label comes
			// first with empty label text, so ShowLabel is false for it.
			var parameters = new List<ParameterControlDTO>();
			string emptyValue = string.Empty;
			var lblMessages = new WebForms.Label
			{
				ID = "lblMessages"
			};
			parameters.Add(new ParameterControlDTO { LabelText = "", Description = "", Control = lblMessages });
			#region Template dropdown
			var ddlTemplates = new WebForms.DropDownList
			{
				ID = "ddlTemplates"
			};
			// Posting back on change is what lets the SelectedIndexChanged handler below enable or
			// disable the add button before the user clicks it.
			ddlTemplates.AutoPostBack = true;
			var templateInfos = InDesignServerScriptUtils.GetTemplateInfo();
			// With a null or empty result the dropdown has no items at all.
			if (templateInfos != null && templateInfos.Count() > 0)
			{
				for (int i = 0; i < templateInfos.Count; i++)
				{
					var templateInfo = templateInfos[i];
					// Only an item with all six fields set gets a pipe-joined value, and the pipe
					// is what both handlers test to treat an item as runnable. ScriptUrl is
					// appended but not required. Example: site 1, content 42, name Cover, URL
					// /c.indd, script 7, Run.jsx and script URL /r.jsx give
					// '1|42|Cover|/c.indd|7|Run.jsx|/r.jsx'.
					if (!string.IsNullOrEmpty(templateInfo.SiteId)
						&& !string.IsNullOrEmpty(templateInfo.ContentId)
						&& !string.IsNullOrEmpty(templateInfo.Name)
						&& !string.IsNullOrEmpty(templateInfo.PublicUrl)
						&& !string.IsNullOrEmpty(templateInfo.ScriptId)
						&& !string.IsNullOrEmpty(templateInfo.ScriptName))
					{
						ddlTemplates.Items.Add(new WebForms.ListItem() { Text = templateInfo.Separated + templateInfo.Name, Value = templateInfo.SiteId + "|" + templateInfo.ContentId + "|" + templateInfo.Name + "|" + templateInfo.PublicUrl + "|" + templateInfo.ScriptId + "|" + templateInfo.ScriptName + "|" + templateInfo.ScriptUrl });
					}
					else if (templateInfo.IsTemplate)
					{
						// Templates lacking a field get 'True_' plus their index, e.g. 'True_3'.
						// The underscore makes the split in the handlers yield two parts, which
						// shows the missing-script message.
						ddlTemplates.Items.Add(new WebForms.ListItem() { Text = templateInfo.Separated + templateInfo.Name, Value = templateInfo.IsTemplate.ToString() + "_" + i });
					}
					else
					{
						// Other entries get the bare index, e.g. '5'. That splits into one part,
						// so no message is shown and the entry cannot be added.
						ddlTemplates.Items.Add(new WebForms.ListItem() { Text = templateInfo.Separated + templateInfo.Name, Value = i.ToString() });
					}
				}
			}
			parameters.Add(new ParameterControlDTO()
			{
				LabelText = "Select template",
				Description = "Select template that you want to run on InDesign Server",
				Control = ddlTemplates
			});
			#endregion
			#region Add more template button
			var btnAddMoreTemplate = new WebForms.Button()
			{
				ID = "btnAddMoreTemplate",
				Text = "Add more templates"
			};
			// Starts disabled because the dropdown's first item is selected by default without any
			// change event. Only the selection handler enables it.
			btnAddMoreTemplate.Enabled = false;
			parameters.Add(new ParameterControlDTO()
			{
				Control = btnAddMoreTemplate
			});
			#endregion
			#region Selected templates list box
			var lbSelectedTemplates = new WebForms.ListBox()
			{
				ID = "lbSelectedTemplates"
			};
			lbSelectedTemplates.SelectionMode = WebForms.ListSelectionMode.Multiple;
			parameters.Add(new ParameterControlDTO()
			{
				LabelText = "Selected templates",
				Description = "",
				Control = lbSelectedTemplates
			});
			#endregion
			#region Print folder dropdown
			var ddlPrintFolder = new WebForms.DropDownList()
			{
				ID = "ddlPrintFolder"
			};
			var printInfos = InDesignServerScriptUtils.GetPrintFolderInfo();
			if (printInfos != null && printInfos.Count() > 0)
			{
				// The blank first entry with an empty value lets the job be saved without a print
				// folder. It is added only when folders exist.
				ddlPrintFolder.Items.Add(new WebForms.ListItem() { Text = "", Value = emptyValue });
				for (int i = 0; i < printInfos.Count; i++)
				{
					var printInfo = printInfos[i];
					if (!string.IsNullOrEmpty(printInfo.ContentId)
						&& !string.IsNullOrEmpty(printInfo.Name))
					{
						// Folders missing a content ID or name are skipped, so every value is a
						// content ID or the blank entry.
						ddlPrintFolder.Items.Add(new WebForms.ListItem() { Text = printInfo.Separated + printInfo.Name, Value = printInfo.ContentId });
					}
				}
			}
			parameters.Add(new ParameterControlDTO()
			{
				LabelText = "Select print folder",
				Description = "Select print folder which you want to save pdf file after running InDesign Server",
				Control = ddlPrintFolder
			});
			#endregion
			#region Project folder dropdown
			var ddlProjectFolder = new WebForms.DropDownList()
			{
				ID = "ddlProjectFolder"
			};
			var projectInfos = InDesignServerScriptUtils.GetProjectFolderInfo();
			if (projectInfos != null && projectInfos.Count() > 0)
			{
				// Same blank-first pattern as the print folder list.
				ddlProjectFolder.Items.Add(new WebForms.ListItem() { Text = "", Value = emptyValue });
				for (int i = 0; i < projectInfos.Count; i++)
				{
					var projectInfo = projectInfos[i];
					if (!string.IsNullOrEmpty(projectInfo.ContentId)
						&& !string.IsNullOrEmpty(projectInfo.Name))
					{
						ddlProjectFolder.Items.Add(new WebForms.ListItem() { Text = projectInfo.Separated + projectInfo.Name, Value = projectInfo.ContentId });
					}
				}
			}
			parameters.Add(new ParameterControlDTO()
			{
				LabelText = "Select document folder",
				Description = "Select document folder which you want to save indd file after running InDesign Server",
				Control = ddlProjectFolder
			});
			#endregion
			#region Add more template button's click event.
			btnAddMoreTemplate.Click += delegate (object sender, EventArgs args)
			{
				// Only pipe-joined items are runnable templates; anything else goes to the else
				// branch.
				if (ddlTemplates.SelectedItem.Value.Contains("|")) {
					// '#' is swapped for '_' because GetValue joins text and value with '#' and
					// SetValue splits on it. A stray '#' would make the pair fail the two-part
					// check and be dropped on reload.
					string selectedTemplateText = ddlTemplates.SelectedItem.Text.Replace("#", "_").Replace("@#$", "_");
					string selectedTemplateValue = ddlTemplates.SelectedItem.Value.Replace("#", "_").Replace("@#$", "_");
					WebForms.ListItem sTemplate = new WebForms.ListItem(selectedTemplateText, selectedTemplateValue);
					// ListItem equality compares both text and value, so adding the same template
					// twice leaves one entry.
					if (!lbSelectedTemplates.Items.Contains(sTemplate))
					{
						lbSelectedTemplates.Items.Add(sTemplate);
					}
					// The dropdown selection and the message are both reset after each add.
					ddlTemplates.SelectedIndex = -1;
					lblMessages.Text = "";
				} else {
					// Index-only items split into one part and are ignored silently. 'True_n'
					// items split into two parts and show the red message.
					string[] wrongSelectedTemplateInfo = ddlTemplates.SelectedItem.Value.Split(new char[] { '_' });
					if (wrongSelectedTemplateInfo.Length > 1)
					{
						lblMessages.Text = "Template is not assigned a script";
						lblMessages.ForeColor = Color.Red;
					}
				}
			};
			#endregion
			#region Template dropdown's selected index change event.
			ddlTemplates.SelectedIndexChanged += delegate (object sender, EventArgs args)
			{
				// Uses the same pipe test as the add handler, so the button is enabled only for
				// pipe-joined templates.
				if (!ddlTemplates.SelectedItem.Value.Contains("|"))
				{
					btnAddMoreTemplate.Enabled = false;
					string[] currentTemplateInfo = ddlTemplates.SelectedItem.Value.Split(new char[] { '_' });
					if (currentTemplateInfo.Length > 1)
					{
						lblMessages.Text = "Template is not assigned a script";
						lblMessages.ForeColor = Color.Red;
					}
					else
					{
						lblMessages.Text = "";
					}
				}
				else
				{
					btnAddMoreTemplate.Enabled = true;
					lblMessages.Text = "";
				}
			};
			#endregion
			return parameters;
		}

		/// <summary>
		/// Restores a saved value into a control, and each cast expects the type GetValue produced
		/// for that control. For a DropDownList only the two folder IDs are restored, and the value
		/// must match one of its items.
		/// </summary>
		public void SetValue(Control control, object value)
		{
			if (control is WebForms.CheckBox)
			{
				((WebForms.CheckBox)control).Checked = (bool)value;
			}
			else if (control is WebForms.TextBox)
			{
				((WebForms.TextBox)control).Text = (string)value;
			}
			else if (control is WebForms.DropDownList)
			{
				if (control.ID.Equals("ddlPrintFolder"))
				{
					((WebForms.DropDownList)control).SelectedValue = (string)value;
				}
				else if (control.ID.Equals("ddlProjectFolder"))
				{
					((WebForms.DropDownList)control).SelectedValue = (string)value;
				}
			}
			else if (control is WebForms.ListBox)
			{
				var lb = control as WebForms.ListBox;
				// Parses GetValue's format: entries end with '@#$', and each holds text and value
				// joined by '#'. Example: 'Cover#1|42@#$Back#1|43@#$' gives two items. An entry
				// without exactly two parts is skipped.
				var pairs = value.ToString().Split(new string[1] { "@#$" }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var pair in pairs)
				{
					var text_value = pair.Split(new string[1] { "#" }, StringSplitOptions.RemoveEmptyEntries);
					if (text_value != null && text_value.Length == 2) {
						lb.Items.Add(new WebForms.ListItem(text_value[0], text_value[1]));
					}
				}
			}
			else if (control is WebForms.Calendar)
			{
				((WebForms.Calendar)control).SelectedDate = (DateTime)value;
			}
		}

		/// <summary>
		/// Reads a control's value in the form SetValue expects back. The template dropdown has no
		/// branch and yields null, so only the list box carries the chosen templates.
		/// </summary>
		public object GetValue(Control control)
		{
			if (control is WebForms.CheckBox)
			{
				return ((WebForms.CheckBox)control).Checked;
			}
			else if (control is WebForms.TextBox)
			{
				return ((WebForms.TextBox)control).Text;
			}
			else if (control is WebForms.DropDownList)
			{
				if (control.ID.Equals("ddlPrintFolder"))
				{
					return ((WebForms.DropDownList)control).SelectedValue;
				}
				else if (control.ID.Equals("ddlProjectFolder"))
				{
					return ((WebForms.DropDownList)control).SelectedValue;
				}
			}
			else if (control is WebForms.ListBox)
			{
				var lb = control as WebForms.ListBox;
				var lb_text = new System.Text.StringBuilder();
				foreach (WebForms.ListItem item in lb.Items)
				{
					// Each item adds 'text#value@#$', so the string ends with the delimiter and is
					// empty for an empty list.
					lb_text.AppendFormat("{0}#{1}@#$", item.Text, item.Value);
				}
				return lb_text.ToString();
			}
			else if (control is WebForms.Calendar)
			{
				return ((WebForms.Calendar)control).SelectedDate;
			}
			// Returned for any other control type, including the label, the button and the
			// template dropdown.
			return null;
		}
	}
}
