/*
 * Wraps one native control point of an FBX mesh. The constructor copies the point's position and
 * its per-layer texture coordinates out of the native library into managed fields, so later code
 * reads only position and uvs. The native pointer is not read again after construction.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

public class FBXFileControlPoint {
	IntPtr mControlPoint;
	public Vector3 position;
	/// <summary>
	/// One entry per UV layer, in layer order: index i holds the coordinate read for layer i.
	/// </summary>
	public List<Vector2> uvs = new List<Vector2>();
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileControlPoint_getPositionX")]
	private static extern float FBXFileControlPoint_getPositionX(IntPtr controlPoint);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileControlPoint_getPositionY")]
	private static extern float FBXFileControlPoint_getPositionY(IntPtr controlPoint);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileControlPoint_getPositionZ")]
	private static extern float FBXFileControlPoint_getPositionZ(IntPtr controlPoint);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileControlPoint_getUVCount")]
	private static extern int FBXFileControlPoint_getUVCount(IntPtr controlPoint);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileControlPoint_getUVx")]
	private static extern float FBXFileControlPoint_getUVx(IntPtr controlPoint, int layer);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileControlPoint_getUVy")]
	private static extern float FBXFileControlPoint_getUVy(IntPtr controlPoint, int layer);

	public FBXFileControlPoint(IntPtr point) {
		mControlPoint = point;
		processPoint();
		processUV();
	}

	private void processPoint() {
		position.x = FBXFileControlPoint_getPositionX(mControlPoint);
		position.y = FBXFileControlPoint_getPositionY(mControlPoint);
		position.z = FBXFileControlPoint_getPositionZ(mControlPoint);
	}

	private void processUV() {
		// A layer count of 10 or more leaves uvs empty, and no layer is read. A count of zero or
		// below also gives an empty list, because the loop never runs. For a count of 2, uvs holds
		// layer 0 and then layer 1.
		int uv_layer_count = FBXFileControlPoint_getUVCount(mControlPoint);
		uvs = new List<Vector2>();
		if (uv_layer_count < 10) {
			for (int uv_layer = 0; uv_layer < uv_layer_count; uv_layer++) {
				uvs.Add(new Vector2(
					FBXFileControlPoint_getUVx(mControlPoint, uv_layer),
					FBXFileControlPoint_getUVy(mControlPoint, uv_layer)
				));
			}
		}
	}
}
