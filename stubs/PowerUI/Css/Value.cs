// Stands in for PowerUI's PowerUI.Css.Value / ValueType: one CSS value (text, number, px, %, em), baked to pixels for layout.
using System.Globalization;

namespace PowerUI.Css{
	
	/// <summary>The kind of a CSS value.</summary>
	public enum ValueType{
		Null,
		Text,
		Single,
		Pixels,
		Percentage,
		Em,
		Inherit
	}
	
	/// <summary>A CSS value.</summary>
	public class Value{
		
		/// <summary>The value as written, e.g. "25%".</summary>
		public string Text=string.Empty;
		/// <summary>The number in the text (25 for "25%").</summary>
		public float Single;
		/// <summary>The value in pixels (percentages once baked).</summary>
		public int PX;
		/// <summary>The kind of value.</summary>
		public ValueType Type=ValueType.Null;
		/// <summary>True if it was written with !important.</summary>
		public bool Important;
		/// <summary>Parts of a composite value (none here: shorthands are expanded when read).</summary>
		public Value[] InnerValues;
		
		public Value(){}
		
		public Value(string text){
			Set(text,TypeOf(text));
		}
		
		/// <summary>Works out the type of the given value text.</summary>
		public static ValueType TypeOf(string text){
			if(text==null){
				return ValueType.Null;
			}
			text=text.Trim().ToLowerInvariant();
			if(text.Length==0){
				return ValueType.Null;
			}
			if(text=="inherit"){
				return ValueType.Inherit;
			}
			float f;
			if(text.EndsWith("%") && TryNumber(text.Substring(0,text.Length-1),out f)){
				return ValueType.Percentage;
			}
			if(text.EndsWith("px") && TryNumber(text.Substring(0,text.Length-2),out f)){
				return ValueType.Pixels;
			}
			if(text.EndsWith("em") && TryNumber(text.Substring(0,text.Length-2),out f)){
				return ValueType.Em;
			}
			if(TryNumber(text,out f)){
				return ValueType.Single;
			}
			return ValueType.Text;
		}
		
		private static bool TryNumber(string text,out float f){
			return float.TryParse(text.Trim(),NumberStyles.Float,CultureInfo.InvariantCulture,out f);
		}
		
		/// <summary>Sets this value from text of the given type.</summary>
		public void Set(string text,ValueType type){
			Text=(text ?? string.Empty).Trim();
			Type=type;
			Single=0f;
			PX=0;
			string lower=Text.ToLowerInvariant();
			switch(type){
				case ValueType.Percentage:
					TryNumber(lower.Substring(0,lower.Length-1),out Single);
				break;
				case ValueType.Pixels:
					TryNumber(lower.Substring(0,lower.Length-2),out Single);
					PX=(int)System.Math.Round(Single);
				break;
				case ValueType.Em:
					TryNumber(lower.Substring(0,lower.Length-2),out Single);
					PX=(int)System.Math.Round(Single*16f);
				break;
				case ValueType.Single:
					TryNumber(lower,out Single);
					PX=(int)System.Math.Round(Single);
				break;
			}
		}
		
		/// <summary>True if the given type can be "inherit".</summary>
		public static bool SupportsInherited(ValueType type){
			return type!=ValueType.Null;
		}
		
		private static readonly string[] InnerSuffixes={"-top","-right","-bottom","-left"};
		
		/// <summary>Removes a -top/-right/-bottom/-left suffix from the property name when the rest is a known property;
		/// returns its index (0..3) or -1.</summary>
		public static int GetInnerIndex(ref string property){
			for(int i=0;i<InnerSuffixes.Length;i++){
				if(property.EndsWith(InnerSuffixes[i])){
					string start=property.Substring(0,property.Length-InnerSuffixes[i].Length);
					if(CssProperties.Properties!=null && CssProperties.Properties.ContainsKey(start) && !CssProperties.Properties.ContainsKey(property)){
						property=start;
						return i;
					}
				}
			}
			return -1;
		}
		
		/// <summary>Takes the parent's value.</summary>
		public void InheritFrom(Value parent){
			if(parent==null){
				return;
			}
			Text=parent.Text;
			Single=parent.Single;
			PX=parent.PX;
			Type=parent.Type;
			InnerValues=parent.InnerValues;
		}
		
		/// <summary>True if the value needs no baking (not % or em).</summary>
		public bool IsAbsolute(){
			return Type!=ValueType.Percentage && Type!=ValueType.Em;
		}
		
		public Value Copy(){
			Value v=new Value();
			v.Text=Text;
			v.Single=Single;
			v.PX=PX;
			v.Type=Type;
			v.Important=Important;
			v.InnerValues=InnerValues;
			return v;
		}
		
		/// <summary>Bakes a % into pixels of the parent's inner width (x properties) or height.</summary>
		public void MakeAbsolute(CssProperty property,Element element){
			if(Type!=ValueType.Percentage){
				return;
			}
			int size;
			Element parent=element==null ? null : element.parentNode;
			if(parent==null){
				size=property.IsXProperty ? BlockLayout.RootWidth : BlockLayout.RootHeight;
			}else{
				ComputedStyle ps=parent.Style.Computed;
				size=property.IsXProperty ? ps.InnerWidth : ps.InnerHeight;
			}
			BakePX(size);
		}
		
		public bool Equals(Value other){
			return other!=null && other.Type==Type && other.Text==Text && other.PX==PX;
		}
		
		/// <summary>Bakes a % of the given size into PX.</summary>
		public void BakePX(int size){
			if(Type==ValueType.Percentage){
				PX=(int)System.Math.Round(Single*size/100f);
			}
		}
		
		public override string ToString(){
			return Text;
		}
		
	}
	
}
