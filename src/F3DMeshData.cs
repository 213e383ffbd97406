using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The export view of one FBXFileMesh: its materials, bounds and triangles.
/// </summary>
public class F3DMeshData
{
    public GameObject gameObject;
    public List<F3DMaterialData> materials = new List<F3DMaterialData>();
    public int maxMatCount;
    public Bounds bounds;

    private FBXFileMesh mMesh;
    private string mDirectory;

    public F3DMeshData(GameObject owner, FBXFileMesh mesh, string directory)
    {
        gameObject = owner;
        mMesh = mesh;
        mDirectory = directory;

        foreach (FBXFileMaterial material in mesh.materials)
        {
            materials.Add(new F3DMaterialData(material));
        }
        maxMatCount = mesh.materialCount;

        if (mesh.positions.Count > 0)
        {
            bounds = new Bounds(mesh.positions[0], Vector3.zero);
            foreach (Vector3 position in mesh.positions)
            {
                bounds.Encapsulate(position);
            }
        }
    }

    public int numFaces
    {
        get { return mMesh.indices.Count / 3; }
    }

    /// <summary>
    /// A surface whose pos holds the three vertex indices of triangle index.
    /// </summary>
    public F3DSurface getFace(int index)
    {
        int surfaceID = index;
        F3DSurface face = new F3DSurface(getFaceMatID(index), ref surfaceID, mDirectory);
        face.pos = new Vector3(mMesh.indices[index * 3], mMesh.indices[index * 3 + 1], mMesh.indices[index * 3 + 2]);
        return face;
    }

    /// <summary>
    /// The FBX library reports no material per face, so every face has the first material.
    /// </summary>
    public int getFaceMatID(int index)
    {
        return 0;
    }
}
