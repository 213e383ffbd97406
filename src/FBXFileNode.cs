/*
 * Mirrors a native scene node tree as managed objects: constructing a node reads its name,
 * position, rotation, scale and type from the native library, builds a TRS matrix, and then
 * recursively constructs one managed child for each non-null native child. Each node keeps its
 * parent and the owning FBXFileScene, and all nodes in a tree share that scene. The mesh property
 * resolves the node's native mesh pointer against the scene's mesh list lazily, because the scene
 * builds its node tree before it loads its meshes. The hierarchy helpers either call the native
 * side or walk nodeList depth-first with one tab of indentation per level.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class FBXFileNode
{
    /// <summary>
    /// Null for the root node, which the scene builds with no parent.
    /// </summary>
    private FBXFileNode mParentNode;
    private FBXNodeType mCurrentType;

    public Quaternion rotQuat;
    public bool useColor;

    private FBXFileScene mScene;
    private IntPtr mNode = IntPtr.Zero;
    /// <summary>
    /// Read during construction in initProperites; stays zero when the native node returns no mesh.
    /// </summary>
    private IntPtr mMeshPtr = IntPtr.Zero;
    /// <summary>
    /// Cached result of the scene lookup; it stays null until a lookup actually finds a match.
    /// </summary>
    private FBXFileMesh mMesh;

    public List<FBXFileNode> nodeList   = new List<FBXFileNode>();
    public string nodeName              = default;
    public Vector3 position             = Vector3.zero;
    public Vector3 rotation             = Vector3.zero;
    public Vector3 scale                = Vector3.one;
    /// <summary>
    /// Starts as all zeros and is replaced by the TRS matrix in initProperites.
    /// </summary>
    public Matrix4x4 matrix             = Matrix4x4.zero;

    //=========================================================================================================
    //=========================================================================================================
    //	Init node function calls
    //==========================================================================================
    #region DLLImports.

    [DllImport("FBXSDKWindowsLibrary")] private static extern int               FBXFileNode_GetChildCountRecursive(IntPtr node, bool isRecursive);
    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr            FBXFileNode_GetChild(IntPtr node, int nodeIndex);
    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr            FBXFileNode_FindNodeRecursive(IntPtr node, string nodeName, bool recursive);
    [DllImport("FBXSDKWindowsLibrary")] private static extern void              FBXFileNode_PrintIerarchy(IntPtr node);
    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr            FBXFileNode_GetIerarchy(IntPtr node, int nodeIndex);
    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr            FBXFileNode_GetName(IntPtr node);
    [DllImport("FBXSDKWindowsLibrary")] private static extern double            FBXFileNode_GetPositionX(IntPtr node);
    [DllImport("FBXSDKWindowsLibrary")] private static extern double            FBXFileNode_GetPositionY(IntPtr node);
    [DllImport("FBXSDKWindowsLibrary")] private static extern double            FBXFileNode_GetPositionZ(IntPtr node);
    [DllImport("FBXSDKWindowsLibrary")] private static extern double            FBXFileNode_GetRotationX(IntPtr node);
    [DllImport("FBXSDKWindowsLibrary")] private static extern double            FBXFileNode_GetRotationY(IntPtr node);
    [DllImport("FBXSDKWindowsLibrary")] private static extern double            FBXFileNode_GetRotationZ(IntPtr node);
    [DllImport("FBXSDKWindowsLibrary")] private static extern double            FBXFileNode_GetScaleX(IntPtr node);
    [DllImport("FBXSDKWindowsLibrary")] private static extern double            FBXFileNode_GetScaleY(IntPtr node);
    [DllImport("FBXSDKWindowsLibrary")] private static extern double            FBXFileNode_GetScaleZ(IntPtr node);
    [DllImport("FBXSDKWindowsLibrary")] private static extern int               FBXFileNode_GetNodeType(IntPtr node);
    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr            FBXFileNode_GetFileMesh(IntPtr node);
    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr            FBXFileNode_GetNodeTransform(IntPtr node);
    #endregion
//=========================================================================================================


    public FBXFileNode(IntPtr node, FBXFileNode parentNode, FBXFileScene scene)
    {
        mScene = scene;
        mNode = node;
        mParentNode = parentNode;
        
        // Construction is recursive: processNode builds the whole subtree below this node before
        // the constructor returns.
        processNode();
    }

//=========================================================================================================
//	Public functions

    public FBXNodeType currentType
    { 
        get { return mCurrentType; } 
    }

    public FBXFileMesh mesh
    {
        get
        {
            // A null result is not cached, so if this is read before the scene has loaded its
            // meshes, a later read repeats the lookup.
            if (mMesh == null)
            {
                if (mMeshPtr == IntPtr.Zero)
                {
                    mMeshPtr = FBXFileNode_GetFileMesh(mNode);
                }
                // The scene only stores meshes with non-zero pointers, so a node with no mesh
                // pointer always gets null here.
                mMesh = mScene.meshForPtr(mMeshPtr);
            }
            return mMesh;
        }
    }

    public FBXFileNode parentNode
    {
        get { return mParentNode; }
    }

    public void printPlatformIerarchy()
    {
        FBXFileNode_PrintIerarchy(mNode);
    }

    /// <summary>
    /// Prints pre-order with one tab per depth level; a node named Arm at depth 2 logs "\t\tArm",
    /// and its children follow at depth 3.
    /// </summary>
    public void printLibraryIerarchy(int index)
    {
        string indexString = string.Empty;
        for (int i = 0; i < index; i++)
        {
            indexString += "\t";
        }

        indexString += nodeName;

        Debug.Log(indexString);

        foreach (FBXFileNode node in nodeList )
        {
            node.printLibraryIerarchy(index + 1);
        }
    }

    public string getPlatformIerarchy(int index)
    {
        // The native call is always made with index 0, whatever index is passed in.
        IntPtr ierarchyPtr = FBXFileNode_GetIerarchy(mNode, 0);
        return Marshal.PtrToStringAnsi(ierarchyPtr);
    }

    /// <summary>
    /// Builds the same pre-order, tab-indented listing as printLibraryIerarchy, one line per node
    /// ending in a newline, and returns it instead of logging it.
    /// </summary>
    public string getLibraryIerarchy(int index)
    {
        string indexString = string.Empty;
        for (int i = 0; i < index; i++)
        {
            indexString += "\t";
        }

        indexString += nodeName;
        indexString += "\n";

        foreach (FBXFileNode node in nodeList)
        {
            indexString += node.getLibraryIerarchy(index + 1);
        }
        return indexString;
    }

    //=========================================================================================================
    //=========================================================================================================
    //	Private functions

    private void processNode()
    {
        // Properties are read before children are created, so a child's constructor can already
        // read its parent's name and transform.
        initProperites();

        // Passing false asks for direct children only; deeper levels come from each child's own
        // processNode.
        int childCount = FBXFileNode_GetChildCountRecursive(mNode, false);
        for (int i = 0; i < childCount; i++)
        {
            IntPtr childPtr = FBXFileNode_GetChild(mNode, i);
            
            // Zero child pointers are skipped, so nodeList can hold fewer entries than childCount.
            if (childPtr != IntPtr.Zero)
            {
                FBXFileNode node = new FBXFileNode(childPtr, this, mScene);
                nodeList.Add(node);
            }
        }//  End for loop
    }

    private void initProperites()
    {
        initName();
        initPosition();
        initRotation();
        initScale();

        // Unity's Quaternion.Euler takes degrees and applies the Z, X and Y rotations in that
        // order.
        rotQuat = Quaternion.Euler(rotation);

        matrix = Matrix4x4.identity;
        // SetTRS overwrites every element, producing translation times rotation times scale from
        // the float values read above.
        matrix.SetTRS(this.position, this.rotQuat, this.scale);

        initType();

        mMeshPtr = FBXFileNode_GetFileMesh(mNode);
    }

    private void initName()
    {
        IntPtr pointerName = FBXFileNode_GetName(mNode);
        nodeName = Marshal.PtrToStringAnsi(pointerName);
    }

    private void initPosition()
    {
        // The native doubles are narrowed to float, so precision beyond float's roughly 7
        // significant digits is lost.
        position.x = (float)FBXFileNode_GetPositionX(mNode);
        position.y = (float)FBXFileNode_GetPositionY(mNode);
        position.z = (float)FBXFileNode_GetPositionZ(mNode);
    }

    private void initRotation()
    {
        rotation.x = (float)FBXFileNode_GetRotationX(mNode);
        rotation.y = (float)FBXFileNode_GetRotationY(mNode);
        rotation.z = (float)FBXFileNode_GetRotationZ(mNode);
    }

    private void initScale()
    {
        scale.x = (float)FBXFileNode_GetScaleX(mNode);
        scale.y = (float)FBXFileNode_GetScaleY(mNode);
        scale.z = (float)FBXFileNode_GetScaleZ(mNode);
    }

    
    private void initType()
    {
        // The native int is cast straight to the enum with no range check.
        mCurrentType = (FBXNodeType)FBXFileNode_GetNodeType(mNode);
        if (mCurrentType == FBXNodeType.Zero)
        {
            // A native type value of Zero is reported as Null.
            mCurrentType = FBXNodeType.Null;
        }
    }

    public string getTransformTag()
    {
        IntPtr transformPointer = FBXFileNode_GetNodeTransform(mNode);
        return Marshal.PtrToStringAnsi(transformPointer);
    }
}
