using System;

namespace CfgEditor
{
    /// <summary>
    /// Data kept in the Tag of every node of the settings tree
    /// </summary>
    public class TreeNodeTag
    {
        private NodeType mType = NodeType.UNKNOWN;
        private int mDataIndex = -1;
        private bool mNewnode = false;

        /// <summary>
        /// Kind of the node
        /// </summary>
        public NodeType Type
        {
            get { return mType; }
            set { mType = value; }
        }

        /// <summary>
        /// Index of the node's indexed data; -1 for a node that has none (e.g. a PARENT node)
        /// </summary>
        public int DataIndex
        {
            get { return mDataIndex; }
            set { mDataIndex = value; }
        }

        /// <summary>
        /// True for a node added in this session and not yet saved
        /// </summary>
        public bool Newnode
        {
            get { return mNewnode; }
            set { mNewnode = value; }
        }
    }
}
