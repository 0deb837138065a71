// Stands in for PowerUI's CSS property set-up: registers the CSS properties the stand-in lays out (Assets/PowerUI ships
// none), registers any other name on first use, and splits/expands declaration text.
using System;
using System.Collections.Generic;

namespace PowerUI.Css{
	
	/// <summary>A CSS property known by name only; X properties bake % against the parent's width.</summary>
	public class NamedCssProperty:CssProperty{
		
		private readonly string[] names;
		
		public NamedCssProperty(){}
		
		public NamedCssProperty(string name,bool isX){
			names=new string[]{name};
			IsXProperty=isX;
			IsWidthOrHeight=(name=="width" || name=="height");
		}
		
		public override string[] GetProperties(){
			return names;
		}
		
	}
	
	/// <summary>display: sets ComputedStyle.Display.</summary>
	public class DisplayProperty:CssProperty{
		
		public override string[] GetProperties(){
			return new string[]{"display"};
		}
		
		public override void Apply(ComputedStyle style,Value value){
			style.Display=CssText.DisplayOf(value==null ? null : value.Text,style.Element);
		}
		
	}
	
	/// <summary>visibility: sets ComputedStyle.Visibility.</summary>
	public class VisibilityProperty:CssProperty{
		
		public override string[] GetProperties(){
			return new string[]{"visibility"};
		}
		
		public override void Apply(ComputedStyle style,Value value){
			style.Visibility=(value!=null && value.Text.ToLowerInvariant()=="hidden") ? VisibilityType.Hidden : VisibilityType.Visible;
		}
		
	}
	
	internal static class CssText{
		
		private static readonly object setupLock=new object();
		private static bool setUp;
		
		private static readonly string[] XNames={"left","right","width","min-width","max-width","margin-left","margin-right","padding-left","padding-right"};
		private static readonly string[] YNames={"top","bottom","height","min-height","max-height","margin-top","margin-bottom","padding-top","padding-bottom"};
		
		/// <summary>Runs CssProperties.Setup once and registers the layout properties.</summary>
		public static void EnsureSetup(){
			lock(setupLock){
				if(setUp){
					return;
				}
				CssProperties.Setup(typeof(CssText).Assembly.GetTypes());
				foreach(string n in XNames){
					CssProperties.Add(new NamedCssProperty(n,true));
				}
				foreach(string n in YNames){
					CssProperties.Add(new NamedCssProperty(n,false));
				}
				setUp=true;
			}
		}
		
		/// <summary>The registered property of that name; unknown names are registered now.</summary>
		public static CssProperty Property(string name){
			EnsureSetup();
			lock(setupLock){
				CssProperty p=CssProperties.Get(name);
				if(p==null){
					p=new NamedCssProperty(name,false);
					CssProperties.Add(p);
				}
				return p;
			}
		}
		
		public static Value MakeValue(string text){
			return new Value(text);
		}
		
		/// <summary>Splits "a:b; c:d" into (name, value) pairs.</summary>
		public static List<KeyValuePair<string,string>> Declarations(string css){
			List<KeyValuePair<string,string>> result=new List<KeyValuePair<string,string>>();
			if(string.IsNullOrEmpty(css)){
				return result;
			}
			foreach(string part in css.Split(';')){
				int colon=part.IndexOf(':');
				if(colon<=0){
					continue;
				}
				string name=part.Substring(0,colon).Trim().ToLowerInvariant();
				string value=part.Substring(colon+1).Trim();
				if(name.Length>0){
					result.Add(new KeyValuePair<string,string>(name,value));
				}
			}
			return result;
		}
		
		/// <summary>Expands margin/padding shorthands into their four sides; other properties pass as they are.</summary>
		public static List<KeyValuePair<string,string>> Expand(string name,string value){
			List<KeyValuePair<string,string>> result=new List<KeyValuePair<string,string>>();
			if(name=="margin" || name=="padding"){
				string[] parts=value.Split(new char[]{' ','\t'},StringSplitOptions.RemoveEmptyEntries);
				string t="",r="",b="",l="";
				if(parts.Length==1){ t=r=b=l=parts[0]; }
				else if(parts.Length==2){ t=b=parts[0]; r=l=parts[1]; }
				else if(parts.Length==3){ t=parts[0]; r=l=parts[1]; b=parts[2]; }
				else if(parts.Length>=4){ t=parts[0]; r=parts[1]; b=parts[2]; l=parts[3]; }
				result.Add(new KeyValuePair<string,string>(name+"-top",t));
				result.Add(new KeyValuePair<string,string>(name+"-right",r));
				result.Add(new KeyValuePair<string,string>(name+"-bottom",b));
				result.Add(new KeyValuePair<string,string>(name+"-left",l));
			}else{
				result.Add(new KeyValuePair<string,string>(name,value));
			}
			return result;
		}
		
		/// <summary>The display type of a display value; unset means the tag's default.</summary>
		public static DisplayType DisplayOf(string text,Element element){
			switch((text ?? string.Empty).Trim().ToLowerInvariant()){
				case "none": return DisplayType.None;
				case "block": return DisplayType.Block;
				case "inline-block": return DisplayType.InlineBlock;
				case "inline": return DisplayType.Inline;
				case "": break;
				default: return DisplayType.Block;
			}
			return (element!=null && element.IsBlockTag) ? DisplayType.Block : DisplayType.Inline;
		}
		
	}
	
}
