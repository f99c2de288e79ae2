/*
 * Base fixture for every viewer test. Each test gets a fresh temporary home folder with Documents
 * and Pictures inside, and the desktop scene is loaded after that home is in place. Helpers then
 * write input files, drive the host by command strings, and look up scene objects, colours and
 * sorted names. Tests are serialised because they share `HOME`, console input and one scene.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the host's scene for each test, in a home folder of its own, and writes input files.
public abstract class ViewerTest : IDisposable
{
    /// <summary>
    /// Each test instance creates its own temp folder, and `Dispose` deletes it recursively
    /// afterwards.
    /// </summary>
    protected readonly string dir = Directory.CreateTempSubdirectory("viewer").FullName;
    protected openButton viewer;

    protected ViewerTest()
    {
        // `HOME` is pointed at the temp folder before the scene loads, and the screen-grab tests
        // later read their files back from Documents and Pictures under it.
        Environment.SetEnvironmentVariable("HOME", dir);
        Directory.CreateDirectory(Path.Combine(dir, "Documents"));
        Directory.CreateDirectory(Path.Combine(dir, "Pictures"));
        viewer = Host.Load(RuntimePlatform.LinuxPlayer);
    }

    public void Dispose() => Directory.Delete(dir, true);

    protected string Write(string name, string text)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    // OnClickOpen, then the path typed into the file dialog.
    protected string Open(string name, string text)
    {
        // Console input must be set before the click, because the file dialog reads one line, here
        // the path followed by a newline.
        Console.SetIn(new StringReader(Write(name, text) + "\n"));
        return Host.Run("OnClickOpen");
    }

    protected static GameObject Find(string name) => GameObject.Find(name);
    protected static Camera Cam => Find("Main Camera").GetComponent<Camera>();
    protected static Color32 ColorOf(string name) => Find(name).GetComponent<Renderer>().material.color;
    /// <summary>
    /// Sorting the names keeps comparisons stable whatever order the scene returns objects in.
    /// </summary>
    protected static string[] Names(string prefix) =>
        UnityEngine.Object.FindObjectsOfType<GameObject>().Select(g => g.name).Where(n => n.StartsWith(prefix)).OrderBy(n => n).ToArray();

    // Clicks where the object's centre shows on the screen.
    protected static string Click(string name)
    {
        Transform cam = Cam.transform;
        // Moves the target into camera space, so that `p.z` is its depth along the view direction.
        Vector3 p = Quaternion.Inverse(cam.rotation) * (Find(name).transform.position - cam.position);
        // Half the view height at depth `p.z`, from half the vertical field of view.
        float tan = MathF.Tan(Cam.fieldOfView * Mathf.Deg2Rad / 2f) * p.z;
        // Normalises x by the half width (half height × 1280/720) and y by the half height into
        // −1..1, then maps to pixels. A point on the view axis gives (640, 360).
        return Host.Run($"click {(p.x / (tan * 1280f / 720f) + 1f) * 640f} {(p.y / tan + 1f) * 360f}");
    }

    /// <summary>
    /// Passes when the straight-line distance is under the tolerance.
    /// </summary>
    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

    /// <summary>
    /// XYZ text in ångström: an atom count, a title line, then one element and x, y, z per atom.
    /// </summary>
    protected const string Water = "3\nwater\nO 0.000 0.000 0.117\nH 0.000 0.757 -0.469\nH 0.000 -0.757 -0.469\n";
}
