// Stands in for PowerUI's Document (html/body, getElementById, the page's style sheet), its Renderman and tag handlers,
// plus the helpers that parse markup (HtmlAgilityPack) and find onclick="Type.Method" handlers.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using PowerUI.Css;

namespace PowerUI{
	
	/// <summary>A page: an element tree and its style sheet.</summary>
	public class Document{
		
		/// <summary>Tag defaults every page starts with.</summary>
		private const string DefaultCss=
			"html,body,div,p,ul,ol,li,h1,h2,h3,h4,h5,h6,form,table,tr,header,footer,section,center,textarea{display:block;}"+
			"head,style,script,title,meta,link{display:none;}";
		
		public Element html;
		public Element body;
		public Element head;
		/// <summary>Defaults copied into the page's rules (see StyleSheet.StartSelector).</summary>
		public StyleSheet DefaultStyleSheet;
		/// <summary>The CSS of the page's &lt;style&gt; blocks.</summary>
		public StyleSheet Sheet;
		public Renderman Renderer;
		
		internal bool LayoutDirty=true;
		private bool inLayout;
		
		public Document(){
			CssText.EnsureSetup();
			DefaultStyleSheet=new StyleSheet(this,DefaultCss);
			Sheet=new StyleSheet(this);
			Renderer=new Renderman(this);
			html=new Element(this,"html");
			head=new Element(this,"head");
			body=new Element(this,"body");
			html.AddNode(head);
			html.AddNode(body);
		}
		
		/// <summary>Loads a full page: its &lt;style&gt; blocks become the style sheet, its &lt;html&gt; the tree.</summary>
		public void LoadHtml(string markup){
			List<object> nodes=HtmlParsing.Parse(markup,this);
			Element root=null;
			foreach(object n in nodes){
				Element e=n as Element;
				if(e!=null && e.Tag=="html"){
					root=e;
					break;
				}
			}
			if(root==null){
				root=new Element(this,"html");
				foreach(object n in nodes){
					root.AddNode(n);
				}
			}
			html=root;
			List<Element> bodies=root.getElementsByTagName("body");
			body=bodies.Count>0 ? bodies[0] : root;
			List<Element> heads=root.getElementsByTagName("head");
			head=heads.Count>0 ? heads[0] : null;
			StringBuilder css=new StringBuilder();
			foreach(Element s in root.getElementsByTagName("style")){
				css.Append(s.textContent).Append('\n');
			}
			Sheet=new StyleSheet(this,css.ToString());
			LayoutDirty=true;
		}
		
		/// <summary>The element with the given id, or null.</summary>
		public Element getElementById(string id){
			return html==null ? null : html.FindById(id);
		}
		
		/// <summary>The page's rule for a selector, else the default one, else null.</summary>
		public SelectorStyle getStyleBySelector(string selector){
			SelectorStyle s=Sheet==null ? null : Sheet.GetStyleBySelector(selector);
			if(s==null && DefaultStyleSheet!=null){
				s=DefaultStyleSheet.GetStyleBySelector(selector);
			}
			return s;
		}
		
		/// <summary>Runs the cascade and layout if anything changed since the last one.</summary>
		internal void EnsureLayout(){
			if(!LayoutDirty || inLayout){
				return;
			}
			inLayout=true;
			LayoutDirty=false;
			try{
				BlockLayout.Run(this);
			}finally{
				inLayout=false;
			}
		}
		
	}
	
	/// <summary>The transformations in use while rendering.</summary>
	public class TransformationStack{
		
		public Transformation Last;
		
	}
	
	/// <summary>The document's renderer: here it only remembers that a new layout is needed.</summary>
	public class Renderman{
		
		public Document Document;
		public TransformationStack Transformations=new TransformationStack();
		
		public Renderman(Document document){
			Document=document;
		}
		
		public void RequestPaint(ElementStyle style){}
		
		public void RequestLayout(){
			Document.LayoutDirty=true;
		}
		
	}
	
	/// <summary>Tag-specific behaviour of an element (none here).</summary>
	public class HtmlTagHandler{
		
		public Element Element;
		public bool IsIsolated;
		
		public HtmlTagHandler(Element element){
			Element=element;
		}
		
		public void WidthChanged(){}
		public void HeightChanged(){}
		public void OnLayout(){}
		
	}
	
	/// <summary>Handler of &lt;input&gt;.</summary>
	public class InputTag:HtmlTagHandler{
		
		public InputTag(Element element):base(element){}
		
	}
	
	/// <summary>Parses markup with HtmlAgilityPack into Elements and text.</summary>
	internal static class HtmlParsing{
		
		static HtmlParsing(){
			// Old HTML rules that would empty or flatten these tags:
			HtmlNode.ElementsFlags.Remove("form");
			HtmlNode.ElementsFlags.Remove("option");
		}
		
		/// <summary>The top-level nodes of the markup: Element or string.</summary>
		public static List<object> Parse(string markup,Document document){
			List<object> result=new List<object>();
			if(string.IsNullOrEmpty(markup)){
				return result;
			}
			HtmlDocument doc=new HtmlDocument();
			doc.LoadHtml(markup);
			foreach(HtmlNode n in doc.DocumentNode.ChildNodes){
				object o=Convert(n,document);
				if(o!=null){
					result.Add(o);
				}
			}
			return result;
		}
		
		private static object Convert(HtmlNode node,Document document){
			switch(node.NodeType){
				case HtmlNodeType.Text:
					string text=((HtmlTextNode)node).Text;
					if(node.ParentNode!=null && (node.ParentNode.Name=="style" || node.ParentNode.Name=="script")){
						return text;
					}
					return LanguageText.Has(text) ? (object)new LanguageText(text) : HtmlEntity.DeEntitize(text);
				case HtmlNodeType.Element:
					Element e=new Element(document,node.Name);
					foreach(HtmlAttribute a in node.Attributes){
						e[a.Name]=a.DeEntitizeValue ?? string.Empty;
					}
					foreach(HtmlNode c in node.ChildNodes){
						object o=Convert(c,document);
						if(o!=null){
							e.AddNode(o);
						}
					}
					return e;
				default:
					return null;
			}
		}
		
	}
	
	/// <summary>Text of the markup that holds language variables (&amp;Key; where Key is no HTML entity): reads as
	/// UI.Variables[Key] of the current language (so it follows UI.Language), other entities decoded; keeps its markup.</summary>
	internal class LanguageText{
		
		private static readonly Regex Reference=new Regex("&(#?[A-Za-z0-9_]+);");
		public readonly string Markup;
		
		public LanguageText(string markup){
			Markup=markup;
		}
		
		public static bool Has(string markup){
			foreach(Match m in Reference.Matches(markup)){
				if(IsVariable(m)){
					return true;
				}
			}
			return false;
		}
		
		private static bool IsVariable(Match m){
			string name=m.Groups[1].Value;
			return name[0]!='#' && !HtmlEntity.EntityValue.ContainsKey(name);
		}
		
		public override string ToString(){
			return Reference.Replace(Markup,m=>IsVariable(m) ? UI.Variables[m.Groups[1].Value] : HtmlEntity.DeEntitize(m.Value));
		}
		
	}
	
	/// <summary>Finds the static method an onclick="Type.Method" attribute names.</summary>
	internal static class HandlerMethods{
		
		private static readonly Dictionary<string,MethodInfo> cache=new Dictionary<string,MethodInfo>();
		
		public static MethodInfo Find(string name){
			name=name.Trim();
			int paren=name.IndexOf('(');
			if(paren>=0){
				name=name.Substring(0,paren);
			}
			lock(cache){
				MethodInfo m;
				if(cache.TryGetValue(name,out m)){
					return m;
				}
				int dot=name.LastIndexOf('.');
				if(dot>0){
					string typeName=name.Substring(0,dot);
					string methodName=name.Substring(dot+1);
					foreach(Assembly asm in AppDomain.CurrentDomain.GetAssemblies()){
						Type t=asm.GetType(typeName,false);
						if(t==null){
							continue;
						}
						foreach(MethodInfo mi in t.GetMethods(BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.FlattenHierarchy)){
							if(mi.Name!=methodName){
								continue;
							}
							ParameterInfo[] ps=mi.GetParameters();
							if(ps.Length==0 || (ps.Length==1 && ps[0].ParameterType==typeof(UIEvent))){
								m=mi;
								if(ps.Length==1){
									break;
								}
							}
						}
						if(m!=null){
							break;
						}
					}
				}
				if(m!=null){
					cache[name]=m;
				}
				return m;
			}
		}
		
	}
	
}
