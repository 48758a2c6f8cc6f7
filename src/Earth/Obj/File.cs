/*
 * Looks up an object kind by ID: GetInfo builds a bundle file name from the kind's path, first LOD
 * prefab and ".unity3d"; GetImageInfo returns its image, or the ID itself when unknown.
 */
using UnityEngine;

namespace Earth.Obj
{
	public static class File
	{
		public static bool GetInfo(string objId, out string filename, out string prefabname)
		{
			if (!string.IsNullOrEmpty(objId))
			{
				objKind entity = dbObjKind.instance.Get(objId);
				if(entity != null)
				{
					prefabname = entity.lodPrefab[0];
					filename = entity.path + prefabname + ".unity3d";
					return !string.IsNullOrEmpty(filename) && !string.IsNullOrEmpty(prefabname);
				}
			}
			filename = null;
			prefabname = null;
			return false;
		}

		public static string GetImageInfo(string objId)
		{
			objKind entity = dbObjKind.instance.Get(objId);
			if(entity == null)
			{
				return objId;
			}

			return entity.image;
		}
	}
}
