using System;

namespace CfgEditor
{
    /// <summary>
    /// Value types of the items of the XML definitions
    /// </summary>
    public enum ITEM_TYPE
    {
        UNKNOWN,
        INTEGER,
        STRING,
        FLOAT,
        VALUES,
        PLUGIN,
        FRIENDLYNAME,
        CAMERA,
        VIRTUALKEY,
        COMPORT,
        PREFIX,
        FILE,
        DIRECTORY,
        RANGEPAIR
    }
}
