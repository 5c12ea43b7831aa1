/*
 * Provides one lazily created MonoBehaviour host, so code that is not a component can reach a live
 * component, for instance to start coroutines on it. The first read of Instance creates a new
 * GameObject carrying the component; once that object is destroyed, Unity's overloaded null
 * comparison makes the next read create another.
 */
using UnityEngine;

namespace Infrastructure
{
    public class CoroutineRunner : MonoBehaviour
    {
        private static CoroutineRunner _instance;
        public static CoroutineRunner Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("CoroutineRunner").AddComponent<CoroutineRunner>();
                    Debug.Log("CoroutineRunner instance set");
                }

                return _instance;
            }
        }

        void Awake()
        {
            Debug.Log("CoroutineRunner created");
        }

        void OnDestroy()
        {
            Debug.Log("CoroutineRunner destroyed");
        }
    }
}
