/*
 * Exports a Unity object hierarchy as an XML scene description plus binary data files and
 * textures, then packs them into a zip archive with an external process. analizeRootObjectsList
 * must run first: it attaches an F3DFBXNode to every root and descendant and keeps the root list
 * that initialize later copies into mObjects. exportMesh then runs initialize, createFileAsNeeded,
 * prepareViewport, writeContent, copyTextures, writeXMLHeader and archivateFile in that order, and
 * each stage is guarded so that the first exception skips the rest, deletes the temporary folder
 * and is reported through onExportFinished. writeContent walks mObjects recursively through
 * writeObject and the per-type writers, which share dictionaries keyed by source object. These
 * dictionaries deduplicate chunks and give each chunk an id equal to its position, and only after
 * the walk are they gathered into sections of the root chunk.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Paloma;

public class F3DExporter 
{
	/// <summary>
	/// Invoked once at the end of exportMesh, with true and an empty message on success, or false
	/// and the message of the exception from the stage that failed. It is called without a null
	/// check, so it must be assigned before exportMesh runs.
	/// </summary>
	public Action<bool,string> onExportFinished;
	
    /// <summary>
    /// Supplies the output and texture directories, the archive path, the output file name, the
    /// animation frame range, and the flags that switch node types, invisible nodes, animations and
    /// viewport cameras.
    /// </summary>
    private F3DSettings mSettings;
    private F3DViewport mViewport;
    /// <summary>
    /// Set by initialize to the F3DFBXNode of a root that has a Camera, or to a component added to
    /// the main camera; prepareViewport and writeContent dereference it. Being a field, it keeps
    /// its value between exports unless initialize replaces it.
    /// </summary>
    private F3DFBXNode mCameraNode;
    /// <summary>
    /// Running surface index handed to each mesh's publish call and read back from
    /// getLastSurfaceIndex, so the surfaces of later meshes continue the numbering. Neither cleanup
    /// nor writeContent resets it.
    /// </summary>
    private ulong mLastWrittenSurfaceIndex;
    /// <summary>
    /// Set by createFileAsNeeded to "tempDir" under the output directory; main.xml, every data file
    /// and every copied texture is written here before archiving.
    /// </summary>
    private string mTempDirPath;
    /// <summary>
    /// Surfaces that received a chunk, mapped to that chunk; a surface's id is found by
    /// surfaceIndexInDictionary, which matches on surfID.
    /// </summary>
    private Dictionary<F3DSurface, F3DXChunk> mSurfaces = new Dictionary<F3DSurface, F3DXChunk>();
    /// <summary>
    /// Maps mesh data to the surfaces built for it, so a later node using the same mesh data lists
    /// the existing surfaces instead of publishing them again.
    /// </summary>
    private Dictionary<F3DMeshData, List<F3DSurface>> mInstances = new Dictionary<F3DMeshData, List<F3DSurface>>();
    /// <summary>
    /// One animation chunk per GameObject; writeAnimation and writeParamAnimation both add to it,
    /// so their chunk ids share one numbering.
    /// </summary>
    private Dictionary<GameObject, F3DXChunk> mAnimations = new Dictionary<GameObject, F3DXChunk>();
    /// <summary>
    /// Materials, maps and modifiers below all follow the same scheme: a chunk is created the first
    /// time a key is seen, and the id written into it is the key's position in the dictionary's key
    /// enumeration.
    /// </summary>
    private Dictionary<F3DMaterialData, F3DXChunk> mMaterials = new Dictionary<F3DMaterialData, F3DXChunk>();
    private Dictionary<F3DTextureMapData, F3DXChunk> mMaps = new Dictionary<F3DTextureMapData, F3DXChunk>();
    private Dictionary<F3DModifier, F3DXChunk> mModifiers = new Dictionary<F3DModifier, F3DXChunk>();
    private List<F3DXChunk> mNodes = new List<F3DXChunk>();
    /// <summary>
    /// Every node chunk that writeObject builds, in the order its recursion finishes them, so
    /// children come before their parent.
    /// </summary>
    private List<F3DXChunk> mChunks = new List<F3DXChunk>();
    /// <summary>
    /// Spline chunks; a spline's id is its position in this list.
    /// </summary>
    private List<F3DXChunk> mSplines = new List<F3DXChunk>();
    /// <summary>
    /// Objects whose subtrees are written: the roots plus, when no root has a camera, the main
    /// camera. writeSkin renames these entries temporarily, and bone and target indices are
    /// positions in this list.
    /// </summary>
    private List<GameObject> mObjects = new List<GameObject>();
	/// <summary>
	/// Each F3DFBXNode added by analizeRootObjectsList, for roots and descendants alike;
	/// copyTextures scans their materials. cleanup does not clear it, so repeated calls to
	/// analizeRootObjectsList keep appending.
	/// </summary>
	private List<F3DFBXNode> mObjectsForTexList = new List<F3DFBXNode>();
	/// <summary>
	/// Holds the caller's list itself, not a copy, so cleanup's Clear also empties the list the
	/// caller passed in.
	/// </summary>
	private List<GameObject> mRootList = new List<GameObject>();
	/// <summary>
	/// Holds either what the viewport reports as its camera, an F3DCameraData set by writeViewport,
	/// or the F3DFBXNode that writeCamera marks active. Null means no camera has been marked yet.
	/// </summary>
	private object mActiveCamera;
    /// <summary>
    /// -1 stands for no active camera index; nothing in this class sets any other value.
    /// </summary>
    private int mActiveCameraIndex = -1;
    /// <summary>
    /// mSurfaceID is passed by ref to each F3DSurface constructor and is also advanced by
    /// writeMesh; mNodeID numbers node chunks. writeContent resets both to 0.
    /// </summary>
    private int mSurfaceID;
    private int mNodeID;

    /// <summary>
    /// Number of bone slots written per vertex in skin data; it also forms the bonesPerVertex
    /// attribute and the "float4,float4" formats string.
    /// </summary>
    private const int TOTAL_BONES  = 4;

    public F3DExporter (F3DSettings settings)
    {
        mSettings = settings;
    }
	/// <summary>
	/// Attaches an F3DFBXNode to each root and, through addChildren, to every descendant, and
	/// records each one in mObjectsForTexList. AddComponent adds a new component on every call, so
	/// calling this twice on the same objects leaves two components per object.
	/// </summary>
	public void analizeRootObjectsList(List<GameObject> rootList, bool isNewData)
	{
		mRootList = rootList;
		foreach(GameObject r in rootList)
		{
			F3DFBXNode objScript = r.AddComponent<F3DFBXNode >();
			mObjectsForTexList.Add(objScript);
			addChildren(r,r,isNewData);
		}
	}
	/// <summary>
	/// Works depth-first: each child gets its component before its own children are visited, and an
	/// object with no children returns at once.
	/// </summary>
	public void addChildren(GameObject obj,GameObject parent, bool isNewData)
	{
		for(int i = 0; i < obj.transform.childCount;i++)
		{
			GameObject go = obj.transform.GetChild(i).gameObject;
			F3DFBXNode objScript = go.AddComponent<F3DFBXNode >();
			mObjectsForTexList.Add(objScript);
			addChildren(go,go, isNewData);
		}
	}
	/// <summary>
	/// Clears the per-export collections so the next export starts empty. mObjectsForTexList, the
	/// id counters, mCameraNode and mLastWrittenSurfaceIndex are left as they are.
	/// </summary>
	public void cleanup ()
	{
        mSurfaces.Clear ();
        mInstances.Clear ();
        mAnimations.Clear ();
        mMaterials.Clear ();
        mMaps.Clear ();
        mModifiers.Clear ();
        mNodes.Clear ();
        mChunks.Clear ();
        mSplines.Clear ();
        mObjects.Clear ();
		mRootList.Clear();
	}

	public void exportMesh()
	{
		// The stages run strictly in order, and later stages depend on state from earlier ones,
		// such as mObjects, mTempDirPath and a written main.xml. Once isSuccess is false every
		// remaining stage is skipped, so errorMsg always holds the message of the first failure.
		bool isSuccess = true;
		string errorMsg = string.Empty;
        try 
        {
            initialize ();
        }
        catch (Exception e) 
        {
            UnityEngine.Debug.LogException(e);
            isSuccess = false;
            errorMsg = e.Message;
        }

        if(isSuccess)
        {
            try 
            {
                // Needs mSettings.outputDirectory; it sets mTempDirPath, which every later stage
                // uses.
                createFileAsNeeded ();
            } 
            catch (Exception e) 
            {
                UnityEngine.Debug.LogException(e);
                isSuccess = false;
                errorMsg = e.Message;
            }
        }
        
        if (isSuccess)
        {
            try 
            {		
                // Builds a viewport here; writeContent calls prepareViewport again and replaces
                // this one with a fresh viewport.
                prepareViewport ();
            } catch (Exception e) 
            {
                UnityEngine.Debug.LogException(e);
                isSuccess = false;
                errorMsg = e.Message;
            }
        }		

        if (isSuccess)
        {	
            try 
            {		
                // Writes main.xml and every binary data file into the temporary folder.
                writeContent ();
            } catch (Exception e) 
            {
                UnityEngine.Debug.LogException(e);
                isSuccess = false;
                errorMsg = e.Message;
            }
        }

        if (isSuccess)
        {	
            try 
            {	
                // Runs after the content is written; its PNG conversion produces the ".png" names
                // that writeMaterial and writeMap have already put into main.xml.
                copyTextures ();
            } catch (Exception e) 
            {
                UnityEngine.Debug.LogException(e);
                isSuccess = false;
                errorMsg = e.Message;
            }
        }

        if (isSuccess)
        {	
            try 
            {	
                // Must follow writeContent, because it prepends the XML declaration to the
                // main.xml that writeContent wrote.
                writeXMLHeader ();
            } catch (Exception e) 
            {
                UnityEngine.Debug.LogException(e);
                isSuccess = false;
                errorMsg = e.Message;
            }
        }

        if (isSuccess)
        {	
            try 
            {	
                // On success this stage also deletes the temporary folder, so the failure branch
                // below is the only other place where the folder is removed.
                archivateFile ();
            } catch (Exception e) 
            {
                UnityEngine.Debug.LogException(e);
                isSuccess = false;
                errorMsg = e.Message;
            }
        }

        if (!isSuccess)
        {
            // If initialize failed, mTempDirPath is still null on a first export, or still holds
            // the previous export's path; cleanupFolder logs and swallows whatever exception
            // follows from that.
            cleanupFolder();
        }
        onExportFinished(isSuccess, errorMsg);
    }

    /// <summary>
    /// Copies the roots into mObjects and picks the camera node; when several roots have a Camera,
    /// the last one in the list wins.
    /// </summary>
    private void initialize ()
    {
        foreach (GameObject node in mRootList) 
        {
            mObjects.Add (node);
            if (node.GetComponent<Camera>()) 
            {
                mCameraNode = node.GetComponent< F3DFBXNode >();
            }
        }
        
        // With no camera among the roots, the main camera gets a new F3DFBXNode and is appended to
        // mObjects so that it is exported too. Camera.main is null when no camera is tagged as
        // main, and the resulting exception fails this first stage.
        if (mCameraNode == null) 
        {
            mCameraNode = Camera.main.gameObject.AddComponent<F3DFBXNode >();
            mObjects.Add(Camera.main.gameObject);
        }
    }
    
    private void createFileAsNeeded ()
    {
        // Creates the hidden temporary folder or empties an existing one, then makes sure an empty
        // main.xml exists.
        mTempDirPath = mSettings.outputDirectory + Constants.folderSeparator + "tempDir";
        
        if (!Directory.Exists(mTempDirPath)) 
        {
            DirectoryInfo info = Directory.CreateDirectory(mTempDirPath);
            info.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
        } 
        else 
        {
            // Only the top-level files are deleted; any subfolders stay in place.
            string[] files = Directory.GetFiles(mTempDirPath);
            foreach (string file in files) {
                File.Delete(file);
            }
        }
        
        // After the clearing above, main.xml never exists at this point, so an empty file is
        // created on every run.
        if (!File.Exists(mTempDirPath + Constants.folderSeparator + "main.xml"))
        {
            StreamWriter w = new StreamWriter(mTempDirPath + Constants.folderSeparator + "main.xml", false);
            w.Flush();
            w.Close();
        }
    }
    
    
    private void copyTextures ()
    {
        // Without a search option, GetFiles lists only the top level of the textures directory.
        string[] files = 
        Directory.GetFiles(mSettings.texturesDirectory);
        
        List<string> filesFullPathList = new List<string>();
        
        
        foreach(string file in files)
        {
            filesFullPathList.Add(file);
        }

	    Dictionary<string, string> texturesToCopy = new Dictionary<string, string>();
    
	    foreach (F3DFBXNode node in mObjectsForTexList)
        {
			
            // Nodes without an FBXNode or a mesh contribute nothing.
            if (null != node && null != node.FBXNode && node.FBXNode.mesh != null) 
            {
                foreach (FBXFileMaterial mat in node.FBXNode.mesh.materials) 
                {
                    foreach(string fileName in mat.fileNamesList)
                    {
                        foreach(string file in filesFullPathList)
                        {
                            // Matching is a substring test against the full path, so the material
                            // name "wood.tga" matches both ".../wood.tga" and ".../darkwood.tga".
                            // The key check keeps each found file only once, paired with the first
                            // material name that matched it.
                            if(file.Contains(fileName) && !texturesToCopy.ContainsKey(file))
                            {
                                 texturesToCopy.Add(file, fileName);
                            }
                        }
                    }
                }
            }
        }
		UnityEngine.Debug.Log("COPY TEXTURES!! "+texturesToCopy.Keys.Count+" items to copy");
		foreach(string oldTextureFullPath in texturesToCopy.Keys)
		{
			// The destination uses the material's file name rather than the found file's name, so
			// every match of one material name targets the same destination file.
			string newTextureFullPath = Path.Combine(mTempDirPath, texturesToCopy[oldTextureFullPath]);
			if(!File.Exists(newTextureFullPath))
			{
				SaveTextureToFile(oldTextureFullPath, newTextureFullPath);
			}
		}
    }

    private void SaveTextureToFile(string oldTextureFile, string newTextureFile) 
    {
		string filePath = newTextureFile;
        // The 2x2 size is a placeholder: LoadImage replaces the texture's size and contents, and
        // the Targa branch replaces the object altogether.
        Texture2D tx = new Texture2D(2,2);


		// The loader is chosen from the destination's extension, which comes from the material's
		// file name. The test is case-sensitive, so ".TGA" goes to LoadImage rather than the Targa
		// loader.
		string oldFileType = Path.GetExtension(newTextureFile);
		if( oldFileType == ".tga")
		{
			tx = Paloma.TargaImage.LoadTargaImage(oldTextureFile);
		}
		else
		{	
            byte[] textureByteArray = File.ReadAllBytes(oldTextureFile);
            tx.LoadImage(textureByteArray);
		}
      // Encode texture into PNG
      
	  if( oldFileType != ".png")
	  {
	  		// For example, "tempDir/wood.tga" becomes "tempDir/wood.png"; a name that already ends
	  		// in ".png" is kept as it is.
	  		filePath = Path.GetDirectoryName(newTextureFile) + Constants.folderSeparator  + Path.GetFileNameWithoutExtension(newTextureFile) + ".png";
	  }
       byte[] bytes = tx.EncodeToPNG();

      // Create file and write it out to disk  
      
      FileStream  fileStream     = File.Create(filePath);
      // Closing the BinaryWriter also closes the FileStream from File.Create, which overwrites any
      // earlier file with the same name.
      BinaryWriter binaryWriter = new BinaryWriter( fileStream );
      binaryWriter.Write( bytes );
      binaryWriter.Flush();
      binaryWriter.Close();
    }
    
    private void writeXMLHeader ()
    {
        // Prepends the XML declaration to the existing main.xml by reading the whole file and
        // rewriting it.
        StringBuilder sBuilder = new StringBuilder ();
        sBuilder.Append ("<?xml version=\"1.0\" encoding=\"UTF-8\" ?> \n");
        
        string dataFilePath = mTempDirPath + Constants.folderSeparator  + "main.xml";
        
        // File.OpenText throws when main.xml is missing, so the file must exist;
        // createFileAsNeeded and writeContent both create it.
        StreamReader sr = File.OpenText (dataFilePath);
        if (File.Exists(dataFilePath) && sr != null) 
        {
            string[] oldLines = File.ReadAllLines(dataFilePath);
            sr.Close ();
            
            for (int i = 0; i < oldLines.Length; i ++) 
            {
                sBuilder.AppendLine (oldLines [i]);
            }
        }
        
        
        // The old lines are already in sBuilder, so the truncation done by File.Create loses
        // nothing.
        using (StreamWriter outfile =  new StreamWriter (File.Create(mTempDirPath + Constants.folderSeparator + "main.xml"))) 
        {
            outfile.Write (sBuilder.ToString ());
        }
    }
    
    private void archivateFile ()
    {
        // Packs everything in the temporary folder into the archive at mSettings.fullPath, using
        // an executable from the streaming assets folder, and then deletes the folder.
        string sevenZipPath = Application.streamingAssetsPath + Constants.folderSeparator  + "7za.exe";
        // With fullPath "C:\out\scene.zip", the arguments are -tzip a -r, then the quoted archive
        // path, then the quoted temporary folder path followed by the separator and the wildcard
        // *.*, so every file in the folder is added.
        string arguments = "-tzip a -r \"" + mSettings.fullPath + "\" \"" + mTempDirPath + Constants.folderSeparator  + "*.*\"";
        
        UnityEngine.Debug.Log(arguments);
        
        ProcessStartInfo sevenZipStartInfo = new ProcessStartInfo(sevenZipPath, arguments);
        sevenZipStartInfo.UseShellExecute = true;
        sevenZipStartInfo.WorkingDirectory = mTempDirPath;
        
        Process process = Process.Start (sevenZipStartInfo);
        // Waits for 7-Zip to finish before deleting the folder; a failed archive fails the export,
        // and exportMesh then deletes the folder.
        process.WaitForExit ();
        if (process.ExitCode != 0) 
        {
            throw new Exception ("7-Zip failed with exit code " + process.ExitCode);
        }
        
        cleanupFolder ();
    }
    
    
    private void cleanupFolder ()
    {
        // Deletes the temporary folder's files and then the folder itself. Any exception, such as
        // from a null mTempDirPath or a folder that still has subfolders, is logged and swallowed,
        // so it never changes the export result.
        try 
        {
            string[] files = Directory.GetFiles(mTempDirPath);
            foreach (string file in files) 
            {
                File.Delete(file);
            }
            
            Directory.Delete(mTempDirPath);
        } 
        catch (Exception e)
        {	
            UnityEngine.Debug.LogException(e);
            Console.WriteLine ("Exception on cleanup folder. Reason :" + e.Message);
        }
    }
    
    
    private void writeContent ()
    {		
        // Reset so that node and surface numbering start at 0 on every export.
        mNodeID = 0;
        mSurfaceID = 0;
        
        // Builds the whole scene as a chunk tree in memory and writes it into main.xml in one go
        // at the end.
        F3DXChunk rootChunk = new F3DXChunk ("f3d");
        rootChunk.addAtribute ("version", "1");
        
        // The writer truncates main.xml at once; it is closed on an exception too, and exportMesh
        // then deletes the folder.
        using StreamWriter writer = new StreamWriter(mTempDirPath + Constants.folderSeparator + "main.xml", false);
        // Rebuilds mViewport from the cameras in mObjects before any camera is written.
        prepareViewport ();
        
        if (mViewport.isPerspView ()) 
        {			
            mActiveCamera = mViewport.getCamera ();
            if (mActiveCamera == null) 
            {
                mActiveCameraIndex = -1;
            }
        }
        
        // writeObject recurses into children itself, so only the entries of mObjects are iterated
        // here. A null result, from a pivot or a skipped hidden node, drops that whole subtree.
        F3DXChunk nodesChunk = new F3DXChunk ("nodes");		
		
        foreach (GameObject nodeObject in mObjects) 
        {
            F3DXChunk nodeObjectChunk = writeObject(nodeObject);
            if(nodeObjectChunk != null)
            {
                nodesChunk.addNode (nodeObjectChunk);
            }
        }
        
        rootChunk.addNode (nodesChunk);
        
        // mActiveCameraIndex only ever holds -1, so the camera node goes to writeViewport whenever
        // viewport cameras are enabled. The loop then visits each view index and afterwards
        // restores the original active index.
        if (mSettings.isViewportCamera) 
        {
            if (mActiveCameraIndex == -1) 
            {
                writeViewport (mCameraNode.gameObject);
            }
            
            if (mActiveCamera == null) 
            {
                int index = mViewport.activeViewport;
                
                for (int v = 0; v < mViewport.numViews; v ++) 
                {
                    mViewport.activeViewport = v;
                    if (mViewport.isPerspView () && mActiveCamera == null) 
                    {
                        writeViewport (mCameraNode.gameObject);				
                    }
                }
                
                mViewport.activeViewport = index;
            }
        }
		// Skins are looked up only on the entries of mObjects, not on their descendants, and only
		// after the node walk, once the indices in mObjects are final.
		if(!mSettings.isOnlyAnimations){	
		    foreach (GameObject nodeObject in mObjects) 
		    {
		        F3DFBXNode node = nodeObject.GetComponent< F3DFBXNode >();
		        foreach (F3DModifier modifier in node.modifiers) 
		        {
		            // Skins are written for visible nodes, and for hidden ones when invisible export is on.
		            if (modifier.type == F3DModifierType.Skin && (mSettings.isExportInvisible || !node.isHiddenInVpt)) 
		            {
		                writeSkin (node, modifier);
		            }
		        }
		    }
		}
		
        // The sections can only be built now, because writeObject, writeMesh, writeMaterial,
        // writeMap and writeSkin fill the dictionaries during the walks above. An empty dictionary
        // produces no section.
        if (mMaterials.Keys.Count > 0) 
        {
            F3DXChunk materialChunk = new F3DXChunk ("materials");
            foreach (F3DXChunk chunk in mMaterials.Values)
            {
                materialChunk.addNode (chunk);
            }
            
            // Each section here is inserted at position 0, in the order materials, maps, splines,
            // surfaces, modifiers; only animations are appended with addNode.
            rootChunk.addNodeAt (materialChunk, 0);
        }
        
        if (mMaps.Values.Count > 0) 
        {
            F3DXChunk mapChunk = new F3DXChunk ("maps");
            foreach (F3DXChunk chunk in mMaps.Values)
            {
                mapChunk.addNode (chunk);
            }
            
            rootChunk.addNodeAt (mapChunk, 0);
        }
        
        if (mSplines.Count > 0) 
        {
            F3DXChunk splineChunk = new F3DXChunk ("splines");
            foreach (F3DXChunk chunk in mSplines)
            {
                splineChunk.addNode (chunk);
            }
            
            rootChunk.addNodeAt (splineChunk, 0);
        }
        
        if (mSurfaces.Values.Count > 0) 
        {
            F3DXChunk surfaceChunk = new F3DXChunk ("surfaces");
            foreach (F3DXChunk chunk in mSurfaces.Values)
            {
                surfaceChunk.addNode (chunk);
            }
            
            rootChunk.addNodeAt (surfaceChunk, 0);
        }
        
        if (mModifiers.Values.Count > 0) 
        {
            F3DXChunk modifierChunk = new F3DXChunk ("modifiers");
            foreach (F3DXChunk chunk in mModifiers.Values)
            {
                modifierChunk.addNode (chunk);
            }
            
            rootChunk.addNodeAt (modifierChunk, 0);
        }
        
        if (mAnimations.Values.Count > 0) 
        {
            F3DXChunk animationsChunk = new F3DXChunk ("animations");
            foreach (F3DXChunk chunk in mAnimations.Values)
            {
                animationsChunk.addNode (chunk);
            }
            
            rootChunk.addNode (animationsChunk);
        }
        
        // Serialises the whole tree in one pass; nothing reaches main.xml before this call.
        rootChunk.write (writer, 0);
        
        writer.Flush ();
        writer.Close ();
	}

	/// <summary>
	/// Writes the given camera as a viewport camera and makes it active. It returns false, writing
	/// nothing, in animation-only mode or while the viewport's active view is a perspective view.
	/// </summary>
	private bool writeViewport (GameObject camera)
    {
        if (mSettings.isOnlyAnimations) 
        {
            return false;
        }
        
        if (mViewport.isPerspView ()) 
        {
            return false;
        }
        
        F3DCameraData viewportCamera = new F3DCameraData ();
        viewportCamera.initialize (camera);
        
        // The viewport keeps its first camera; only a viewport without one receives this camera.
        if (mViewport.getCamera () == null) 
        {
            mViewport.setCamera (viewportCamera);
        }
        
        mActiveCamera = viewportCamera;
        
        // The node chunk that writeObject returns is not attached anywhere here, although
        // writeObject still numbers it and adds it to mChunks.
        writeObject(viewportCamera.camera.gameObject);
        
        return true;
    }
    
    
    /// <summary>
    /// Writes each skin modifier and its weight surfaces only once, and returns the modifier's id,
    /// which is its position in mModifiers. For a modifier already written, only the id lookup
    /// runs.
    /// </summary>
    private int writeSkin (F3DFBXNode node, F3DModifier skin)
    {
        if (!mModifiers.ContainsKey (skin)) 
        {
            skin.weightAllVertices = true;
                    
            // objects is mObjects itself, so the renames below change the live scene objects until
            // they are undone at the end of this method.
            List<GameObject> objects = mObjects;
            List<F3DFBXNode > objectNodes  = new List<F3DFBXNode >();
            
            for (int i = 0; i < objects.Count; i ++) 
            {
                // For example, the mObjects entries "Hips" and "Spine" become "0_Hips" and
                // "1_Spine", and each node's nodeName follows, so getBoneIndex compares bone names
                // against these prefixed names.
                objects [i].name =  i.ToString () + "_" + objects [i].name;                   
                    F3DFBXNode objScript = objects [i].GetComponent<F3DFBXNode >();
                        objScript.nodeName = objects [i].name;
                    objectNodes.Add(objScript);
            }                
            
            try 
            {
            // The count taken before the add equals the new modifier's position, so this id agrees
            // with modifierIndexInDictionary.
            int modifierCount = mModifiers.Values.Count;
            // The target is the node's position in mObjects, or -1 when the node is not one of its
            // entries.
            int nodeIndex = mObjects.IndexOf (node.gameObject);
            F3DXChunk modifierChunk = new F3DXChunk ("modifier");
            mModifiers.Add (skin, modifierChunk);
            modifierChunk.addAtribute ("id", modifierCount.ToString ());
            modifierChunk.addAtribute ("type", "skin");
            modifierChunk.addAtribute ("target", nodeIndex.ToString ());
            modifierChunk.addAtribute ("bonesPerVertex", TOTAL_BONES.ToString ());
            F3DMeshData mesh = node.mesh;
            int bones = skin.GetNumberBones ();
            string bonesIndexString = string.Empty;
            for (int i = 0; i < bones; i ++) 
            {
                // For example, three bones found at mObjects positions 2, 0 and 5 give "2,0,5,". A
                // bone name that matches nothing yields 0, which cannot be told apart from the
                // first object.
                bonesIndexString += (getBoneIndex(objectNodes, skin.GetBoneName(i, 0)).ToString () + ",");
            }
            
            modifierChunk.addAtribute (
            "bones", bonesIndexString
            );
            List<F3DMeshData> instances = getInstances (node);
           
			
            // getInstances returns only the node's own mesh, so this loop runs once. When the
            // first material is a Multimaterial and the mesh's maxMatCount exceeds 1, maxmatCount
            // takes that value. getMatRef throws for a mesh with no materials.
            int maxmatCount = 1;
            foreach (F3DMeshData i in instances) 
            {
                if (getMatRef (mesh.gameObject).type == F3DMaterialType.Multimaterial && mesh.maxMatCount > maxmatCount) 
                {
                    maxmatCount = i.maxMatCount;
                }
            }
            string inputsContent = "SKIN_WEIGHTS,SKIN_INDICES";
            string formatContent = "float" + TOTAL_BONES + ",float" + TOTAL_BONES;
            List<F3DSurface> surfaceList = new List<F3DSurface> ();
            for (int i = 0; i < maxmatCount; i ++) 
            {
                // mSurfaceID is passed by ref, so each constructed surface can advance the shared
                // counter.
                surfaceList.Add (new F3DSurface (i, ref mSurfaceID, mTempDirPath));
            }
            
            for (int i = 0; i < mesh.numFaces; i ++) 
            {
                F3DSurface face = mesh.getFace (i);
                // The face's material id selects the surface, so it must be below maxmatCount or
                // the list index throws.
                int index = mesh.getFaceMatID (i);
                BinaryWriter stream = surfaceList [index].vertex;
                // getVertexList returns an empty list, so indexing arrayx[j] throws whenever a
                // mesh has a face.
                List< wtable > arrayx = getVertexList(skin, face.pos.x);
                List< wtable > arrayy = getVertexList(skin, face.pos.y);
                List< wtable > arrayz = getVertexList(skin, face.pos.z);
                // For each face the vertices are written in the order z, y, x, each as TOTAL_BONES
                // weights followed by TOTAL_BONES bone ids as floats. That is 8 floats or 32 bytes
                // per vertex, and 96 bytes per face.
                for (int j = 0; j < TOTAL_BONES; j ++) 
                {
                    writeFloat (stream, arrayz[j].weight);
                }
                
                for (int j = 0; j < TOTAL_BONES; j ++) 
                {
                    writeFloat (stream, arrayz[j].id);
                }
                
                for (int j = 0; j < TOTAL_BONES; j ++) 
                {
                    writeFloat (stream, arrayy[j].weight);
                }
                
                for (int j = 0; j < TOTAL_BONES; j ++) 
                {
                    writeFloat (stream, arrayy[j].id);
                }
                
                for (int j = 0; j < TOTAL_BONES; j ++) 
                {
                    writeFloat (stream, arrayx[j].weight);
                }
                
                for (int j = 0; j < TOTAL_BONES; j ++) 
                {
                    writeFloat (stream, arrayx[j].id);
                }
            }
            
            foreach (F3DSurface surface in surfaceList) 
            {
                // Only surfaces that received data get a chunk and an id, but every surface is
                // closed either way.
                if (surface.vertex.BaseStream.Length > 0) 
                {
                    F3DXChunk surfaceChunk = new F3DXChunk ("surface");
                    mSurfaces.Add (surface, surfaceChunk);
                    string index = surfaceIndexInDictionary (mSurfaces, surface).ToString ();
                    surfaceChunk.addAtribute ("id", index);
                    surfaceChunk.addAtribute ("name", surface.filename);
                    surfaceChunk.addAtribute ("sizePerVertex", surface.sizePerVertex.ToString ());
                    surfaceChunk.addAtribute ("inputs", inputsContent);
                    surfaceChunk.addAtribute ("formats", formatContent);
                    surfaceChunk.addAtribute ("source", surface.filename);
                }
                
                surface.close ();
            }
            
            string surfacesContent = string.Empty;
            foreach (F3DSurface surf in surfaceList) 
            {
                // A surface without a chunk is not found by surfaceIndexInDictionary, so it is
                // listed as 0.
                if (surf.vertex != null) 
                {
                    surfacesContent += surfaceIndexInDictionary(mSurfaces, surf).ToString () + ",";
                }
            }
            
            modifierChunk.addAtribute ("surfaces", surfacesContent);
            }
            finally 
            {
            for (int i = 0; i < objects.Count; i ++) 
            {
                // For example, "3_Arm_L" becomes "Arm_L", because the numeric prefix itself
                // contains no underscore.
                string original = objects[i].name;
                // Removes everything up to and including the first underscore, which is the index
                // prefix added above; this runs on an exception too.
                original = original.Remove(0, original.IndexOf("_") + 1);
                objects [i].name =  original;    
                objects[i].GetComponent< F3DFBXNode >().nodeName = original;
            }
            }
        }
        
        return modifierIndexInDictionary(mModifiers, skin);
    }
    
    
    /// <summary>
    /// Builds a node chunk recursively with its children; pivots, including target objects, nodes
    /// of an unlisted superclass and hidden nodes when invisible export is off, return null.
    /// </summary>
    private F3DXChunk writeObject (GameObject nodeObject)
    {
        // Starts as "pivot". In animation-only mode it becomes "joint", but every superclass
        // listed in the switch overrides that, so only an unlisted superclass is exported as a
        // joint in that mode.
        string nodeType = "pivot";
        
        F3DFBXNode node = nodeObject.GetComponent< F3DFBXNode >();
        if(mSettings.isOnlyAnimations)
            nodeType = "joint";
        // This is checked before the type, so a hidden node drops its whole subtree unless
        // invisible export is on.
        if (!mSettings.isExportInvisible && node.isHiddenInVpt) 
		{
			return null;
		}
        switch (node.superClass) 
        {
        case F3DNodeSuperClass.Targetobject:
            nodeType = "pivot";
            break;
        case F3DNodeSuperClass.Helper:
            nodeType = "helper";
            break;
        case F3DNodeSuperClass.Camera:
            nodeType = "camera";
            break;
        case F3DNodeSuperClass.Light:
            nodeType = "light";
            break;
        case F3DNodeSuperClass.Shape:
            nodeType = "shape";
            break;
        case F3DNodeSuperClass.GeometryClass:
            nodeType = "mesh";
            break;
        default:
            break;
        }
        
        // Returning before the child loop means the descendants of a pivot or target object are
        // never written, and no node id is used up.
        if (nodeType == "pivot") 
        {
            return null;
        }
        
        F3DXChunk nodeChunk = new F3DXChunk ("node");
        // Ids are handed out in pre-order: a root gets 0, its first child 1, that child's own
        // child 2, and the root's second child 3.
        nodeChunk.addAtribute ("id", mNodeID.ToString ());
        mNodeID ++;
        nodeChunk.addAtribute ("name", node.nodeName);
        nodeChunk.addAtribute ("type", nodeType);
		// Without invisible export no visible attribute is written at all. With it, hidden nodes
		// are marked "false" only when isExportInvisibleAsHidden is set.
		if(mSettings.isExportInvisible)
		{
			if(mSettings.isExportInvisibleAsHidden) //if a node is hidden the visible props = false
			{
				nodeChunk.addAtribute ("visible", (node.isHiddenInVpt ? "false" : "true"));
			}
			else
			{
				nodeChunk.addAtribute ("visible", "true");
			}
		}
        if (!mSettings.isOnlyAnimations) 
        {
            if (nodeType == "mesh") 
            {
                writeMesh (node.gameObject, nodeChunk);
            } 
            else if (nodeType == "light") 
            {
                writeLight (node.gameObject, nodeChunk);
            } 
            else if (nodeType == "camera") 
            {
                writeCamera (node.gameObject, nodeChunk);
            } 
            else if (nodeType == "helper") 
            {
                writeHelper (node.gameObject, nodeChunk);
            } 
            else if (nodeType == "shape") 
            {
                writeShape (node.gameObject, nodeChunk);
            }
        }
        
		// The mesh's own transform string takes precedence; a node without an FBXNode gets no
		// transform attribute.
		if(node != null && node.FBXNode != null)
		{
        	if(node.FBXNode.mesh != null)
			{
				nodeChunk.addAtribute ("transform", node.FBXNode.mesh.getTransform());
			}
			else
			{
        		nodeChunk.addAtribute ("transform", node.FBXNode.getTransformTag());
			}
		}
        
        if (mSettings.isExportAnimations) 
        {
            int animationIndex = writeAnimation (node.gameObject, nodeChunk);
            
            if (animationIndex != -1) 
            {
                nodeChunk.addAtribute ("animation", animationIndex.ToString ());
            }
        }
        
        for(int i = 0; i < nodeObject.transform.childCount;i++)
        {
            GameObject subNode = nodeObject.transform.GetChild(i).gameObject;
            if(subNode != null)
            {
                // Each child's chunk is nested inside this node's chunk.
                nodeChunk.addNode(writeObject(subNode));
            }
        }
                
        mChunks.Add (nodeChunk);
        
        return nodeChunk;
    }
    
    private void writeMesh (GameObject nodeObject, F3DXChunk chunk)
    {
        // Publishes a mesh's surfaces the first time its mesh data is seen, then writes the node's
        // surfaces, materials and bounds attributes.
        F3DFBXNode node = nodeObject.GetComponent< F3DFBXNode >();
        

            // Updates the node's data with the shared surface counter, passed by ref, and with the
            // temporary folder path ending in a separator.
            node.updateParentInfo(ref mSurfaceID, mTempDirPath+Constants.folderSeparator);

            F3DMeshData mesh = node.mesh;
            
            
            List< F3DMeshData > instances = getInstances (node);
            int maxmatCount = mesh.maxMatCount;
            List< F3DSurface > surfaceList = new List<F3DSurface> ();
            string surfacesContent = string.Empty;
            // Surfaces are built only the first time a mesh is seen; a later instance lists the
            // surfaces kept in mInstances.
            if (!mInstances.ContainsKey (mesh)) 
            {
                // A mesh with no material slots still gets one surface, created with material
                // index -1.
                if (maxmatCount > 0) 
                {
                    for (int i = 0; i < maxmatCount; i ++) 
                    {
                        surfaceList.Add (new F3DSurface (i, ref mSurfaceID, mTempDirPath));
                        // The counter advances here as well as inside the constructor, which
                        // receives it by ref.
                        mSurfaceID ++;
                    
                    }
                } 
                else 
                {
                    surfaceList.Add (new F3DSurface (-1, ref mSurfaceID, mTempDirPath));
                    mSurfaceID ++;
                }

                bool getInfoFirst = false;
                // For example, with mLastWrittenSurfaceIndex at 5 and three surfaces, the mesh is
                // published once starting from 5 and the chunks get the sources 5, 6 and 7.
                // mLastWrittenSurfaceIndex then takes whatever getLastSurfaceIndex reports.
                UInt64 firstSurfaceIndex = mLastWrittenSurfaceIndex;
                foreach (F3DSurface surface in surfaceList) 
                {
                    if(!getInfoFirst)
                    {
                        node.FBXNode.mesh.setPublishPaths(""+surface.surfID, mTempDirPath);
                        node.FBXNode.mesh.publish(mLastWrittenSurfaceIndex);
                        mLastWrittenSurfaceIndex = node.FBXNode.mesh.getLastSurfaceIndex();   
                        getInfoFirst = true;
                    }
                    // When the formats string is empty no chunk is made, yet the surface is still
                    // listed below and resolves to 0, because it is not in mSurfaces.
                    if(!string.IsNullOrEmpty(node.FBXNode.mesh.getFormats()))
                    { 
                        F3DXChunk surfaceChunk = new F3DXChunk ("surface");
                        // A surface already in mSurfaces is skipped entirely by continue, so it
                        // gets no new chunk and is not listed in surfacesContent.
                        if(mSurfaces.ContainsKey(surface))
                            continue;
                        
                        mSurfaces.Add (surface, surfaceChunk);
                        string index = surfaceIndexInDictionary (mSurfaces, surface).ToString ();
                        surfaceChunk.addAtribute ("id", index);
                        surfaceChunk.addAtribute ("source", firstSurfaceIndex.ToString());
                        surfaceChunk.addAtribute ("sizePerVertex", node.FBXNode.mesh.getSizePerVertex());
                        surfaceChunk.addAtribute ("inputs", node.FBXNode.mesh.getInputs());
                        surfaceChunk.addAtribute ("formats",node.FBXNode.mesh.getFormats());
                        firstSurfaceIndex++;
                     }
                    
                    surfacesContent += surfaceIndexInDictionary (mSurfaces, surface) + ",";
                }

                // Only the node's own mesh is recorded, because getInstances returns just that
                // mesh.
                foreach (F3DMeshData i in instances) 
                {
                    mInstances.Add (i, surfaceList);
                }     
            }
            else 
            {
                foreach (F3DSurface surface in mInstances [mesh]) 
                {
                    surfacesContent += surfaceIndexInDictionary (mSurfaces, surface) + ",";
                }
            }

            List< string > arr = new List< string > ();
            string materialsContent = string.Empty;
            
            foreach (F3DMaterialData material in node.mesh.materials) 
            {
                // For example, materials with ids 0, 2 and 0 give "0,", "2," and "0,", which
                // deduplicate to "0,2," and are trimmed below to "0,2".
                string str = writeMaterial (material, material, node) + ",";
                if (!arr.Contains (str)) 
                {
                    arr.Add (str);
                }
            }
            
            foreach (string str in arr)
            {
                materialsContent += str;
            }
            
            if (materialsContent.Length > 1) 
            {
                materialsContent = materialsContent.Remove (materialsContent.Length - 1, 1);
            }
            
            // Each entry is at least a digit plus a comma, so removing the last character only
            // drops the trailing comma.
            if (surfacesContent.Length > 1) 
            {
                surfacesContent = surfacesContent.Remove (surfacesContent.Length - 1, 1);
            }
            
            // atribute surfaces
            chunk.addAtribute ("surfaces", surfacesContent);
            
            // atribute materials
            chunk.addAtribute ("materials", materialsContent);
            
            writeBounds (node, chunk, mesh);
            
    }
    
    
    
    
    private void writeBounds (F3DFBXNode node, F3DXChunk chunk, F3DMeshData mesh)
    {
        // Writes the bounds with y and z swapped, as the other writers here do; for example, min
        // (1,2,3) is written as "1,3,2".
        Bounds bounds = mesh.bounds;
	
        string min =   
            bounds.min.x  + "," + 
            bounds.min.z + "," + 
            bounds.min.y;
        string max = 
            bounds.max.x + "," +
            bounds.max.z + "," +
            bounds.max.y;
        string center = 
            bounds.center.x +  "," + 
            bounds.center.z + "," +
            bounds.center.y;
        
        chunk.addAtribute ("min", min);
        chunk.addAtribute ("max", max);
        chunk.addAtribute ("center", center);
        // The radius is the full diagonal from min to max; for min (0,0,0) and max (2,2,1) it is
        // 3.
        chunk.addAtribute ("radius", (Vector3.Distance (bounds.min, bounds.max)).ToString ());
    }
    
    private void writeLight (GameObject nodeObject, F3DXChunk chunk)
    {
        string nodeType = "point";
        F3DFBXNode node = nodeObject.GetComponent< F3DFBXNode >();
		
		// The classes are tested in this order: a sky light gives "ambient", a target object an
		// empty class, omni "point", and the spot types, direct types and TargetPoint
		// "directional". Anything else keeps the default "point".
		if(node.nodeClass == F3DNodeClass.SkyLight )
		{
		 	nodeType = "ambient";
		}
        else if (node.nodeClass == F3DNodeClass.TargetObject)
        {
            nodeType = string.Empty;
        }
		else if (node.type == F3DNodeType.Omni) 
		{
			nodeType = "point";
		}
		else if(node.type == F3DNodeType.FreeSpot)
		{
			nodeType = "directional";
		}
		else if(node.type == F3DNodeType.TargetDirect)
		{
			nodeType = "directional";
		}
		else if(node.type == F3DNodeType.FreeDirect)
		{
			nodeType = "directional";
		}
		else if(node.type == F3DNodeType.TargetPoint)
		{
			nodeType = "directional";
		}
        
        chunk.addAtribute ("class", nodeType);
        chunk.addAtribute ("enabled", (node.nodeEnabled ? "true" : "false"));

        // An empty class, which comes from a target object, gets only the class and enabled
        // attributes.
        if(nodeType != string.Empty)
        {
            chunk.addAtribute ("color", writeXColor (node.rgb));
            chunk.addAtribute ("multiplier", node.multiplier.ToString ());
            // Ambient lights get color and multiplier but no attenuation attributes.
            if (nodeType != "ambient") 
            {
                chunk.addAtribute ("useNearAtten", node.useNearAtten.ToString ());
                chunk.addAtribute ("nearAttenStart", node.nearAttenStart.ToString ());
                chunk.addAtribute ("nearAttenEnd", node.nearAttenEnd.ToString ());
                chunk.addAtribute ("useFarAtten", node.useFarAtten.ToString ());
                chunk.addAtribute ("farAttenStart", node.farAttenStart.ToString ());
                chunk.addAtribute ("farAttenEnd", node.farAttenEnd.ToString ());
            }
        }
    }
    
    private void writeCamera (GameObject nodeObject, F3DXChunk chunk)
    {
        F3DFBXNode node = nodeObject.GetComponent< F3DFBXNode >();
        
        // The class is the nodeClass enum name in lower case.
        chunk.addAtribute ("class", node.nodeClass.ToString ().ToLower ());
        chunk.addAtribute ("fov", node.fov.ToString ());
        // Only when clipping is manual are the node's own clip distances written; otherwise the
        // fixed values 0.1 and 10000.
        chunk.addAtribute ("nearclip", (node.clipManually ? node.nearclip : 0.1f).ToString ());
        chunk.addAtribute ("farclip", (node.clipManually ? node.farclip : 10000f).ToString ()); 

        // The first camera written while mActiveCamera is null becomes active, and later ones get
        // "false". If mActiveCamera already holds some other object, such as the viewport camera
        // stored by writeContent, every camera node here is written as inactive.
        if (mActiveCamera == null || mActiveCamera == (object)node) 
        {
            chunk.addAtribute ("active", "true");
            mActiveCamera = node;
        } 
        else 
        {
            chunk.addAtribute ("active", "false");
        }
    }
    
    private void writeHelper (GameObject nodeObject, F3DXChunk chunk)
    {
        F3DFBXNode node = nodeObject.GetComponent< F3DFBXNode >();
        chunk.addAtribute ("class", node.nodeClass.ToString ().ToLower ());
    }
    
    private void writeShape (GameObject nodeObject, F3DXChunk chunk)
    {
        F3DFBXNode node = nodeObject.GetComponent< F3DFBXNode >();
        F3DMeshData mesh = node.mesh;
        convertToSplineShape (mesh);
        int splines = numSplines (mesh);
        string splineId = string.Empty;
        for (int i = 0; i < splines; i ++) 
        {
            // The spline ids keep a trailing comma, as in "0,1,"; unlike in writeMesh, this list
            // is not trimmed.
            splineId += (writeSpline (node, i) + ",");
        }
        
        chunk.addAtribute ("color", writeXColor (node.wireColor));
        chunk.addAtribute ("splines", splineId);
    }	
	
    
    private int writeAnimation (GameObject nodeObject, F3DXChunk chunk)
    {
        F3DFBXNode node = nodeObject.GetComponent< F3DFBXNode >();
        	
        if (!node.isAnimated) 
        {
            return -1;
        }
        
        // The file is named after the number of animations stored before this call. For example,
        // with two already stored it is "2.animation", and the source attribute drops the
        // extension to "2".
        string filePath = mTempDirPath + Constants.folderSeparator  + mAnimations.Count.ToString () + ".animation";
        F3DXChunk animationChunk = new F3DXChunk ("animation");
        
        // For a GameObject already in mAnimations the new chunk is not stored. Unless it compares
        // equal to a stored chunk, IndexOf then yields -1, which becomes both the chunk's id and
        // the return value, and writeObject adds no animation attribute.
        if (!mAnimations.ContainsKey (nodeObject)) 
        {
            mAnimations.Add (nodeObject, animationChunk);
        }
        
        List<F3DXChunk> list = chunkListFromGameObjectDictionary (mAnimations);
        
        int index = list.IndexOf (animationChunk);
        
        animationChunk.addAtribute ("id", index.ToString ());
        animationChunk.addAtribute ("source", Path.GetFileNameWithoutExtension (filePath));
        animationChunk.addAtribute ("format", "float3x4");
        
        BinaryWriter stream = createDataFile (filePath);
        // GetComponentInChildren also checks the node's own GameObject. With no Animation
        // component, the data file is still created and left empty.
        Animation anim = node.GetComponentInChildren< Animation >();
		if(null != anim)
		{
        foreach (AnimationState state in anim) 
        {
            float timeFrom = 0;
            float timeTo = anim[state.name].length;
            // One sample per frame: step = 1 / frame rate in seconds, e.g. 2 s at 30 fps gives 60
            // samples; a zero-length clip writes no frames.
            float step = 1f / anim[state.name].clip.frameRate;
            // For a clip of positive length with a frame rate of 0, the step is infinite, so
            // exactly one sample at time 0 is written.
            for (; timeFrom < timeTo; timeFrom += step) 
            {
                // Setting the state's time moves the clip to this sample before the transform is
                // written.
                anim [state.name].time = timeFrom;
				writeTransform (nodeObject, node, stream);
            }
        }
		}
        stream.Flush ();
        stream.Close ();
        return index;
    }
    
    private void writeTransform (GameObject transformObject, F3DFBXNode node, BinaryWriter stream)	
    {
        if (node.superClass == F3DNodeSuperClass.Camera) 
        {
        } 
        else if (node.nodeClass == F3DNodeClass.TargetLight) 
        {
        } 
        else if (node.nodeClass == F3DNodeClass.DirectionalLight ||
                 node.nodeClass == F3DNodeClass.TargetDirectionaLight ||
                 node.nodeClass == F3DNodeClass.TargetSpot ||
                 node.nodeClass == F3DNodeClass.FreeSpot) 
        {
        } 
		// Writes the node's FBXNode matrix as four rows of x, y and z through the stream writer:
		// 12 floats, or 48 bytes, per sample, matching the "float3x4" format.
		F3DTransformWriter t = new F3DTransformWriter (stream);
		// An exception here, for instance from a missing FBXNode, is only logged, so that sample
		// is missing and the animation file is 48 bytes shorter.
		try
		{
        {
        Matrix4x4 m = node.FBXNode.matrix;
		
		Vector4 a = m.GetRow(0);
		Vector4 b = m.GetRow(1);
		Vector4 c = m.GetRow(2);
		Vector4 d = m.GetRow(3);
		
        t.write (a,b,c,d);
        }
		}
		catch(Exception e)
		{
			UnityEngine.Debug.LogWarning("Write transform crash: "+e.Message + "; on GO.name = "+node.nodeName);
		}
    }
    
    
    
    private void writeFloat (BinaryWriter stream, float value)
    {
        // Flushing after every value pushes each float to the stream at once.
        stream.Write (value);
        stream.Flush ();
    }
    
    private string writeMatrix3D (Transform transform, F3DFBXNode node)
    {
        if (node.superClass == F3DNodeSuperClass.Camera) 
        {
        } 
        else if (node.nodeClass == F3DNodeClass.TargetLight) 
        {
        } 
        else if (node.nodeClass == F3DNodeClass.DirectionalLight ||
                 node.nodeClass == F3DNodeClass.TargetDirectionaLight ||
                 node.nodeClass == F3DNodeClass.TargetSpot ||
                 node.nodeClass == F3DNodeClass.FreeSpot) 
        {
        } 
        

        F3DTransformWriter t = new F3DTransformWriter ();
        // A node whose FBXNode matrix is not all zeros is written as position, rotation and scale
        // plus a zero vector. Otherwise the Unity transform's right, up and forward axes and its
        // local position are used.
        if (node.FBXNode != null && node.FBXNode.matrix != Matrix4x4.zero) 
        {  
		try
		{
            Vector4 position = new Vector4(node.FBXNode.position.x, node.FBXNode.position.y, node.FBXNode.position.z);
		    Vector4 rotation = new Vector4(node.FBXNode.rotation.x, node.FBXNode.rotation.y, node.FBXNode.rotation.z);
		    Vector4 scale = new Vector4(node.FBXNode.scale.x, node.FBXNode.scale.y, node.FBXNode.scale.z);
		    Vector4 it = Vector4.zero;
		    // If this throws, the warning is logged and result stays null.
		    t.write(position, rotation, scale, it);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("Write matrix crash: "+e.Message + "; on GO.name = "+node.nodeName);
			}	
        }       
        else 
        {
            t.write (transform.right, transform.up, transform.forward,
                transform.localPosition);
        }
        
        return t.result;
    }
    
    private string writeSpline (F3DFBXNode splines, int index)
    {
        int knotsCount = numKnots (splines, index);
        // A spline counts as closed when it has as many segments as knots.
        bool isClosed = numSegments (splines, index) == knotsCount;
        // Knot points and tangents are moved into the shape's local space with the inverse of its
        // local-to-world matrix.
        Matrix4x4 inverter = splines.gameObject.transform.localToWorldMatrix.inverse;
        F3DXChunk splineChunk = new F3DXChunk ("spline");
        mSplines.Add (splineChunk);
        // The id is the spline's position in mSplines, and the same value is returned.
        splineChunk.addAtribute ("id", (mSplines.Count - 1).ToString ());
        splineChunk.addAtribute ("closed", isClosed ? "true" : "false");
        string numbers = string.Empty;
        for (int i = 0; i < knotsCount; i ++) 
        {
            Vector3 knotPoint = inverter.MultiplyPoint (getKnotPoint (splines, index, i));
            Vector3 inVector = inverter.MultiplyPoint (getInVec (splines, index, i));
            Vector3 outVector = inverter.MultiplyPoint (getOutVec (splines, index, i));
            // Each knot contributes nine numbers: the knot point and the in vector as x, z, y,
            // then the out vector as z, x, y, every number followed by a comma.
            numbers +=  knotPoint.x + ",";
            numbers += knotPoint.z + ",";
            numbers += knotPoint.y + ",";
            numbers += inVector.x + ",";
            numbers += inVector.z + ",";
            numbers += inVector.y + ",";
            
            numbers += outVector.z + ",";
            numbers += outVector.x + ",";
            numbers += outVector.y + ",";
        }
        
        splineChunk.addAtribute ("stream", numbers);
        return (mSplines.Count - 1).ToString ();
    }
    
    private string writeXColor (Color color)
    {
        // Scales each channel from 0..1 to 0..255 without rounding and drops alpha; for example,
        // (1, 0.5, 0) gives "255,127.5,0".
        string ret = (color.r * 255) +  ",";
        ret += (color.g * 255) + ",";
        ret += (color.b * 255);
        return ret;
    }
    
    private int writeMaterial (F3DMaterialData material, F3DMaterialData source, F3DFBXNode node)
    {	
        // Writes each material chunk the first time the material is seen, and returns the
        // material's id, which is its position in mMaterials.
        F3DMaterialData correctedMat = material;
        // For a material already stored, a Standard or Blend material is replaced by a new copy,
        // so whether a second chunk appears depends on how F3DMaterialData compares copies.
        if (mMaterials.ContainsKey (material)) 
        {
            if (material.type == F3DMaterialType.Standard) 
            {
                correctedMat = new F3DMaterialData (material);
            } 
            else if (material.type == F3DMaterialType.Blend) 
            {
                correctedMat = new F3DMaterialData (material);
            }
        }
        
        if (!mMaterials.ContainsKey (correctedMat)) 
        {
            F3DMaterialData baked = null;
            // A Standard source with a Standard baked material, or a Blend source whose map2 is
            // Standard, supplies the lightmap below. A Standard source's bakedMaterial is read
            // without a check, so it must not be null.
            if (source.type == F3DMaterialType.Standard) 
            {
                if (source.bakedMaterial.type == F3DMaterialType.Standard) 
                {
                    baked = source.bakedMaterial;
                } 
            }
            else if (source.type == F3DMaterialType.Blend) 
            {
                if (source.map2.type == F3DMaterialType.Standard) 
                {
                    baked = source.map2;
                }
            }
            
            if (correctedMat.type == F3DMaterialType.Standard) 
            {
                correctedMat = new F3DMaterialData (material);
                correctedMat.matName = material.matName;
                correctedMat.diffuseColor = material.diffuseColor;
            }
            
            F3DXChunk materialChunk = new F3DXChunk ("material");
            mMaterials.Add (correctedMat, materialChunk);
            materialChunk.addAtribute ("id", materialIndexInDictionary(mMaterials, correctedMat).ToString ());
			// For example, the matName "Brick.tga" is written as "Brick.png", matching the PNG
			// copies that copyTextures makes.
			string materialTextureName = Path.GetFileNameWithoutExtension(correctedMat.matName) + ".png";
            materialChunk.addAtribute ("name", materialTextureName);
            materialChunk.addAtribute ("twosided", (correctedMat.twoSided ? "true" : "false"));
            // Fractions are written as percentages, so an opacity of 0.5 is written as 50. The
            // diffuse map level below is the one amount written unscaled.
            materialChunk.addAtribute ("opacity", (correctedMat.opacity * 100).ToString ());
            
            F3DXChunk selfIlluminationChunk = new F3DXChunk ("selfIllumination");
            // Self-illumination uses an enabled map first, then a color, then a positive amount;
            // with none of these, no chunk is added.
            if (correctedMat.selfIllumMapEnable && null != correctedMat.selfIllumMap) 
            {
                selfIlluminationChunk.addAtribute ("map", writeMap (correctedMat.selfIllumMap, node));
                selfIlluminationChunk.addAtribute ("level", (correctedMat.selfIllumMapAmount * 100d).ToString ());
                materialChunk.addNode (selfIlluminationChunk);
            } 
            else if (correctedMat.useSelfIllumColor) 
            {
                selfIlluminationChunk.addAtribute ("color", writeXColor (correctedMat.selfIllumColor));
                materialChunk.addNode (selfIlluminationChunk);
            } 
            else if (correctedMat.selfIllumAmount > 0) 
            {
                selfIlluminationChunk.addAtribute ("level", (correctedMat.selfIllumAmount * 100d).ToString ());
                materialChunk.addNode (selfIlluminationChunk);
            }		
            
            F3DXChunk diffuseChunk = new F3DXChunk ("diffuse");
            diffuseChunk.addAtribute ("color", writeXColor (correctedMat.diffuseColor));
            if (correctedMat.diffuseMapEnable && null != correctedMat.diffuseMap) 
            {
                diffuseChunk.addAtribute ("map", writeMap (correctedMat.diffuseMap, node));
                diffuseChunk.addAtribute ("level", correctedMat.diffuseMapAmount.ToString ());
            }
            
            materialChunk.addNode (diffuseChunk);
            
            F3DXChunk specularChunk = new F3DXChunk ("specular");
            // Specular uses the level map first, then the specular map, and otherwise falls back
            // to the color and level.
            if (correctedMat.specularLevelMapEnable && null != correctedMat.specularLevelMap) 
            {
                specularChunk.addAtribute ("map", writeMap (correctedMat.specularLevelMap , node));
                specularChunk.addAtribute ("level", (correctedMat.specularLevelMapAmount * 100d).ToString ());
            } 
			else if (correctedMat.specularMapEnable && null != correctedMat.specularMap) 
			{
				specularChunk.addAtribute ("map", writeMap (correctedMat.specularMap , node));
				specularChunk.addAtribute ("level", (correctedMat.specularMapAmount * 100d).ToString ());
			}
			else 
			{
				specularChunk.addAtribute ("color", writeXColor (correctedMat.specularColor));
				specularChunk.addAtribute ("level", (correctedMat.specularLevel * 100d).ToString ());
			}
			
			specularChunk.addAtribute ("glossiness", (correctedMat.glossiness * 100).ToString ());
            materialChunk.addNode (specularChunk);
			
			//opacity
			if (correctedMat.opacityMapEnable && null != correctedMat.opacityMap) 
			{
				F3DXChunk opacityChunk = new F3DXChunk ("opacity");
				opacityChunk.addAtribute ("map", writeMap (correctedMat.opacityMap, node));
				opacityChunk.addAtribute ("level", (correctedMat.opacityMapAmount * 100d).ToString ());			
				// A bitmap opacity map with monoOutput equal to 1 is marked as a mask.
				if(correctedMat.opacityMap.type == F3DTextureMapType.BITMAP && correctedMat.opacityMap.monoOutput == 1)
				{
					opacityChunk.addAtribute ("mask", "true");
				}
				materialChunk.addNode (opacityChunk);
            }
			if (correctedMat.bumpMapEnable && null != correctedMat.bumpMap) 
			{
				F3DXChunk bumpChunk = new F3DXChunk ("bump");
				bumpChunk.addAtribute ("map", writeMap (correctedMat.bumpMap, node));		
				bumpChunk.addAtribute ("level", (correctedMat.bumpMapAmount * 100d).ToString ());
				
				materialChunk.addNode (bumpChunk);
            }
			
			if (correctedMat.reflectionMapEnable && null != correctedMat.reflectionMap) 
			{
				F3DXChunk reflectionChunk = new F3DXChunk ("reflection");
				reflectionChunk.addAtribute ("map", writeMap (correctedMat.reflectionMap, node));
				reflectionChunk.addAtribute ("level", (correctedMat.reflectionMapAmount * 100d).ToString ());
				
				materialChunk.addNode (reflectionChunk);
            }
			
			if (correctedMat.refractionMapEnable && null != correctedMat.refractionMap) 
			{
				F3DXChunk refractionChunk = new F3DXChunk ("refraction");
				refractionChunk.addAtribute ("map", writeMap (correctedMat.refractionMap, node));
				refractionChunk.addAtribute ("level", (correctedMat.refractionMapAmount * 100d).ToString ());
				refractionChunk.addAtribute ("ior", correctedMat.ior.ToString());
				materialChunk.addNode (refractionChunk);
            }
			
			if (correctedMat.displacementMapEnable && null != correctedMat.displacementMap) 
			{
				F3DXChunk displacementChunk = new F3DXChunk ("displacement");
				displacementChunk.addAtribute ("map", writeMap (correctedMat.displacementMap, node));
				displacementChunk.addAtribute ("level", (correctedMat.displacementMapAmount * 100d).ToString ());
				
				materialChunk.addNode (displacementChunk);
            }
			// The lightmap uses the baked material's diffuse map first, then the ambient map, then
			// the filter map; with none of these, no chunk is added.
			F3DXChunk lightMapChunk = new F3DXChunk ("lightmap");
			//ambient map
            if (null != baked) 
            {
				lightMapChunk.addAtribute ("map", writeMap (baked.diffuseMap, node));
                lightMapChunk.addAtribute ("level", (baked.diffuseMapAmount * 100d).ToString ());                
				materialChunk.addNode (lightMapChunk);
            } 
			else if (correctedMat.ambientMapEnable && null != correctedMat.ambientMap) 
			{
				lightMapChunk.addAtribute ("map", writeMap (correctedMat.ambientMap, node));
				lightMapChunk.addAtribute ("level", (correctedMat.ambientMapAmount * 100d).ToString ());
				
				materialChunk.addNode (lightMapChunk);
            } 
			else  if (correctedMat.filterMapEnable && null != correctedMat.filterMap) 
			{
				lightMapChunk.addAtribute ("map", writeMap (correctedMat.filterMap, node));
				lightMapChunk.addAtribute ("level", (correctedMat.filterMapAmount * 100d).ToString ());
				
				materialChunk.addNode (lightMapChunk);
			}	
        }
            
        return materialIndexInDictionary(mMaterials, correctedMat);
    }	
	
    
    /// <summary>
    /// A NormalBump map is exported through its inner normal map, but it is stored under the outer
    /// map, so the outer map's index is returned.
    /// </summary>
    private string writeMap (F3DTextureMapData mapSource, F3DFBXNode node)
    {
        F3DTextureMapData corrected = mapSource;
        if (corrected.type == F3DTextureMapType.NormalBump) 
        {
            corrected = corrected.normalMap;
        }
        
        if (!mMaps.ContainsKey (mapSource)) 
        {
            F3DXChunk mapChunk = new F3DXChunk ("map");
            // The map is stored before its index is looked up, so the index is the new entry's
            // position.
            mMaps.Add (mapSource, mapChunk);
            int index = textureMapIndexInDictionary (mMaps, mapSource);
            mapChunk.addAtribute ("id", index.ToString ());
            if (corrected.type == F3DTextureMapType.BITMAP) 
            {
                F3DTextureCoords texCoords = corrected.coords;
                F3DXChunk offset = new F3DXChunk ("uOffset");
                mapChunk.addNode (offset);
                offset.addAtribute ("value", texCoords.uOffset.ToString ());
                // Each animated offset or tiling calls writeParamAnimation, which writes one float
                // per frame for the node.
                if (texCoords.uOffsetAnimated) 
                {
                    offset.addAtribute ("animation", 
                        writeParamAnimation (corrected, node));
                }
                
                offset = new F3DXChunk ("vOffset");
                mapChunk.addNode (offset);
                offset.addAtribute ("value", texCoords.vOffset.ToString ());
                if (texCoords.vOffsetAnimated)
                {
                    offset.addAtribute ("animation", 
                        writeParamAnimation (corrected, node));
                }
                
                offset = new F3DXChunk ("uRepeat");
                mapChunk.addNode (offset);
                offset.addAtribute ("value", texCoords.uTiling.ToString ());
                if (texCoords.uTilingAnimated)
                {
                    offset.addAtribute ("animation", 
                        writeParamAnimation (mapSource, node));
                }
                
                offset = new F3DXChunk ("vRepeat");
                mapChunk.addNode (offset);
                offset.addAtribute ("value", texCoords.vTiling.ToString ());
                if (texCoords.vTilingAnimated) 
                {
                    offset.addAtribute ("animation", 
                        writeParamAnimation (mapSource, node));
                }
                
                mapChunk.addAtribute ("type", "rgba");
                mapChunk.addAtribute ("channel", corrected.coords.mapChannel.ToString ());
                // Filtering 0 or 1 writes "linear", 2 writes "nearest", and any other value writes
                // no filter attribute.
                if (corrected.filtering == 0 || corrected.filtering == 1) 
                {
                    mapChunk.addAtribute ("filter", "linear");
                } 
                else if (corrected.filtering == 2)
                {
                    mapChunk.addAtribute ("filter", "nearest");
                }
            }
            else if (corrected.type == F3DTextureMapType.Flare3DCubeMapTexture)
            {
                mapChunk.addAtribute ("type", "cubemap");
            }
            else if (corrected.type == F3DTextureMapType.VertexColor)
            {
                mapChunk.addAtribute ("type", "vertexColors");
                mapChunk.addAtribute ("channel", corrected.mapID.ToString());
            }
            
            // For example, "stone.tga" becomes "stone.png", the name that SaveTextureToFile gives
            // its copy.
            if (mapSource.textureName != null && mapSource.textureName != "") 
            {
				mapChunk.addAtribute ("source", Path.GetFileNameWithoutExtension (mapSource.textureName) + ".png");
            }
		}
        return textureMapIndexInDictionary(mMaps, mapSource).ToString ();
    }
    
    private string writeParamAnimation (F3DTextureMapData mapSource, F3DFBXNode node)
    {	
        // The file name is the output file name, an underscore and the animation count, for
        // example "scene_3", with ".animation" added when the file is created.
        string filePath = mTempDirPath + Constants.folderSeparator + mSettings.outputFileName + "_" + mAnimations.Values.Count.ToString ();
        F3DXChunk animationChunk = new F3DXChunk ("animation");
        // A node that already has an animation, for example when a map has both u and v offsets
        // animated, keeps its first chunk; its samples are the same.
        if (!mAnimations.ContainsKey (node.gameObject)) 
        {
            mAnimations.Add (node.gameObject, animationChunk);
        }
        List<GameObject> list = gameObjectListFromGameObjectDictionary (mAnimations);
        animationChunk.addAtribute ("id", list.IndexOf (node.gameObject).ToString ());
        animationChunk.addAtribute ("source", Path.GetFileNameWithoutExtension (filePath));
        animationChunk.addAtribute ("format", "float1");
        // The data file is created afresh on every call, even for a node that already has a chunk.
        BinaryWriter stream = createDataFile (filePath + ".animation");
        // For example, start 0, end 10 and skip 2 sample frames 0, 2, 4, 6 and 8, giving five
        // floats or 20 bytes. animationSkipFrames must be positive, or the loop never ends.
        for (int i = mSettings.startAnimationFrame; i < mSettings.endAnimationFrame; i += 
             mSettings.animationSkipFrames) 
        {
            writeFloat (stream, node.nodeAtTime (i));
        }
        
        stream.Close ();
        return list.IndexOf (node.gameObject).ToString ();
    }
    
    
    private BinaryWriter createDataFile (string filepath)
    {
        // FileMode.Create truncates an existing file; the caller owns the returned writer and must
        // close it.
        return new BinaryWriter (File.Open (filepath, FileMode.Create));		
    }
    
    private List<F3DXChunk> chunkListFromGameObjectDictionary (Dictionary<GameObject, F3DXChunk> dict)
    {
        // The chunks are listed in enumeration order, so IndexOf on the result gives the id used
        // in writeAnimation.
        List<F3DXChunk> array = new List<F3DXChunk>();
        foreach (F3DXChunk chunk in dict.Values) 
        {
            array.Add (chunk);
        }
        
        return array;
    }
    
    private List<GameObject> gameObjectListFromGameObjectDictionary (Dictionary<GameObject, F3DXChunk> dict)
    {
        List<GameObject> array = new List<GameObject>();
        foreach (GameObject obj in dict.Keys) 
        {
            array.Add (obj);
        }
        
        return array;
    }
    
    private int materialIndexInDictionary (Dictionary<F3DMaterialData, F3DXChunk> dict, F3DMaterialData mat)
    {
        // The index lookups build a fresh list of keys on every call, so each one is linear in the
        // dictionary size, and each returns -1 for a missing key.
        List<F3DMaterialData> array = new List<F3DMaterialData>();
        foreach (F3DMaterialData material in dict.Keys) 
        {
            array.Add (material);
        }
        
        return array.IndexOf (mat);
    }
    
    private int textureMapIndexInDictionary (Dictionary<F3DTextureMapData, F3DXChunk> dict, F3DTextureMapData textureMap)
    {
        List<F3DTextureMapData> array = new List<F3DTextureMapData>();
        foreach (F3DTextureMapData map in dict.Keys) 
        {
            array.Add (map);
        }
        return array.IndexOf (textureMap);
    }
    
    private int modifierIndexInDictionary (Dictionary<F3DModifier, F3DXChunk> dict, F3DModifier modifier)
    {
        List<F3DModifier> array = new List<F3DModifier>();
        foreach (F3DModifier mod in dict.Keys) 
        {
            array.Add (mod);
        }

        return array.IndexOf (modifier);
    }
    
    private int surfaceIndexInDictionary (Dictionary<F3DSurface, F3DXChunk> dict, F3DSurface surface)
    {
        // Matches by surfID rather than by object, and returns 0 when nothing matches, the same
        // value as the first surface.
        int i = 0;
        foreach (F3DSurface surf in dict.Keys) 
        {
            if (surf.surfID == surface.surfID) 
            { 
                return i;
            }
            i ++;
        }
        
        return 0;
    }
    

    private void convertToSplineShape (F3DMeshData mesh)
    {
    }
    
    private int numSplines (F3DMeshData mesh)
    {
        return 0;
    }
    
    private int numKnots (F3DFBXNode nodeObject, int index = 0)
    {
        return 0;
    }
    
    private int numSegments (F3DFBXNode nodeObject, int index = 0)
    {
        return 0;
    }
    
    private Vector3 getKnotPoint (F3DFBXNode nodeObject, int index, int i)
    {
        return new Vector3();
    }
    
    private Vector3 getInVec (F3DFBXNode nodeObject, int index, int i)
    {
        return new Vector3();
    }
    
    private Vector3 getOutVec (F3DFBXNode nodeObject, int index, int i)
    {
        return new Vector3();
    }
    
    private F3DMaterialData getMatRef (GameObject nodeObject)
    {
        // Takes the first material, so it throws for a mesh without materials.
        F3DFBXNode node = nodeObject.GetComponent< F3DFBXNode >();
        return node.mesh.materials [0];
    }
    
    private List<F3DMeshData> getInstances (F3DFBXNode node)
    {
        // Always returns a one-element list holding the node's own mesh.
        List< F3DMeshData > array = new List<F3DMeshData>();
        array.Add (node.mesh);
        return array;
    }
    
    
    private void prepareViewport ()
    {
        // Only entries of mObjects are checked, not their descendants, and mCameraNode must
        // already have been set by initialize.
        List<GameObject> cameraList = new List<GameObject>();
        foreach (GameObject node in mObjects) 
        {
            if (node.GetComponent< Camera >() != null) 
            {
                cameraList.Add (node);
            }
        }
        
        mViewport = new F3DViewport ();
        mViewport.initialize (cameraList, mCameraNode.gameObject);
    }
    
    private int getBoneIndex (List<F3DFBXNode> arr, string name)
    {
        // Compares the component's name, which is its GameObject's name, and returns a position in
        // mObjects rather than in arr; the result is 0 when nothing matches.
        int id = 0;
        
        for(int i = 0; i < arr.Count;i++)
        {
            if (arr[i].name == name)
            {
                id = mObjects.IndexOf (arr[i].gameObject);
                break;
            }
        }
        
        return id;
    }
    
    private List<wtable> getVertexList (F3DModifier skin, float vert)
    {
        return new List<wtable>();
    }
	
    /// <summary>
    /// Writes four vectors either as 12 binary floats to a BinaryWriter or, when built without one,
    /// as a comma-separated string read back through result.
    /// </summary>
    class F3DTransformWriter
    {
        private BinaryWriter mWriter;
        private string mRet;
        
        public F3DTransformWriter (BinaryWriter writer)
        {
            mWriter = writer;
        }
	public F3DTransformWriter ()
	{
		mWriter = null;
	}
        /// <summary>
        /// Stays null until a write in string mode succeeds.
        /// </summary>
        public string result {
            get 
            {
                return mRet;
            }
        }
	/// <summary>
	/// The w components are dropped.
	/// </summary>
	public void write (Vector4 vec1, Vector4 vec2, Vector4 vec3, Vector4 vec4)
	{
		write (new Vector3 (vec1.x, vec1.y, vec1.z),
		    new Vector3 (vec2.x, vec2.y, vec2.z),
		    new Vector3 (vec3.x, vec3.y, vec3.z),
		    new Vector3 (vec4.x, vec4.y, vec4.z));
	}
        public void write (Vector3 vec1, Vector3 vec2, Vector3 vec3, Vector3 vec4)
        {
            if (mWriter == null) 
            {
                writeToString (vec1, vec2, vec3, vec4);
            } 
            else 
            {
                writeToStream (vec1, vec2, vec3, vec4);
            }
        }
        
        private void writeToStream (Vector3 vec1, Vector3 vec2, Vector3 vec3, 
            Vector3 vec4)
	    {
		    // The order is vec1, vec3, vec2, vec4, each with y and z swapped; for matrix rows a,
		    // b, c and d, that gives rows 0, 2, 1, 3.
		    mWriter.Write (vec1.x);
		    mWriter.Write (vec1.z);
		    mWriter.Write (vec1.y);
		    
		    mWriter.Write (vec3.x);
		    mWriter.Write (vec3.z);
		    mWriter.Write (vec3.y);
		    
		    mWriter.Write (vec2.x);
		    
		    mWriter.Write (vec2.z);
		    mWriter.Write (vec2.y);
		    
		    mWriter.Write (vec4.x);
		    
		    mWriter.Write (vec4.z);
		    mWriter.Write (vec4.y);
		    
		    mWriter.Flush ();
	    }
	
	private void writeToString (Vector3 vec1, Vector3 vec2, Vector3 vec3, 
		Vector3 vec4)
    {
        // The string form keeps vec1 to vec4 in their given order, unlike the binary form.
        mRet = vectorToString (vec1) + "," + 
            vectorToString (vec2) + "," +
            vectorToString (vec3) + "," +
            vectorToString (vec4);
    }
        
        private string vectorToString (Vector3 vector)
        {
            // Swaps y and z, in the same way as the binary form and writeBounds.
            return string.Format ("{0},{1},{2}", vector.x.ToString (), 
                vector.z.ToString (), vector.y.ToString ());
        }
    }
}
