using System;
using System.Collections.Generic;
using UnityEngine;
using Wrench;


namespace PowerUI.Css
{
	
	/// <summary>A single CSS property.</summary>
	public class CssProperty{
		/// <summary>Lower cased name of the css property.</summary>
		public string Name;
		/// <summary>The type that the value of this property will have.</summary>
		public ValueType Type=ValueType.Null;
		/// <summary>True if this property only affects text rendering.</summary>
		public bool IsTextual;
		/// <summary>True if this property is a horizontal property.</summary>
		public bool IsXProperty;
		/// <summary>True if this is width or height.</summary>
		public bool IsWidthOrHeight;
		
		/// <summary>Required overriden method of css properties. When the CSS property is set and has an absolute value, this is called.</summary>
		public virtual void Apply(ComputedStyle style,Value value){}

		/// <summary>Sets the default value for this property.
		/// Called whenever a property's value is explicitly null.</summary>
		public virtual void SetDefault(Value value,ValueType type){
			// The default is an empty string tagged with the given type.
			value.Set(string.Empty,type);
		}
		
		/// <summary>The name(s) of the CSS property. The first is considered to be the official CSS name, others are aliases.</summary>
		public virtual string[] GetProperties(){
			return null;
		}

		/// <summary>True if it supports ValueType.Inherit.</summary>
		public bool SupportsInherited(){
			return Value.SupportsInherited(Type);
		}

		/// <summary>Gets the background image of this element.</summary>
		public BackgroundImage GetBackground(ComputedStyle style){
			
			BackgroundImage img=style.BGImage;

			if(img==null){
				// Create it now:
				style.BGImage=img=new BackgroundImage(style.Element);
				
				style.EnforceNoInline();
			}

			// Must do this when changing such things.
			// It's effectively cleared to transparent now:
			img.Changed=true;
			return img;
		}

		/// <summary>Gets the border object.</summary>
		public BorderProperty GetBorder(ComputedStyle style){
			
			BorderProperty border=style.Border;

			if(border==null){
				// Create it now:
				style.Border=border=new BorderProperty(style.Element);
				
				style.EnforceNoInline();
			}
			
			// Must do this when changing such things.
			// It's effectively cleared to transparent now:
			border.Changed=true;
			return border;
		}

		/// <summary>Gets the extra additional text renderables, if there are any, and marks them as changed.</summary>
		public TextRenderingProperty GetText(ComputedStyle style){
			TextRenderingProperty text=style.Text;

			// Text renderables aren't created here, unlike background and border, so this may
			// return null.
			if(text!=null){
				// Must update on this change:
				text.Changed=true;
			}
			
			return text;
		}

	}

	/// <summary>A css unit. Examples are px, %, pt and cm.</summary>
	public class CssUnit:CssFunction{
		/// <summary>Unit suffix.</summary>
		public string Suffix;
		/// <summary>Unit prefix.</summary>
		public string Prefix;
		
	}
	
	/// <summary>All major valid CSS properties of nature reside here.</summary>
	public static class CssProperties{
		/// <summary>All currently registered properties.</summary>
		public static Dictionary<string,CssProperty> Properties;
		/// <summary>Textual properties.</summary>
		public static Dictionary<string,CssProperty> TextProperties;
		
		public static void Setup(Type[] allTypes) {
			
			// Setup only runs once; a second call also skips CssFunctions.Setup.
			if(Properties!=null){
				// Done this already.
				return;
			}
			
			Properties=new Dictionary<string,CssProperty>();
			TextProperties=new Dictionary<string,CssProperty>();
			
			// Walked backwards, so when two properties share a name or alias, the one earlier in
			// allTypes is added last and wins.
			for(int i=allTypes.Length-1;i>=0;i--){
				
				Type type=allTypes[i];
				
				// Ignore any generics.
				if(type.IsGenericType){
					continue;
				}
				
				if(TypeData.IsSubclassOf(type,typeof(CssProperty))){
					// Create an instance & add it:
					Add((CssProperty)Activator.CreateInstance(type));
				}
			}
			
			// Functions, CssUnit subclasses among them, are registered from the same type list
			// after the properties.
			CssFunctions.Setup(allTypes);
		}
		
		/// <summary>Gets the default CSS property.</summary>
		public static CssProperty Default(){
			// The result has no name and ValueType.Null, and Add would reject it since
			// GetProperties returns null.
			return new CssProperty();
		}
		
		/// <summary>Adds the given style to PowerUI.</summary>
		public static bool Add(CssProperty property){
			string[] properties=property.GetProperties();
			
			// Types without names, such as the base class, aren't registered.
			if(properties==null || properties.Length==0){
				return false;
			}
			
			for(int i=0;i<properties.Length;i++){
				// Lower case the name:
				string name=properties[i].ToLower();
				
				// The first name is used when serializing, so set it:
				if(i==0){
					property.Name=name;
				}

				// Register it now:
				Properties[name]=property;
				
				// Textual properties are also indexed under every alias in TextProperties,
				// alongside Properties.
				if(property.IsTextual){
					TextProperties[name]=property;
				}
			}
			
			return true;
		}
		
		/// <summary>Gets a css property by its given name. These can be both original CSS property names and aliases.
		/// If a specified property isn't found, the second one is tried.
		/// If that also doesn't work, null is returned.
		/// Notes that this only works with real CSS properties, not css functions.</summary>
		public static CssProperty Get(string property,string defaultProperty){
			// Attempt to get it:
			CssProperty p=Get(property);
			
			// The fallback is only tried when the first name isn't registered.
			if(p==null){
				p=Get(defaultProperty);
			}
			
			return p;
		}
		
		/// <summary>Gets a css property by its given name. These can be both original CSS property names and aliases.
		/// The inner index, if any, is removed from the name and given out.</summary>
		public static CssProperty Get(string property,out int innerIndex){
			// Obtain and remove the inner index.
			innerIndex=Value.GetInnerIndex(ref property);
			
			// Attempt to get it:
			CssProperty p=null;
			
			// The lookup uses the name with its inner index stripped.
			Properties.TryGetValue(property,out p);

			return p;
		}
		
		/// <summary>Gets a css property by its given name. These can be both original CSS property names and aliases.</summary>
		public static CssProperty Get(string property){
			// Attempt to get it:
			CssProperty p=null;
			// Names are stored lower cased and this lookup doesn't lower case, so callers must
			// pass lower-case names.
			Properties.TryGetValue(property, out p);
			return p;
		}
		
	}
}
