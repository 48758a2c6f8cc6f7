/*
 * Defines the recipe master entity and its table, together with the player's recipe state.
 * dbRecipe fills entityRecipe objects either from dictionaries or from raw records, and files each
 * one under its plant id so GetIDList can look them up by plant. The learn flag lives on the
 * cached entity, while the new flag comes from the session's persistent newRecipes map. ToLearn
 * finds unlearned recipes whose own item the user holds. For each one it notifies the session,
 * marks it learned and calls AddItem with -1 for that item.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

#pragma warning disable 0618

/// <summary>
/// Recipe.
/// </summary>

using STRING = System.String;
using UINT = System.UInt32;
using BYTE = System.Byte;

public class entityRecipe : entityTemplate
{
	public STRING	plant_id;
	public STRING	tabId;
	public int		list_pos;
	public int		disp_limit_rank;
	public int		limit_rank;
	public STRING	productGroupId;
	public STRING	product_id;
	public int		product_num;
	public STRING	mat1_id;
	public int		mat1_num;
	public STRING	mat2_id;
	public int		mat2_num;
	public STRING	mat3_id;
	public int		mat3_num;
	public STRING	mat4_id;
	public int		mat4_num;
	public TimeSpan	time;

	public bool			learn;
	public eTARGETICON	targetIcon;

	/// <summary>
	/// A recipe counts as new while its id is missing from newRecipes. Setting false adds the id
	/// and asks the base scene to save, but only once. Setting true changes nothing.
	/// </summary>
	public bool isNew {
		get {
			return !SingletonMonoBehaviour<SessionMng>.instance.persistentData.newRecipes.ContainsKey(id);
		}
		set {
			if (!value && !SingletonMonoBehaviour<SessionMng>.instance.persistentData.newRecipes.ContainsKey(id)) {
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.newRecipes[id] = value;
				BaseMng scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
				if (scene != null) {
					scene.SetNewRecipeSave();
				}
			}
		}
	}
	
	/// <summary>
	/// Material slots run from 1 to 4. Any other number gives a null id and a count of 0.
	/// </summary>
	public void GetMatData(int no, ref STRING id, ref int num)
	{
		switch (no) {
		case 1:
			id = mat1_id;
			num = mat1_num;
			break;
		case 2:
			id = mat2_id;
			num = mat2_num;
			break;
		case 3:
			id = mat3_id;
			num = mat3_num;
			break;
		case 4:
			id = mat4_id;
			num = mat4_num;
			break;
		default:
			id = null;
			num = 0;
			break;
		}
	}

	public STRING ProductItemId {
		get { return Earth.Item.GetItemId (ProductId); }
	}

	public STRING ProductId {
		get { return product_id; }
	}

	public int ProductNum {
		get { return product_num; }
	}
	
	public bool CanProduce()
	{
		return true;
	}

	/// <summary>
	/// tabId is read as the enum's number. For example, "4" gives EXT_FOOD, and text that is not a
	/// number gives MAX.
	/// </summary>
	public dbRecipe.CATEGORY GetCategory()
	{
		int v;
		if (int.TryParse(tabId, out v)) {
			return (dbRecipe.CATEGORY)v;
		}
		return dbRecipe.CATEGORY.MAX;
	}

	public bool IsNew()
	{
		return isNew;
	}

	/// <summary>
	/// Stops at the first empty slot, so the materials are expected to fill slots from 1 upward.
	/// For example, needing 3 of mat1 while holding 2 returns true.
	/// </summary>
	public bool IsMatShort() {
		STRING itemId = null;
		int itemNum = 0;
		
		for (int no = 1; no <= 4; no++) {
			GetMatData(no, ref itemId, ref itemNum);
			if (itemId != null) {
				int ownedNum = SingletonMonoBehaviour<dbUser>.instance.CountItem (itemId);
				if (ownedNum < itemNum) {
					return true;
				}
			} else {
				break;
			}
		}
		return false;
	}

	public bool IsLimitedTime() {
		return false;
	}

	/// <summary>
	/// Accessories count as full when the tool or the helmet category is full. Other recipes count
	/// as full when the product count is more than the user can still hold, for example 2 against
	/// 1.
	/// </summary>
	public bool IsFull() {
		if (GetCategory() == dbRecipe.CATEGORY.ACCESSORY) {
			bool tool_full = SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull (eITEMCATEGORY.TOOL);
			bool helmet_full = SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull (eITEMCATEGORY.HELMET);
			return tool_full || helmet_full;
		} else {
			int productNum = ProductNum;
			int canHaveNum = SingletonMonoBehaviour<dbUser>.instance.NumberThatCanHaveItem (ProductId);
			return productNum > canHaveNum;
		}
	}
}

public class dbRecipe : dbTemplate<dbRecipe, entityRecipe, recipe_mast_raw> {
	public enum CATEGORY {
		MEAT_EGG = 0,
		SEAFOOD,
		RICE_BREAD_NOODLES,
		SWEET_DRINK,
		EXT_FOOD,
		RECOVERY_TOOL,
		SUPPORT_TOOL,
		EXT_TOOL,
		ACCESSORY,
		MAX
	};
	public dbRecipe() {
		cacheFileName = "cacheRecipe";
	}

	protected override void SetEntity(entityRecipe entity, Dictionary<STRING, object> dict) {
		entity.id					= dbUtil.GetString (dict, "id");
		entity.plant_id				= dbUtil.GetString (dict, "plantId");
		entity.tabId				= dbUtil.GetString (dict, "tabId");
		// Defaults for missing keys: list position 100, both ranks 1, each count 1, and 15 passed
		// to GetTimeSpan for the time.
		entity.list_pos				= dbUtil.GetInt (dict, "listPos", 100);
		entity.disp_limit_rank		= dbUtil.GetInt (dict, "dispLimitRank", 1);
		entity.limit_rank			= dbUtil.GetInt	(dict, "limitRank", 1);
		entity.productGroupId		= dbUtil.GetString (dict, "productGroupId");
		entity.product_id 			= dbUtil.GetString (dict, "productId");
		entity.product_num			= dbUtil.GetInt (dict, "productNum", 1);
		entity.mat1_id				= dbUtil.GetString (dict, "mat1Id");
		entity.mat1_num				= dbUtil.GetInt (dict, "mat1Num", 1);
		entity.mat2_id				= dbUtil.GetString (dict, "mat2Id");
		entity.mat2_num				= dbUtil.GetInt (dict, "mat2Num", 1);
		entity.mat3_id				= dbUtil.GetString (dict, "mat3Id");
		entity.mat3_num				= dbUtil.GetInt (dict, "mat3Num", 1);
		entity.mat4_id				= dbUtil.GetString (dict, "mat4Id");
		entity.mat4_num				= dbUtil.GetInt (dict, "mat4Num", 1);
		entity.time					= dbUtil.GetTimeSpan (dict, "time", 15);
		
		AddIDList(entity, entity.plant_id);
	}
	/// <summary>
	/// The raw path sets no rank fields and reads the time as a number of seconds.
	/// </summary>
	protected override void SetEntityFromRaw(entityRecipe entity, recipe_mast_raw raw) {
		entity.id					= raw.id;
		entity.plant_id				= raw.plantId;
		entity.tabId				= raw.tabId;
		entity.list_pos				= (int)raw.listPos;
		entity.productGroupId		= raw.productGroupId;
		entity.product_id			= raw.productId;
		entity.product_num			= (int)raw.productNum;
		entity.mat1_id				= raw.mat1Id;
		entity.mat1_num				= (int)raw.mat1Num;
		entity.mat2_id				= raw.mat2Id;
		entity.mat2_num				= (int)raw.mat2Num;
		entity.mat3_id				= raw.mat3Id;
		entity.mat3_num				= (int)raw.mat3Num;
		entity.mat4_id				= raw.mat4Id;
		entity.mat4_num				= (int)raw.mat4Num;
		entity.time					= new TimeSpan(0, 0, (int)raw.time);
		
		AddIDList(entity, entity.plant_id);
	}

	/// <summary>
	/// Searches only the recipes filed under the plant and returns the first whose product id
	/// matches.
	/// </summary>
	public entityRecipe GetRecipeFromProductId(STRING plant_id, STRING product_id){
		if(string.IsNullOrEmpty(plant_id) || string.IsNullOrEmpty(product_id)) {
			return null;
		}
		List<entityRecipe> recipeList = GetIDList (plant_id);
		if (recipeList == null) {
			return null;
		}
		return recipeList.Find (c => c.ProductId == product_id);
	}

	public entityRecipe GetRecipeFromProductItemId (STRING plant_id, STRING product_item_id) {
		if(string.IsNullOrEmpty(plant_id) || string.IsNullOrEmpty(product_item_id)) {
			return null;
		}
		List<entityRecipe> recipeList = GetIDList (plant_id);
		if (recipeList == null) {
			return null;
		}
		// Compares item ids, so the product id is mapped through Earth.Item.GetItemId first.
		return recipeList.Find (c => Earth.Item.GetItemId (c.ProductId) == product_item_id);
	}

	public bool IsLearn(STRING recipeId)
	{
		entityRecipe mRecipe = Get(recipeId);
		if (mRecipe != null) {
			return	mRecipe.learn;
		}
		return	false;
	}
	
	public void Learn(STRING recipeId)
	{
		entityRecipe mRecipe = Get(recipeId);
		if (mRecipe != null) {
			mRecipe.learn = true;
		}
	}


	/// <summary>
	/// Only whether the id is present matters. The stored bool value is never read.
	/// </summary>
	public bool IsNew(STRING recipeId)
	{
		bool isNew = false;
		if (SingletonMonoBehaviour<SessionMng>.instance.persistentData.newRecipes.TryGetValue(recipeId, out isNew)) {
			return false;
		}
		return true;
	}

	public void SetNew(STRING recipeId)
	{
		entityRecipe mRecipe = Get(recipeId);
		if (mRecipe != null) {
			mRecipe.isNew = true;
		}
	}
	
	public void ResetNew(STRING recipeId)
	{
		entityRecipe mRecipe = Get(recipeId);
		if (mRecipe != null) {
			mRecipe.isNew = false;
		}
	}
	
	/// <summary>
	/// Returns null rather than an empty list when nothing qualifies. A recipe qualifies when it is
	/// not yet learned and the user holds at least one item with the recipe's own id. With a plant
	/// id, only that plant's recipes are checked, and only while the plant exists and IsRun is
	/// true.
	/// </summary>
	List<entityRecipe>	_IsLearnable(STRING plantId = null)
	{
		List<entityRecipe> retList	= new List<entityRecipe>();
		bool	bFlg	= false;

		if (string.IsNullOrEmpty(plantId)) {
			foreach (entityRecipe uRecipe in GetCache().Values) {
				if (uRecipe.learn) {
					continue;
				}
				
				int itemNum = SingletonMonoBehaviour<dbUser>.instance.CountItem(uRecipe.id);
				if (itemNum <= 0) {
					continue;
				}

				retList.Add(uRecipe);
				bFlg	= true;
			}
		} else {
			entityPlantUser uPlant = SingletonMonoBehaviour<dbPlantUser>.instance.Get(plantId);
			if (uPlant != null && uPlant.IsRun) {
				List<entityRecipe> list = GetIDList(plantId);
				if (list != null) {
					foreach (entityRecipe uRecipe in list) {
						if (uRecipe.learn) {
							continue;
						}
						
						int itemNum = SingletonMonoBehaviour<dbUser>.instance.CountItem(uRecipe.id);
						if (itemNum <= 0) {
							continue;
						}

						retList.Add(uRecipe);
						bFlg	= true;
					}
				}
			}
		}
		if (bFlg == false) {
			retList	= null;
		}
		return	retList;
	}

	public bool IsLearnable(STRING plantId = null)
	{
		return	_IsLearnable(plantId) != null;
	}
	
	/// <summary>
	/// Returns true if at least one recipe was processed.
	/// </summary>
	public bool ToLearn(STRING plantId = null)
	{
		bool ret = false;

		List<entityRecipe> retList	= _IsLearnable(plantId);
		if(retList != null && retList.Count > 0) {
			foreach(entityRecipe mRecipe in retList) {
				SingletonMonoBehaviour<SessionMng>.instance.StudioLearn(mRecipe.id);
				Learn(mRecipe.id);
				SetNew(mRecipe.id);
				SingletonMonoBehaviour<dbUser>.instance.AddItem(mRecipe.id, -1, 0);

				ret = true;
			}
		}
		return ret;
	}

	/// <summary>
	/// True if any learned recipe of a running plant is still new.
	/// </summary>
	public bool IsNewRecipePlant(STRING plantId)
	{
		bool ret = false;

		entityPlantUser uPlant = SingletonMonoBehaviour<dbPlantUser>.instance.Get(plantId);
		if (uPlant != null && uPlant.IsRun) {
			List<entityRecipe> list = GetIDList (plantId);
			if (list != null) {
				foreach (entityRecipe mRecipe in list) {
					if (mRecipe.isNew && mRecipe.learn) {
						ret	= true;
					}
				}
			}
		}

		return ret;
	}
	
	public List<entityRecipe> GetLearnedRecipe()
	{
		List<entityRecipe> retList	= new List<entityRecipe>();
		
		foreach (entityRecipe uRecipe in GetCache().Values) {
			if (uRecipe.learn) {
				retList.Add(uRecipe);
			}
		}
		
		return	retList;
	}
	
	/// <summary>
	/// A missing or stopped plant gives an empty list.
	/// </summary>
	public List<entityRecipe> GetLearnedRecipe(STRING plantId, bool checkOnly = false)
	{
		List<entityRecipe> retList	= new List<entityRecipe>();
		entityPlantUser uPlant = SingletonMonoBehaviour<dbPlantUser>.instance.Get(plantId);
		if (uPlant != null && uPlant.IsRun) {
			List<entityRecipe> list = GetIDList(plantId);
			if (list != null) {
				foreach (entityRecipe uRecipe in list) {
					if (uRecipe.learn) {
						retList.Add(uRecipe);
					}
				}
			}
		}
		
		return	retList;
	}

	public bool LearnedRecipe(STRING plantId)
	{
		List<entityRecipe> retList	= GetLearnedRecipe(plantId, true);
		if(retList != null) {
			return GetLearnedRecipe(plantId, true).Count > 0;
		}
		return false;
	}
	
	/// <summary>
	/// Sorts in place by list_pos, lowest first, using the same subtraction as SortRecipeProc.
	/// </summary>
	public void SortRecipe(List<entityRecipe> list)
	{
		list.Sort((a,b) => {
			return a.list_pos - b.list_pos;
		});
	}
	
	public int SortRecipeProc(entityRecipe a, entityRecipe b)
	{
		return	a.list_pos - b.list_pos;
	}
}
