// Stands in for PowerUI's Element: a real element tree (attributes, children, text), innerHTML parsed with HtmlAgilityPack
// and written back as markup, lookups, inline style, mouse events and the computed style (cascade + simple block layout).
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using PowerUI.Css;

namespace PowerUI{
	
	/// <summary>Handler of a mouse event.</summary>
	public delegate void EventHandler(UIEvent e);
	
	/// <summary>A mouse event on an element.</summary>
	public class UIEvent{
		
		/// <summary>The element the event happened on.</summary>
		public Element target;
		
		public UIEvent(Element target){
			this.target=target;
		}
		
	}
	
	/// <summary>An element of the document.</summary>
	public class Element{
		
		private static readonly HashSet<string> VoidTags=new HashSet<string>{"area","base","br","col","embed","hr","img","input","link","meta","param","source","track","wbr"};
		private static readonly HashSet<string> RawTextTags=new HashSet<string>{"style","script"};
		private static readonly HashSet<string> BlockTags=new HashSet<string>{"html","body","div","p","ul","ol","li","h1","h2","h3","h4","h5","h6","form","table","tr","header","footer","section","center","textarea"};
		
		/// <summary>The document this element belongs to.</summary>
		public Document Document;
		/// <summary>Lower-case tag name.</summary>
		public string Tag;
		/// <summary>The parent element, null at the root or when detached.</summary>
		public Element parentNode;
		/// <summary>The tag's handler.</summary>
		public HtmlTagHandler Handler;
		public bool HScrollbar;
		public bool VScrollbar;
		public InputTag HorizontalScrollbar;
		public InputTag VerticalScrollbar;
		/// <summary>Vertical scroll of the content, in pixels.</summary>
		public int scrollTop;
		
		public event EventHandler OnClick;
		public event EventHandler OnMouseDown;
		public event EventHandler OnMouseUp;
		
		/// <summary>Attribute [name,value] pairs in document order.</summary>
		private readonly List<string[]> attributes=new List<string[]>();
		/// <summary>Child nodes in order: Element or string (text).</summary>
		private readonly List<object> content=new List<object>();
		private readonly List<Element> children=new List<Element>();
		private readonly ElementStyle inlineStyle;
		internal ComputedStyle computed;
		
		internal Element(Document document,string tag){
			Document=document;
			Tag=(tag ?? "span").ToLowerInvariant();
			inlineStyle=new ElementStyle(this);
			Handler=Tag=="input" ? new InputTag(this) : new HtmlTagHandler(this);
		}
		
		/// <summary>Creates an element from the first tag of the given markup, parented (not added) to parent.</summary>
		public Element(string html,Element parent){
			Document=parent==null ? UI.document : parent.Document;
			parentNode=parent;
			Tag="span";
			foreach(object node in HtmlParsing.Parse(html,Document)){
				Element first=node as Element;
				if(first==null){
					continue;
				}
				Tag=first.Tag;
				foreach(string[] a in first.attributes){
					attributes.Add(a);
				}
				foreach(object c in new List<object>(first.content)){
					AddNode(c);
				}
				break;
			}
			inlineStyle=new ElementStyle(this);
			inlineStyle.Reset(this["style"]);
			Handler=Tag=="input" ? new InputTag(this) : new HtmlTagHandler(this);
		}
		
		/// <summary>The child elements (text is not in it).</summary>
		public List<Element> childNodes{
			get{ return children; }
		}
		
		/// <summary>True for tags that are blocks unless CSS says otherwise.</summary>
		public bool IsBlockTag{
			get{ return BlockTags.Contains(Tag); }
		}
		
		// ---- attributes ----
		
		/// <summary>Gets or sets an attribute (null when missing; setting null removes it).</summary>
		public string this[string name]{
			get{
				name=name.ToLowerInvariant();
				foreach(string[] a in attributes){
					if(a[0]==name){
						return a[1];
					}
				}
				return null;
			}
			set{
				SetAttribute(name,value);
				if(name.ToLowerInvariant()=="style"){
					inlineStyle.Reset(value);
				}
				MarkLayoutDirty();
			}
		}
		
		private void SetAttribute(string name,string value){
			name=name.ToLowerInvariant();
			for(int i=0;i<attributes.Count;i++){
				if(attributes[i][0]==name){
					if(value==null){
						attributes.RemoveAt(i);
					}else{
						attributes[i][1]=value;
					}
					return;
				}
			}
			if(value!=null){
				attributes.Add(new string[]{name,value});
			}
		}
		
		/// <summary>The attribute names in document order.</summary>
		public List<string> AttributeNames{
			get{
				List<string> result=new List<string>();
				foreach(string[] a in attributes){
					result.Add(a[0]);
				}
				return result;
			}
		}
		
		public string id{
			get{ return this["id"] ?? string.Empty; }
			set{ this["id"]=value; }
		}
		
		public string className{
			get{ return this["class"] ?? string.Empty; }
			set{ this["class"]=value; }
		}
		
		/// <summary>The value of an input (a textarea's text when it has no value attribute).</summary>
		public string value{
			get{
				string v=this["value"];
				if(v==null && Tag=="textarea"){
					return textContent;
				}
				return v ?? string.Empty;
			}
			set{ this["value"]=value; }
		}
		
		// ---- content ----
		
		/// <summary>The children as markup; whitespace-only text is left out, attribute values in double quotes.</summary>
		public string innerHTML{
			get{
				StringBuilder sb=new StringBuilder();
				WriteInner(sb);
				return sb.ToString();
			}
			set{
				ClearContent();
				AppendNodes(value);
			}
		}
		
		/// <summary>Adds markup after the current children.</summary>
		public void appendInnerHTML(string html){
			AppendNodes(html);
		}
		
		/// <summary>All text inside the element.</summary>
		public string textContent{
			get{
				StringBuilder sb=new StringBuilder();
				WriteText(sb);
				return sb.ToString();
			}
			set{
				ClearContent();
				if(!string.IsNullOrEmpty(value)){
					AddNode(value);
				}
				MarkLayoutDirty();
			}
		}
		
		/// <summary>Child nodes in order: Element or string (text; language variables read in the current language).</summary>
		public IEnumerable<object> ContentNodes{
			get{
				foreach(object node in content){
					yield return node is LanguageText ? node.ToString() : node;
				}
			}
		}
		
		public void removeChild(Element child){
			if(child==null){
				return;
			}
			if(children.Remove(child)){
				content.Remove(child);
				child.parentNode=null;
				MarkLayoutDirty();
			}
		}
		
		private void AppendNodes(string html){
			foreach(object node in HtmlParsing.Parse(html,Document)){
				AddNode(node);
			}
			MarkLayoutDirty();
		}
		
		internal void AddNode(object node){
			Element e=node as Element;
			if(e!=null){
				e.parentNode=this;
				e.SetDocument(Document);
				children.Add(e);
			}
			content.Add(node);
		}
		
		private void SetDocument(Document document){
			if(Document==document){
				return;
			}
			Document=document;
			foreach(Element c in children){
				c.SetDocument(document);
			}
		}
		
		private void ClearContent(){
			foreach(Element c in children){
				c.parentNode=null;
			}
			children.Clear();
			content.Clear();
			MarkLayoutDirty();
		}
		
		internal void WriteOuter(StringBuilder sb){
			sb.Append('<').Append(Tag);
			foreach(string[] a in attributes){
				sb.Append(' ').Append(a[0]).Append("=\"").Append(EscapeAttribute(a[1])).Append('"');
			}
			sb.Append('>');
			if(VoidTags.Contains(Tag)){
				return;
			}
			WriteInner(sb);
			sb.Append("</").Append(Tag).Append('>');
		}
		
		private void WriteInner(StringBuilder sb){
			foreach(object node in content){
				Element e=node as Element;
				if(e!=null){
					e.WriteOuter(sb);
					continue;
				}
				if(node is LanguageText){
					sb.Append(((LanguageText)node).Markup);
					continue;
				}
				string text=(string)node;
				if(text.Trim().Length==0){
					continue;
				}
				sb.Append(RawTextTags.Contains(Tag) ? text : EscapeText(text));
			}
		}
		
		private void WriteText(StringBuilder sb){
			foreach(object node in content){
				Element e=node as Element;
				if(e!=null){
					e.WriteText(sb);
				}else{
					sb.Append(node);
				}
			}
		}
		
		private static string EscapeText(string text){
			return text.Replace("&","&amp;").Replace("<","&lt;").Replace(">","&gt;");
		}
		
		private static string EscapeAttribute(string text){
			return text.Replace("&","&amp;").Replace("\"","&quot;");
		}
		
		// ---- lookups ----
		
		/// <summary>The first descendant whose attribute has the given value, or null.</summary>
		public Element getElementByAttribute(string attribute,string value){
			foreach(Element c in children){
				if(c[attribute]==value){
					return c;
				}
				Element found=c.getElementByAttribute(attribute,value);
				if(found!=null){
					return found;
				}
			}
			return null;
		}
		
		/// <summary>All descendants whose attribute has the given value.</summary>
		public List<Element> getElementsWithProperty(string property,string value){
			List<Element> result=new List<Element>();
			CollectWithProperty(property,value,result);
			return result;
		}
		
		private void CollectWithProperty(string property,string value,List<Element> result){
			foreach(Element c in children){
				if(c[property]==value){
					result.Add(c);
				}
				c.CollectWithProperty(property,value,result);
			}
		}
		
		/// <summary>All descendants with the given tag.</summary>
		public List<Element> getElementsByTagName(string tag){
			List<Element> result=new List<Element>();
			CollectByTag(tag.ToLowerInvariant(),result);
			return result;
		}
		
		private void CollectByTag(string tag,List<Element> result){
			foreach(Element c in children){
				if(c.Tag==tag){
					result.Add(c);
				}
				c.CollectByTag(tag,result);
			}
		}
		
		/// <summary>This element or a descendant with the given id, or null.</summary>
		internal Element FindById(string id){
			if(this["id"]==id){
				return this;
			}
			foreach(Element c in children){
				Element found=c.FindById(id);
				if(found!=null){
					return found;
				}
			}
			return null;
		}
		
		// ---- style and layout ----
		
		/// <summary>The element's own (inline) style.</summary>
		public ElementStyle style{
			get{ return inlineStyle; }
		}
		
		/// <summary>The element's style; .Computed holds the cascade and layout results.</summary>
		public ElementStyle Style{
			get{ return inlineStyle; }
		}
		
		/// <summary>Applies the given declarations at once (no animation is drawn).</summary>
		public void animate(string css,float time){
			inlineStyle.SetCss(css);
		}
		
		public void animate(string css,float time,float accel,float decel){
			inlineStyle.SetCss(css);
		}
		
		/// <summary>Refreshes word wrapping (nothing to refresh without a renderer).</summary>
		public void LineBreaking(){}
		
		public void RequireLayout(){
			MarkLayoutDirty();
		}
		
		public void WentOffScreen(){}
		
		public void SetWidthForKids(ComputedStyle style){}
		
		public void SetHeightForKids(ComputedStyle style){}
		
		internal void InlineStyleChanged(){
			string css=inlineStyle.CssTextOf();
			SetAttribute("style",css.Length==0 ? null : css);
			MarkLayoutDirty();
		}
		
		internal void MarkLayoutDirty(){
			if(Document!=null){
				Document.LayoutDirty=true;
			}
		}
		
		internal ComputedStyle GetComputed(){
			if(Document!=null){
				Document.EnsureLayout();
			}
			if(computed==null){
				computed=new ComputedStyle(this);
			}
			return computed;
		}
		
		// ---- events ----
		
		/// <summary>True if something handles a click or press on this element.</summary>
		public bool IsClickable{
			get{
				return OnClick!=null || OnMouseDown!=null || OnMouseUp!=null || this["onclick"]!=null || this["onmousedown"]!=null;
			}
		}
		
		public void DispatchMouseDown(){
			UIEvent e=new UIEvent(this);
			if(OnMouseDown!=null){
				OnMouseDown(e);
			}
			RunHandlerAttribute("onmousedown",e);
		}
		
		public void DispatchMouseUp(){
			UIEvent e=new UIEvent(this);
			if(OnMouseUp!=null){
				OnMouseUp(e);
			}
			RunHandlerAttribute("onmouseup",e);
		}
		
		public void DispatchClick(){
			UIEvent e=new UIEvent(this);
			if(OnClick!=null){
				OnClick(e);
			}
			RunHandlerAttribute("onclick",e);
		}
		
		/// <summary>Calls the static Type.Method named by the given attribute (taking a UIEvent or nothing). False if none.</summary>
		public bool RunHandlerAttribute(string attribute,UIEvent e){
			string name=this[attribute];
			if(string.IsNullOrWhiteSpace(name)){
				return false;
			}
			MethodInfo method=HandlerMethods.Find(name);
			if(method==null){
				throw new System.MissingMethodException("No static method "+name+"(UIEvent) for "+attribute+" of <"+Tag+" id="+id+">");
			}
			try{
				method.Invoke(null,method.GetParameters().Length==1 ? new object[]{e} : new object[0]);
			}catch(TargetInvocationException ex){
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
			}
			return true;
		}
		
		public override string ToString(){
			StringBuilder sb=new StringBuilder();
			sb.Append('<').Append(Tag);
			foreach(string[] a in attributes){
				sb.Append(' ').Append(a[0]).Append("=\"").Append(EscapeAttribute(a[1])).Append('"');
			}
			return sb.Append('>').ToString();
		}
		
	}
	
}
