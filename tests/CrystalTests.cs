/*
 * Opens crystal files given as text (CIF with and without symmetry loops, POSCAR, extended XYZ)
 * through the inherited Open and checks what the viewer builds from them. Positions maps the
 * viewer's pseudoAtomId and pseudoAtomName lists to scene objects named by each id, and
 * AssertSites compares those with expected Cartesian positions in any order. Other checks read
 * viewer fields, count objects by name, and drive the viewer with Host.Run commands and Click.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CrystalTests : ViewerTest
{
    // The 192 operations of Fm-3m: the 48 signed permutations of x, y, z, each with the four
    // face-centring translations.
    static string RockSalt()
    {
        string[] axes = { "x", "y", "z" }, signs = { "", "-" }, centring = { ",,", ",+1/2,+1/2", "+1/2,,+1/2", "+1/2,+1/2," };
        int[][] permutations = { new[] { 0, 1, 2 }, new[] { 0, 2, 1 }, new[] { 1, 0, 2 }, new[] { 1, 2, 0 }, new[] { 2, 0, 1 }, new[] { 2, 1, 0 } };
        // Split keeps empty parts, so ",+1/2,+1/2" gives "", "+1/2", "+1/2"; with the permutation
        // y, x, z and signs -, +, + the line reads '-y, x+1/2, z+1/2'.
        var operations = from p in permutations from sx in signs from sy in signs from sz in signs from t in centring
                         let shift = t.Split(',')
                         select $"'{sx}{axes[p[0]]}{shift[0]}, {sy}{axes[p[1]]}{shift[1]}, {sz}{axes[p[2]]}{shift[2]}'";
        return "data_NaCl\n_symmetry_space_group_name_H-M 'F m -3 m'\n_symmetry_Int_Tables_number 225\n" +
               "_cell_length_a 5.64\n_cell_length_b 5.64\n_cell_length_c 5.64\n_cell_angle_alpha 90\n_cell_angle_beta 90\n_cell_angle_gamma 90\n" +
               "loop_\n_symmetry_equiv_pos_as_xyz\n" + string.Join("\n", operations) + "\n\nloop_\n_atom_site_label\n_atom_site_type_symbol\n" +
               "_atom_site_fract_x\n_atom_site_fract_y\n_atom_site_fract_z\nNa1 Na1+ 0 0 0\nCl1 Cl1- 0.5 0.5 0.5\n";
    }

    const string P1 = "data_p1\n_cell_length_a 4.0\n_cell_length_b 5.0\n_cell_length_c 6.0\n_cell_angle_alpha 90\n_cell_angle_beta 90\n_cell_angle_gamma 90\n" +
                      "loop_\n_atom_site_label\n_atom_site_fract_x\n_atom_site_fract_y\n_atom_site_fract_z\nC1 0.5 0.5 0.5\n";

    /// <summary>
    /// Relies on each atom's object being named by its id.
    /// </summary>
    static Vector3[] Positions(string element, openButton viewer) =>
        viewer.pseudoAtomId.Where(i => viewer.pseudoAtomName[i] == element).Select(i => Find(i.ToString()).transform.position).ToArray();

    /// <summary>
    /// Equal counts plus one nearby match per expected site; the order of the atoms does not
    /// matter.
    /// </summary>
    void AssertSites(string element, params Vector3[] expected)
    {
        Vector3[] actual = Positions(element, viewer);
        Assert.Equal(expected.Length, actual.Length);
        foreach (Vector3 site in expected) Assert.Contains(actual, p => Vector3.Distance(p, site) < 1e-3f);
    }

    [Fact]
    public void RockSaltCifOpensAsFourSodiumAndFourChlorineInItsCell()
    {
        Open("nacl.cif", RockSalt());
        // The cell edge is 5.64, so half is 2.82; Cl at (0.5, 0.5, 0.5) shifted by (+1/2, +1/2, 0)
        // reaches (1, 1, 0.5), which must wrap to (0, 0, 0.5), here (0, 0, 2.82).
        AssertSites("Na", new Vector3(0, 0, 0), new Vector3(0, 2.82f, 2.82f), new Vector3(2.82f, 0, 2.82f), new Vector3(2.82f, 2.82f, 0));
        AssertSites("Cl", new Vector3(2.82f, 2.82f, 2.82f), new Vector3(2.82f, 0, 0), new Vector3(0, 2.82f, 0), new Vector3(0, 0, 2.82f));
        Assert.Equal(("F m -3 m", "225"), (viewer.spaceGroup, viewer.spaceGroupNoString));
        // Twelve edges of the box, each an object named UnitCell.
        Assert.Equal(12, Names("UnitCell").Count(n => n == "UnitCell"));
        Near(new Vector3(5.64f, 0, 0), Find("aAxisText").transform.position);
        Near(new Vector3(0, 0, 5.64f), Find("cAxisText").transform.position);
        Assert.Contains(Names("Bond_"), n => n == "Bond_0_5");
    }

    [Fact]
    public void SymmetryOperationsAreAppliedWrappedAndMerged()
    {
        // The columns come in the order z, y, x, label, so O2- sits at x 0.25, y 0.1, z 0.9,
        // giving (2.5, 1, 9); -x, -y, -z wraps it to (0.75, 0.9, 0.1), giving (7.5, 9, 1).
        Open("inversion.cif", "_cell_length_a 10\n_cell_length_b 10\n_cell_length_c 10\nloop_\n_space_group_symop_operation_xyz\nx,y,z\n-x,-y,-z\n" +
            "loop_\n_atom_site_fract_z\n_atom_site_fract_y\n_atom_site_fract_x\n_atom_site_label\n0.9 0.1 0.25 O2-\n0 0 0 Si1\n0.5 0 0.5 Si2\n");
        AssertSites("O", new Vector3(2.5f, 1f, 9f), new Vector3(7.5f, 9f, 1f));
        // Both silicon sites map onto themselves under inversion (-0.5 wraps to 0.5), so each must
        // appear once, not twice.
        AssertSites("Si", new Vector3(0, 0, 0), new Vector3(5f, 0, 5f));
    }

    [Fact]
    public void CifValuesMayCarryAnUncertaintyInBrackets()
    {
        // 5.431(2) must read as 5.431 while the text form is kept; 0.25(3) reads as 0.25, so x is
        // 5.431 / 4.
        Open("si.cif", P1.Replace("4.0", "5.431(2)").Replace("C1 0.5 0.5 0.5", "Si1 0.25(3) 0 0"));
        Assert.Equal((5.431, "5.431(2)"), (viewer.lat_a, viewer.lat_a_string));
        AssertSites("Si", new Vector3(5.431f / 4f, 0, 0));
    }

    [Theory]
    [InlineData("Direct\n0.5 0.5 0.5\n0 0 0\n")]
    [InlineData("Selective dynamics\nCartesian\n2 2.5 3 T T T\n0 0 0 F F F\n")]
    public void PoscarPositionsDirectOrCartesian(string positions)
    {
        // The scale 0.5 halves the lattice to 2, 2.5 and 3; Direct (0.5, 0.5, 0.5) and the
        // Cartesian (2, 2.5, 3), scaled as well, both land on (1, 1.25, 1.5).
        Open("POSCAR", "NaCl\n0.5\n4 0 0\n0 5 0\n0 0 6\nNa Cl\n1 1\n" + positions);
        AssertSites("Na", new Vector3(1f, 1.25f, 1.5f));
        AssertSites("Cl", Vector3.zero);
        Near(new Vector3(0, 0, 3f), Find("cAxisText").transform.position);
        Assert.Equal(12, Names("UnitCell").Count(n => n == "UnitCell"));
    }

    [Theory]
    [InlineData("cell.extxyz")]
    [InlineData("cell.xyz")]
    public void ExtendedXyzTakesItsCellFromLattice(string name)
    {
        // The nine Lattice numbers are the rows a, b and c, so c is (1, 0, 6), where its label
        // must sit.
        Open(name, "2\nLattice=\"4 0 0 0 5 0 1 0 6\" Properties=species:S:1:pos:R:3\nNa 1 1.25 1.5\nCl 0 0 0\n");
        AssertSites("Na", new Vector3(1f, 1.25f, 1.5f));
        Near(new Vector3(1f, 0, 6f), Find("cAxisText").transform.position);
        Host.Run("frames 2");
        Assert.NotNull(Find("AxisOrigin"));
    }

    [Fact]
    public void TheAxisTurnsWithTheModelAndItsLabelsFaceTheCamera()
    {
        Open("p1.cif", P1);
        // Atom 0's parent is the pivot the drag turns; the axis gizmo must share its yaw to three
        // places.
        Host.Run("drag 10 0");
        Transform pivot = Find("0").transform.parent;
        Assert.Equal(pivot.eulerAngles.y, Find("AxisOrigin").transform.eulerAngles.y, 3);
        Transform label = Find("bAxisText").transform;
        // Facing the camera means the label's forward points from the camera to the label.
        Near((label.position - Cam.transform.position).normalized, label.rotation * Vector3.forward);
    }

    [Fact]
    public void ClickingACellEdgeChangesAllTwelveEdges()
    {
        Open("p1.cif", P1);
        // After selectButtonOnClick, a click on one edge fades all twelve to alpha 75 and a second
        // click restores 255.
        Host.Run("selectButtonOnClick");
        Assert.Contains("Selected Item: UnitCell", Click("UnitCell"));
        GameObject[] edges = Object.FindObjectsOfType<GameObject>().Where(g => g.name == "UnitCell").ToArray();
        Assert.All(edges, e => Assert.Equal(75, ((Color32)e.GetComponent<Renderer>().material.color).a));
        Click("UnitCell");
        Assert.All(edges, e => Assert.Equal(255, ((Color32)e.GetComponent<Renderer>().material.color).a));
    }
}
