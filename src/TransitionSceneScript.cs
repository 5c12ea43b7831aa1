/*
 * Loads a transition scene and runs a callback once it has loaded, using a temporary object that
 * cleans itself up.
 */
using System;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Infrastructure
{
    public class TransitionSceneScript : MonoBehaviour
    {
        private Action nextAction;

        protected void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Unsubscribes first so the callback runs for this load only.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            nextAction();
            UnityEngine.Object.Destroy(gameObject);
        }

        public static void CreateTransition(Action nextAction)
        {
            TransitionSceneScript script = (new GameObject("TransitionObject")).AddComponent<TransitionSceneScript>();
            script.nextAction = nextAction;
            // Needed because loading the new scene in single mode would destroy this object before
            // the load event.
            UnityEngine.Object.DontDestroyOnLoad(script.gameObject);
            SceneManager.sceneLoaded += script.OnSceneLoaded;
            SceneManager.LoadScene("TransitionScene");
        }
    }
}
