/*
 * Defines the JSON shapes for map objects, route nodes, route links and route paths, each a
 * jsonParser subclass whose public fields become the JSON keys through reflection. Each static
 * Serialize copies a runtime entity into a fresh instance and returns its JSON text. The
 * constructors that take a dictionary or a string fill the fields back from JSON. A field the
 * source leaves unset keeps its default in the output, and an int id of zero is left out.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Reflection.Obfuscation(Exclude=true)]
public class json2ObjMap : jsonParser{
    /// <summary>
    /// Field names are the JSON keys, so renaming a field changes the format that is read and
    /// written.
    /// </summary>
    public  string  id=string.Empty;
    public  string  objKind=string.Empty;
    /// <summary>
    /// This default stays when a parsed document lacks the key, because Deserialize overwrites only
    /// the fields it finds.
    /// </summary>
    public  string  planetId="prepro";
    public  string  continentId=string.Empty;
    public  string  areaId="global";
    public  float   tx=0;
    public  float   ty=0;
    public  float   tz=0;
    public  float   rx=0;
    public  float   ry=0;
    public  float   rz=0;
    public  int     labelKind=0;
    public  string  labelId=string.Empty;
    public  int     labelMin=0;
    public  int     labelMax=0;
    public  int     discovery=6;
    public int      routeNodeId=0;
    public int      routePathId=0;
    public float    speed=0.0f;
    public float    height=0.0f;
    /// <summary>
    /// Booleans are written as 1 or 0, and any value above 0 reads back as true.
    /// </summary>
    public bool     roundTrip=false;
    public bool     loop=false;
    /// <summary>
    /// A null or empty string such as this default is written as JSON null.
    /// </summary>
    public string   bgId=null;
    public int      camp=0;
    public bool     facility=false;
    
    public json2ObjMap(){
    }
    //-------------------------------------------------------------------------------------
    public json2ObjMap(Dictionary<string,object>dic):base(dic){
    }
    //-------------------------------------------------------------------------------------
    public json2ObjMap(string text):base(text){
    }
    //-------------------------------------------------------------------------------------
    public Vector3   position{
        get{ return new Vector3( tx, ty, tz);}
    }
    //-------------------------------------------------------------------------------------
    public Vector3   rotation{
        get{ return new Vector3( rx, ry, rz);}
    }
    //-------------------------------------------------------------------------------------
    static public string Serialize(objMap obj){
        // Rotation comes from rot and discovery from discovery_master; every other field copies
        // the matching member of objMap.
        json2ObjMap item = new json2ObjMap(){
            id              = obj.id,
            objKind         = obj.kind,
            planetId        = obj.planetid,
            continentId     = obj.continentid,
            areaId          = obj.areaid,
            // <GAMETUNE-1355>　初期配置をセーブするように
            // <GAMETUNE-1939>　動くオブジェクトだった場合は、posInitialをセーブするように
            tx              = obj.posInitial.x,
            ty              = obj.posInitial.y,
            tz              = obj.posInitial.z,
            rx              = obj.rot.x,
            ry              = obj.rot.y,
            rz              = obj.rot.z,
            labelKind       = obj.labelkind,
            labelId         = obj.labelid,
            labelMin        = obj.labelmin,
            labelMax        = obj.labelmax,
            discovery       = obj.discovery_master,
            routeNodeId     = obj.routenodeid,
            routePathId     = obj.routepathid,
            speed           = obj.speed,
            height          = obj.height,
            roundTrip       = obj.roundtrip,
            loop            = obj.loop,
            bgId            = obj.bgid,
            camp            = obj.camp,
            facility        = obj.facility,
        };
        return item.Serialize();
    }
    //-------------------------------------------------------------------------------------
    static public string Serialize(string id){
        // Only id is set; every other field keeps its default and is still written, for example
        // areaId as "global".
        json2ObjMap item = new json2ObjMap(){
            id              = id,
        };
        return item.Serialize();
    }
}


[System.Reflection.Obfuscation(Exclude=true)]
public class json2RouteNode : jsonParser{
    //-------------------------------------------------------------------------------------
    public int    id=0;
    public string continentId=string.Empty;
    public string areaId="global";
    public float  n=0;
    public float  w=0;
    public float  h=0;
    public float  x=0;
    public float  y=0;
    public float  z=0;

    public json2RouteNode(){
    }
    //-------------------------------------------------------------------------------------
    public json2RouteNode(Dictionary<string,object>dic):base(dic){
    }
    //-------------------------------------------------------------------------------------
    public json2RouteNode(string text):base(text){
    }
    
    //-------------------------------------------------------------------------------------
    static public string Serialize(_entityRouteNode value){
        // The id goes through ToString and int.Parse, so an id whose text is not an integer throws
        // FormatException. areaId is not copied and stays "global", and x, y, z take the node's
        // offsets.
        json2RouteNode item = new json2RouteNode(){
            id 	= int.Parse( value.id.ToString() ),
            continentId = value.continentid,
            n 	= value.n,
            w 	= value.w,
            h 	= value.h,
            x 	= value.offsetx,
            y 	= value.offsety,
            z 	= value.offsetz
        };
        return item.Serialize();
    }
}



[System.Reflection.Obfuscation(Exclude=true)]
public class json2RouteLink : jsonParser{
    public int    id=0;
    public int    srcId=0;
    public int    dstId=0;
    public int    material=0;
    public float  distance=0.0f;

    public json2RouteLink(){
    }
    //-------------------------------------------------------------------------------------
    public json2RouteLink(Dictionary<string,object>dic):base(dic){
    }
    //-------------------------------------------------------------------------------------
    public json2RouteLink(string text):base(text){
    }
    
    //-------------------------------------------------------------------------------------
    static public string Serialize(_entityRouteLink value, bool forceSerialize = false){
    	// Without forceSerialize, both end nodes must exist in dbRoute or null is returned. The
    	// distance is the straight length between their n, w, h positions converted by Nwh2Xyz;
    	// for example, points (0,0,0) and (3,4,0) give 5. With forceSerialize, the lookup is
    	// skipped and distance stays 0.
    	float dist = 0.0f;
    	//既存リンク対応
    	if(!forceSerialize){
    		_entityRouteNode n_src = SingletonMonoBehaviour<dbRoute>.instance.GetNode( value.srcid );
    		_entityRouteNode n_dst = SingletonMonoBehaviour<dbRoute>.instance.GetNode( value.dstid );
    		if (n_src == null || n_dst == null) {
				return null;
    		}
    		Vector3 a = JsonParseUtil.Nwh2Xyz( n_src.n, n_src.w, n_src.h);
            Vector3 b = JsonParseUtil.Nwh2Xyz( n_dst.n, n_dst.w, n_dst.h);
            Vector3 c = b-a;
            dist = c.magnitude;
        }
    
        json2RouteLink item = new json2RouteLink(){
            id          = value.id,
            srcId       = value.srcid,
            dstId       = value.dstid,
            material    = value.material,
            distance    = dist
        };
        return item.Serialize();
    }
}


[System.Reflection.Obfuscation(Exclude=true)]
public class json2RoutePath : jsonParser{
    public int    id=0;
    public string viewName=string.Empty;
    public bool useLink=false;
    /// <summary>
    /// Deserialize stores the dictionary's own list object here, and Serialize writes it through
    /// ConvertList.
    /// </summary>
    public List<object>     nodes;
    
    public json2RoutePath(){
    }
    //-------------------------------------------------------------------------------------
    public json2RoutePath(Dictionary<string,object>dic):base(dic){
    }
    //-------------------------------------------------------------------------------------
    public json2RoutePath(string text):base(text){
    }
    
    //-------------------------------------------------------------------------------------
    static public string Serialize(_entityRoutePath value){
        // The id is parsed from its text the same way as in json2RouteNode.Serialize.
        json2RoutePath item = new json2RoutePath(){
            id    = int.Parse( value.id.ToString() ),
            viewName = value.viewName,
            useLink = value.useLink
        };
        
        item.nodes = new List<object>();
        // Node ids arrive as strings, and entries that do not parse as int are dropped; for
        // example, "12","x","7" gives [12,7]. They are stored as boxed ints, so ConvertList writes
        // them as bare numbers.
        for(int ii=0;ii<value.nodes.Count;ii++){
            int nid=0;
            if(int.TryParse( value.nodes[ii], out nid)  ){
                item.nodes.Add( nid );
            }
        }
        return item.Serialize();
    }
}
