using System;
using UnityEngine;


namespace PowerUI.Css{
	public class TextDecorationInfo{
		/// <summary>The final colour this decoration will use.</summary>
		public Color Colour;
		/// <summary>The base colour, typically the colour of the text.</summary>
		public Color BaseColour;
		/// <summary>The decoration type (overline/underline/strikethrough).</summary>
		public TextLineType Type;
		/// <summary>True if the colour's been set so far (by text-decoration-color). Otherwise it's black.</summary>
		public bool ColourOverride;
		
		
		public TextDecorationInfo(TextLineType type){
			Type=type;
		}
		
		/// <summary>Sets the colour for this decoration.</summary>
		public void SetColour(Color colour){
			ColourOverride=true;
			BaseColour=colour;
			Colour=colour;
		}
		
		/// <summary>Adds a colour over this decoration.</summary>
		public void SetOverlayColour(Color colour){
			// Multiplies from BaseColour rather than Colour, so repeated overlays don't compound;
			// e.g. base (1,0.5,0) times (0.5,0.5,0.5) gives (0.5,0.25,0).
			Colour=BaseColour * colour;
		}
		
	}
	
}
