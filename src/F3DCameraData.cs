/*
 * Copies a camera's name, field of view, clip planes and world matrix from a GameObject.
 */
using UnityEngine;

public class F3DCameraData {

    public Camera camera = null;
    public string camName;
    public float fov;
	public float nearclip;
	public float farclip;
    public Matrix4x4 transform;
    public F3DFBXNode cameraNode = null;

	public F3DCameraData()
	{}

	public void initialize( GameObject camObject )
	{
		// The object needs a Camera component; cameraNode stays null when no F3DFBXNode is
		// attached.
		Camera cam = camObject.GetComponent< Camera >();
		
		camera = cam;
        cameraNode = camObject.GetComponent< F3DFBXNode >();

		camName = camObject.name;
		
		fov = cam.fieldOfView;
		nearclip = cam.nearClipPlane;
		farclip = cam.farClipPlane;
        transform = camObject.transform.localToWorldMatrix;
    }
}
