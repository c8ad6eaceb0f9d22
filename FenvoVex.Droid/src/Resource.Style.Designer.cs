#pragma warning disable 1591

namespace FenvoVex.Droid {
	
	
	/// <summary>
	///  Represents the class which contains all Resources
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {

		/// <summary>
		///  The resource folder which contains all Resources for "Styles"
		/// </summary>
		public partial class Style {
			static Style() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		/// <summary>
		///  The resource folder which contains all Resources for "Transitions"
		/// </summary>
		public class Transition {
			
			public const int lb_browse_enter_transition = 2131099648;
			
			public const int lb_browse_entrance_transition = 2131099649;
			
			public const int lb_browse_headers_in = 2131099650;
			
			public const int lb_browse_headers_out = 2131099651;
			
			public const int lb_browse_return_transition = 2131099652;
			
			public const int lb_details_enter_transition = 2131099653;
			
			public const int lb_details_return_transition = 2131099654;
			
			public const int lb_enter_transition = 2131099655;
			
			public const int lb_guidedstep_activity_enter = 2131099656;
			
			public const int lb_guidedstep_activity_enter_bottom = 2131099657;
			
			public const int lb_return_transition = 2131099658;
			
			public const int lb_shared_element_enter_transition = 2131099659;
			
			public const int lb_shared_element_return_transition = 2131099660;
			
			public const int lb_title_in = 2131099661;
			
			public const int lb_title_out = 2131099662;
			
			public const int lb_vertical_grid_enter_transition = 2131099663;
			
			public const int lb_vertical_grid_entrance_transition = 2131099664;
			
			public const int lb_vertical_grid_return_transition = 2131099665;
			
			static Transition() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Transition() {
			}
		}
	}
}
#pragma warning restore 1591
