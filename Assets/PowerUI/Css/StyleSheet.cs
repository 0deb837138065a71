using System;
using System.Collections.Generic;

using UnityEngine;

using Wrench;
using PowerUI;

namespace PowerUI.Css{
	
	public class StyleSheet{
		
		public Document Document;
		public Dictionary<string,SelectorStyle> Selectors=new Dictionary<string,SelectorStyle>();
		public Dictionary<string,List<SelectorStyle>> ModifiedSelectors;
		
		public StyleSheet(Document document){
			Document=document;
		}
		
		public StyleSheet(Document document,string text):this(document){
			ParseCss(text);
		}
		
		/// <summary>Gets a style by a selector.</summary>
		public SelectorStyle GetStyleBySelector(string selector){
			SelectorStyle style;
			Selectors.TryGetValue(selector,out style);
			return style;
		}
		
		/// <summary>Adds a style, like div:hover. Selector contains the initial parts before the modifier.
		/// Eg for div:hover the selector is div. Style is the full one though.</summary>
		public void AddModified(string selector,SelectorStyle style){
			if(ModifiedSelectors==null){
				ModifiedSelectors=new Dictionary<string,List<SelectorStyle>>();
			}
			
			//Get the set for the selector anyway:
			List<SelectorStyle> modifiers=GetModifiers(selector);
			
			if(modifiers==null){
				//None yet; start a new set:
				modifiers=new List<SelectorStyle>();
				// - Register:
				ModifiedSelectors[selector]=modifiers;
			}
			
			//Got a set; apply the style:
			modifiers.Add(style);
			
		}
		
		/// <summary>Gets the styles (if any) that apply to child elements.</summary>
		public List<SelectorStyle> GetModifiers(string selector){
			if(ModifiedSelectors==null){
				return null;
			}
			
			List<SelectorStyle> modifiers=null;
			ModifiedSelectors.TryGetValue(selector,out modifiers);
			return modifiers;
		}
		
		private bool TryReadBlockComment(MLLexer lexer,char currentCharacter){
			
			if(currentCharacter=='/' && lexer.Peek(1)=='*'){
				// Skip over the '/*':
				lexer.Read();
				lexer.Read();
				
				currentCharacter=lexer.Peek();
				
				// An unclosed comment consumes the rest of the input and still counts as read.
				while(currentCharacter!=StringReader.NULL){
					if(currentCharacter=='*' && lexer.Peek(1)=='/'){
						// Skip over the '*/':
						lexer.Read();
						lexer.Read();
						// Done.
						break;
					}
					
					lexer.Read();
					currentCharacter=lexer.Peek();
				}
				
				return true;
			}
			
			return false;
		}
		
		
		public SelectorStyle StartSelector(string selector,string modifier){
			string combined=selector;
			bool mod=false;
			
			if(!string.IsNullOrEmpty(modifier)){
				modifier=modifier.ToLower();
				// The key is the selector plus the lowercased modifier, e.g. "div" and "Hover"
				// give "div:hover". The selector's case is kept.
				combined=combined+":"+modifier;
				mod=true;
			}
			
			SelectorStyle style=null;
			
			// @font-face never goes into Selectors, so each such block gets its own fresh style
			// rather than merging with an earlier one.
			if(combined=="@font-face"){
				// All fonts are global.
				style=new SelectorStyle(this,selector,modifier);
				return style;
			}
			
			// A selector seen again in a later block reuses the stored style, so its declarations
			// add to or override the earlier ones.
			if(!Selectors.TryGetValue(combined,out style)){
				Selectors[combined]=style=new SelectorStyle(this,selector,modifier);
				
				if(mod){
					AddModified(selector,style);
				}
				
				// The default sheet's style for the same key is copied in before the "*" defaults
				// below.
				if(Document.DefaultStyleSheet!=null && Document.DefaultStyleSheet!=this){
					// Outside of the default stylesheet - copy in the default style first
					SelectorStyle defaultStyle=Document.DefaultStyleSheet.GetStyleBySelector(combined);
					
					if(defaultStyle!=null){
						// Copy into the new style
						defaultStyle.CopyTo(style,false);
					}
				}
				
				// "*" defaults go only to plain tag selectors without a modifier, and never to
				// html or "*" itself.
				if(!mod && Document.DefaultStyleSheet!=null && selector!="html" && selector!="*" && style.SelectorType==SelectorType.Tag){
					// Apply defaults too for any tag:
					SelectorStyle defaultStyle=Document.DefaultStyleSheet.GetStyleBySelector("*");
					
					if(defaultStyle!=null){
						// Copy into the new style
						defaultStyle.CopyTo(style,false);
					}
				}
				
			}
			
			return style;
		}
		
		/// <summary>Parses CSS with no preceeding element.</summary>
		/// <note>This is designed to parse a full stylesheet, but works for any CSS really.</note>
		public void ParseCss(string css){
			
			MLLexer lexer=new MLLexer(css);
			
			char c=lexer.Peek();
			
			// Parsing stops at '<', so CSS written inline ends at the next tag.
			while(c!='<' && c!=StringReader.NULL){
				
				// Comments are skipped only at the start of a rule or a declaration name. Inside
				// selector text or a value they are read as ordinary characters.
				if(TryReadBlockComment(lexer,c)){
					// Grab the next character:
					c=lexer.Peek();
					continue;
				}
				
				string selector=string.Empty;
				string modifier=string.Empty;
				bool hasModifier=false;
				List<Selector> modifiedSelectors=null;
				
				while(c!='{' && c!='<' && c!=StringReader.NULL){
					
					// Skip character:
					lexer.Read();
					
					if(c==' '){
						// Ignore whitespace.
						
					}else if(c==','){
						
						// Comma - a way to apply multiple separate selectors to the same block.
						// Save the selector:
						if(selector!=string.Empty){
							
							if(modifiedSelectors==null){
								modifiedSelectors=new List<Selector>(1);
							}
							
							// Only the last selector before '{' goes to StartSelector. Earlier
							// comma-separated ones are kept here and get the same declarations.
							// Empty entries such as ",," are skipped.
							modifiedSelectors.Add(new Selector(this,selector,modifier));
							// Reset:
							selector=string.Empty;
							modifier=string.Empty;
							hasModifier=false;
						}
						
					}else if(c==':'){
						// A second ':' folds the pending modifier into the selector, so "a:b:c"
						// ends up with selector "a:b" and modifier "c".
						if(hasModifier){
							// Apply it:
							selector=selector+":"+modifier.ToLower();
							modifier=string.Empty;
						}
						
						hasModifier=true;
					}else if(hasModifier){
						// Adding a :modifier
						modifier=modifier+c;
					}else{
						// Add to selector:
						selector=selector+c;
					}
					
					c=lexer.Peek();
				}
				
				
				// CSS should appear at {:
				if(c=='{'){
					// Skip '{':
					lexer.Read();
				}else{
					// It's actually a tag - drop out fully.
					break;
				}
				
				// Start a selector:
				SelectorStyle style=StartSelector(selector,modifier);
				
				// Selector all set.
				
				
				// Start reading the attributes.
				string attributeName=string.Empty;
				string attributeValue=string.Empty;
				
				// Set true when reading an attribute name, set false when reading a value.
				bool isAttribute=true;
				
				c=lexer.Peek();
				
				// A value ends at ';', or at '}' when the last declaration has no ';':
				while((c!='}' || !isAttribute) && c!='<' && c!=StringReader.NULL){
					
					if(isAttribute){
						
						if(TryReadBlockComment(lexer,c)){
							// Grab the next character:
							c=lexer.Peek();
							continue;
						}else if(c==':'){
							// We've stopped reading the attribute and should now be reading the value:
							lexer.Literal=true;
							isAttribute=false;
						}else{
							// Add to attribute name:
							attributeName+=c;
						}
						
					}else{
						
						// Stop reading it:
						if(c==';' || c=='}'){
							
							// Drop out of attribute value mode:
							isAttribute=true;
							lexer.Literal=false;
							
							// Add it to the current style:
							style.SetDirect(attributeName,attributeValue);
							// Apply the style to all linked selectors too:
							if(modifiedSelectors!=null){
								for(int i=modifiedSelectors.Count-1;i>=0;i--){
									modifiedSelectors[i].Style.SetDirect(attributeName,attributeValue);
								}
							}
							
							// Switch to reading an attribute:
							attributeName=string.Empty;
							attributeValue=string.Empty;
							
						}else{
							// Actually a value:
							attributeValue+=c;
						}
						
					}
					
					// Skip the current character (a '}' is left to end the block):
					if(c!='}'){
						lexer.Read();
					}
					
					c=lexer.Peek();
				}
				
				// Run the complete stuff:
				style.OnLoaded();
				style.BakeToModifiers();
				
				if(modifiedSelectors!=null){
					for(int i=modifiedSelectors.Count-1;i>=0;i--){
						Selector sel=modifiedSelectors[i];
						
						sel.Style.BakeToModifiers();
					}
				}
				
				
				if(c=='}'){
					// Skip the '}':
					lexer.Read();
					c=lexer.Peek();
				}else{
					// There's been a failure - drop out:
					break;
				}
				
				lexer.Literal=false;
				
			}
			
		}
		
	}
	
}
