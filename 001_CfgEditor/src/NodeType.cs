using System;

namespace CfgEditor
{
    /// <summary>
    /// Kinds of nodes in the settings tree
    /// </summary>
    public enum NodeType
    {
        /// <summary>Not known</summary>
        UNKNOWN,
        /// <summary>The root and every ordinary section</summary>
        PLUGIN,
        /// <summary>An IndexedData container</summary>
        PARENT,
        /// <summary>A local application under DefaultHandleApplication</summary>
        APPLICATION,
        /// <summary>A DefaultHandler[n] node</summary>
        DEFAULTDATA,
        /// <summary>Any other indexed child</summary>
        LOOPBACKDATA,
        /// <summary>A button handler under an application</summary>
        BUTTONHANDLER
    }
}
