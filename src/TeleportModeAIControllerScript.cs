using UnityEngine;

public class TeleportModeAIControllerScript : MonoBehaviour
{
    /// <summary>
    /// Attack pose of the computer-controlled character, written by GameManager's "Teleport Mode" case.
    /// </summary>
    public string _animAttackPoseName;
}
