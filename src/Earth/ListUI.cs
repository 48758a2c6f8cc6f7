/*
 * Builds list panels and finds list items from UI objects. The Create overloads all funnel into
 * the render-queue version: a scene supplies its render queue, and a bare parent supplies the
 * scene found on it or its ancestors. That version creates a layered GameObject under the parent,
 * adds the panel component and hands it the list settings. GetItem climbs the transform hierarchy
 * to the nearest list item component.
 */
using UnityEngine;

namespace Earth {
	public static class ListUI {
		public delegate void OnDispIn(  Transform trans, int index );
		public delegate void OnDispOut( Transform trans, int index );





		/// <summary>
		/// Returns null when parent or info is null, and an empty name becomes "ListPanel". The
		/// render queue also picks the object's layer. Settings runs right after AddComponent, so
		/// the panel is configured before the caller gets it.
		/// </summary>
		static public T Create<T>( 
			string							name,
			Transform						parent,
			global::nguiListInfo			info,
			int								renderQueue ) where T : global::euiListPanelInterface {
			if ( parent == null ) {
				return null;
			}
			if ( info == null ) {
				return null;
			}
			if ( string.IsNullOrEmpty( name ) ) {
				name = "ListPanel";
			}

			int layer = global::euiRenderQueue.ToLayer( renderQueue );
			GameObject panelObject = global::SingletonMonoBehaviour<global::nguiMng>.instance.CreateGameObject( name, layer );

			
			global::uiUtil.SetParent( panelObject.transform, parent );

			// 追加
			T panel		= panelObject.AddComponent<T>();
			

			// 設定
			panel.Settings( info, renderQueue );
			
			return panel;
		}

		static public T Create<T>( 
			string							name,
			Transform						parent,
			global::nguiListInfo			info,
			global::euiScene				scene ) where T : global::euiListPanelInterface {
			if ( scene == null ) {
				return null;
			}
			return Create<T>( name, parent, info, scene.renderQueue );
		}

		static public T Create<T>( 
			string							name,
			Transform						parent,
			global::nguiListInfo			info ) where T : global::euiListPanelInterface {
			if ( parent == null ) {
				return null;
			}
			
			// Looks on the parent first, then on its ancestors; when no scene is found, the call
			// chain returns null.
			global::euiScene scene = parent.GetComponent<global::euiScene>();
			if ( scene == null ) {
				scene = parent.GetComponentInParent<global::euiScene>();
			}

			return Create<T>( name, parent, info, scene );
		}


		static public global::nguiListPanel Create(
			string							name,
			Transform						parent,
			global::nguiListInfo			info,
			int								renderQueue ) {
			return Create<global::nguiListPanel>( name, parent, info, renderQueue );
		}

		static public global::nguiListPanel Create(
			string							name,
			Transform						parent,
			global::nguiListInfo			info,
			global::euiScene				scene ) {
			return Create<global::nguiListPanel>( name, parent, info, scene );
		}

		static public global::nguiListPanel Create(
			string							name,
			Transform						parent,
			global::nguiListInfo			info ) {
			return Create<global::nguiListPanel>( name, parent, info );
		}







		/// <summary>
		/// Starts at trans itself and walks up parent by parent, returning the first T found, or
		/// null once it passes the root.
		/// </summary>
		static public T GetItem<T>( Transform trans ) where T : global::nguiListItem {
			if ( trans != null ) {
				T item = null;
				
				while ( trans != null ) {
					item = trans.GetComponent<T>();
					if ( item != null ) {
						return item;
					}
					trans = trans.parent;
				}
			}
			
			return null;
		}

		static public T GetItem<T>( Transform trans, string path ) where T : global::nguiListItem {
			if ( trans != null ) {
				if ( string.IsNullOrEmpty( path ) ) {
					return GetItem<T>( trans );
				} else {
					// The search climbs from the child at path, not from trans; a missing child
					// gives null.
					return GetItem<T>( trans.FindChild( path ) );
				}
			}
			
			return null;
		}

		static public T GetItem<T>( GameObject obj ) where T : global::nguiListItem {
			if ( obj != null ) {
				return GetItem<T>( obj.transform );
			}
			
			return null;
		}
		
	}
}
