/*
 * Wraps a native mesh handle and, at construction, copies its name, polygon size, winding flag,
 * control points, indices, vertices, normals, UV layers, positions, materials and color into
 * managed lists by asking the native library for each element one call at a time. The handle is
 * stored once and reused by every later call, so the object is only usable while the native mesh
 * it points to stays alive. After construction the lists are plain managed data, while the publish
 * and query methods at the bottom go back to the native side each time they are called.
 * FBXFileScene finds a mesh by comparing its handle through isEqualMeshPointer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class FBXFileMesh
{
    /// <summary>
    /// Native handle passed to every imported call; it is kept as given and is not released by this
    /// class.
    /// </summary>
    private IntPtr mFBXMesh = IntPtr.Zero;
    public bool isExported;

    public string meshName = string.Empty;
    public int materialCount;
    /// <summary>
    /// Set by initMaterials: false only when the native color is 0.8 in all three channels, true
    /// otherwise.
    /// </summary>
    public bool useColor;
    /// <summary>
    /// Holds only the red, green and blue read from the native side; alpha comes from the
    /// three-argument Color constructor, which sets it to 1.
    /// </summary>
    public Color color = Color.white;

    /// <summary>
    /// Holds only the control points whose native pointer was non-zero, so its count can be lower
    /// than the native count.
    /// </summary>
    public List<FBXFileControlPoint> controlPoints       = new();
    public List<uint>                indices             = new();
    /// <summary>
    /// Outer index is the UV layer, inner index is the position within that layer's UV list.
    /// </summary>
    public List<List<Vector2>>       UVs                 = new();
    public List<FBXFileMaterial>     materials           = new();
    public List<Vector3>             normals             = new();
    public List<Vector3>             vertices            = new();
    public List<Vector3>             positions           = new();

    public int polygonSize;
    public bool isCCW;

//=============================================================================
//=============================================================================
//	DLL library function calls
//===========================================================================

#region DLLImportFunctions

    [DllImport("FBXSDKWindowsLibrary")] private static extern int               FBXFileMesh_GetControlPointCount(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr            FBXFileMesh_GetControlPointWithIndex(IntPtr mesh, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern int               FBXFileMesh_GetPolygonsSize(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern int               FBXFileMesh_GetMaterialsCount(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr            FBXFileMesh_GetMaterialWithIndex(IntPtr mesh, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern int               FBXFileMesh_GetUVLayerCount(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern int               FBXFileMesh_GetUVLayerIndexesCount(IntPtr mesh, int layer);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float FBXFileMesh_GetUVLayerX(IntPtr mesh, int layer, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float FBXFileMesh_GetUVLayerY(IntPtr mesh, int layer, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float FBXFileMesh_GetColorR(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float FBXFileMesh_GetColorG(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float FBXFileMesh_GetColorB(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern int   FBXFileMesh_GetIndicesCount(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern uint  FBXFileMesh_GetIndiceWithIndex(IntPtr mesh, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern int   FBXFileMesh_GetNormalsCount(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float FBXFileMesh_GetNormalX(IntPtr mesh, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float FBXFileMesh_GetNormalY(IntPtr mesh, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float FBXFileMesh_GetNormalZ(IntPtr mesh, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern int   FBXFileMesh_GetVerticeCount(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float FBXFileMesh_GetVerticeX(IntPtr mesh, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float FBXFileMesh_GetVerticeY(IntPtr mesh, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float FBXFileMesh_GetVerticeZ(IntPtr mesh, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr FBXFileMesh_GetName(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern int    FBXFileMesh_GetPositionsCount(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float  FBXFileMesh_GetPositionX(IntPtr mesh, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float  FBXFileMesh_GetPositionY(IntPtr mesh, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern float  FBXFileMesh_GetPositionZ(IntPtr mesh, int index);
    [DllImport("FBXSDKWindowsLibrary")] private static extern bool   FBXFileMesh_GetIsCCW(IntPtr mesh);

    [DllImport("FBXSDKWindowsLibrary")] private static extern void FBXFileMesh_SetPublishPaths(IntPtr mesh, string fileName, string outDir);
    [DllImport("FBXSDKWindowsLibrary")] private static extern void FBXFileMesh_Publish(IntPtr mesh, ulong startIndex);
    [DllImport("FBXSDKWindowsLibrary")] private static extern uint FBXFileMesh_GetSizePerVertex(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr FBXFileMesh_GetInputs(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr FBXFileMesh_GetFormats(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr FBXFileMesh_GetTransform(IntPtr mesh);
    [DllImport("FBXSDKWindowsLibrary")] private static extern uint   FBXFileMesh_GetLastSurfaceIndex(IntPtr mesh);

#endregion

//=========================================================================
//=========================================================================
//	Public function calls
//=========================================================================

    public FBXFileMesh(IntPtr mesh)
    {
        // The handle must be assigned before processMesh, because every init step reads through
        // it.
        mFBXMesh = mesh;
        processMesh();
    }

    /// <summary>
    /// Returns a copy of one layer's UVs; a layer outside 0 to UVs.Count - 1 makes the list indexer
    /// throw ArgumentOutOfRangeException.
    /// </summary>
    public Vector2[] uvPositionsForLayer(int layer)
    {
        return UVs[layer].ToArray();
    }

    /// <summary>
    /// Compares handles by address only, which is how a node's mesh pointer is matched to the mesh
    /// built from the scene's list.
    /// </summary>
    public bool isEqualMeshPointer(IntPtr pointer)
    {
        return mFBXMesh == pointer;
    }

//=============================================================================
//=============================================================================
//	Private functions
//=============================================================================

    private void processMesh()
    {
        IntPtr meshNamePointer = FBXFileMesh_GetName(mFBXMesh);
        // PtrToStringAnsi returns null for a zero pointer, so meshName can end up null rather than
        // empty.
        this.meshName = Marshal.PtrToStringAnsi(meshNamePointer);
        this.polygonSize = FBXFileMesh_GetPolygonsSize(mFBXMesh);

        this.isCCW = FBXFileMesh_GetIsCCW(mFBXMesh);

        // Each init step reads its own native count and values independently; materials and color
        // are read last.
        initControlPoints();
        initPolygons();
        initVertices();
        initNormals();
        initUVs();
        initPositions();
        initMaterials();
    }

    private void initControlPoints()
    {
        // Null control point pointers are skipped below, so control point i in the list is not
        // guaranteed to be native index i.
        int meshCount = FBXFileMesh_GetControlPointCount(mFBXMesh);
        
        for (int i = 0; i < meshCount; i++)
        {
            IntPtr controlPointPointer = FBXFileMesh_GetControlPointWithIndex(mFBXMesh, i);
            if (controlPointPointer != IntPtr.Zero)
            {
                FBXFileControlPoint controlPoint = new(controlPointPointer);
                controlPoints.Add(controlPoint);
            }
        }   //  End for loop
    }

    private void initPolygons()
    {
        int totalIndicesCount = FBXFileMesh_GetIndicesCount(mFBXMesh);
        // The list is first padded with zeros to the native count so the indexed writes below land
        // in range; writing to a list index that has not been added throws.
        indices.Clear();
        for (int i = 0; i < totalIndicesCount; i++)
        {
            indices.Add(0);
        }

        for (int i = 0; i < totalIndicesCount; i++)
        {
            // Each index is fetched with its own native call; for a count of 6 this makes 6 calls
            // and fills indices[0] through indices[5] in order.
            indices[i] = (FBXFileMesh_GetIndiceWithIndex(mFBXMesh, i));
        }
    }

    private void initMaterials()
    {
        materialCount = FBXFileMesh_GetMaterialsCount(mFBXMesh);

        // Unlike control points, material pointers are not checked for zero before being wrapped.
        for (int i = 0; i < materialCount; i++)
        {
            IntPtr materialPointer = FBXFileMesh_GetMaterialWithIndex(mFBXMesh, i);
            FBXFileMaterial material = new FBXFileMaterial(materialPointer);
            materials.Add(material);
        }
        
        float red, green, blue;
        red     = FBXFileMesh_GetColorR(mFBXMesh);
        green   = FBXFileMesh_GetColorG(mFBXMesh);
        blue    = FBXFileMesh_GetColorB(mFBXMesh);
        color = new Color(red, green, blue);

        // Mathf.Epsilon is the smallest positive float, so this is in effect an exact match: a
        // color of (0.8, 0.8, 0.8) sets useColor to false, while (0.8, 0.8, 0.81) sets it to true.
        if (Mathf.Abs(red - 0.8f) < Mathf.Epsilon && Mathf.Abs(green - 0.8f) < Mathf.Epsilon && Mathf.Abs(blue - 0.8f) < Mathf.Epsilon)
        {
            useColor = false;
        }
        else
        {
            useColor = true;
        }
    }

    private void initUVs()
    {
        // Clearing first means the outer list ends with exactly layerCount entries, so UVs[layer]
        // below always points at the list just added.
        UVs.Clear();
        int layerCount = FBXFileMesh_GetUVLayerCount(mFBXMesh);
        for (int layer = 0; layer < layerCount; layer++)
        {
            UVs.Add(new List<Vector2>());

            // Each layer has its own count, so layers can differ in length; layer 0 might hold 24
            // UVs and layer 1 only 8.
            int uvCount = FBXFileMesh_GetUVLayerIndexesCount(mFBXMesh, layer);
            for (int i = 0; i < uvCount; i++)
            {
                // X and Y come from two separate native calls for the same layer and index.
                UVs[layer].Add(new Vector2(FBXFileMesh_GetUVLayerX(mFBXMesh, layer, i), FBXFileMesh_GetUVLayerY(mFBXMesh, layer, i)));
            }
        }
    }

    private void initVertices()
    {
        vertices.Clear();

        int verticeCount = FBXFileMesh_GetVerticeCount(mFBXMesh);
        for (int i = 0; i < verticeCount; i++)
        {
            // Each vertex needs three native calls, one for each component, so n vertices cost 3n
            // calls.
            vertices.Add(new Vector3(FBXFileMesh_GetVerticeX(mFBXMesh, i), FBXFileMesh_GetVerticeY(mFBXMesh, i), FBXFileMesh_GetVerticeZ(mFBXMesh, i)));
        }
    }

    private void initNormals()
    {
        normals.Clear();
        int normalsCount = FBXFileMesh_GetNormalsCount(mFBXMesh);
        for (int i = 0; i < normalsCount; i++)
        {
            // Normals are read in native index order and are not normalized or remapped here.
            normals.Add(new Vector3(FBXFileMesh_GetNormalX(mFBXMesh, i), FBXFileMesh_GetNormalY(mFBXMesh, i), FBXFileMesh_GetNormalZ(mFBXMesh, i)));
        }
    }

    private void initPositions()
    {
        positions.Clear();

        int positionCount = FBXFileMesh_GetPositionsCount(mFBXMesh);
        for (int i = 0; i < positionCount; i++)
        {
            // Positions come from their own native count and getters, separate from the vertex
            // list filled by initVertices.
            Vector3 position = new(FBXFileMesh_GetPositionX(mFBXMesh, i), FBXFileMesh_GetPositionY(mFBXMesh, i), FBXFileMesh_GetPositionZ(mFBXMesh, i));
            positions.Add(position);
        }
    }

    public void setPublishPaths(string fileName, string outDir)
    {
        // The strings are marshaled with the default DllImport string marshaling, since no CharSet
        // is given.
        FBXFileMesh_SetPublishPaths(mFBXMesh, fileName, outDir);
    }

    /// <summary>
    /// Passes the starting index straight to the native publish call; the result, if any, stays on
    /// the native side.
    /// </summary>
    public void publish(ulong startIndex)
    {
        try
        {
            FBXFileMesh_Publish(mFBXMesh, startIndex);
        }
        catch (Exception e)
        {
            // Managed exceptions from the interop call, such as DllNotFoundException or
            // EntryPointNotFoundException, are logged to the Unity console instead of being passed
            // to the caller.
            Debug.LogException(e);
        }
    }

    public string getSizePerVertex()
    {
        // Concatenating with an empty string turns the uint into its decimal text, so a native
        // value of 32 becomes "32".
        return string.Empty + FBXFileMesh_GetSizePerVertex(mFBXMesh);
    }

    public string getInputs()
    {
        IntPtr inputsPointer = FBXFileMesh_GetInputs(mFBXMesh);
        // Same marshaling as the name: a zero pointer gives null instead of a string.
        return Marshal.PtrToStringAnsi(inputsPointer);
    }

    public string getFormats()
    {
        IntPtr formatsPointer = FBXFileMesh_GetFormats(mFBXMesh);
        return Marshal.PtrToStringAnsi(formatsPointer);
    }

    public string getTransform()
    {
        IntPtr transformPointer = FBXFileMesh_GetTransform(mFBXMesh);
        return Marshal.PtrToStringAnsi(transformPointer);
    }

    public ulong getLastSurfaceIndex()
    {
        // The native uint is widened to ulong, so values stay in the 0 to 4294967295 range.
        return FBXFileMesh_GetLastSurfaceIndex(mFBXMesh);
    }
}
