/*
 * Numbers each surface from a counter shared with the caller and writes its vertex data to a
 * binary file created lazily on first use of vertex; close ends that file if it was ever opened.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// One surface data file, directory/&lt;surfID&gt;.surface, opened when vertex is first used.
/// </summary>
public class F3DSurface
{
    public int surfID;
    public string filename;
    public int sizePerVertex;
    public Vector3 pos;

    private string mDirectory;
    private BinaryWriter mVertex;

    public F3DSurface(int materialID, ref int surfaceID, string directory)
    {
        // Post-increment hands out the current value and advances the caller's counter, so a
        // counter of 5 gives surfID 5 and leaves 6.
        surfID = surfaceID++;
        filename = surfID.ToString();
        mDirectory = directory;
    }

    public BinaryWriter vertex
    {
        get
        {
            if (mVertex == null)
            {
                // FileMode.Create overwrites an existing file of the same name.
                mVertex = new BinaryWriter(File.Open(Path.Combine(mDirectory, filename + ".surface"), FileMode.Create));
            }
            return mVertex;
        }
    }

    public void close()
    {
        if (mVertex != null)
        {
            mVertex.Close();
        }
    }
}
