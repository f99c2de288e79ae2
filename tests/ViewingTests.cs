/*
 * Exercises interaction after load: Android start-up, drag and touch rotation, camera panning,
 * field-of-view zoom and timed spin. It also covers selecting atoms and bonds, measuring distance
 * and angle, the wrong-count dialogs, and screen grabs on desktop and Android. Most tests open the
 * water file, then send command strings through `Host.Run` and inspect the scene, the viewer
 * fields or the shown dialog. Atoms are clicked by projecting their centres with the base class's
 * `Click`.
 */
using System;
using System.IO;
using System.Linq;
using LukeWaffel.BUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ViewingTests : ViewerTest
{
    /// <summary>
    /// Atoms hang under a shared parent, and the rotation tests read that parent's angles.
    /// </summary>
    Transform Pivot => Find("0").transform.parent;

    [Fact]
    public void AndroidStartUpOpensTheNoticeAndTurnsOffHdr()
    {
        // Reloads the scene as Android, replacing the desktop instance the constructor loaded.
        viewer = Host.Load(RuntimePlatform.Android);
        Assert.Equal("Notice for Android users", BUI.Instance.shown.header);
        Assert.False(Cam.allowHDR);
        // The notice has to be dismissed with its own Okay button before nothing is shown.
        Host.Run("press Okay");
        Assert.Null(BUI.Instance.shown);
    }

    [Fact]
    public void DraggingTurnsThePivotAndTheModelAboutTheVerticalAxis()
    {
        Open("water.xyz", Water);
        float bond = Vector3.Distance(Find("0").transform.position, Find("1").transform.position);
        Host.Run("drag 10 0");
        // A 10 px drag at factor 100 turns the pivot by 100 × 10 × Deg2Rad = 17.45 degrees. The
        // turn is negative, so the Euler y reads 342.55.
        Assert.Equal(360f - 100f * 10f * Mathf.Deg2Rad, Pivot.eulerAngles.y, 2);
        Assert.Equal(0f, Pivot.eulerAngles.x, 3);
        // An unchanged O–H distance shows the model turned rigidly rather than moving atoms apart.
        Assert.Equal(bond, Vector3.Distance(Find("0").transform.position, Find("1").transform.position), 4);
    }

    [Fact]
    public void TouchMovesTurnThePivotOnAndroid()
    {
        viewer = Host.Load(RuntimePlatform.Android);
        Open("water.xyz", Water);
        Host.Run("touch began 600 300");
        Host.Run("touch moved 610 300");
        Host.Run("touch moved 620 300");
        // The pivot turns by what the finger moved in all, 20 px.
        Assert.Equal(360f - 20f * viewer.rotSpeedMobile * Mathf.Deg2Rad, Pivot.eulerAngles.y, 2);
    }

    [Fact]
    public void ArrowKeysAndPanButtonsMoveTheCamera()
    {
        Open("water.xyz", Water);
        Vector3 start = Cam.transform.position;
        Host.Run("key UpArrow 3");
        Host.Run("key RightArrow");
        // Keys step the camera by 0.1 against the arrow: three up presses give −0.3 in y and one
        // right gives −0.1 in x.
        Near(start + new Vector3(-0.1f, -0.3f, 0f), Cam.transform.position);
        Host.Run("downButton");
        Host.Run("leftButton");
        Host.Run("leftButton");
        // Buttons step by 0.2: down takes y from −0.3 to −0.1, and two left presses take x from
        // −0.1 to 0.3.
        Near(start + new Vector3(0.3f, -0.1f, 0f), Cam.transform.position);
    }

    [Fact]
    public void ZoomStepsTheFieldOfViewWithinItsBounds()
    {
        Host.Run("zoomIn");
        Host.Run("key W 2");
        // One zoom-in and two W presses lower the field of view to 58.5. One S and one zoom-out
        // then raise it by 1.0 to 59.5.
        Assert.Equal(58.5f, Cam.fieldOfView, 3);
        Host.Run("key S");
        Host.Run("zoomOut");
        Assert.Equal(59.5f, Cam.fieldOfView, 3);
        // Enough presses to overshoot show that the field of view clamps at each bound instead of
        // passing it.
        Host.Run("key S 100");
        Assert.Equal(viewer.ZoomBounds[1], Cam.fieldOfView);
        Host.Run("key W 300");
        Assert.Equal(viewer.ZoomBounds[0], Cam.fieldOfView);
    }

    [Fact]
    public void SpinTurnsThePivotFortyDegreesASecond()
    {
        Open("water.xyz", Water);
        Host.Run("set spinOnOff true");
        // After 49 frames the pivot must read 40 degrees within two decimals.
        Host.Run("frames 49");
        Assert.Equal(40f, Pivot.eulerAngles.y, 2);
    }

    [Fact]
    public void SelectingAnAtomShowsItAndASecondClickRestoresIt()
    {
        Open("water.xyz", Water);
        Host.Run("selectButtonOnClick");
        // The select button turns blue while select mode is on, and goes back to white when the
        // mode is off.
        Assert.Equal(new Color32(106, 144, 231, 255), (Color32)Find("SelectButton").GetComponent<Image>().color);

        string output = Click("1");
        Assert.Contains("Selected Atom: #1H\nPosition: 0, 0.757, -0.469", output);
        // A selected atom drops to alpha 170 and shows its label at scale 1. A second click
        // restores opaque white, hides the label and empties the selection list.
        Assert.Equal(170, ColorOf("1").a);
        Assert.Equal(1f, Find("1textLabel").transform.lossyScale.x);

        Assert.Contains("Unselected Atom: #1H", Click("1"));
        Assert.Equal(new Color32(255, 255, 255, 255), ColorOf("1"));
        Assert.Equal(0f, Find("1textLabel").transform.lossyScale.x);
        Assert.Empty(viewer.selectedAtomsId);

        Host.Run("selectButtonOnClick");
        Assert.Equal(new Color32(255, 255, 255, 255), (Color32)Find("SelectButton").GetComponent<Image>().color);
        // With select mode off, a click prints nothing.
        Assert.Equal("", Click("1"));
    }

    [Fact]
    public void ClickingABondChangesBothHalves()
    {
        Open("water.xyz", Water);
        Host.Run("selectButtonOnClick");
        Assert.Contains("Selected Item: Bond_1_0", Click("Bond_1_0"));
        // Clicking one half makes both halves translucent, and each half keeps its own end's
        // colour.
        Assert.Equal(new Color32(255, 255, 255, 170), ColorOf("Bond_1_0"));
        Assert.Equal(new Color32(255, 13, 13, 170), ColorOf("Bond_0_1"));
        Assert.Contains("Unselected Item: Bond_1_0", Click("Bond_1_0"));
        Assert.Equal(new Color32(255, 13, 13, 255), ColorOf("Bond_0_1"));
    }

    [Fact]
    public void DistanceOfTwoSelectedAtoms()
    {
        Open("water.xyz", Water);
        Host.Run("selectButtonOnClick");
        Click("0");
        Click("1");
        string output = Host.Run("distanceMeasureButtonOnClick");
        // The two points lie 0.757 apart in y and 0.586 apart in z, so √(0.573 + 0.343) = 0.957. A
        // successful measurement opens no dialog.
        Assert.StartsWith("Distance (Bond Length): atom #0  and atom #1=  0.957", output);
        Assert.Null(BUI.Instance.shown);
    }

    [Fact]
    public void AngleAtTheSecondOfThreeSelectedAtoms()
    {
        Open("water.xyz", Water);
        Host.Run("selectButtonOnClick");
        Click("1");
        Click("0");
        Click("2");
        // The angle is taken at the middle selection. Vectors (0, ±0.757, −0.586) give a cosine of
        // −0.251, which is about 104.5 degrees.
        Assert.StartsWith("Angle: atom #1-#0-#2=  104.", Host.Run("angleMeasureButtonOnClick"));
    }

    [Theory]
    [InlineData("distanceMeasureButtonOnClick", 1, "Please select at least 2 atoms!")]
    [InlineData("distanceMeasureButtonOnClick", 3, "Please select 2 atoms only!")]
    [InlineData("angleMeasureButtonOnClick", 2, "Please select at least 3 atoms!")]
    [InlineData("angleMeasureButtonOnClick", 4, "Please select 3 atoms only!")]
    public void AWrongCountOfAtomsOpensADialogThatOkayCloses(string button, int count, string body)
    {
        // Four atoms allow every count from one to four, enough for both too-few and too-many
        // cases.
        Open("formaldehyde.xyz", "4\nformaldehyde\nC 0 0 0\nO 0 1.21 0\nH 0.94 -0.54 0\nH -0.94 -0.54 0\n");
        Host.Run("selectButtonOnClick");
        foreach (string atom in new[] { "0", "1", "2", "3" }.Take(count)) Click(atom);
        Assert.Equal(count, viewer.selectedAtomsId.Count);
        // A wrong count prints nothing and only raises the dialog.
        Assert.Equal("", Host.Run(button));
        Assert.Equal(("Uh oh!", body), (BUI.Instance.shown.header, BUI.Instance.shown.body));
        // This dialog's button is labelled "Okay!", unlike the Android notice's "Okay".
        Host.Run("press Okay!");
        Assert.Null(BUI.Instance.shown);
    }

    [Fact]
    public void ScreenGrabMakesTheFolderAndSavesAScreenSizedPng()
    {
        Host.Run("set isTransparentPNG true");
        Assert.Contains("Directory Created", Host.Run("screenGrab"));
        string folder = Directory.GetDirectories(Path.Combine(dir, "Documents")).Single();
        byte[] png = File.ReadAllBytes(Directory.GetFiles(folder).Single());
        // The PNG header holds width at byte 16 and height at byte 20, stored big-endian, with
        // colour type at byte 25. Type 6 means RGB with alpha, which follows from the transparent
        // setting.
        Assert.Equal((1280, 720, 6), (BigEndian(png, 16), BigEndian(png, 20), (int)png[25]));
        Assert.Equal("Saved", BUI.Instance.shown.header);
        // The canvas must be back on once the grab is done.
        Assert.True(Find("Canvas").GetComponent<Canvas>().enabled);
        Host.Run("press Okay!");
        Host.Run("screenGrab");
        // A second grab into the same folder adds a second file rather than overwriting the first.
        Assert.Equal(2, Directory.GetFiles(folder).Length);
    }

    [Fact]
    public void AScreenGrabThatCannotBeWrittenSaysSoAndBringsBackTheCanvas()
    {
        Host.Run("screenGrab");
        Host.Run("press Okay!");
        string folder = Directory.GetDirectories(Path.Combine(dir, "Documents")).Single();
        Directory.Delete(folder, true);
        // A plain file now sits where the folder was, so saving into it fails.
        File.WriteAllText(folder, "");
        Assert.StartsWith("Screenshot not saved:", Host.Run("screenGrab"));
        Assert.True(Find("Canvas").GetComponent<Canvas>().enabled);
    }

    /// <summary>
    /// Reads four bytes as a big-endian integer, which is how PNG stores its header numbers.
    /// </summary>
    static int BigEndian(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];

    [Fact]
    public void AndroidScreenGrabGoesToTheGalleryAndTheDialogOpensAfterASecond()
    {
        viewer = Host.Load(RuntimePlatform.Android);
        // Closes the start-up notice first, so the later null check sees only the save dialog.
        Host.Run("press Okay");
        Host.Run("screenGrab");
        byte[] png = File.ReadAllBytes(Directory.GetFiles(Path.Combine(dir, "Pictures"), "*.png", SearchOption.AllDirectories).Single());
        // Colour type 2 is RGB without alpha.
        Assert.Equal(2, png[25]);
        Host.Run("frames 49");
        Assert.Null(BUI.Instance.shown);
        // The dialog is still absent after 49 frames and appears on the next one.
        Host.Run("frames 1");
        Assert.Equal("Saved", BUI.Instance.shown.header);
        Assert.True(Find("Canvas").GetComponent<Canvas>().enabled);
    }

    [Fact]
    public void SampleFilesLinkHandsTheUrlToTheSystem()
    {
        StringWriter output = new StringWriter();
        // The URL hand-off is only observable on console output, so output is captured first.
        Console.SetOut(output);
        Host.Run("filesDownloadLink");
        Assert.Contains("OpenURL: https://", output.ToString());
    }

    [Fact]
    public void DrawModeShowsTheGridControlsWhileItIsOn()
    {
        Host.Run("set isDraw3DMolButtonClicked true");
        // Turning draw mode on shows the unit-size text at scale 1, and turning it off collapses
        // the grid size control to scale 0.
        Assert.Equal(1f, Find("DummyTextUnitSize").transform.localScale.x);
        Host.Run("set isDraw3DMolButtonClicked false");
        Assert.Equal(0f, Find("GridSize").transform.localScale.x);
    }
}
