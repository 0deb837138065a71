// Stands in for PowerUI's Wrench library (TypeData, StringReader, MLLexer) as used by StyleSheet/CssProperties in Assets/PowerUI.
using System;

namespace Wrench{
	
	/// <summary>Reflection helpers.</summary>
	public static class TypeData{
		
		public static bool IsSubclassOf(Type type,Type baseType){
			return type.IsSubclassOf(baseType);
		}
		
	}
	
	/// <summary>Reads a string one character at a time.</summary>
	public class StringReader{
		
		/// <summary>Returned past the end of the text.</summary>
		public const char NULL='\0';
		
		protected string Text;
		protected int Position;
		
		public StringReader(string text){
			Text=text ?? string.Empty;
		}
		
		public virtual char Peek(){
			return Peek(0);
		}
		
		public virtual char Peek(int offset){
			int i=Position+offset;
			if(i<0 || i>=Text.Length){
				return NULL;
			}
			return Text[i];
		}
		
		public virtual char Read(){
			char c=Peek(0);
			if(Position<Text.Length){
				Position++;
			}
			return c;
		}
		
	}
	
	/// <summary>Markup lexer. Outside Literal mode tabs and line breaks read as spaces and runs of spaces read as one.</summary>
	public class MLLexer:StringReader{
		
		/// <summary>True while reading text exactly as it is (e.g. a CSS value).</summary>
		public bool Literal;
		
		public MLLexer(string text):base(text){}
		
		private static bool IsSpace(char c){
			return c==' ' || c=='\t' || c=='\r' || c=='\n';
		}
		
		public override char Peek(int offset){
			char c=base.Peek(offset);
			if(!Literal && IsSpace(c)){
				return ' ';
			}
			return c;
		}
		
		public override char Read(){
			char c=base.Read();
			if(!Literal && IsSpace(c)){
				// Collapse the run of spaces:
				while(IsSpace(base.Peek(0))){
					Position++;
				}
				return ' ';
			}
			return c;
		}
		
	}
	
}
