// Stand-in for the Unity engine: UnityEngine.LayerMask, layer bits, and the project's layer names as a fixed table.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		// Unity's built-in layers, then the layers the game names (user layers from 8;
		// the code casts rays on 8 for the terrain and 9 for objects).
		private static readonly string[] s_names = new string[32]
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"terrain", "object", "ui", "ui_3d", "ui_after3d", "hidden", "capture", "terrain_tree",
			"sub0_scene", "sub1_scene", "sub2_scene", "sub3_scene", "sub4_scene", "", "", "",
			"", "", "", "", "", "", "", "",
		};

		private int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int( LayerMask mask ) { return mask.m_Mask; }

		public static implicit operator LayerMask( int intVal )
		{
			LayerMask mask;
			mask.m_Mask = intVal;
			return mask;
		}

		public static string LayerToName( int layer )
		{
			if( layer < 0 || layer >= 32 ) {
				return "";
			}
			return s_names[layer];
		}

		// -1 for a name no layer has, as Unity answers.
		public static int NameToLayer( string layerName )
		{
			if( string.IsNullOrEmpty( layerName ) ) {
				return -1;
			}
			for( int i = 0; i < 32; i++ ) {
				if( s_names[i] == layerName ) {
					return i;
				}
			}
			return -1;
		}

		public static int GetMask( params string[] layerNames )
		{
			int mask = 0;
			foreach( string name in layerNames ) {
				int layer = NameToLayer( name );
				if( layer != -1 ) {
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}
}
