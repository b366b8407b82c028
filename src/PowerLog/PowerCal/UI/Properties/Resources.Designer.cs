namespace PowerCal.UI.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PowerCal.UI.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string ALL {
            get {
                return ResourceManager.GetString("ALL", resourceCulture);
            }
        }

        public static string ALL_SCALARS {
            get {
                return ResourceManager.GetString("ALL_SCALARS", resourceCulture);
            }
        }

        public static string LOOK_IN {
            get {
                return ResourceManager.GetString("LOOK_IN", resourceCulture);
            }
        }

        public static string PARAM_DESC {
            get {
                return ResourceManager.GetString("PARAM_DESC", resourceCulture);
            }
        }

        public static string PARAM_NAME {
            get {
                return ResourceManager.GetString("PARAM_NAME", resourceCulture);
            }
        }

        public static string REVISION {
            get {
                return ResourceManager.GetString("REVISION", resourceCulture);
            }
        }
        
        public static string SCALARS {
            get {
                return ResourceManager.GetString("SCALARS", resourceCulture);
            }
        }

        public static string SEARCH_SETTINGS {
            get {
                return ResourceManager.GetString("SEARCH_SETTINGS", resourceCulture);
            }
        }

        public static string SEARCH_TYPE {
            get {
                return ResourceManager.GetString("SEARCH_TYPE", resourceCulture);
            }
        }

        public static string SEARCH_WATERMARK {
            get {
                return ResourceManager.GetString("SEARCH_WATERMARK", resourceCulture);
            }
        }

        public static string SELECTED_GROUP {
            get {
                return ResourceManager.GetString("SELECTED_GROUP", resourceCulture);
            }
        }

        public static string SHOW_CHANGED_ITEMS_ONLY {
            get {
                return ResourceManager.GetString("SHOW_CHANGED_ITEMS_ONLY", resourceCulture);
            }
        }

        public static string TEMPLATE {
            get {
                return ResourceManager.GetString("TEMPLATE", resourceCulture);
            }
        }
        
        public static string X_NORMALIZERS_GROUP {
            get {
                return ResourceManager.GetString("X_NORMALIZERS_GROUP", resourceCulture);
            }
        }
        
        public static string Y_NORMALIZERS_GROUP {
            get {
                return ResourceManager.GetString("Y_NORMALIZERS_GROUP", resourceCulture);
            }
        }
    }
}
