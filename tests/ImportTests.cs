/*
 * Tests FBXFileImporter on its own. One test imports the sample car.fbx and checks the node tree,
 * transforms, materials and mesh buffers. The other shows that an unreadable or missing file gives
 * false, a non-empty last error and no scene. Every importer is released with destroyAll, and a
 * released importer refuses to import again.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ImportTests
{
    private static FBXFileImporter import(string fileName)
    {
        FBXFileImporter importer = FBXFileImporter.create();
        // On failure the importer's last error becomes the assertion message.
        Assert.True(importer.importFile(fileName), importer.getLastError());
        return importer;
    }

    [Fact]
    public void ImportReadsTheTreeMeshAndMaterials()
    {
        FBXFileImporter importer = import(Path.Combine(PlayerRun.DataDirectory, "car.fbx"));
        FBXFileNode root = importer.getScene().rootNode;

        Assert.Equal(FBXNodeType.Null, root.currentType);
        Assert.Equal(new[] { "Car", "Cam", "Lamp" }, root.nodeList.Select(n => n.nodeName));
        FBXFileNode car = root.nodeList[0];
        Assert.Equal(new Vector3(1, 2, 3), car.position);
        Assert.Equal(new[] { FBXNodeType.Null, FBXNodeType.Camera, FBXNodeType.Light }, root.nodeList.Select(n => n.currentType));
        Assert.Equal(new[] { "Body", "Wheel" }, car.nodeList.Select(n => n.nodeName));
        FBXFileNode body = car.nodeList[0];
        FBXFileNode wheel = car.nodeList[1];
        Assert.Equal(FBXNodeType.Mesh, body.currentType);
        // Compared to three decimal places.
        Assert.Equal(90f, body.rotation.y, 3);
        Assert.Equal(new Vector3(2, 2, 2), wheel.scale);
        // Wheel is a node with a scale but no mesh.
        Assert.Null(wheel.mesh);

        FBXFileMesh mesh = body.mesh;
        Assert.Equal(2, mesh.materialCount);
        // The Windows path C:\textures\wood.jpg is reduced to its file name.
        Assert.Equal("wood.jpg", mesh.materials[0].diffuseTexName);
        Assert.Equal(new[] { "wood.jpg" }, mesh.materials[0].fileNamesList);
        Assert.Equal(0.25f, mesh.materials[0].transparentFactor);
        Assert.Equal("stone.tga", mesh.materials[1].diffuseTexName);
        Assert.Equal("bumps.png", mesh.materials[1].normalTexName);
        Assert.Equal(new[] { "stone.tga", "bumps.png" }, mesh.materials[1].fileNamesList);

        // Two quads, one per material: four control points and two triangles each.
        Assert.Equal(8, mesh.controlPoints.Count);
        // 12 indices = 2 quads × 2 triangles × 3 corners.
        Assert.Equal(12, mesh.indices.Count);
        Assert.Equal(4, mesh.polygonSize);
        // Only the x values 0, 1 and 2 occur, so the two quads sit side by side and both touch x =
        // 1.
        Assert.Equal(new[] { 0f, 1f, 2f }, mesh.controlPoints.Select(p => p.position.x).Distinct().OrderBy(x => x));
        for (int i = 0; i < mesh.indices.Count; i++)
        {
            // positions is the index list expanded into coordinates: entry i is the control point
            // that indices[i] points to.
            Assert.Equal(mesh.controlPoints[(int)mesh.indices[i]].position, mesh.positions[i]);
        }
        // Vertex coordinates keep their fractions.
        Assert.Contains(new Vector3(0, 1.5f, 0), mesh.vertices);
        Assert.Single(mesh.UVs);
        // One UV set with one coordinate per control point.
        Assert.Equal(8, mesh.UVs[0].Count);
        Assert.False(mesh.useColor);
        importer.destroyAll();
        // A freed importer is neither freed again nor used.
        importer.destroyAll();
        Assert.False(importer.importFile(Path.Combine(PlayerRun.DataDirectory, "car.fbx")));
    }

    [Fact]
    public void AFileThatCantBeReadGivesFalseAndTheReason()
    {
        string broken = Path.Combine(Path.GetTempPath(), "broken-" + Path.GetRandomFileName() + ".fbx");
        File.WriteAllText(broken, "not an fbx file");
        // Both a file that cannot be parsed and a file that does not exist must fail in the same
        // way.
        foreach (string fileName in new[] { broken, Path.Combine(PlayerRun.DataDirectory, "missing.fbx") })
        {
            FBXFileImporter importer = FBXFileImporter.create();
            Assert.False(importer.importFile(fileName));
            Assert.False(string.IsNullOrEmpty(importer.getLastError()));
            // A failed import leaves no scene behind.
            Assert.Null(importer.getScene());
            importer.destroyAll();
        }
        File.Delete(broken);
    }
}
