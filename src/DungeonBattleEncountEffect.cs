/*
 * Sends the camera's image through the inherited RenderImage every time this camera renders.
 */
using UnityEngine;

public class DungeonBattleEncountEffect : BattleEncountEffect {

  void OnRenderImage (RenderTexture src, RenderTexture dest)
  {
    RenderImage( src, dest );
  }
}
