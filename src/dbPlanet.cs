/*
 * Registers a fixed set of planets with their radii and their radius ratio to the scene's standard
 * radius, keeping ids in insertion order for index access.
 */
using UnityEngine;
using System.Collections.Generic;

public class dbPlanet : SingletonMonoBehaviour<dbPlanet> {
	bool m_valid;
	Dictionary<string, entityPlanet>	m_cache = new Dictionary<string, entityPlanet>();
	List<string>						m_sort = new List<string>();

	// 有効かどうか
	public bool IsValid() {
		return m_valid;
	}

	// エントリー数の取得
	public int Count() {
		return m_sort.Count;
	}

	// インデックスからエントリーを取得
	public entityPlanet Get(int index) {
		if (0 <= index && index < m_sort.Count) {
			return m_cache[m_sort[index]];
		}
		return null;
	}

	// id からエントリーを取得
	public entityPlanet Get(string id) {
		if (m_cache.ContainsKey(id)) {
			return m_cache[id];
		}
		return null;
	}

	public void Add(entityPlanet entity) {
		// Duplicate ids are ignored, so calling Setup twice keeps the first entries.
		if (!m_cache.ContainsKey(entity.id)) {
			m_cache.Add(entity.id, entity);
			m_sort.Add(entity.id);
		} else {
		}
	}

	public void Add(string id, float radius) {
		entityPlanet e = new entityPlanet();
		e.id = id;
		e.radius = radius;
		// Ratio to Scene's standard radius; a standard of 2000 would give 1 for a radius of 2000
		// and 0.05 for 100.
		e.radius_rate = radius / Scene.instance.PLANET_STANDARD_RADIUS;
		this.Add(e);
	}

	public void Setup() {
        Add("earth",      2000f);
        Add("gotanda",    2000f);
        Add("prepro",     100f);
		// 配置完了
		m_valid = true;
	}
}
