/*
 * xUnit tests for BaseXml's cursor model. FindNode steps through the elements at the current
 * level, and IntoNode and OutNode move down and up a level. A separate child position is read and
 * written through the Child methods. The tests cover loading from three sources, building a
 * document, navigation, reading and writing data and attributes, saving and closing. Each test
 * works on a fresh instance, usually loaded from Doc.
 */
using System.IO;
using System.Text;
using EvreVia;
using Xunit;

namespace EvreVia.Tests
{
    public class BaseXmlTests
    {
        /// <summary>
        /// The root has ver=2, two item children with ids 1 and 2 and texts x and y, and an empty
        /// other. The tests depend on this order.
        /// </summary>
        private const string Doc = "<root ver=\"2\"><item id=\"1\">x</item><item id=\"2\">y</item><other/></root>";

        /// <summary>
        /// Asserting the load here makes a parse failure show up at this step instead of at a later
        /// assertion.
        /// </summary>
        private static BaseXml Loaded()
        {
            BaseXml xml = new BaseXml();
            Assert.True(xml.Load(Doc));
            return xml;
        }

        [Fact]
        public void Load_FromStringBytesAndStream_RefusesBadInput()
        {
            byte[] bytes = Encoding.UTF8.GetBytes(Doc);
            BaseXml xml = new BaseXml();
            Assert.True(xml.Load(bytes));
            // FindNode("root") succeeds after each load, so every load starts the cursor at the
            // top of the new document.
            Assert.True(xml.FindNode("root"));
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                Assert.True(xml.Load(stream));
            }
            Assert.True(xml.FindNode("root"));
            Assert.True(xml.Load(Doc));
            Assert.True(xml.FindNode("root"));

            // The item tag is never closed. After this failed load the instance is invalid and
            // SaveToByte gives null, even though the previous load succeeded.
            Assert.False(xml.Load("<root><item></root>"));
            Assert.False(xml.IsValid());
            Assert.Null(xml.SaveToByte());
            // The cast picks the byte[] overload, and a null array makes Load return false.
            Assert.False(xml.Load((byte[])null));
        }

        [Fact]
        public void CreateNew_AddNode_OnlyInsideRoot()
        {
            BaseXml xml = new BaseXml();
            Assert.True(xml.CreateNew("root"));
            // Before FindNode, and again at the root's level, AddNode fails. It only succeeds once
            // IntoNode has entered the root.
            Assert.False(xml.AddNode("top"));
            Assert.True(xml.FindNode());
            Assert.False(xml.AddNode("second"));
            Assert.True(xml.IntoNode());
            Assert.True(xml.AddNode("a"));
            Assert.True(xml.AddNode("b", "text"));
            // After ResetCurPos the next node is still added after b, as the reload shows a, b, c
            // in order.
            xml.ResetCurPos();
            Assert.True(xml.AddNode("c"));
            Assert.True(xml.Load(xml.SaveToByte()));
            Assert.True(xml.FindNode());
            Assert.True(xml.FindChildNode());
            Assert.Equal("a", xml.GetChildNodeName());
            Assert.True(xml.FindChildNode());
            Assert.Equal("b", xml.GetChildNodeName());
            Assert.Equal("text", xml.GetChildData());
            Assert.True(xml.FindChildNode());
            Assert.Equal("c", xml.GetChildNodeName());
            Assert.False(xml.FindChildNode());

            // With an empty name CreateNew still succeeds, and a top-level AddNode then works and
            // becomes the current node.
            Assert.True(xml.CreateNew(""));
            Assert.True(xml.AddNode("made"));
            Assert.Equal("made", xml.GetNodeName());
        }

        [Fact]
        public void Walk_FindIntoOutAndReset()
        {
            BaseXml xml = Loaded();
            // IntoNode fails because no element has been found yet.
            Assert.False(xml.IntoNode());
            Assert.True(xml.FindNode());
            Assert.Equal("root", xml.GetNodeName());
            Assert.True(xml.FindChildNode("other"));
            Assert.Equal("other", xml.GetChildNodeName());
            // ResetChildPos leaves the current node at root, so the next FindChildNode starts
            // again at item id 1.
            xml.ResetChildPos();
            Assert.Equal("root", xml.GetNodeName());
            Assert.True(xml.FindChildNode());
            Assert.Equal("1", xml.GetChildAttrib("id"));

            // IntoNode enters the element at the child position, here item id 1.
            Assert.True(xml.IntoNode());
            Assert.Equal("1", xml.GetAttrib("id"));
            Assert.True(xml.FindNode());
            Assert.Equal("2", xml.GetAttrib("id"));
            Assert.True(xml.FindNode("other"));
            // Searching only goes forward, so item is not found after other. ResetCPFindNode
            // restarts from the first sibling.
            Assert.False(xml.FindNode("item"));
            Assert.True(xml.ResetCPFindNode("item"));
            Assert.Equal("1", xml.GetAttrib("id"));
            xml.ResetCurPos();
            Assert.True(xml.FindNode("other"));

            // After OutNode the child position is the element just left, here other.
            Assert.True(xml.OutNode());
            Assert.Equal("root", xml.GetNodeName());
            Assert.Equal("other", xml.GetChildNodeName());
            xml.ResetPos();
            Assert.True(xml.FindNode());
            Assert.Equal("root", xml.GetNodeName());
            // Doc has a single top-level element, so a second FindNode fails.
            Assert.False(xml.FindNode());
        }

        [Fact]
        public void Read_NamesDataAndAttributes()
        {
            BaseXml xml = Loaded();
            Assert.True(xml.FindNode());
            Assert.True(xml.FindChildNode("item"));
            Assert.Equal("root", xml.GetNodeName());
            Assert.Equal("item", xml.GetChildNodeName());
            // On root GetData gives "xy", the text of both items together, while GetChildData
            // gives only the first item's "x".
            Assert.Equal("xy", xml.GetData());
            Assert.Equal("x", xml.GetChildData());
            Assert.Equal("2", xml.GetAttrib("ver"));
            Assert.Equal("1", xml.GetChildAttrib("id"));
            // A missing attribute reads as an empty string, not null.
            Assert.Equal("", xml.GetChildAttrib("missing"));
            Assert.True(xml.IntoNode());
            Assert.Equal("2", xml.GetParentAttrib("ver"));
            Assert.Equal("2", xml.GetRootAttrib("ver"));
            Assert.True(xml.FindNode("other"));
            Assert.Equal("", xml.GetData());
        }

        [Fact]
        public void Change_DataAndAttributes_SurviveReload()
        {
            BaseXml xml = Loaded();
            // With no element found yet, both setters fail.
            Assert.False(xml.SetData("none"));
            Assert.False(xml.SetAttrib("a", "none"));
            Assert.True(xml.FindNode());
            Assert.True(xml.FindChildNode("other"));
            Assert.True(xml.SetChildData("o"));
            Assert.True(xml.SetChildAttrib("c", "3"));
            Assert.True(xml.IntoNode());
            // The cursor is now inside other, so this overwrites the "o" set through the child.
            // The reload reads "p".
            Assert.True(xml.SetData("p"));
            Assert.True(xml.SetAttrib("d", "4"));
            Assert.True(xml.SetParentAttrib("ver", "5"));

            Assert.True(xml.Load(xml.SaveToByte()));
            Assert.True(xml.FindNode());
            Assert.Equal("5", xml.GetAttrib("ver"));
            Assert.True(xml.FindChildNode("other"));
            Assert.Equal("p", xml.GetChildData());
            Assert.Equal("3", xml.GetChildAttrib("c"));
            Assert.Equal("4", xml.GetChildAttrib("d"));
        }

        [Fact]
        public void Save_ToBytesAndTabIndentedFile()
        {
            BaseXml xml = new BaseXml();
            Assert.Null(xml.SaveToByte());
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            Assert.False(xml.Save(path));

            xml = Loaded();
            Assert.True(xml.Save(path));
            string text = File.ReadAllText(path);
            File.Delete(path);
            Assert.Contains("\n\t<item id=\"1\">x</item>", text);
            Assert.True(xml.Load(text));
            Assert.True(xml.FindNode());
            Assert.True(xml.FindChildNode("other"));
            // The random directory does not exist, so Save returns false instead of throwing.
            Assert.False(xml.Save(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "x.xml")));
        }

        [Fact]
        public void Close_MakesDocumentInvalid()
        {
            BaseXml xml = Loaded();
            Assert.True(xml.IsValid());
            xml.Close();
            Assert.False(xml.IsValid());
        }
    }
}
