// Stand-ins for the smaller packages the game calls: TextMesh Pro (TMPro), Cinemachine, PlayMaker,
// Unity Ads (UnityEngine.Advertisements) and Unity Analytics (UnityEngine.Analytics). Each does no
// more than hold the values set on it or log what it was asked to do.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : UnityEngine.UI.Graphic { }
}

namespace Cinemachine
{
    public struct LensSettings
    {
        public float Dutch;
    }

    public class CinemachineTransposer : MonoBehaviour
    {
        public Vector3 m_FollowOffset;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens;
        /// <summary>The pipeline's stages are components on the same object here.</summary>
        public T GetCinemachineComponent<T>() => GetComponent<T>();
    }
}

public class PlayMakerFSM : MonoBehaviour
{
    public void SendEvent(string eventName) => Debug.Log("PlayMakerFSM " + name + ": " + eventName);
}

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool IsReady(string placementId) => true;
        public static void Show(string placementId) => Debug.Log("Advertisement shown: " + placementId);
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("Analytics " + customEventName + ": " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)));
            return AnalyticsResult.Ok;
        }
    }
}
