/*
 * NGUI object task that loads a fixed light-effect prefab and, once it is created, puts its
 * particle systems in draw order around the panel that holds it.
 */
using UnityEngine;

namespace eui.effect
{
	public class Effect_Hikari_UI : nguiObjectTask
	{
		/// <summary>
		/// Both parameters marked NOT_USE are ignored: the prefab name is fixed and OnNewTask is
		/// always the callback.
		/// </summary>
		public override void Initialize(	euiLayoutBase scene, string prefabName_NOT_USE_PLEASE_SET_NULL, int priority, nguiObjectTask.OnNew onNew_NOT_USE_PLEASE_SET_NULL = null)
		{
			base.Initialize( scene, "ef_item_hikari_ui", priority, this.OnNewTask );
		}
		/// <summary>
		/// Sorts the particles around the parent panel's render queue. Ones named in frontNames draw just
		/// in front of it, and all others draw just behind it.
		/// </summary>
		private void OnNewTask( nguiObject newTask, GameObject parent )
		{
			// Stays 0 when there is no parent or no UIPanel on it or its ancestors. With a
			// startingRenderQueue of 3000, hikari_jyuji gets 3001 and every other particle 2999;
			// names must match exactly.
			int parentRenderQueue = 0;
			
			if( parent != null )
			{
				UIPanel pannel = parent.GetComponentInParent<UIPanel>();
				if( pannel != null )
				{
					parentRenderQueue = pannel.startingRenderQueue;
				}
			}
			
			string[] frontNames = new string[] { "hikari_jyuji" };

			ParticleSystem[] ptcls = newTask.gameObject.GetComponentsInChildren<ParticleSystem>( true );
			int frontNameCount = frontNames.Length;
			int partsCount = ptcls.Length;
			for( int i = 0; i < partsCount; i++ )
			{
				ParticleSystem ptcl = ptcls[ i ];
				if( ptcl != null )
				{
					bool frontFlag = false;
					for( int j = 0; j < frontNameCount; j++ )
					{
						string frontName = frontNames[ j ];
						
						if( ptcl.name == frontName )
						{
							frontFlag = true;
							break;
						}
					}
					
					if( frontFlag )
						ptcl.renderer.material.renderQueue = parentRenderQueue + 1;
					else
						ptcl.renderer.material.renderQueue = parentRenderQueue - 1;
				}
			}
		}
	}
}
