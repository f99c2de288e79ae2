/*
 * Covers start-up settings on the desktop player and the full result of opening an XYZ file. The
 * XYZ test checks positions, colours, atom scales, hidden labels, bond halves and the camera
 * placement that follows from the atoms.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

public class OpenXYZTests : ViewerTest
{
    [Fact]
    public void StartUpTurnsOffEffectsAndScalesTheDesktopCanvas()
    {
        PostProcessProfile profile = Find("PP Volume").GetComponent<PostProcessVolume>().profile;
        profile.TryGetSettings(out Bloom bloom);
        profile.TryGetSettings(out AmbientOcclusion ao);
        Assert.False(bloom.enabled.value);
        Assert.False(ao.active);
        Assert.True(Cam.allowHDR);
        Assert.Equal(new Vector2(1280f, 720f), Find("Canvas").GetComponent<CanvasScaler>().referenceResolution);
    }

    [Fact]
    public void OpeningAnXyzFileDrawsAtomsLabelsBondsAndPlacesTheCamera()
    {
        string output = Open("water.xyz", Water);

        Assert.Contains("water.xyz\nO 0.000 0.000 0.117\nH 0.000 0.757 -0.469", output);
        Near(new Vector3(0f, 0.757f, -0.469f), Find("1").transform.position);
        Assert.Equal(new Color32(255, 13, 13, 255), ColorOf("0"));
        // Oxygen and hydrogen are drawn at different sphere sizes, checked to three decimals on
        // the world scale.
        Assert.Equal(0.66f, Find("0").transform.lossyScale.x, 3);
        Assert.Equal(0.31f, Find("2").transform.lossyScale.x, 3);
        // Labels start at zero scale, so they stay hidden until the atom is selected.
        Assert.Equal(Vector3.zero.x, Find("2textLabel").transform.lossyScale.x);
        Assert.Equal(new[] { "Bond_0_1", "Bond_0_2", "Bond_1_0", "Bond_2_0" }, Names("Bond_"));
        // `Bond_1_0` is the half at the hydrogen end and takes hydrogen's white, while its twin
        // `Bond_0_1` is red.
        Assert.Equal(new Color32(255, 255, 255, 255), ColorOf("Bond_1_0"));
        // The camera centres on the mean z of the atoms and backs off 15 units. Here (0.117 −
        // 0.469 − 0.469) / 3 = −0.274, so the camera sits at z = −15.274.
        Near(new Vector3(0f, 0f, (0.117f - 0.938f) / 3f - 15f), Cam.transform.position);
    }
}
