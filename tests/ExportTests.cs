/*
 * Tests the export from FBX to .farw from start to finish. Most tests start the player through
 * PlayerRun with command-line options, then unpack the zip archive it writes and check main.xml,
 * the binary surface files and the PNG maps. The last two tests run the importer and F3DExporter
 * in this process through exportHere. Each test instance gets a fresh temporary output folder, and
 * Dispose deletes it with all its contents, so a check such as "the folder is empty" only sees
 * files from that one test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

public class ExportTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own randomly named folder
    /// under the temp path; the export test uses it as the output directory.
    /// </summary>
    private readonly string mOut = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "farw-" + Path.GetRandomFileName())).FullName;

    public void Dispose()
    {
        Directory.Delete(mOut, true);
    }

    /// <summary>
    /// Always passes the FBX file, the texture folder, the output folder mOut and the output name
    /// car.farw; extra flags such as -verbose are appended after them.
    /// </summary>
    private PlayerRun export(string fbxFile, string textureDir, params string[] options)
    {
        return new PlayerRun(new[] { "-fbxFileName", fbxFile, "-textureDir", textureDir, "-outDirectory", mOut, "-outFileName", "car.farw" }.Concat(options).ToArray());
    }

    private static string attribute(XElement element, string name)
    {
        // Casting an XAttribute to string gives null when the attribute is missing, so an absent
        // attribute fails the assertion that uses it instead of throwing here.
        return (string)element.Attribute(name);
    }

    [Fact]
    public void ExportWritesTheArchiveOfTheImportedScene()
    {
        PlayerRun run = export(Path.Combine(PlayerRun.DataDirectory, "car.fbx"), Path.Combine(PlayerRun.DataDirectory, "textures"));

        Assert.True(run.exitCode == 0, run.output);
        Assert.Contains("INFORMATION: Export finished", run.output);
        // The temporary working folder must be removed after a successful export.
        Assert.False(Directory.Exists(Path.Combine(mOut, "tempDir")));
        string archive = Path.Combine(mOut, "unpacked");
        ZipFile.ExtractToDirectory(Path.Combine(mOut, "car.farw"), archive);
        Assert.StartsWith("<?xml", File.ReadAllText(Path.Combine(archive, "main.xml")));
        XElement f3d = XDocument.Load(Path.Combine(archive, "main.xml")).Root;

        XElement[] nodes = f3d.Descendants("node").ToArray();
        // Descendants returns the nodes in document order, so the nesting under Car matches the
        // FBX tree, and Main Camera comes last.
        Assert.Equal(new[] { "RootNode", "Car", "Body", "Wheel", "Cam", "Lamp", "Main Camera" }, nodes.Select(n => attribute(n, "name")));
        Assert.Equal(new[] { "helper", "helper", "mesh", "helper", "camera", "light", "camera" }, nodes.Select(n => attribute(n, "type")));
        // The trailing 1,3,2 is the car's imported position (1, 2, 3), written with y and z
        // swapped.
        Assert.Equal("1,0,0,0,0,1,0,1,0,1,3,2", attribute(nodes[1], "transform"));
        Assert.Equal("0,1", attribute(nodes[2], "surfaces"));
        Assert.Equal("0,1", attribute(nodes[2], "materials"));
        Assert.Equal("true", attribute(nodes[4], "active"));
        // Without manual clipping the fixed clip distances are written.
        Assert.Equal("0.1", attribute(nodes[4], "nearclip"));
        Assert.Equal("point", attribute(nodes[5], "class"));

        // One surface file per material: two triangles of POSITION, NORMAL, UV0 (x, z, y).
        XElement[] surfaces = f3d.Element("surfaces").Elements("surface").ToArray();
        Assert.Equal(2, surfaces.Length);
        for (int s = 0; s < surfaces.Length; s++)
        {
            byte[] data = File.ReadAllBytes(Path.Combine(archive, attribute(surfaces[s], "source") + ".surface"));
            // Six vertices of 32 bytes each: 12 bytes of position, 12 of normal and 8 of UV.
            Assert.Equal(6 * 32, data.Length);
            for (int v = 0; v < 6; v++)
            {
                // Surface s lies between x = s and x = s + 1, and the second float, which is z in
                // the x, z, y order, is zero for every vertex.
                Assert.InRange(BitConverter.ToSingle(data, v * 32), s, s + 1);
                Assert.Equal(0f, BitConverter.ToSingle(data, v * 32 + 4));
            }
        }

        XElement[] maps = f3d.Element("maps").Elements("map").ToArray();
        // A material chunk's map attribute is an index into the maps list, and that map's source
        // is the file name inside the archive.
        Func<XElement, string> mapSource = chunk => attribute(maps[int.Parse(attribute(chunk, "map"))], "source");
        XElement[] materials = f3d.Element("materials").Elements("material").ToArray();
        Assert.Equal("wood.png", attribute(materials[0], "name"));
        // 75 follows from the imported transparency factor 0.25: (1 − 0.25) × 100.
        Assert.Equal("75", attribute(materials[0], "opacity"));
        Assert.Equal("wood.png", mapSource(materials[0].Element("diffuse")));
        Assert.Equal("stone.png", mapSource(materials[1].Element("diffuse")));
        Assert.Equal("bumps.png", mapSource(materials[1].Element("bump")));
        foreach (XElement map in maps)
        {
            byte[] png = File.ReadAllBytes(Path.Combine(archive, attribute(map, "source")));
            // Every map must begin with the PNG signature, even where the source texture was a
            // .jpg or .tga.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        }
    }

    [Fact]
    public void AFailedExportReportsItAndLeavesNoArchiveOrTempFolder()
    {
        // Texture folder that does not exist, so the export fails after the import succeeds.
        PlayerRun run = export(Path.Combine(PlayerRun.DataDirectory, "car.fbx"), Path.Combine(mOut, "no-textures"));

        Assert.Equal(1, run.exitCode);
        Assert.Contains("ERROR: Export failed", run.output);
        // Nothing at all may remain in the output folder: no archive and no temp folder.
        Assert.Empty(Directory.GetFileSystemEntries(mOut));
    }

    [Fact]
    public void AnArchiveThat7ZipCantWriteFailsTheExport()
    {
        // A folder already sits at the archive's path, so the archiver cannot write the file
        // there.
        Directory.CreateDirectory(Path.Combine(mOut, "car.farw"));

        PlayerRun run = export(Path.Combine(PlayerRun.DataDirectory, "car.fbx"), Path.Combine(PlayerRun.DataDirectory, "textures"));

        Assert.Equal(1, run.exitCode);
        Assert.Contains("ERROR: Export failed: 7-Zip failed", run.output);
        Assert.False(Directory.Exists(Path.Combine(mOut, "tempDir")));
    }

    [Fact]
    public void AnFBXThatCantBeImportedReportsTheImportersError()
    {
        string broken = Path.Combine(mOut, "broken.fbx");
        File.WriteAllText(broken, "not an fbx file");

        PlayerRun run = export(broken, Path.Combine(PlayerRun.DataDirectory, "textures"));

        Assert.Equal(1, run.exitCode);
        Assert.Matches("ERROR: Import failed: .+", run.output);
        Assert.False(File.Exists(Path.Combine(mOut, "car.farw")));
    }

    [Fact]
    public void VerboseExportPrintsTheLibraryAndNativeNodeTrees()
    {
        PlayerRun run = export(Path.Combine(PlayerRun.DataDirectory, "car.fbx"), Path.Combine(PlayerRun.DataDirectory, "textures"), "-verbose");

        Assert.Equal(0, run.exitCode);
        string tree = "RootNode\n\tCar\n\t\tBody\n\t\tWheel\n\tCam\n\tLamp\n";
        // Splitting on the tree gives one more piece than the number of times it occurs, so the
        // tree must be printed exactly twice, once for each tree.
        Assert.Equal(2, run.output.Split(tree).Length - 1);
    }

    /// <summary>
    /// Set by the exporter's finish callback and read by exportHere right after exportMesh returns.
    /// </summary>
    private bool mExported;

    /// <summary>
    /// Exports car.fbx in this process, joined as FBXConverter joins it, after prepare has set on
    /// the nodes, by name, what the FBX library does not report. Null when the export fails.
    /// </summary>
    private XElement exportHere(Action<Dictionary<string, F3DFBXNode>> prepare)
    {
        // Creates a Main Camera tagged MainCamera when the scene has none, so Camera.main finds
        // one in this process too.
        if (!Camera.main)
        {
            GameObject mainCamera = new GameObject("Main Camera");
            mainCamera.tag = "MainCamera";
            mainCamera.AddComponent<Camera>();
        }
        FBXFileImporter importer = FBXFileImporter.create();
        Assert.True(importer.importFile(Path.Combine(PlayerRun.DataDirectory, "car.fbx")));
        Dictionary<GameObject, FBXFileNode> objects = new Dictionary<GameObject, FBXFileNode>();
        // Builds a GameObject tree that mirrors the FBX nodes and records which FBX node each
        // object came from.
        GameObject root = createObject(importer.getScene().rootNode, null, objects);
        F3DSettings settings = new F3DSettings();
        settings.texturesDirectory = Path.Combine(PlayerRun.DataDirectory, "textures");
        settings.outputDirectory = mOut;
        settings.outputFileName = "car.farw";
        settings.fullPath = Path.Combine(mOut, "car.farw");
        F3DExporter exporter = new F3DExporter(settings);
        exporter.onExportFinished = (success, message) => mExported = success;
        // createObject never adds F3DFBXNode, so the loop below relies on this call having
        // attached one to each object; moving the loop earlier would make GetComponent return
        // null.
        exporter.analizeRootObjectsList(new List<GameObject> { root }, true);
        Dictionary<string, F3DFBXNode> nodes = new Dictionary<string, F3DFBXNode>();
        foreach (KeyValuePair<GameObject, FBXFileNode> pair in objects)
        {
            pair.Key.GetComponent<F3DFBXNode>().FBXNode = pair.Value;
            // Keyed by node name; Dictionary.Add throws if two FBX nodes share a name.
            nodes.Add(pair.Value.nodeName, pair.Key.GetComponent<F3DFBXNode>());
        }
        // Runs after every F3DFBXNode is linked to its FBX node and before the export, so the
        // changes prepare makes are the ones exported.
        prepare(nodes);
        exporter.exportMesh();
        importer.destroyAll();
        if (!mExported)
        {
            return null;
        }
        using (ZipArchive archive = ZipFile.OpenRead(settings.fullPath))
        {
            // Reads main.xml straight from the zip archive without unpacking it to disk.
            return XDocument.Load(archive.GetEntry("main.xml").Open()).Root;
        }
    }

    private static GameObject createObject(FBXFileNode node, Transform parent, Dictionary<GameObject, FBXFileNode> objects)
    {
        GameObject nodeObject = new GameObject(node.nodeName);
        nodeObject.transform.parent = parent;
        // Camera nodes get a Camera component; every other node becomes a plain GameObject.
        if (node.currentType == FBXNodeType.Camera)
        {
            nodeObject.AddComponent<Camera>();
        }
        objects.Add(nodeObject, node);
        foreach (FBXFileNode child in node.nodeList)
        {
            createObject(child, nodeObject.transform, objects);
        }
        return nodeObject;
    }

    [Fact]
    public void AHiddenNodeIsLeftOutWithoutInvisibleExport()
    {
        // Hidden only in the viewport, with no option to export invisible nodes set.
        XElement f3d = exportHere(nodes => nodes["Wheel"].isHiddenInVpt = true);

        Assert.DoesNotContain("Wheel", f3d.Descendants("node").Select(n => attribute(n, "name")));
    }

    [Fact]
    public void AVisibleNodesSkinIsWrittenAndAFailureGivesTheObjectsTheirNamesBack()
    {
        F3DFBXNode root = null;

        // Skins are written for the root objects; RootNode holds no mesh, so its skin fails.
        Assert.Null(exportHere(nodes =>
        {
            root = nodes["RootNode"];
            root.modifiers.Add(new F3DModifier { type = F3DModifierType.Skin });
        }));
        // After the failure, both the object's name and its node name are back to the FBX name.
        Assert.Equal("RootNode", root.name);
        Assert.Equal("RootNode", root.nodeName);
    }
}
