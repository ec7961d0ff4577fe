#pragma warning disable 1591

namespace EditorBase.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EditorBase.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource1() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUARABpAGEAbQBvAG4AZAA="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource2() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUARABpAGEAbQBvAG4AZABfAEIAbwB0AHQAbwBtAA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource3() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBpAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUARABpAGEAbQBvAG4AZABfAEYAaQBsAGwA"), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource4() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUARABpAGEAbQBvAG4AZABfAEgAbwB0AHMAcABvAHQA"), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource5() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUARABpAGEAbQBvAG4AZABfAEgAbwB0AHMAcABvAHQASQBuAGQAZQB4AA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource6() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUARABpAGEAbQBvAG4AZABfAEwAZQBmAHQA"), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource7() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUARABpAGEAbQBvAG4AZABfAFIAaQBnAGgAdAA="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource8() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUARABpAGEAbQBvAG4AZABfAFQAbwBwAA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource9() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUAbABCAG8AdAB0AG8AbQA="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource10() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUAbABCAG8AdAB0AG8AbQBfAEEAYwB0AGkAdgBlAA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource11() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUAbABGAGkAbABsAA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource12() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUAbABGAGkAbABsAF8AQQBjAHQAaQB2AGUA"), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource13() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUAbABMAGUAZgB0AA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource14() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUAbABMAGUAZgB0AF8AQQBjAHQAaQB2AGUA"), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource15() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUAbABSAGkAZwBoAHQA"), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource16() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUAbABSAGkAZwBoAHQAXwBBAGMAdABpAHYAZQA="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource17() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUAbABUAG8AcAA="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource18() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBJAG4AZABpAGMAYQB0AG8AcgBfAFAAYQBuAGUAbABUAG8AcABfAEEAYwB0AGkAdgBlAA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource19() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAEMAYQBwAHQAaQBvAG4AXwBBAHUAdABvAEgAaQBkAGUATgBvAA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource20() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAEMAYQBwAHQAaQBvAG4AXwBBAHUAdABvAEgAaQBkAGUAWQBlAHMA"), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource21() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAEMAYQBwAHQAaQBvAG4AXwBDAGwAbwBzAGUARABpAHMAYQBiAGwAZQBkAA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource22() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAEMAYQBwAHQAaQBvAG4AXwBDAGwAbwBzAGUARQBuAGEAYgBsAGUAZAA="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static string GetStringResource1() {
            return ResourceManager.GetString(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAEMAYQBwAHQAaQBvAG4AXwBUAG8AbwBsAFQAaQBwAEEAdQB0AG8ASABpAGQAZQA="), resourceCulture);
        }
        
        internal static string GetStringResource2() {
            return ResourceManager.GetString(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAEMAYQBwAHQAaQBvAG4AXwBUAG8AbwBsAFQAaQBwAEMAbABvAHMAZQA="), resourceCulture);
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource23() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAFMAdAByAGkAcABfAEMAbABvAHMAZQBEAGkAcwBhAGIAbABlAGQA"), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource24() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAFMAdAByAGkAcABfAEMAbABvAHMAZQBFAG4AYQBiAGwAZQBkAA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource25() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAFMAdAByAGkAcABfAFMAYwByAG8AbABsAEwAZQBmAHQARABpAHMAYQBiAGwAZQBkAA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource26() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAFMAdAByAGkAcABfAFMAYwByAG8AbABsAEwAZQBmAHQARQBuAGEAYgBsAGUAZAA="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource27() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAFMAdAByAGkAcABfAFMAYwByAG8AbABsAFIAaQBnAGgAdABEAGkAcwBhAGIAbABlAGQA"), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource28() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAFMAdAByAGkAcABfAFMAYwByAG8AbABsAFIAaQBnAGgAdABFAG4AYQBiAGwAZQBkAA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static string GetStringResource3() {
            return ResourceManager.GetString(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAFMAdAByAGkAcABfAFQAbwBvAGwAVABpAHAAQwBsAG8AcwBlAA=="), resourceCulture);
        }
        
        internal static string GetStringResource4() {
            return ResourceManager.GetString(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAFMAdAByAGkAcABfAFQAbwBvAGwAVABpAHAAUwBjAHIAbwBsAGwATABlAGYAdAA="), resourceCulture);
        }
        
        internal static string GetStringResource5() {
            return ResourceManager.GetString(global::StringTransforms.DecodeBase64Unicode("RABvAGMAawBQAGEAbgBlAFMAdAByAGkAcABfAFQAbwBvAGwAVABpAHAAUwBjAHIAbwBsAGwAUgBpAGcAaAB0AA=="), resourceCulture);
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource29() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RQBkAGkAdABvAHIAQQBiAG8AdQB0AEwAbwBnAG8A"), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource30() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RQBuAHQAaQB0AHkAVAB5AHAAZQA="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource31() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("RwB1AGkA"), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource32() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("TABvAGcAbwA="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource33() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("TQBhAHQAZQByAGkAYQBsAA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource34() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("TQBlAHMAaAA="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource35() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("TQBvAHYAZQA="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource36() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("UABhAHIAdABpAGMAbABlAFMAeQBzAHQAZQBtAA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource37() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("UABoAHkAcwBpAGMAcwBNAG8AZABlAGwA"), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource38() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("UwBvAHUAbgBkAA=="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap GetBitmapResource39() {
            object obj = ResourceManager.GetObject(global::StringTransforms.DecodeBase64Unicode("VABlAHgAdAB1AHIAZQA="), resourceCulture);
            return ((System.Drawing.Bitmap)(obj));
        }
        
        internal static System.Drawing.Bitmap move32 {
            get {
                object obj = ResourceManager.GetObject("move32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
#pragma warning restore 1591
