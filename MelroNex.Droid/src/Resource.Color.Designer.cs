namespace MelroNex.Droid
{
	
	
	public partial class Resource {
		
		public partial class Color {
			
			static Color() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
	}
}
