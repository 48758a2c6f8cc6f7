/*
 * Pools objects made by the caller-supplied Events callbacks, moving them between an unused list
 * and a used list. The constructor pre-creates objects, which also wait in initializeList until
 * WaitInitializeLoading sees every one loaded. It then fires onLoaded for each and drops that
 * list, so callers poll until it returns false. Use hands out the first unused object and UnUse
 * takes it back, each firing its callback. Dispose fires onDispose once per object and nulls the
 * lists.
 */
namespace Earth
{
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

	public class ObjectPool<ManageObject> : System.IDisposable
		where ManageObject : ObjectPoolInterface.IManageObject
	{
		/// <summary>
		/// Non-null only while created objects are waiting to load; becoming null marks the pool as
		/// initialized.
		/// </summary>
		private List<ManageObject> initializeList;
		private Events events;

		public ObjectPool(int initializeCount, Events events)
		{
			this.unUsedList = new List<ManageObject>();
			this.usedList = new List<ManageObject>();
			this.events = events;

			// A count of zero or less creates nothing, leaves initializeList null, and so makes
			// the pool count as initialized at once.
			if (0 < initializeCount)
			{
				this.AddInstance(initializeCount);
			}
		}

		/// <summary>利用可能オブジェクトリスト</summary>
		public List<ManageObject> unUsedList { get; private set; }

		/// <summary>使用中オブジェクトリスト</summary>
		public List<ManageObject> usedList { get; private set; }

		public bool WaitInitializeLoading()
		{
			if (this.IsInitialized())
			{
				return false;
			}

			// If any object is still loading, returns true without firing onLoaded, so onLoaded
			// runs in one pass only after all objects are loaded.
			for (int i = 0; i < this.initializeList.Count; ++i)
			{
				if (this.initializeList[i].IsLoadedManageObject() == false)
				{
					return true;
				}
			}

			for (int i = 0; i < this.initializeList.Count; ++i)
			{
				this.events.onLoaded(this.initializeList[i]);
			}

			this.initializeList.Clear();
			this.initializeList = null;

			return false;
		}
		public bool IsInitialized()
		{
			// After Dispose all lists are null, so this returns false.
			return ((this.initializeList == null) && ((this.usedList != null) || (this.unUsedList != null)));
		}

		/// <summary>利用可能オブジェクトから使用中オブジェクトに移動して返す</summary>
		/// <returns>ManageObject</returns>
		public ManageObject Use()
		{
			// An empty pool returns default rather than creating an object, and fires no callback;
			// objects still loading can be handed out.
			if (this.unUsedList.Count == 0)
			{
				return default(ManageObject);
			}

			ManageObject rentalObject = this.unUsedList[0];
			this.unUsedList.Remove(rentalObject);
			this.usedList.Add(rentalObject);
			this.events.onUse(rentalObject);

			return rentalObject;
		}
		/// <summary>使用中オブジェクトから利用可能オブジェクトに移動する</summary>
		/// <param name="rentalObject">利用可能オブジェクトに移動させるオブジェクト</param>
		public void UnUse(ManageObject rentalObject)
		{
			// Objects that are not in use are ignored, so a second UnUse does not add duplicates
			// to unUsedList.
			if (this.usedList.Contains(rentalObject) == false)
			{
				return;
			}

			this.usedList.Remove(rentalObject);
			this.unUsedList.Add(rentalObject);
			this.events.onUnUse(rentalObject);
		}
		private void AddInstance(int count)
		{
			if (this.initializeList == null)
			{
				this.initializeList = new List<ManageObject>();
			}

			for (int i = 0; i < count; i++)
			{
				// Each new object goes into both initializeList and unUsedList, so it can be
				// handed out before it finishes loading.
				ManageObject createdObject = this.events.onCreate();
				this.initializeList.Add(createdObject);
				this.unUsedList.Add(createdObject);
			}
		}

		/// <summary>
		/// Objects still loading sit in both initializeList and one of the other lists, so
		/// onDispose runs for them only through the other lists.
		/// </summary>
		public void Dispose()
		{
			if (this.initializeList != null)
			{
				for (int i = 0; i < this.initializeList.Count; ++i)
				{
					if (this.usedList.Contains(this.initializeList[i]) == false && this.unUsedList.Contains(this.initializeList[i]) == false)
					{
						this.events.onDispose(this.initializeList[i]);
					}
				}
				this.initializeList = null;
			}
			if (this.usedList != null)
			{
				for (int i = 0; i < this.usedList.Count; ++i)
				{
					this.events.onDispose(this.usedList[i]);
				}
				this.usedList = null;
			}
			if (this.unUsedList != null)
			{
				for (int i = 0; i < this.unUsedList.Count; ++i)
				{
					this.events.onDispose(this.unUsedList[i]);
				}
				this.unUsedList = null;
			}
		}

		/// <summary>
		/// A null object counts as loaded, so it never holds up a caller's loading check.
		/// </summary>
		public static bool IsLoadedObject(ObjectPoolInterface.IManageObject obj)
		{
			if (obj == null)
			{
				return true;
			}
			return obj.IsLoadedManageObject();
		}

		/// <summary>
		/// A null object counts as having no error.
		/// </summary>
		public static bool IsErrorObject(ObjectPoolInterface.IManageObject obj)
		{
			if (obj == null)
			{
				return false;
			}
			return obj.IsErrorManageObject();
		}

		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Design")]
		public class Events
		{
			public delegate ManageObject OnCreateAction();

			public delegate void OnLoadedAction(ManageObject obj);

			public delegate void OnUseAction(ManageObject obj);

			public delegate void OnUnUseAction(ManageObject obj);

			/// <summary>
			/// Disposeの時に呼び出す
			/// UnityEngine.Resources, UnityEngine.ResourcesAPI などで、UnityEngine.Objectであらかじめ確保したインスタンスから
			/// オブジェクトを生成している場合は、この関数で確保したオブジェクトを破棄する事
			/// </summary>
			/// <param name="obj"></param>
			public delegate void OnDisposeAction(ManageObject obj);

			public Events(OnCreateAction onCreate, OnLoadedAction onLoaded, OnUseAction onUse, OnUnUseAction onUnUse, OnDisposeAction onDispose)
			{
				this.onCreate = onCreate;
				this.onLoaded = onLoaded;
				this.onUse = onUse;
				this.onUnUse = onUnUse;
				this.onDispose = onDispose;
			}

			public OnCreateAction onCreate;
			public OnLoadedAction onLoaded;
			public OnUseAction onUse;
			public OnUnUseAction onUnUse;
			public OnDisposeAction onDispose;
		}
	}
}
