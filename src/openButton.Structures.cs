/*
 * Loads atomic structures from text and builds them in the scene. The XYZ, molfile, $coord, CIF,
 * POSCAR and extended XYZ readers each turn their input into XYZ text for readXYZ. readXYZ fills
 * the shared atom fields, rebuilds emptyParentRotationPivot, places the camera and draws atoms,
 * half bonds and labels under that pivot. The crystal readers then pass through drawCrystal, which
 * replaces the padded box readXYZ leaves in drawlatticeVector3A, B and C with the real cell and
 * draws it. readCUB parses a cube file itself, keeps its grid in densValPos and densValNeg, and
 * hands it to drawIsosurface for marching cubes.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using org.mariuszgromada.math.mxparser;
using Nezix;

public partial class openButton : MonoBehaviour
{
    void readXYZ(string lines)
    {
        // The pseudoAtom lists are refilled below for each load, so they are emptied first;
        // otherwise the previous structure's atoms would stay ahead of the new ones.
        pseudoAtomIndex.Clear();
        pseudoAtomName.Clear();
        pseudoAtomXPos.Clear();
        pseudoAtomYPos.Clear();
        pseudoAtomZPos.Clear();
        pseudoAtomId.Clear();


        using (StringReader str = new StringReader(lines))
        {
            // Define string to hold file data and int to hold current line
            string wholeLine = string.Empty;
            // line counts every line read, starting from 1. k counts only the atom lines parsed so
            // far, and it is the index each one is stored at.
            int line = 1;
            int k = 0;

            // Read line by line the file
            while ((wholeLine = str.ReadLine()) != null)
            {
                // Split the loaded text, with an empty space and the first line, that contains the number of atoms, the ground energy, etc, being removed
                if (line == 1)
                {
                    nat = 0;
                    // A first line that is not a plain integer leaves nat at 0. The atom parsing
                    // is then skipped, the old arrays are not replaced, and the new pivot stays
                    // empty.
                    if (int.TryParse(wholeLine, out nat))
                    {
                        nat = (int.Parse(wholeLine));
                        // The arrays are sized to the declared count and replace those of any
                        // earlier structure, so every later loop indexes them from 0 to nat - 1.
                        xPos = new double[nat];
                        yPos = new double[nat];
                        zPos = new double[nat];
                        atomName = new string[nat];
                        atomNameIndex = new int[nat];
                    }
                }
                else if (line == 2)
                {
                }
                else
                {
                    // Only the first nat atom lines are parsed. Tokens are split on any
                    // whitespace: the first is the symbol, the next three are the coordinates, and
                    // further columns are ignored. Lines past the count are not parsed but are
                    // still shown in the text panel.
                    if (k < nat)
                    {
                        string[] parts = wholeLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

                        atomName[k] = parts[0];
                        xPos[k] = double.Parse(parts[1]);
                        yPos[k] = double.Parse(parts[2]);
                        zPos[k] = double.Parse(parts[3]);
                        k++;
                    }

                    // Every line from the third on, atom or not, is appended to the on-screen
                    // text.
                    m_MyText.text = m_MyText.text + "\n" + wholeLine;
                }
                line++;
            }

            // All atoms, bonds, labels and cell lines are parented to this pivot, so destroying it
            // removes the previous structure in one call. The pivot is remade even when the new
            // file has no atoms.
            Destroy(emptyParentRotationPivot);
            emptyParentRotationPivot = new GameObject();

            // With no atoms nothing is drawn and isMoleculeOpened is not set.
            if (nat != 0)
            {
                for (var i = 0; i < nat; i++)
                {
                    pseudoAtomName.Add(atomName[i]);
                    pseudoAtomXPos.Add(xPos[i]);
                    pseudoAtomYPos.Add(yPos[i]);
                    pseudoAtomZPos.Add(zPos[i]);

                    // Looks up the element's index, which selects its colour and radius in
                    // drawAtoms and drawBonds. An atom whose symbol matches no entry keeps index 0
                    // from the array's creation and adds nothing to pseudoAtomIndex, so that list
                    // is then shorter than the other pseudoAtom lists.
                    for (int j = 0; j < elementSymbols.Length; j++)
                    {
                        if (atomName[i].Trim() == elementSymbols[j].Trim())
                        {
                            atomNameIndex[i] = j;
                            pseudoAtomIndex.Add(j);
                        }

                    }


                }

                // The centroid of the atoms: for atoms at x = 0, 1 and 5, xMean is 6 / 3 = 2.
                xMean = 0.0;
                yMean = 0.0;
                zMean = 0.0;
                for (var i = 0; i < nat; i++)
                {
                    xMean = xMean + xPos[i];
                    yMean = yMean + yPos[i];
                    zMean = zMean + zPos[i];
                }

                xMean = xMean / nat;
                yMean = yMean / nat;
                zMean = zMean / nat;

                // With the pivot at the centroid, turning the pivot spins the structure about its
                // own centre.
                emptyParentRotationPivot.transform.position = new Vector3((float)xMean, (float)yMean, (float)zMean);

                // The camera must be found before drawAtoms runs, because drawAtoms turns every
                // label toward m_cam.
                m_cam = (transform.Find("Main Camera")).gameObject.GetComponent<Camera>();

                // The camera sits 15 units behind the centroid along z: a centroid of (1, 2, 3)
                // puts it at (1, 2, -12).
                m_cam.transform.position = new Vector3((float)(xMean), (float)(yMean), (float)(zMean - 15.0));

                this.drawAtoms();
                
                // drawBonds also sets the min and max extents that are read just below.
                this.drawBonds();
                
                isMoleculeOpened = true;

                // Labels are collected by tag over the whole scene, after drawAtoms has made one
                // per atom.
                textLabelsAtoms = GameObject.FindGameObjectsWithTag("TextLabel").ToList();

                Debug.Log("number of text labels " + textLabelsAtoms.Count);
                    
                // Without a cell, the drawn box is the atoms' extent padded by 20 on each axis:
                // atoms from x = -1 to 3 give A = (24, 0, 0). drawCrystal overwrites these vectors
                // with the real cell afterwards.
                drawlatticeVector3A = new Vector3(xMaxExtent - xMinExtent + 20f, 0f, 0f);
                drawlatticeVector3B = new Vector3(0f, yMaxExtent - yMinExtent + 20f, 0f);
                drawlatticeVector3C = new Vector3(0f, 0f, zMaxExtent - zMinExtent + 20f);

            }

        }
    }

    /// <summary>
    /// Draws one sphere and one number label per atom from the arrays readXYZ fills, parenting both
    /// to emptyParentRotationPivot. It needs nat, the position arrays, atomNameIndex and m_cam set
    /// beforehand, and it adds each index to pseudoAtomId.
    /// </summary>
    void drawAtoms()
    {

        for (var i = 0; i < nat; i++)
        {
            // The sphere is named by its atom index, the same number used in pseudoAtomId, in the
            // label text and in the Bond_i_j names.
            atomSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            atomSphere.AddComponent<MeshCollider>();    // creates a collider 
            atomSphere.tag = "Atom";
            atomSphere.name = (i).ToString();

            pseudoAtomId.Add(i);

            // The colour comes from the row of CPKcolorRGB chosen by the element index, with each
            // channel cast to a byte and the colour fully opaque.
            Material atomMaterial = new Material(Shader.Find("Standard"));
            Color32 atomColorRGB = new Color32((byte)CPKcolorRGB[atomNameIndex[i],0], (byte)CPKcolorRGB[atomNameIndex[i], 1], (byte)CPKcolorRGB[atomNameIndex[i], 2], 255);
            atomMaterial.SetFloat("_Metallic", 0.41f);
            atomMaterial.SetFloat("_Glossiness", 0.56f);
            atomMaterial.color = atomColorRGB;
            atomSphere.GetComponent<Renderer>().material = atomMaterial;

            // The sphere's world height before any scaling is its current diameter. Multiplying
            // each scale component by radius / diameter therefore makes the diameter equal the
            // atomicRadius value: a primitive 1 unit across with a radius entry of "0.77" ends up
            // 0.77 across.
            float currentYDiameter = (atomSphere.GetComponent<Renderer>().bounds.size.y);
            Vector3 currentSphereScale = atomSphere.transform.localScale;
            currentSphereScale.x = currentSphereScale.x * float.Parse(atomicRadius[atomNameIndex[i]]) / currentYDiameter;
            currentSphereScale.y = currentSphereScale.y * float.Parse(atomicRadius[atomNameIndex[i]]) / currentYDiameter;
            currentSphereScale.z = currentSphereScale.z * float.Parse(atomicRadius[atomNameIndex[i]]) / currentYDiameter;
            atomSphere.transform.localScale = currentSphereScale;
            // The world position is set before parenting, and parenting keeps it, so atoms stay at
            // their file coordinates wherever the pivot is.
            atomSphere.transform.position = new Vector3((float) (xPos[i]), (float) (yPos[i]), (float) (zPos[i]));
            atomSphere.transform.parent = emptyParentRotationPivot.transform;
            // Each label is a TextMesh named i followed by textLabel, and it is tagged so readXYZ
            // can collect it.
            GameObject textGO = new GameObject();
            textGO.name = (i).ToString() + "textLabel";
            textGO.tag = "TextLabel";
            TextMesh textMesh = textGO.AddComponent<TextMesh>();

            textMesh.text = i.ToString();
            textMesh.characterSize = 0.1f;
            textMesh.fontSize = 50;
            textMesh.color = Color.black;
            textGO.transform.position = atomSphere.transform.position;
            textMesh.transform.localPosition = atomSphere.transform.position;
            textGO.transform.parent = emptyParentRotationPivot.transform;
            // LookAt points the label's forward axis at the camera, and the half turn about y
            // below reverses that facing.
            textGO.transform.LookAt(m_cam.transform);
            // A zero scale leaves the label invisible when it is created.
            textGO.transform.localScale = new Vector3(0f,0f,0f);
            textMesh.transform.Rotate(0f, 180f, 0f);



        }
    }

    /// <summary>
    /// Joins every pair of atoms closer than 1.2 times the sum of their radii with two half bonds
    /// that meet at the midpoint: Bond_i_j from atom i in its colour, and Bond_j_i from atom j. The
    /// extents of the atoms are set first, since readXYZ reads them right after.
    /// </summary>
    void drawBonds()
    {
        List<Vector3> positions = atomPositions();
        setExtents(positions);
        // Each atom's radius string is parsed once here rather than once per pair.
        float[] radii = Enumerable.Range(0, nat).Select(i => float.Parse(atomicRadius[atomNameIndex[i]])).ToArray();
        for (int i = 0; i < nat; i++)
        {
            // Starting j at i + 1 visits every unordered pair once. Example: two atoms with radius
            // 0.77 give a limit of 1.2 × 1.54 = 1.848, so they are bonded at 1.54 apart and not at
            // 2.0.
            for (int j = i + 1; j < nat; j++)
            {
                float bondLimit = 1.2f * (radii[i] + radii[j]);
                if (Vector3.Distance(positions[i], positions[j]) < bondLimit)
                {
                    // Each atom gets the half from its own centre to the midpoint, so a bond
                    // between different elements shows both colours.
                    Vector3 midpoint = (positions[i] + positions[j]) / 2f;
                    drawHalfBond(i, j, positions[i], midpoint);
                    drawHalfBond(j, i, positions[j], midpoint);
                }
            }
        }
    }

    /// <summary>
    /// Draws the half of a bond that belongs to atom, in that atom's colour, and names it after
    /// both atoms.
    /// </summary>
    void drawHalfBond(int atom, int otherAtom, Vector3 start, Vector3 end)
    {
        Material bondMaterial = new Material(Shader.Find("Standard"));
        bondMaterial.SetFloat("_Metallic", 0.41f);
        bondMaterial.SetFloat("_Glossiness", 0.56f);
        bondMaterial.color = new Color32((byte)CPKcolorRGB[atomNameIndex[atom], 0], (byte)CPKcolorRGB[atomNameIndex[atom], 1], (byte)CPKcolorRGB[atomNameIndex[atom], 2], 255);
        // drawCylindricalLineVector adds the cylinder as the pivot's last child, which is why the
        // lines below can find it at childCount - 1. Nothing else may be added to the pivot
        // between the two calls.
        this.drawCylindricalLineVector(end, start, bondMaterial, emptyParentRotationPivot);
        Transform pivot = emptyParentRotationPivot.transform;
        // Atoms 3 and 5 give Bond_3_5 for atom 3's half and Bond_5_3 for atom 5's half, replacing
        // the name UnitCell the cylinder was given.
        pivot.GetChild(pivot.childCount - 1).name = "Bond_" + atom + "_" + otherAtom;
    }

    /// <summary>
    /// Returns the positions of the nat atoms as float vectors, in the same order as the arrays.
    /// </summary>
    List<Vector3> atomPositions()
    {
        List<Vector3> positions = new List<Vector3>();
        for (int i = 0; i < nat; i++)
        {
            positions.Add(new Vector3((float)xPos[i], (float)yPos[i], (float)zPos[i]));
        }
        return positions;
    }

    /// <summary>
    /// The extents of the loaded structure: its atoms and, for a crystal, the corners of its cell.
    /// </summary>
    void calcExtents()
    {
        // For a crystal, the eight corners of the cell, from the origin to A + B + C, join the
        // atom positions, so the extents cover whichever reaches further.
        List<Vector3> points = atomPositions();
        if (isCrystal)
        {
            Vector3 A = drawlatticeVector3A, B = drawlatticeVector3B, C = drawlatticeVector3C;
            points.AddRange(new[] { Vector3.zero, A, B, C, A + B, A + C, B + C, A + B + C });
        }
        setExtents(points);
    }

    void setExtents(List<Vector3> points)
    {
        // Min and Max throw on an empty sequence, so with no points the previous extents are kept.
        if (points.Count == 0)
        {
            return;
        }
        xMinExtent = points.Min(p => p.x);
        yMinExtent = points.Min(p => p.y);
        zMinExtent = points.Min(p => p.z);
        xMaxExtent = points.Max(p => p.x);
        yMaxExtent = points.Max(p => p.y);
        zMaxExtent = points.Max(p => p.z);
    }

    /// <summary>
    /// Reads an MDL molfile (V2000): three header lines, the counts line with the atom count in its
    /// first three columns, then one atom a line, x, y and z in Angstrom and the element symbol.
    /// The bond block is not read, since the viewer draws its own bonds. The atoms are then shown
    /// as readXYZ shows an XYZ file.
    /// </summary>
    void readMol(string lines)
    {
        // Carriage returns are dropped so both kinds of line ending split the same way. Line
        // indices below then count from the first header line at 0.
        string[] fileLines = lines.Replace("\r", "").Split('\n');
        // The counts line is fileLines[3], and its first three columns hold the atom count: "  5
        // 4  0" gives 5. Math.Min keeps Substring from running past a shorter line.
        int atomCount = int.Parse(fileLines[3].Substring(0, Math.Min(3, fileLines[3].Length)));
        List<string> atomLines = new List<string>();
        // The atom block starts right after the counts line and has exactly atomCount lines.
        for (int i = 4; i < 4 + atomCount; i++)
        {
            string[] parts = fileLines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Molfile atom lines list x, y and z, then the symbol. They are reordered into the
            // "symbol x y z" form readXYZ expects: "0.0 1.2 -0.3 C" becomes "C 0.0 1.2 -0.3".
            atomLines.Add(parts[3] + " " + parts[0] + " " + parts[1] + " " + parts[2]);
        }
        readXYZ(xyzText(atomLines));
    }

    /// <summary>
    /// Reads the $coord block of a Turbomole file, up to the next line that starts with "$": one
    /// atom a line, x, y and z in Bohr and the element symbol in lower case. Coordinates become
    /// Angstrom and symbols those of elementSymbols before readXYZ shows the atoms.
    /// </summary>
    void readTurbomoleCoord(string lines)
    {
        List<string> atomLines = new List<string>();
        bool isCoordBlock = false;
        // Lines are trimmed before testing, so keywords and atom lines may be indented.
        foreach (string line in lines.Split('\n'))
        {
            string trimmedLine = line.Trim();
            if (trimmedLine.StartsWith("$"))
            {
                // Every line that starts with $ switches the block: on at $coord, off at any other
                // keyword such as $end. Only lines inside a $coord block become atoms.
                isCoordBlock = trimmedLine.StartsWith("$coord");
            }
            else if (isCoordBlock && trimmedLine.Length > 0)
            {
                string[] parts = trimmedLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                // The symbol takes the spelling elementSymbols uses, matched without regard to
                // case, so "c" becomes the listed "C". A symbol that is not listed is kept as
                // written.
                string symbol = elementSymbols.FirstOrDefault(e => e.Equals(parts[3], StringComparison.OrdinalIgnoreCase)) ?? parts[3];
                // The factor 0.529177 converts Bohr to Angstrom: 2.0 Bohr becomes 1.058354.
                atomLines.Add(symbol + " " + double.Parse(parts[0]) * 0.529177 + " " + double.Parse(parts[1]) * 0.529177 + " " + double.Parse(parts[2]) * 0.529177);
            }
        }
        readXYZ(xyzText(atomLines));
    }

    /// <summary>
    /// Returns true when the text holds "$coord" anywhere; that is the keyword which opens the
    /// block readTurbomoleCoord reads.
    /// </summary>
    bool ContainsCoordKeyword(string text)
    {
        return text.Contains("$coord");
    }

    /// <summary>
    /// The text of an XYZ file holding these atom lines ("symbol x y z"), for readXYZ.
    /// </summary>
    string xyzText(List<string> atomLines)
    {
        // Builds a count line, an empty comment line and the atom lines. The two lines "H 0 0 0"
        // and "H 0 0 0.74" give "2", an empty line, then both atom lines, which readXYZ reads as
        // two atoms.
        return atomLines.Count + "\n\n" + string.Join("\n", atomLines);
    }

    /// <summary>
    /// Reads a CIF: the cell (_cell_length_a, b, c and _cell_angle_alpha, beta, gamma, whose values
    /// may carry an uncertainty in brackets), the space group, the atom_site loop and the symmetry
    /// operations. Every operation is applied to every atom by putting the atom's fractional
    /// coordinates into the operation's text and evaluating it with eval(); the results are
    /// wrapped into [0, 1) and positions that coincide are kept once.
    /// </summary>
    void readCIF(string lines)
    {
        // Any angle the file does not give stays at 90 degrees.
        alpha = beta = gamma = 90.0;
        List<string> symmetryOperations = new List<string>();
        List<string> atomElements = new List<string>();
        List<double[]> atomFractions = new List<double[]>();
        List<string> loopHeaders = null;
        List<string> loopValues = new List<string>();
        string pendingTag = null;
        bool isTextField = false;
        // A closing "loop_" ends the last loop of the file.
        foreach (string fileLine in (lines + "\nloop_").Split('\n'))
        {
            string line = fileLine.Trim();
            // A text-field delimiter is a ; in the first column, so the untrimmed line is tested.
            // The field's lines and the delimiters themselves are skipped.
            if (fileLine.StartsWith(";"))
            {
                isTextField = !isTextField;
                continue;
            }
            if (isTextField || line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            // Tokens are either quoted strings kept whole or runs of non-space characters, with
            // the quotes stripped: 'x, y, z' yields the single token x, y, z.
            List<string> tokens = Regex.Matches(line, "'[^']*'|\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('\'', '"')).ToList();
            bool isTag = line.StartsWith("_");
            // An open loop ends at a tag that follows its values, at a new loop_ or at a data_
            // block, and its rows are then handed to readCIFLoop. A tag that comes before any
            // value is still one of the loop's headers.
            if (loopHeaders != null && (isTag && loopValues.Count > 0 || line.StartsWith("loop_") || line.StartsWith("data_")))
            {
                readCIFLoop(loopHeaders, loopValues, symmetryOperations, atomElements, atomFractions);
                loopHeaders = null;
            }
            if (line.StartsWith("loop_"))
            {
                loopHeaders = new List<string>();
                loopValues.Clear();
            }
            else if (loopHeaders != null)
            {
                // Inside a loop, tags become lower-case headers and every other token is a value,
                // whatever the line breaks between them.
                if (isTag) loopHeaders.Add(tokens[0].ToLower()); else loopValues.AddRange(tokens);
            }
            else if (isTag && tokens.Count == 1)
            {
                // A tag alone on its line takes its value from the next line that reaches the else
                // branch.
                pendingTag = tokens[0].ToLower();
            }
            else
            {
                // A tag line gives its second token as the value, and a plain line gives its first
                // token to the pending tag. With no pending tag, the null tag matches no case in
                // readCIFItem.
                readCIFItem(isTag ? tokens[0].ToLower() : pendingTag, isTag ? tokens[1] : tokens[0]);
                pendingTag = null;
            }
        }

        double cosAlpha = Math.Cos(alpha * Math.PI / 180.0), cosBeta = Math.Cos(beta * Math.PI / 180.0);
        double cosGamma = Math.Cos(gamma * Math.PI / 180.0), sinGamma = Math.Sin(gamma * Math.PI / 180.0);
        // cy is the y part of C per unit length in the standard setting. For a cubic cell every
        // cosine is 0 and sinGamma is 1, so A = (a, 0, 0), B = (0, b, 0) and C = (0, 0, c), up to
        // rounding. A gamma of 120 puts B at (-b/2, 0.866b, 0).
        double cy = (cosAlpha - cosBeta * cosGamma) / sinGamma;
        // The standard setting: A along x, B in the xy plane.
        latticeVectorA = new[] { lat_a, 0.0, 0.0 };
        latticeVectorB = new[] { lat_b * cosGamma, lat_b * sinGamma, 0.0 };
        latticeVectorC = new[] { lat_c * cosBeta, lat_c * cy, lat_c * Math.Sqrt(1.0 - cosBeta * cosBeta - cy * cy) };

        // A file that lists no operations is treated as holding the identity alone, so each atom
        // is placed once.
        if (symmetryOperations.Count == 0)
        {
            symmetryOperations.Add("x,y,z");
        }
        // symXPos, symYPos and symZPos hold every atom's image under every operation, wrapped into
        // the cell and indexed [atom, operation].
        symXPos = new double[atomFractions.Count, symmetryOperations.Count];
        symYPos = new double[atomFractions.Count, symmetryOperations.Count];
        symZPos = new double[atomFractions.Count, symmetryOperations.Count];
        List<double[]> keptFractions = new List<double[]>();
        List<string> atomLines = new List<string>();
        for (int i = 0; i < atomFractions.Count; i++)
        {
            for (int k = 0; k < symmetryOperations.Count; k++)
            {
                // Operations are lower-cased so applySymmetry only meets x, y and z. Each is then
                // split at its commas into the expressions for the three coordinates.
                string[] operation = symmetryOperations[k].ToLower().Split(',');
                // Example: the operation -x,1/2+y,z on the atom (0.1, 0.2, 0.3) gives -(0.1),
                // 1/2+(0.2) and (0.3). These evaluate to -0.1, 0.7 and 0.3 and wrap to (0.9, 0.7,
                // 0.3).
                symXPos[i, k] = wrapFraction(eval(applySymmetry(operation[0], atomFractions[i])));
                symYPos[i, k] = wrapFraction(eval(applySymmetry(operation[1], atomFractions[i])));
                symZPos[i, k] = wrapFraction(eval(applySymmetry(operation[2], atomFractions[i])));
                double[] fraction = { symXPos[i, k], symYPos[i, k], symZPos[i, k] };
                // Positions one cell apart are the same site.
                if (!keptFractions.Any(kept => Enumerable.Range(0, 3).All(c => Math.Abs(kept[c] - fraction[c] - Math.Round(kept[c] - fraction[c])) < 1e-3)))
                {
                    // Reached only when no kept site differs from this one by a whole number,
                    // within 1e-3, in every coordinate. For instance, 0.0005 and 0.9998 differ by
                    // -0.9993, which is 0.0007 from -1, so they count as one site. The test runs
                    // against the sites of all atoms, and the first image to reach a site keeps
                    // it.
                    keptFractions.Add(fraction);
                    atomLines.Add(cartesianAtomLine(atomElements[i], fraction));
                }
            }
        }
        // drawCrystal shows the kept sites and the cell built from latticeVectorA, B and C above.
        drawCrystal(atomLines);
    }

    /// <summary>
    /// Stores one cell or space-group item. Cell lengths and angles keep both the raw text and the
    /// number without its uncertainty. Tags arrive lower-cased, hence the lower-case h-m in the
    /// case labels; other tags are ignored.
    /// </summary>
    void readCIFItem(string tag, string value)
    {
        switch (tag)
        {
            case "_cell_length_a": lat_a_string = value; lat_a = cifNumber(value); break;
            case "_cell_length_b": lat_b_string = value; lat_b = cifNumber(value); break;
            case "_cell_length_c": lat_c_string = value; lat_c = cifNumber(value); break;
            case "_cell_angle_alpha": lat_alpha_string = value; alpha = cifNumber(value); break;
            case "_cell_angle_beta": lat_beta_string = value; beta = cifNumber(value); break;
            case "_cell_angle_gamma": lat_gamma_string = value; gamma = cifNumber(value); break;
            case "_symmetry_space_group_name_h-m":
            case "_space_group_name_h-m_alt": spaceGroup = value; break;
            case "_symmetry_int_tables_number":
            case "_space_group_it_number": spaceGroupNoString = value; break;
        }
    }

    /// <summary>
    /// Takes the symmetry operations, and the atoms of the atom_site loop in whatever column order
    /// it names them; an atom's element is its type symbol, or its label's leading letters.
    /// </summary>
    void readCIFLoop(List<string> headers, List<string> values, List<string> symmetryOperations, List<string> atomElements, List<double[]> atomFractions)
    {
        // The operation column may use either of its two tag names, and the index is -1 when the
        // loop has neither.
        int operationColumn = headers.FindIndex(h => h == "_symmetry_equiv_pos_as_xyz" || h == "_space_group_symop_operation_xyz");
        bool isAtomSiteLoop = headers.Contains("_atom_site_fract_x");
        if (isAtomSiteLoop)
        {
            // The column indices are stored in fields, so they still hold after this loop has been
            // read.
            indexAtom = headers.IndexOf("_atom_site_label");
            indexAtomX = headers.IndexOf("_atom_site_fract_x");
            indexAtomY = headers.IndexOf("_atom_site_fract_y");
            indexAtomZ = headers.IndexOf("_atom_site_fract_z");
        }
        int typeColumn = headers.IndexOf("_atom_site_type_symbol");
        // Values are taken in rows as wide as the header list, and a trailing partial row is
        // dropped: 4 headers and 10 values give rows at 0 and 4, leaving the last two values
        // unread.
        for (int row = 0; row + headers.Count <= values.Count; row += headers.Count)
        {
            if (operationColumn >= 0)
            {
                symmetryOperations.Add(values[row + operationColumn]);
            }
            if (isAtomSiteLoop)
            {
                // The element is built from the leading letters of the type symbol, or of the
                // label when there is no type column. For example, "FE1" gives "Fe" when
                // elementSymbols lists it, and otherwise "F".
                string letters = new string(values[row + (typeColumn >= 0 ? typeColumn : indexAtom)].TakeWhile(char.IsLetter).ToArray());
                string twoLetters = letters.Length >= 2 ? char.ToUpper(letters[0]) + letters.Substring(1, 1).ToLower() : "";
                atomElements.Add(elementSymbols.Contains(twoLetters) ? twoLetters : letters.Substring(0, 1).ToUpper());
                // Fractional coordinates are parsed without their bracketed uncertainty.
                atomFractions.Add(new[] { cifNumber(values[row + indexAtomX]), cifNumber(values[row + indexAtomY]), cifNumber(values[row + indexAtomZ]) });
            }
        }
    }

    // A CIF number, without the uncertainty in brackets: 5.431(2) gives 5.431.
    static double cifNumber(string value)
    {
        // Parsing uses the invariant culture, so the decimal separator is a full stop whatever the
        // system locale. A value with no bracket is parsed whole.
        return double.Parse(value.Split('(')[0], CultureInfo.InvariantCulture);
    }

    // The operation's text with the fractional coordinates put in for x, y and z.
    static string applySymmetry(string operation, double[] fraction)
    {
        // Each x, y or z becomes its coordinate in brackets, so signs compose: -x with x = -0.25
        // becomes -(-0.25). The letter minus 'x' gives the index, 0 for x through 2 for z, and
        // numbers are written in the invariant culture with up to ten decimals.
        return Regex.Replace(operation, "[xyz]", m => "(" + fraction[m.Value[0] - 'x'].ToString("0.##########", CultureInfo.InvariantCulture) + ")");
    }

    static double wrapFraction(double value)
    {
        // Rounding to six places first lets a value a hair below a whole number wrap to 0 instead
        // of staying near 1. For example, 0.99999996 rounds to 1 and wraps to 0, -0.1 wraps to
        // 0.9, and 1.25 wraps to 0.25.
        value = Math.Round(value, 6);
        return value - Math.Floor(value);
    }

    /// <summary>
    /// Reads a POSCAR or CONTCAR: a comment line, the scale factor, three lattice vector lines, the
    /// element symbols (left out by old files, whose comment line names them), their counts, an
    /// optional "Selective dynamics" line, then Direct (fractional) or Cartesian positions.
    /// </summary>
    void readPOSCAR(string lines)
    {
        // Every line is split into tokens up front, so fileLines[n][0] is the first token of line
        // n.
        string[][] fileLines = lines.Split('\n').Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToArray();
        double scale = double.Parse(fileLines[1][0]);
        // Each lattice vector is the three numbers of its line times the scale factor: 1.0 0 0
        // with a scale of 5.43 gives (5.43, 0, 0).
        latticeVectorA = fileLines[2].Take(3).Select(v => double.Parse(v) * scale).ToArray();
        latticeVectorB = fileLines[3].Take(3).Select(v => double.Parse(v) * scale).ToArray();
        latticeVectorC = fileLines[4].Take(3).Select(v => double.Parse(v) * scale).ToArray();
        int line = 5;
        string[] symbols = fileLines[0];
        // A sixth line that does not start with an integer holds the element symbols. Otherwise
        // the counts are on that line and the comment line's tokens serve as the symbols.
        if (!int.TryParse(fileLines[line][0], out _))
        {
            symbols = fileLines[line++];
        }
        int[] counts = fileLines[line++].Select(int.Parse).ToArray();
        // A line starting with S or s is the Selective dynamics line and is passed over.
        if (fileLines[line][0].StartsWith("S", StringComparison.OrdinalIgnoreCase))
        {
            line++;
        }
        // A mode line starting with C, c, K or k means Cartesian positions; any other letter means
        // Direct, fractional ones.
        bool isCartesian = "CcKk".Contains(fileLines[line++][0][0]);
        List<string> atomLines = new List<string>();
        // Positions are grouped by element in the order of the counts: symbols Si O with counts 1
        // 2 make the first position Si and the next two O.
        for (int element = 0; element < counts.Length; element++)
        {
            for (int n = 0; n < counts[element]; n++, line++)
            {
                // Only the first three tokens are read, which drops the T or F flags of selective
                // dynamics.
                double[] position = fileLines[line].Take(3).Select(double.Parse).ToArray();
                // Cartesian positions are scaled like the lattice, while Direct ones go through
                // cartesianAtomLine with the scaled vectors.
                atomLines.Add(isCartesian ? symbols[element] + " " + position[0] * scale + " " + position[1] * scale + " " + position[2] * scale
                                          : cartesianAtomLine(symbols[element], position));
            }
        }
        drawCrystal(atomLines);
    }

    /// <summary>
    /// Reads an extended XYZ file: the atom count, a comment line holding
    /// Lattice="ax ay az bx by bz cx cy cz", then one atom a line: symbol, x, y and z in Angstrom.
    /// </summary>
    void readEXTXYZ(string lines)
    {
        string[] fileLines = lines.Split('\n');
        // The nine numbers in the quoted Lattice value, matched without regard to case, are taken
        // in order as the a, b and c vectors.
        double[] lattice = Regex.Match(fileLines[1], "Lattice\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase).Groups[1].Value
            .Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(double.Parse).ToArray();
        latticeVectorA = lattice.Take(3).ToArray();
        latticeVectorB = lattice.Skip(3).Take(3).ToArray();
        latticeVectorC = lattice.Skip(6).Take(3).ToArray();
        List<string> atomLines = fileLines.Skip(2).Take(int.Parse(fileLines[0].Trim()))
            .Select(l => string.Join(" ", l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Take(4))).ToList();
        drawCrystal(atomLines);
    }

    // An atom line in Cartesian Angstrom from fractional coordinates of the cell.
    string cartesianAtomLine(string symbol, double[] fraction)
    {
        // Computes the Cartesian position r = f0·A + f1·B + f2·C, one component at a time. In a
        // cubic cell with a = 5.43, the fraction (0.25, 0.25, 0.25) gives 1.3575 on each axis.
        return symbol + " " + (fraction[0] * latticeVectorA[0] + fraction[1] * latticeVectorB[0] + fraction[2] * latticeVectorC[0])
            + " " + (fraction[0] * latticeVectorA[1] + fraction[1] * latticeVectorB[1] + fraction[2] * latticeVectorC[1])
            + " " + (fraction[0] * latticeVectorA[2] + fraction[1] * latticeVectorB[2] + fraction[2] * latticeVectorC[2]);
    }

    /// <summary>
    /// Shows a crystal: its atoms as readXYZ shows an XYZ file, then the cell spanned by
    /// latticeVectorA, B and C with its axis. drawUnitCell moves the parent it is handed to the
    /// cell's centre, so the cell gets a parent of its own under the pivot that holds the atoms.
    /// </summary>
    void drawCrystal(List<string> atomLines)
    {
        // readXYZ destroys and recreates the pivot and sets the padded box vectors. The cell
        // vectors are therefore written after it, and the cell parent is made under the new pivot.
        readXYZ(xyzText(atomLines));
        drawlatticeVector3A = new Vector3((float)latticeVectorA[0], (float)latticeVectorA[1], (float)latticeVectorA[2]);
        drawlatticeVector3B = new Vector3((float)latticeVectorB[0], (float)latticeVectorB[1], (float)latticeVectorB[2]);
        drawlatticeVector3C = new Vector3((float)latticeVectorC[0], (float)latticeVectorC[1], (float)latticeVectorC[2]);
        GameObject unitCellParent = new GameObject("UnitCell_Parent");
        unitCellParent.transform.parent = emptyParentRotationPivot.transform;
        drawUnitCell(drawlatticeVector3A, drawlatticeVector3B, drawlatticeVector3C, unitCellParent);
    }

    void readCUB(string lines)
    {
        pseudoAtomIndex.Clear();
        pseudoAtomName.Clear();
        pseudoAtomXPos.Clear();
        pseudoAtomYPos.Clear();
        pseudoAtomZPos.Clear();
        pseudoAtomId.Clear();



        int densityStartLine = 8;
        // The factor 0.529177 converts Bohr to Angstrom. It is applied to the origin, the step
        // vectors and the atom positions.
        float scaleUnit = 0.529177f;
        int densCount = 0;
        using (StringReader str = new StringReader(lines))
        {
            // Define string to hold file data and int to hold current line
            string wholeLine = string.Empty;
            int line = 1;
            int k = 0;
            string[] parts;

            // Read line by line the file
            while ((wholeLine = str.ReadLine()) != null)
            {
                if (line == 3)
                {
                    nat = 0;
                    parts = wholeLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (int.TryParse(parts[0], out nat))
                    {
                        Debug.Log("Natoms =" + nat);
                        nat = (int.Parse(parts[0]));
                        if(nat < 0)
                        {
                            nat = -nat;
                            densityStartLine = 8 + nat;
                        }
                        // oriXInv is the grid origin in Angstrom, taken from parts 1 to 3 as its
                        // x, y and z.
                        oriXInv.x = float.Parse(parts[1]) * scaleUnit;
                        oriXInv.y = float.Parse(parts[2]) * scaleUnit;
                        oriXInv.z = float.Parse(parts[3]) * scaleUnit;
                        Debug.Log("Origin =" + oriXInv.x + "  " + oriXInv.y + "  " + oriXInv.z);
                        xPos = new double[nat];
                        yPos = new double[nat];
                        zPos = new double[nat];
                        atomName = new string[nat];
                        atomNameIndex = new int[nat];
                    }
                }
                else if (line == 4)
                {
                    parts = wholeLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    gridSize.x = int.Parse(parts[0]);
                    dx.x = float.Parse(parts[1]) * scaleUnit;
                    Debug.Log(wholeLine);
                    Debug.Log("Nx = " + gridSize.x + ";dx = " + dx.x);
                    dx.y = 0;
                    dx.z = 0;
                    dx.y = float.Parse(parts[2]) * scaleUnit;
                    dx.z = float.Parse(parts[3]) * scaleUnit;
                }
                else if (line == 5)
                {
                    parts = wholeLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    gridSize.y = int.Parse(parts[0]);
                    dy.y = float.Parse(parts[2]) * scaleUnit;
                    Debug.Log("Ny = " + gridSize.y + ";dy = " + dy.y);
                    dy.x = 0;
                    dy.z = 0;
                    dy.x = float.Parse(parts[1]) * scaleUnit;
                    dy.z = float.Parse(parts[3]) * scaleUnit;
                }
                else if (line == 6)
                {
                    parts = wholeLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    gridSize.z = int.Parse(parts[0]);
                    dz.z = float.Parse(parts[3]) * scaleUnit;
                    // The product of the three counts sizes both value arrays: an 80 × 80 × 80
                    // grid holds 512000 values.
                    totalSizeGrid = gridSize.x * gridSize.y * gridSize.z;

                    densValPos = new float[totalSizeGrid];
                    // densValNeg holds every value negated, so the same surface routine, run on it
                    // with a positive isovalue, finds the negative regions.
                    densValNeg = new float[totalSizeGrid];

                    Debug.Log("Nz = " + gridSize.z + ";dz = " + dz.z);
                    Debug.Log("Total Grid size: " + totalSizeGrid);
                    dz.y = 0;
                    dz.x = 0;
                    dz.y = float.Parse(parts[2]) * scaleUnit;
                    dz.x = float.Parse(parts[1]) * scaleUnit;
                }
                else if (line >= 7 && line <= 6 + nat)
                {
                    if (k < nat)
                    {
                        string[] parts2 = wholeLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

                        // The first column is the atomic number, so elementSymbols[Z - 1] gives
                        // the symbol; this needs elementSymbols ordered by atomic number with
                        // hydrogen at 0. Column 1 is skipped, and columns 2 to 4 are the position.
                        atomName[k] = elementSymbols[int.Parse(parts2[0]) - 1];
                        xPos[k] = double.Parse(parts2[2]) * scaleUnit;
                        yPos[k] = double.Parse(parts2[3]) * scaleUnit;
                        zPos[k] = double.Parse(parts2[4]) * scaleUnit;
                        Debug.Log(atomName[k] + "  " + xPos[k] + "  " + yPos[k] + "  " + zPos[k]);
                        k++;
                    }

                    m_MyText.text = m_MyText.text + "\n" + wholeLine;
                }
                else if (line >= densityStartLine)
                {
                    // Values are split on spaces only and stored in file order. densCount runs on
                    // across lines, whatever number of values each line holds.
                    string[] parts2 = wholeLine.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i=0; i<parts2.Length; i++)
                    {
                        densValPos[densCount] = float.Parse(parts2[i]);
                        densValNeg[densCount] = -1.0f * float.Parse(parts2[i]);
                        densCount++;
                    }
                }
                line++;
            }


            // Each box edge is the point count times the step vector: 80 points 0.1 Angstrom apart
            // give an edge 8 Angstrom long.
            drawlatticeVector3A = new Vector3(gridSize.x * dx.x, gridSize.x * dx.y, gridSize.x * dx.z);
            drawlatticeVector3B = new Vector3(gridSize.y * dy.x, gridSize.y * dy.y, gridSize.y * dy.z);
            drawlatticeVector3C = new Vector3(gridSize.z * dz.x, gridSize.z * dz.y, gridSize.z * dz.z);

            Debug.Log(drawlatticeVector3A);
            // The stopwatch's elapsed milliseconds are shown in seconds, so 2350 becomes 2.35.
            watch.Stop(); //Stop the program running time measuring

            m_MyText.text = m_MyText.text + "\n\nTime Elapsed in reading the CUB file: " + (watch.ElapsedMilliseconds / 1000f);

            // As in readXYZ, the old structure goes away with its pivot.
            Destroy(emptyParentRotationPivot);
            emptyParentRotationPivot = new GameObject();
            
            if (nat != 0)
            {
                for (var i = 0; i < nat; i++)
                {
                    pseudoAtomName.Add(atomName[i]);
                    pseudoAtomXPos.Add(xPos[i]);
                    pseudoAtomYPos.Add(yPos[i]);
                    pseudoAtomZPos.Add(zPos[i]);


                    for (int j = 0; j < elementSymbols.Length; j++)
                    {
                        if (atomName[i].Trim() == elementSymbols[j].Trim())
                        {
                            atomNameIndex[i] = j;
                            pseudoAtomIndex.Add(j);
                        }

                    }


                }
                

                xMean = 0.0;
                yMean = 0.0;
                zMean = 0.0;
                for (var i = 0; i < nat; i++)
                {
                    xMean = xMean + xPos[i];
                    yMean = yMean + yPos[i];
                    zMean = zMean + zPos[i];
                }

                xMean = xMean / nat;
                yMean = yMean / nat;
                zMean = zMean / nat;
                Debug.Log("Center of .cub cell");

                Debug.Log(drawlatticeVector3A / 2f + drawlatticeVector3B / 2f +
                          drawlatticeVector3C / 2f);

                Debug.Log("COM");
                Debug.Log( new Vector3((float)xMean, (float)yMean, (float)zMean));


                // The pivot is placed at the box centre shifted by the origin, not at the atoms'
                // centroid, which is only logged. Atoms and surfaces then turn about the middle of
                // the grid.
                emptyParentRotationPivot.transform.position = drawlatticeVector3A / 2f + drawlatticeVector3B / 2f + drawlatticeVector3C / 2f + oriXInv;

                m_cam = (transform.Find("Main Camera")).gameObject.GetComponent<Camera>();

                // The camera is put 15 units behind the pivot along z, as readXYZ does.
                m_cam.transform.position = new Vector3(emptyParentRotationPivot.transform.position.x, emptyParentRotationPivot.transform.position.y, emptyParentRotationPivot.transform.position.z - 15);
                this.drawAtoms();
                this.drawBonds();
               
                isMoleculeOpened = true;

                textLabelsAtoms = GameObject.FindGameObjectsWithTag("TextLabel").ToList();

                Debug.Log("number of text labels " + textLabelsAtoms.Count());
                
                // The isosurfaces are built last, once the pivot they are parented to exists.
                this.drawIsosurface();
            }
        }
    }

    /// <summary>
    /// Makes a material from the given shader, using the texture named Default-Particle among all
    /// loaded textures. If several share that name the last one found wins; if none does, the main
    /// texture stays null.
    /// </summary>
    private Material createParticleMaterial(Shader particleShader)
    {
        Material particleMat = new Material(particleShader);

        Texture defaultPartTexture = null;
        var listPartTextures = Resources.FindObjectsOfTypeAll<Texture>();
        foreach(var texture in listPartTextures)
        {
            if(texture.name == "Default-Particle")
            {
                defaultPartTexture = texture;
            }
        }

        particleMat.mainTexture = defaultPartTexture;
        return particleMat;
    }
    /// <summary>
    /// Destroys the object unless it is null. Unity's overloaded comparison also treats an already
    /// destroyed object as null.
    /// </summary>
    void SafeDestroy(GameObject obj)
    {
        if (obj != null)
        {
            Destroy(obj);
        }
    }

    /// <summary>
    /// Builds the positive and negative isosurfaces of the cube grid with MarchingCubesBurst, as
    /// meshes or as particle clouds, under emptyParentRotationPivot. isOnlyNegOn and isOnlyPosOn
    /// each skip one side. Earlier surfaces are removed first, so a repeated call replaces them
    /// rather than adding to them.
    /// </summary>
    public void drawIsosurface()
    {
        // Each name is looked up and removed once. GameObject.Find returns a single active match,
        // so this clears one object per name.
        if (GameObject.Find("isosurfacePos"))
        {
            SafeDestroy(GameObject.Find("isosurfacePos"));
        }
        if (GameObject.Find("isosurfaceNeg"))
        {
            SafeDestroy(GameObject.Find("isosurfaceNeg"));
        }
        if(GameObject.Find("isosurfacePos Particle System"))
        {
            SafeDestroy(GameObject.Find("isosurfacePos Particle System"));
        }
        if (GameObject.Find("isosurfaceNeg Particle System"))
        {
            SafeDestroy(GameObject.Find("isosurfaceNeg Particle System"));
        }
        if (GameObject.Find("isosurfacePos_Parent"))
        {
            SafeDestroy(GameObject.Find("isosurfacePos_Parent"));
        }
        if (GameObject.Find("isosurfaceNeg_Parent"))
        {
            SafeDestroy(GameObject.Find("isosurfaceNeg_Parent"));
        }
        // A new stopwatch times each surface separately, and it is restarted for the negative one.
        watch = new Stopwatch();

        // The pivot is set back to the origin-shifted box centre, because the end of an earlier
        // call may have moved it to the plain box centre.
        emptyParentRotationPivot.transform.position = drawlatticeVector3A / 2f + drawlatticeVector3B / 2f + drawlatticeVector3C / 2f + oriXInv;
        if(!isOnlyNegOn)
        {
            watch.Start();

            // The surface is computed from the grid values at isoValuePos, with the same origin
            // and step vectors as the atoms.
            mcbPos = new MarchingCubesBurst(densValPos, gridSize, oriXInv, dx, dy, dz);
            Debug.Log("marching cubes initiatied");
            mcbPos.computeIsoSurface(isoValuePos);
            Debug.Log("Drawing positive isosurface with isovalue " + isoValuePos);
            Debug.Log("Positive isosurface computed based on the positive isovalue");

            Vector3[] verticesMCBPos = mcbPos.getVertices();
            Vector3[] normalsMCBPos = mcbPos.getNormals();
            // An empty result is logged and cleaned, and the steps below still run, now with zero
            // vertices.
            if (verticesMCBPos.Length == 0)
            {
                Debug.Log("Empty mesh");
                mcbPos.Clean();
            }
            // In particle mode each vertex becomes one particle, and no triangles are used.
            if (isParticleIsosurfaceOn)
            {
                GameObject surfacePos = new GameObject("isosurfacePos Particle System");
                // The surface is parented to the wrapper before the wrapper takes the pivot's
                // rotation, so the surface turns with the wrapper about the pivot's position. A
                // surface built in unrotated coordinates thereby takes on the pivot's current
                // turn. Parenting the wrapper to the pivot afterwards keeps that pose.
                GameObject isosurface_object_posWrapper = new GameObject("isosurfacePos_Parent");
                isosurface_object_posWrapper.transform.position = emptyParentRotationPivot.transform.position;
                surfacePos.transform.parent = isosurface_object_posWrapper.transform;
                isosurface_object_posWrapper.transform.rotation = emptyParentRotationPivot.transform.rotation;
                isosurface_object_posWrapper.transform.parent = emptyParentRotationPivot.transform;

                ParticleSystem ps = surfacePos.AddComponent<ParticleSystem>();
                // The system is stopped so it emits nothing on its own. SetParticles then places
                // exactly one particle of size 0.05 at each vertex.
                ps.playOnAwake = false;
                ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                ps.GetComponent<Renderer>().material = createParticleMaterial(particleShder);

                points = new ParticleSystem.Particle[verticesMCBPos.Length];
                for (int i = 0; i < verticesMCBPos.Length; i++)
                {
                    points[i].position = verticesMCBPos[i];
                    points[i].startSize = 0.05f;
                    points[i].startColor = color3IsoPosPart;
                }
                ps.SetParticles(points, points.Length);
            }
            else
            {
                // Mesh mode: the vertices, triangles and normals from the marching cubes go
                // straight into a mesh. Every vertex is coloured red, while the shown colour comes
                // from the material.
                int[] trianglesMCBPos = mcbPos.getTriangles();
                Color32[] colorsMCBPos = new Color32[verticesMCBPos.Length];
                Color32 colorRed = Color.red;
                for (int i = 0; i < colorsMCBPos.Length; i++)
                {
                    colorsMCBPos[i] = colorRed;
                }

                GameObject surfacePos = new GameObject("isosurfacePos");
                Mesh meshMCBPos = new Mesh();
                // 32-bit indices let the mesh hold more than 65535 vertices.
                meshMCBPos.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                meshMCBPos.vertices = verticesMCBPos;
                meshMCBPos.triangles = trianglesMCBPos;
                meshMCBPos.colors32 = colorsMCBPos;
                meshMCBPos.normals = normalsMCBPos;
                surfacePos.AddComponent<MeshFilter>().mesh = meshMCBPos;
                MeshRenderer currentRenderer = surfacePos.AddComponent<MeshRenderer>();


                GameObject isosurface_object_posWrapper = new GameObject("isosurfacePos_Parent");
                isosurface_object_posWrapper.transform.position = emptyParentRotationPivot.transform.position;
                surfacePos.transform.parent = isosurface_object_posWrapper.transform;
                isosurface_object_posWrapper.transform.rotation = emptyParentRotationPivot.transform.rotation;
                isosurface_object_posWrapper.transform.parent = emptyParentRotationPivot.transform;

                Material isoMaterial = new Material(Shader.Find("Standard"));
                Color32 isoColorRGB = color3IsoPos;
                isoMaterial.SetFloat("_Metallic", 0.41f);
                isoMaterial.SetFloat("_Glossiness", 0.56f);
                isoMaterial.SetColor("_Color", isoColorRGB);
                // An alpha below 255 switches the Standard material to alpha blending, without
                // depth writes, in the transparent queue 3000. A full alpha uses _Mode 1 and the
                // geometry queue 2000.
                if (color3IsoPos.a != 255)
                {
                    Debug.Log("Transparent Isosurface Material");
                    isoMaterial.SetFloat("_Mode", 2);
                    isoMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    isoMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    isoMaterial.SetInt("_ZWrite", 0);
                    isoMaterial.DisableKeyword("_ALPHATEST_ON");
                    isoMaterial.EnableKeyword("_ALPHABLEND_ON");
                    isoMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    isoMaterial.renderQueue = 3000;
                }
                else
                {
                    Debug.Log("Opaque Isosurface Material");
                    isoMaterial.SetFloat("_Mode", 1);
                    isoMaterial.renderQueue = 2000;
                }
                currentRenderer.material = isoMaterial;
            }
            // The marching cubes object is cleaned after its results have been handed to the mesh
            // or particles.
            mcbPos.Clean();
            watch.Stop(); //Stop the program running time measuring
            m_MyText.text = m_MyText.text + "\n\nTime Elapsed in constructing the positive isosurface: " + (watch.ElapsedMilliseconds / 1000f);
        }
        if (!isOnlyPosOn)
        {
            watch.Restart();
            // The negative side runs the same steps on densValNeg with isoValueNeg, using
            // color3IsoNeg and color3IsoNegPart. A value of 0.02 therefore outlines where the grid
            // reaches -0.02.
            mcbNeg = new MarchingCubesBurst(densValNeg, gridSize, oriXInv, dx, dy, dz);
            mcbNeg.computeIsoSurface(isoValueNeg);
            Debug.Log("Drawing negative isosurface with isovalue -" + isoValueNeg);
            Debug.Log("Negative isosurface computed based on the negative isovalue");

            Vector3[] verticesMCBNeg = mcbNeg.getVertices();
            Vector3[] normalsMCBNeg = mcbNeg.getNormals();

            if (verticesMCBNeg.Length == 0)
            {
                Debug.Log("Empty mesh");
                mcbNeg.Clean();
            }

            if (isParticleIsosurfaceOn)
            {
                GameObject surfaceNeg = new GameObject("isosurfaceNeg Particle System");
                GameObject isosurface_object_negWrapper = new GameObject("isosurfaceNeg_Parent");
                isosurface_object_negWrapper.transform.position = emptyParentRotationPivot.transform.position;
                surfaceNeg.transform.parent = isosurface_object_negWrapper.transform;
                isosurface_object_negWrapper.transform.rotation = emptyParentRotationPivot.transform.rotation;
                isosurface_object_negWrapper.transform.parent = emptyParentRotationPivot.transform;

                ParticleSystem ps = surfaceNeg.AddComponent<ParticleSystem>();
                ps.playOnAwake = false;
                ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                ps.GetComponent<Renderer>().material = createParticleMaterial(particleShder);

                ParticleSystem.Particle[] points = new ParticleSystem.Particle[verticesMCBNeg.Length];
                for (int i = 0; i < verticesMCBNeg.Length; i++)
                {
                    points[i].position = verticesMCBNeg[i];
                    points[i].startSize = 0.05f;
                    points[i].startColor = color3IsoNegPart;
                }
                ps.SetParticles(points, points.Length);
            }
            else
            {

                int[] trianglesMCBNeg = mcbNeg.getTriangles();
                Color32[] colorsMCBNeg = new Color32[verticesMCBNeg.Length];
                Color32 colorRed = Color.red;
                for (int i = 0; i < colorsMCBNeg.Length; i++)
                {
                    colorsMCBNeg[i] = colorRed;
                }

                GameObject surfaceNeg = new GameObject("isosurfaceNeg");
                Mesh meshMCBNeg = new Mesh();
                meshMCBNeg.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                meshMCBNeg.vertices = verticesMCBNeg;
                meshMCBNeg.triangles = trianglesMCBNeg;
                meshMCBNeg.colors32 = colorsMCBNeg;
                meshMCBNeg.normals = normalsMCBNeg;
                surfaceNeg.AddComponent<MeshFilter>().mesh = meshMCBNeg;
                MeshRenderer currentRenderer = surfaceNeg.AddComponent<MeshRenderer>();

                GameObject isosurface_object_negWrapper = new GameObject("isosurfaceNeg_Parent");
                isosurface_object_negWrapper.transform.position = emptyParentRotationPivot.transform.position;
                surfaceNeg.transform.parent = isosurface_object_negWrapper.transform;
                isosurface_object_negWrapper.transform.rotation = emptyParentRotationPivot.transform.rotation;
                isosurface_object_negWrapper.transform.parent = emptyParentRotationPivot.transform;

                Material isoMaterial = new Material(Shader.Find("Standard"));
                Color32 isoColorRGB = color3IsoNeg;
                isoMaterial.SetFloat("_Metallic", 0.41f);
                isoMaterial.SetFloat("_Glossiness", 0.56f);
                isoMaterial.SetColor("_Color", isoColorRGB);

                if (color3IsoNeg.a != 255)
                {
                    Debug.Log("Transparent Isosurface Material");
                    isoMaterial.SetFloat("_Mode", 2);
                    isoMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    isoMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    isoMaterial.SetInt("_ZWrite", 0);
                    isoMaterial.DisableKeyword("_ALPHATEST_ON");
                    isoMaterial.EnableKeyword("_ALPHABLEND_ON");
                    isoMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    isoMaterial.renderQueue = 3000;
                }
                else
                {
                    Debug.Log("Opaque Isosurface Material");
                    isoMaterial.SetFloat("_Mode", 1);
                    isoMaterial.renderQueue = 2000;
                }
                currentRenderer.material = isoMaterial;
            }
            mcbNeg.Clean();

            watch.Stop(); //Stop the program running time measuring
            m_MyText.text = m_MyText.text + "\n\nTime Elapsed in constructing the negative isosurface: " + (watch.ElapsedMilliseconds / 1000f);
        }
        // With the unit cell shown, the pivot is moved to the box centre without the origin shift,
        // taking everything parented to it along.
        if (this.isShowUnitCellOn == true)
        {
            Debug.Log("Shifting parent object");
            emptyParentRotationPivot.transform.position = drawlatticeVector3A / 2f + drawlatticeVector3B / 2f + drawlatticeVector3C / 2f;
        }
    }
    /// <summary>
    /// Returns the median of a copy of the input, so the caller's array keeps its order; null or
    /// empty input throws. For example, [4, 1, 3, 2] sorts to 1, 2, 3, 4 and gives (3 + 2) / 2 =
    /// 2.5, and [5, 1, 3] gives 3.
    /// </summary>
    public static float GetMedian(float[] sourceNumbers)
    {
        if (sourceNumbers == null || sourceNumbers.Length == 0)
        {
            throw new System.Exception("Median of empty array not defined.");
        }

        //make sure the list is sorted, but use a new array
        float[] sortedNumbers = (float[])sourceNumbers.Clone();
        Array.Sort(sortedNumbers);

        //get the median
        int size = sortedNumbers.Length;
        int mid = size / 2;
        if (size % 2 == 0)
        {
            return (sortedNumbers[mid] + sortedNumbers[mid - 1]) / 2f;
        }
        return sortedNumbers[mid];
    }
    /// <summary>
    /// Evaluates an arithmetic expression with mXparser, as readCIF does for each substituted
    /// symmetry component: "1/2+(0.2)" gives 0.7.
    /// </summary>
    public double eval(string expression)

    {

        Expression expressionObject = new Expression(expression);

        double value = expressionObject.calculate();

        return value;

    }
    /// <summary>
    /// Draws the twelve edges of the cell spanned by A, B and C from the origin, in grey and under
    /// parent, then redraws the axis. The previous AxisOrigin is destroyed first so that only one
    /// axis exists.
    /// </summary>
    public void drawUnitCell(Vector3 A, Vector3 B, Vector3 C, GameObject parent)
    {
        Destroy(GameObject.Find("AxisOrigin"));
        Material atomMaterial = new Material(Shader.Find("Standard"));
        Color32 atomColorRGB = new Color32(121, 126, 135, 255);
        atomMaterial.SetFloat("_Metallic", 0.41f);
        atomMaterial.SetFloat("_Glossiness", 0.56f);
        atomMaterial.color = atomColorRGB;


        // parent moves to the cell centre before any edge is added. The edges are placed by world
        // position and keep it when parented, so turning parent afterwards turns the cell about
        // its centre.
        parent.transform.position = A / 2f + B / 2f + C / 2f;
        // Three edges start at the origin and nine at other corners, four parallel to each of A, B
        // and C. For example, the edge from B to A + B is the A-parallel edge through B.
        this.drawCylindricalLineVector(A, Vector3.zero, atomMaterial, parent);
        this.drawCylindricalLineVector(B, Vector3.zero, atomMaterial, parent);
        this.drawCylindricalLineVector(C, Vector3.zero, atomMaterial, parent);
        this.drawCylindricalLineVector((A + B), Vector3.zero + B, atomMaterial, parent);
        this.drawCylindricalLineVector((A + C), Vector3.zero + C, atomMaterial, parent);
        this.drawCylindricalLineVector((A + B + C), Vector3.zero + B + C, atomMaterial, parent);
        this.drawCylindricalLineVector((B + A), Vector3.zero + A, atomMaterial, parent);
        this.drawCylindricalLineVector((B + C), Vector3.zero + C, atomMaterial, parent);
        this.drawCylindricalLineVector((B + A + C), Vector3.zero + A + C, atomMaterial, parent);
        this.drawCylindricalLineVector((C + A), Vector3.zero + A, atomMaterial, parent);
        this.drawCylindricalLineVector((C + B), Vector3.zero + B, atomMaterial, parent);
        this.drawCylindricalLineVector((C + A + B), Vector3.zero + A + B, atomMaterial, parent);
        this.drawAxis();
    }




    /// <summary>
    /// Draws a thin cylinder from vectorStart to vectorEnd in world space with the given material,
    /// then parents it to parent while keeping that pose. drawHalfBond relies on the cylinder being
    /// added as parent's last child.
    /// </summary>
    public void drawCylindricalLineVector(Vector3 vectorEnd, Vector3 vectorStart, Material mat, GameObject parent)
    {
        GameObject currentBond = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        // The cylinder's centre is the midpoint of the two ends.
        currentBond.transform.position = ((vectorEnd - vectorStart) / 2) + vectorStart;
        currentBond.name = "UnitCell";

        //Scale the current Cylinder based on the length
        float currentCylinderLength = (currentBond.GetComponent<Renderer>().bounds.size.y);
        Vector3 currentCylinderScale = currentBond.transform.localScale;
        // The unrotated primitive's height is measured from its renderer bounds, and y is scaled
        // so the height equals the segment length. A primitive 2 units tall drawn from (0,0,0) to
        // (0,0,4) gets a y scale of 1 × 4 / 2 = 2.
        currentCylinderScale.y = currentCylinderScale.y * ((vectorEnd - vectorStart).magnitude) / currentCylinderLength;
        // The thickness is an absolute 0.05 on x and z, the same for every segment.
        currentCylinderScale.x = 0.05f;
        currentCylinderScale.z = 0.05f;
        currentBond.transform.localScale = currentCylinderScale;

        //Rotate to exact angle
        currentBond.transform.rotation = Quaternion.FromToRotation(Vector3.up, vectorEnd - vectorStart);
        // Rotation and position are set before parenting, so the cylinder keeps its world pose
        // even under a moved or rotated parent.
        currentBond.transform.parent = parent.transform;
        currentBond.GetComponent<Renderer>().material = mat;
    }

    /// <summary>
    /// The axis: "AxisOrigin" at the cell's origin, with the labels a, b and c at the ends of the
    /// cell vectors.
    /// </summary>
    public void drawAxis()
    {
        // AxisOrigin is created at the world origin, so each label sits at the end of its cell
        // vector. emptyAxisOrigin is the object that alignAxis turns.
        emptyAxisOrigin = new GameObject("AxisOrigin");
        drawAxisLabel("aAxisText", "a", drawlatticeVector3A);
        drawAxisLabel("bAxisText", "b", drawlatticeVector3B);
        drawAxisLabel("cAxisText", "c", drawlatticeVector3C);
    }

    void drawAxisLabel(string name, string text, Vector3 end)
    {
        GameObject textGO = new GameObject(name);
        TextMesh textMesh = textGO.AddComponent<TextMesh>();
        textMesh.text = text;
        textMesh.characterSize = 0.1f;
        textMesh.fontSize = 50;
        textMesh.color = Color.black;
        // The label is moved to the axis origin plus the vector before it is parented, so it keeps
        // that place.
        textGO.transform.position = emptyAxisOrigin.transform.position + end;
        textGO.transform.parent = emptyAxisOrigin.transform;
    }

    /// <summary>
    /// Keeps the axis turned with the model.
    /// </summary>
    void alignAxis()
    {
        // Only the rotation is copied, because AxisOrigin is not parented to the pivot. drawAxis
        // must have run first so that emptyAxisOrigin exists.
        emptyAxisOrigin.transform.rotation = emptyParentRotationPivot.transform.rotation;
    }
}
