// Stands in for PowerUI's example PowerBar (a progress bar graphic): keeps the power set.
namespace PowerUI.Examples{
	
	public class PowerBar{
		
		/// <summary>The power shown, 0..1.</summary>
		public float Power;
		
		public PowerBar(){}
		
		public void SetPower(float power){
			Power=power;
		}
		
	}
	
}
