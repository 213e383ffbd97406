/*
 * Writes a small F3DXChunk tree to memory and checks the exact tab-indented XML, child order and
 * attribute escaping, then parses it back.
 */
using System.IO;
using System.Xml.Linq;
using Xunit;

public class F3DXChunkTests
{
    [Fact]
    public void ChunksWriteWellFormedXmlInTheirOrder()
    {
        F3DXChunk root = new F3DXChunk("f3d");
        F3DXChunk node = new F3DXChunk("node");
        node.addAtribute("name", "Tom & \"Jerry\" <1>");
        node.addAtribute("id", "0");
        root.addNode(node);
        // The null child adds nothing to the written text.
        root.addNode(null);
        // Index 0 puts surfaces ahead of the node added earlier.
        root.addNodeAt(new F3DXChunk("surfaces"), 0);

        MemoryStream stream = new MemoryStream();
        // Disposing the writer flushes it before the stream's bytes are read.
        using (StreamWriter writer = new StreamWriter(stream))
        {
            root.write(writer, 0);
        }
        string text = System.Text.Encoding.UTF8.GetString(stream.ToArray());

        Assert.Equal("<f3d>\n\t<surfaces />\n\t<node name=\"Tom &amp; &quot;Jerry&quot; &lt;1&gt;\" id=\"0\" />\n</f3d>\n", text.Replace("\r", ""));
        Assert.Equal("Tom & \"Jerry\" <1>", (string)XElement.Parse(text).Element("node").Attribute("name"));
    }
}
