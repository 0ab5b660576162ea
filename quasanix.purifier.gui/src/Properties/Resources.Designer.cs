namespace quasanix.purifier.gui.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("quasanix.purifier.gui.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static global::System.Drawing.Icon application {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("application", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap tree16white {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("tree16white", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap scan16normal {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("scan16normal", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap scan24normal {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("scan24normal", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap standard16hot {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("standard16hot", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap standard24hot {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("standard24hot", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap peak16normal {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("peak16normal", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap peak24normal {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("peak24normal", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap search16normal {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("search16normal", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap search24normal {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("search24normal", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap quant16normal {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("quant16normal", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap quant24normal {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("quant24normal", resourceCulture)));
            }
        }
    }
}
