/*
 * Checks the isosurfaces the viewer draws from Gaussian cube text and from a point-grid file, plus
 * openButton.GetMedian. The data are Gaussian blobs whose level sets are spheres or ellipsoids of
 * known radius, so each mesh vertex is checked against that radius rather than a stored mesh. Cube
 * tests open text through the inherited Open, change viewer fields with Host.Run set commands and
 * redraw with drawIsosurface.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class IsosurfaceTests : ViewerTest
{
    /// <summary>
    /// Ångström per Bohr, the unit of cube-file coordinates.
    /// </summary>
    const float Bohr = 0.529177f;

    // A 20^3 grid with a step of 0.5 Bohr around the origin: a positive blob exp(-r^2) at x = -2.25
    // Bohr and a negative one at x = +2.25, with an oxygen atom on each.
    static string Cube(int atomCount = 2)
    {
        // The count line: the number of atoms, then the origin -4.75 Bohr on each axis; a negative
        // count adds the extra line below.
        StringBuilder cube = new StringBuilder($"blobs\nof both signs\n {atomCount} -4.75 -4.75 -4.75\n");
        // Three axes of 20 points 0.5 Bohr apart, then two oxygen atoms (number 8, charge 0) at x
        // = -2.25 and +2.25.
        cube.Append(" 20 0.5 0 0\n 20 0 0.5 0\n 20 0 0 0.5\n 8 0.0 -2.25 0 0\n 8 0.0 2.25 0 0\n");
        if (atomCount < 0) cube.Append(" 1 7\n");
        for (int i = 0; i < 8000; i++)
        {
            // x varies slowest and z fastest: i = 421 gives indices 1, 1, 1, the point (-4.25,
            // -4.25, -4.25).
            double x = -4.75 + i / 400 * 0.5, y = -4.75 + i / 20 % 20 * 0.5, z = -4.75 + i % 20 * 0.5;
            double value = Math.Exp(-((x + 2.25) * (x + 2.25) + y * y + z * z)) - Math.Exp(-((x - 2.25) * (x - 2.25) + y * y + z * z));
            // Six values to a line, as cube files lay them out.
            cube.Append(value.ToString("E5")).Append(i % 6 == 5 ? "\n" : " ");
        }
        return cube.ToString();
    }

    static Mesh MeshOf(string name) => Find(name).GetComponent<MeshFilter>().mesh;

    // Every vertex lies where exp(-r^2) = iso around the blob's centre.
    static void AssertOnSphere(string name, float centreX, float iso)
    {
        Mesh mesh = MeshOf(name);
        Assert.NotEmpty(mesh.triangles);
        Assert.Equal(mesh.vertices.Length, mesh.normals.Length);
        // exp(-r^2) = iso gives r = sqrt(-ln iso) Bohr; iso 0.2 gives about 1.27 Bohr, 0.67 Å. The
        // 0.15 Å margin allows for the 0.5 Bohr grid step.
        float radius = MathF.Sqrt(-MathF.Log(iso)) * Bohr;
        Assert.All(mesh.vertices, v => Assert.InRange(Vector3.Distance(v, new Vector3(centreX * Bohr, 0, 0)), radius - 0.15f, radius + 0.15f));
    }

    [Fact]
    public void OpeningACubeFileDrawsAtomsAndBothIsosurfaces()
    {
        Open("blobs.cube", Cube());
        Near(new Vector3(-2.25f * Bohr, 0, 0), Find("0").transform.position);
        AssertOnSphere("isosurfacePos", -2.25f, viewer.isoValuePos);
        AssertOnSphere("isosurfaceNeg", 2.25f, viewer.isoValueNeg);
    }

    [Fact]
    public void RedrawingAtANewIsovalueLeavesASingleSurface()
    {
        Open("blobs.cube", Cube());
        Host.Run("set isoValuePos 0.2");
        Host.Run("drawIsosurface");
        // Exactly one object of each name after the redraw, so the earlier surface and its parent
        // must be gone.
        Assert.Single(Names("isosurfacePos"), "isosurfacePos");
        Assert.Single(Names("isosurfacePos_Parent"), "isosurfacePos_Parent");
        AssertOnSphere("isosurfacePos", -2.25f, 0.2f);
    }

    [Fact]
    public void OnlyOneSignAndASeeThroughColour()
    {
        Open("blobs.cube", Cube());
        Host.Run("set isOnlyPosOn true");
        viewer.color3IsoPos = new Color32(255, 0, 0, 128);
        Host.Run("drawIsosurface");
        Assert.Null(Find("isosurfaceNeg"));
        Material material = Find("isosurfacePos").GetComponent<Renderer>().material;
        // 3000 is Unity's transparent queue, chosen because of the alpha 128.
        Assert.Equal(3000, material.renderQueue);
    }

    [Fact]
    public void AnIsovalueOutsideTheValuesGivesAnEmptyMesh()
    {
        Open("blobs.cube", Cube());
        // No grid value exceeds 1, so iso 2 crosses nothing: the positive mesh is empty, with no
        // error, while the negative one stays.
        Assert.DoesNotContain("error", Host.Run("set isoValuePos 2") + Host.Run("drawIsosurface"));
        Assert.Empty(MeshOf("isosurfacePos").vertices);
        Assert.NotEmpty(MeshOf("isosurfaceNeg").vertices);
    }

    [Fact]
    public void ANegativeAtomCountSkipsTheExtraHeaderLine()
    {
        // A count of -2 still means two atoms; the extra line must be skipped before the values.
        Open("blobs.cube", Cube(-2));
        Near(new Vector3(2.25f * Bohr, 0, 0), Find("1").transform.position);
        AssertOnSphere("isosurfaceNeg", 2.25f, viewer.isoValueNeg);
    }

    [Fact]
    public void IsosurfaceBuildsTheTestMeshFromThePointGridFile()
    {
        // madeFolder records whether /Users/admin was missing; only then does the finally block
        // delete the folder tree again.
        bool madeFolder = !Directory.Exists("/Users/admin");
        Directory.CreateDirectory("/Users/admin");
        // The grid's steps differ per axis, so exp(-r^2/width) = isoValue / Bohr, r in grid steps,
        // is an ellipsoid around the grid's centre, mirrored in x as every vertex is.
        Vector3 step = new Vector3(0.24077554f, 0.25929675f, 0.13494013f);
        Vector3 centre = new Vector3(-4.825279f, -5.1516995f, -2.6459615f) + 19.5f * step;
        centre.x = -centre.x;
        try
        {
            // A second call reads the file as it is then, not the values of the first.
            foreach (int width in new[] { 50, 30 })
            {
                // Eight header lines, then 40^3 lines of x y z value with z fastest.
                StringBuilder grid = new StringBuilder(string.Concat(Enumerable.Repeat("header\n", 8)));
                for (int i = 0; i < 64000; i++)
                {
                    int x = i / 1600, y = i / 40 % 40, z = i % 40;
                    double r2 = (x - 19.5) * (x - 19.5) + (y - 19.5) * (y - 19.5) + (z - 19.5) * (z - 19.5);
                    grid.Append($"{x} {y} {z} {Math.Exp(-r2 / width):0.######}\n");
                }
                File.WriteAllText("/Users/admin/td4.xyz", grid.ToString());
                // Empty output means the command reported nothing.
                Assert.Equal("", Host.Run("isosurface"));
                Mesh mesh = MeshOf("testDX");
                Assert.NotEmpty(mesh.triangles);
                float r = MathF.Sqrt(-width * MathF.Log(viewer.isoValue / Bohr));
                Assert.All(mesh.vertices, v =>
                {
                    Vector3 d = v - centre;
                    float x = d.x / step.x, y = d.y / step.y, z = d.z / step.z;
                    // Each vertex, measured in grid steps, must lie within 3% of the ellipsoid's
                    // radius.
                    Assert.InRange(MathF.Sqrt(x * x + y * y + z * z) / r, 0.97f, 1.03f);
                });
            }
        }
        finally
        {
            File.Delete("/Users/admin/td4.xyz");
            if (madeFolder) Directory.Delete("/Users", true);
        }
    }

    [Fact]
    public void MedianOfOddAndEvenCountsAndTheEmptyArray()
    {
        // Sorted 1, 3, 5 gives the middle 3; sorted 1, 3, 5, 7 gives the mean of 3 and 5, which is
        // 4; an empty array must throw exactly Exception.
        Assert.Equal(3f, openButton.GetMedian(new[] { 5f, 1f, 3f }));
        Assert.Equal(4f, openButton.GetMedian(new[] { 7f, 1f, 5f, 3f }));
        Assert.Throws<Exception>(() => openButton.GetMedian(new float[0]));
    }
}
