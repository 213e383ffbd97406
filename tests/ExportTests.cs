using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class ExportTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own random folder. Dispose
    /// deletes it with all its contents.
    /// </summary>
    private readonly string mOut = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "farw-" + Path.GetRandomFileName())).FullName;

    public void Dispose()
    {
        Directory.Delete(mOut, true);
    }

    private PlayerRun export(string fbxFile, string textureDir, params string[] options)
    {
        return new PlayerRun(new[] { "-fbxFileName", fbxFile, "-textureDir", textureDir, "-outDirectory", mOut, "-outFileName", "car.farw" }.Concat(options).ToArray());
    }

    private static string attribute(XElement element, string name)
    {
        return (string)element.Attribute(name);
    }

    [Fact]
    public void ExportWritesTheArchiveOfTheImportedScene()
    {
        PlayerRun run = export(Path.Combine(PlayerRun.DataDirectory, "car.fbx"), Path.Combine(PlayerRun.DataDirectory, "textures"));

        Assert.True(run.exitCode == 0, run.output);
        Assert.Contains("INFORMATION: Export finished", run.output);
        // The temporary folder is removed once the archive is written.
        Assert.False(Directory.Exists(Path.Combine(mOut, "tempDir")));
        string archive = Path.Combine(mOut, "unpacked");
        ZipFile.ExtractToDirectory(Path.Combine(mOut, "car.farw"), archive);
        Assert.StartsWith("<?xml", File.ReadAllText(Path.Combine(archive, "main.xml")));
        XElement f3d = XDocument.Load(Path.Combine(archive, "main.xml")).Root;

        XElement[] nodes = f3d.Descendants("node").ToArray();
        // The library's tree comes depth first, then Main Camera is added last.
        Assert.Equal(new[] { "RootNode", "Car", "Body", "Wheel", "Cam", "Lamp", "Main Camera" }, nodes.Select(n => attribute(n, "name")));
        Assert.Equal(new[] { "helper", "helper", "mesh", "helper", "camera", "light", "camera" }, nodes.Select(n => attribute(n, "type")));
        // Car sits at (1, 2, 3) and is written with y and z swapped: the axis rows 1,0,0 / 0,0,1 /
        // 0,1,0, then the position 1,3,2.
        Assert.Equal("1,0,0,0,0,1,0,1,0,1,3,2", attribute(nodes[1], "transform"));
        Assert.Equal("0,1", attribute(nodes[2], "surfaces"));
        Assert.Equal("0,1", attribute(nodes[2], "materials"));
        Assert.Equal("true", attribute(nodes[4], "active"));

        // One surface file per material: two triangles of POSITION, NORMAL, UV0 (x, z, y).
        XElement[] surfaces = f3d.Element("surfaces").Elements("surface").ToArray();
        Assert.Equal(2, surfaces.Length);
        for (int s = 0; s < surfaces.Length; s++)
        {
            byte[] data = File.ReadAllBytes(Path.Combine(archive, attribute(surfaces[s], "source") + ".surface"));
            // Six vertices of 3 + 3 + 2 = 8 four-byte floats, so 32 bytes each and 192 in all.
            Assert.Equal(6 * 32, data.Length);
            for (int v = 0; v < 6; v++)
            {
                // The quad of material s spans x from s to s + 1 and lies flat, so its second
                // coordinate is 0.
                Assert.InRange(BitConverter.ToSingle(data, v * 32), s, s + 1);
                Assert.Equal(0f, BitConverter.ToSingle(data, v * 32 + 4));
            }
        }

        XElement[] maps = f3d.Element("maps").Elements("map").ToArray();
        // A chunk's map attribute is an index into the maps list.
        Func<XElement, string> mapSource = chunk => attribute(maps[int.Parse(attribute(chunk, "map"))], "source");
        XElement[] materials = f3d.Element("materials").Elements("material").ToArray();
        // The FBX names wood.jpg and stone.tga. The exported maps are PNG files, which the loop
        // below checks by their signature.
        Assert.Equal("wood.png", attribute(materials[0], "name"));
        // A transparency of 0.25 becomes an opacity of 0.75, written as 75.
        Assert.Equal("75", attribute(materials[0], "opacity"));
        Assert.Equal("wood.png", mapSource(materials[0].Element("diffuse")));
        Assert.Equal("stone.png", mapSource(materials[1].Element("diffuse")));
        Assert.Equal("bumps.png", mapSource(materials[1].Element("bump")));
        foreach (XElement map in maps)
        {
            byte[] png = File.ReadAllBytes(Path.Combine(archive, attribute(map, "source")));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        }
    }

    [Fact]
    public void AFailedExportReportsItAndLeavesNoArchiveOrTempFolder()
    {
        // The texture folder does not exist. The output folder must stay fully empty, with no
        // archive and no temporary folder.
        PlayerRun run = export(Path.Combine(PlayerRun.DataDirectory, "car.fbx"), Path.Combine(mOut, "no-textures"));

        Assert.Equal(1, run.exitCode);
        Assert.Contains("ERROR: Export failed", run.output);
        Assert.Empty(Directory.GetFileSystemEntries(mOut));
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
        // Split gives one more piece than there are matches, so the tree must appear exactly
        // twice.
        Assert.Equal(2, run.output.Split(tree).Length - 1);
    }
}
