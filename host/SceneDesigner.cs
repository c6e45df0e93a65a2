// The main scene's designer and sharing part.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneBuilder
{
	static partial void BuildDesigner(GameObject managers)
	{
		// The designer's 3D bottle, which the designer screen finds by name.
		Root("Bottle Holder");
		Child(s_screenObjects["SCREEN_LABEL_DESIGNER"], "SymbolEditor", GameType("SymbolEditorPanel"));
	}
}
