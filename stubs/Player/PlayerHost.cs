// Stands in for the Unity player and the scene: creates the scene's GameObjects, loads the view into PowerUI,
// runs frames at about 60 per second of real time, turns command lines into input and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using PowerUI;
using PowerUI.Css;
using UnityEngine;

public class PlayerHost{
	
	private const double FrameSeconds=1.0/60.0;
	private static readonly string[] TypingAttributes={"onkeydown","onkeyup","oninput","onchange"};
	
	private PlayerHost(){}
	
	/// <summary>EngineHost.Reset, loads Resources/index.html, creates the scene's GameObjects, runs the first frames.</summary>
	public static PlayerHost Start(){
		EngineHost.Reset();
		string view=Path.Combine(AppContext.BaseDirectory,"Resources","index.html");
		UI.LoadHtml(File.ReadAllText(view));
		
		ToolbarRoot root=new GameObject("ToolbarRoot").AddComponent<ToolbarRoot>();
		root.VolumeSliderGO=new GameObject("VolumeSlider");
		root.VolumeSliderGO.AddComponent<UnityEngine.UI.Slider>();
		root.PianoButtonGO=new GameObject("PianoButton");
		root.PianoButtonGO.AddComponent<UnityEngine.UI.Button>();
		root.VolumeTextGO=new GameObject("VolumeText");
		root.VolumeTextGO.AddComponent<UnityEngine.UI.Text>();
		
		PlayerHost host=new PlayerHost();
		host.Wait(0.1);
		return host;
	}
	
	/// <summary>Runs one Player input line; returns what it prints.</summary>
	public string Command(string line){
		line=(line ?? string.Empty).Trim();
		if(line.Length==0){
			return string.Empty;
		}
		int space=line.IndexOf(' ');
		string verb=(space<0 ? line : line.Substring(0,space)).ToLowerInvariant();
		string rest=space<0 ? string.Empty : line.Substring(space+1).Trim();
		try{
			switch(verb){
				case "click":
					return Click(rest);
				case "hold":
					return Hold(rest);
				case "type":
					return Type(rest);
				case "back":
					EngineHost.KeyUp(KeyCode.Escape);
					EngineHost.Frame();
					return string.Empty;
				case "wait":
					Wait(ParseSeconds(rest));
					return string.Empty;
				case "screen":
					return Screen();
				case "scroll":
					return Scroll(rest);
				case "quit":
					return string.Empty;
				default:
					return "error: unknown command '"+verb+"' (click SEL, hold SEL SECONDS, type SEL TEXT, back, wait SECONDS, screen, scroll PIXELS, quit)\n";
			}
		}catch(Exception e){
			return "error: "+e.GetType().Name+": "+e.Message+"\n";
		}
	}
	
	/// <summary>Runs frames at about 60 per second of real time for the given time (at least one frame).</summary>
	public void Wait(double seconds){
		Stopwatch clock=Stopwatch.StartNew();
		int frames=0;
		do{
			EngineHost.Frame();
			frames++;
			double next=frames*FrameSeconds;
			double sleep=next-clock.Elapsed.TotalSeconds;
			if(sleep>0){
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(sleep));
			}
		}while(clock.Elapsed.TotalSeconds<seconds);
	}
	
	// ---- commands ----
	
	private string Click(string selector){
		Element e=Require(selector);
		e.DispatchMouseDown();
		e.DispatchMouseUp();
		e.DispatchClick();
		EngineHost.Frame();
		return string.Empty;
	}
	
	private string Hold(string args){
		int last=args.LastIndexOf(' ');
		if(last<0){
			throw new ArgumentException("usage: hold SEL SECONDS");
		}
		double seconds=ParseSeconds(args.Substring(last+1));
		Element e=Require(args.Substring(0,last).Trim());
		e.DispatchMouseDown();
		Wait(seconds);
		e.DispatchMouseUp();
		EngineHost.Frame();
		return string.Empty;
	}
	
	private string Type(string args){
		int space=args.IndexOf(' ');
		string selector=space<0 ? args : args.Substring(0,space);
		string text=space<0 ? string.Empty : args.Substring(space+1);
		Element e=Require(selector);
		e.value=text;
		UIEvent ev=new UIEvent(e);
		foreach(string attribute in TypingAttributes){
			e.RunHandlerAttribute(attribute,ev);
		}
		EngineHost.Frame();
		return string.Empty;
	}
	
	/// <summary>Moves the active screen's first element whose content is taller than its box (a list) by the pixels
	/// (negative: back up), no further than its content, as a swipe does; what comes on the screen can be clicked.</summary>
	private string Scroll(string text){
		int pixels;
		if(!int.TryParse(text,NumberStyles.Integer,CultureInfo.InvariantCulture,out pixels)){
			throw new ArgumentException("usage: scroll PIXELS");
		}
		Element list=ScreenBase.Controls!=null && ScreenBase.Controls.ContainsKey(ScreenBase.ActiveScreen) ? Scrollable(ScreenBase.ActiveScreenInstance.HtmlElement) : null;
		if(list==null){
			throw new ArgumentException("nothing to scroll on the screen");
		}
		ComputedStyle cs=list.Style.Computed;
		list.scrollTop=Math.Max(0,Math.Min(cs.ContentHeight-cs.InnerHeight,list.scrollTop+pixels));
		list.RequireLayout();
		EngineHost.Frame();
		return string.Empty;
	}
	
	private static Element Scrollable(Element e){
		if(!IsShown(e)){
			return null;
		}
		if(e.Style.Computed.ContentHeight>e.Style.Computed.InnerHeight){
			return e;
		}
		foreach(Element c in e.childNodes){
			Element found=Scrollable(c);
			if(found!=null){
				return found;
			}
		}
		return null;
	}
	
	private static double ParseSeconds(string text){
		double s;
		if(!double.TryParse(text.Trim(),NumberStyles.Float,CultureInfo.InvariantCulture,out s) || s<0){
			throw new ArgumentException("not a number of seconds: '"+text+"'");
		}
		return s;
	}
	
	// ---- finding elements ----
	
	/// <summary>The active screen's element, then the visible dialogs.</summary>
	private static List<Element> SearchRoots(){
		List<Element> roots=new List<Element>();
		HashSet<Element> screens=new HashSet<Element>();
		Element active=null;
		if(ScreenBase.Controls!=null){
			foreach(ScreenBase s in ScreenBase.Controls.Values){
				if(s.HtmlElement!=null){
					screens.Add(s.HtmlElement);
				}
			}
			if(ScreenBase.Controls.ContainsKey(ScreenBase.ActiveScreen)){
				active=ScreenBase.ActiveScreenInstance.HtmlElement;
			}
		}
		if(active!=null && IsShown(active)){
			roots.Add(active);
		}
		Element body=UI.document.body;
		if(screens.Count==0){
			roots.Add(body);
			return roots;
		}
		CollectDialogs(body,screens,roots);
		return roots;
	}
	
	/// <summary>Shown elements outside the screen containers (wrappers holding screens are looked into).</summary>
	private static void CollectDialogs(Element parent,HashSet<Element> screens,List<Element> roots){
		foreach(Element c in parent.childNodes){
			if(screens.Contains(c) || !IsShown(c) || c.Tag=="style" || c.Tag=="script"){
				continue;
			}
			if(ContainsAny(c,screens)){
				CollectDialogs(c,screens,roots);
			}else{
				roots.Add(c);
			}
		}
	}
	
	private static bool ContainsAny(Element e,HashSet<Element> screens){
		foreach(Element c in e.childNodes){
			if(screens.Contains(c) || ContainsAny(c,screens)){
				return true;
			}
		}
		return false;
	}
	
	/// <summary>Displayed, not hidden, and not entirely left, right, above or below the screen.</summary>
	private static bool IsShown(Element e){
		ComputedStyle cs=e.Style.Computed;
		if(cs.Display==DisplayType.None || cs.Visibility==VisibilityType.Hidden){
			return false;
		}
		int w=Math.Max(cs.PixelWidth,1);
		int h=Math.Max(cs.PixelHeight,1);
		return cs.OffsetLeft+w>0 && cs.OffsetLeft<UnityEngine.Screen.width && cs.OffsetTop+h>0 && cs.OffsetTop<UnityEngine.Screen.height;
	}
	
	private static Element Find(string selector){
		string attribute,value;
		if(!ParseSelector(selector,out attribute,out value)){
			return null;
		}
		foreach(Element root in SearchRoots()){
			Element found=FindIn(root,attribute,value);
			if(found!=null){
				return found;
			}
		}
		return null;
	}
	
	private static Element Require(string selector){
		string attribute,value;
		if(!ParseSelector(selector,out attribute,out value)){
			throw new ArgumentException("selector must be #id or attr=value: '"+selector+"'");
		}
		Element e=Find(selector);
		if(e==null){
			throw new ArgumentException("no visible element "+selector);
		}
		return e;
	}
	
	private static bool ParseSelector(string selector,out string attribute,out string value){
		selector=(selector ?? string.Empty).Trim();
		attribute=value=null;
		if(selector.StartsWith("#") && selector.Length>1){
			attribute="id";
			value=selector.Substring(1);
			return true;
		}
		int eq=selector.IndexOf('=');
		if(eq<=0){
			return false;
		}
		attribute=selector.Substring(0,eq).Trim();
		value=selector.Substring(eq+1).Trim().Trim('"','\'');
		return true;
	}
	
	private static Element FindIn(Element e,string attribute,string value){
		if(!IsShown(e)){
			return null;
		}
		if(e[attribute]==value){
			return e;
		}
		foreach(Element c in e.childNodes){
			Element found=FindIn(c,attribute,value);
			if(found!=null){
				return found;
			}
		}
		return null;
	}
	
	/// <summary>A selector that finds this element: #id, else a unique attr=value, else #id or the tag.</summary>
	private static string SelectorOf(Element e){
		string id=e.id;
		if(id.Length>0 && id.IndexOf(' ')<0 && Find("#"+id)==e){
			return "#"+id;
		}
		foreach(string name in AttributeNames(e)){
			string v=e[name];
			if(v==null || v.Length==0 || v.IndexOf(' ')>=0){
				continue;
			}
			string candidate=name+"="+v;
			if(Find(candidate)==e){
				return candidate;
			}
		}
		return id.Length>0 ? "#"+id : "<"+e.Tag+">";
	}
	
	private static IEnumerable<string> AttributeNames(Element e){
		foreach(string name in e.AttributeNames){
			if(name!="id" && name!="class" && name!="style" && !name.StartsWith("on")){
				yield return name;
			}
		}
	}
	
	// ---- printing ----
	
	/// <summary>The visible text of the active screen and visible dialogs, each clickable element with its selector.</summary>
	public string Screen(){
		StringBuilder sb=new StringBuilder();
		Element active=null;
		if(ScreenBase.Controls!=null && ScreenBase.Controls.ContainsKey(ScreenBase.ActiveScreen)){
			active=ScreenBase.ActiveScreenInstance.HtmlElement;
		}
		foreach(Element root in SearchRoots()){
			string name=root.id.Length>0 ? root.id : "<"+root.Tag+">";
			sb.Append(root==active ? "== screen " : "== dialog ").Append(name).Append(" ==\n");
			List<string> lines=new List<string>();
			StringBuilder line=new StringBuilder();
			if(root.IsClickable){
				lines.Add("[click "+SelectorOf(root)+"] (the whole "+(root==active ? "screen" : "dialog")+")");
			}
			Render(root,line,lines);
			Flush(line,lines);
			foreach(string l in lines){
				sb.Append("  ").Append(l).Append('\n');
			}
		}
		if(sb.Length==0){
			sb.Append("(nothing shown)\n");
		}
		return sb.ToString();
	}
	
	private static void Render(Element e,StringBuilder line,List<string> lines){
		foreach(object node in e.ContentNodes){
			string text=node as string;
			if(text!=null){
				AppendText(line,text);
				continue;
			}
			Element c=(Element)node;
			if(c.Tag=="style" || c.Tag=="script" || c.Tag=="head" || !IsShown(c)){
				continue;
			}
			if(IsImageMark(c)){
				AppendText(line,"(div."+c.className+")");
				continue;
			}
			if(c.Tag=="input" || c.Tag=="textarea"){
				Flush(line,lines);
				string label="[type "+SelectorOf(c)+"] value=\""+c.value+"\"";
				if(c.IsClickable){
					label+=" (clickable)";
				}
				lines.Add(label);
				continue;
			}
			if(c.IsClickable){
				Flush(line,lines);
				StringBuilder inner=new StringBuilder();
				FlatText(c,inner);
				string label=Collapse(inner.ToString());
				if(label.Length==0){
					string color=c.style.backgroundColor.TrimEnd(';');
					label="("+c.Tag+(c.className.Length>0 ? "."+c.className : "")+(color.Length>0 ? " "+color : "")+")";
				}
				lines.Add("[click "+SelectorOf(c)+"] "+label);
				RenderClickablesIn(c,lines);
				continue;
			}
			bool block=c.Style.Computed.Display==DisplayType.Block || c.Style.Computed.Position==PositionType.Absolute;
			if(block){
				Flush(line,lines);
			}
			Render(c,line,lines);
			if(block){
				Flush(line,lines);
			}
		}
	}
	
	private static void RenderClickablesIn(Element e,List<string> lines){
		foreach(Element c in e.childNodes){
			if(!IsShown(c)){
				continue;
			}
			if(c.IsClickable){
				StringBuilder inner=new StringBuilder();
				FlatText(c,inner);
				lines.Add("[click "+SelectorOf(c)+"] "+Collapse(inner.ToString()));
			}
			RenderClickablesIn(c,lines);
		}
	}
	
	private static void FlatText(Element e,StringBuilder sb){
		foreach(object node in e.ContentNodes){
			string text=node as string;
			if(text!=null){
				sb.Append(' ').Append(text);
				continue;
			}
			Element c=(Element)node;
			if(IsShown(c) && IsImageMark(c)){
				sb.Append(" (div.").Append(c.className).Append(')');
			}else if(IsShown(c)){
				bool sung=c.className=="ui-lyrics-word-on"; // the lyric word being sung (ScreenKaraoke), in brackets
				sb.Append(sung ? " [" : "");
				FlatText(c,sb);
				sb.Append(sung ? "]" : "");
			}
		}
	}
	
	/// <summary>An empty div drawn as a picture by its class (e.g. the list's tick, class listview-tick-img; a piano tile's
	/// piano-key-char / piano-key-hold / piano-key-hold-grey): printed by its class.</summary>
	private static bool IsImageMark(Element e){
		return e.Tag=="div" && (e.className.EndsWith("-img") || e.className.StartsWith("piano-key-")) && !e.ContentNodes.GetEnumerator().MoveNext();
	}
	
	private static void AppendText(StringBuilder line,string text){
		string t=Collapse(text);
		if(t.Length==0){
			return;
		}
		if(line.Length>0){
			line.Append(' ');
		}
		line.Append(t);
	}
	
	private static string Collapse(string text){
		return string.Join(" ",text.Split(new char[]{' ','\t','\r','\n'},StringSplitOptions.RemoveEmptyEntries));
	}
	
	private static void Flush(StringBuilder line,List<string> lines){
		if(line.Length>0){
			lines.Add(line.ToString());
			line.Clear();
		}
	}
	
}
