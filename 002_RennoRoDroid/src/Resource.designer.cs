#pragma warning disable 1591

namespace RennoRo.Droid {
    
    
    /// <summary>
    ///  Aapt에서 생성된 리소스에 액세스할 클래스 특징.
    ///  이 클래스 생성자는 Android 런타임에 대한 리소스 초기화 호출을 제공합니다.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
    public partial class Resource {
        
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
    }
}
#pragma warning restore 1591
