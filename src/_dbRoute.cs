/*
 * Declares plain route records with public fields and no behaviour: nodes with a continent id,
 * three floats and an x, y, z offset; links holding srcid, dstid and material numbers; and paths
 * with a view name, a useLink flag and a node list.
 */
#pragma warning disable 0618

using UnityEngine;
using System.Collections.Generic;

using STRING = System.String;


public class _entityRouteNode {
    public int id;
    public STRING continentid;
    public float h;
    public float n;
    public float w;
    public float offsetx;
    public float offsety;
    public float offsetz;

    public _entityRouteNode() { ; }
}

public class _entityRouteLink {
    public int id;
    public int srcid;
    public int dstid;
    public int material;

    public _entityRouteLink() { ; }
}

public class _entityRoutePath {
    public int id;
    public STRING viewName;
    public bool useLink;
    /// <summary>
    /// Node ids are kept as strings here, while _entityRouteNode.id is an int.
    /// </summary>
    public List<STRING> nodes = new List<STRING>();

    public _entityRoutePath() { ; }
}
