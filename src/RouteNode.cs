/*
 * Describes one animator state on a route, with its branches, wait time, work and idle types and z
 * offset.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class RouteNode {
	public string stateName;
	public int workType;
	public int idleType;
	public List<string> branchNameList;
	public float waitTime;
	public float zOffset;
	
    public RouteNode(string node, int work_type , int idle_type , List<string> list, float wait, float _zOffset )
    {
        // Stores the full state path form: node "A" gives "Base Layer.A".
        stateName = "Base Layer." + node;
        // The caller's list is kept rather than copied, so DestroyData also empties it for the
        // caller.
        branchNameList = list;
        waitTime = wait;
		workType = work_type;
		idleType = idle_type;
		zOffset =  _zOffset;
    }

    public void DestroyData()
    {
        if (branchNameList != null)
        {
            branchNameList.Clear();
            branchNameList = null;
        }
    }
}
