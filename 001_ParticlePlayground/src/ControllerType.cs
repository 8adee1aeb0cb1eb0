/*
 * Declares two controller choices: a dungeon-crawler toggle and a real-time strategy toggle.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public enum ControllerType
{
    DungeonCrawlerToggle,
    RealTimeStratToggle
}
