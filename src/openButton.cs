/*
 * Loads chemical structure files into the scene and runs the camera, frame-capture and isosurface
 * helpers around them. Start sets up post-processing, the camera and an empty pivot object.
 * OnClickOpen opens a file dialog and hands the chosen path to readFile, which picks a parser from
 * substrings of the path (or, for one format, of the file text), resets selection state, sets the
 * crystal or molecule flags, calls calcExtents and then syncs the axis and unit-cell toggles. The
 * pivot is the shared root that HandleMouse rotates and under which isosurface hangs its mesh. The
 * movie coroutines load numbered cube files one at a time and save each rendered frame as a PNG.
 */
using SimpleFileBrowser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Linq;
using LukeWaffel.BUI;
using NativeGalleryNamespace;
using System.Diagnostics;

using UnityEngine.Rendering.PostProcessing;
using Nezix;
using Unity.Mathematics;
using UnityEngine.Experimental.Rendering;


public partial class openButton : MonoBehaviour
{
    GameObject atomSphere; GameObject cyl1; GameObject cyl2; string _path;

    public TMP_Text m_MyText;
    public string natString;
    public int nat;

    public double[] xPos;
    public double[] yPos;
    public double[] zPos;
    public string[] atomName;
    public int[] atomNameIndex;

    /// <summary>
    /// Found in Start as the child named "Main Camera"; used for every capture below and moved by
    /// movie and isosurface.
    /// </summary>
    Camera m_cam;
    Camera m_cam_nopost;
    private Vector3 offset;
    float yaw = 0f;
    float pitch = 0f;
    private float zAxis = 0f;

    /// <summary>
    /// The pivot is the root that HandleMouse rotates in world space and the parent of the
    /// isosurface mesh; isosurface destroys and recreates it, so a reference held to the old object
    /// then points at a destroyed object.
    /// </summary>
    GameObject emptyParentRotationPivot, emptyObjectForRotationAxis;
    Vector3 FirstPoint, SecondPoint;
    /// <summary>
    /// Start zeroes xAngle and yAngle before building the pivot's rotation from them.
    /// </summary>
    float xAngle, yAngle, xAngleTemp, yAngleTemp;
    public bool isSelectButtonClicked = false;

    double xMean = 0;
    double yMean = 0;
    double zMean = 0;

    //extents of a mixed lattice and molecule
    float xMinExtent, yMinExtent, zMinExtent;
    float xMaxExtent, yMaxExtent, zMaxExtent;

    /// <summary>
    /// Each load in readFile and in isosurface sets isCrystal and isXYZMol to opposite values:
    /// crystal formats get true/false, molecular formats false/true.
    /// </summary>
    public bool isMoleculeOpened, isCrystal, isXYZMol;
    public bool isDistanceMeasureOn;
    public int distanceMeasureAtomSelected;

    public bool spinOnOff;
    public bool isDraw3DMolButtonClicked = false;
    public Material test;

    public string spaceGroup, spaceGroupNoString;
    public string lat_a_string, lat_b_string, lat_c_string;
    public string lat_alpha_string, lat_beta_string, lat_gamma_string;
    public double lat_a, lat_b, lat_c, alpha, beta, gamma;
    public int latticeType;
    public int loopLineNo, atomLabelLineNo, atomTypeSymbolLineNo, atomFractxLineNo, atomInfoLineNo;
    public int indexAtom, indexAtomX, indexAtomY, indexAtomZ, loopSymLineNo;
    public int xyzLineNo, xyzLastLineNo;
    public double[,] symX;
    public double[,] symY;
    public double[,] symZ;

    public double[,] symXPos;
    public double[,] symYPos;
    public double[,] symZPos;

    public double[] latticeVectorA, latticeVectorB, latticeVectorC;
    public double[] superLatticeVectorA, superLatticeVectorB, superLatticeVectorC;
    public Vector3 drawlatticeVector3A, drawlatticeVector3B, drawlatticeVector3C; //converting double to Vector3
    /// <summary>
    /// Both are reset to 0 on every load and in isosurface, so each new structure starts from zero.
    /// </summary>
    public int latticePlaneIndex;
    public int vectorArrowIndex;
    /// <summary>
    /// Static, so one list is shared by every instance; Start replaces it with a new list and each
    /// load clears it, which drops the references only, since List.Clear does not destroy the label
    /// objects.
    /// </summary>
    public static List<GameObject> textLabelsAtoms;

    public GameObject[] textss;
    public float time1, time2;
    /// <summary>
    /// A new stopwatch is created and started at the top of each readFile call, and time1 takes
    /// Time.time at the same moment.
    /// </summary>
    public Stopwatch watch;
    public ColorPicker picker;

    public int drawMoleculeIndex;
    public Vector3 drawMoleculeTempPosition;

    /// <summary>
    /// Looked up by name in Start; GameObject.Find gives null when no active object has that name.
    /// </summary>
    private GameObject gridSizeSlider, unitSizeSlider;
    private GameObject gridSizeDummyText, unitSizeDummyText;
    private bool takeHiResShot = false;

    private string urlDownloadedString;

    public bool isOnlyNegOn;
    public bool isOnlyPosOn;

    /// <summary>
    /// Set by each readFile branch and pushed into the "ShowAxisToggle" and "ShowUnitCellToggle" UI
    /// toggles at the end of readFile; a path that matches no branch leaves them at their previous
    /// values.
    /// </summary>
    bool isShowAxisOn;
    bool isShowUnitCellOn;

    GameObject emptyAxisOrigin;

    bool isParticleIsosurfaceOn;
    int nTotalCoordsIso;
    int nFilterCoordsIso;
    /// <summary>
    /// Grid description handed to MarchingCubesBurst: gridSize gives points per axis, totalSizeGrid
    /// their product, dx the spacing per axis and oriXInv the grid origin.
    /// </summary>
    int3 gridSize;
    float3 dx;
    float3 dy;
    float3 dz;
    int totalSizeGrid;
    Vector3 oriXInv;

    ParticleSystem.Particle[] points;
    ParticleSystem particleSystem;
    /// <summary>
    /// isosurface builds only mcb and calls Clean on it once the mesh has taken its arrays.
    /// </summary>
    MarchingCubesBurst mcb, mcbPos, mcbNeg;
    /// <summary>
    /// densVal is a flat density array in x-major order: the point (x, y, z) sits at x*ny*nz + y*nz
    /// + z.
    /// </summary>
    float[] densVal, densValPos, densValNeg;
    /// <summary>
    /// When true, captured frames use ARGB32 so the alpha channel survives into the PNG; otherwise
    /// RGB24.
    /// </summary>
    public bool isTransparentPNG;

    /// <summary>
    /// Start fetches the volume from the "PP Volume" object and switches bloom and ambient
    /// occlusion off through these handles.
    /// </summary>
    public UnityEngine.Rendering.PostProcessing.PostProcessVolume volume;
    UnityEngine.Rendering.PostProcessing.Bloom bloom;
    UnityEngine.Rendering.PostProcessing.AmbientOcclusion ao;
    public GameObject PP_Volume;
    /// <summary>
    /// Looked up by name in Start; Shader.Find gives null if the shader is not included in the
    /// build.
    /// </summary>
    public Shader particleShder;
    public GameObject spiralDomain, spiralDomain2;
    public GameObject spiralFairydust;

    // Selected objects by name; atom ids are stored as objects.
    public List<string> selectedObjectsId = new List<string>();
    public List<object> selectedAtomsId = new List<object>();
    public List<Vector3> selectedAtomsPosition = new List<Vector3>();

    // The loaded atoms, in parallel lists: id, element index, symbol and position.
    public List<int> pseudoAtomId = new List<int>();
    public List<int> pseudoAtomIndex = new List<int>();
    public List<string> pseudoAtomName = new List<string>();
    public List<double> pseudoAtomXPos = new List<double>();
    public List<double> pseudoAtomYPos = new List<double>();
    public List<double> pseudoAtomZPos = new List<double>();

    // Element data, ordered by atomic number from index 0 (H): symbols, CPK colours (0 to 255) and
    // covalent radii in Angstrom, kept as strings as drawAtoms parses them.
    public string[] elementSymbols = {
        "H", "He", "Li", "Be", "B", "C", "N", "O", "F", "Ne", "Na", "Mg", "Al", "Si", "P", "S", "Cl", "Ar",
        "K", "Ca", "Sc", "Ti", "V", "Cr", "Mn", "Fe", "Co", "Ni", "Cu", "Zn", "Ga", "Ge", "As", "Se", "Br", "Kr",
        "Rb", "Sr", "Y", "Zr", "Nb", "Mo", "Tc", "Ru", "Rh", "Pd", "Ag", "Cd", "In", "Sn", "Sb", "Te", "I", "Xe",
        "Cs", "Ba", "La", "Ce", "Pr", "Nd", "Pm", "Sm", "Eu", "Gd", "Tb", "Dy", "Ho", "Er", "Tm", "Yb", "Lu", "Hf",
        "Ta", "W", "Re", "Os", "Ir", "Pt", "Au", "Hg", "Tl", "Pb", "Bi", "Po", "At", "Rn", "Fr", "Ra", "Ac", "Th",
        "Pa", "U", "Np", "Pu", "Am", "Cm", "Bk", "Cf", "Es", "Fm", "Md", "No", "Lr", "Rf", "Db", "Sg", "Bh", "Hs",
        "Mt", "Ds", "Rg", "Cn", "Nh", "Fl", "Mc", "Lv", "Ts", "Og"
    };
    /// <summary>
    /// The three tables are parallel, each with 118 entries, so one index selects the symbol, the
    /// colour row CPKcolorRGB[i, 0..2] and the radius of the same element; index 5, for example, is
    /// "C" with radius "0.76".
    /// </summary>
    public int[,] CPKcolorRGB = {
        { 255, 255, 255 }, { 217, 255, 255 }, { 204, 128, 255 }, { 194, 255, 0 }, { 255, 181, 181 }, { 144, 144, 144 },
        { 48, 80, 248 }, { 255, 13, 13 }, { 144, 224, 80 }, { 179, 227, 245 }, { 171, 92, 242 }, { 138, 255, 0 },
        { 191, 166, 166 }, { 240, 200, 160 }, { 255, 128, 0 }, { 255, 255, 48 }, { 31, 240, 31 }, { 128, 209, 227 },
        { 143, 64, 212 }, { 61, 255, 0 }, { 230, 230, 230 }, { 191, 194, 199 }, { 166, 166, 171 }, { 138, 153, 199 },
        { 156, 122, 199 }, { 224, 102, 51 }, { 240, 144, 160 }, { 80, 208, 80 }, { 200, 128, 51 }, { 125, 128, 176 },
        { 194, 143, 143 }, { 102, 143, 143 }, { 189, 128, 227 }, { 255, 161, 0 }, { 166, 41, 41 }, { 92, 184, 209 },
        { 112, 46, 176 }, { 0, 255, 0 }, { 148, 255, 255 }, { 148, 224, 224 }, { 115, 194, 201 }, { 84, 181, 181 },
        { 59, 158, 158 }, { 36, 143, 143 }, { 10, 125, 140 }, { 0, 105, 133 }, { 192, 192, 192 }, { 255, 217, 143 },
        { 166, 117, 115 }, { 102, 128, 128 }, { 158, 99, 181 }, { 212, 122, 0 }, { 148, 0, 148 }, { 66, 158, 176 },
        { 87, 23, 143 }, { 0, 201, 0 }, { 112, 212, 255 }, { 255, 255, 199 }, { 217, 255, 199 }, { 199, 255, 199 },
        { 163, 255, 199 }, { 143, 255, 199 }, { 97, 255, 199 }, { 69, 255, 199 }, { 48, 255, 199 }, { 31, 255, 199 },
        { 0, 255, 156 }, { 0, 230, 117 }, { 0, 212, 82 }, { 0, 191, 56 }, { 0, 171, 36 }, { 77, 194, 255 },
        { 77, 166, 255 }, { 33, 148, 214 }, { 38, 125, 171 }, { 38, 102, 150 }, { 23, 84, 135 }, { 208, 208, 224 },
        { 255, 209, 35 }, { 184, 184, 208 }, { 166, 84, 77 }, { 87, 89, 97 }, { 158, 79, 181 }, { 171, 92, 0 },
        { 117, 79, 69 }, { 66, 130, 150 }, { 66, 0, 102 }, { 0, 125, 0 }, { 112, 171, 250 }, { 0, 186, 255 },
        { 0, 161, 255 }, { 0, 143, 255 }, { 0, 128, 255 }, { 0, 107, 255 }, { 84, 92, 242 }, { 120, 92, 227 },
        { 138, 79, 227 }, { 161, 54, 212 }, { 179, 31, 212 }, { 179, 31, 186 }, { 179, 13, 166 }, { 189, 13, 135 },
        { 199, 0, 102 }, { 204, 0, 89 }, { 209, 0, 79 }, { 217, 0, 69 }, { 224, 0, 56 }, { 230, 0, 46 },
        { 235, 0, 38 }, { 235, 0, 38 }, { 235, 0, 38 }, { 235, 0, 38 }, { 235, 0, 38 }, { 235, 0, 38 },
        { 235, 0, 38 }, { 235, 0, 38 }, { 235, 0, 38 }, { 235, 0, 38 }
    };
    public string[] atomicRadius = {
        "0.31", "0.28", "1.28", "0.96", "0.84", "0.76", "0.71", "0.66", "0.57", "0.58", "1.66", "1.41", "1.21", "1.11", "1.07", "1.05",
        "1.02", "1.06", "2.03", "1.76", "1.70", "1.60", "1.53", "1.39", "1.39", "1.32", "1.26", "1.24", "1.32", "1.22", "1.22", "1.20",
        "1.19", "1.20", "1.20", "1.16", "2.20", "1.95", "1.90", "1.75", "1.64", "1.54", "1.47", "1.46", "1.42", "1.39", "1.45", "1.44",
        "1.42", "1.39", "1.39", "1.38", "1.39", "1.40", "2.44", "2.15", "2.07", "2.04", "2.03", "2.01", "1.99", "1.98", "1.98", "1.96",
        "1.94", "1.92", "1.92", "1.89", "1.90", "1.87", "1.87", "1.75", "1.70", "1.62", "1.51", "1.44", "1.41", "1.36", "1.36", "1.32",
        "1.45", "1.46", "1.48", "1.40", "1.50", "1.50", "2.60", "2.21", "2.15", "2.06", "2.00", "1.96", "1.90", "1.87", "1.80", "1.69",
        "1.60", "1.60", "1.60", "1.60", "1.60", "1.60", "1.60", "1.60", "1.60", "1.60", "1.60", "1.60", "1.60", "1.60", "1.60", "1.60",
        "1.60", "1.60", "1.60", "1.60", "1.60", "1.60"
    };

    /// <summary>
    /// Scales the mouse axis input in HandleMouse.
    /// </summary>
    public float rotSpeed = 100f;
    public float rotSpeedMobile = 10f;
    // The field of view's bounds: minimum, then maximum.
    public float[] ZoomBounds = { 10f, 85f };

    /// <summary>
    /// isosurface keeps only points with a value at or above isoValue and uses it as the
    /// marching-cubes threshold; movie and subMovie set isoValuePos to 0.00007 before loading each
    /// frame.
    /// </summary>
    public float isoValue = 0.02f;
    public float isoValuePos = 0.02f;
    public float isoValueNeg = 0.02f;
    public Color32 color3IsoPos = new Color32(255, 0, 0, 255);
    public Color32 color3IsoNeg = new Color32(0, 0, 255, 255);
    public Color32 color3IsoPosPart = new Color32(255, 0, 0, 255);
    public Color32 color3IsoNegPart = new Color32(0, 0, 255, 255);
    /// <summary>
    /// Frame counter for movie: each call captures frame iMovie and then increments it, and
    /// capturing stops once it reaches 1081, so frames 0 to 1080 are made.
    /// </summary>
    public int iMovie;

    // The point-grid file read by isosurface(), and the points kept for drawing.
    List<float> xCoordIsosurface = new List<float>();
    List<float> yCoordIsosurface = new List<float>();
    List<float> zCoordIsosurface = new List<float>();
    List<float> fValueIsosurface = new List<float>();
    /// <summary>
    /// The Draw lists receive only the points whose value passes the isoValue test, in file order.
    /// </summary>
    List<float> xCoordDrawIso = new List<float>();
    List<float> yCoordDrawIso = new List<float>();
    List<float> zCoordDrawIso = new List<float>();
    List<float> fValueDrawIso = new List<float>();

    /// <summary>
    /// Runs once before the first frame: shows an Android notice, switches off bloom and ambient
    /// occlusion, finds the camera and UI objects, creates the pivot and axis objects at the origin
    /// and, on desktop builds, sets the canvas reference resolution.
    /// </summary>
    public void Start()
    {
        // The notice is queued through BUI with a single "Okay" button that calls QuitDialogBox.
        if (Application.platform == RuntimePlatform.Android) {
            UIBox box = new UIBox("dialog", BUI.UIType.Message);
            box.header = "Notice for Android users";
            box.body = "File selection procedure may now be different than before depending on your Android version. Now, on clicking the 'Folder' icon, you need to click on the 'Browse' button in the left panel. Then select or create a new folder that would be exclusive to CrysX-3D Viewer for reading and writing chemical structure files.";
            box.buttons.Add(new UIButton("Okay", QuitDialogBox));
            Singleton<BUI>.Instance.AddToQueue(box);
        }


        particleShder = Shader.Find("Legacy Shaders/Particles/Alpha Blended Premultiply");
        UnityEngine.Debug.LogWarning(particleShder);

        // Needs an object named "PP Volume" whose profile holds Bloom and Ambient Occlusion
        // settings; bloom is turned off through its enabled parameter, ambient occlusion by
        // deactivating the whole settings object.
        PP_Volume = GameObject.Find("PP Volume");
        volume = PP_Volume.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
        volume.profile.TryGetSettings(out bloom);
        bloom.enabled.value = false;

        //Ambient Occlusion due to camera movement laggyness
        PP_Volume = GameObject.Find("PP Volume");
        volume = PP_Volume.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
        volume.profile.TryGetSettings(out ao);
        ao.active = false;


        // Created here, so loading a file before Start has run would find the list still null.
        textLabelsAtoms = new List<GameObject>();
        // transform.Find searches only this object's children, so the camera must be a child named
        // "Main Camera".
        m_cam = transform.Find("Main Camera").gameObject.GetComponent<Camera>();
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) { m_cam.allowHDR = false; }//to fix quality of materials in Android

        // Both helpers start at the origin; the pivot is later replaced by isosurface.
        emptyParentRotationPivot = new GameObject();
        emptyParentRotationPivot.transform.position = new Vector3(0, 0, 0);

        emptyObjectForRotationAxis = new GameObject();
        emptyObjectForRotationAxis.transform.position = new Vector3(0, 0, 0);

        xAngle = 0.0F;
        yAngle = 0.0F;
        // Euler(yAngle, xAngle, 0) puts yAngle on the x axis (pitch) and xAngle on the y axis
        // (yaw); with both zero the pivot starts unrotated.
        emptyParentRotationPivot.transform.rotation = Quaternion.Euler(yAngle, xAngle, 0);

        isDraw3DMolButtonClicked = false;

        gridSizeSlider = GameObject.Find("GridSize");
        unitSizeSlider = GameObject.Find("UnitSize");
        gridSizeDummyText = GameObject.Find("DummyTextGridSize");
        unitSizeDummyText = GameObject.Find("DummyTextUnitSize");

        // Desktop editors and players only: the canvas scales against 1280x720, while mobile
        // builds keep the reference resolution set in the scene.
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer
            || Application.platform == RuntimePlatform.LinuxEditor || Application.platform == RuntimePlatform.LinuxPlayer
            || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().referenceResolution = new Vector2(1280f, 720f);
        }
    }
    /// <summary>
    /// Captures one frame per call: while iMovie is below 1081 it loads the numbered cube file,
    /// sets a fixed view, waits for the end of the frame, renders the camera into a texture, saves
    /// it as td_&lt;iMovie&gt;.png under a Documents subfolder and advances iMovie. Each call has
    /// to be started again to get the next frame.
    /// </summary>
    private IEnumerator movie()
    {
        // White background and an orthographic view with orthographicSize 15.5, i.e. 15.5 world
        // units from the view centre to its top edge.
        m_cam.backgroundColor = Color.white;

        isOnlyPosOn = true;
        m_cam.orthographic = true;
        m_cam.orthographicSize = 15.5f;


        // Base folder of the numbered inputs; frame 12, for example, reads base + "td12.cub".
        string filepath_ = "/Users/admin/ZnTPP_Stack_Optimized_HHG/";

        string filepath;
        if (iMovie<1081)
        {
            int i = iMovie;
            filepath = filepath_ + "td" + i + ".cub";
            UnityEngine.Debug.Log(filepath);
            isoValuePos = 0.000070f;
            readFile(filepath);
            emptyParentRotationPivot.transform.position = new Vector3(0, 0, 0);
            // Fixed 90, 90 orientation for every frame, keeping whatever z angle the pivot already
            // had.
            emptyParentRotationPivot.transform.eulerAngles = new Vector3(90f, 90f, emptyParentRotationPivot.transform.eulerAngles.z);
            m_cam.transform.localPosition = new Vector3(-640.3404f, -360f, -147.6908f);
            UnityEngine.Debug.Log("Here");

            // Waiting for the end of the frame lets the loaded structure finish drawing before
            // capture; the canvas is hidden for the capture and re-enabled after the write.
            yield return new WaitForEndOfFrame();                       
            GameObject.Find("Canvas").GetComponent<Canvas>().enabled = false;            
            // The names are swapped but so are the uses below: on a 1920x1080 screen resWidth is
            // 1080 and resHeight 1920, and the texture is made as (1920, 1080), matching the
            // screen.
            int resWidth = Screen.height;
            int resHeight = Screen.width;

            // Third argument is the depth-buffer bit count, so the off-screen render still sorts
            // geometry by depth.
            RenderTexture rt = new RenderTexture(resHeight, resWidth, 24);
            m_cam.targetTexture = rt;
            Texture2D screenShot;

            if (isTransparentPNG) { screenShot = new Texture2D(resHeight, resWidth, TextureFormat.ARGB32, false); }   //if transparent background is checked       
            else { screenShot = new Texture2D(resHeight, resWidth, TextureFormat.RGB24, false); }
            // Order matters: the camera renders into rt, rt becomes the active render texture, and
            // ReadPixels copies from whatever texture is active.
            m_cam.Render();
            RenderTexture.active = rt;
            screenShot.ReadPixels(new Rect(0, 0, resHeight, resWidth), 0, 0);
            // Resetting both lets the camera draw to the screen again; the temporary textures are
            // then destroyed so repeated frames do not pile up GPU memory.
            m_cam.targetTexture = null;
            RenderTexture.active = null;
            Destroy(rt);
            var bytes = screenShot.EncodeToPNG();
            Destroy(screenShot);
            // The first run also creates the output folder; every frame's PNG is written.
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/ZnTPP_Dimer_sideview"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/ZnTPP_Dimer_sideview");
                m_MyText.text += "\nDirectory Created: TPP_Dimer_sideview";
                GameObject.Find("Canvas").GetComponent<Canvas>().enabled = true;
            }
            {
                // GetFolderPath's backslashes are turned into forward slashes so the "/" joins
                // form one consistent path on Windows.
                File.WriteAllBytes(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/ZnTPP_Dimer_sideview/td_" + i + ".png", bytes);
                GameObject.Find("Canvas").GetComponent<Canvas>().enabled = true;
            }
            // Advancing the counter makes the next call take the next file.
            iMovie++;
        }
        yield return null;


    }


    /// <summary>
    /// Loads frame i with the same iso value and camera position as movie, then starts
    /// screenShotFrame as its own coroutine and finishes at once, so the capture happens later, not
    /// before this coroutine ends.
    /// </summary>
    private IEnumerator subMovie(int i, string filepath_)
    {
        string filepath = filepath_+"td" + i + ".cub";
        UnityEngine.Debug.Log(filepath);
        isoValuePos = 0.000070f;
        readFile(filepath);
        emptyParentRotationPivot.transform.position = new Vector3(0, 0, 0);
        m_cam.transform.localPosition = new Vector3(-640.3404f, -360f, -147.6908f);        

        StartCoroutine(screenShotFrame(i));
        yield return null;


    }
    /// <summary>
    /// Waits 5 seconds of real time, unaffected by Time.timeScale, then captures the camera view
    /// the same way movie does and writes it as td_&lt;i&gt;.png in a different Documents
    /// subfolder.
    /// </summary>
    private IEnumerator screenShotFrame(int i)
    {       
        UnityEngine.Debug.Log("Here");

        yield return new WaitForSecondsRealtime(5f);
        GameObject.Find("Canvas").GetComponent<Canvas>().enabled = false;
        
        int resWidth = Screen.height;
        int resHeight = Screen.width;

        RenderTexture rt = new RenderTexture(resHeight, resWidth, 24);
        m_cam.targetTexture = rt;
        Texture2D screenShot;

        if (isTransparentPNG) { screenShot = new Texture2D(resHeight, resWidth, TextureFormat.ARGB32, false); }   //if transparent background is checked       
        else { screenShot = new Texture2D(resHeight, resWidth, TextureFormat.RGB24, false); }
        m_cam.Render();
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, resHeight, resWidth), 0, 0);
        m_cam.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);
        var bytes = screenShot.EncodeToPNG();
        Destroy(screenShot);
        // As in movie(), the call that creates the folder also saves that frame's image.
        if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/TPP_density_sideview"))
        {
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/TPP_density_sideview");
            m_MyText.text += "\nDirectory Created: TPP_density_sideview";
            GameObject.Find("Canvas").GetComponent<Canvas>().enabled = true;
        }
        {
            File.WriteAllBytes(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/TPP_density_sideview/td_" + i + ".png", bytes);
            GameObject.Find("Canvas").GetComponent<Canvas>().enabled = true;
        }

    }
    /// <summary>
    /// Builds an isosurface mesh from a fixed point-grid file. It resets the same selection state a
    /// load does, replaces the pivot, reads x, y, z and value columns after the header lines, keeps
    /// the points at or above isoValue in the Draw lists, copies the values into densVal, runs
    /// marching cubes on a 40x40x40 grid, mirrors the result in x and attaches it as a white
    /// "testDX" mesh under the new pivot.
    /// </summary>
    public void isosurface()
    {
        latticePlaneIndex = 0;
        vectorArrowIndex = 0;
        isCrystal = false;
        isXYZMol = true;
        selectedObjectsId.Clear();
        selectedAtomsId.Clear();
        selectedAtomsPosition.Clear();
        UnityEngine.Object.Destroy(GameObject.Find("AxisOrigin"));
        isDraw3DMolButtonClicked = false;
        textLabelsAtoms.Clear();
        xCoordIsosurface.Clear();
        yCoordIsosurface.Clear();
        zCoordIsosurface.Clear();
        fValueIsosurface.Clear();
        xCoordDrawIso.Clear();
        yCoordDrawIso.Clear();
        zCoordDrawIso.Clear();
        fValueDrawIso.Clear();

        // The old pivot and everything parented to it are destroyed; the new pivot starts at the
        // origin with no rotation.
        UnityEngine.Object.Destroy(emptyParentRotationPivot);
        emptyParentRotationPivot = new GameObject();

        gridSize.x = 40;
        gridSize.y = 40;
        gridSize.z = 40;
        // The grid holds 40*40*40 = 64000 points, and densVal is sized to match.
        totalSizeGrid = gridSize.x * gridSize.y * gridSize.z;

        // Spacing per axis; only dx is filled in, and each component becomes one axis vector when
        // the builder is made.
        dx = new Unity.Mathematics.float3(0.24077554f, 0.25929675f, 0.13494013f);

        densVal = new float[totalSizeGrid];

        oriXInv = new Vector3(-4.825279f, -5.1516995f, -2.6459615f);

        // Each data line holds whitespace-separated columns: x, y, z and the value;
        // RemoveEmptyEntries lets runs of spaces act as one separator.
        using (StreamReader sr = File.OpenText("/Users/admin/td4.xyz"))
        {
            string s1 = string.Empty;
            int lineCount = 1;
            while ((s1 = sr.ReadLine()) != null)
            {
                lineCount++;
                if (lineCount < 10)
                {
                    UnityEngine.Debug.Log("heere");
                }
                else
                {
                    string[] strArray = s1.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    // All four columns are multiplied by 0.529177, the Bohr radius in Angstrom.
                    xCoordIsosurface.Add(float.Parse(strArray[0]) * 0.529177f);
                    yCoordIsosurface.Add(float.Parse(strArray[1]) * 0.529177f);
                    zCoordIsosurface.Add(float.Parse(strArray[2]) * 0.529177f);
                    fValueIsosurface.Add(float.Parse(strArray[3]) * 0.529177f);
                    if (lineCount % 100000 == 0)
                    {
                        UnityEngine.Debug.Log(strArray[0]);
                    }
                }
            }
            // After N lines lineCount is N + 1, so N + 1 - 9 = N - 8 is exactly the number of data
            // lines read.
            nTotalCoordsIso = lineCount - 9;
            UnityEngine.Debug.Log(nTotalCoordsIso);
        }

        nFilterCoordsIso = 0;
        // Keeps the points at or above isoValue (0.02 by default) and counts them in
        // nFilterCoordsIso.
        for (int i = 0; i < nTotalCoordsIso; i++)
        {
            if (fValueIsosurface[i] >= isoValue)
            {
                nFilterCoordsIso++;
                xCoordDrawIso.Add(xCoordIsosurface[i]);
                yCoordDrawIso.Add(yCoordIsosurface[i]);
                zCoordDrawIso.Add(zCoordIsosurface[i]);
                fValueDrawIso.Add(fValueIsosurface[i]);
            }
        }
        UnityEngine.Debug.Log("Particles to be drawn " + nFilterCoordsIso);

        // The computed index always equals count: (1, 0, 0), for example, gives 1*40*40 = 1600,
        // the 1601st value. This is a straight copy of the first 64000 values in file order, so
        // the file must hold at least that many data lines.
        int count = 0;
        for (int x = 0; x < gridSize.x; x++)
        {
            for (int y = 0; y < gridSize.y; y++)
            {
                for (int z = 0; z < gridSize.z; z++)
                {
                    densVal[count] = fValueIsosurface[(x * gridSize.y * gridSize.z + y * gridSize.z + z)];
                    count++;
                }
            }
        }
        UnityEngine.Debug.Log("sdsdsdsdsdsds");

        // The grid's axes are taken as orthogonal, with the spacings along x, y and z and the
        // origin at oriXInv.
        mcb = new MarchingCubesBurst(densVal, gridSize, oriXInv, new Unity.Mathematics.float3(dx.x, 0, 0), new Unity.Mathematics.float3(0, dx.y, 0), new Unity.Mathematics.float3(0, 0, dx.z));
        mcb.computeIsoSurface(isoValue);
        UnityEngine.Debug.Log("sdsdsdsdsdsds");
        Vector3[] vert = mcb.getVertices();

        Vector3[] normals = mcb.getNormals();

        // A value threshold that no point reaches gives zero vertices; this is logged and the code
        // goes on to build an empty mesh.
        if (vert.Length == 0)
        {
            UnityEngine.Debug.Log("Empty mesh");
            mcb.Clean();
        }
        UnityEngine.Debug.Log("sdsdsdsdsdsds");
        // Mirroring vertices and normals together in x keeps each normal matching its own vertex.
        for (int a = 0; a < vert.Length; a++)
        {
            vert[a].x = -vert[a].x;
            normals[a].x = -normals[a].x;            
        }

        // One colour per vertex, all white, set in Mesh.colors32.
        int[] indxs = mcb.getTriangles();
        Color32[] colz = new Color32[vert.Length];
        Color32 col = Color.white;
        for (int y = 0; y < colz.Length; y++)
            colz[y] = col;
        emptyParentRotationPivot.transform.position = new Vector3(0, 0, 0);
        // The camera is placed 25 units back on z, looking at the pivot at the origin.
        m_cam.transform.position = new Vector3(0, 0, -25);

        GameObject go = new GameObject("testDX");
        Mesh DXmesh = new Mesh();
        // 32-bit indices let the mesh hold more than 65535 vertices, which a dense surface can
        // exceed.
        DXmesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        DXmesh.vertices = vert; DXmesh.triangles = indxs; DXmesh.colors32 = colz; DXmesh.normals = normals;

        go.AddComponent<MeshFilter>().mesh = DXmesh;
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        go.transform.parent = emptyParentRotationPivot.transform;

        Material m = new Material(Shader.Find("Standard"));
        mr.material = m;

        // Clean runs only after the vertex, triangle and normal arrays have been assigned to the
        // Mesh.
        mcb.Clean();
    }
    /// <summary>
    /// Sets the dialog's file filters and excluded extensions, then opens a single-file load
    /// dialog; the chosen path goes to readFile, and cancelling only logs.
    /// </summary>
    public void OnClickOpen()
    {
        FileBrowser.SetFilters(true, new FileBrowser.Filter("Supported Files", new string[] { ".cif", ".xyz", ".mol", ".cub", ".cube", ".coord", ".tmol", ".poscar", ".vasp", ".exyz", ".extxyz" }),
                                   new FileBrowser.Filter("CIF", ".cif"),
                                   new FileBrowser.Filter("XYZ", ".xyz"),
                                   new FileBrowser.Filter("TMOL", ".tmol"),
                                   new FileBrowser.Filter("TMOL", ".coord"),
                                   new FileBrowser.Filter("MOL", ".mol"),
                                   new FileBrowser.Filter("CUB", ".cub"),
                                   new FileBrowser.Filter("VASP", ".vasp"),
                                   new FileBrowser.Filter("VASP", ".poscar"),
                                   new FileBrowser.Filter("ExtXYZ", ".extxyz"),
                                   new FileBrowser.Filter("ExtXYZ", ".exyz")
                                   );
        // ".cif" is the filter shown first when the dialog opens.
        FileBrowser.SetDefaultFilter(".cif");
        FileBrowser.SetExcludedExtensions(new string[] { ".lnk", ".tmp", ".zip", ".rar", ".exe", ".in", ".txt", ".docx", ".pdf", ".png", ".jpg", ".html", ".jpeg", ".mp3", ".mp4",".svg", ".pptx", ".dmg", ".xlsx", ".aar", ".in", ".mov" });
        // Multi-select is off, so the callback takes only path[0].
        FileBrowser.ShowLoadDialog(path =>
        {
            readFile(path[0]);
        },
            () =>
            {
                UnityEngine.Debug.Log("Canceled");
            },
            FileBrowser.PickMode.Files, false, null, null, "Select File", "Select");
        // On Android and iOS one tap picks an item rather than needing a double click.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            FileBrowser.SingleClickMode = true;
        }
    }

    /// <summary>
    /// Loads one structure: the first branch whose test matches the path calls that format's
    /// parser, sets the crystal or molecule flags, resets plane and arrow indices, clears
    /// selections and labels, sets the axis and unit-cell flags and calls calcExtents. Crystal
    /// formats switch the axis and unit cell on; molecular ones switch them off.
    /// </summary>
    private void readFile(string filepath)
    {

        // Start time for this load: Time.time and a fresh stopwatch.
        time1 = Time.time;
        watch = new System.Diagnostics.Stopwatch();
        watch.Start();

        // The checks run in this order and the first match wins, because Contains tests
        // substrings. ".cif" is tested before anything else, and ".xyz" before ".extxyz": a ".xyz"
        // file is sent to the extended reader if its text holds "Lattice=", while a path ending in
        // ".extxyz" or ".exyz" holds no ".xyz" and takes its own branch.
        if (filepath.Contains(".cif"))
        {
            m_MyText.text = filepath;
            UnityEngine.Object.Destroy(GameObject.Find("AxisOrigin"));

            string s = SimpleFileBrowser.FileBrowserHelpers.ReadTextFromFile(filepath);
            readCIF(s);

            isCrystal = true;
            isXYZMol = false;
            latticePlaneIndex = 0;
            vectorArrowIndex = 0;

            selectedObjectsId.Clear();
            selectedAtomsId.Clear();
            selectedAtomsPosition.Clear();
            isDraw3DMolButtonClicked = false;
            textLabelsAtoms.Clear();

            isShowAxisOn = true;
            isShowUnitCellOn = true;

            calcExtents();
        }
        else if (filepath.Contains(".VASP") || filepath.Contains(".POSCAR") || filepath.Contains("POSCAR") ||
                 filepath.Contains("CONTCAR") || filepath.Contains(".vasp") || filepath.Contains(".poscar") ||
                 filepath.Contains("poscar") || filepath.Contains("contcar"))
        {
            m_MyText.text = filepath;
            UnityEngine.Object.Destroy(GameObject.Find("AxisOrigin"));

            string s = SimpleFileBrowser.FileBrowserHelpers.ReadTextFromFile(filepath);
            readPOSCAR(s);

            isCrystal = true;
            isXYZMol = false;
            latticePlaneIndex = 0;
            vectorArrowIndex = 0;

            selectedObjectsId.Clear();
            selectedAtomsId.Clear();
            selectedAtomsPosition.Clear();

            isDraw3DMolButtonClicked = false;
            textLabelsAtoms.Clear();

            isShowAxisOn = true;
            isShowUnitCellOn = true;

            calcExtents();
        }
        else if (filepath.Contains(".xyz"))
        {
            m_MyText.text = filepath;

            string s = SimpleFileBrowser.FileBrowserHelpers.ReadTextFromFile(filepath);

            //Extended XYZ
            if (s.IndexOf("Lattice=", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                UnityEngine.Object.Destroy(GameObject.Find("AxisOrigin"));
                readEXTXYZ(s);
                latticePlaneIndex = 0;
                vectorArrowIndex = 0;

                isCrystal = true;
                isXYZMol = false;

                selectedObjectsId.Clear();
                selectedAtomsId.Clear();
                selectedAtomsPosition.Clear();
                isDraw3DMolButtonClicked = false;
                textLabelsAtoms.Clear();

                isShowAxisOn = true;
                isShowUnitCellOn = true;

                calcExtents();

            }
            else
            {
                readXYZ(s);
                latticePlaneIndex = 0;
                vectorArrowIndex = 0;

                isCrystal = false;
                isXYZMol = true;

                selectedObjectsId.Clear();
                selectedAtomsId.Clear();
                selectedAtomsPosition.Clear();
                UnityEngine.Object.Destroy(GameObject.Find("AxisOrigin"));
                isDraw3DMolButtonClicked = false;
                textLabelsAtoms.Clear();

                isShowAxisOn = false;
                isShowUnitCellOn = false;

                calcExtents();
            }
        }
        else if (filepath.Contains(".extxyz") || filepath.Contains(".EXTXYZ") ||
                 filepath.Contains(".exyz") || filepath.Contains(".EXYZ") || filepath.Contains(".extXYZ"))
        {
            m_MyText.text = filepath;
            UnityEngine.Object.Destroy(GameObject.Find("AxisOrigin"));

            string s = SimpleFileBrowser.FileBrowserHelpers.ReadTextFromFile(filepath);
            readEXTXYZ(s);

            isCrystal = true;
            isXYZMol = false;
            latticePlaneIndex = 0;
            vectorArrowIndex = 0;

            selectedObjectsId.Clear();
            selectedAtomsId.Clear();
            selectedAtomsPosition.Clear();
            isDraw3DMolButtonClicked = false;
            textLabelsAtoms.Clear();

            isShowAxisOn = true;
            isShowUnitCellOn = true;

            calcExtents();
        }
        else if (filepath.Contains(".mol"))
        {
            m_MyText.text = filepath;

            string s = SimpleFileBrowser.FileBrowserHelpers.ReadTextFromFile(filepath);
            readMol(s);
            latticePlaneIndex = 0;
            vectorArrowIndex = 0;

            isCrystal = false;
            isXYZMol = true;

            selectedObjectsId.Clear();
            selectedAtomsId.Clear();
            selectedAtomsPosition.Clear();
            UnityEngine.Object.Destroy(GameObject.Find("AxisOrigin"));
            isDraw3DMolButtonClicked = false;
            textLabelsAtoms.Clear();

            isShowAxisOn = false;
            isShowUnitCellOn = false;

            calcExtents();
        }
        else if (filepath.Contains(".tmol") || filepath.Contains(".coord") || filepath.Contains("coord") || ContainsCoordKeyword(SimpleFileBrowser.FileBrowserHelpers.ReadTextFromFile(filepath)))
        {
            m_MyText.text = filepath;

            string s = SimpleFileBrowser.FileBrowserHelpers.ReadTextFromFile(filepath);
            readTurbomoleCoord(s);
            latticePlaneIndex = 0;
            vectorArrowIndex = 0;

            isCrystal = false;
            isXYZMol = true;

            selectedObjectsId.Clear();
            selectedAtomsId.Clear();
            selectedAtomsPosition.Clear();
            UnityEngine.Object.Destroy(GameObject.Find("AxisOrigin"));
            isDraw3DMolButtonClicked = false;
            textLabelsAtoms.Clear();

            isShowAxisOn = false;
            isShowUnitCellOn = false;

            calcExtents();
        }
        else if (filepath.Contains(".cub") || filepath.Contains(".cube"))
        {
            m_MyText.text = filepath;

            string s = SimpleFileBrowser.FileBrowserHelpers.ReadTextFromFile(filepath);
            readCUB(s);
            latticePlaneIndex = 0;
            vectorArrowIndex = 0;

            isCrystal = false;
            isXYZMol = true;

            selectedObjectsId.Clear();
            selectedAtomsId.Clear();
            selectedAtomsPosition.Clear();
            UnityEngine.Object.Destroy(GameObject.Find("AxisOrigin"));
            isDraw3DMolButtonClicked = false;
            textLabelsAtoms.Clear();

            isShowAxisOn = false;
            isShowUnitCellOn = false;

            calcExtents();
        }
        // Runs after every branch, including when none matched, and then writes the current flag
        // values into the toggles.
        GameObject.Find("ShowAxisToggle").GetComponent<UnityEngine.UI.Toggle>().isOn = isShowAxisOn;
        GameObject.Find("ShowUnitCellToggle").GetComponent<UnityEngine.UI.Toggle>().isOn = isShowUnitCellOn;
    }  
    /// <summary>
    /// Turns mouse movement into a world-space rotation of the pivot: with rotSpeed 100 and a mouse
    /// X axis value of 0.5, yaw = 100 * 0.5 * 0.01745 ≈ 0.87, and Rotate treats that figure as
    /// degrees. Yaw turns about world up with its sign flipped, pitch about world right.
    /// </summary>
    private void HandleMouse()
    {
        yaw = rotSpeed * Input.GetAxis("Mouse X") * Mathf.Deg2Rad;
        pitch = rotSpeed * Input.GetAxis("Mouse Y") * Mathf.Deg2Rad;

        emptyParentRotationPivot.transform.Rotate(Vector3.up, -yaw, Space.World);
        emptyParentRotationPivot.transform.Rotate(Vector3.right, pitch, Space.World);
    }
}
