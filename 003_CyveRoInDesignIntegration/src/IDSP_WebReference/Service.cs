/*
 * SOAP client of the layout server (InDesign Server) web service: RunScript runs a script file or
 * a script text with named arguments and returns the error number (0 on success), the error text
 * and the script's result.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace CyveRo.InDesignIntegration.IDSP_WebReference
{
    [WebServiceBinding(Name = "Service", Namespace = Service.SoapNamespace)]
    public class Service : SoapHttpClientProtocol
    {
        public const string SoapNamespace = "http://ns.adobe.com/InDesign/soap/";

        [SoapDocumentMethod("", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("errorNumber")]
        public int RunScript(RunScriptParameters runScriptParameters, out string errorString, out Data scriptResult)
        {
            var results = Invoke("RunScript", new object[] { runScriptParameters });
            errorString = (string)results[1];
            scriptResult = (Data)results[2];
            return (int)results[0];
        }
    }

    [XmlType(Namespace = Service.SoapNamespace)]
    public class RunScriptParameters
    {
        public string scriptText;
        public string scriptLanguage;
        public string scriptFile;

        [XmlArrayItem("item")]
        public IDSPScriptArg[] scriptArgs;
    }

    [XmlType("IDSP-ScriptArg", Namespace = Service.SoapNamespace)]
    public class IDSPScriptArg
    {
        public string name;
        public string value;
    }

    [XmlType(Namespace = Service.SoapNamespace)]
    public class Data
    {
        public object data;
    }
}
