/*
 * Builds managed mirrors of a native scene: it first constructs the whole node tree from the root,
 * then wraps each non-null native mesh in the scene's mesh list. Nodes resolve their mesh pointers
 * afterwards through meshForPtr.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class FBXFileScene
{
    /// <summary>
    /// Only meshes with non-zero native pointers are added.
    /// </summary>
    private List<FBXFileMesh> mMeshList = new();
    private IntPtr mScenePtr;
    private FBXFileNode mRootNode;

//	Properties
    public FBXFileNode rootNode
    {
        get { return mRootNode; }
    }

    #region DLLImports.

    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr FBXFileScene_getRootNode(IntPtr scene);
    [DllImport("FBXSDKWindowsLibrary")] private static extern uint FBXFileScene_getMeshCount(IntPtr scene);
    [DllImport("FBXSDKWindowsLibrary")] private static extern IntPtr FBXFileScene_getMeshForIndex(IntPtr scene, uint index);

    #endregion

    public FBXFileScene(IntPtr scenePtr)
    {
        mScenePtr = scenePtr;
        processScene();
    }

    //=========================================================================
    //=========================================================================
    //	Public function
    public FBXFileMesh meshForPtr(IntPtr pointer)
    {
        // Linear search that returns the first mesh whose handle matches, or null when none
        // matches, including for a zero pointer.
        FBXFileMesh mesh = null;

        foreach (FBXFileMesh m in mMeshList)
        {
            if (m.isEqualMeshPointer(pointer))
            {
                mesh = m;
                break;
            }
        }
        return mesh;
    }


    //=========================================================================
    //=========================================================================
    //	Private function

    private void processScene()
    {
        IntPtr rootNodePointer = FBXFileScene_getRootNode(mScenePtr);

        if (rootNodePointer == IntPtr.Zero)
        {
            // With no root, the scene keeps a null rootNode and an empty mesh list.
            Debug.LogError("Root node is null");
            return;
        }

        // The node tree is built before the meshes are loaded, which is why node mesh lookups are
        // deferred.
        mRootNode = new FBXFileNode(rootNodePointer, null, this);
        
        uint totalMeshCount = FBXFileScene_getMeshCount(mScenePtr);

        for (uint i = 0; i < totalMeshCount; i++)
        {
            IntPtr meshPointer = FBXFileScene_getMeshForIndex(mScenePtr, i);
            if (meshPointer != IntPtr.Zero)
            {
                FBXFileMesh mesh = new FBXFileMesh(meshPointer);
                mMeshList.Add(mesh);
            }
        }
    }
}
