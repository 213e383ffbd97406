/*
 * Copies the properties of one native FBX material into plain public fields: texture file names,
 * per-channel factors and RGB colours. The constructor stores the native pointer and runs init.
 * init first rebuilds fileNamesList from the material's indexed file names, then reads each
 * channel. Every texture name passes through extractFileName, so only the part after the last
 * folder separator survives. Fields start at neutral defaults (empty names, factor 1, white, unit
 * tiling, zero offset); tiling and offset are never read from the native side.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

public class FBXFileMaterial {
	
    /// <summary>
    /// Filled by initFileList in native index order, one name per index, each already stripped of
    /// its folder part.
    /// </summary>
    public List<string> 	fileNamesList = new List<string>();
	
    public string   		emissiveTexName = string.Empty;
    public float    		emissiveFactor = 1f;
	
    public string   		ambientTexName = string.Empty;
    public float    		ambientFactor = 1f;
	
    public string   		diffuseTexName = string.Empty;
    public float    		diffuseFactor = 1f;

    /// <summary>
    /// The normal channel has a name and a colour, but no factor is read for it.
    /// </summary>
    public string   		normalTexName = string.Empty;

    public string   		bumpTexName = string.Empty;
    public float    		bumpFactor = 1f;

    public Color    		transparentColor = Color.white;
    public float    		transparentFactor = 1f;

    public Color    		displacementColor = Color.white;
    public float    		displacementFactor = 1f;

    public Color    		displacementVectorColor = Color.white;
    public float    		displacementVectorFactor = 1f;

    public Color    		reflectionColor = Color.white;
    public float    		reflectionFactor = 1f;

    /// <summary>
    /// Shininess is read together with the specular factor in initTextures and has no texture name
    /// of its own.
    /// </summary>
    public float    		shininessFactor = 1f;
    public string   		specularName = string.Empty;
    public float    		specularFactor = 1f;

    /// <summary>
    /// init never assigns tiling or offset, so they stay (1, 1) and (0, 0) unless other code sets
    /// them.
    /// </summary>
    public Vector2  		tiling = Vector2.one;
    public Vector2  		offset = Vector2.zero;

    /// <summary>
    /// These colour defaults are all overwritten by initTextures with opaque RGB values from the
    /// native material.
    /// </summary>
    public Color    		specularColor = Color.white;
    public Color    		emissiveColor = Color.white;
    public Color    		ambientColor = Color.white;
    public Color    		diffuseColor = Color.white;

    public Color    		normalColor = Color.white;
    public Color    		bumpColor = Color.white;
	
	/// <summary>
	/// Native material handle given by the caller. This class reads through it in init but never
	/// releases it.
	/// </summary>
	IntPtr 					mMaterial;
	
	/// <summary>
	/// Bindings into the native library. Names come back as pointers to ANSI strings, which are
	/// converted with Marshal.PtrToStringAnsi. Factors come back as floats, and each colour comes
	/// back as three separate float getters for red, green and blue.
	/// </summary>
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetFileNamesCount")]
	private static extern int FBXFileMaterial_GetFileNamesCount(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetFileNameWithIndex")]
	private static extern IntPtr FBXFileMaterial_GetFileNameWithIndex(IntPtr material, int index);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetEmissiveName")]
	private static extern IntPtr FBXFileMaterial_GetEmissiveName(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetEmissiveFactor")]
	private static extern float FBXFileMaterial_GetEmissiveFactor(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetAmbientName")]
	private static extern IntPtr FBXFileMaterial_GetAmbientName(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetAmbientFactor")]
	private static extern float FBXFileMaterial_GetAmbientFactor(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetDiffuseName")]
	private static extern IntPtr FBXFileMaterial_GetDiffuseName(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetDiffuseFactor")]
	private static extern float FBXFileMaterial_GetDiffuseFactor(IntPtr material);

	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetNormalName")]
	private static extern IntPtr FBXFileMaterial_GetNormalName(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetBumpName")]
	private static extern IntPtr FBXFileMaterial_GetBumpName(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetBumpFactor")]
	private static extern float FBXFileMaterial_GetBumpFactor(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetSpecularName")]
	private static extern IntPtr FBXFileMaterial_GetSpecularName(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetSpecularFactor")]
	private static extern float FBXFileMaterial_GetSpecularFactor(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetShininessFactor")]
	private static extern float FBXFileMaterial_GetShininessFactor(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetTransparentFactor")]
	private static extern float FBXFileMaterial_GetTransparentFactor(IntPtr material);
	
	/// <summary>
	/// Colours are fetched one component at a time; initTextures combines the three calls for a
	/// colour into one Color.
	/// </summary>
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetTransparentColorR")]
	private static extern float FBXFileMaterial_GetTransparentColorR(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetTransparentColorG")]
	private static extern float FBXFileMaterial_GetTransparentColorG(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetTransparentColorB")]
	private static extern float FBXFileMaterial_GetTransparentColorB(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetDisplacementFactor")]
	private static extern float FBXFileMaterial_GetDisplacementFactor(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetDisplacementColorR")]
	private static extern float FBXFileMaterial_GetDisplacementColorR(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetDisplacementColorG")]
	private static extern float FBXFileMaterial_GetDisplacementColorG(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetDisplacementColorB")]
	private static extern float FBXFileMaterial_GetDisplacementColorB(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetDisplacementVectorFactor")]
	private static extern float FBXFileMaterial_GetDisplacementVectorFactor(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetDisplacementVectorColorR")]
	private static extern float FBXFileMaterial_GetDisplacementVectorColorR(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetDisplacementVectorColorG")]
	private static extern float FBXFileMaterial_GetDisplacementVectorColorG(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetDisplacementVectorColorB")]
	private static extern float FBXFileMaterial_GetDisplacementVectorColorB(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetReflectionFactor")]
	private static extern float FBXFileMaterial_GetReflectionFactor(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetReflectionColorR")]
	private static extern float FBXFileMaterial_GetReflectionColorR(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetReflectionColorG")]
	private static extern float FBXFileMaterial_GetReflectionColorG(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetReflectionColorB")]
	private static extern float FBXFileMaterial_GetReflectionColorB(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetSpecularColorR")]
	private static extern float FBXFileMaterial_GetSpecularColorR(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetSpecularColorG")]
	private static extern float FBXFileMaterial_GetSpecularColorG(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetSpecularColorB")]
	private static extern float FBXFileMaterial_GetSpecularColorB(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetEmissiveColorR")]
	private static extern float FBXFileMaterial_GetEmissiveColorR(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetEmissiveColorG")]
	private static extern float FBXFileMaterial_GetEmissiveColorG(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetEmissiveColorB")]
	private static extern float FBXFileMaterial_GetEmissiveColorB(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetAmbientColorR")]
	private static extern float FBXFileMaterial_GetAmbientColorR(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetAmbientColorG")]
	private static extern float FBXFileMaterial_GetAmbientColorG(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetAmbientColorB")]
	private static extern float FBXFileMaterial_GetAmbientColorB(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetDiffuseColorR")]
	private static extern float FBXFileMaterial_GetDiffuseColorR(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetDiffuseColorG")]
	private static extern float FBXFileMaterial_GetDiffuseColorG(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetDiffuseColorB")]
	private static extern float FBXFileMaterial_GetDiffuseColorB(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetNormalColorR")]
	private static extern float FBXFileMaterial_GetNormalColorR(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetNormalColorG")]
	private static extern float FBXFileMaterial_GetNormalColorG(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetNormalColorB")]
	private static extern float FBXFileMaterial_GetNormalColorB(IntPtr material);
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetBumpColorR")]
	private static extern float FBXFileMaterial_GetBumpColorR(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetBumpColorG")]
	private static extern float FBXFileMaterial_GetBumpColorG(IntPtr material);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileMaterial_GetBumpColorB")]
	private static extern float FBXFileMaterial_GetBumpColorB(IntPtr material);
	
	/// <summary>
	/// Everything is read at once, so the native material must be valid when this constructor runs.
	/// </summary>
	public FBXFileMaterial(IntPtr material) {
		mMaterial = material;
		init();
	}
	
	/// <summary>
	/// Can be called again to re-read the native material. Every field it touches is replaced, and
	/// fileNamesList is cleared first, so a second call does not append duplicate names.
	/// </summary>
	public void init() {
		initFileList();
		initTextures();
	}
	
	private void initFileList() {
		fileNamesList.Clear();
		// A count of zero or below leaves the list empty. With a count of 3, indices 0, 1 and 2
		// are read and added in that order.
		int file_count = FBXFileMaterial_GetFileNamesCount(mMaterial);
		for (int i = 0; i < file_count; i++) {
			IntPtr ptr = FBXFileMaterial_GetFileNameWithIndex(mMaterial, i);
			// Only the file name is kept, so "a/wood.png" and "b/wood.png" both become "wood.png".
			string texture_name = extractFileName(Marshal.PtrToStringAnsi(ptr));
			fileNamesList.Add(texture_name);
		}
	}
	
	/// <summary>
	/// Returns the text after the last folder separator, '/' or '\'. When there is none,
	/// LastIndexOf gives -1, so index is 0 and the whole path is returned. "tex/wood/oak.png" gives
	/// index 9 and returns "oak.png"; "C:\textures\wood.jpg" returns "wood.jpg". A path ending in a
	/// separator gives an empty string.
	/// </summary>
	private string extractFileName(string path) {
		int index = Math.Max(path.LastIndexOf(Constants.folderSeparator), path.LastIndexOf("\\")) + 1;
		return path.Substring(index, path.Length - index);
	} 
	
	private void initTextures() {
		// Each named channel is read as its texture name followed by its factor. The same ptr
		// variable is reused for every string fetched.
		IntPtr ptr = FBXFileMaterial_GetEmissiveName(mMaterial);
		emissiveTexName = extractFileName(Marshal.PtrToStringAnsi(ptr));
		emissiveFactor = FBXFileMaterial_GetEmissiveFactor(mMaterial);
		
		ptr = FBXFileMaterial_GetAmbientName(mMaterial);
		ambientTexName = extractFileName(Marshal.PtrToStringAnsi(ptr));
		ambientFactor = FBXFileMaterial_GetAmbientFactor(mMaterial);
		
		ptr = FBXFileMaterial_GetDiffuseName(mMaterial);
		diffuseTexName = extractFileName(Marshal.PtrToStringAnsi(ptr));
		diffuseFactor = FBXFileMaterial_GetDiffuseFactor(mMaterial);

		// The normal channel gets only a name here, because no factor getter is bound for it.
		ptr = FBXFileMaterial_GetNormalName(mMaterial);
		normalTexName = extractFileName(Marshal.PtrToStringAnsi(ptr));
		
		ptr = FBXFileMaterial_GetBumpName(mMaterial);
		bumpTexName = extractFileName(Marshal.PtrToStringAnsi(ptr));
		bumpFactor = FBXFileMaterial_GetBumpFactor(mMaterial);
		
		// The specular texture name goes to specularName. Shininess is read right after the
		// specular factor.
		ptr = FBXFileMaterial_GetSpecularName(mMaterial);
		specularName = extractFileName(Marshal.PtrToStringAnsi(ptr));
		specularFactor = FBXFileMaterial_GetSpecularFactor(mMaterial);
		shininessFactor = FBXFileMaterial_GetShininessFactor(mMaterial);
		
		// The next four channels have no texture name here; each one is a factor plus a colour.
		transparentFactor = FBXFileMaterial_GetTransparentFactor(mMaterial);
		// The three-argument Color constructor sets alpha to 1. Transparency is therefore carried
		// by transparentFactor and the colour's RGB, never by its alpha.
		transparentColor = new Color(
			FBXFileMaterial_GetTransparentColorR(mMaterial),
			FBXFileMaterial_GetTransparentColorG(mMaterial),
			FBXFileMaterial_GetTransparentColorB(mMaterial)
			);
		
		// Displacement and displacement vector are separate channels, each with its own factor and
		// colour getters.
		displacementFactor = FBXFileMaterial_GetDisplacementFactor(mMaterial);
		displacementColor = new Color(
			FBXFileMaterial_GetDisplacementColorR(mMaterial),
			FBXFileMaterial_GetDisplacementColorG(mMaterial),
			FBXFileMaterial_GetDisplacementColorB(mMaterial)
			);
		
		displacementVectorFactor = FBXFileMaterial_GetDisplacementVectorFactor(mMaterial);
		displacementVectorColor = new Color(
			FBXFileMaterial_GetDisplacementVectorColorR(mMaterial),
			FBXFileMaterial_GetDisplacementVectorColorG(mMaterial),
			FBXFileMaterial_GetDisplacementVectorColorB(mMaterial)
			);
		
		// Reflection follows the same pattern: factor first, then colour.
		reflectionFactor = FBXFileMaterial_GetReflectionFactor(mMaterial);
		reflectionColor = new Color(
			FBXFileMaterial_GetReflectionColorR(mMaterial),
			FBXFileMaterial_GetReflectionColorG(mMaterial),
			FBXFileMaterial_GetReflectionColorB(mMaterial)
			);
		
		// The last six colours belong to channels whose names were read above (with factors,
		// except for normal); only their colours are fetched here.
		specularColor = new Color(
			FBXFileMaterial_GetSpecularColorR(mMaterial),
			FBXFileMaterial_GetSpecularColorG(mMaterial),
			FBXFileMaterial_GetSpecularColorB(mMaterial)
			);
		
		emissiveColor = new Color(
			FBXFileMaterial_GetEmissiveColorR(mMaterial),
			FBXFileMaterial_GetEmissiveColorG(mMaterial),
			FBXFileMaterial_GetEmissiveColorB(mMaterial)
			);
		
		ambientColor = new Color(
			FBXFileMaterial_GetAmbientColorR(mMaterial),
			FBXFileMaterial_GetAmbientColorG(mMaterial),
			FBXFileMaterial_GetAmbientColorB(mMaterial)
			);
		
		diffuseColor = new Color(
			FBXFileMaterial_GetDiffuseColorR(mMaterial),
			FBXFileMaterial_GetDiffuseColorG(mMaterial),
			FBXFileMaterial_GetDiffuseColorB(mMaterial)
			);
		
		// The normal colour is read even though no factor exists for the normal channel.
		normalColor = new Color(
			FBXFileMaterial_GetNormalColorR(mMaterial),
			FBXFileMaterial_GetNormalColorG(mMaterial),
			FBXFileMaterial_GetNormalColorB(mMaterial)
			);
		
		// bumpColor is the last field set. After this, every public field except tiling and offset
		// has been read from the native material during this init.
		bumpColor = new Color(
			FBXFileMaterial_GetBumpColorR(mMaterial),
			FBXFileMaterial_GetBumpColorG(mMaterial),
			FBXFileMaterial_GetBumpColorB(mMaterial)
			);
	}
}
