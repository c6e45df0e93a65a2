// The main scene's bottling and warehouse part.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneBuilder
{
	static partial void BuildBottling(GameObject managers)
	{
		// The bottling screen's bottle button (a push button inside) and upgrades button.
		var bottling = s_screenObjects["SCREEN_BOTTLING"];
		var bottleButton = Child(bottling, "BottleButton", GameType("BottlerButton"));
		Child(bottleButton, "BottlePushButton", GameType("PushButton"));
		Glue(bottleButton, "RectTransform", "BOTTLER_BOTTLE_BUTTON");
		Glue(Child(bottling, "BottleUpgrades"), "RectTransform", "BOTTLER_BOTTLE_UPGRADES");
	}
}
