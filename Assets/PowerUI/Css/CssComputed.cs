using System.Collections.Generic;
using Wrench;
using UnityEngine;

namespace PowerUI.Css
{

	/// <summary>
	/// Resolved layout and paint state for one element. Values travel a precedence chain: tag, then
	/// class, then ID, then inline, then ChangeProperty. Each level passes a change on only if no
	/// higher level holds the property, unless the new value is !important and the held one is not.
	/// </summary>
	public class ComputedStyle:Style
	{
		/// <summary>The Z-Index of the displayed element.</summary>
		public float ZIndex;
		/// <summary>The Z-Index of this element, if it was not an absolutely positioned element.</summary>
		public float FixedZIndex;
		/// <summary>The depth this element is at in the document.</summary>
		public int OffsetTop;
		/// <summary>The horizontal depth this element is at in the document.</summary>
		public int OffsetLeft;
		/// <summary>The X pixel width of this element.</summary>
		public int PixelWidth;
		/// <summary>The Y pixel height this element.</summary>
		public int PixelHeight;
		/// <summary>The inner width of this element (enforced max/min).</summary>
		public int InnerWidth;
		/// <summary>The inner height of this element (enforced max/min, does not include padding).</summary>
		public int InnerHeight;
		/// <summary>True if the Z-Index is currently fixed.</summary>
		public bool FixedDepth;
		/// <summary>True if the width is currently fixed.</summary>
		public bool FixedWidth;
		/// <summary>True if the height is currently fixed.</summary>
		public bool FixedHeight;
		/// <summary>The Y depth of this element's parent element.</summary>
		public int ParentOffsetTop;
		/// <summary>The X depth of this element's parent element.</summary>
		public int ParentOffsetLeft;
		/// <summary>The width this element's content requires to be drawn. Floating child elements don't count.</summary>
		public int ContentWidth;
		/// <summary>The height this element's content requires to be drawn. Floating child elements don't count.</summary>
		public int ContentHeight;
		/// <summary>The top border widths (y+).</summary>
		public int BorderTop;
		/// <summary>The left border widths (x-).</summary>
		public int BorderLeft;
		/// <summary>The transformation being used</summary>
		public Transformation Transform;
		/// <summary>The inner width of this element plus left and right padding.</summary>
		public int PaddedWidth;
		/// <summary>The inner height of this element plus top and bottom padding.</summary>
		public int PaddedHeight;
		/// <summary>The scrolled Y pixel value.</summary>
		public int ScrollTop;
		/// <summary>The scrolled X pixel value.</summary>
		public int ScrollLeft;
		/// <summary>The top pixel offset (distance from top edge) to inner area.</summary>
		public int StyleOffsetTop;
		/// <summary>The left pixel offset (distance from left edge) to inner area.</summary>
		public int StyleOffsetLeft;
		/// <summary>The top of this element margin (y-).</summary>
		public int MarginTop;
		/// <summary>The left of this element margin (x-).</summary>
		public int MarginLeft;
		/// <summary>The right of this element margin (x+).</summary>
		public int MarginRight;
		/// <summary>The bottom of this element margin (y+).</summary>
		public int MarginBottom;
		/// <summary>The top of this element padding (y+).</summary>
		public int PaddingTop;
		/// <summary>The left of this element padding (x-).</summary>
		public int PaddingLeft;
		/// <summary>The right of this element padding (x+).</summary>
		public int PaddingRight;
		/// <summary>The bottom of this element padding (y-).</summary>
		public int PaddingBottom;
		/// <summary>True if the horizontal margin should be automatic (used for centering).</summary>
		public bool AutoMarginX;
		/// <summary>True if the vertical margin should be automatic.</summary>
		public bool AutoMarginY;
		/// <summary>The pixel Y location of this style's text baseline (distance from top & goes down).</summary>
		public int Baseline;
		/// <summary>The top position (bottom/top type).</summary>
		public int PositionTop;
		/// <summary>The left position (right/left type).</summary>
		public int PositionLeft;
		/// <summary>The right position (right type).</summary>
		public int PositionRight;
		/// <summary>The bottom position (bottom type).</summary>
		public int PositionBottom;
		/// <summary>True if the right position was specified.</summary>
		public bool RightPositioned;
		/// <summary>True if the bottom position was specified.</summary>
		public bool BottomPositioned;
		/// <summary>The next element (of this package, of the current line).</summary>
		public ComputedStyle NextPacked;
		/// <summary>The next block element (of this line).</summary>
		public ComputedStyle NextOnLine;
		/// <summary>The position type being used.</summary>
		public PositionType Position;
		/// <summary>The white space type being used. Normal wraps text, none extends any text to a single line and pre will preserve any additional spaces.</summary>
		public WhiteSpaceType WhiteSpace;
		/// <summary>The vertical alignment type being used.</summary>
		public VerticalAlignType VerticalAlign;
		/// <summary>True if this element should be clipped to its inner region.
		/// Set this to false to prevent clipping (usually when displaying a shadow which goes outside of the inner region).</summary>
		public bool Clip = true;
		/// <summary>The colour overlay to use.</summary>
		public Color ColorOverlay = Color.white;
		/// <summary>The display type being used.</summary>
		public DisplayType Display = DisplayType.Inline;
		/// <summary>The visibility type being used.</summary>
		public VisibilityType Visibility = VisibilityType.Visible;
		/// <summary>The horizontal alignment type being used.</summary>
		public HorizontalAlignType HorizontalAlign = HorizontalAlignType.Auto;
		/// <summary>The horizontal alignment type the children use.</summary>
		public HorizontalAlignType HorizontalAlignLast = HorizontalAlignType.Auto;
		/// <summary>Max (horizontal) width of the inner content area.</summary>
		public int MaximumWidth = int.MaxValue;
		/// <summary>Max pixel height of the inner content area.</summary>
		public int MaximumHeight = int.MaxValue;
		/// <summary>Minimum pixel width of the content.</summary>
		public int MinimumWidth = int.MinValue;
		/// <summary>Minimum pixel height of the content.</summary>
		public int MinimumHeight = int.MinValue;
		/// <summary>The border to draw.</summary>
		public BorderProperty Border;
		/// <summary>Area visibilibility along the horizontal axis.</summary>
		public OverflowType OverflowX = OverflowType.Visible;
		/// <summary>Area visibilibility along the vertical axis.</summary>
		public OverflowType OverflowY = OverflowType.Visible;
		/// <summary>The background image to draw.</summary>
		public BackgroundImage BGImage;
		/// <summary>The background colour to draw.</summary>
		public BackgroundColour BGColour;
		/// <summary>Additional contents to draw overtop of the renderable area.</summary>
		public TextRenderingProperty Text;
		/// <summary>The full pixel height including border.</summary>
		public int FullHeight;
		/// <summary>The full pixel width including border.</summary>
		public int FullWidth;
		/// <summary>The drawing direction that text and backgrounds use.</summary>
		public DirectionType DrawDirection = DirectionType.LTR;
		/// <summary>The ID selector ref.</summary>
		public string IDSelector;
		/// <summary>The tag selector ref.</summary>
		public string TagSelector;
		/// <summary>The class selector ref.</summary>
		public string ClassSelector;
		/// <summary>Extra class selectors.</summary>
		public string[] ExtraClassSelectors;
		/// <summary>The float to apply; either left or right. Elements placed after this will have their lines shifted to the opposing side.</summary>
		public FloatType Float;
		/// <summary>The shader data (text shadow, stroke etc) of this element.</summary>
		public ShaderData Shading;

		public ComputedStyle(Element element):base(element){}
		
		/// <summary>Changes a inline & current class style.
		/// Lights knows the correct one to change unless the element has its own style set.</summary>
		public void ChangeClassProperty(string cssProperty,Value newValue){
			// Get it:
			CssProperty p=CssProperties.Get(cssProperty);
			if(p == null){
				// Invalid CSS property!
				return;
			}
			
			ChangeClassProperty(p,newValue);
		}

		/// <summary>Changes a inline & current class style.
		/// Lights knows the correct one to change unless the element has its own style set.</summary>
		public void ChangeClassProperty(CssProperty property,Value newValue){
			// Is there an id change that is important anyway?
			Value value=GetIDStyle(property);
			
			if(value!=null){
				// A null newValue means the rule is being removed. While an ID value still holds
				// the property, nothing reaches the computed style.
				if(newValue==null || !newValue.Important || value.Important){
					// Set it in the ID selector but not this element:
					return;
				}
			}
			ChangeIDProperty(property,newValue);
		}

		/// <summary>Gets a inline & current class style.
		/// Lights knows the correct one to return unless the element has its own style set.</summary>
		public Value GetClassStyle(CssProperty property){
			// ClassSelector is tried first, then the extra classes from last to first, and the
			// first rule defining the property wins. Extras are never consulted when ClassSelector
			// is empty.
			if(!string.IsNullOrEmpty(ClassSelector)){
				SelectorStyle selectorStyle=Element.Document.getStyleBySelector(ClassSelector);
				Value v;
				if(selectorStyle!=null){
					v=selectorStyle[property];
					if(v!=null){
						return v;
					}
				}
				
				// Check extra selectors:
				if(ExtraClassSelectors!=null){
					for(int i=ExtraClassSelectors.Length-1;i>=0;i--){
						selectorStyle=Element.Document.getStyleBySelector(ExtraClassSelectors[i]);
						
						if(selectorStyle==null){
							continue;
						}
						
						v=selectorStyle[property];
						
						if(v!=null){
							return v;
						}
					}
				}
				
			}
			
			return null;
		}

		/// <summary>Gets a inline & class style.
		/// Lights knows the correct one to return unless the element has its own style set.</summary>
		public Value GetClassStyle(string property){
			if(!string.IsNullOrEmpty(ClassSelector)){
				SelectorStyle selectorStyle=Element.Document.getStyleBySelector(ClassSelector);
				Value v;
				if(selectorStyle!=null){
					v=selectorStyle[property];
					if(v!=null){
						return v;
					}
				}
				
				// Check extra selectors:
				if(ExtraClassSelectors!=null){
					for(int i=ExtraClassSelectors.Length-1;i>=0;i--){
						selectorStyle=Element.Document.getStyleBySelector(ExtraClassSelectors[i]);
						
						if(selectorStyle==null){
							continue;
						}
						
						v=selectorStyle[property];
						
						if(v!=null){
							return v;
						}
					}
				}
				
			}
			
			return null;
		}

		/// <summary>Changes a ID & child selector styles.
		/// Lights knows the correct one to change unless the element has its own style set.</summary>
		public void ChangeIDProperty(string cssProperty,Value newValue){
			// Get it:
			CssProperty p=CssProperties.Get(cssProperty);
			if(p == null){
				// Invalid CSS property!
				return;
			}
			
			ChangeIDProperty(p,newValue);
		}

		/// <summary>Changes an ID & current class style.
		/// Lights knows the correct one to change unless the element has its own style set.</summary>
		public void ChangeIDProperty(CssProperty property,Value newValue){
			// Is there an inline change that is important anyway?
			Value value=Element.style[property];
			
			if(value!=null){
				// The inline style attribute is the top of the chain. Only an !important new value
				// over a non-important inline value gets past it.
				if(newValue==null || !newValue.Important || value.Important){
					// Set it in the current class but not this element:
					return;
				}
			}
			
			// Changing it for good.
			ChangeProperty(property,newValue);
		}

		/// <summary>Gets an ID & current class style.
		/// Lights knows the correct one to return unless the element has its own style set.</summary>
		public Value GetIDStyle(CssProperty property){
			if(!string.IsNullOrEmpty(IDSelector)){
				SelectorStyle selectorStyle=Element.Document.getStyleBySelector(IDSelector);
				
				if(selectorStyle!=null){
					return selectorStyle[property];
				}
			}
			
			return null;
		}

		/// <summary>Gets an ID & current child selector style.
		/// Lights knows the correct one to return unless the element has its own style set.</summary>
		public Value GetIDStyle(string property){
			if(!string.IsNullOrEmpty(IDSelector)){
				SelectorStyle selectorStyle=Element.Document.getStyleBySelector(IDSelector);
				
				if(selectorStyle!=null){
					return selectorStyle[property];
				}
			}
			
			return null;
		}

		/// <summary>Changes a tag type style.
		/// Lights knows the correct one to change unless the element is has its own style set.</summary>
		public void ChangeTagProperty(CssProperty property,Value newValue){
			// Is there a class change that is important anyway?
			Value value=GetClassStyle(property);
			
			if(value!=null){
				if(newValue==null || !newValue.Important || value.Important){
					// Set it on the tag style but not this element:
					return;
				}
			}
			ChangeClassProperty(property,newValue);
		}

		/// <summary>Changes a tag type style.
		/// Lights knows the correct one to change unless the element is has its own style set.</summary>
		public void ChangeTagProperty(string cssProperty,Value newValue){
			// Get it:
			CssProperty p=CssProperties.Get(cssProperty);
			if(p == null){
				// Invalid CSS property!
				return;
			}

			ChangeTagProperty(p,newValue);
		}
		
		/// <summary>True if it contains the given point (x & y axis).</summary>
		public bool Contains(int x,int y){
			// Check it:
			return !(
				x<OffsetLeft ||
				y<OffsetTop ||
				y>(OffsetTop+FullHeight) ||
				x>(OffsetLeft+FullWidth)
			);
		}
		
		/// <summary>True if this element has a background and is not transparent.</summary>
		public bool HasBackground{
			get{
				return BGImage!=null || BGColour!=null;
			}
		}
		
		/// <summary>True if this element uses an offset of some kind (relative or absolute).</summary>
		public bool IsOffset(){
			// Only non-zero positions count, so a position set explicitly to 0 is treated as no
			// offset.
			return PositionLeft!=0 || PositionTop!=0 || PositionRight!=0 || PositionBottom!=0;
		}
		
		/// <summary>True if this element is transformed and overlaps with the given style.</summary>
		public bool TransformedOverlap(ComputedStyle style){
			if(BGImage==null || style.BGImage==null){
				return false;
			}
			
			return BGImage.Overlaps(style.BGImage);
		}
		
		/// <summary>The whole element is being turned off by 'visibility'.</summary>
		public void VisibilityNone(){
			// Returning early keeps WentOffScreen from running again for an element that is
			// already hidden.
			if(Visibility==VisibilityType.Hidden){
				return;
			}

			Visibility=VisibilityType.Hidden;
			// Render it as a background piece:
			Element.WentOffScreen();
		}

		/// <summary>The whole element is being turned off by 'display'.</summary>
		public void DisplayNone(){
			if(Display==DisplayType.None){
				return;
			}
			
			Display=DisplayType.None;
			// Render it as a background piece:
			Element.WentOffScreen();
		}
		
		/// <summary>True if the boxes of two elements overlap.</summary>
		public bool BoxOverlap(ComputedStyle style){
			// Check X overlap:
			int mx=style.OffsetLeft+style.PixelWidth;
			
			// Both spans use PixelWidth and PixelHeight (margins included) and are half-open, so
			// boxes that only touch do not overlap. For example, A at 0 with width 10 and B at 10
			// give false.
			if(OffsetLeft>=mx){
				// No overlap
				return false;
			}
			
			mx=OffsetLeft+PixelWidth;

			if(mx<=style.OffsetLeft){
				// No overlap
				return false;
			}
			
			// Y axis:
			mx=style.OffsetTop+style.PixelHeight;
			
			if(OffsetTop>=mx){
				// No overlap
				return false;
			}
			
			mx=OffsetTop+PixelHeight;

			if(mx<=style.OffsetTop){
				// No overlap
				return false;
			}

			return true;
		}

		/// <summary>Gets the midpoint X of this element in pixels.</summary>
		public float GetMidpointX(){
			return (float)OffsetLeft+((float)PixelWidth/2f);
		}
		
		/// <summary>Gets the midpoint Y of this element in pixels.</summary>
		public float GetMidpointY(){
			return (float)OffsetTop+((float)PixelHeight/2f);
		}
	
		// Invoked when the parent type & dimensions change.
		public void ParentChanged(){
			// Declare the parent:
			Element parent=Element.parentNode;
			
			if(parent==null){
				// No styles to change.
				return;
			}
			
			// Fix up those inherited values:
			ComputedStyle parentStyle=parent.style.Computed;
			
			// Allow the new parent to change the sizes first:
			SetParentDimension(parentStyle.InnerWidth,true,parentStyle);
			SetParentDimension(parentStyle.InnerHeight,false,parentStyle);
			
			// Dimensions are applied before inherited values are relayed, so percentages are baked
			// against the new parent's size first. Only properties this style declares as inherit
			// then follow the parent.
			foreach(KeyValuePair<CssProperty,Value> kvp in parentStyle.Properties){
				ChangeParentProperty(kvp.Key,kvp.Value);
			}
		}
		
		/// <summary>The end space size of this element.</summary>
		public int EndSpaceSize{
			get{
				if(Text==null){
					return 0;
				}
				
				return Text.EndSpaceSize;
			}
		}
		
		/// <summary>The percentage of x we can actually see.</summary>
		public float VisiblePercentageX(){
			// With ContentWidth 0 this is a float division by zero, giving Infinity, or NaN when
			// InnerWidth is also 0. For example, InnerWidth 50 over ContentWidth 200 gives 0.25.
			return ((float)InnerWidth/(float)ContentWidth);
		}
		
		/// <summary>The percentage of y we can actually see.</summary>
		public float VisiblePercentageY(){
			return ((float)InnerHeight/(float)ContentHeight);
		}
		
		/// <summary>Called on document mouse move. This element has been hovered.</summary>
		public bool Hover(){
			return SetModifier("hover");
		}
		
		/// <summary>Called on document mouse move. This element was not hovered.</summary>
		public void Unhover(){
			UnsetModifier("hover");
		}
		
		/// <summary>You can add modifiers such as :hover or :focus to elements.
		/// Lights detects these and when the event takes place, will load the associated style.
		/// Valid modifiers are: hover and focus where appropriate.</summary>
		public bool SetModifier(string modifier){
			// Every selector kind is tried without stopping at the first success. ID, tag and each
			// class all pick up their ":modifier" rule wherever the document has one.
			bool changed=false;
			
			if(SetModifier(SelectorType.ID,IDSelector,modifier)){
				changed=true;
			}

			if(SetModifier(SelectorType.Tag,TagSelector,modifier)){
				changed=true;
			}
			
			if(SetModifier(SelectorType.Class,ClassSelector,modifier)){
				changed=true;
			}
			
			if(ExtraClassSelectors!=null){
				// Extra selectors are in order from left to right.
				// We want to change class rules from last to first:
				
				for(int i=ExtraClassSelectors.Length-1;i>=0;i--){
					if(SetModifier(SelectorType.Class,ExtraClassSelectors[i],modifier,i)){
						changed=true;
					}
				}
				
			}

			return changed;
		}
		
		/// <summary>Sets a modifier on the selector. If that doesn't work, it'll try and add that selector and then set the modifier.</summary>
		private bool SetModifier(SelectorType type, string selector, string modifier){
			// For example ".btn" becomes ".btn:hover". A selector already ending in the modifier
			// counts as success. If the document has no rule for the suffixed selector, AddStyle
			// fails and the stored selector stays as it was.
			if(selector==null){
				return false;
			}
			
			// Ok!
			if(selector.EndsWith(":"+modifier)){
				return true;
			}
			
			// Add the running :modifier.
			selector = selector + ":" + modifier;
			
			// Set the selector:
			if(AddStyle(selector,type)){
				switch(type){
					case SelectorType.ID:
						// Set it:
						IDSelector=selector;
					break;
					case SelectorType.Class:
						// Set it:
						ClassSelector=selector;
					break;
					case SelectorType.Tag:
						// Set it:
						TagSelector=selector;
					break;
				}
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>Sets a modifier on at the stored selector within the array.
		/// If that doesn't work, it'll try and add that selector and then set the modifier.</summary>
		private bool SetModifier(SelectorType type, string selector, string modifier, int innerIndex){
			if(selector==null){
				return false;
			}
			
			// Ok!
			string testSelector=ExtraClassSelectors[innerIndex];
			if(testSelector.EndsWith(":"+modifier)){
				return true;
			}
			
			// Add the running :modifier.
			selector = selector + ":" + modifier;
			
			// Set the selector:
			if(AddStyle(selector,type)){
				ExtraClassSelectors[innerIndex]=selector;
				return true;
			}
			
			return false;
		}
		
		/// <summary>Unsets a modifier. Specify : & then the modifier, e.g. ":hover".</summary>
		public void UnsetModifier(string modifier){
			modifier = ":" + modifier;
			UnsetModifier(SelectorType.ID,IDSelector,modifier);
			UnsetModifier(SelectorType.Tag,TagSelector,modifier);
			
			// With extra classes present, removing one class rule can uncover values from the
			// others. All class rules are therefore removed and re-applied rather than only the
			// modified one.
			if(ExtraClassSelectors!=null){
				// Class effects also have to reapply all class rulesets.
				if(ClassSelector!=null && ClassSelector.Contains(modifier)){
					UnsetClassModifier(modifier);
				}else if(ExtraClassSelectors!=null){
					// Just the extras:
					for(int i=ExtraClassSelectors.Length-1;i>=0;i--){
						if(ExtraClassSelectors[i].Contains(modifier)){
							UnsetClassModifier(modifier);
							break;
						}
					}
				}
			}else{
				UnsetModifier(SelectorType.Class,ClassSelector,modifier);
			}
		}
		
		private void UnsetClassModifier(string modifier){
			// Every class rule is removed, and its selector stripped of the modifier, before any
			// rule is re-added, so no rule from the modified state lingers.
			if(ClassSelector!=null){
				RemoveStyle(ClassSelector,SelectorType.Class);
				
				if(ClassSelector.Contains(modifier)){
					// Cuts at the last colon, so ".btn:hover" becomes ".btn".
					ClassSelector=ClassSelector.Substring(0,ClassSelector.LastIndexOf(":"));
				}
			}
			
			// First remove-
			for(int i=0;i<ExtraClassSelectors.Length;i++){
				string sel=ExtraClassSelectors[i];
				RemoveStyle(sel,SelectorType.Class);
				
				if(sel.Contains(modifier)){
					ExtraClassSelectors[i]=sel.Substring(0,sel.LastIndexOf(":"));
				}
			}
			
			// Regularly-ordered re-add. First to last.
			// Last overrides what came prior.
			for(int i=0;i<ExtraClassSelectors.Length;i++){
				// Re-add:
				AddStyle(ExtraClassSelectors[i],SelectorType.Class);
			}
			
			if(ClassSelector!=null){
				// Add the real class last of all:
				AddStyle(ClassSelector,SelectorType.Class);
			}
		}
		
		private void UnsetModifier(SelectorType type,string selector,string modifier){
			// The match uses Contains, not EndsWith, so the modifier need not be the final suffix.
			if(selector==null || !selector.Contains(modifier)){
				// Didn't set it.
				return;
			}
			
			// Yep it set it!
			// Unset it by re-setting it:
			selector=selector.Substring(0,selector.LastIndexOf(":"));
			
			// Set it:
			SetSelector(type,selector);
		}
		
		/// <summary>True if this element has the given modifier.</summary>
		public bool HasModifier(string modifier){
			
			// Does the element itself have a modifier set?
			// First: <a href="sausage" :hover {}>
			// doesn't work as you'd expect. The tag must be styled:
			// a:hover {}
			modifier = ":" + modifier;
			
			// Matching is by substring, so any selector that contains ":hover" counts.
			if(TagSelector!=null && TagSelector.Contains(modifier)){
				return true;
				
			}if(ClassSelector!=null && ClassSelector.Contains(modifier)){
				return true;
				
			}if(ExtraClassSelectors!=null){
				for(int i=ExtraClassSelectors.Length-1;i>=0;i--){
					if(ExtraClassSelectors[i].Contains(modifier)){
						return true;
					}
				}
			}
			
			if(IDSelector!=null && IDSelector.Contains(modifier)){
				return true;
			}
			
			return false;
		}
		
		/// <summary>Refreshes a selector - e.g. after you've just adjusted a local style.</summary>
		public void RefreshSelector(SelectorType type){
			// Get the running selector:
			string selector=null;
			
			if(type==SelectorType.Tag){
				selector=TagSelector;
			}else if(type==SelectorType.Class){
				selector=ClassSelector;
			}else if(type==SelectorType.ID){
				selector=IDSelector;
			}
			
			// Is it anything?
			if(selector==null){
				return;
			}
			
			// Extras are applied first and the main selector last, so the main selector overrides
			// them.
			if(type==SelectorType.Class && ExtraClassSelectors!=null){
				// Extra selectors are in order from left to right.
				for(int i=0;i<ExtraClassSelectors.Length;i++){
					AddStyle(ExtraClassSelectors[i],type);
				}
			}
			
			AddStyle(selector,type);
		}

		/// <summary>Removes a style from the given selector.</summary>
		public bool RemoveStyle(string selector,SelectorType type){
			// You can also apply anything like this anyway.
			// <html style='fill-opacity:0.05;text-shadow:-10px -10px 0px #000022'> on a new line will go directly into the style chain for the DOM.
			// This method applies the rulesets from a global selector.
			
			// E.g. .thisclass:hover{colour:red}
			SelectorStyle block=Element.Document.getStyleBySelector(selector);
			
			if(block==null){
				// Invalid!
				return false;
			}
			
			// Passing null down the chain clears the property only at levels where no
			// higher-precedence value holds it. At the computed level ChangeProperty then clears
			// it and re-applies it.
			switch(type){
				
				case SelectorType.ID:
					// Directly adjust id chain.
					foreach(KeyValuePair<CssProperty,Value> kvp in block.Properties){
						ChangeIDProperty(kvp.Key,null);
					}
				break;
				case SelectorType.Tag:
					// Directly adjust tag chain.
					foreach(KeyValuePair<CssProperty,Value> kvp in block.Properties){
						ChangeTagProperty(kvp.Key,null);
					}
				break;
				default:
					// Directly adjust class chain.
					foreach(KeyValuePair<CssProperty,Value> kvp in block.Properties){
						ChangeClassProperty(kvp.Key,null);
					}
				break;
			}

			return true;
		}

		/// <summary>Directly adds a ruleset from a global selector.</summary>
		public bool AddStyle(string selector,SelectorType type){
			// You can also apply anything like this anyway.
			// <html style='fill-opacity:0.05;text-shadow:-10px -10px 0px #000022'> on a new line will go directly into the style chain for the DOM.
			// This method applies the rulesets from a global selector.
			
			// E.g. .thisclass:hover{colour:red}
			SelectorStyle block=Element.Document.getStyleBySelector(selector);
			
			if(block==null){
				// Invalid!
				return false;
			}
			
			// Each rule property enters the chain at the level of its selector type. An ID rule
			// therefore still yields to an inline value unless it is !important and the inline one
			// is not.
			switch(type){
				
				case SelectorType.ID:
					// Directly adjust id chain.
					foreach(KeyValuePair<CssProperty,Value> kvp in block.Properties){
						ChangeIDProperty(kvp.Key,kvp.Value);
					}
				break;
				case SelectorType.Tag:
					// Directly adjust tag chain.
					foreach(KeyValuePair<CssProperty,Value> kvp in block.Properties){
						ChangeTagProperty(kvp.Key,kvp.Value);
					}
				break;
				default:
					// Directly adjust class chain.
					foreach(KeyValuePair<CssProperty,Value> kvp in block.Properties){
						ChangeClassProperty(kvp.Key,kvp.Value);
					}
				break;
			}

			return true;
		}
		
		/// <summary>Sets the ID selector by its name. E.g. "box" doesn't include the #.
		/// Note that if you've not added the selector to the document, it will probably display blank.</summary>
		public void SetSelector(SelectorType type,string value){
			
			// An empty string is treated as no selector, so it compares equal to an unset selector
			// and no rule is looked up for it.
			if(value==string.Empty){
				// Explicit null:
				value=null;
			}
			
			// Is it equivalent already?
			bool extras=false;
			bool hasExtra=false;
			string old=null;
			
			if(type==SelectorType.ID){
				// Setting the same selector again returns before any rules are removed or
				// re-applied.
				if(value==IDSelector){
					return;
				}
				
				old=IDSelector;
				IDSelector=value;
			}else if(type==SelectorType.Tag){
				
				if(value==TagSelector){
					return;
				}
				
				old=TagSelector;
				TagSelector=value;
				
			}else{
				
				if(value==ClassSelector){
					return;
				}
				
				old=ClassSelector;
				ClassSelector=value;

				extras=value!=null && value.Contains(" ");
				// hasExtra is only set for class changes, so the old extras are removed only then,
				// and before the old class itself.
				hasExtra=ExtraClassSelectors!=null;
			}
			
			if(old!=null){
				if(hasExtra){
					// Remove all:
					for(int i=0;i<ExtraClassSelectors.Length;i++){
						RemoveStyle(ExtraClassSelectors[i],type);
					}
					// Clear:
					ExtraClassSelectors=null;
				}
				
				RemoveStyle(old,type);
			}
			
			// For example ".gui big red" gives ExtraClassSelectors { ".gui", ".big" } and
			// ClassSelector ".red". The first token gets no dot added, so it must already carry
			// one.
			if(extras){
				// E.g. class="gui particularClass"
				// Each class selector must be set, with the last one being the actual class set.
				
				// So, first split it up:
				string[] classes=value.Split(' ');
				
				ClassSelector="."+classes[classes.Length-1];
				
				ExtraClassSelectors=new string[classes.Length-1];
				
				// Now add them, front to back.
				for(int i=0;i<ExtraClassSelectors.Length;i++){
					string className=classes[i];
					if(className==string.Empty){
						continue;
					}
					
					if(i!=0){
						className="."+className;
					}
					
					ExtraClassSelectors[i]=className;
					
					AddStyle(className,type);
				}
				
				// Now add the last:
				AddStyle(ClassSelector,type);
			}else{
				// set it, one selector.
				AddStyle(value,type);
			}
		}

		/// <summary>Applies parent property changes.</summary>
		public void ChangeParentProperty(CssProperty property,Value newValue){
			
			// If the element the current style is being applied to has handlerType isolated, and this style has width/height units (things like 100% are very common), we ignore it:
			if(Element.Handler.IsIsolated && property.IsWidthOrHeight){
				return;
			}
			
			// Only a property this style holds as inherit follows the parent. Any other value, or
			// no value, is left as it is.
			Value current=this[property];
			
			if(current==null){
				return;
			}
			
			// Inherit means the parents' style:
			if(current.Type==Css.ValueType.Inherit){
				current.InheritFrom(newValue);
				
				// Apply the inherited change:
				ChangeProperty(property,current);
			}
		}
		
		/// <summary>Gets the component/local style for the given property.</summary>
		public Value GetLocalStyle(string property){
			CssProperty inner=CssProperties.Get(property);
			
			if(inner==null){
				return null;
			}
			
			return Element.style[inner];
		}
		
		/// <summary>Gets the component/local style for the given property.</summary>
		public Value GetLocalStyle(CssProperty property){
			return Element.style[property];
		}

		/// <summary>Applies a property change.</summary>
		public void ChangeProperty(CssProperty property,Value newValue){
			// Take a copy if needed and make that value absolute:
			
			Value current=this[property];
			
			if(newValue==null && current==null){
				return;
			}
			
			// Equal values return before Apply and before the relay to children. A newValue that
			// is the same reference as current is still re-applied and relayed.
			if(current!=newValue){
				
				// Non-absolute values are copied before being baked to pixels, so the Value held
				// by the selector or inline style keeps its original units.
				if(newValue!=null && !newValue.IsAbsolute()){
				
					// Take a copy:
					newValue=newValue.Copy();
					
					// Now bake it into pixels:
					// Two step. Check if it's width or height:
					
					newValue.MakeAbsolute(property,Element);
					
				}
				
				// Check if it's equal:
				if(newValue!=null && current!=null && newValue.Equals(current)){
					// Identical. Don't do anything
					return;
				}
				
				// Set it:
				this[property]=newValue;
			}
			
			// Apply it.
			property.Apply(this,newValue);
			
			// Relay to any children:
			List<Element> children=Element.childNodes;
			
			if(children!=null){
				
				for(int i=0;i<children.Count;i++){
					// Apply it:
					children[i].Style.Computed.ChangeParentProperty(property,newValue);
				}
				
			}
			
		}
		
		/// <summary>Makes this style non-inline.</summary>
		public void EnforceNoInline(){
			// Only elements that draw a border or background are promoted. Only Inline becomes
			// InlineBlock, and other display types are kept.
			if(Border==null && BGColour==null && BGImage==null){
				return;
			}
			
			if(Display==DisplayType.Inline){
				Display=DisplayType.InlineBlock;
			}
		}

		/// <summary>Sets up the transform ready for a new transformation type.</summary>
		public bool SetupTransform(Value newValue){
			// Construct a new transformation if it doesn't already exist:
			if(Transform==null){
				// A null value with no existing Transformation creates nothing and returns false.
				if(newValue==null){
					return false;
				}
				
				Transform=new Transformation();
			}
			
			return true;
		}
		
		private bool NeedsScrollbar(OverflowType type){
			return type==OverflowType.Auto || type==OverflowType.Scroll;
		}
		
		private InputTag MakeScrollbar(bool horizontal){
			// First create it:
			string type=horizontal ? "h" : "v";
			
			// Builds an "<input type='hscroll'>" or 'vscroll' child of this element. The cast
			// expects that tag's handler to be an InputTag.
			Element first=new Element("<input type='"+type+"scroll'>",Element);
			return (InputTag)first.Handler;
		}
		
		/// <summary>Resets the scrollbars.</summary>
		public void ResetScrollbars(){
			// First, check if we need to clear or add any scrollbars.
			bool hscroll=Element.HScrollbar;
			bool vscroll=Element.VScrollbar;
			
			// Do we need them?
			bool needsH=NeedsScrollbar(OverflowX);
			bool needsV=NeedsScrollbar(OverflowY);
			
			// A layout is requested only when a scrollbar was added or removed.
			if(hscroll==needsH && vscroll==needsV){
				// No changes! Do nothing.
				return;
			}
			
			// Anything's changed.
			if(hscroll!=needsH){
				// Change H:
				if(needsH){
					Element.HorizontalScrollbar=MakeScrollbar(true);
					Element.HScrollbar=true;
				}else{
					// The removed scrollbar is taken off screen before the reference to it is
					// dropped.
					Element.HorizontalScrollbar.Element.WentOffScreen();
					Element.HScrollbar=false;
					Element.HorizontalScrollbar=null;
				}
			}
			
			if(vscroll!=needsV){
				// Change V:
				if(needsV){
					Element.VerticalScrollbar=MakeScrollbar(false);
					Element.VScrollbar=true;
				}else{
					Element.VerticalScrollbar.Element.WentOffScreen();
					Element.VScrollbar=false;
					Element.VerticalScrollbar=null;
				}
			}
			
			// Request a layout:
			RequestLayout();
		}
		
		/// <summary>Sets the pixel width of inner and padded widths.</summary>
		public void SetPixelWidth(bool tellHandler){
			
			// A block with no fixed width fills its parent's inner width less its own padding and
			// border. For example, parent 300 with padding 10+10 and border 2+2 gives 276. With no
			// parent it starts from 0.
			if(Display == DisplayType.Block && !FixedWidth){
				// Amend inner width:
				Element parent=Element.parentNode;
				
				if(parent==null){
					InnerWidth=0;
				}else{
					InnerWidth=parent.Style.Computed.InnerWidth;
				}
				
				InnerWidth+=-PaddingLeft-PaddingRight;
				
				if(Border!=null){
					InnerWidth-=Border.WidthLeft+Border.WidthRight;
				}
			}
			
			// Amend online with min & max width:
			if(InnerWidth>MaximumWidth){
				InnerWidth=MaximumWidth;
			}
			
			// Max is applied before min, so MinimumWidth wins when the two conflict. The
			// int.MaxValue and int.MinValue defaults leave the width unclamped.
			if(InnerWidth<MinimumWidth){
				InnerWidth=MinimumWidth;
			}
			
			// This reads StyleOffsetLeft (left padding plus left border), so SetSize must set it
			// first. With inner 276, padding 10/10, border 2/2 and margins 5/5, PaddedWidth is
			// 296, PixelWidth is 310 (margins included) and FullWidth is 300.
			PaddedWidth=InnerWidth+PaddingRight;
			PixelWidth=PaddedWidth+StyleOffsetLeft+MarginRight+MarginLeft;
			PaddedWidth+=PaddingLeft;
			
			if(Border!=null){
				PixelWidth+=Border.WidthRight;
			}
			
			FullWidth=PaddedWidth;
			
			if(Border!=null){
				FullWidth+=Border.WidthLeft+Border.WidthRight;
			}
			
			if(tellHandler){
				Element.Handler.WidthChanged();
			}
		}
		
		/// <summary>Sets the pixel height of inner and padded heights.</summary>
		public void SetPixelHeight(bool tellHandler){
			// Amend height with min & max height:
			if(InnerHeight>MaximumHeight){
				InnerHeight=MaximumHeight;
			}
			
			if(InnerHeight<MinimumHeight){
				InnerHeight=MinimumHeight;
			}

			// Same scheme as the width, but there is no block auto-height here, only the min/max
			// clamp.
			PaddedHeight=InnerHeight+PaddingBottom;
			PixelHeight=PaddedHeight+StyleOffsetTop+MarginBottom+MarginTop;
			PaddedHeight+=PaddingTop;
			
			if(Border!=null){
				PixelHeight+=Border.WidthBottom;
			}
			
			FullHeight=PaddedHeight;
			
			if(Border!=null){
				FullHeight+=Border.WidthTop+Border.WidthBottom;
			}
			
			if(tellHandler){
				Element.Handler.HeightChanged();
			}
		}
		
		/// <summary>Sets up the CSS size of this element.</summary>
		public void SetSize(){
			// All types use this:
			if(Border!=null){
				// Work out top & left:
				BorderTop=Border.WidthTop;
				BorderLeft=Border.WidthLeft;
			}else{
				BorderTop=BorderLeft=0;
			}
			
			// The width etc values already account for padding.
			StyleOffsetTop=PaddingTop+BorderTop;
			StyleOffsetLeft=PaddingLeft+BorderLeft;
			
			// Sizes are computed before scroll is subtracted, so scrolling shifts the inner area
			// without changing PixelWidth or PixelHeight.
			SetPixelWidth(true);
			SetPixelHeight(true);
			
			StyleOffsetTop -= ScrollTop;
			StyleOffsetLeft -= ScrollLeft;
		}
		
		/// <summary>Requests a style paint.</summary>
		public void RequestTransform(){
			Element.Document.Renderer.RequestPaint(Element.Style);
		}
		
		/// <summary>Requests a full layout.</summary>
		public void RequestLayout(){
			Element.Document.Renderer.RequestLayout();
		}
		
		/// <summary>Changes any % properties.</summary>
		public void SetParentDimension(int dimension,bool isWidth,ComputedStyle parent){
			
			// Percentages resolve against the parent dimension less this element's own padding.
			// For example, 50% of a 200 parent with 10+10 padding bakes to 90.
			if(isWidth){
				dimension-=PaddingLeft+PaddingRight;
			}else{
				dimension-=PaddingTop+PaddingBottom;
			}
			
			// Scan properties:
			foreach(KeyValuePair<CssProperty,Value> kvp in Properties){
				
				Value val=kvp.Value;
				
				if(val==null){
					// Probably the value was 'auto'.
					continue;
				}
				
				if(val.Type==Css.ValueType.Inherit || val.IsAbsolute()){
					// Not a units or %
					continue;
				}

				CssProperty prop=kvp.Key;

				if(val.Type==Css.ValueType.Percentage){
					// Got one! Is it the correct kind of % for this dimension?
					// Check X/Y types first:
					if(prop.IsXProperty){
						// x property - skip being this if this isn't width
						if(!isWidth){
							continue;
						}
					}else if(isWidth){
						continue;
					}
					
					// Right dimension - let it bake itself into px now:
					val.BakePX(dimension);
					
					// Notify that the property has changed:
					ChangeProperty(prop,val);
				}else if(val.InnerValues!=null){
					// Composite value. May have a % value in it.
					int s=val.InnerValues.Length;
					
					// If it ends with %, it'll be W or H.
					// If it's a 4 size array, it'll be x first;
					
					int i;
					
					// For a four-part value (top, right, bottom, left), width uses indices 1 and 3
					// and height uses 0 and 2. Other lengths alternate x, y, so width takes 0, 2,
					// … and height takes 1, 3, ….
					if(s==4){
						i=isWidth?1:0;
					}else{
						i=isWidth?0:1;
					}
					
					for(;i<s;i+=2){
						Value v=val.InnerValues[i];
						
						if(v.Type==Css.ValueType.Percentage){
							// Bake it:
							v.BakePX(dimension);
						}
					}
					
					// Change the property:
					ChangeProperty(prop,val);
				}
			}
			
			// Automatic width/height for this element:
			if(isWidth){
				
				// A non-fixed block recomputes its own width and sizes its children from itself.
				// Other display types size their children from the parent style.
				if(!FixedWidth){
					// Set its width as per usual mathods:
					if(Display == DisplayType.Block){
						SetPixelWidth(true);
						Element.SetWidthForKids(this);
					}else{
						// All other types are done as if their parent made the changes.
						Element.SetWidthForKids(parent);
					}
				}
				
			}else if(!FixedHeight){
				// Resize heights for any children:
				Element.SetHeightForKids(parent);
			}
		}
		
		/// <summary>Render all properties of this style on screen!</summary>
		public void Repaint(){
			// Hidden or undisplayed elements are taken off screen on every repaint instead of
			// being painted.
			if(Display==DisplayType.None || Visibility==VisibilityType.Hidden){
				// Render it as a background piece:
				WentOffScreen();
				return;
			}
			
			// Render everything visible here:
			if(BGColour!=null){
				BGColour.Paint();
			}
			
			if(Border!=null){
				Border.Paint();
			}
			
			if(BGImage!=null){
				BGImage.Paint();
			}

			if(Text!=null){
				Text.Paint();
			}
			
			if(Transform!=null && Transform.Changed){
				// Applies to this element and all elements below it.
				ApplyTransform();
			}
			
		}
		
		/// <summary>Applies the transform properties to the finished vectors (or similar).</summary>
		protected void ApplyTransform(){
			
			if(Transform!=null){
				Transform.RecalculateMatrix(this);
			}
			
			// Render everything visible here:
			if(BGColour!=null){
				BGColour.ApplyTransform();
			}
			
			if(Border!=null){
				Border.ApplyBorderTransform();
			}
			
			if(BGImage!=null){
				BGImage.ApplyTransform();
			}

			if(Text!=null){
				Text.ApplyTransform();
			}
			
			List<Element> children=Element.childNodes;
			
			if(children!=null){
				for(int i=0;i<children.Count;i++){
					children[i].Style.Computed.ApplyTransform();
				}
			}
			
		}
		
		/// <summary>Stops rendering this style (e.g. width 0).</summary>
		public void WentOffScreen(){
			// Render everything visible here:
			if(Border!=null){
				Border.WentOffScreen();
			}
			
			if(BGColour!=null){
				BGColour.WentOffScreen();
			}
			
			if(BGImage!=null){
				BGImage.WentOffScreen();
			}

			if(Text!=null){
				Text.WentOffScreen();
			}
		}
		
		/// <summary>Renders properties into the given vectors stream.</summary>
		public void Render(){
			if(Display==DisplayType.None || Visibility==VisibilityType.Hidden){
				// Render it as a background piece:
				WentOffScreen();
				return;
			}
			
			// Let the handler know a layout is happening:
			Element.Handler.OnLayout();
			
			// The transformation currently in use:
			Transformation last=Element.Document.Renderer.Transformations.Last;
			
			// Render everything visible here:
			if(Border!=null){
				Border.Render();
				
				if(Border.Corners==null){
					// Apply inline, non image borders transform now:
					Border.Transform(last);
				}
			}
			
			if(BGColour!=null){
				BGColour.Render();
				
				// Transform now:
				BGColour.Transform(last);
			}
			
			if(BGImage!=null){
				BGImage.Render();
				
				// Transform now:
				BGImage.Transform(last);
			}

			if(Text!=null){
				Text.Render();
				
				// Transform now:
				Text.Transform(last);
			}
			
			// Apply image borders transform now: (must be after any line splitting has taken place)
			if(Border!=null && Border.Corners!=null){
				Border.RenderCorners();
				
				// Transform now:
				Border.BorderTransform(last);
			}
			
		}

		/// <summary>Makes sure this element has a shader data object attached to it that can be edited.</summary>
		public ShaderData RequireShading(){
			// The ShaderData is created on first need and bound to this element, and later calls
			// return the same instance.
			if(Shading==null){
				Shading=new ShaderData();
				Shading.Element=Element;
			}
			
			return Shading;
		}
		
		/// <summary>The text shadow to use.</summary>
		public ShadowData TextShadow{
			get{
				if(Shading==null){
					return null;
				}
				
				return Shading.TextShadow;
			}
			set{
				if(Shading==null){
					// Clearing a shadow on a style without ShaderData creates nothing. Clearing an
					// existing one resets its flag and calls Optimise.
					if(value==null){
						// Do nothing.
						return;
					}
					
					RequireShading().TextShadow=value;
					Shading.SetFlag(4,true);
				}else{
					Shading.TextShadow=value;
					Shading.SetFlag(4,(value!=null));
					
					if(value==null){
						Shading.Optimise();
					}
				}
			}
		}
		
		/// <summary>The text stroke to use.</summary>
		public StrokeData TextStroke{
			get{
				if(Shading==null){
					return null;
				}
				
				return Shading.TextStroke;
			}
			set{
				if(Shading==null){
					if(value==null){
						// Do nothing.
						return;
					}
					
					RequireShading().TextStroke=value;
					Shading.SetFlag(2,true);
				}else{
					Shading.TextStroke=value;
					Shading.SetFlag(2,(value!=null));
					
					if(value==null){
						Shading.Optimise();
					}
				}
			}
		}

	}
}
