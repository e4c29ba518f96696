/*
 * Client for a SOAP web service that reads and writes named point values. Each operation has a
 * blocking form, which calls Invoke and casts the first element of the returned array, and a
 * Begin/End pair for asynchronous use, where End must receive the IAsyncResult that its Begin
 * returned. The endpoint URL is fixed when the client is constructed, and every form turns the
 * reply into PointValueResults.
 */
namespace BradaLia.SiemensPointValue {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PointvalueSoap", Namespace="http://tempuri.org/")]
    public class Pointvalue : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public Pointvalue() {
            // The endpoint comes from the application setting whose key is the class's full name,
            // and AppSettings yields null when that key is absent.
            string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["BradaLia.SiemensPointValue.Pointvalue"];
            if ((urlSetting != null)) {
                this.Url = urlSetting + "";
            }
            else {
                // With no configured key the built-in endpoint is used; callers can still change
                // it later through the Url property.
                this.Url = "http://insight-server.example/insight/pointvalue.asmx";
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetPointValue", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public PointValueResults GetPointValue(string CrypKey, string PointName) {
            // The array order must match the service's parameter order, because Invoke serializes
            // these values by position into the request.
            object[] results = this.Invoke("GetPointValue", new object[] {
                        CrypKey,
                        PointName});
            // With the wrapped parameter style, the method's return value is the first element. A
            // reply of any other type makes this cast throw.
            return ((PointValueResults)(results[0]));
        }
        
        public System.IAsyncResult BeginGetPointValue(string CrypKey, string PointName, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetPointValue", new object[] {
                        CrypKey,
                        PointName}, callback, asyncState);
        }
        
        public PointValueResults EndGetPointValue(System.IAsyncResult asyncResult) {
            // EndInvoke blocks until the call started by BeginGetPointValue completes, and throws
            // if that call failed.
            object[] results = this.EndInvoke(asyncResult);
            return ((PointValueResults)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SetPointValue", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public PointValueResults SetPointValue(string CrypKey, string PointName, string PointValue) {
            object[] results = this.Invoke("SetPointValue", new object[] {
                        CrypKey,
                        PointName,
                        PointValue});
            return ((PointValueResults)(results[0]));
        }
        
        public System.IAsyncResult BeginSetPointValue(string CrypKey, string PointName, string PointValue, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SetPointValue", new object[] {
                        CrypKey,
                        PointName,
                        PointValue}, callback, asyncState);
        }
        
        public PointValueResults EndSetPointValue(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((PointValueResults)(results[0]));
        }
    }
    
    /// <summary>
    /// Reply type shared by both operations; each public field maps by name to a reply element in
    /// the service namespace.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class PointValueResults {
        
        public string PointName;
        
        public string PointValue;
        
        public string PointValueText;
        
        public string UnitsText;
        
        public string StatusText;
        
        public string Message;
        
        public string Function;
        
        public DBCSA_ERROR Result;
    }
}
