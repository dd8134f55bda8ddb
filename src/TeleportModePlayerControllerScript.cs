using UnityEngine;

public class TeleportModePlayerControllerScript : MonoBehaviour
{
    /// <summary>
    /// Attack pose of a player-controlled character, written by GameManager's "Teleport Mode" case.
    /// </summary>
    public string _animAttackPoseName;
}
