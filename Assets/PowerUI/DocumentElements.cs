using System.Collections.Generic;


namespace PowerUI{
	/// <summary>
	/// An enumerable that lets you quickly iterate over all elements in a Document.
	/// </summary>
	public class DocumentElements : IEnumerable<Element>{
		
		/// <summary>The document we're iterating over.</summary>
		public Document Document;
		/// <summary>Set to skip an element and all its children.</summary>
		public bool SkipChildren;
		
		
		public DocumentElements(Document document){
			Document=document;
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator(){
			return GetEnumerator();
		}
		
		
		/// <summary>A generic element iterator.</summary>
		public IEnumerable<Element> IterateThrough(Element element){
			
			yield return element;
			
			// Checked after the yield, so a caller sets SkipChildren while handling this element
			// inside its foreach; resetting it limits the skip to this one subtree.
			if(SkipChildren){
				SkipChildren=false;
				yield break;
			}
			
			if(element.childNodes!=null){
				
				List<Element> children=element.childNodes;
				// Count is read once, so children appended during iteration are not visited.
				int childCount=children.Count;
				
				for(int i=0;i<childCount;i++){
					foreach(Element e in IterateThrough(children[i])){
						yield return e;
					}
				}
			}
			
		}
		
		/// <summary>Typical GetEnumerator, just to support foreach. The Element iterator is defined above.</summary>
		public IEnumerator<Element> GetEnumerator(){
			
			foreach(Element e in IterateThrough(Document.html)){
				yield return e;
			}
			
		}
		
	}
	
}
