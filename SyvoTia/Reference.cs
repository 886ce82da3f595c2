using System.Diagnostics;
using System.Web.Services;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System;
using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="SyvoTiaAppServicesSoap", Namespace="http://SyvoTia.example/DJExtractor/SyvoTiaAppServices")]
public class SyvoTiaAppServices : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    private System.Threading.SendOrPostCallback GetLastKnownVersionOperationCompleted;
    
    /// <remarks/>
    public SyvoTiaAppServices() {
        this.Url = "http://syvotia.example/SyvoTiaAppServices/SyvoTiaAppServices.asmx";
    }
    
    /// <remarks/>
    public event GetLastKnownVersionCompletedEventHandler GetLastKnownVersionCompleted;
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://SyvoTia.example/DJExtractor/SyvoTiaAppServices/GetLastKnownVersion", RequestNamespace="http://SyvoTia.example/DJExtractor/SyvoTiaAppServices", ResponseNamespace="http://SyvoTia.example/DJExtractor/SyvoTiaAppServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public SyvoTiaAppDetails GetLastKnownVersion(string AppName) {
        object[] results = this.Invoke("GetLastKnownVersion", new object[] {
                    AppName});
        return ((SyvoTiaAppDetails)(results[0]));
    }

    /// <remarks/>
    public System.IAsyncResult BeginGetLastKnownVersion(string AppName, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("GetLastKnownVersion", new object[] {
                    AppName}, callback, asyncState);
    }
    
    /// <remarks/>
    public SyvoTiaAppDetails EndGetLastKnownVersion(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((SyvoTiaAppDetails)(results[0]));
    }
    
    /// <remarks/>
    public void GetLastKnownVersionAsync(string AppName) {
        this.GetLastKnownVersionAsync(AppName, null);
    }
    
    /// <remarks/>
    public void GetLastKnownVersionAsync(string AppName, object userState) {
        if ((this.GetLastKnownVersionOperationCompleted == null)) {
            this.GetLastKnownVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLastKnownVersionOperationCompleted);
        }
        this.InvokeAsync("GetLastKnownVersion", new object[] {
                    AppName}, this.GetLastKnownVersionOperationCompleted, userState);
    }
    
    private void OnGetLastKnownVersionOperationCompleted(object arg) {
        if ((this.GetLastKnownVersionCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.GetLastKnownVersionCompleted(this, new GetLastKnownVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <remarks/>
    public new void CancelAsync(object userState) {
        base.CancelAsync(userState);
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://SyvoTia.example/DJExtractor/SyvoTiaAppServices")]
public class SyvoTiaAppDetails {
    
    private string appNameField;
    
    private double versionField;
    
    private bool isBetaField;
    
    private string binaryUrlField;
    
    private string changeLogField;
    
    /// <remarks/>
    public string AppName {
        get {
            return this.appNameField;
        }
        set {
            this.appNameField = value;
        }
    }
    
    /// <remarks/>
    public double Version {
        get {
            return this.versionField;
        }
        set {
            this.versionField = value;
        }
    }
    
    /// <remarks/>
    public bool IsBeta {
        get {
            return this.isBetaField;
        }
        set {
            this.isBetaField = value;
        }
    }
    
    /// <remarks/>
    public string BinaryUrl {
        get {
            return this.binaryUrlField;
        }
        set {
            this.binaryUrlField = value;
        }
    }
    
    /// <remarks/>
    public string ChangeLog {
        get {
            return this.changeLogField;
        }
        set {
            this.changeLogField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
public delegate void GetLastKnownVersionCompletedEventHandler(object sender, GetLastKnownVersionCompletedEventArgs e);

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class GetLastKnownVersionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal GetLastKnownVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <remarks/>
    public SyvoTiaAppDetails Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((SyvoTiaAppDetails)(this.results[0]));
        }
    }
}
