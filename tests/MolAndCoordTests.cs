/*
 * Checks that an MDL molfile, a `$coord` file in bohr, and an unknown text file each go through
 * the shared open dialog. The first three tests must all end up with the same water scene, which
 * `AssertWater` checks; the fourth must end up with no scene at all.
 */
using UnityEngine;
using Xunit;

public class MolAndCoordTests : ViewerTest
{
    /// <summary>
    /// The coordinates are in bohr and must land on the same positions as the molfile. For example,
    /// 0.22110 × 0.529177 gives 0.1170 Å, and 1.43052 gives 0.7570 Å.
    /// </summary>
    const string Coord = "$coord\n    0.0 0.0 0.22110 o\n    0.0 1.43052 -0.88628 h\n    0.0 -1.43052 -0.88628 h\n$end\n";

    void AssertWater()
    {
        Near(new Vector3(0f, 0f, 0.117f), Find("0").transform.position);
        Near(new Vector3(0f, -0.757f, -0.469f), Find("2").transform.position);
        Assert.Equal(new Color32(255, 13, 13, 255), ColorOf("0"));
        Assert.Equal(new Color32(255, 255, 255, 255), ColorOf("2"));
        // Each bond is named in both directions, one name per half. Sorting by name makes the
        // expected array independent of the order in which objects sit in the scene.
        Assert.Equal(new[] { "Bond_0_1", "Bond_0_2", "Bond_1_0", "Bond_2_0" }, Names("Bond_"));
    }

    [Fact]
    public void OpeningAMolFileShowsItsAtomBlock()
    {
        Open("water.mol", "water\n  test\n\n  3  2  0  0  0  0  0  0  0  0999 V2000\n" +
            "    0.0000    0.0000    0.1170 O   0  0  0  0  0\n    0.0000    0.7570   -0.4690 H   0  0  0  0  0\n" +
            "    0.0000   -0.7570   -0.4690 H   0  0  0  0  0\n  1  2  1  0\n  1  3  1  0\nM  END\n");
        AssertWater();
    }

    [Fact]
    public void OpeningACoordFileConvertsBohrToAngstrom()
    {
        // The converted atom is echoed in the output with trailing zeros dropped.
        Assert.Contains("O 0 0 0.117", Open("water.coord", Coord));
        AssertWater();
    }

    [Fact]
    public void AFileOfAnyNameHoldingCoordOpensAsTurbomole()
    {
        // The `.txt` extension does not decide the format here; the `$coord` block in the content
        // does.
        Open("water.txt", "$title\nwater\n" + Coord);
        AssertWater();
    }

    [Fact]
    public void AFileOfNoKnownFormatOpensNothing()
    {
        // An unknown format writes nothing, creates no atom objects and leaves the viewer flagged
        // as having no molecule open.
        Assert.Equal("", Open("notes.txt", "nothing to see\n"));
        Assert.Null(Find("0"));
        Assert.False(viewer.isMoleculeOpened);
    }
}
