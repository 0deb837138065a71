// Stands in for PowerUI's renderer-side style objects (borders, backgrounds, text, transforms, shader data).
// Nothing is drawn: they hold the numbers ComputedStyle (Assets/PowerUI) reads and do nothing when painted.

namespace PowerUI.Css{
	
	/// <summary>Something an element draws.</summary>
	public class DisplayableProperty{
		
		public Element Element;
		public bool Changed;
		
		public DisplayableProperty(Element element){
			Element=element;
		}
		
		public virtual void Paint(){}
		public virtual void ApplyTransform(){}
		public virtual void WentOffScreen(){}
		public virtual void Render(){}
		public virtual void Transform(Transformation transform){}
		
	}
	
	public class BorderProperty:DisplayableProperty{
		
		public int WidthTop;
		public int WidthLeft;
		public int WidthRight;
		public int WidthBottom;
		/// <summary>Image corners (never set here).</summary>
		public object Corners;
		
		public BorderProperty(Element element):base(element){}
		
		public void ApplyBorderTransform(){}
		public void RenderCorners(){}
		public void BorderTransform(Transformation transform){}
		
	}
	
	public class BackgroundImage:DisplayableProperty{
		
		public BackgroundImage(Element element):base(element){}
		
		public bool Overlaps(BackgroundImage image){
			return false;
		}
		
	}
	
	public class BackgroundColour:DisplayableProperty{
		
		public BackgroundColour(Element element):base(element){}
		
	}
	
	public class TextRenderingProperty:DisplayableProperty{
		
		public int EndSpaceSize;
		
		public TextRenderingProperty(Element element):base(element){}
		
	}
	
	public class Transformation{
		
		public bool Changed;
		
		public Transformation(){}
		
		public void RecalculateMatrix(ComputedStyle style){
			Changed=false;
		}
		
	}
	
	public class ShadowData{}
	
	public class StrokeData{}
	
	public class ShaderData{
		
		public Element Element;
		public ShadowData TextShadow;
		public StrokeData TextStroke;
		public int Flags;
		
		public ShaderData(){}
		
		public void SetFlag(int flag,bool on){
			if(on){
				Flags|=flag;
			}else{
				Flags&=~flag;
			}
		}
		
		public void Optimise(){}
		
	}
	
}
