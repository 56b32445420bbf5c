/*
 * What a scheduled job with parameters supplies to the scheduled-jobs page: the controls of its
 * parameters, and how a control's value is read and restored.
 */
using System.Collections.Generic;
using System.Web.UI;

namespace CyveRo.InDesignIntegration.InDesignServerScripts.Schedule
{
    public interface IParameterDefinitions
    {
        IEnumerable<ParameterControlDTO> GetParameterControls();
        void SetValue(Control control, object value);
        object GetValue(Control control);
    }
}
