namespace Evnolio.Dynamo.NodeModels.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Descriptions {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Descriptions() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Evnolio.Dynamo.NodeModels.Properties.Descriptions", typeof(Descriptions).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string FilterPortDescription {
            get {
                return ResourceManager.GetString("FilterPortDescription", resourceCulture);
            }
        }
        
        public static string FilterPortName {
            get {
                return ResourceManager.GetString("FilterPortName", resourceCulture);
            }
        }
        
        public static string FilterPortNickName {
            get {
                return ResourceManager.GetString("FilterPortNickName", resourceCulture);
            }
        }
        
        public static string FlowControl {
            get {
                return ResourceManager.GetString("FlowControl", resourceCulture);
            }
        }
        
        public static string FlowControlHelp {
            get {
                return ResourceManager.GetString("FlowControlHelp", resourceCulture);
            }
        }
        
        public static string FlowControlName {
            get {
                return ResourceManager.GetString("FlowControlName", resourceCulture);
            }
        }
        
        public static string FlowControlOutPortDesc {
            get {
                return ResourceManager.GetString("FlowControlOutPortDesc", resourceCulture);
            }
        }
        
        public static string FlowControlOutPortName {
            get {
                return ResourceManager.GetString("FlowControlOutPortName", resourceCulture);
            }
        }
        
        public static string EvnolioKeyTypeDesc {
            get {
                return ResourceManager.GetString("EvnolioKeyTypeDesc", resourceCulture);
            }
        }
        
        public static string EvnolioProject {
            get {
                return ResourceManager.GetString("EvnolioProject", resourceCulture);
            }
        }
        
        public static string EvnolioProjectFilter {
            get {
                return ResourceManager.GetString("EvnolioProjectFilter", resourceCulture);
            }
        }
        
        public static string EvnolioProjectKeys {
            get {
                return ResourceManager.GetString("EvnolioProjectKeys", resourceCulture);
            }
        }
        
        public static string EvnolioProjectMeta {
            get {
                return ResourceManager.GetString("EvnolioProjectMeta", resourceCulture);
            }
        }
        
        public static string EvnolioProjectName {
            get {
                return ResourceManager.GetString("EvnolioProjectName", resourceCulture);
            }
        }
        
        public static string EvnolioProjectNickName {
            get {
                return ResourceManager.GetString("EvnolioProjectNickName", resourceCulture);
            }
        }
        
        public static string EvnolioProjectTypeDesc {
            get {
                return ResourceManager.GetString("EvnolioProjectTypeDesc", resourceCulture);
            }
        }
        
        public static string FromEvnolio {
            get {
                return ResourceManager.GetString("FromEvnolio", resourceCulture);
            }
        }
        
        public static string FromEvnolioKeys {
            get {
                return ResourceManager.GetString("FromEvnolioKeys", resourceCulture);
            }
        }
        
        public static string FromEvnolioMeta {
            get {
                return ResourceManager.GetString("FromEvnolioMeta", resourceCulture);
            }
        }
        
        public static string FromEvnolioMode {
            get {
                return ResourceManager.GetString("FromEvnolioMode", resourceCulture);
            }
        }
        
        public static string FromEvnolioName {
            get {
                return ResourceManager.GetString("FromEvnolioName", resourceCulture);
            }
        }
        
        public static string FromEvnolioValue {
            get {
                return ResourceManager.GetString("FromEvnolioValue", resourceCulture);
            }
        }
        
        public static string KeysPortName {
            get {
                return ResourceManager.GetString("KeysPortName", resourceCulture);
            }
        }
        
        public static string KeysPortNickName {
            get {
                return ResourceManager.GetString("KeysPortNickName", resourceCulture);
            }
        }
        
        public static string MetaParamTypeName {
            get {
                return ResourceManager.GetString("MetaParamTypeName", resourceCulture);
            }
        }
        
        public static string MetaPortName {
            get {
                return ResourceManager.GetString("MetaPortName", resourceCulture);
            }
        }
        
        public static string MetaPortNickName {
            get {
                return ResourceManager.GetString("MetaPortNickName", resourceCulture);
            }
        }
        
        public static string ModePortName {
            get {
                return ResourceManager.GetString("ModePortName", resourceCulture);
            }
        }
        
        public static string ModePortNickName {
            get {
                return ResourceManager.GetString("ModePortNickName", resourceCulture);
            }
        }
        
        public static string SelectorDescription {
            get {
                return ResourceManager.GetString("SelectorDescription", resourceCulture);
            }
        }
        
        public static string SelectorHelp {
            get {
                return ResourceManager.GetString("SelectorHelp", resourceCulture);
            }
        }
        
        public static string SelectorInPortDesc {
            get {
                return ResourceManager.GetString("SelectorInPortDesc", resourceCulture);
            }
        }
        
        public static string SelectorInPortName {
            get {
                return ResourceManager.GetString("SelectorInPortName", resourceCulture);
            }
        }
        
        public static string SelectorName {
            get {
                return ResourceManager.GetString("SelectorName", resourceCulture);
            }
        }
        
        public static string SelectorOutPortDesc {
            get {
                return ResourceManager.GetString("SelectorOutPortDesc", resourceCulture);
            }
        }
        
        public static string SelectorOutPortName {
            get {
                return ResourceManager.GetString("SelectorOutPortName", resourceCulture);
            }
        }
        
        public static string SelectorUserText {
            get {
                return ResourceManager.GetString("SelectorUserText", resourceCulture);
            }
        }
        
        public static string ToEvnolio {
            get {
                return ResourceManager.GetString("ToEvnolio", resourceCulture);
            }
        }
        
        public static string ToEvnolioKeys {
            get {
                return ResourceManager.GetString("ToEvnolioKeys", resourceCulture);
            }
        }
        
        public static string ToEvnolioMeta {
            get {
                return ResourceManager.GetString("ToEvnolioMeta", resourceCulture);
            }
        }
        
        public static string ToEvnolioMode {
            get {
                return ResourceManager.GetString("ToEvnolioMode", resourceCulture);
            }
        }
        
        public static string ToEvnolioName {
            get {
                return ResourceManager.GetString("ToEvnolioName", resourceCulture);
            }
        }
        
        public static string ToEvnolioValue {
            get {
                return ResourceManager.GetString("ToEvnolioValue", resourceCulture);
            }
        }
        
        public static string ValueParamTypeName {
            get {
                return ResourceManager.GetString("ValueParamTypeName", resourceCulture);
            }
        }
        
        public static string ValuePortName {
            get {
                return ResourceManager.GetString("ValuePortName", resourceCulture);
            }
        }
        
        public static string ValuePortNickName {
            get {
                return ResourceManager.GetString("ValuePortNickName", resourceCulture);
            }
        }
        
        public static string VersionsDescriptionPattern {
            get {
                return ResourceManager.GetString("VersionsDescriptionPattern", resourceCulture);
            }
        }
    }
}
