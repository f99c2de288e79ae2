/*
 * Handles per-frame input for a 3D structure viewer whose models hang under one pivot object.
 * Update first rotates that pivot from touch or mouse drags, then turns text labels to face the
 * camera. While selection mode is on, it raycasts each new click or tap to toggle lattice planes,
 * vector arrows, bond halves, unit cell edges or atoms, swapping their materials and appending a
 * line to m_MyText. selectedObjectsId tracks every selected name, and selectedAtomsId tracks only
 * atoms, which distanceMeasureButtonOnClick reads. selectButtonOnClick must turn selection mode on
 * before clicks select anything. Keys, spin, axis and draw-mode flags are then applied in the same
 * frame.
 */
using System.Diagnostics;
using System.Linq;
using LukeWaffel.BUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System;
using System.Runtime.InteropServices;

public partial class openButton : MonoBehaviour
{

    // Update is called once per frame
    void Update()
    {
        // On Android this branch runs HandleTouch; the next check is its else, so HandleTouch
        // runs once a frame.
        if (Input.touchSupported && Application.platform == RuntimePlatform.Android)
        {
            // HandleTouch is called here even when the touch is over a UI element, unlike the
            // generic touch branch below, which checks for UI first.
            HandleTouch();

            //This allows the user to spin the molecule a little easier
            if (!IsPointerOverUIObject())
            {
                // On Android, Unity by default also reports the first touch as mouse button 0, so
                // this block can run in the same frame as HandleTouch and add its own rotation to
                // the drag.
                if (Input.GetMouseButton(0))
                {
                    HandleMouse();
                }
            }
        }
        
        else if (Input.touchSupported && (Application.platform != RuntimePlatform.WebGLPlayer))
        {
            //Rotate pivot object on which all other gameObject molecule models are children of
            if (!IsPointerOverUIObject())
            {
                // Covers touch-capable platforms other than Android and WebGL, so a WebGL build
                // with touch support falls through to the mouse branch below.
                HandleTouch();
            }
        }
        else if (!IsPointerOverUIObject())
        {
            if (Input.GetMouseButton(0))
            {
                // Axis deltas are scaled by rotSpeed and by Deg2Rad, and Rotate reads the result
                // as degrees. For example, rotSpeed 100 and a Mouse X of 5 give 500 × 0.01745,
                // about 8.73 degrees for this frame.
                yaw = rotSpeed * Input.GetAxis("Mouse X") * Mathf.Deg2Rad;
                pitch = rotSpeed * Input.GetAxis("Mouse Y") * Mathf.Deg2Rad;

                // The two-argument Rotate turns about the pivot's own up and right axes, so each
                // drag turns the model relative to its current orientation. Yaw is negated before
                // use.
                emptyParentRotationPivot.transform.Rotate(Vector3.up, -yaw);
                emptyParentRotationPivot.transform.Rotate(Vector3.right, pitch);
            }
        }
        






        //If a molecule has been opened this is the below code

        if (isMoleculeOpened)
        {

            // The labels are looked up by tag only while the list is empty. Once the list has
            // entries, labels created later are not added until it is cleared again.
            if (textLabelsAtoms.Count == 0)
            {
                // FindGameObjectsWithTag returns only active objects, so inactive labels are not
                // collected.
                textLabelsAtoms = GameObject.FindGameObjectsWithTag("TextLabel").ToList();
                UnityEngine.Debug.Log("Used find by tag in update for text labels");

            }

            for (int i = 0; i < textLabelsAtoms.Count; i++)
            {
                // Unity's overloaded null check is true for destroyed objects, so labels removed
                // from the scene are skipped rather than touched.
                if (textLabelsAtoms[i] != null)
                {
                    // LookAt points the label's forward axis at the camera, and the 180 degree
                    // turn then flips it so the readable face points toward the viewer.
                    textLabelsAtoms[i].transform.LookAt(m_cam.transform);
                    textLabelsAtoms[i].transform.Rotate(0, 180, 0);
                }
            }

            //The code below determines what happens when the select fucntionality is turned on and a user clicks on an object. It changes the color of the atom, bond, lattice plane, unit cell, and the unitcell plane.
            if (isSelectButtonClicked && (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && (Input.GetTouch(0).phase == TouchPhase.Began))))
            {
                

                // The ray starts from the mouse position. On touch devices and in the editor, the
                // first touch replaces it whenever one is present.
                Ray ray = m_cam.ScreenPointToRay(Input.mousePosition);

                if (Input.touchSupported || (Application.platform == RuntimePlatform.WindowsEditor) || Application.platform == RuntimePlatform.OSXEditor)
                {
                    if (Input.touchCount > 0)
                    {
                        ray = m_cam.ScreenPointToRay(Input.GetTouch(0).position);
                    }
                }

                // Only objects with colliders can be hit, so a renderer without a collider can
                // never be selected.
                if (Physics.Raycast(ray, out RaycastHit hit))
                {
                    // The UI check comes after the raycast, so a click on a panel drawn over the
                    // model toggles nothing.
                    if (!IsPointerOverUIObject())
                    {

                        // Selection is keyed by GameObject name, not by instance. Copies of an
                        // object that share a name share one entry, so clicking any copy toggles
                        // all of them.
                        if (!selectedObjectsId.Contains(hit.transform.name))
                        {
                            // The name is recorded before the type branches below, so bonds, unit
                            // cell edges and planes are tracked here as well as atoms.
                            selectedObjectsId.Add(hit.transform.name);
                            // The branches test substrings in order: lattPlane, then vectorArrow,
                            // Bond and UnitCell. Any name matching none of them is treated as an
                            // atom and must parse as an integer.
                            if(hit.transform.name.Contains("lattPlane"))
                            {
                                m_MyText.text = m_MyText.text + "\nSelected Item: " + hit.transform.name;
                                
                                // Renderer.material gives this renderer its own material instance.
                                // The same instance is then assigned to the paired object below,
                                // so both halves share it.
                                Material tempMaterial = hit.transform.GetComponent<Renderer>().material;
                                Color32 tempColor32 = tempMaterial.color;
                                // A selected lattice plane drops to alpha 30 of 255, which is more
                                // transparent than the 75 restored on unselect.
                                tempColor32.a = 30;


                                //Sets the opacity of the latticePlane. 0 is completely transparent and 255 in completely opaque.
                                //This is changed to change opacity of a latticePlane when it is selected.
                                tempMaterial.SetFloat("_Metallic", 0.41f);
                                // These settings switch the Standard shader to its transparent
                                // mode. _Mode only records the mode, while the blend factors,
                                // disabled depth write, keywords and render queue 3000 are what
                                // change how it draws.
                                tempMaterial.SetFloat("_Glossiness", 0.56f);
                                tempMaterial.SetColor("_Color", tempColor32);
                                tempMaterial.SetFloat("_Mode", 3);
                                tempMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                                tempMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                                tempMaterial.SetInt("_ZWrite", 0);
                                tempMaterial.DisableKeyword("_ALPHATEST_ON");
                                tempMaterial.EnableKeyword("_ALPHABLEND_ON");
                                tempMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                                tempMaterial.renderQueue = 3000;

                                hit.transform.GetComponent<Renderer>().material = tempMaterial;


                                // Planes come in pairs. An original named "X" has a partner
                                // "X_duplicate", and a duplicate's partner is the text before its
                                // first underscore. For example, "lattPlane1_duplicate" maps back
                                // to "lattPlane1".
                                if (!hit.transform.name.Contains("duplicate"))
                                {
                                    GameObject.Find(hit.transform.name + "_duplicate").transform.GetComponent<Renderer>().material = tempMaterial;
                                }
                                else
                                {
                                    GameObject.Find(hit.transform.name.Split('_')[0]).transform.GetComponent<Renderer>().material = tempMaterial;
                                }

                            }
                            else if (hit.transform.name.Contains("vectorArrow"))
                            {
                                m_MyText.text = m_MyText.text + "\nSelected Item: " + hit.transform.name;

                                Material tempMaterial = hit.transform.GetComponent<Renderer>().material;
                                Color32 tempColor32 = tempMaterial.color;
                                // A selected arrow uses alpha 75. Unselecting it later sets alpha
                                // 167 but keeps the transparent blend settings applied here.
                                tempColor32.a = 75;
                                tempMaterial.SetFloat("_Metallic", 0.41f);
                                tempMaterial.SetFloat("_Glossiness", 0.56f);
                                tempMaterial.SetColor("_Color", tempColor32);
                                tempMaterial.SetFloat("_Mode", 3);
                                tempMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                                tempMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                                tempMaterial.SetInt("_ZWrite", 0);
                                tempMaterial.DisableKeyword("_ALPHATEST_ON");
                                tempMaterial.EnableKeyword("_ALPHABLEND_ON");
                                tempMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                                tempMaterial.renderQueue = 3000;
                                hit.transform.GetComponent<Renderer>().material = tempMaterial;
                                if (!hit.transform.name.Contains("duplicate"))
                                {
                                    GameObject.Find(hit.transform.name + "_duplicate").transform.GetComponent<Renderer>().material = tempMaterial;
                                }
                                else
                                {
                                    GameObject.Find(hit.transform.name.Split('_')[0]).transform.GetComponent<Renderer>().material = tempMaterial;
                                }

                            }
                            else if(hit.transform.name.Contains("Bond"))
                            {
                                // Bond names split on underscores into three parts. For example,
                                // "Bond_3_7" gives "Bond", "3" and "7", the two atom numbers at
                                // its ends.
                                string[] bondParse = hit.transform.name.Split('_');
                                m_MyText.text = m_MyText.text + "\nSelected Item: " + hit.transform.name;
                                // A new Standard material is made for each click rather than
                                // editing the shared one, so the other bonds keep their own
                                // materials.
                                Material mat1 = new Material(Shader.Find("Standard"));
                                // The parsed atom number indexes pseudoAtomIndex directly, which
                                // gives the row of CPKcolorRGB to use. Columns 0 to 2 are the red,
                                // green and blue bytes, and alpha 170 marks the bond as selected.
                                Color32 color32ab = new Color32(((byte)CPKcolorRGB[pseudoAtomIndex[int.Parse(bondParse[1])], 0]), (byte)CPKcolorRGB[pseudoAtomIndex[int.Parse(bondParse[1])], 1], (byte)CPKcolorRGB[pseudoAtomIndex[int.Parse(bondParse[1])], 2], 170);
                                mat1.SetFloat("_Metallic", 0.41f);
                                mat1.SetFloat("_Glossiness", 0.56f);
                                mat1.SetColor("_Color", color32ab);
                                //_Mode was set to "Fade". This is now changed to "transparency"
                                mat1.SetFloat("_Mode", 3);
                                mat1.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                                mat1.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                                mat1.SetInt("_ZWrite", 0);
                                mat1.DisableKeyword("_ALPHATEST_ON");
                                mat1.EnableKeyword("_ALPHABLEND_ON");
                                mat1.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                                mat1.renderQueue = 3000;
                                hit.transform.GetComponent<Renderer>().material = mat1;



                                //This below changes the other side of the bond (ie change the half bond colored by atom A to atom B)
                                GameObject hit2 = GameObject.Find("Bond_" + bondParse[2] + "_" + bondParse[1]);
                                // The opposite half, for example "Bond_7_3" for "Bond_3_7", gets
                                // the second atom's colour. Only the clicked half's name goes into
                                // selectedObjectsId, so each half keeps its own entry.
                                Material mat2 = new Material(Shader.Find("Standard"));
                                Color32 color32ba = new Color32(((byte)CPKcolorRGB[pseudoAtomIndex[int.Parse(bondParse[2])], 0]), (byte)CPKcolorRGB[pseudoAtomIndex[int.Parse(bondParse[2])], 1], (byte)CPKcolorRGB[pseudoAtomIndex[int.Parse(bondParse[2])], 2], 170);
                                mat2.SetFloat("_Metallic", 0.41f);
                                mat2.SetFloat("_Glossiness", 0.56f);
                                mat2.SetColor("_Color", color32ba);
                                //_Mode was set to "Fade". This is now changed to "transparency"
                                mat2.SetFloat("_Mode", 3);
                                mat2.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                                mat2.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                                mat2.SetInt("_ZWrite", 0);
                                mat2.DisableKeyword("_ALPHATEST_ON");
                                mat2.EnableKeyword("_ALPHABLEND_ON");
                                mat2.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                                mat2.renderQueue = 3000;
                                hit2.transform.GetComponent<Renderer>().material = mat2;
                            }
                            else if(hit.transform.name.Contains("UnitCell"))
                            {
                                m_MyText.text = m_MyText.text + "\nSelected Item: " + hit.transform.name;


                                Material tempMaterial1 = new Material(Shader.Find("Standard"));
                                // Unit cell edges use a fixed grey at alpha 75 when selected
                                // instead of a colour read from an element table.
                                Color32 tempColor32 = new Color32(121,126,135,75);
                                
                                
                                tempMaterial1.SetFloat("_Metallic", 0.41f);
                                tempMaterial1.SetFloat("_Glossiness", 0.56f);
                                tempMaterial1.SetColor("_Color", tempColor32);
                                tempMaterial1.SetFloat("_Mode", 3);
                                tempMaterial1.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                                tempMaterial1.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                                tempMaterial1.SetInt("_ZWrite", 0);
                                tempMaterial1.DisableKeyword("_ALPHATEST_ON");
                                tempMaterial1.EnableKeyword("_ALPHABLEND_ON");
                                tempMaterial1.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                                tempMaterial1.renderQueue = 3000;

                                // The lookup matches names exactly equal to "UnitCell", while the
                                // branch test above only requires the name to contain it.
                                GameObject[] unitCells = FindGameObjectsWithName("UnitCell");
                                // Exactly the first 12 objects found receive the material here.
                                // The unselect branch instead loops over every edge found.
                                for(int i = 0; i < 12; i ++)
                                {
                                    
                                    unitCells[i].transform.GetComponent<Renderer>().material = tempMaterial1;
                                }

                            }
                            else
                            {

                                // This guards selectedAtomsId separately from selectedObjectsId,
                                // so an atom is listed at most once for the distance measurement.
                                if (!selectedAtomsId.Contains(hit.transform.name))
                                {
                                    // The atom's name is its id. pseudoAtomId.IndexOf gives its
                                    // position in the parallel lists, and pseudoAtomIndex gives
                                    // its element row. For example, if id 12 sits at position 4
                                    // and pseudoAtomIndex[4] is 8, the line shows "#12" with
                                    // elementSymbols[8] and the coordinates at position 4.
                                    m_MyText.text = m_MyText.text + "\nSelected Atom: #" + hit.transform.name + elementSymbols[pseudoAtomIndex[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))]] + "\nPosition: " + pseudoAtomXPos[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))].ToString() + ", " + pseudoAtomYPos[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))].ToString() + ", " + pseudoAtomZPos[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))].ToString();
                                    selectedAtomsId.Add(hit.transform.name);
                                    Material tempMaterial2 = new Material(Shader.Find("Standard"));
                                    // The same element row picks the CPK colour, and alpha 170
                                    // makes the selected atom translucent.
                                    Color32 tempColor32 = new Color32((byte)CPKcolorRGB[pseudoAtomIndex[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))], 0], (byte)CPKcolorRGB[pseudoAtomIndex[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))], 1], (byte)CPKcolorRGB[pseudoAtomIndex[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))], 2], 170);
                                    tempMaterial2.SetFloat("_Metallic", 0.41f);
                                    tempMaterial2.SetFloat("_Glossiness", 0.56f);
                                    tempMaterial2.SetColor("_Color", tempColor32);
                                    tempMaterial2.SetFloat("_Mode", 3);
                                    tempMaterial2.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                                    tempMaterial2.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                                    tempMaterial2.SetInt("_ZWrite", 0);
                                    tempMaterial2.DisableKeyword("_ALPHATEST_ON");
                                    tempMaterial2.EnableKeyword("_ALPHABLEND_ON");
                                    tempMaterial2.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                                    tempMaterial2.renderQueue = 3000;

                                    hit.transform.GetComponent<Renderer>().material = tempMaterial2;

                                    // Every copy of the atom shares its name, and its label is
                                    // named with "textLabel" appended. One material is applied to
                                    // all copies, and the labels are revealed by scaling them to
                                    // 1.
                                    GameObject[] atomsFound = FindGameObjectsWithName(hit.transform.name);
                                    GameObject[] textLabels = FindGameObjectsWithName(hit.transform.name + "textLabel");
                                    for (int i = 0; i < atomsFound.Length; i++)
                                    {
                                        atomsFound[i].transform.GetComponent<Renderer>().material = tempMaterial2;
                                        // Labels are paired with copies by index, so the i-th
                                        // label found is shown along with the i-th copy.
                                        textLabels[i].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                                    }

                                }
                            }
                            
                            
                            
                        }
                        else
                        {
                            // The name is removed first, so the object counts as unselected even
                            // before its material is restored below.
                            selectedObjectsId.RemoveAt(selectedObjectsId.IndexOf(hit.transform.name));

                            

                            if (hit.transform.name.Contains("lattPlane"))
                            {
                                m_MyText.text = m_MyText.text + "\nUnselected Item: " + hit.transform.name;

                                Material tempMaterial = hit.transform.GetComponent<Renderer>().material;
                                Color32 tempColor32 = tempMaterial.color;
                                // Alpha 75 is the plane's unselected opacity, so it stays partly
                                // see-through after it is deselected.
                                tempColor32.a = 75;
                                //Sets the opacity of the latticePlane. 0 is completely transparent and 255 in completely opaque.
                                //This is changed to change opacity of a latticePlane when it is selected.

                                tempMaterial.SetFloat("_Metallic", 0.41f);
                                tempMaterial.SetFloat("_Glossiness", 0.56f);
                                tempMaterial.SetColor("_Color", tempColor32);
                                tempMaterial.SetFloat("_Mode", 3);
                                tempMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                                tempMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                                tempMaterial.SetInt("_ZWrite", 0);
                                tempMaterial.DisableKeyword("_ALPHATEST_ON");
                                tempMaterial.EnableKeyword("_ALPHABLEND_ON");
                                tempMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                                tempMaterial.renderQueue = 3000;

                                hit.transform.GetComponent<Renderer>().material = tempMaterial;


                                

                                if (!hit.transform.name.Contains("duplicate"))
                                {
                                    GameObject.Find(hit.transform.name + "_duplicate").transform.GetComponent<Renderer>().material = tempMaterial;
                                }
                                else
                                {
                                    GameObject.Find(hit.transform.name.Split('_')[0]).transform.GetComponent<Renderer>().material = tempMaterial;
                                }


                            }
                            else if (hit.transform.name.Contains("vectorArrow"))
                            {
                                m_MyText.text = m_MyText.text + "\nUnselected Item: " + hit.transform.name;

                                Material tempMaterial = hit.transform.GetComponent<Renderer>().material;
                                Color32 tempColor32 = tempMaterial.color;
                                // Only colour, metallic and glossiness are reset here, on the
                                // arrow's own material instance.
                                tempColor32.a = 167;
                                tempMaterial.SetColor("_Color", tempColor32);
                                tempMaterial.SetFloat("_Metallic", 0f);
                                tempMaterial.SetFloat("_Glossiness", 0.56f);
                                hit.transform.GetComponent<Renderer>().material = tempMaterial;
                                if (!hit.transform.name.Contains("duplicate"))
                                {
                                    GameObject.Find(hit.transform.name + "_duplicate").transform.GetComponent<Renderer>().material = tempMaterial;
                                }
                                else
                                {
                                    GameObject.Find(hit.transform.name.Split('_')[0]).transform.GetComponent<Renderer>().material = tempMaterial;
                                }

                            }
                            else if (hit.transform.name.Contains("Bond"))
                            {
                                m_MyText.text = m_MyText.text + "\nUnselected Item: " + hit.transform.name;
                                string[] bondParse = hit.transform.name.Split('_');
                                Material mat1 = new Material(Shader.Find("Standard"));
                                // Alpha 255 restores the bond's full colour. The transparent blend
                                // mode is still set, so the bond draws opaque while staying in the
                                // transparent queue.
                                Color32 color32ab = new Color32(((byte)CPKcolorRGB[pseudoAtomIndex[int.Parse(bondParse[1])], 0]), (byte)CPKcolorRGB[pseudoAtomIndex[int.Parse(bondParse[1])], 1], (byte)CPKcolorRGB[pseudoAtomIndex[int.Parse(bondParse[1])], 2], 255);
                                mat1.SetFloat("_Metallic", 0.41f);
                                mat1.SetFloat("_Glossiness", 0.56f);
                                mat1.SetColor("_Color", color32ab);
                                //_Mode was set to "Fade". This is now changed to "transparency"
                                mat1.SetFloat("_Mode", 3);
                                mat1.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                                mat1.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                                mat1.SetInt("_ZWrite", 0);
                                mat1.DisableKeyword("_ALPHATEST_ON");
                                mat1.EnableKeyword("_ALPHABLEND_ON");
                                mat1.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                                mat1.renderQueue = 3000;
                                hit.transform.GetComponent<Renderer>().material = mat1;



                                //This below changes the other side of the bond (ie change the half bond colored by atom A to atom B)
                                GameObject hit2 = GameObject.Find("Bond_" + bondParse[2] + "_" + bondParse[1]);
                                Material mat2 = new Material(Shader.Find("Standard"));
                                Color32 color32ba = new Color32(((byte)CPKcolorRGB[pseudoAtomIndex[int.Parse(bondParse[2])], 0]), (byte)CPKcolorRGB[pseudoAtomIndex[int.Parse(bondParse[2])], 1], (byte)CPKcolorRGB[pseudoAtomIndex[int.Parse(bondParse[2])], 2], 255);
                                mat2.SetFloat("_Metallic", 0.41f);
                                mat2.SetFloat("_Glossiness", 0.56f);
                                mat2.SetColor("_Color", color32ba);
                                //_Mode was set to "Fade". This is now changed to "transparency"
                                mat2.SetFloat("_Mode", 3);
                                mat2.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                                mat2.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                                mat2.SetInt("_ZWrite", 0);
                                mat2.DisableKeyword("_ALPHATEST_ON");
                                mat2.EnableKeyword("_ALPHABLEND_ON");
                                mat2.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                                mat2.renderQueue = 3000;
                                hit2.transform.GetComponent<Renderer>().material = mat2;
                            }
                            else if (hit.transform.name.Contains("UnitCell"))
                            {
                                m_MyText.text = m_MyText.text + "\nUnselected Item: " + hit.transform.name;

                                Material tempMaterial1 = new Material(Shader.Find("Standard"));
                                // Full alpha restores the grey edges, and the single material is
                                // shared by every edge found.
                                Color32 tempColor32 = new Color32(121, 126, 135, 255);


                                tempMaterial1.SetFloat("_Metallic", 0.41f);
                                tempMaterial1.SetFloat("_Glossiness", 0.56f);
                                tempMaterial1.SetColor("_Color", tempColor32);
                                tempMaterial1.SetFloat("_Mode", 3);
                                tempMaterial1.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                                tempMaterial1.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                                tempMaterial1.SetInt("_ZWrite", 0);
                                tempMaterial1.DisableKeyword("_ALPHATEST_ON");
                                tempMaterial1.EnableKeyword("_ALPHABLEND_ON");
                                tempMaterial1.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                                tempMaterial1.renderQueue = 3000;

                                GameObject[] unitCells = FindGameObjectsWithName("UnitCell");
                                foreach (GameObject unitCell in unitCells)
                                {
                                    unitCell.transform.GetComponent<Renderer>().material = tempMaterial1;
                                }

                            }
                            else
                            {
                                // The log line is built with the same id-to-position lookups used
                                // when selecting, so it must run while the name still parses as a
                                // known id.
                                m_MyText.text = m_MyText.text + "\nUnselected Atom: #" + hit.transform.name + elementSymbols[pseudoAtomIndex[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))]] + "\nPosition: " + pseudoAtomXPos[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))].ToString() + ", " + pseudoAtomYPos[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))].ToString() + ", " + pseudoAtomZPos[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))].ToString();
                                // Unselecting an atom removes it from selectedAtomsId as well, so
                                // a later distance measurement ignores it.
                                selectedAtomsId.RemoveAt(selectedAtomsId.IndexOf(hit.transform.name));
                                // A fresh Standard material keeps its default opaque mode, so the
                                // atom returns to a solid colour.
                                Material tempMaterial2 = new Material(Shader.Find("Standard"));
                                Color32 tempColor32 = new Color32((byte)CPKcolorRGB[pseudoAtomIndex[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))], 0], (byte)CPKcolorRGB[pseudoAtomIndex[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))], 1], (byte)CPKcolorRGB[pseudoAtomIndex[pseudoAtomId.IndexOf(int.Parse(hit.transform.name))], 2], 255);
                                tempMaterial2.SetFloat("_Metallic", 0.41f);
                                tempMaterial2.SetFloat("_Glossiness", 0.56f);
                                tempMaterial2.color = tempColor32;
                                hit.transform.GetComponent<Renderer>().material = tempMaterial2;

                                GameObject[] atomsFound = FindGameObjectsWithName(hit.transform.name);
                                GameObject[] textLabels = FindGameObjectsWithName(hit.transform.name + "textLabel");
                                for (int i = 0; i < atomsFound.Length; i++)
                                {
                                    atomsFound[i].transform.GetComponent<Renderer>().material = tempMaterial2;
                                    // Scaling the labels to zero hides them while keeping them
                                    // active, so find-by-name and find-by-tag lookups can still
                                    // return them.
                                    textLabels[i].transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
                                }



                            }
                        }
                       

                    }

                }
            }
        }













        //Used for moving and zooming the camera on keyboard

        if (Input.GetKey(KeyCode.RightArrow))
        {
            // Each held arrow key moves the camera 0.1 units per frame along its own axes, so the
            // pan speed depends on the frame rate. Right arrow moves along negative x.
            if (!IsPointerOverUIObject())
            {
                m_cam.transform.Translate(new Vector3(-0.1f, 0.0f, 0.0f));
            }
        }

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            if (!IsPointerOverUIObject())
            {
                m_cam.transform.Translate(new Vector3(0.1f, 0.0f, 0.0f));
            }
        }

        if (Input.GetKey(KeyCode.UpArrow))
        {
            if (!IsPointerOverUIObject())
            {
                m_cam.transform.Translate(new Vector3(0.0f, -0.1f, 0.0f));
            }
        }

        if (Input.GetKey(KeyCode.DownArrow))
        {
            if (!IsPointerOverUIObject())
            {
                m_cam.transform.Translate(new Vector3(0.0f, 0.1f, 0.0f));
            }
        }

        // W and S zoom the camera while held, but only when the pointer is not over UI.
        if (Input.GetKey(KeyCode.W))
        {
            if (!IsPointerOverUIObject())
            {
                zoomIn();
            }
        }

        if (Input.GetKey(KeyCode.S))
        {
            if (!IsPointerOverUIObject())
            {
                zoomOut();
                
            }
        }

        if (spinOnOff)
        {
            
            // Auto-spin turns the pivot 40 degrees per second about its own up axis. Scaling by
            // deltaTime keeps the speed the same at any frame rate.
            emptyParentRotationPivot.transform.Rotate(Vector3.up * Time.deltaTime * 40.0f);

        }

        if(isShowAxisOn)
        {
            // The three axis labels are looked up by name every frame while axes are shown, then
            // turned to face the camera in the same way as the atom labels.
            alignAxis();
            GameObject.Find("aAxisText").transform.LookAt(m_cam.transform);
            GameObject.Find("aAxisText").transform.Rotate(0, 180, 0);

            GameObject.Find("bAxisText").transform.LookAt(m_cam.transform);
            GameObject.Find("bAxisText").transform.Rotate(0, 180, 0);

            GameObject.Find("cAxisText").transform.LookAt(m_cam.transform);
            GameObject.Find("cAxisText").transform.Rotate(0, 180, 0);
        }

        // The grid controls are shown or hidden every frame by scale rather than by deactivation,
        // so they stay active and can still be found by name.
        if (isDraw3DMolButtonClicked)
        {
            Vector3 temp = new Vector3(1.0f, 1.0f, 1.0f);
            gridSizeSlider.transform.localScale = temp;
            unitSizeSlider.transform.localScale = temp;
            gridSizeDummyText.transform.localScale = temp;
            unitSizeDummyText.transform.localScale = temp;

            if (Input.GetMouseButtonDown(0))
            {
                Ray ray = m_cam.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out RaycastHit hit))
                {
                    if (!IsPointerOverUIObject())
                    {
                        if(hit.transform.name.Contains("gridCustomMol"))
                        {
                            // The world-space point where the ray met the grid is stored for
                            // whatever later adds the atom at that position.
                            drawMoleculeTempPosition = hit.point;
                            

                            m_MyText.text = "\n\nEnter the atomic symbol of the\natom you wish to add to this position\nin the input field";

                            // The symbol input and its submit control are revealed by setting
                            // their scale to 1.
                            GameObject gridSelectionTextInput = GameObject.Find("AtomSymbol");
                            GameObject submitAtomSymbolGo = GameObject.Find("submitAtomSymbolGo");
                            Vector3 temp1 = new Vector3(1f, 1f, 1f);
                            gridSelectionTextInput.transform.localScale = temp1;
                            submitAtomSymbolGo.transform.localScale = temp1;
                            
                        }
                        
                    }
                }

                // On the frame of a click in draw mode, Update returns here.
                return;
            }
        }
        else
        {
            Vector3 temp = new Vector3(0.0f, 0.0f, 0.0f);
            gridSizeSlider.transform.localScale = temp;
            unitSizeSlider.transform.localScale = temp;
            gridSizeDummyText.transform.localScale = temp;
            unitSizeDummyText.transform.localScale = temp;
        }

    }

    /// <summary>
    /// Empty. Unity still calls it for each GUI event.
    /// </summary>
    void OnGUI()
    {
        
    }




    /// <summary>
    /// Handles single-finger drags only. With two or more fingers nothing rotates. A stationary
    /// finger leaves FirstPoint unchanged, so the next move is measured from the last recorded
    /// point.
    /// </summary>
    void HandleTouch()
    {

        if (Input.touchCount == 1)
        {
            
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                FirstPoint = Input.GetTouch(0).position;
            }

            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                SecondPoint = Input.GetTouch(0).position;

                // The angle is measured from the finger's previous position, so each frame of a
                // drag adds only what the finger moved since the last one.
                xAngle = (SecondPoint.x - FirstPoint.x) * rotSpeedMobile * Mathf.Deg2Rad;
                // The pixel deltas are scaled by rotSpeedMobile and Deg2Rad, and Rotate reads the
                // result as degrees. For example, a 20 pixel move with rotSpeedMobile 10 gives
                // about 3.49 degrees.
                yAngle = (SecondPoint.y - FirstPoint.y) * rotSpeedMobile * Mathf.Deg2Rad;

                // As with the mouse, the pivot turns about its own axes, with horizontal movement
                // negated.
                emptyParentRotationPivot.transform.Rotate(Vector3.up, -xAngle);
                emptyParentRotationPivot.transform.Rotate(Vector3.right, yAngle);
                FirstPoint = SecondPoint;
            }

        }
    }

    bool IsPointerOverUIObject()
    {
        // Without an event system in the scene no UI element receives the pointer.
        return UnityEngine.EventSystems.EventSystem.current != null && UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
    }

    /// <summary>
    /// Every live object of this name, such as all copies of an atom or all 12 unit cell edges.
    /// </summary>
    GameObject[] FindGameObjectsWithName(string name)
    {
        // Scans every active GameObject and matches the whole name, so the cost grows with scene
        // size. It runs on each click that needs it.
        return FindObjectsOfType<GameObject>().Where(go => go.name == name).ToArray();
    }

    /// <summary>
    /// Toggles selection mode and tints the button to show the state: blue when on, white when off.
    /// The else-if condition always holds when it is reached.
    /// </summary>
    public void selectButtonOnClick()
    {
        if (!isSelectButtonClicked)
        {
            isSelectButtonClicked = true;
            // The button is found by name each time, so it must be named "SelectButton" and be
            // active.
            Color32 temp = new Color32(106, 144, 231, 255);
            GameObject.Find("SelectButton").GetComponent<Image>().color = temp;
        }
        else if (isSelectButtonClicked)
        {
            isSelectButtonClicked = false;
            Color32 temp = new Color32(255, 255, 255, 255);
            GameObject.Find("SelectButton").GetComponent<Image>().color = temp;
        }

    }

    /// <summary>
    /// Reports the straight-line distance between exactly two selected atoms, taken in the order
    /// they were selected. Any other count queues a warning dialog instead.
    /// </summary>
    public void distanceMeasureButtonOnClick()
    {
        if(selectedAtomsId.Count == 2)
        {

            // Each stored name is parsed back to an id and mapped through pseudoAtomId to a
            // position in the coordinate lists.
            double atom1X = pseudoAtomXPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[0].ToString()))];
            double atom1Y = pseudoAtomYPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[0].ToString()))];
            double atom1Z = pseudoAtomZPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[0].ToString()))];

            double atom2X = pseudoAtomXPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[1].ToString()))];
            double atom2Y = pseudoAtomYPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[1].ToString()))];
            double atom2Z = pseudoAtomZPos[pseudoAtomId.IndexOf(int.Parse(selectedAtomsId[1].ToString()))];

            Vector3 atom1Pos = new Vector3((float)atom1X, (float)atom1Y, (float)atom1Z);
            Vector3 atom2Pos = new Vector3((float)atom2X, (float)atom2Y, (float)atom2Z);
            // The coordinates are narrowed from double to float before Vector3.Distance. For
            // example, atoms at (0,0,0) and (1,1,1) report about 1.732 Angstroms.
            float distanceBetweenAtoms = Vector3.Distance(atom1Pos, atom2Pos);

            m_MyText.text = m_MyText.text + "\nDistance (Bond Length): atom #" + selectedAtomsId[0].ToString() + "  and atom #" + selectedAtomsId[1].ToString() + "=  " + distanceBetweenAtoms.ToString() + " Angstroms";

        }
        else if(selectedAtomsId.Count > 2)
        {
            // The dialog goes into the BUI queue, and its single button calls QuitDialogBox.
            UIBox box = new UIBox("dialog", BUI.UIType.Message);
            box.header = "Uh oh!";
            box.body = "Please select 2 atoms only!";
            box.buttons.Add(new UIButton("Okay!", QuitDialogBox));
            BUI.Instance.AddToQueue(box);
        }
        else if(selectedAtomsId.Count < 2)
        {
            UIBox box = new UIBox("dialog", BUI.UIType.Message);
            box.header = "Uh oh!";
            box.body = "Please select at least 2 atoms!";
            box.buttons.Add(new UIButton("Okay!", QuitDialogBox));
            BUI.Instance.AddToQueue(box);
        }

        // The flag flips on every press, whether or not a distance was printed.
        if(!isDistanceMeasureOn)
        {
            isDistanceMeasureOn = true;
        }
        else if(isDistanceMeasureOn)
        {
            isDistanceMeasureOn = false;
        }
    }

}
