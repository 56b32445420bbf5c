/*
 * The scheduled jobs page: lists the scheduled jobs; for the chosen one (?job=full type name)
 * shows the parameter controls of its DefinitionsClass, saves their values in the
 * ScheduledJobParameters store under the job's plug-in id, and starts the job (its static Execute
 * method), showing the job's message or error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CyveRo.Core.PlugIn;
using CyveRo.Core.Utils.Helper;
using CyveRo.InDesignIntegration.InDesignServerScripts.Schedule;
using EPiServer.Data.Dynamic;
using EPiServer.PlugIn;

namespace Site.Pages
{
    /// <summary>
    /// Finds the jobs by scanning the site's assemblies for ScheduledPlugInAttribute and links each
    /// job by its full type name. For the selected job, OnInit builds the parameter controls from a
    /// new instance of its definitions class. OnLoad fills those controls from stored values, on
    /// the first request only. SaveValues writes every control's value back under the job's plug-in
    /// id, and StartJob calls the job's public static Execute through reflection. The controls are
    /// recreated in OnInit on every request so that posted values and button clicks reach them.
    /// </summary>
    public class ScheduledJobsPage : HostPage
    {
        private readonly List<Control> _parameterControls = new List<Control>();
        private Type _job;
        private IParameterDefinitions _definitions;
        private Label _message;

        protected override void OnInit(EventArgs e)
        {
            Title = "Scheduled jobs";
            base.OnInit(e);
            var jobs = Global.Assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(ScheduledPlugInAttribute), true)).ToList();
            Body.Controls.Add(new LiteralControl("<ul>"));
            foreach (var job in jobs)
            {
                var name = job.GetCustomAttribute<ScheduledPlugInAttribute>(true).DisplayName;
                Body.Controls.Add(new LiteralControl("<li><a href=\"?job=" + HttpUtility.UrlEncode(job.FullName) + "\">" + HttpUtility.HtmlEncode(name) + "</a></li>"));
            }
            Body.Controls.Add(new LiteralControl("</ul>"));

            // A missing or unknown job value leaves only the list on the page. The query value
            // must equal a type's FullName exactly.
            _job = jobs.FirstOrDefault(t => t.FullName == Request.QueryString["job"]);
            if (_job == null)
            {
                return;
            }
            var attribute = _job.GetCustomAttribute<ScheduledPlugInAttribute>(true);
            Body.Controls.Add(new LiteralControl("<h2>" + HttpUtility.HtmlEncode(attribute.DisplayName) + "</h2><p>" + HttpUtility.HtmlEncode(attribute.Description) + "</p><table>"));
            var withParameters = attribute as ScheduledPlugInWithParametersAttribute;
            if (withParameters != null)
            {
                // With throwOnError set to true, Type.GetType throws when the class cannot be
                // found instead of returning null. The cast throws if the instance does not
                // implement IParameterDefinitions.
                _definitions = (IParameterDefinitions)Activator.CreateInstance(Type.GetType(withParameters.DefinitionsClass + ", " + withParameters.DefinitionsAssembly, true));
                foreach (var parameter in _definitions.GetParameterControls())
                {
                    Body.Controls.Add(new LiteralControl("<tr><td title=\"" + HttpUtility.HtmlAttributeEncode(parameter.Description) + "\">" + (parameter.ShowLabel ? HttpUtility.HtmlEncode(parameter.LabelText) : string.Empty) + "</td><td>"));
                    Body.Controls.Add(parameter.Control);
                    Body.Controls.Add(new LiteralControl("</td></tr>"));
                    // The controls are kept so that OnLoad and SaveValues can match each one, by
                    // its ID, to a stored value.
                    _parameterControls.Add(parameter.Control);
                }
                var save = new Button { ID = "saveValues", Text = "Save values" };
                save.Click += SaveValues;
                Body.Controls.Add(new LiteralControl("</table>"));
                Body.Controls.Add(save);
            }
            // Start is shown for every job, with or without parameters. The label sits inside a
            // pre element so the job's multi-line message keeps its line breaks.
            var start = new Button { ID = "startJob", Text = "Start" };
            start.Click += StartJob;
            Body.Controls.Add(start);
            _message = new Label { ID = "jobMessage" };
            Body.Controls.Add(new LiteralControl("<pre>"));
            Body.Controls.Add(_message);
            Body.Controls.Add(new LiteralControl("</pre>"));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Stored values are loaded only on the first request, because on a postback the
            // controls keep what the user posted. A value that is missing or null leaves its
            // control as the definitions class built it.
            if (_definitions != null && !IsPostBack)
            {
                var values = typeof(ScheduledJobParameters).GetOrCreateStore().LoadPersistedValuesFor(PluginId);
                foreach (var control in _parameterControls.Where(c => values.ContainsKey(c.ID) && values[c.ID] != null))
                {
                    _definitions.SetValue(control, values[control.ID]);
                }
            }
        }

        private string PluginId
        {
            // The plug-in id from the job's descriptor, written as invariant-culture text, is the
            // key for the job's saved parameters.
            get { return PlugInDescriptor.Load(_job).ID.ToString(CultureInfo.InvariantCulture); }
        }

        private void SaveValues(object sender, EventArgs e)
        {
            var store = typeof(ScheduledJobParameters).GetOrCreateStore();
            // Reuses the first record stored under this PluginId, or starts a new one if there is
            // none.
            var parameters = store.Find<ScheduledJobParameters>("PluginId", PluginId).FirstOrDefault()
                ?? new ScheduledJobParameters { PluginId = PluginId };
            // All stored values are replaced with the current ones at once. ToDictionary throws if
            // two controls share an ID.
            parameters.PersistedValues = _parameterControls.ToDictionary(c => c.ID, c => _definitions.GetValue(c));
            store.Save(parameters);
            _message.Text = "The values are saved.";
        }

        private void StartJob(object sender, EventArgs e)
        {
            try
            {
                // Execute takes no arguments and its result is cast to string, then encoded
                // because the Label writes Text as is. An exception thrown inside Execute arrives
                // wrapped in TargetInvocationException, and its inner message is shown.
                _message.Text = HttpUtility.HtmlEncode((string)_job.GetMethod("Execute", BindingFlags.Public | BindingFlags.Static).Invoke(null, null));
            }
            catch (TargetInvocationException ex)
            {
                _message.Text = "The job failed: " + HttpUtility.HtmlEncode(ex.InnerException.Message);
            }
        }
    }
}
