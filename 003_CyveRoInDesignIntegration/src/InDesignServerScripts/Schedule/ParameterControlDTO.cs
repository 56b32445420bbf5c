/*
 * Pairs one Web Forms control with the label and tool-tip description shown beside it in the
 * scheduled job form. Id and ShowLabel are derived rather than stored. Id reads the control's ID,
 * so Control must be set before Id is read, and ShowLabel is false for null or empty label text.
 */
namespace CyveRo.InDesignIntegration.InDesignServerScripts.Schedule
{
	/// <summary>
	/// Data transfer object containing the parameter control that
	/// is used by the user to specify a parameter.
	/// </summary>
	public class ParameterControlDTO
	{
		/// <summary>
		/// Gets the Id of the control
		/// </summary>
		public string Id
		{
			get { return Control.ID; }
		}

		/// <summary>
		/// Gets a value indicating whether this parameter control has a label
		/// </summary>
		public bool ShowLabel
		{
			get { return !string.IsNullOrEmpty(LabelText); }
		}

		/// <summary>
		/// Gets or sets the label to use on the parameter control
		/// </summary>
		public string LabelText { get; set; }

		/// <summary>
		/// Gets or sets the description of the parameter control, to be shown
		/// as part of a tool tip.
		/// </summary>
		public string Description { get; set; }

		public System.Web.UI.Control Control { get; set; }
	}
}
