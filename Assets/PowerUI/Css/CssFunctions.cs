using System;
using System.Collections.Generic;
using Wrench;


namespace PowerUI.Css
{
	
	/// <summary>A css function. E.g. rgb, rgba.</summary>
	public class CssFunction{
		/// <summary>Lower cased name of the function.</summary>
		public string Name;

		/// <summary>
		/// Setup builds each subclass with Activator.CreateInstance, so subclasses need a public
		/// parameterless constructor.
		/// </summary>
		public CssFunction(){}

		/// <summary>The name(s) of the CSS function. The first is considered to be the official CSS name, others are aliases.</summary>
		public virtual string[] GetNames(){
			return null;
		}

	}
	
	/// <summary>All major valid CSS functions of nature reside here.</summary>
	public static class CssFunctions{
		/// <summary>All currently registered functions.</summary>
		public static Dictionary<string,CssFunction> Functions;
		
		public static void Setup(Type[] allTypes) {
			
			// Setup only runs once; later calls, even with other types, change nothing.
			if(Functions!=null){
				// Done this already.
				return;
			}
			
			Functions=new Dictionary<string,CssFunction>();
			
			// Setup all CssFunctions:
			for(int i=allTypes.Length-1;i>=0;i--){
				
				// Walked backwards, so when two types share a name the one earlier in allTypes is
				// added last and wins.
				Type type=allTypes[i];
				
				// Ignore any generics.
				if(type.IsGenericType){
					continue;
				}
				
				if(TypeData.IsSubclassOf(type,typeof(CssFunction))){
					// Create an instance & add it:
					Add((CssFunction)Activator.CreateInstance(type));
				}
			}
			
		}
		
		/// <summary>Adds the given css function to PowerUI.</summary>
		public static bool Add(CssFunction cssFunction){
			string[] names=cssFunction.GetNames();
			
			if(names==null || names.Length==0){
				return false;
			}
			
			for(int i=0;i<names.Length;i++){
				// Lower case the name:
				string name=names[i].ToLower();
				
				// The first name is used when serializing, so set it:
				if(i==0){
					cssFunction.Name=name;
				}

				// Register it now:
				Functions[name]=cssFunction;
			}
			
			return true;
		}
		
		/// <summary>Gets a css function by its given name, e.g. rgba.</summary>
		public static CssFunction Get(string name){
			// Attempt to get it:
			CssFunction state=null;
			
			// Keys are stored lower cased and this lookup doesn't lower case, so a mixed-case name
			// returns null.
			Functions.TryGetValue(name,out state);
			
			return state;
		}
		
	}
}
