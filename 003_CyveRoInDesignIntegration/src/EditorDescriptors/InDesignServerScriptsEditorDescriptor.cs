/*
 * Feeds the CMS editor a dropdown of server scripts for string properties marked with the UI hint
 * 'IDSScriptsChoice'. The selection factory lists every script from InDesignServerScriptUtils, and
 * the descriptor attaches that factory to the stock selection editor.
 */
using System.Collections.Generic;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using PELSALIA.Framework.Models.Services;
using CyveRo.InDesignIntegration.InDesignServerScripts.Schedule;
using CyveRo.InDesignIntegration.Utils;

namespace CyveRo.InDesignIntegration.EditorDescriptors
{
	public class InDesignServerScriptsSelectionFactory : ISelectionFactory
	{
		public IEnumerable<ISelectItem> GetSelections(
		  ExtendedMetadata metadata)
		{
			var scripts = InDesignServerScriptUtils.GetAllScripts();
			if (scripts != null && scripts.Count > 0)
			{
				foreach (ScriptInfo script in scripts)
				{
					var item = new SelectItem();
					item.Text = script.Separated + script.Name;
					// The value joins content ID, name and URL with '#.#.', e.g.
					// '12#.#.Run.jsx#.#./scripts/run.jsx', so readers must split on that
					// separator.
					item.Value = script.ContentId + "#.#." + script.Name + "#.#." + script.Url;
					yield return item;
				}
			}
			else
			{
				// With no scripts a single blank choice is offered, so the list is never empty.
				yield return new SelectItem { Text = "", Value = "" };
			}
		}
	}

	[EditorDescriptorRegistration(TargetType = typeof(string), UIHint = "IDSScriptsChoice")]
	public class InDesignServerScriptsEditorDescriptor : EditorDescriptor
	{
		public InDesignServerScriptsEditorDescriptor()
		{
			base.SelectionFactoryType = typeof(InDesignServerScriptsSelectionFactory);
			base.ClientEditingClass = "epi-cms/contentediting/editors/SelectionEditor";
		}
	}
}
