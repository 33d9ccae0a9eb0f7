/*
 * Holds the kill target and mission text that GameManagerScript reads from a spawned level.
 */
using UnityEngine;

public class LevelDescription : MonoBehaviour {

    [Header("Total Enemies to Kill")]
    public int totalEnemiesToKill;

    [Header("Mission Text")]
    public string missionText = string.Empty;

}
