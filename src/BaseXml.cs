/*
 * Wraps one XmlDocument with a three-level cursor (parent, current, child), so callers can walk,
 * read and edit XML one node at a time without keeping XmlNode references. A document comes in
 * through a Load overload or CreateNew, and each of these first calls Close to drop the old
 * document and cursor. It goes out through Save or SaveToByte. FindNode moves the cursor among
 * siblings, FindChildNode among the current node's children, and IntoNode and OutNode shift it a
 * level. Every move rewrites all three cursor fields together through Atom_SetNode. Getters and
 * setters act on the cursor field they name and return an empty string or false when that field is
 * null or not an element.
 */
using System.IO;
using System.Xml;
using System;
using CGUnity;

namespace EvreVia
{
    ///
    /// Xmlファイルの操作用クラス
    /// 基本的な取得と置換。
    /// 情報を保持するクラスではありませんので、ここのデータを使用する場合は別途1データとして定義して置く事
    /// 

    public class BaseXml
    {
        ///
        /// コンストラクタ
        /// 
        public BaseXml()
        {
            // Starting with no document makes IsValid, FindNode and the setters return false until
            // a load or CreateNew succeeds.
            mXmlDoc = null;

            mCurParentNode = null;
            mCurNode = null;
            mCurChildNode = null;
        }

        ///
        /// 閉じる
        /// 
        public void Close()
        {
            mXmlDoc = null;

            mCurParentNode = null;
            mCurNode = null;
            mCurChildNode = null;
        }

        ///
        /// ストリームから読みとる
        /// 
        /// ストリーム(呼出側で閉じること)
        /// 読み込み完了でtrue falseは失敗
        public bool Load(Stream stream)
        {
            // Closing first means a failed load leaves no document and a cleared cursor, and a
            // successful one starts navigation again from the root element.
            Close();

            mXmlDoc = new XmlDocument();
            // A null XmlResolver stops the parser from fetching external DTDs or entities
            // referenced by the input.
            mXmlDoc.XmlResolver = null;
            try
            {
                mXmlDoc.Load(stream);
            }
            catch (Exception e)
            {
                DebugLog.Error(GetType(), e);
                // Closing again on failure discards the partly built document, so IsValid then
                // reports false.
                Close();
                return false;
            }
            return true;
        }
        ///
        /// バイト配列から読みとる
        /// 
        /// バイト配列
        /// 読み込み完了でtrue falseは失敗
        public bool Load(byte[] txtByte)
        {
            Close();
            // A null array returns false only after Close has run, so any document loaded earlier
            // is already gone.
            if (null == txtByte)
            {
                return false;
            }
            mXmlDoc = new XmlDocument();
            mXmlDoc.XmlResolver = null;

            try
            {
                MemoryStream stream = new MemoryStream(txtByte);
                // StreamReader picks the encoding from a byte order mark and falls back to UTF-8
                // when there is none.
                StreamReader txt = new StreamReader(stream);

                mXmlDoc.Load(txt);
            }
            catch (Exception e)
            {
                DebugLog.Error(GetType(), e);
                Close();
                return false;
            }
            return true;
        }
        ///
        /// 文字列から読みとる
        /// 
        /// 文字列
        /// 読み込み完了でtrue falseは失敗
        public bool Load(string txt)
        {
            Close();

            mXmlDoc = new XmlDocument();
            mXmlDoc.XmlResolver = null;
            try
            {
                // LoadXml parses the string itself as markup, not as a file path.
                mXmlDoc.LoadXml(txt);
            }
            catch (Exception e)
            {
                DebugLog.Error(GetType(), e);
                Close();
                return false;
            }
            return true;
        }

        //------------------------- セーブ ---------------------------
        ///
        /// xmlデータをバイト配列にする
        /// 
        /// バイト配列 保存が失敗したらnull
        public byte[] SaveToByte()
        {
            // Returns null rather than an empty array when nothing is loaded, so callers must
            // check before writing the bytes out.
            if (null == mXmlDoc)
            {
                // ドキュメントがnull;
                return null;
            }

            MemoryStream ms = new MemoryStream();

            // Exceptions from Save are not caught here and reach the caller, unlike in Save(path).
            mXmlDoc.Save(ms);

            return ms.ToArray();
        }

        ///
        /// ファイルに保存する
        /// 
        /// パス
        /// 保存完了でtrue falseは失敗
        public bool Save(string path)
        {
            if (null == mXmlDoc)
            {
                // ドキュメントがnull;
                return false;
            }
            try
            {

                // A null encoding makes XmlTextWriter write UTF-8.
                using (XmlTextWriter xw = new XmlTextWriter(path, null))
                {
                    // Output is indented with one tab character per nesting level.
                    xw.Formatting = Formatting.Indented;
                    xw.Indentation = 1;
                    xw.IndentChar = '\t';
                    mXmlDoc.Save(xw);
                    xw.Flush();
                    xw.Close();
                }
            }
            catch (Exception e)
            {
                // Errors such as a bad path are logged and turned into false, and the loaded
                // document stays in memory.
                DebugLog.Error(GetType(), e);
                return false;
            }
            return true;

        }

        public bool CreateNew(string rootName)
        {
            Close();

            mXmlDoc = new XmlDocument();
            // DocumentElement is still null on the new document, so InsertBefore with a null
            // reference node appends the declaration, and the root element then follows it.
            XmlDeclaration xmlDec = mXmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement rootEle = mXmlDoc.DocumentElement;
            mXmlDoc.InsertBefore(xmlDec, rootEle);
            // With an empty rootName the document holds only the declaration. A later AddNode on
            // the cleared cursor then creates the root element.
            if (!string.IsNullOrEmpty(rootName))
            {
                XmlElement root = mXmlDoc.CreateElement(rootName);
                mXmlDoc.AppendChild(root);
            }

            // Always returns true, whether or not a root element was created.
            return true;
        }

        ///
        /// ドキュメントがちゃんと保持できているか？
        /// 
        /// true >OK false NG
        public bool IsValid()
        {
            if (null == mXmlDoc)
                return false;
            // Any child counts, so a document holding only the XML declaration passes this check.
            if (false == mXmlDoc.HasChildNodes)
                return false;
            return true;
        }

        ///
        /// 検索位置を最上位にリセット
        /// 
        public void ResetPos()
        {
            // With all three fields null, the next FindNode starts at the root element.
            Atom_SetNode(null, null, null);
        }
        ///
        /// 現在の検索位置を保ったままResetする
        /// 
        public void ResetCurPos()
        {
            // Keeps the parent but clears current and child, so the next FindNode restarts at the
            // parent's first child, or at the root element when the parent is null.
            Atom_SetNode(mCurParentNode, null, null);
        }
        ///
        /// 子ノードの検索位置をリセット
        /// 
        public void ResetChildPos()
        {
            // Clearing only the child makes the next FindChildNode restart at the current node's
            // first child.
            Atom_SetNode(mCurParentNode, mCurNode, null);
        }
        /// <summary>
        /// ノードをたどって次のノードを探す
        /// </summary>
        /// <returns>
        /// 次の兄弟ノードが存在する
        /// -> true 検索結果で位置変更
        /// 次の兄弟ノードが存在しない
        /// -> false 変更なし
        /// </returns>
        public bool FindNode()
        {
            // With no name, the cursor steps to the very next sibling of any node type, including
            // text and comment nodes.
            return FindNode(null);
        }

        /// <summary>
        /// ノードをたどって次の指定したノードを探す
        /// 指定されたノードまで移動し指定ノードが合った場合移動する
        /// </summary>
        public bool FindNode(string name)
        {
            if (null == mXmlDoc)
            {
                return false;
            }

            // 子ノードが無い場合はNG
            if (false == mXmlDoc.HasChildNodes)
            {
                return false;
            }

            // 移動できるかチェック
            XmlNode resultNode = Atom_FindNode(mCurParentNode, mCurNode, name);
            if (null != resultNode)
            {
                // The parent is recomputed from the result. For the root element it stays null,
                // because the document node above it is not an element.
                Atom_SetNode(Atom_GetParentNode(resultNode), resultNode, null);
                return true;
            }
            // On a miss the cursor is left where it was, so a loop such as while (FindNode(x))
            // ends without losing its position.
            return false;
        }

        /// <summary>
        /// 現在の検索位置をリセットしながら
        /// 目的のノードを探す
        /// </summary>
        /// <param name="name">探すノードの名前</param>
        /// <returns>成功 true 失敗false</returns>
        public bool ResetCPFindNode(string name)
        {
            ResetCurPos();
            // For example, with the parent on an element and the cursor past its second "item",
            // this restarts at that parent's first child and stops at its first "item".
            return FindNode(name);
        }

        /// <summary>
        /// 子ノードをたどって次のノードを探す
        /// </summary>
        /// <returns>
        /// 次の兄弟ノードが存在する
        /// -> ノードを保持 - true
        /// -> NextSibling
        /// </returns>
        public bool FindChildNode()
        {
            return FindChildNode(null);
        }

        /// <summary>
        ///  子ノードをたどって次の指定したノードを探す
        /// </summary>
        /// <returns>
        /// 次の兄弟ノードが存在する
        /// -> ノードを保持 - true
        /// -> NextSibling 
        /// </returns>
        public bool FindChildNode(string name)
        {
            if (null == mXmlDoc)
            {
                return false;
            }
            // 感覚初期化
            if (null == mCurNode)
            {
                // When nothing is current, FindNode() first steps to the next node at the parent
                // level, which is the root element after ResetPos, so children are searched
                // beneath it.
                FindNode();//ここで初期化
            }
            // カレントノードから次を探す
            XmlNode resultNode = Atom_FindNode(mCurNode, mCurChildNode, name);

            if (null != resultNode)
            {
                XmlNode parentNode = resultNode.ParentNode;
                // The cursor is rebuilt around the result: its parent becomes current and the
                // grandparent becomes parent, or null when that is not an element, so the three
                // fields stay one level apart.
                Atom_SetNode(Atom_GetParentNode(parentNode), parentNode, resultNode);
                return true;
            }

            return false;
        }
        /// <summary>
        /// 一段下に進入
        /// </summary>
        /// <returns>
        /// true OK false NG
        /// </returns>
        public bool IntoNode()
        {
            // Only an element can be entered. The old child becomes current and the old current
            // becomes parent. If no child was selected, current becomes null and the next FindNode
            // starts at the new parent's first child.
            if (null != mCurNode && XmlNodeType.Element == mCurNode.NodeType)
            {
                Atom_SetNode(mCurNode, mCurChildNode, null);
                return true;
            }

            if (null != mCurNode)
            {
                DebugLog.Error(GetType(), "can not into Node: " + mCurNode.NodeType);
            }
            else
            {
                DebugLog.Error(GetType(), "cur node is null");
            }
            return false;
        }

        /// <summary>
        /// 一段上に戻る
        /// </summary>
        /// <returns>
        /// true OK false NG
        /// </returns>
        public bool OutNode()
        {
            // Going up makes the old parent current and the old current the selected child, so an
            // IntoNode right after returns to the same current node.
            if (null != mCurParentNode)
            {
                Atom_SetNode(Atom_GetParentNode(mCurParentNode), mCurParentNode, mCurNode);
                return true;
            }
            else if (null != mCurNode)
            {
                // Without a stored parent, the level is derived from the current node. For the
                // root element both lookups give null, which leaves no current node and the root
                // element as the selected child.
                XmlNode parent = Atom_GetParentNode(mCurNode);
                XmlNode parentParent = Atom_GetParentNode(parent);
                Atom_SetNode(parentParent, parent, mCurNode);
                return true;
            }

            return false;
        }

        ///
        /// 現在指しているノードの名前を取得
        /// 
        /// 名前 存在しなければ""
        public string GetNodeName()
        {
            return Atom_GetNodeName(mCurNode);
        }
        ///
        /// 現在指しているノードの子の名前を取得
        /// 
        public string GetChildNodeName()
        {
            return Atom_GetNodeName(mCurChildNode);
        }
        ///
        /// 現在指しているノードのデータを取得
        /// 
        public string GetData()
        {
            return Atom_GetData(mCurNode);
        }

        ///
        /// 現在指しているノードの子のデータを取得
        /// 
        public string GetChildData()
        {
            return Atom_GetData(mCurChildNode);
        }

        ///
        /// 現在指しているノードのアトリビュートを取得
        /// 
        /// アトリビュート。取得できなければ""
        public string GetAttrib(string attr)
        {
            return Atom_GetAttrib(mCurNode, attr);
        }
        public string GetRootAttrib(string attr)
        {
            // Reads straight from the root element, ignoring the cursor. GetAttribute yields an
            // empty string when the attribute is absent.
            return this.mXmlDoc.DocumentElement.GetAttribute(attr);
        }
        ///
        /// 現在指しているノードの子のアトリビュートを取得
        /// 
        /// アトリビュート。取得できなければ""
        public string GetChildAttrib(string attr)
        {
            return Atom_GetAttrib(mCurChildNode, attr);
        }


        ///
        /// 現在指しているノードの親のアトリビュートを取得
        /// 
        /// アトリビュート。取得できなければ""
        public string GetParentAttrib(string attr)
        {
            return Atom_GetAttrib(mCurParentNode, attr);
        }

        ///
        /// 現在指しているノードにデータをセット
        /// 
        /// データ
        /// 失敗したらfalse
        public bool SetData(string data)
        {
            return Atom_SetData(mCurNode, data);
        }

        ///
        /// 現在指しているノードの子にデータをセット
        /// 
        /// データ
        /// 失敗したらfalse
        public bool SetChildData(string data)
        {
            return Atom_SetData(mCurChildNode, data);
        }

        ///
        /// 現在指しているノードにアトリビュートのセット
        /// 
        /// アトリビュートの名前
        /// データ
        /// 失敗したらfalse
        public bool SetAttrib(string name, string data)
        {
            return Atom_SetAttrib(mCurNode, name, data);
        }

        ///
        /// 現在指しているノードの子にアトリビュートのセット
        /// 
        /// アトリビュートの名前
        /// データ
        /// 失敗したらfalse
        public bool SetChildAttrib(string name, string data)
        {
            return Atom_SetAttrib(mCurChildNode, name, data);
        }

        ///
        /// 現在指しているノードの親にアトリビュートのセット
        /// 
        /// アトリビュートの名前
        /// データ
        /// 失敗したらfalse
        public bool SetParentAttrib(string name, string data)
        {
            return Atom_SetAttrib(mCurParentNode, name, data);
        }

        ///
        /// 現在指しているノードにデータを加える
        /// 
        /// 追加するノードの名前
        /// 失敗したらfalse
        public bool AddNode(string name)
        {
            // The empty string still gives the new element an empty text child.
            return AddNode(name, string.Empty);
        }
        ///
        /// 現在指しているノードにデータを加える
        /// 
        /// 追加するノードの名前
        /// 追加するノードのデータ
        /// 失敗したらfalse
        public bool AddNode(string name, string data)
        {
            return Atom_AddNode(name, data);
        }


        //////////////////////////////////////////////////////////////////
        // 不純品
        //////////////////////////////////////////////////////////////////
        private XmlNode Atom_GetParentNode(XmlNode node)
        {
            XmlNode parentNode = null;
            if (null != node)
            {
                // Only element parents are returned. The document node, which is the root
                // element's parent, maps to null, so the cursor never climbs above the root
                // element.
                parentNode = node.ParentNode;
                if (null != parentNode)
                {
                    if (XmlNodeType.Element != parentNode.NodeType)
                    {
                        parentNode = null;
                    }
                }
            }

            return parentNode;
        }

        private XmlNode Atom_FindNode(XmlNode parentNode, XmlNode node, string name)
        {
            // The search starts at the sibling after node when one is given, else at the first
            // child of parentNode, else at the root element.
            if (null != node)
            {
                node = node.NextSibling;
            }
            // 初期化
            else if (null != parentNode)
            {
                XmlNodeList childList = parentNode.ChildNodes;
                if (null != childList && 0 < childList.Count)
                {
                    node = childList[0];
                }
            }
            else
            {
                node = mXmlDoc.DocumentElement;
            }

            // With no name, the starting node is returned as it is, which may be null or a text
            // node.
            if (string.IsNullOrEmpty(name))
            {
                return node;
            }

            // The scan includes the starting node and compares Name exactly. For <a/><b/><a/> with
            // node on the first a and name "a", the scan starts at b and returns the second a.
            while (null != node)
            {
                if (node.Name == name)
                {
                    return node;
                }
                node = node.NextSibling;
            }
            return null;

        }

        private void Atom_SetNode(XmlNode nodeParent, XmlNode node, XmlNode nodeChild)
        {
            // Every cursor move passes through here, so all three fields are always replaced
            // together.
            mCurParentNode = nodeParent;
            mCurNode = node;
            mCurChildNode = nodeChild;
        }
        private string Atom_GetNodeName(XmlNode node)
        {
            if (null == node)
                return string.Empty;
            // Non-element nodes such as text or comments report an empty name rather than their
            // node name.
            if (XmlNodeType.Element != node.NodeType)
                return string.Empty;

            return node.Name;
        }
        private string Atom_GetData(XmlNode node)
        {
            if (null == node)
                return string.Empty;
            // A leaf element with no text also gives an empty string, the same result as a missing
            // node.
            if (false == node.HasChildNodes)
                return string.Empty;
            // 値を返す
            if (XmlNodeType.Element != node.NodeType)
                return string.Empty;

            // InnerText joins all descendant text, so for <a>x<b>y</b></a> this returns "xy".
            return node.InnerText;
        }

        private string Atom_GetAttrib(XmlNode node, string attr)
        {
            if (null == node)
                return string.Empty;
            if (XmlNodeType.Element != node.NodeType)
                return string.Empty;
            XmlAttributeCollection collect = node.Attributes;
            if (null == collect)
                return string.Empty;

            XmlAttribute attrX = collect[attr];
            if (null != attrX)
            {
                return attrX.Value;
            }
            else
            {
                return string.Empty;
            }
        }

        private bool Atom_SetData(XmlNode node, string data)
        {
            // Setting InnerText replaces all children of the node with one text node, so any child
            // elements under it are removed. No element-type check is made here.
            if (null == node)
                return false;

            // 値を変える
            node.InnerText = data;
            return true;
        }

        private bool Atom_SetAttrib(XmlNode node, string attrName, string data)
        {
            if (null == mXmlDoc)
                return false;
            if (null == node)
                return false;
            if (XmlNodeType.Element != node.NodeType)
                return false;

            // SetNamedItem replaces an existing attribute with the same name, so setting it twice
            // keeps only the last value.
            XmlAttribute attr = mXmlDoc.CreateAttribute(attrName);
            attr.Value = data;
            node.Attributes.SetNamedItem(attr);
            return true;
        }

        private bool Atom_AddNode(string name, string data)
        {
            if (null == mXmlDoc)
                return false;

            XmlElement node = mXmlDoc.CreateElement(name);
            // The text child is added even when data is empty, so the element has content rather
            // than being empty.
            node.AppendChild(mXmlDoc.CreateTextNode(data));

            // When there is a current node, the new element is added as the last sibling of that
            // node, not as its child.
            if (null != mCurNode)
            {
                XmlNode parent = mCurNode.ParentNode;
                // When current is the root element its parent is the document, and a second root
                // element is refused with false.
                if (mXmlDoc == parent)
                {
                    // 上の方はいじれません
                    return false;
                }
                if (null != parent)
                {
                    parent.AppendChild(node);
                    // The new element becomes current with its parent recomputed, so repeated
                    // AddNode calls append siblings in order.
                    Atom_SetNode(Atom_GetParentNode(node), node, null);
                }
            }
            else if (null != mCurParentNode)
            {
                // With no current node but a parent, the element becomes that parent's last child,
                // as after IntoNode on an element with no child selected.
                mCurParentNode.AppendChild(node);
                Atom_SetNode(mCurParentNode, node, null);
            }
            else
            {
                // A new root element is accepted only when the document has none, as after
                // CreateNew with an empty name.
                if (null != mXmlDoc.DocumentElement)
                {
                    // 上の方はいじれません
                    return false;
                }
                mXmlDoc.AppendChild(node);
                Atom_SetNode(null, node, null);
            }

            return true;
        }

        //////////////////////////////////////////////////////////////////
        // メンバ変数
        //////////////////////////////////////////////////////////////////
        protected XmlDocument mXmlDoc; // ドキュメント

        // ポインタ
        private XmlNode mCurParentNode; // 現在一緒の階層で指しているノード
        /// <summary>
        /// mCurNode is the cursor position, mCurParentNode its element parent (null at the root
        /// level), and mCurChildNode a selected child of mCurNode. A null field makes the next
        /// search start at the beginning of that level.
        /// </summary>
        private XmlNode mCurNode; // 現在指しているノード
        private XmlNode mCurChildNode; // 現在指しているノードの子ども
    }
}
