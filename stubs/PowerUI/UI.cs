// Stands in for PowerUI's static UI class: the document, the view loading, and the language variables
// (UI.Variables from Resources/Languages/<code>.xml, UI.Language switching them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace PowerUI{
	
	public static class UI{
		
		/// <summary>The page shown.</summary>
		public static Document document=new Document();
		
		/// <summary>Texts of the current language; a missing key reads as the key.</summary>
		public static FullVariableSet Variables=new FullVariableSet();
		
		/// <summary>The language code ("en", "cn"); setting it loads that language's texts (the page's &amp;Key; labels follow).</summary>
		public static string Language{
			get{ return Variables.Code; }
			set{
				Variables.Load(value);
				document.LayoutDirty=true;
			}
		}
		
		/// <summary>Shows the given page (a full HTML page whose &lt;style&gt; holds its CSS) as a new document.</summary>
		public static Document LoadHtml(string html){
			Document d=new Document();
			d.LoadHtml(html);
			document=d;
			return d;
		}
		
	}
	
	/// <summary>The language texts: Resources/Languages/&lt;code&gt;.xml,
	/// &lt;language code="en"&gt;&lt;var name="Key"&gt;text&lt;/var&gt;...&lt;/language&gt;.</summary>
	public class FullVariableSet{
		
		private readonly object sync=new object();
		private string code="en";
		private Dictionary<string,string> texts;
		
		public string Code{
			get{ lock(sync){ return code; } }
		}
		
		/// <summary>The text of key in the current language, or the key itself.</summary>
		public string this[string key]{
			get{
				if(key==null){
					return string.Empty;
				}
				lock(sync){
					if(texts==null){
						texts=Read(code);
					}
					string v;
					return texts.TryGetValue(key,out v) ? v : key;
				}
			}
		}
		
		/// <summary>Switches to the given language code.</summary>
		public void Load(string languageCode){
			lock(sync){
				code=string.IsNullOrEmpty(languageCode) ? "en" : languageCode;
				texts=Read(code);
			}
		}
		
		private static Dictionary<string,string> Read(string languageCode){
			Dictionary<string,string> result=new Dictionary<string,string>();
			string path=Path.Combine(AppContext.BaseDirectory,"Resources","Languages",languageCode+".xml");
			if(!File.Exists(path)){
				return result;
			}
			XDocument doc=XDocument.Load(path,LoadOptions.PreserveWhitespace);
			foreach(XElement v in doc.Root.Elements("var")){
				XAttribute name=v.Attribute("name");
				if(name==null){
					continue;
				}
				result[name.Value]=v.HasElements ? string.Concat(v.Nodes()) : v.Value;
			}
			return result;
		}
		
	}
	
}
