// Stands in for PowerUI's style classes: Style (a property->value map), ElementStyle (an element's inline style with the
// string properties the game sets), SelectorStyle/Selector (one rule of a StyleSheet) and the CSS enums.
using System.Collections.Generic;
using System.Text;

namespace PowerUI.Css{
	
	public enum SelectorType{ Tag, Class, ID }
	public enum DisplayType{ None, Inline, InlineBlock, Block }
	public enum VisibilityType{ Visible, Hidden }
	public enum HorizontalAlignType{ Auto, Left, Right, Center, Justify }
	public enum OverflowType{ Visible, Hidden, Auto, Scroll }
	public enum DirectionType{ LTR, RTL }
	public enum PositionType{ Static, Relative, Absolute, Fixed }
	public enum WhiteSpaceType{ Normal, NoWrap, Pre }
	public enum VerticalAlignType{ Baseline, Top, Middle, Bottom }
	public enum FloatType{ None, Left, Right }
	public enum TextLineType{ None, Underline, Overline, StrikeThrough }
	
	/// <summary>A set of CSS property values.</summary>
	public class Style{
		
		public Element Element;
		public Dictionary<CssProperty,Value> Properties=new Dictionary<CssProperty,Value>();
		
		public Style(Element element){
			Element=element;
		}
		
		public Value this[CssProperty property]{
			get{
				Value v;
				Properties.TryGetValue(property,out v);
				return v;
			}
			set{
				if(value==null){
					Properties.Remove(property);
				}else{
					Properties[property]=value;
				}
			}
		}
		
	}
	
	/// <summary>An element's own (inline) style. The string properties read back as set, "" when unset.</summary>
	public class ElementStyle:Style{
		
		/// <summary>Declarations in the order they were first set: css name -> value text.</summary>
		private readonly List<string> names=new List<string>();
		private readonly Dictionary<string,string> texts=new Dictionary<string,string>();
		
		public ElementStyle(Element element):base(element){}
		
		/// <summary>The computed style (cascade and layout) of the element.</summary>
		public ComputedStyle Computed{
			get{
				return Element.GetComputed();
			}
		}
		
		/// <summary>Gets the value text of a css property, "" if unset.</summary>
		public string Get(string cssName){
			string v;
			return texts.TryGetValue(cssName,out v) ? v : string.Empty;
		}
		
		/// <summary>Sets a css property ("" or null removes it).</summary>
		public void Set(string cssName,string value){
			SetQuiet(cssName,value);
			Element.InlineStyleChanged();
		}
		
		/// <summary>Sets all declarations of a "name:value;..." text.</summary>
		public void SetCss(string css){
			foreach(KeyValuePair<string,string> d in CssText.Declarations(css)){
				SetQuiet(d.Key,d.Value);
			}
			Element.InlineStyleChanged();
		}
		
		/// <summary>Forgets every declaration and reads the given "style" attribute text.</summary>
		internal void Reset(string css){
			names.Clear();
			texts.Clear();
			Properties.Clear();
			foreach(KeyValuePair<string,string> d in CssText.Declarations(css)){
				SetQuiet(d.Key,d.Value);
			}
		}
		
		private void SetQuiet(string cssName,string value){
			cssName=cssName.Trim().ToLowerInvariant();
			value=value==null ? string.Empty : value.Trim();
			if(value.Length==0){
				names.Remove(cssName);
				texts.Remove(cssName);
			}else{
				if(!texts.ContainsKey(cssName)){
					names.Add(cssName);
				}
				texts[cssName]=value;
			}
			foreach(KeyValuePair<string,string> d in CssText.Expand(cssName,value)){
				CssProperty p=CssText.Property(d.Key);
				this[p]=d.Value.Length==0 ? null : CssText.MakeValue(d.Value);
			}
		}
		
		/// <summary>The declarations as "name:value;" text.</summary>
		internal string CssTextOf(){
			StringBuilder sb=new StringBuilder();
			foreach(string n in names){
				sb.Append(n).Append(':').Append(texts[n]).Append(';');
			}
			return sb.ToString();
		}
		
		public string display{ get{ return Get("display"); } set{ Set("display",value); } }
		public string top{ get{ return Get("top"); } set{ Set("top",value); } }
		public string left{ get{ return Get("left"); } set{ Set("left",value); } }
		public string bottom{ get{ return Get("bottom"); } set{ Set("bottom",value); } }
		public string right{ get{ return Get("right"); } set{ Set("right",value); } }
		public string width{ get{ return Get("width"); } set{ Set("width",value); } }
		public string height{ get{ return Get("height"); } set{ Set("height",value); } }
		public string visibility{ get{ return Get("visibility"); } set{ Set("visibility",value); } }
		public string color{ get{ return Get("color"); } set{ Set("color",value); } }
		public string fontSize{ get{ return Get("font-size"); } set{ Set("font-size",value); } }
		public string backgroundColor{ get{ return Get("background-color"); } set{ Set("background-color",value); } }
		
	}
	
	/// <summary>The declarations of one selector of a style sheet.</summary>
	public class SelectorStyle{
		
		public StyleSheet Sheet;
		public string Selector;
		public string Modifier;
		public SelectorType SelectorType;
		public Dictionary<CssProperty,Value> Properties=new Dictionary<CssProperty,Value>();
		
		public SelectorStyle(StyleSheet sheet,string selector,string modifier){
			Sheet=sheet;
			Selector=selector ?? string.Empty;
			Modifier=modifier;
			if(Selector.StartsWith("#")){
				SelectorType=SelectorType.ID;
			}else if(Selector.StartsWith(".")){
				SelectorType=SelectorType.Class;
			}else{
				SelectorType=SelectorType.Tag;
			}
		}
		
		public Value this[CssProperty property]{
			get{
				if(property==null){
					return null;
				}
				Value v;
				Properties.TryGetValue(property,out v);
				return v;
			}
		}
		
		public Value this[string cssProperty]{
			get{
				return this[CssProperties.Get(cssProperty)];
			}
		}
		
		/// <summary>Copies the declarations into target (overwrite=false keeps those target already has).</summary>
		public void CopyTo(SelectorStyle target,bool overwrite){
			foreach(KeyValuePair<CssProperty,Value> kvp in Properties){
				if(overwrite || !target.Properties.ContainsKey(kvp.Key)){
					target.Properties[kvp.Key]=kvp.Value.Copy();
				}
			}
		}
		
		/// <summary>Sets a declaration as read from the style sheet (shorthands margin/padding expanded, !important noted).</summary>
		public void SetDirect(string property,string value){
			property=(property ?? string.Empty).Trim().ToLowerInvariant();
			if(property.Length==0){
				return;
			}
			value=(value ?? string.Empty).Trim();
			bool important=false;
			int bang=value.ToLowerInvariant().IndexOf("!important");
			if(bang>=0){
				important=true;
				value=value.Substring(0,bang).Trim();
			}
			foreach(KeyValuePair<string,string> d in CssText.Expand(property,value)){
				CssProperty p=CssText.Property(d.Key);
				if(d.Value.Length==0){
					Properties.Remove(p);
					continue;
				}
				Value v=CssText.MakeValue(d.Value);
				v.Important=important;
				Properties[p]=v;
			}
		}
		
		/// <summary>Called when the rule has been read (nothing to do here: no @font-face).</summary>
		public void OnLoaded(){}
		
		/// <summary>Pushes base declarations into :modifier variants (modifiers are not used by the stand-in's layout).</summary>
		public void BakeToModifiers(){}
		
	}
	
	/// <summary>One selector of a comma-separated group.</summary>
	public class Selector{
		
		public SelectorStyle Style;
		
		public Selector(StyleSheet sheet,string selector,string modifier){
			Style=sheet.StartSelector(selector,modifier);
		}
		
	}
	
}
