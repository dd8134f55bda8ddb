using UnityEngine;

public class SnowballScript : MonoBehaviour
{
    /// <summary>
    /// Set by GameManager's "Snowballs Mode" case: true when the prickly snowball is unlocked.
    /// </summary>
    public static bool _isPricklySnowball;
}
