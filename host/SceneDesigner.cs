// The main scene's designer and sharing part: the colour palettes, the label decals and their
// renderer, the designer's bottle, the colour, cap and label screens, the recipe cards that open
// the designer, and the share overlay with its poster screen, canvas and camera.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneBuilder
{
	static partial void BuildDesigner(GameObject managers)
	{
		var palettes = DesignList("ColorPalette");
		foreach (var p in new[] { "COLS_BOTTLE:palette_bottle", "COLS_CAP:palette_cap", "COLS_LABEL:palette_label" })
		{
			var palette = Activator.CreateInstance(GameType("ColorPalette"));
			SetField(palette, "_id", p.Split(':')[0]);
			SetField(palette, "_csv", Data(p.Split(':')[1] + ".csv"));
			palettes.Add(palette);
		}
		Set(managers, "ColorPaletteManager", "_palettes", palettes);

		// The label decals (blank art) and the renderer that draws labels with its own camera.
		var decals = DesignList("SymbolDecal");
		foreach (var d in new[] { "CIRCLE:Primitive", "SQUARE:Primitive", "STAR:Primitive", "HOP:Decal", "BARLEY:Decal" })
		{
			var decal = Activator.CreateInstance(GameType("SymbolDecal"));
			SetField(decal, "_id", d.Split(':')[0]);
			SetField(decal, "_type", Enum.Parse(GameType("SymbolDecalType"), d.Split(':')[1]));
			SetField(decal, "_sprite", Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f)));
			decals.Add(decal);
		}
		Set(managers, "SymbolManager", "_decals", decals);
		var symbolRenderer = Root("SymbolRenderer", typeof(Camera), GameType("SymbolRenderer"));
		Set(symbolRenderer, "SymbolRenderer", "_camera", symbolRenderer.GetComponent<Camera>());
		Set(managers, "SymbolManager", "_symbolRenderer", symbolRenderer.GetComponent(GameType("SymbolRenderer")));

		// The designer's bottle, found by name: glass, liquid and cap meshes and the hotspots, on a
		// turntable; the preview follows the design recipe.
		var holder = Root("Bottle Holder", GameType("BottlePreviewScreen"));
		var turntable = Child(holder, "BottleTurntable", GameType("BottleRotateObject"));
		var bottle = Child(turntable, "DesignBottle");
		Set(turntable, "BottleRotateObject", "_bottle", bottle.transform);
		DrawnBottle(bottle, "Bottle");
		Glue(bottle, "BottleRenderer", "PREVIEW_BOTTLE_RENDERER");

		var designer = s_screenObjects["SCREEN_DESIGNER"];
		foreach (var hotspot in new[] { "Cap", "Neck", "Label" })
		{
			Set(designer, "BottleDesignerScreen", "hotspot" + hotspot + "Pos", Child(bottle, "Hotspot" + hotspot));
		}
		DesignButtons(designer, "BottleDesignerScreen", "SaveDesign:SaveChanges", "CancelDesign:RevertChanges",
			"CopyDesign:CopyCustomisationToClipboard", "PasteDesign:PasteCustomisationFromClipboard");
		StatLabel(designer, "DesignerTime", "LIFETIME.STAT_BOTTLE_DESIGNER_TIME");
		var touchArea = Child(designer, "BottleTouchArea", typeof(Image), GameType("BottleRotateController"));
		Set(touchArea, "BottleRotateController", "_target", turntable.GetComponent(GameType("BottleRotateObject")));
		var views = Child(designer, "BottleViews", GameType("BottleCameraControl"));
		Set(views, "BottleCameraControl", "_rotateController", touchArea.GetComponent(GameType("BottleRotateController")));
		DesignButtons(views, "BottleCameraControl", "ViewLeft:RotateLeft", "ViewRight:RotateRight", "ViewCentre:RotateCenter");
		((RectTransform)views.transform.Find("ViewLeft")).anchoredPosition = new Vector2(-400f, 0f);
		((RectTransform)views.transform.Find("ViewRight")).anchoredPosition = new Vector2(400f, 0f);

		DesignColourScreen("SCREEN_BOTTLE_COLOR", "BottleColorScreen", "COLS_BOTTLE", "Bottle");
		DesignColourScreen("SCREEN_CAP_DESIGNER", "CapDesignerScreen", "COLS_CAP", "Cap");
		BuildDesignLabels();
		BuildDesignCards();
		BuildDesignShare();
	}

	// ------------------------------------------------------
	// A bottle drawn by its recipe's design: glass, liquid and cap meshes.
	static Component DrawnBottle(GameObject go, string prefix)
	{
		var renderer = go.AddComponent(GameType("BottleRenderer"));
		foreach (var part in new[] { "Glass:_bottleMeshRenderer", "Liquid:_liquidMeshRenderer", "Cap:_capMeshRenderer" })
		{
			var mesh = new GameObject(prefix + part.Split(':')[0], typeof(MeshFilter), typeof(MeshRenderer));
			mesh.transform.SetParent(go.transform, false);
			SetField(renderer, part.Split(':')[1], mesh.GetComponent<MeshRenderer>());
		}
		return renderer;
	}

	static IList DesignList(string typeName)
	{
		return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(GameType(typeName)));
	}

	// Buttons under the parent, each "Name:Method" calling a public method of the parent's component.
	static void DesignButtons(GameObject parent, string typeName, params string[] buttons)
	{
		foreach (var b in buttons)
		{
			Press(parent, b.Split(':')[0], parent.GetComponent(GameType(typeName)), b.Split(':')[1]);
		}
	}

	static Component DesignTemplate(string name, string typeName, params Type[] types)
	{
		return Template(name, types).AddComponent(GameType(typeName));
	}

	// A list under the parent: the list component on its own object, the items under "<name>Items".
	static GameObject DesignListObject(GameObject parent, string name, string listType, Component template, params Type[] types)
	{
		var go = Child(parent, name, types);
		var list = go.AddComponent(GameType(listType));
		SetField(list, "_listContent", Child(go, name + "Items").transform);
		SetField(list, "_itemPrefab", template);
		return go;
	}

	// A swatch list in a snapping scroll view: the swatch in the middle is the picked colour.
	static Component DesignColours(GameObject parent, string name, string paletteId, bool snap)
	{
		var swatch = DesignTemplate(name.Replace("Colours", "Swatch"), "ColorListItem", typeof(Image));
		SetField(swatch, "_graphic", swatch.GetComponent<Image>());
		var go = snap ? Child(parent, name, typeof(ScrollRect), GameType("ScrollRectGridSnap")) : Child(parent, name);
		var content = Child(go, name + "Items", typeof(GridLayoutGroup));
		content.GetComponent<GridLayoutGroup>().spacing = new Vector2(10f, 10f);
		if (snap)
		{
			SetField(go.GetComponent<ScrollRect>(), "_content", content.transform);
		}
		var list = go.AddComponent(GameType("ColorList"));
		SetField(list, "_listContent", content.transform);
		SetField(list, "_itemPrefab", swatch);
		SetField(list, "_paletteId", paletteId);
		return list;
	}

	static void DesignColourScreen(string screenId, string typeName, string paletteId, string name)
	{
		var screen = s_screenObjects[screenId];
		var list = DesignColours(screen, name + "Colours", paletteId, true);
		Set(screen, typeName, "_colorList", list);
		Set(screen, typeName, "_colorSelector", list.GetComponent(GameType("ScrollRectGridSnap")));
		DesignButtons(screen, typeName, name + "ColourDone:ConfirmChanges", name + "ColourRevert:RevertChanges");
		Label(screen, name + "ColourDefault", "{t:DEFAULT_" + name.ToUpperInvariant() + "_COLOR}");
	}

	// ------------------------------------------------------
	// The label editor: decal-type tabs, the decals of the chosen type, the layer rows (top layer
	// first) and the label palette (while the selected layer takes a colour), beside the preview
	// with its layer gestures and the layer buttons.
	static void BuildDesignLabels()
	{
		var screen = s_screenObjects["SCREEN_LABEL_DESIGNER"];
		DesignButtons(screen, "LabelDesignerScreen", "LabelRevert:RevertChanges");
		var editor = Child(screen, "SymbolEditor", typeof(RawImage), GameType("TouchGestures"), GameType("SymbolEditorPanel"));

		var tab = DesignTemplate("DecalTab", "SymbolDecalTypeListItem", typeof(Toggle));
		SetField(tab, "_toggle", tab.GetComponent<Toggle>());
		SetField(tab, "_nameLabel", Text(tab.gameObject, "DecalTabName"));
		EngineHost.AddPersistentCall(tab.GetComponent<Toggle>().onValueChanged, tab, "ToggleSelection");
		var tabs = DesignListObject(screen, "DecalTabs", "SymbolDecalTypeList", tab, typeof(ToggleGroup));

		var decal = DesignTemplate("Decal", "SymbolDecalListItem", typeof(Image), typeof(Button), GameType("DraggableItem"));
		SetField(decal, "_decalIcon", decal.GetComponent<Image>());
		EngineHost.AddPersistentCall(decal.GetComponent<Button>().onClick, decal, "Select");
		var decalList = DesignListObject(screen, "Decals", "SymbolDecalList", decal);
		SetField(decalList.GetComponent(GameType("SymbolDecalList")), "_decalTypeList", tabs.GetComponent(GameType("SymbolDecalTypeList")));

		var row = DesignTemplate("LayerRow", "SymbolLayerListItem", typeof(Toggle), typeof(Image), GameType("DraggableItem"));
		SetField(row, "_selectedToggle", row.GetComponent<Toggle>());
		EngineHost.AddPersistentCall(row.GetComponent<Toggle>().onValueChanged, row, "SelectLayerToggle");
		SetField(row, "_icon", Child(row.gameObject, "LayerIcon", typeof(Image)).GetComponent<Image>());
		SetField(row, "_maskDisplay", Child(row.gameObject, "MaskMark", typeof(Image)).GetComponent<Image>());
		var mask = Child(row.gameObject, "MaskSwitch", typeof(Slider), GameType("SlideToggle")).GetComponent(GameType("SlideToggle"));
		SetField(mask, "_onToggedOn", new UnityEngine.Events.UnityEvent());
		SetField(mask, "_onToggedOff", new UnityEngine.Events.UnityEvent());
		SetField(row, "_maskToggle", mask);
		var layers = DesignListObject(screen, "Layers", "SymbolLayerList", row, typeof(ScrollRect), typeof(ToggleGroup));
		var layerList = layers.GetComponent(GameType("SymbolLayerList"));
		SetField(layerList, "_reverseOrder", true);
		SetField(layers.GetComponent<ScrollRect>(), "_content", layers.transform.Find("LayersItems"));

		Set(editor, "SymbolEditorPanel", "_colorList", DesignColours(ShowWhen(screen, "LabelPalette", "COLOR_PALETTE_ACTIVE", true), "LabelColours", "COLS_LABEL", false));
		Set(editor, "SymbolEditorPanel", "_decalList", decalList.GetComponent(GameType("SymbolDecalList")));
		Set(editor, "SymbolEditorPanel", "_layerList", layerList);
		Set(editor, "SymbolEditorPanel", "_previewImage", editor.GetComponent<RawImage>());
		// A decal dropped on the label adds a layer; a layer row dropped in the bin deletes it.
		DesignDrop(editor, "LabelDrop", "OnAddNewDecal", 600f);
		DesignDrop(editor, "LayerBin", "OnDeleteLayer", -600f);
		DesignButtons(editor, "SymbolEditorPanel", "FlipLayerH:FlipSelectedLayerHorizontally", "FlipLayerV:FlipSelectedLayerVertically",
			"LayerUp:MoveSelectedLayerUp", "LayerDown:MoveSelectedLayerDown", "DeleteLayer:DeleteSelectedLayer");
	}

	static void DesignDrop(GameObject editor, string name, string method, float y)
	{
		var drop = Child(editor, name, typeof(Image), GameType("DragReceiver"));
		((RectTransform)drop.transform).anchoredPosition = new Vector2(0f, y);
		var dropped = (UnityEngine.Events.UnityEventBase)Activator.CreateInstance(GameType("DraggedItemDropEvent"));
		EngineHost.AddPersistentCall(dropped, editor.GetComponent(GameType("SymbolEditorPanel")), method);
		Set(drop, "DragReceiver", "_onItemDropped", dropped);
	}

	// ------------------------------------------------------
	// The brewery's beers on the main screen: the current recipe of each prototype, each
	// card with its name and its design, share and copy buttons.
	static void BuildDesignCards()
	{
		var card = DesignTemplate("RecipeCard", "RecipeListItem");
		SetField(card, "_nameLabel", Text(card.gameObject, "RecipeName"));
		foreach (var b in new[] { "DesignBeer:ShowBottleDesignScreen", "ShareBeer:ShowShareScreen", "CopyBeerDesign:CopyCustomisationToClipboard" })
		{
			var button = Child(card.gameObject, b.Split(':')[0], typeof(Button)).GetComponent<Button>();
			EngineHost.AddPersistentCall(button.onClick, card, b.Split(':')[1]);
		}
		var cards = DesignListObject(s_screenObjects["SCREEN_MAIN"], "RecipeCards", "RecipeList", card);
		SetField(cards.GetComponent(GameType("RecipeList")), "_filter", Enum.Parse(GameType("RecipeFilter"), "IsPrototypeCurrent"));
	}

	// ------------------------------------------------------
	// The share overlay's poster and buttons; the poster screen is drawn on its own canvas by the
	// screenshot camera.
	static void BuildDesignShare()
	{
		var overlay = Canvas.transform.Find("ShareOverlay").gameObject;
		Set(overlay, "ShareController", "_previewImage", Child(overlay, "SharePoster", typeof(RawImage)).GetComponent<RawImage>());
		Label(overlay, "ShareMessage", "{loc:MENU_SHARE_TITLE}");
		DesignButtons(overlay, "ShareController", "ShareButton:Share", "ShareClose:OnCloseButton", "ShareMaximise:Maximise");

		var shareCanvas = Root("ShareCanvas", typeof(RectTransform), typeof(Canvas));
		Glue(shareCanvas, "Canvas", "CANVAS_SHARE");
		Glue(Root("ScreenshotCamera", typeof(Camera)), "Camera", "CAMERA_SCREENSHOT");
		ShowHideClips(s_screenObjects["SCREEN_SHARE"], "OnShowCompleted", "OnHideCompleted");

		// The overlay shows minimised or with its buttons, and its hide clip deactivates it.
		var overlayAnimator = overlay.AddComponent<Animator>();
		EngineHost.AddAnimatorClip(overlayAnimator, ClipLength, "OnShowCompleted", "Show");
		EngineHost.AddAnimatorClip(overlayAnimator, ClipLength, "OnShowCompleted", "ShowWithButtons");
		EngineHost.AddAnimatorClip(overlayAnimator, ClipLength, "OnHideCompleted", "!Show", "!ShowWithButtons");
	}
}
