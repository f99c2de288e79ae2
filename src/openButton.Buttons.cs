/*
 * Handles the viewer's toolbar actions: measuring the angle between three selected atoms, panning
 * and zooming the camera, taking screenshots and opening a download link. The angle and screenshot
 * actions report through the shared m_MyText log and through dialog boxes queued on the BUI
 * singleton. QuitDialogBox closes each of those dialogs. A screenshot hides the UI canvas, renders
 * m_cam once into an off-screen texture, encodes it to PNG and then shows the canvas again.
 * Desktop builds write the file synchronously, while mobile builds pass the work to two
 * coroutines: one saves into the photo gallery, and the other restores the canvas and confirms the
 * save a second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static System.Double;
using System;
using org.mariuszgromada.math.mxparser;
using SimpleFileBrowser;
using TMPro;

using System.IO;
using Debug = UnityEngine.Debug;
using LukeWaffel.BUI;


public partial class openButton : MonoBehaviour
{
    /// <summary>
    /// Reports the angle at the second selected atom, formed with the first and third atoms. It
    /// needs exactly three selections; otherwise a dialog explains the problem. Each press also
    /// flips isDistanceMeasureOn, whatever the selection count.
    /// </summary>
    public void angleMeasureButtonOnClick()
    {
        if(selectedAtomsId.Count == 3)
        {
            // Each selected id is turned into an int through its string form and looked up in
            // pseudoAtomId. That index then picks the x, y and z entries, so the three position
            // lists must stay aligned with pseudoAtomId. An id that is not in the list gives index
            // -1, and the lookup throws.
            Vector3 firstAtom = new Vector3((float)pseudoAtomXPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[0].ToString()))], (float)pseudoAtomYPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[0].ToString()))], (float)pseudoAtomZPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[0].ToString()))]);
            Vector3 secondAtom = new Vector3((float)pseudoAtomXPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[1].ToString()))], (float)pseudoAtomYPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[1].ToString()))], (float)pseudoAtomZPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[1].ToString()))]);
            Vector3 thirdAtom = new Vector3((float)pseudoAtomXPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[2].ToString()))], (float)pseudoAtomYPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[2].ToString()))], (float)pseudoAtomZPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[2].ToString()))]);

            // Both vectors start at the middle atom, so the angle is the one at that atom. For
            // atoms at (1,0,0), (0,0,0) and (0,1,0), the vectors are (1,0,0) and (0,1,0), giving
            // 90.
            Vector3 vec1 = firstAtom - secondAtom;
            Vector3 vec2 = thirdAtom - secondAtom;

            // Vector3.Angle returns unsigned degrees from 0 to 180, so swapping the first and
            // third atoms does not change the result.
            var angle = Vector3.Angle(vec1, vec2);
            
            m_MyText.text += "\nAngle: atom #" + selectedAtomsId[0].ToString() + "-#" + selectedAtomsId[1].ToString() + "-#" + selectedAtomsId[2].ToString() + "=  " + angle.ToString() + " degrees";

        }else if(selectedAtomsId.Count > 3)
        {
            UIBox myBox1 = new UIBox("dialog", BUI.UIType.Message);
            myBox1.header = "Uh oh!";
            myBox1.body = "Please select 3 atoms only!";
            myBox1.buttons.Add(new UIButton("Okay!", QuitDialogBox));

            Singleton<BUI>.Instance.AddToQueue(myBox1);
        }
        else if(selectedAtomsId.Count < 3)
        {
            // Reached for zero, one or two selections.
            UIBox myBox2 = new UIBox("dialog", BUI.UIType.Message);
            myBox2.header = "Uh oh!";
            myBox2.body = "Please select at least 3 atoms!";
            myBox2.buttons.Add(new UIButton("Okay!", QuitDialogBox));

            Singleton<BUI>.Instance.AddToQueue(myBox2);
        }


        // Toggles the flag on every call, including the calls that only showed an error dialog.
        if (isDistanceMeasureOn == false)
        {
            isDistanceMeasureOn = true;
        }
        else if(isDistanceMeasureOn == true)
        {
            isDistanceMeasureOn = false;
        }
    }
    
    /// <summary>
    /// The four pan buttons move the camera 0.2 units along its own local axes, opposite to the
    /// button's name, so the scene appears to shift the named way; for example, up moves the camera
    /// down.
    /// </summary>
    public void upButton()
    {
        m_cam.transform.Translate(new Vector3(0, -0.2f, 0));
    }

    public void downButton()
    {
        m_cam.transform.Translate(new Vector3(0, 0.2f, 0));

    }

    public void leftButton()
    {
        m_cam.transform.Translate(new Vector3(0.2f, 0, 0));

    }

    public void rightButton()
    {
        m_cam.transform.Translate(new Vector3(-0.2f, 0, 0));

    }

    /// <summary>
    /// Orthographic cameras shrink their size by 0.05 per call while the size is above 0.55 and at
    /// most 30, so from 0.6 one step reaches 0.55 and further calls stop. Perspective cameras
    /// narrow the field of view by 0.5 degrees, clamped to ZoomBounds.
    /// </summary>
    public void zoomIn()
    {
        if (m_cam.orthographic)
        {
            if (m_cam.orthographicSize > 0.55 && m_cam.orthographicSize <= 30)
                m_cam.orthographicSize -= 0.05f;
        }
        else
        {
            m_cam.fieldOfView =
          Mathf.Clamp(m_cam.fieldOfView - 0.5f, ZoomBounds[0], ZoomBounds[1]);
        }
    }
    

    /// <summary>
    /// Mirror of zoomIn: the orthographic size grows by 0.05 while it is at least 0.5 and below 29.
    /// It can therefore pass 29 once (28.98 becomes 29.03) and then stops. The field of view widens
    /// by 0.5, clamped to ZoomBounds.
    /// </summary>
    public void zoomOut()
    {
        if (m_cam.orthographic)
        {
            if (m_cam.orthographicSize >= 0.5 && m_cam.orthographicSize < 29)
                m_cam.orthographicSize += 0.05f;
        }else{
            m_cam.fieldOfView =
            Mathf.Clamp(m_cam.fieldOfView + 0.5f, ZoomBounds[0], ZoomBounds[1]);
        }
    }

    /// <summary>
    /// Hides the canvas first so the UI is left out of the capture. The desktop branches turn it
    /// back on after writing, the mobile branch does so one second later in waitForDialogBox, and
    /// the catch block does so when a write fails.
    /// </summary>
    public void screenGrab()
    {
        GameObject myCanvas1 = GameObject.Find("Canvas");
        Canvas myComp1 = myCanvas1.GetComponent<Canvas>();
        myComp1.enabled = false;

        try
        {
            // The three desktop branches differ only in the transparent format: Windows and Linux
            // use the default Texture2D constructor, which has an alpha channel, while macOS asks
            // for ARGB32.
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                int resWidth = Screen.width;
                int resHeight = Screen.height;
                Vector3 oldCamPos = m_cam.transform.position;

                // Renders at screen size with a 24-bit depth buffer; the camera draws into this
                // texture only while targetTexture points at it.
                RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
                m_cam.targetTexture = rt;

                Texture2D screenShot;
                if (isTransparentPNG == true)
                {
                    screenShot = new Texture2D(resWidth, resHeight);
                }
                else
                {
                    screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
                }

                // Render must finish and rt must be the active render texture before ReadPixels,
                // which copies from whichever render texture is active. Both settings are reset
                // afterwards so later frames draw to the screen again.
                m_cam.Render();
                RenderTexture.active = rt;
                screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
                m_cam.targetTexture = null;
                RenderTexture.active = null;
                Destroy(rt);

                // RGB24 textures encode to PNGs without alpha, so only the alpha formats chosen
                // for isTransparentPNG can carry transparency into the file.
                byte[] bytes = screenShot.EncodeToPNG();
                Destroy(screenShot);

                // On desktop the folder is created on the first grab, and the image is written on
                // every grab, the first included.
                if (!System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/CrysX-Screen Grabs"))

                {
                    System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/CrysX-Screen Grabs");
                    m_MyText.text += "\nDirectory Created: CrysX-Screen Grabs";

                    // The canvas is turned on here and again after the write below, so a first
                    // grab enables it twice.
                    GameObject myCanvas = GameObject.Find("Canvas");
                    Canvas myComp = myCanvas.GetComponent<Canvas>();
                    myComp.enabled = true;
                }
                {
                    // The timestamp counts milliseconds, so two grabs within the same second get
                    // names of their own.
                    string filename = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/CrysX-Screen Grabs/Crystal_Viewer_screenGrab_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".png";

                    // WriteAllBytes can raise IOException or UnauthorizedAccessException, which
                    // the catch at the end turns into a log line.
                    System.IO.File.WriteAllBytes(filename, bytes);

                    m_cam.transform.position = oldCamPos;
                    GameObject myCanvas = GameObject.Find("Canvas");
                    Canvas myComp = myCanvas.GetComponent<Canvas>();
                    myComp.enabled = true;

                    // The callbacks are set after the box is queued; both are empty handlers.
                    UIBox myBox = new UIBox("choice", BUI.UIType.Message);
                    myBox.header = "Saved";
                    myBox.body = "High Resolution screenshot exported to " + filename;
                    myBox.buttons.Add(new UIButton("Okay!", QuitDialogBox));
                    Singleton<BUI>.Instance.AddToQueue(myBox);
                    myBox.onOpenedCallback = WhenMyBoxOpens;
                    myBox.onClosedCallback = WhenMyBoxCloses;
                }
            }
            else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
            {
                int resWidth = Screen.width;
                int resHeight = Screen.height;
                Vector3 oldCamPos = m_cam.transform.position;

                RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
                m_cam.targetTexture = rt;

                Texture2D screenShot;
                if (isTransparentPNG == true)
                {

                    screenShot = new Texture2D(resWidth, resHeight, TextureFormat.ARGB32, false);
                }
                else
                {

                    screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);

                }

                m_cam.Render();
                RenderTexture.active = rt;
                screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
                m_cam.targetTexture = null;
                RenderTexture.active = null;
                Destroy(rt);

                byte[] bytes = screenShot.EncodeToPNG();
                Destroy(screenShot);

                if (!System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/CrysX-Screen Grabs"))

                {
                    System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/CrysX-Screen Grabs");
                    m_MyText.text += "\nDirectory Created: CrysX-Screen Grabs";

                    GameObject myCanvas = GameObject.Find("Canvas");
                    Canvas myComp = myCanvas.GetComponent<Canvas>();
                    myComp.enabled = true;
                }
                {
                    string filename = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/CrysX-Screen Grabs/Crystal_Viewer_screenGrab_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".png";

                    System.IO.File.WriteAllBytes(filename, bytes);

                    m_cam.transform.position = oldCamPos;
                    GameObject myCanvas = GameObject.Find("Canvas");
                    Canvas myComp = myCanvas.GetComponent<Canvas>();
                    myComp.enabled = true;

                    UIBox myBox = new UIBox("choice", BUI.UIType.Message);
                    myBox.header = "Saved";
                    myBox.body = "High Resolution screenshot exported to " + filename;
                    myBox.buttons.Add(new UIButton("Okay!", QuitDialogBox));
                    Singleton<BUI>.Instance.AddToQueue(myBox);
                    myBox.onOpenedCallback = WhenMyBoxOpens;
                    myBox.onClosedCallback = WhenMyBoxCloses;
                }
            }
            else if (Application.platform == RuntimePlatform.LinuxPlayer || Application.platform == RuntimePlatform.LinuxEditor)
            {
                int resWidth = Screen.width;
                int resHeight = Screen.height;
                Vector3 oldCamPos = m_cam.transform.position;

                RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
                m_cam.targetTexture = rt;

                Texture2D screenShot;
                if (isTransparentPNG == true)
                {
                    screenShot = new Texture2D(resWidth, resHeight);
                }
                else
                {
                    screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
                }

                m_cam.Render();
                RenderTexture.active = rt;
                screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
                m_cam.targetTexture = null;
                RenderTexture.active = null;
                Destroy(rt);

                byte[] bytes = screenShot.EncodeToPNG();
                Destroy(screenShot);

                if (!System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/CrysX-Screen Grabs"))

                {
                    System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/CrysX-Screen Grabs");
                    m_MyText.text += "\nDirectory Created: CrysX-Screen Grabs";

                    GameObject myCanvas = GameObject.Find("Canvas");
                    Canvas myComp = myCanvas.GetComponent<Canvas>();
                    myComp.enabled = true;
                }
                {
                    string filename = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace("\\", "/") + "/CrysX-Screen Grabs/Crystal_Viewer_screenGrab_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".png";

                    System.IO.File.WriteAllBytes(filename, bytes);

                    m_cam.transform.position = oldCamPos;
                    GameObject myCanvas = GameObject.Find("Canvas");
                    Canvas myComp = myCanvas.GetComponent<Canvas>();
                    myComp.enabled = true;

                    UIBox myBox = new UIBox("choice", BUI.UIType.Message);
                    myBox.header = "Saved";
                    myBox.body = "High Resolution screenshot exported to " + filename;
                    myBox.buttons.Add(new UIButton("Okay!", QuitDialogBox));
                    Singleton<BUI>.Instance.AddToQueue(myBox);
                    myBox.onOpenedCallback = WhenMyBoxOpens;
                    myBox.onClosedCallback = WhenMyBoxCloses;
                }
            }
            else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                string name = "Crystal_Viewer_screenGrab_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff");
                StartCoroutine(TakeAndSaveScreenshotAndroid(name));
                m_MyText.text += "\n File saved at: Camera Roll/CrysX Screen Grabs/" + name;

                StartCoroutine(waitForDialogBox("Camera Roll/CrysX Screen Grabs/" + name));
            }
        }
        catch (Exception ioExp) when (ioExp is IOException || ioExp is UnauthorizedAccessException)
        {
            // Only I/O and access errors are caught here; the canvas is re-enabled and the message
            // is appended to the on-screen log.
            Console.WriteLine(ioExp.Message);
            myComp1.enabled = true;
            m_MyText.text += "\nScreenshot not saved: " + ioExp.Message;
        }
    }

    /// <summary>
    /// Waits for the end of the frame before rendering, then captures like the desktop path but
    /// with a 32-bit depth buffer. It passes the PNG to NativeGallery, which stores it in the named
    /// gallery album under the given name with a .png extension.
    /// </summary>
    IEnumerator TakeAndSaveScreenshotAndroid(string name)
    {
       yield return new WaitForEndOfFrame();

        int resWidth = Screen.width;
        int resHeight = Screen.height;
        Vector3 oldCamPos = m_cam.transform.position;

        RenderTexture rt = new RenderTexture(resWidth, resHeight, 32);
        m_cam.targetTexture = rt;

        Texture2D screenShot;
        if (isTransparentPNG == true)
        {

            screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
        }
        else
        {

            screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

        }


        m_cam.Render();
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
        m_cam.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);

        byte[] bytes = screenShot.EncodeToPNG();
        Destroy(screenShot);

        // The final null is the completion callback, so no result of the save is reported back.
        NativeGallery.SaveImageToGallery(bytes, "CrysX Screen Grabs", name + ".png", null);


    }

    /// <summary>
    /// Opens a fixed download address through Application.OpenURL.
    /// </summary>
    public void filesDownloadLink()
    {
        Application.OpenURL("https://www.ixsatra.com/wp-content/uploads/2019/01/MolFiles.zip");
    }

    /// <summary>
    /// Shared button handler for every dialog in this file; it closes the box that the pressed
    /// button belongs to.
    /// </summary>
    void QuitDialogBox(UIBox boxInfo, UIButton buttonInfo)
    {
        Singleton<BUI>.Instance.CloseBox(boxInfo);

    }

    /// <summary>
    /// Left empty; assigned as the open callback of the Saved dialogs.
    /// </summary>
    void WhenMyBoxOpens(BoxDataCombo dataCombo)
    {
    }

    /// <summary>
    /// Left empty; assigned as the close callback of the Saved dialogs.
    /// </summary>
    void WhenMyBoxCloses(BoxDataCombo dataCombo)
    {
    }

    /// <summary>
    /// Waits one second of unscaled time, so a zero timeScale does not delay it. It then restores
    /// the canvas hidden by screenGrab and confirms the save location.
    /// </summary>
    IEnumerator waitForDialogBox(string location)
    {
        yield return new WaitForSecondsRealtime(1);
       

        GameObject myCanvas = GameObject.Find("Canvas");
        Canvas myComp = myCanvas.GetComponent<Canvas>();
        myComp.enabled = true;

        UIBox myBox = new UIBox("choice", BUI.UIType.Message);
        myBox.header = "Saved";
        myBox.body = "Screen Grab saved at " + location;
        myBox.buttons.Add(new UIButton("Okay!", QuitDialogBox));

        Singleton<BUI>.Instance.AddToQueue(myBox);
        myBox.onOpenedCallback = WhenMyBoxOpens;
        myBox.onClosedCallback = WhenMyBoxCloses;
    }

}
