/*
 * The property edit page of a content (?id=..&lang=..): one field per property shown in the edit
 * UI, a dropdown where an editor descriptor gives a selection factory for the property's UI hint.
 * Saving publishes the content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;

namespace Site.Pages
{
    /// <summary>
    /// OnInit rebuilds the whole form on every request, so posted values and the Publish click bind
    /// to controls with the same IDs. The fields dictionary, keyed by property name, is what
    /// Publish reads back into a writable clone before saving and publishing it. Properties with a
    /// selection factory become dropdowns, and XhtmlString properties become multi-line text boxes.
    /// Any other property becomes a single-line text box. ContentArea properties and properties
    /// hidden from the edit UI get no field.
    /// </summary>
    public class EditPage : HostPage
    {
        private readonly Dictionary<string, Control> _fields = new Dictionary<string, Control>();
        private IContentRepository _repository;
        private ContentData _content;
        private Label _message;

        protected override void OnInit(EventArgs e)
        {
            Title = "Edit content";
            base.OnInit(e);
            _repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            ContentReference contentLink;
            // An id that does not parse, or content that is not ContentData, leaves _content null,
            // and the page then shows only the message. lang picks which language version is
            // loaded.
            _content = ContentReference.TryParse(Request.QueryString["id"], out contentLink)
                ? _repository.Get<IContent>(contentLink, new LanguageSelector(Request.QueryString["lang"])) as ContentData
                : null;
            if (_content == null)
            {
                Body.Controls.Add(Message("No content with that id."));
                return;
            }
            Body.Controls.Add(new LiteralControl("<p>" + HttpUtility.HtmlEncode(_content.Name) + " (" + _content.ContentLink + (_content.Language == null ? "" : ", " + _content.Language.Name) + ")</p><table>"));
            var contentType = ServiceLocator.Current.GetInstance<IContentTypeRepository>().Load(_content.GetType());
            var editors = ServiceLocator.Current.GetInstance<EditorDescriptorRegistry>();
            foreach (var definition in contentType.PropertyDefinitions.Where(d => d.DisplayEditUI && d.ClrProperty.PropertyType != typeof(ContentArea)))
            {
                var value = _content.Property[definition.Name].Value;
                Control field;
                var metadata = editors.GetMetadata(_content.GetType(), definition.ClrProperty, definition.UIHint);
                if (metadata != null && metadata.SelectionFactoryType != null)
                {
                    var list = new DropDownList { ID = "field_" + definition.Name };
                    foreach (var selection in editors.GetSelections(metadata))
                    {
                        list.Items.Add(new ListItem(selection.Text, Convert.ToString(selection.Value)));
                    }
                    // This runs only on the first request, because on a postback the dropdown
                    // keeps the posted choice. A stored value that is not among the selections
                    // leaves the first item selected, and Publish would then write that first
                    // item's value.
                    if (!IsPostBack && value != null && list.Items.FindByValue(value.ToString()) != null)
                    {
                        list.SelectedValue = value.ToString();
                    }
                    field = list;
                }
                else
                {
                    var text = new TextBox { ID = "field_" + definition.Name, Columns = 80 };
                    if (definition.ClrProperty.PropertyType == typeof(XhtmlString))
                    {
                        text.TextMode = TextBoxMode.MultiLine;
                        text.Rows = 6;
                    }
                    // The text is set on every request, but ASP.NET applies posted data after
                    // OnInit, so a postback still carries what the user typed.
                    text.Text = value == null ? string.Empty : value.ToString();
                    field = text;
                }
                // The key is the property name, which Publish uses to set the same property on the
                // clone.
                _fields.Add(definition.Name, field);
                Body.Controls.Add(new LiteralControl("<tr><td>" + HttpUtility.HtmlEncode(definition.EditCaption) + "</td><td>"));
                Body.Controls.Add(field);
                Body.Controls.Add(new LiteralControl("</td></tr>"));
            }
            Body.Controls.Add(new LiteralControl("</table>"));
            var publish = new Button { ID = "publish", Text = "Publish" };
            publish.Click += Publish;
            Body.Controls.Add(publish);
            _message = new Label { ID = "message" };
            Body.Controls.Add(_message);
        }

        private void Publish(object sender, EventArgs e)
        {
            // Content from the repository is read-only, so the edits go to a writable clone.
            var clone = (ContentData)_content.CreateWritableClone();
            foreach (var field in _fields)
            {
                var list = field.Value as ListControl;
                // Every field is written back as a string, including unchanged ones, and the
                // property's Value setter does any conversion.
                clone.Property[field.Key].Value = list != null ? list.SelectedValue : ((TextBox)field.Value).Text;
            }
            try
            {
                // Save returns the reference of the new version, which the message shows. Any
                // exception from Save is shown as the message instead of breaking the page.
                var saved = _repository.Save(clone, SaveAction.Publish);
                _message.Text = "Published version " + HttpUtility.HtmlEncode(saved.ToString());
            }
            catch (Exception ex)
            {
                _message.Text = "Not published: " + HttpUtility.HtmlEncode(ex.Message);
            }
        }
    }
}
