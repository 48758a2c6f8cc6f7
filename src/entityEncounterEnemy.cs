/*
 * Copies one unpacked encounter row into this entity, narrowing rare, weight and dropProb to int
 * and setting enemy4 to null.
 */
using UnityEngine;
using MiniJSON;

public partial class entityEncounterEnemy
{
  public void SetFromRaw(encounter_enemy_mast_raw raw)
  {
    teamId = raw.teamId;
    groupId = raw.groupId;
    area = raw.area;
    rare = (int)raw.rare;
    weight = (int)raw.weight;
    enemy1 = raw.enemy1;
    enemy2 = raw.enemy2;
    enemy3 = raw.enemy3;
    enemy4 = null;
    dropProb = (int)raw.dropProb;
    dropGroupId = raw.dropGroupId;
  }
}
