/*
 * Searches a control tree depth-first for a control with the given ID, checking each node before
 * its children and stopping at the first match. It returns null when nothing matches, and
 * controlId must not be null.
 */
using System;
using System.Linq;
using System.Web.UI;

namespace CyveRo.InDesignIntegration.InDesignServerScripts.Schedule.Extensions
{
	public static class ControlExtensions
	{
		public static Control FindControlRecursively(this Control root, string controlId)
		{
			if (controlId.Equals(root.ID))
				return root;

			return root.Controls.Cast<Control>()
								.Select(control => control.FindControlRecursively(controlId))
								.FirstOrDefault(c => c != null);
		}
	}
}
