/*
 * Reads the settings CommandLineReader parsed and handles registration or unregistration first,
 * then either stops or imports and exports. Export mirrors the FBX node tree as GameObjects and
 * records each object's FBX node in mNodes. F3DExporter analyses the root object, and those
 * records then link its F3DFBXNode components to their nodes before exportMesh runs.
 * onExportFinished is the exporter's callback and turns its success flag into the exit code.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The start of the program: takes the settings CommandLineReader read, hands a registration to
/// the licence server, or imports the FBX file, builds one GameObject per FBX node and exports
/// them through F3DExporter. Every path ends in Application.Quit: 0 on success, 1 on failure.
/// </summary>
public class FBXConverter : MonoBehaviour
{
    private CommandLineSettings mSettings;
    private Dictionary<GameObject, FBXFileNode> mNodes = new Dictionary<GameObject, FBXFileNode>();

    void Start()
    {
        mSettings = CommandLineReader.instance.settings;

        // Registration and unregistration are checked before isValid, so a refusal quits with 1
        // even when the export arguments are valid. An accepted request falls through to the
        // checks below.
        if (mSettings.isRegister && !LicenseServer.register(mSettings.registerKey))
        {
            DialogBoxes.CallErrorBox("Registration failed", "The license server refused the key " + mSettings.registerKey);
            Application.Quit(1);
            return;
        }

        if (mSettings.isUnregister && !LicenseServer.unregister())
        {
            DialogBoxes.CallErrorBox("Unregistration failed", "The license server refused to remove the license");
            Application.Quit(1);
            return;
        }

        if (!mSettings.isValid())
        {
            // The help is already printed; a registration alone is a complete run.
            bool nothingAsked = !mSettings.isRegister && !mSettings.isUnregister;
            if (nothingAsked)
            {
                DialogBoxes.CallWarningBox("Wrong input parameters", "Nothing to export: see the help above for the mandatory parameters");
            }
            // A run with no register or unregister flag and invalid arguments exits 1. A run whose
            // only request was an accepted registration exits 0.
            Application.Quit(nothingAsked ? 1 : 0);
            return;
        }

        export();
    }

    private void export()
    {
        FBXFileImporter importer = FBXFileImporter.create();
        if (importer == null)
        {
            DialogBoxes.CallErrorBox("Import failed", "Can't create the FBX importer");
            Application.Quit(1);
            return;
        }

        if (!importer.importFile(mSettings.filePath + Constants.folderSeparator + mSettings.filename))
        {
            DialogBoxes.CallErrorBox("Import failed", importer.getLastError());
            // The importer is released on this failure path and again after exportMesh returns.
            importer.destroyAll();
            Application.Quit(1);
            return;
        }

        FBXFileNode rootNode = importer.getScene().rootNode;
        if (mSettings.isVerbose)
        {
            rootNode.printLibraryIerarchy(0);
            rootNode.printPlatformIerarchy();
        }
        // Passing a null parent makes the FBX root node a root object of the scene.
        GameObject rootObject = createObject(rootNode, null);

        // 7za runs inside the temp folder, so the output paths are made absolute.
        F3DSettings f3dSettings = new F3DSettings();
        f3dSettings.texturesDirectory = mSettings.texturePath;
        f3dSettings.outputDirectory = Path.GetFullPath(mSettings.outDirectory);
        f3dSettings.outputFileName = mSettings.outFileName;
        f3dSettings.fullPath = f3dSettings.outputDirectory + Constants.folderSeparator + mSettings.outFileName;

        F3DExporter exporter = new F3DExporter(f3dSettings);
        exporter.onExportFinished = onExportFinished;
        // analizeRootObjectsList adds the F3DFBXNode components, which are then linked to their
        // FBX nodes.
        exporter.analizeRootObjectsList(new List<GameObject> { rootObject }, true);
        foreach (KeyValuePair<GameObject, FBXFileNode> pair in mNodes)
        {
            pair.Key.GetComponent<F3DFBXNode>().FBXNode = pair.Value;
        }
        exporter.exportMesh();
        importer.destroyAll();
    }

    private GameObject createObject(FBXFileNode node, Transform parent)
    {
        GameObject nodeObject = new GameObject(node.nodeName);
        // The parent is set before the local position, rotation and scale, so those values are
        // read relative to the parent node's object.
        nodeObject.transform.parent = parent;
        nodeObject.transform.localPosition = node.position;
        nodeObject.transform.localRotation = node.rotQuat;
        nodeObject.transform.localScale = node.scale;
        if (node.currentType == FBXNodeType.Camera)
        {
            nodeObject.AddComponent<Camera>();
        }
        // Each call creates a new GameObject, so the key is always new and Dictionary.Add cannot
        // throw on a duplicate.
        mNodes.Add(nodeObject, node);

        foreach (FBXFileNode child in node.nodeList)
        {
            // Children are built depth-first, in nodeList order, each under this node's transform.
            createObject(child, nodeObject.transform);
        }
        return nodeObject;
    }

    private void onExportFinished(bool success, string message)
    {
        if (success)
        {
            // The message shows outDirectory as given on the command line, not the absolute path
            // built for the exporter.
            DialogBoxes.CallInfoBox("Export finished", "Saved " + mSettings.outDirectory + Constants.folderSeparator + mSettings.outFileName);
            Application.Quit(0);
        }
        else
        {
            DialogBoxes.CallErrorBox("Export failed", message);
            Application.Quit(1);
        }
    }
}
