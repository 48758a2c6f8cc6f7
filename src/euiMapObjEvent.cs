/*
 * Holds a time label, display-master entries and a subcategory, and refreshes that label through
 * dbObjDispMast each time Update is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class euiMapObjEvent {
	public EarthUILabel		labelTime;
	//---------------
	private List<entityObjDispMast> m_objDispMast;
	private int m_objSubCategory = 0;
	
	public euiMapObjEvent(List<entityObjDispMast> dispMast, int subCategory) {
		m_objDispMast = dispMast;
		m_objSubCategory = subCategory;
	}
	public void Clear() {
		labelTime = null;
		m_objDispMast = null;
		m_objSubCategory = 0;
	}
	public int Update() {
		// Returns 0 without touching the label once Clear has run or while no label is assigned.
		if(m_objDispMast != null && labelTime != null) {
			return(dbObjDispMast.instance.UpdateEventTimeLabel(labelTime, m_objDispMast, m_objSubCategory));
		}
		return(0);
	}
};
