/*
 * Serializable table-of-contents entry that points to its parent through parent_id and carries
 * scenario, level, content type, completion state and ordering data. requireInternetConnection is
 * derived from the content type and is true for competition, leaderboard, video, PDF and weblink
 * entries. Clone copies every field into a new instance, and ToString builds a multi-line text
 * dump for logging.
 */
using Beltato;
using System;
using UnityEngine;

[System.Serializable]
public class TOCVO : System.ICloneable
{
    public int              id;
    public int              parent_id;
    public int              scenario;
    public int              level;
    public string           title;
    public ModeType         mode;    // Corresponds to Beltato.ModeType
    public ContentType      type;
    public string           content;
    public TOCVOStateType   completionState;

    public int              numOrder;

    public string           region;
    public string           product;
    public string           feature;

    /// <summary>
    /// Computed on each read rather than stored, so it follows any change to type and is not
    /// serialized as a field of its own.
    /// </summary>
    public bool                                 requireInternetConnection
    {
        get
        {
            return type == ContentType.COMPETITION  ||
                   type == ContentType.LEADERBOARDS ||
                   type == ContentType.VIDEO        ||
                   type == ContentType.PDF          ||
                   type == ContentType.WEBLINK;
        }
    }


    public enum TOCVOStateType
    {
        NOT_FINISHED,
        HALF_FINISHED,
        FINISHED
    }

    /// <summary>
    /// A new field has to be added here as well, or clones will carry its default value.
    /// </summary>
    public object Clone()
    {
        TOCVO newVO = new TOCVO
        {
            id              = id,
            parent_id       = parent_id,
            scenario        = scenario,
            level           = level,
            title           = title,
            mode            = mode,
            type            = type,
            content         = content,
            completionState = completionState,

            numOrder        = numOrder,

            region          = region,
            product         = product,
            feature         = feature,
        };

        return newVO;
    }

    public override string ToString()
    {
        // Placeholders index the argument list, so title ({2}) appears in the header and again on
        // its own line, and the second line labelled content prints completionState ({5}).
        return string.Format("[TOCVO] {2}" +
                             "\nscenario: {0}" +
                             "\nlevel: {1}" +
                             "\ntitle: {2}" +
                             "\ntype: {3}" +
                             "\ncontent: {4}" +
                             "\ncontent: {5}" +
                             "\nnumOrder: {6}" +
                             "\nregion: {7}" +
                             "\nmode: {8}" +
                             "\nparent_id: {9}" +
                             "\nid: {10}",
                             scenario, level, title, type, content, completionState, numOrder, region, mode, parent_id, id);
    }
}
