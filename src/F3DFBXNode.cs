using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The export data of one scene object, read from the FBXFileNode the start links to it and from
/// the object's Camera. What the FBX library does not report keeps a plain default.
/// </summary>
public class F3DFBXNode : MonoBehaviour
{
    public FBXFileNode FBXNode;
    public string nodeName;
    public F3DMeshData mesh;
    public List<F3DModifier> modifiers = new List<F3DModifier>();

    public Color rgb = Color.white;
    public float multiplier = 1f;
    public bool useNearAtten;
    public float nearAttenStart;
    public float nearAttenEnd;
    public bool useFarAtten;
    public float farAttenStart;
    public float farAttenEnd;

    public bool nodeEnabled = true;
    public bool isHiddenInVpt;
    public bool clipManually;

    void Awake()
    {
        nodeName = gameObject.name;
    }

    public F3DNodeSuperClass superClass
    {
        get
        {
            if (FBXNode == null)
            {
                return GetComponent<Camera>() ? F3DNodeSuperClass.Camera : F3DNodeSuperClass.Helper;
            }
            switch (FBXNode.currentType)
            {
            case FBXNodeType.Mesh:
                return F3DNodeSuperClass.GeometryClass;
            case FBXNodeType.Camera:
                return F3DNodeSuperClass.Camera;
            case FBXNodeType.Light:
                return F3DNodeSuperClass.Light;
            default:
                return F3DNodeSuperClass.Helper;
            }
        }
    }

    public F3DNodeClass nodeClass
    {
        get
        {
            switch (superClass)
            {
            case F3DNodeSuperClass.Camera:
                return F3DNodeClass.FreeCamera;
            case F3DNodeSuperClass.Helper:
                return F3DNodeClass.Dummy;
            default:
                return F3DNodeClass.None;
            }
        }
    }

    /// <summary>
    /// FBX's default light is a point light.
    /// </summary>
    public F3DNodeType type
    {
        get { return superClass == F3DNodeSuperClass.Light ? F3DNodeType.Omni : F3DNodeType.None; }
    }

    public float fov
    {
        get { return GetComponent<Camera>().fieldOfView; }
    }

    public float nearclip
    {
        get { return GetComponent<Camera>().nearClipPlane; }
    }

    public float farclip
    {
        get { return GetComponent<Camera>().farClipPlane; }
    }

    public Color wireColor
    {
        get { return FBXNode != null && FBXNode.mesh != null ? FBXNode.mesh.color : Color.white; }
    }

    public bool isAnimated
    {
        get { return GetComponent<Animation>() != null; }
    }

    public void updateParentInfo(ref int surfaceID, string path)
    {
        mesh = new F3DMeshData(gameObject, FBXNode.mesh, path);
    }

    /// <summary>
    /// The FBX library reports no animated parameters, so every frame gives 0.
    /// </summary>
    public float nodeAtTime(int frame)
    {
        return 0f;
    }
}
