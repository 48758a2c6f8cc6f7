/*
 * Declares a public class in the global namespace that holds no members.
 */
using UnityEngine;
using NTerrain.Class;
using NTerrain.Enum;

public class TerrainNodeLinkMng
{}
