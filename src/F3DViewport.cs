using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The views of the scene: one per camera object, with one of them active.
/// </summary>
public class F3DViewport
{
    private List<GameObject> mCameraObjects = new List<GameObject>();
    private F3DCameraData mCamera;

    public int activeViewport { get; set; }

    public int numViews
    {
        get { return mCameraObjects.Count; }
    }

    public void initialize(List<GameObject> cameraObjects, GameObject activeCameraObject)
    {
        mCameraObjects = cameraObjects;
        activeViewport = Math.Max(0, cameraObjects.IndexOf(activeCameraObject));
    }

    public bool isPerspView()
    {
        if (activeViewport >= numViews)
        {
            return false;
        }
        return !mCameraObjects[activeViewport].GetComponent<Camera>().orthographic;
    }

    /// <summary>
    /// Null until a viewport camera is set.
    /// </summary>
    public F3DCameraData getCamera()
    {
        return mCamera;
    }

    public void setCamera(F3DCameraData camera)
    {
        mCamera = camera;
    }
}
