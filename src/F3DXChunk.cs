using System.Collections.Generic;
using System.IO;
using System.Security;

/// <summary>
/// One element of main.xml: a name, attributes in the order they are added, and child chunks.
/// </summary>
public class F3DXChunk
{
    private string mName;
    private List<KeyValuePair<string, string>> mAttributes = new List<KeyValuePair<string, string>>();
    private List<F3DXChunk> mNodes = new List<F3DXChunk>();

    public F3DXChunk(string name)
    {
        mName = name;
    }

    public void addAtribute(string name, string value)
    {
        mAttributes.Add(new KeyValuePair<string, string>(name, value));
    }

    /// <summary>
    /// A null child is skipped: writeObject passes null for pivots.
    /// </summary>
    public void addNode(F3DXChunk chunk)
    {
        if (chunk != null)
        {
            mNodes.Add(chunk);
        }
    }

    public void addNodeAt(F3DXChunk chunk, int index)
    {
        mNodes.Insert(index, chunk);
    }

    /// <summary>
    /// Writes the element indented by one tab per depth; an element without children is
    /// self-closed.
    /// </summary>
    public void write(StreamWriter writer, int depth)
    {
        string indent = new string('\t', depth);
        writer.Write(indent + "<" + mName);
        foreach (KeyValuePair<string, string> attribute in mAttributes)
        {
            writer.Write(" " + attribute.Key + "=\"" + SecurityElement.Escape(attribute.Value) + "\"");
        }

        if (mNodes.Count == 0)
        {
            writer.WriteLine(" />");
            return;
        }

        writer.WriteLine(">");
        foreach (F3DXChunk node in mNodes)
        {
            node.write(writer, depth + 1);
        }
        writer.WriteLine(indent + "</" + mName + ">");
    }
}
