/*
 * Holds the player's locally saved state (session values, asset download versions, "new" flags,
 * baggage slots, party settings) and stores it as hex-encoded JSON with a hash appended. Save
 * builds JSON with DataToJson, encodes it, hashes the encoded text and writes text plus hash to
 * two files. It writes only when that hash differs from m_hash. Load reads the two files in order
 * and applies the first one whose trailing hash matches through JsonToData, then records that
 * hash. When DynamicScriptMng.failure is true, the constructor leaves the baggage lists empty and
 * JsonToData restores only the fields before the asset block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

public class PersistentData
{
	public string formatVersion;
	public string uuid;
	public string userCode;
	public long scut;
	
	public string url;
	public string sessionId;
	public string wt;
	public bool duplication;
	public string urlOfficialSite;
	
	public uint assetFullDownloading;
	public uint assetFullDownloadingIndex;
	public uint assetVersion;
	public uint assetVersionDownloading;
	public uint assetVersionDownloadingIndex;
	public uint[] fmAVersion;
	public uint[] fmADownloadingVersion;
	public uint[] fmADownloadingIndex;
	public string assetUrl;
	
	public string deviceToken;
	
	public Dictionary<string, bool> newRecipes;
	public Dictionary<string, bool> newFriends;
	public Dictionary<string, bool> newPending;
	
	public Dictionary<string, bool> newNotice;
	public Dictionary<string, long> nondispAttention;
	public long   nondispNoticeList;
	
	public List<string> baggageItemIds;
	public List<byte> baggageItemCnts;
	
	public bool partySetting;
	public string partyKeyWord;
	public int partyRecruiting;
	public int partyTarget;
	
	public List<string> kirakiraObjects;
	
	public bool bridgeAcc;
	
	/// <summary>
	/// Hash of the last text written by Save or accepted by Load; Save compares against it so
	/// unchanged state is not written again.
	/// </summary>
	string m_hash;
	
	public PersistentData()
	{
		formatVersion = "1.00.01";
		uuid = null;
		userCode = null;
		scut = 0;
		url = null;
		sessionId = null;
		wt = null;
		duplication = false;
		urlOfficialSite = null;
		assetFullDownloading = 0;
		assetFullDownloadingIndex = 0;
		assetVersion = 0;
		assetVersionDownloading = 0;
		assetVersionDownloadingIndex = 0;
		// The 26-element size must match the fixed 26-iteration loops in DataToJson and
		// JsonToData, which index these arrays directly.
		fmAVersion = new uint[26];
		fmADownloadingVersion = new uint[26];
		fmADownloadingIndex = new uint[26];
		assetUrl = null;
		deviceToken = null;
		newRecipes = new Dictionary<string, bool>();
		newFriends = new Dictionary<string, bool>();
		newPending = new Dictionary<string, bool>();
		newNotice = new Dictionary<string, bool>();
		nondispAttention = new Dictionary<string, long>();
		nondispNoticeList = 0L;
		baggageItemIds = new List<string>();
		baggageItemCnts = new List<byte>();
		// Pre-fills one null/0 slot per GAMEDEFINE.BAGGAGE_ITEM_MAX so JsonToData can assign by
		// index; if failure is set, both lists stay empty.
		if(DynamicScriptMng.failure == false)
		{
			for(int i=0; i<GAMEDEFINE.BAGGAGE_ITEM_MAX; i++)
			{
				baggageItemIds.Add(null);
				baggageItemCnts.Add(0);
			}
		}
		partySetting = false;
		partyKeyWord = null;
		partyRecruiting = 0;
		partyTarget = 0;
		kirakiraObjects = new List<string>();
		bridgeAcc = true;
		
		// Matches no hash until Save or Load sets it.
		m_hash = string.Empty;
	}
	
	/// <summary>
	/// Clears only the session values and keeps the identity fields; nothing is written until Save
	/// is called.
	/// </summary>
	public void ClearSession()
	{
		sessionId = null;
		wt = null;
		scut = 0;
	}
	
	public void Save()
	{
		try
		{
			string saveText = DataToJson();
			
			saveText = NetworkUtil.EncodeHex(saveText, true, 16);
			// The hash is taken over the encoded text, not the JSON, because Load checks it before
			// decoding.
			string hash = NetworkUtil.GetHash(saveText);
			
			if(m_hash != hash)
			{
				m_hash = hash;
				// The same content goes to two files; Load uses the second when the first is
				// missing, empty or fails its hash check.
				for(int i = 0; i < 2; i++)
				{
					CacheWriter writer = new CacheWriter();
					writer.Initialize(GetFilenameFromIdx(m_accountIdx, i), eLOAD_PATH.DEFAULT);
					// The hash is appended directly with no separator; Load recovers it by taking
					// the last 32 characters.
					writer.String(saveText + hash);
					writer.Terminate();
				}
			}
		}
		finally
		{
		}
	}
	
	/// <summary>
	/// Each array element becomes its own key, e.g. "fmAVersion0" through "fmAVersion25". Key names
	/// here must stay identical to those read in JsonToData.
	/// </summary>
	public string DataToJson()
	{
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("formatVersion", formatVersion);
		dic.Add("uuid", uuid);
		dic.Add("userCode", userCode);
		dic.Add("scut", scut);
		dic.Add("url", url);
		dic.Add("sessionId", sessionId);
		dic.Add("wt", wt);
		dic.Add("duplication", duplication);
		dic.Add("urlOfficialSite", urlOfficialSite);
		dic.Add("assetFullDownloading", assetFullDownloading);
		dic.Add("assetFullDownloadingIndex", assetFullDownloadingIndex);
		dic.Add("assetVersion", assetVersion);
		dic.Add("assetVersionDownloading", assetVersionDownloading);
		dic.Add("assetVersionDownloadingIndex", assetVersionDownloadingIndex);
		for(int i=0; i<26; i++)
		{
			dic.Add("fmAVersion"+i, fmAVersion[i]);
			dic.Add("fmADownloadingVersion"+i, fmADownloadingVersion[i]);
			dic.Add("fmADownloadingIndex"+i, fmADownloadingIndex[i]);
		}
		dic.Add("assetUrl", assetUrl);
		dic.Add("deviceToken", deviceToken);
		dic.Add("newRecipes", newRecipes);
		dic.Add("newFriends", newFriends);
		dic.Add("newPending", newPending);
		dic.Add("newNotice", newNotice);
		dic.Add("nondispAttention", nondispAttention);
		dic.Add("nondispNoticeList", nondispNoticeList);
		dic.Add("baggageItemIds", baggageItemIds);
		dic.Add("baggageItemCnts", baggageItemCnts);
		dic.Add("partySetting", partySetting);
		dic.Add("partyKeyWord", partyKeyWord);
		dic.Add("partyRecruiting", partyRecruiting);
		dic.Add("partyTarget", partyTarget);
		dic.Add("kirakiraObjects", kirakiraObjects);
		dic.Add("bridgeAcc", bridgeAcc);
		
		return MiniJSON.Json.Serialize(dic);
	}

	public bool Load()
	{
		for(int i = 0; i < 2; i++)
		{
			if(ExternalUtil.IsExist(GetFilenameFromIdx(m_accountIdx, i), eLOAD_PATH.DEFAULT))
			{
				CacheReader reader = new CacheReader();
				reader.Initialize(GetFilenameFromIdx(m_accountIdx, i), eLOAD_PATH.DEFAULT, false);
				string savedText = reader.String();
				reader.Terminate();
				
				if(!string.IsNullOrEmpty(savedText))
				{
					// Splits the stored string into the encoded body and the 32-character hash
					// written by Save.
					string hash = savedText.Substring(savedText.Length - 32);
					savedText = savedText.Substring(0, savedText.Length - 32);
					
					// A file whose body does not hash to its stored value is skipped and the loop
					// moves to the next copy.
					if(hash == NetworkUtil.GetHash(savedText))
					{
						JsonToData(NetworkUtil.DecodeWithHexString(savedText, 16));
						
						// Recording the accepted hash means a Save right after Load with no
						// changes writes nothing.
						m_hash = hash;
						
						return true;
					}
				}
			}
		}
		
		return false;
	}

	public void JsonToData(string text)
	{
		// Integers parsed from this JSON arrive as long, which is why the casts below go through
		// long before narrowing.
		IDictionary dic = (IDictionary)MiniJSON.Json.Deserialize(text);
		
		formatVersion = dbUtil.GetString(dic, "formatVersion", null);
		uuid = dbUtil.GetString(dic, "uuid", null);
		userCode = dbUtil.GetString(dic, "userCode", null);
		scut = dbUtil.GetLong(dic, "scut", 0L);
		url = dbUtil.GetString(dic, "url", null);
		sessionId = dbUtil.GetString(dic, "sessionId", null);
		wt = dbUtil.GetString(dic, "wt", null);
		duplication = dbUtil.GetBool(dic, "duplication", false);
		urlOfficialSite = dbUtil.GetString(dic, "urlOfficialSite", null);
		
		// The asset, flag, baggage and party fields are read only when failure is false; otherwise
		// they keep their current values.
		if(DynamicScriptMng.failure == false)
		{
			assetFullDownloading = dbUtil.GetUint(dic, "assetFullDownloading", 0);
			assetFullDownloadingIndex = dbUtil.GetUint(dic, "assetFullDownloadingIndex", 0);
			assetVersion = dbUtil.GetUint(dic, "assetVersion", 0);
			assetVersionDownloading = dbUtil.GetUint(dic, "assetVersionDownloading", 0);
			assetVersionDownloadingIndex = dbUtil.GetUint(dic, "assetVersionDownloadingIndex", 0);
			for(int i=0; i<26; i++)
			{
				fmAVersion[i] = dbUtil.GetUint(dic, "fmAVersion"+i, 0);
				fmADownloadingVersion[i] = dbUtil.GetUint(dic, "fmADownloadingVersion"+i, 0);
				fmADownloadingIndex[i] = dbUtil.GetUint(dic, "fmADownloadingIndex"+i, 0);
			}
			assetUrl = dbUtil.GetString(dic, "assetUrl", null);
			deviceToken = dbUtil.GetString(dic, "deviceToken", null);
			
			// Cleared before refilling so keys from earlier state do not survive a reload.
			newRecipes.Clear();
			if(dic.Contains("newRecipes"))
			{
				IDictionary dicItem = (IDictionary)dic["newRecipes"];
				foreach(string lid in dicItem.Keys)
				{
					newRecipes.Add(lid, (bool)dicItem[lid]);
				}
			}
			
			newFriends.Clear();
			if(dic.Contains("newFriends"))
			{
				IDictionary dicItem = (IDictionary)dic["newFriends"];
				foreach(string lid in dicItem.Keys)
				{
					newFriends.Add(lid, (bool)dicItem[lid]);
				}
			}
			
			newPending.Clear();
			if(dic.Contains("newPending"))
			{
				IDictionary dicItem = (IDictionary)dic["newPending"];
				foreach(string lid in dicItem.Keys)
				{
					newPending.Add(lid, (bool)dicItem[lid]);
				}
			}
			
			newNotice.Clear();
			if(dic.Contains("newNotice"))
			{
				IDictionary dicItem = (IDictionary)dic["newNotice"];
				foreach(string lid in dicItem.Keys)
				{
					newNotice.Add(lid, (bool)dicItem[lid]);
				}
			}
			
			nondispAttention.Clear();
			if(dic.Contains("nondispAttention"))
			{
				IDictionary dicItem = (IDictionary)dic["nondispAttention"];
				foreach(string lid in dicItem.Keys)
				{
					nondispAttention.Add(lid, (long)dicItem[lid]);
				}
			}			
			nondispNoticeList = dbUtil.GetLong(dic, "nondispNoticeList", 0L);
			
			// Every slot is reset first, so slots missing from the saved list end up null with
			// count 0.
			for(int i = 0; i < baggageItemIds.Count; i++)
			{
				baggageItemIds[i] = null;
				baggageItemCnts[i] = 0;
			}
			if(dic.Contains("baggageItemIds"))
			{
				IList listIds = (IList)dic["baggageItemIds"];
				for(int i = 0; i < listIds.Count; i++)
				{
					// Null or empty saved IDs leave the slot at null rather than storing an empty
					// string.
					if(!string.IsNullOrEmpty((string)listIds[i]))
					{
						baggageItemIds[i] = (string)listIds[i];
					}
				}
			}
			if(dic.Contains("baggageItemCnts"))
			{
				IList listCnts = (IList)dic["baggageItemCnts"];
				for(int i = 0; i < listCnts.Count; i++)
				{
					// The count is parsed as long and narrowed to byte. In the default unchecked
					// context a stored 300 becomes 44, the low 8 bits.
					baggageItemCnts[i] = (byte)(long)listCnts[i];
				}
			}
			
			partySetting = dbUtil.GetBool(dic, "partySetting", false);
			partyKeyWord = dbUtil.GetString(dic, "partyKeyWord", null);
			partyRecruiting = dbUtil.GetInt(dic, "partyRecruiting", 0);
			partyTarget = dbUtil.GetInt(dic, "partyTarget", 0);
			
			// Entries are appended to the existing list, skipping null or empty strings.
			if(dic.Contains("kirakiraObjects"))
			{
				IList listIds = (IList)dic["kirakiraObjects"];
				for(int i = 0; i < listIds.Count; i++)
				{
					if(!string.IsNullOrEmpty((string)listIds[i]))
					{
						kirakiraObjects.Add((string)listIds[i]);
					}
				}
			}
			
			// Defaults to true, matching the constructor, when the key is absent.
			bridgeAcc = dbUtil.GetBool(dic, "bridgeAcc", true);
		}
	}
	
	/// <summary>
	/// Passes indices 0 to 3 with the default duplicate of 0, so every call checks the primary
	/// filename. Returns true as soon as one lookup finds a file.
	/// </summary>
	public bool IsExistFile()
	{
		for(int i = 0; i < 4; i++)
		{
			if(ExternalUtil.IsExist(GetFilenameFromIdx(i), eLOAD_PATH.DEFAULT))
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Removes both the primary and the backup file. File.Delete does not throw when the file is
	/// already absent.
	/// </summary>
	public void Delete()
	{
		for(int i = 0; i < 2; i++)
		{
			string str_path = ExternalUtil.CreateFullpath(GetFilenameFromIdx(m_accountIdx, i), eLOAD_PATH.DEFAULT, false);
			File.Delete(str_path);
		}
	}
	
	/// <summary>
	/// A user counts as existing once userCode holds a non-empty value.
	/// </summary>
	public bool IsExistUser()
	{
		return !string.IsNullOrEmpty(userCode);
	}
	
	/// <summary>
	/// The returned name depends only on duplicate: 0 gives the primary file and any other value
	/// the backup. idx does not affect the result.
	/// </summary>
	public string GetFilenameFromIdx(int idx, int duplicate = 0)
	{
		if(0 == duplicate)
		{
			return("45053c70a03538459278f729c29df49c");
		}
		else
		{
			return("914ad67479f5d85a960a3acd4e542b9b");
		}
	}
	
	/// <summary>
	/// Always 0, so Save, Load and Delete always use the same pair of files.
	/// </summary>
	public int m_accountIdx
	{
		get { return(0); }
	}
}
