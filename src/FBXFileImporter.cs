/*
 * Drives the native FBX importer. create allocates a native importer, and importFile asks it to
 * load a file; on success the resulting native scene is wrapped in an FBXFileScene that getScene
 * returns. On failure the error text is kept for getLastError. After destroyAll, importFile
 * refuses to run and returns false.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class FBXFileImporter
{
	IntPtr 			mImporter;
	string 			mLastError;
	FBXFileScene 	mScene;
	string 			mTextureDir;
	
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileImporter_create")]
	private static extern IntPtr FBXFileImporter_create();
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileImporter_DestroyAll")]
	private static extern IntPtr FBXFileImporter_DestroyAll(IntPtr importer);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileImporter_ImportFileNamed")]
	private static extern  bool FBXFileImporter_ImportFileNamed(IntPtr importer, string fileName);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileImporter_GetLastError")]
	private static extern IntPtr FBXFileImporter_GetLastError(IntPtr importer);
	[DllImport("FBXSDKWindowsLibrary", EntryPoint = "FBXFileImporter_GetScene")]
	private static extern IntPtr FBXFileImporter_GetScene(IntPtr importer);

	/// <summary>
	/// Returns null instead of an unusable object when the native importer cannot be allocated.
	/// </summary>
	public static FBXFileImporter create() {
		FBXFileImporter imp = new FBXFileImporter();
		if(!imp.init()) {
			return null;
		}
		return imp;
	}
	
	/// <summary>
	/// Zeroing the handle makes repeat calls do nothing and makes later imports stop at the first
	/// check.
	/// </summary>
	public void destroyAll() {
		if (mImporter != IntPtr.Zero) {
			FBXFileImporter_DestroyAll(mImporter);
			mImporter = IntPtr.Zero;
		}
	}
	
	bool init() {
		mImporter = FBXFileImporter_create();
		if (mImporter == IntPtr.Zero) {
			Debug.LogError("Can't create importer");
		}
		return mImporter != IntPtr.Zero;
	}
	
	public bool importFile(string fileName) {
		if (mImporter == IntPtr.Zero) {
			Debug.LogError("Importer is equal to null");
			return false;
		}
		bool success = false;
		string mes = string.Empty;
		// Exceptions from the native call, such as a library that cannot be loaded, are caught so
		// that the method reports false instead of throwing.
		try {
			success = FBXFileImporter_ImportFileNamed(mImporter, fileName);
		} catch (Exception e) {
			Debug.LogError("Crash on import caused: " + e.Message);
			mes = e.Message;
		}
		if (!success) {
			try {
				IntPtr unm = FBXFileImporter_GetLastError(mImporter);
				mLastError = Marshal.PtrToStringAnsi(unm);
			} catch (Exception e) {
				Debug.LogException(e);
				// If reading the native error also throws, the first exception's message is kept.
				// It is empty when the import simply returned false.
				mLastError = mes;
			}
		} else {
			processScene();
		}
		return success;
	}
	
	public string getLastError() {
		return mLastError;
	}
	
	public FBXFileScene getScene() {
		return mScene;
	}
	
	void processScene() {
		// With no scene returned, mScene keeps its earlier value, so getScene can return null even
		// though importFile returned true.
		IntPtr 	scn = FBXFileImporter_GetScene(mImporter);
		if (scn == IntPtr.Zero) {
			Debug.LogError("Scene is empty!");
			return;
		}
		mScene = new FBXFileScene(scn);
	}
}
