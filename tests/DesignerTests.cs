/*
 * End-to-end tests of the bottle designer and of the 2D geometry helpers behind the label and the
 * bottle mesh. The designer tests drive the running game through GameRun with typed commands. They
 * read back what it printed on standard output and the designs it copied, which show up as
 * "Clipboard: " lines in the log from standard error. Copied, Colour and Layers turn those lines
 * into JSON and comparable strings. The last four tests call PathClipper, PathExtruder,
 * MeshTessellator and Polygon2D directly, with no game process.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class DesignerTests
{
	// The designs the clipboard stand-in was given, in order: each a recipe's JSON.
	static List<JsonElement> Copied(GameRun run)
	{
		// The prefix "Clipboard: " is 11 characters long, so Substring(11) leaves only the JSON.
		// The list keeps the order in which the copies were made, so copies[0] is the first copy.
		return run.Log.Split('\n').Where(l => l.StartsWith("Clipboard: "))
			.Select(l => JsonDocument.Parse(l.Substring(11)).RootElement).ToList();
	}

	static string Colour(JsonElement recipe, string field)
	{
		var c = recipe.GetProperty(field);
		// Each channel is rounded to three decimals so that byte-derived floats compare as text.
		// For example, the default bottle #784F17FF gives 120/255, 79/255 and 23/255, which
		// becomes "0.471,0.310,0.090,1.000".
		return string.Join(",", new[] { "r", "g", "b", "a" }.Select(k => c.GetProperty(k).GetSingle().ToString("F3")));
	}

	static JsonElement[] Layers(JsonElement recipe)
	{
		// The label is stored as a JSON string inside the recipe's JSON, so it has to be parsed a
		// second time before its "_layers" array can be read.
		var label = JsonDocument.Parse(recipe.GetProperty("_labelSymbolString").GetString()).RootElement;
		return label.GetProperty("_layers").EnumerateArray().ToArray();
	}

	// Beer cards on the main screen: #0 IPA, #1 Stout, #2 Pale Ale, #3 Lager.
	const string OpenLager = "call RecipeListItem#3.ShowBottleDesignScreen";

	[Fact]
	public void OpeningTheDesignerForABeerCountsTheTimeSpentInIt()
	{
		var run = GameRun.Start("wait 3", OpenLager, "wait 61", "show", "quit");

		// The first "show" prints the top screen, so the output begins with the designer. The 61
		// seconds of waiting are reported as whole minutes.
		Assert.StartsWith("SCREEN_DESIGNER", run.Output);
		Assert.Contains("DesignerTime: 1 minute", run.Output);
	}

	[Fact]
	public void AFinishedResearchIsDesignedAndFinalisedOntoTheBeer()
	{
		var run = GameRun.Start("wait 3", "call BreweryManager.DisableTutorial", "push SCREEN_RESEARCH", "call ScrollRectGridSnap.ScrollToIx 0",
			"wait 1", "tap StartResearch", "tap TweakBubble", "tap TweakBubble", "tap TweakBubble", "wait 1",
			"call RecipeBoostStageListItem#0.StopBoostDial", "wait 1", "call RecipeBoostStageListItem#1.StopBoostDial", "wait 1",
			"call RecipeBoostStageListItem#2.StopBoostDial", "wait 1", "tap ConfirmRecipe", "tap SpeedUpResearch", "tap SkipWithCaps",
			"wait 1", "tap ShowResearchComplete", "inspect _posterPreview", "tap DesignBottle", "wait 1", "show", "push SCREEN_BOTTLE_COLOR",
			"call ScrollRectGridSnap.AutoScrollToIx 3", "wait 1", "pop", "tap SaveDesign", "wait 6", "show", "pop", "wait 1",
			"call RecipeListItem#3.CopyCustomisationToClipboard", "quit");

		// The first output line comes from "inspect _posterPreview", which shows that the
		// research-complete poster has a texture before the designer opens.
		Assert.EndsWith("texture True", run.Output.Split('\n')[0]);
		// Splitting on "SCREEN_" leaves, at indexes 1 and 2, the screen names printed by the two
		// "show" commands, in order.
		string[] shows = run.Output.Split("SCREEN_");
		Assert.StartsWith("DESIGNER", shows[1]);
		Assert.StartsWith("RECIPE_UPGRADED", shows[2]);
		var beer = Copied(run).Single();
		Assert.Equal(1, beer.GetProperty("_level").GetInt32());
		// Swatch index 3 on the bottle-colour screen is the colour expected here. It is the same
		// colour that PickedBottleAndCapSwatchesRecolourTheDesign expects.
		Assert.Equal("0.165,0.298,0.549,1.000", Colour(beer, "_bottleColor"));
	}

	[Fact]
	public void PickedBottleAndCapSwatchesRecolourTheDesign()
	{
		var run = GameRun.Start("wait 3", OpenLager, "push SCREEN_BOTTLE_COLOR", "show",
			"call ScrollRectGridSnap.AutoScrollToIx 3", "wait 1", "tap BottleColourDone",
			"push SCREEN_CAP_DESIGNER", "call ScrollRectGridSnap.AutoScrollToIx 2", "wait 1", "tap CapColourDone",
			"tap CopyDesign", "quit");

		// The bottle-colour screen reports the beer's starting colour as hex RGBA before a swatch
		// is picked.
		Assert.Contains("BottleColourDefault: #784F17FF", run.Output);
		var design = Copied(run).Single();
		Assert.Equal("0.165,0.298,0.549,1.000", Colour(design, "_bottleColor"));
		Assert.Equal("0.753,0.224,0.169,1.000", Colour(design, "_capColor"));
	}

	[Fact]
	public void LabelLayersAreAddedEditedReorderedDeletedAndReverted()
	{
		var run = GameRun.Start("wait 3", OpenLager, "push SCREEN_LABEL_DESIGNER",
			"call SymbolDecalListItem#1.Select", "drag Decal(Clone) LabelDrop", "tap DeleteLayer",
			"call SymbolDecalListItem#2.Select", "drag LayerRow(Clone) LayerBin",
			"call SymbolDecalTypeListItem#1.Select", "call SymbolDecalListItem#0.Select", "tap LabelSwatch(Clone)", "call Slider#0.set_value 1",
			"tap LayerDown", "call SymbolLayerListItem#0.SelectLayer", "tap LabelSwatch(Clone)", "tap FlipLayerH",
			"pop", "tap CopyDesign",
			"push SCREEN_LABEL_DESIGNER", "call SymbolDecalListItem#2.Select",
			"call SymbolDecalTypeListItem#0.Select", "call SymbolDecalListItem#2.Select", "tap LabelRevert", "pop", "tap CopyDesign", "quit");

		var copies = Copied(run);
		var layers = Layers(copies[0]);
		// The square stays where it was added as a decal is dragged onto the label; a decal takes no colour.
		Assert.Equal(new[] { "HOP", "SQUARE" }, layers.Select(l => l.GetProperty("_decalId").GetString()));
		Assert.Equal(1, layers[0].GetProperty("_effect").GetInt32());
		// Tapping a swatch while a decal layer is selected fails because the swatch is inactive,
		// which is why layer 0 keeps its white colour.
		Assert.Contains("no active object: LabelSwatch(Clone)", run.Output);
		// The designer opens again on the decals tab it was left on, which has two decals.
		Assert.EndsWith("no active component: SymbolDecalListItem#2", run.Output.Trim());
		Assert.Equal("1.000,1.000,1.000,1.000", Colour(layers[0], "_color"));
		Assert.Equal("0.961,0.914,0.784,1.000", Colour(layers[1], "_color"));
		// After FlipLayerH, the x scale of the square layer is negative. Together with m13, this
		// also shows the layer moved when it was reordered and edited.
		Assert.Equal(-2f, layers[1].GetProperty("_matrix").GetProperty("m00").GetSingle());
		Assert.Equal(-0.5f, layers[1].GetProperty("_matrix").GetProperty("m13").GetSingle());
		// Tapping LabelRevert undoes the new layer added in the second session, so both copies
		// carry the same label text.
		Assert.Equal(copies[0].GetProperty("_labelSymbolString").GetString(), copies[1].GetProperty("_labelSymbolString").GetString());
	}

	[Fact]
	public void ALabelLayerIsMovedByOneFingerAndScaledAndTurnedByTwo()
	{
		var run = GameRun.Start("wait 3", OpenLager, "push SCREEN_LABEL_DESIGNER", "call SymbolDecalListItem#1.Select", "pop", "tap CopyDesign",
			"push SCREEN_LABEL_DESIGNER", "drag SymbolEditor LayerBin", "pop", "tap CopyDesign",
			"push SCREEN_LABEL_DESIGNER", "pinch SymbolEditor 2 90", "pop", "tap CopyDesign", "quit");

		var matrices = Copied(run).Select(c => Layers(c).Single().GetProperty("_matrix")).ToList();
		// A one-finger drag on the editor changes the layer's y translation (m13) and leaves x
		// (m03) unchanged.
		Assert.Equal(matrices[0].GetProperty("m03").GetSingle(), matrices[1].GetProperty("m03").GetSingle());
		Assert.NotEqual(matrices[0].GetProperty("m13").GetSingle(), matrices[1].GetProperty("m13").GetSingle());
		Assert.Equal(2f, matrices[1].GetProperty("m00").GetSingle());
		// The pinch with factor 2 and a 90-degree turn moves the layer's scale out of m00 and into
		// m01. Both values are compared to three decimals to absorb rounding in the rotation.
		Assert.Equal(0f, matrices[2].GetProperty("m00").GetSingle(), 3);
		Assert.Equal(1f, matrices[2].GetProperty("m01").GetSingle(), 3);
	}

	[Fact]
	public void CancellingAsksAndKeepsTheBeerSavingKeepsTheDesignThroughARestart()
	{
		string dir = GameRun.NewSaveDir();
		var run = GameRun.StartIn(dir, "wait 3", "call BreweryManager.DisableTutorial", OpenLager, "push SCREEN_BOTTLE_COLOR",
			"call ScrollRectGridSnap.AutoScrollToIx 3", "wait 1", "pop", "tap CancelDesign", "show", "tap Action1", "show",
			"tap CancelDesign", "tap Action0", "call RecipeListItem#3.CopyCustomisationToClipboard",
			OpenLager, "push SCREEN_BOTTLE_COLOR", "call ScrollRectGridSnap.AutoScrollToIx 3", "wait 1", "pop",
			"push SCREEN_LABEL_DESIGNER", "call SymbolDecalListItem#2.Select", "pop", "tap SaveDesign", "quit");
		var again = GameRun.StartIn(dir, "wait 3", "call RecipeListItem#3.CopyCustomisationToClipboard", "quit");

		// The segment after the first designer show holds the undo prompt. After Action1 closes
		// that prompt, the next show has no message.
		string[] shows = run.Output.Split("SCREEN_DESIGNER");
		Assert.Contains("Message: Undo all changes to this bottle?", shows[1]);
		Assert.DoesNotContain("Message:", shows[2]);
		// Confirming the cancel with Action0 drops the picked swatch, so the beer keeps its
		// default colour #784F17FF.
		Assert.Equal("0.471,0.310,0.090,1.000", Colour(Copied(run).Single(), "_bottleColor"));
		// The second run uses the same save folder, so the design saved in the first run comes
		// back after the restart.
		var restored = Copied(again).Single();
		Assert.Equal("0.165,0.298,0.549,1.000", Colour(restored, "_bottleColor"));
		Assert.Equal("STAR", Layers(restored).Single().GetProperty("_decalId").GetString());
	}

	[Fact]
	public void ACopiedDesignPastedOntoAnotherBeerGivesItTheSameDesign()
	{
		var run = GameRun.Start("wait 3", OpenLager, "push SCREEN_LABEL_DESIGNER", "call SymbolDecalListItem#2.Select", "pop",
			"push SCREEN_BOTTLE_COLOR", "call ScrollRectGridSnap.AutoScrollToIx 3", "wait 1", "pop", "tap CopyDesign",
			"tap CancelDesign", "tap Action0", "call RecipeListItem#1.ShowBottleDesignScreen", "tap PasteDesign", "tap Action0",
			"tap SaveDesign", "call RecipeListItem#1.CopyCustomisationToClipboard", "quit");

		var copies = Copied(run);
		// The second copy comes from card #1, the Stout, after PasteDesign and its confirmation.
		// It must match the Lager's copied colour and its star layer.
		Assert.Equal("RECIPE_STOUT", copies[1].GetProperty("_id").GetString());
		Assert.Equal(Colour(copies[0], "_bottleColor"), Colour(copies[1], "_bottleColor"));
		Assert.Equal("STAR", Layers(copies[1]).Single().GetProperty("_decalId").GetString());
	}

	[Fact]
	public void ThePreviewBottleFollowsTheDesignAndTurns()
	{
		var run = GameRun.Start("wait 3", OpenLager, "drag BottleTouchArea ViewRight", "inspect BottleTurntable", "inspect BottleLiquid", "push SCREEN_BOTTLE_COLOR",
			"call ScrollRectGridSnap.AutoScrollToIx 3", "wait 1", "inspect BottleGlass", "pop",
			"tap ViewLeft", "wait 2", "inspect DesignBottle", "tap ViewRight", "wait 2", "inspect DesignBottle", "quit");

		// The drag on the bottle turns the turntable away from its zero rotation. The liquid keeps
		// the beer's colour while the glass takes the picked swatch.
		Assert.DoesNotContain("BottleTurntable: position (0.00, 0.00, 0.00) rotation (-0.00, 0.00, 0.00)", run.Output);
		Assert.Contains("BottleLiquid: position (0.00, 0.00, 0.00) rotation (-0.00, 0.00, 0.00) colour RGBA(0.878, 0.690, 0.251, 1.000)", run.Output);
		Assert.Contains("BottleGlass: position (0.00, 0.00, 0.00) rotation (-0.00, 0.00, 0.00) colour RGBA(0.165, 0.298, 0.549, 1.000) texture True", run.Output);
		// Tapping ViewLeft and then ViewRight turns the display bottle to 280 and then 80 degrees
		// about y, with two seconds allowed for each turn.
		Assert.Contains("DesignBottle: position (0.00, 0.00, 0.00) rotation (-0.00, 280.00, 0.00)", run.Output);
		Assert.Contains("DesignBottle: position (0.00, 0.00, 0.00) rotation (-0.00, 80.00, 0.00)", run.Output);
	}

	[Fact]
	public void PalettesGiveTheBeersTheirBottlesAndTheDefaultCap()
	{
		var run = GameRun.Start("wait 3", "call RecipeListItem#0.CopyCustomisationToClipboard", "call RecipeListItem#0.ShowBottleDesignScreen",
			"push SCREEN_CAP_DESIGNER", "show", "quit");

		// The IPA's palette gives a bottle with an alpha below 1. The cap screen starts from the
		// shared default cap colour.
		Assert.Equal("0.847,0.910,0.941,0.690", Colour(Copied(run).Single(), "_bottleColor"));
		Assert.Contains("CapColourDefault: #D4A017FF", run.Output);
	}

	[Fact]
	public void ABeerPosterIsSharedAsAnImageInTheSaveFolderAndClosed()
	{
		var run = GameRun.Start("wait 3", "call RecipeListItem#3.ShowShareScreen", "inspect SharePoster", "show", "tap ShareButton",
			"tap ShareClose", "wait 1", "show", "quit");

		Assert.EndsWith("texture True", run.Output.Split('\n')[0]);
		string[] shows = run.Output.Split("SCREEN_MAIN");
		Assert.Contains("ShareMessage: Share your beer", shows[1]);
		Assert.DoesNotContain("ShareMessage", shows[2]);
		// The image is written into the save folder that GameRun passed as GAME_DATA_DIR, and the
		// share log line names that exact path.
		string file = Path.Combine(run.SaveDir, "share.png");
		Assert.Contains("NativeShare: Try my new beer: Classic Lager! | " + file, run.Log);
		Assert.True(new FileInfo(file).Length > 0);
	}

	// ------------------------------------------------------
	static List<Vector2> Square(float min, float max)
	{
		return new List<Vector2> { new Vector2(min, min), new Vector2(max, min), new Vector2(max, max), new Vector2(min, max) };
	}

	[Fact]
	public void ClippingTwoSquaresLeavesTheirOverlap()
	{
		var clipper = new PathClipper();
		clipper.AddPath(Square(0f, 2f), PathClipper.PathType.Subject);
		clipper.AddPath(Square(1f, 3f), PathClipper.PathType.Clip);

		var overlap = clipper.DoClip(PathClipper.ClipType.Intersection).Single();

		// Both point lists are sorted by x and then by y. This makes the comparison ignore which
		// vertex the clipped polygon starts from and which way it winds.
		Assert.Equal(Square(1f, 2f).OrderBy(p => p.x).ThenBy(p => p.y), overlap.OrderBy(p => p.x).ThenBy(p => p.y));
	}

	[Fact]
	public void OffsettingASquareGrowsItByTheDelta()
	{
		var extruder = new PathExtruder();
		extruder.AddPath(Square(0f, 2f), PathExtruder.PathType.PolygonSquare);

		var grown = extruder.DoExtrude(0.5f).Single();

		// Growing the 0..2 square by 0.5 gives the range -0.5..2.5 on each axis. The check is made
		// to two decimals.
		Assert.Equal(-0.5f, grown.Min(p => p.x), 2);
		Assert.Equal(2.5f, grown.Max(p => p.y), 2);
	}

	[Fact]
	public void TessellatingASquareGivesTwoTrianglesOnTheGround()
	{
		var tessellator = new MeshTessellator();
		tessellator.AddPath(Square(0f, 2f), MeshTessellator.PathType.Polygon);
		var vertices = new List<Vector3>();
		var indices = new List<int>();

		Assert.True(tessellator.DoTesselation(vertices, new List<Vector2>(), indices));
		Assert.Equal(6, indices.Count);
		// Each cross product has twice its triangle's area. Two triangles covering the 2 by 2
		// square have an area of 2 each, so their cross products are 4 each, and the sum is 8.
		Assert.Equal(8f, Enumerable.Range(0, 2).Sum(t => Vector3.Cross(vertices[indices[t * 3 + 1]] - vertices[indices[t * 3]], vertices[indices[t * 3 + 2]] - vertices[indices[t * 3]]).magnitude));

		// Into a mesh, each time into the first submesh with no triangles, whose index comes back.
		var mesh = new Mesh();
		// The mesh starts with no triangles, so the first call fills submesh 0 and the second call
		// fills submesh 1.
		Assert.Equal(0, tessellator.Tessellate(mesh));
		Assert.Equal(1, tessellator.Tessellate(mesh));
		Assert.Equal(6, mesh.GetTriangles(1).Length);
	}

	[Fact]
	public void ExtrudingAColouredOutlineRaisesWallsColouredByTheirCorners()
	{
		var polygon = new Polygon2D();
		polygon.SetPath(Square(0f, 2f), new Polygon2D.Vertex(Vector2.zero, 0f, Color.red));
		polygon.vertices[1] = new Polygon2D.Vertex(Vector2.zero, 0f, Color.blue);
		var tessellator = new MeshTessellator();
		tessellator.AddPolygon(polygon, MeshTessellator.PathType.Polygon);
		var vertices = new List<Vector3>();
		var colours = new List<Color32>();

		tessellator.DoExtrude(1f, vertices, new List<Vector2>(), new List<int>(), colours);

		// Each of the square's four edges becomes a wall with four vertices, giving 16. Vertex 1
		// is corner (0,0) raised to height 1 on y, so the outline lies in the ground plane.
		Assert.Equal(16, vertices.Count);
		Assert.Equal(new Vector3(0f, 1f, 0f), vertices[1]);
		// The first wall runs from corner 0 (red) to corner 1 (blue). Its bottom and top vertices
		// at each corner take that corner's colour.
		Assert.Equal(new Color32[] { Color.red, Color.red, Color.blue, Color.blue }, colours.Take(4));

		// An outline without vertex data gives white walls, a color for every vertex.
		tessellator.Clear();
		tessellator.AddPath(Square(0f, 2f), MeshTessellator.PathType.Polygon);
		tessellator.DoExtrude(1f, vertices, new List<Vector2>(), new List<int>(), colours);
		Assert.Equal(vertices.Count, colours.Count);
		Assert.Equal((Color32)Color.white, colours.Last());
	}
}
