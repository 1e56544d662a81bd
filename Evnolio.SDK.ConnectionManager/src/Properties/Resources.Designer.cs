namespace Evnolio.SDK.ConnectionManager.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Evnolio.SDK.ConnectionManager.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string CB_KeyLabelName {
            get {
                return ResourceManager.GetString("CB_KeyLabelName", resourceCulture);
            }
        }

        internal static string CB_KeyWatermarkText {
            get {
                return ResourceManager.GetString("CB_KeyWatermarkText", resourceCulture);
            }
        }

        internal static string CB_ProjectLabelText {
            get {
                return ResourceManager.GetString("CB_ProjectLabelText", resourceCulture);
            }
        }

        internal static string CB_ProjectWatermarkText {
            get {
                return ResourceManager.GetString("CB_ProjectWatermarkText", resourceCulture);
            }
        }

        internal static string CREATE_NEW {
            get {
                return ResourceManager.GetString("CREATE_NEW", resourceCulture);
            }
        }

        internal static string CREATE_NEW_KEY {
            get {
                return ResourceManager.GetString("CREATE_NEW_KEY", resourceCulture);
            }
        }

        internal static string CREATE_NEW_PROJECT {
            get {
                return ResourceManager.GetString("CREATE_NEW_PROJECT", resourceCulture);
            }
        }

        internal static string FROM_EVNOLIO {
            get {
                return ResourceManager.GetString("FROM_EVNOLIO", resourceCulture);
            }
        }

        internal static string KEY {
            get {
                return ResourceManager.GetString("KEY", resourceCulture);
            }
        }

        internal static string LoggedInString {
            get {
                return ResourceManager.GetString("LoggedInString", resourceCulture);
            }
        }

        internal static string MsgCaption {
            get {
                return ResourceManager.GetString("MsgCaption", resourceCulture);
            }
        }

        internal static string MsgHasChanges {
            get {
                return ResourceManager.GetString("MsgHasChanges", resourceCulture);
            }
        }

        internal static string MsgLastSentReceived {
            get {
                return ResourceManager.GetString("MsgLastSentReceived", resourceCulture);
            }
        }

        internal static string MsgNotConnect {
            get {
                return ResourceManager.GetString("MsgNotConnect", resourceCulture);
            }
        }

        internal static string NEW_CONNECTION_CREATED {
            get {
                return ResourceManager.GetString("NEW_CONNECTION_CREATED", resourceCulture);
            }
        }

        internal static string NewDataIsAvailable {
            get {
                return ResourceManager.GetString("NewDataIsAvailable", resourceCulture);
            }
        }

        internal static string NotLoggedInString {
            get {
                return ResourceManager.GetString("NotLoggedInString", resourceCulture);
            }
        }

        internal static string PROJECT {
            get {
                return ResourceManager.GetString("PROJECT", resourceCulture);
            }
        }

        internal static string RECEIVE_FROM_EVNOLIO {
            get {
                return ResourceManager.GetString("RECEIVE_FROM_EVNOLIO", resourceCulture);
            }
        }

        internal static string RECEIVE_NOW {
            get {
                return ResourceManager.GetString("RECEIVE_NOW", resourceCulture);
            }
        }

        internal static string ReceiveDataLbl {
            get {
                return ResourceManager.GetString("ReceiveDataLbl", resourceCulture);
            }
        }

        internal static string ReceivedFromEvnolio {
            get {
                return ResourceManager.GetString("ReceivedFromEvnolio", resourceCulture);
            }
        }

        internal static string SEND_NOW {
            get {
                return ResourceManager.GetString("SEND_NOW", resourceCulture);
            }
        }

        internal static string SEND_TO_EVNOLIO {
            get {
                return ResourceManager.GetString("SEND_TO_EVNOLIO", resourceCulture);
            }
        }

        internal static string SentToEvnolio {
            get {
                return ResourceManager.GetString("SentToEvnolio", resourceCulture);
            }
        }

        internal static string TO_EVNOLIO {
            get {
                return ResourceManager.GetString("TO_EVNOLIO", resourceCulture);
            }
        }

        internal static string UPDATES_ARE_RECEIVED {
            get {
                return ResourceManager.GetString("UPDATES_ARE_RECEIVED", resourceCulture);
            }
        }

        internal static string UPDATES_ARE_SENT {
            get {
                return ResourceManager.GetString("UPDATES_ARE_SENT", resourceCulture);
            }
        }

        internal static string UploadDataLbl {
            get {
                return ResourceManager.GetString("UploadDataLbl", resourceCulture);
            }
        }
    }
}
