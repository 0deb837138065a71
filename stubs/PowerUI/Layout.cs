// Stands in for PowerUI's layout engine: for every element, runs the ComputedStyle cascade of Assets/PowerUI
// (tag < class < id < inline, rules from the page's StyleSheet) and a simple block layout that fills the computed
// OffsetTop/OffsetLeft and sizes. Root = UnityEngine.Screen size; % of the parent (a height % of an auto-height parent
// uses the nearest definite height above it); display:none takes no space; blocks stack vertically; inline-block,
// inline and float boxes sit side by side; position:absolute/fixed take top/left (or right/bottom) from the parent's box;
// position:relative shifts by top/left.
using System;
using System.Collections.Generic;
using PowerUI.Css;

namespace PowerUI{
	
	internal static class BlockLayout{
		
		/// <summary>
		/// Text is sized from these fixed numbers, each character 0.6 of FontPx wide and each line
		/// LineHeight tall, so widths do not depend on the font; PowerUI instead measures text from
		/// the font's glyphs.
		/// </summary>
		private const int FontPx=16;
		private const int LineHeight=20;
		
		public static int RootWidth{
			get{ return UnityEngine.Screen.width; }
		}
		
		public static int RootHeight{
			get{ return UnityEngine.Screen.height; }
		}
		
		/// <summary>Where the next box of a parent's content goes.</summary>
		private class Flow{
			public int X;
			public int Y;
			public int W;
			/// <summary>Height % children are taken of.</summary>
			public int PercentHeight;
			public int CursorY;
			public int LineX;
			public int LineH;
			
			public void CloseLine(){
				if(LineX>0 || LineH>0){
					CursorY+=LineH;
				}
				LineX=0;
				LineH=0;
			}
			
			/// <summary>Places an inline box of the given outer size; returns its outer top-left.</summary>
			public void PlaceInline(int outerW,int outerH,out int x,out int y){
				if(LineX>0 && LineX+outerW>W){
					CloseLine();
				}
				x=X+LineX;
				y=CursorY;
				LineX+=outerW;
				if(outerH>LineH){
					LineH=outerH;
				}
			}
		}
		
		public static void Run(Document document){
			Element root=document.html;
			if(root==null){
				return;
			}
			Flow flow=new Flow();
			flow.W=RootWidth;
			flow.PercentHeight=RootHeight;
			Place(root,flow,false,true);
		}
		
		/// <summary>Cascades the element's style into a new ComputedStyle.</summary>
		private static ComputedStyle Cascade(Element element,bool parentHidden){
			ComputedStyle cs=new ComputedStyle(element);
			element.computed=cs;
			cs.SetSelector(SelectorType.Tag,element.Tag);
			string classes=string.Join(" ",element.className.Split(new char[]{' ','\t','\r','\n'},StringSplitOptions.RemoveEmptyEntries));
			if(classes.Length>0){
				cs.SetSelector(SelectorType.Class,"."+classes);
			}
			string id=element.id;
			if(id.Length>0){
				cs.SetSelector(SelectorType.ID,"#"+id);
			}
			foreach(KeyValuePair<CssProperty,Value> kvp in new List<KeyValuePair<CssProperty,Value>>(element.style.Properties)){
				cs.ChangeProperty(kvp.Key,kvp.Value);
			}
			if(cs[CssText.Property("display")]==null){
				cs.Display=CssText.DisplayOf(null,element);
			}
			if(cs[CssText.Property("visibility")]==null && parentHidden){
				cs.Visibility=VisibilityType.Hidden;
			}
			return cs;
		}
		
		private static int? Length(ComputedStyle cs,string name){
			Value v=cs[CssText.Property(name)];
			if(v==null){
				return null;
			}
			switch(v.Type){
				case Css.ValueType.Pixels:
				case Css.ValueType.Percentage:
				case Css.ValueType.Em:
				case Css.ValueType.Single:
					return v.PX;
			}
			return null;
		}
		
		private static string Text(ComputedStyle cs,string name){
			Value v=cs[CssText.Property(name)];
			return v==null ? string.Empty : v.Text.Trim().ToLowerInvariant();
		}
		
		/// <summary>Width of the element's own text, when it has no child elements.</summary>
		private static int TextWidth(Element element){
			int chars=0;
			foreach(object node in element.ContentNodes){
				string s=node as string;
				if(s!=null){
					chars+=s.Trim().Length;
				}
			}
			return (int)(chars*FontPx*0.6f);
		}
		
		private static void Place(Element element,Flow flow,bool parentHidden,bool isRoot){
			ComputedStyle cs=Cascade(element,parentHidden);
			bool none=cs.Display==DisplayType.None;
			string position=Text(cs,"position");
			bool absolute=position=="absolute" || position=="fixed";
			bool relative=position=="relative";
			cs.Position=absolute ? (position=="fixed" ? PositionType.Fixed : PositionType.Absolute) : (relative ? PositionType.Relative : PositionType.Static);
			string floatText=Text(cs,"float");
			bool block=cs.Display==DisplayType.Block && floatText!="left" && floatText!="right";
			
			int ml=Length(cs,"margin-left") ?? 0, mr=Length(cs,"margin-right") ?? 0;
			int mt=Length(cs,"margin-top") ?? 0, mb=Length(cs,"margin-bottom") ?? 0;
			int pl=Length(cs,"padding-left") ?? 0, pr=Length(cs,"padding-right") ?? 0;
			int pt=Length(cs,"padding-top") ?? 0, pb=Length(cs,"padding-bottom") ?? 0;
			int? left=Length(cs,"left"), right=Length(cs,"right"), top=Length(cs,"top"), bottom=Length(cs,"bottom");
			int? width=Length(cs,"width"), height=Length(cs,"height");
			cs.MarginLeft=ml; cs.MarginRight=mr; cs.MarginTop=mt; cs.MarginBottom=mb;
			cs.PaddingLeft=pl; cs.PaddingRight=pr; cs.PaddingTop=pt; cs.PaddingBottom=pb;
			
			// Content width:
			int fill=flow.W-ml-mr-pl-pr;
			int contentW;
			if(width.HasValue){
				contentW=width.Value;
			}else if(isRoot){
				contentW=flow.W;
			}else if(absolute && left.HasValue && right.HasValue){
				contentW=fill-left.Value-right.Value;
			}else if(block || element.childNodes.Count>0){
				contentW=fill;
			}else{
				contentW=Math.Min(TextWidth(element),Math.Max(fill,0));
			}
			if(contentW<0){
				contentW=0;
			}
			
			// Height % children take:
			int? fixedH=height;
			if(!fixedH.HasValue && isRoot){
				fixedH=flow.PercentHeight;
			}
			if(!fixedH.HasValue && absolute && top.HasValue && bottom.HasValue){
				fixedH=Math.Max(0,flow.PercentHeight-top.Value-bottom.Value-mt-mb-pt-pb);
			}
			cs.InnerWidth=contentW;
			cs.InnerHeight=fixedH ?? flow.PercentHeight;
			
			// Where it goes (outer top-left, before its height is known):
			int outerW=contentW+pl+pr+ml+mr;
			int x,y;
			if(absolute){
				x=flow.X+(left ?? (right.HasValue ? flow.W-right.Value-outerW : flow.LineX));
				y=flow.Y+(top ?? (flow.CursorY-flow.Y));
			}else if(none){
				x=flow.X;
				y=flow.CursorY;
			}else if(block){
				flow.CloseLine();
				x=flow.X;
				y=flow.CursorY;
			}else{
				// Height unknown yet: place on the current line, adjust the line height after.
				if(flow.LineX>0 && flow.LineX+outerW>flow.W){
					flow.CloseLine();
				}
				x=flow.X+flow.LineX;
				y=flow.CursorY;
			}
			int boxX=x+ml;
			int boxY=y+mt;
			
			// Children:
			Flow inner=new Flow();
			inner.X=boxX+pl;
			inner.Y=boxY+pt-element.scrollTop;
			inner.W=contentW;
			inner.PercentHeight=cs.InnerHeight;
			inner.CursorY=inner.Y;
			bool hidden=cs.Visibility==VisibilityType.Hidden;
			foreach(object node in element.ContentNodes){
				Element child=node as Element;
				if(child!=null){
					Place(child,inner,hidden,false);
					continue;
				}
				string text=((string)node).Trim();
				if(text.Length>0){
					int tw=Math.Min((int)(text.Length*FontPx*0.6f),Math.Max(inner.W,1));
					int tx,ty;
					inner.PlaceInline(tw,LineHeight,out tx,out ty);
				}
			}
			inner.CloseLine();
			int contentH=fixedH ?? (inner.CursorY-inner.Y);
			cs.InnerHeight=contentH;
			cs.ContentWidth=contentW;
			cs.ContentHeight=inner.CursorY-inner.Y;
			
			int boxW=contentW+pl+pr;
			int boxH=contentH+pt+pb;
			cs.OffsetLeft=boxX;
			cs.OffsetTop=boxY;
			cs.PaddedWidth=boxW;
			cs.PaddedHeight=boxH;
			cs.FullWidth=boxW;
			cs.FullHeight=boxH;
			cs.PixelWidth=boxW+ml+mr;
			cs.PixelHeight=boxH+mt+mb;
			cs.StyleOffsetLeft=pl;
			cs.StyleOffsetTop=pt;
			cs.ScrollTop=element.scrollTop;
			cs.PositionLeft=left ?? 0;
			cs.PositionTop=top ?? 0;
			cs.PositionRight=right ?? 0;
			cs.PositionBottom=bottom ?? 0;
			cs.RightPositioned=right.HasValue;
			cs.BottomPositioned=bottom.HasValue;
			if(element.parentNode!=null && element.parentNode.computed!=null){
				cs.ParentOffsetLeft=element.parentNode.computed.OffsetLeft;
				cs.ParentOffsetTop=element.parentNode.computed.OffsetTop;
			}
			
			// Advance the parent's flow:
			if(absolute){
				if(!top.HasValue && bottom.HasValue){
					Shift(element,0,flow.Y+flow.PercentHeight-bottom.Value-boxH-mb-boxY);
				}
			}else if(!none){
				if(block){
					flow.CursorY=y+cs.PixelHeight;
				}else{
					flow.LineX+=outerW;
					if(cs.PixelHeight>flow.LineH){
						flow.LineH=cs.PixelHeight;
					}
				}
				if(relative){
					Shift(element,left ?? (right.HasValue ? -right.Value : 0),top ?? (bottom.HasValue ? -bottom.Value : 0));
				}
			}
		}
		
		/// <summary>Moves an element and everything in it.</summary>
		private static void Shift(Element element,int dx,int dy){
			if(dx==0 && dy==0){
				return;
			}
			ComputedStyle cs=element.computed;
			if(cs!=null){
				cs.OffsetLeft+=dx;
				cs.OffsetTop+=dy;
			}
			foreach(Element c in element.childNodes){
				Shift(c,dx,dy);
			}
		}
		
	}
	
}
