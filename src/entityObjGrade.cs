/*
 * Plain data for one object grade row, adding grade, gold, time, item and rarity fields to
 * entityTemplate; it has no load or lookup code of its own.
 */
using UnityEngine;


public class entityObjGrade : entityTemplate
{
    public int grade;
    public int valid;
    public string now_info;
    public string gradeup_info;
    public int rareAppeal;
    public int gold;
    public int time;
    public int rareProb;
    public string itemId;
    public int itemCnt;
    public string rareItemId;
    public int rareItemCnt;
}
