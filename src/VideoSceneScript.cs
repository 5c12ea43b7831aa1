/*
 * Plays a named transition clip in a dedicated scene and runs a callback afterwards.
 * CreateTransition parks the clip name and callback in a static slot and loads the scene, and the
 * component's Awake moves them into the instance and clears the slot. Start loads the clip, plays
 * it and polls every frame until it ends or a key is pressed, then hides the video object, waits a
 * frame, runs the callback and destroys itself. A missing clip or a player error also runs the
 * callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Infrastructure
{
    public class VideoSceneScript : MonoBehaviour
    {
        // Static params ----
        public class Params
        {
            public string videoName;
            public Action nextAction;
        }
        
        // Serialized Fields ----
        [SerializeField] protected RenderTexture videoTexture;
        [SerializeField] protected GameObject videoObj;
        [SerializeField] protected VideoPlayer videoPlayer;

        // Fields ----
        private static Params _staticParams;
        private Params instanceParams;

        // Initialization ----
        protected void Awake()
        {
            if (_staticParams == null)
                Utils.LogException("Loaded video scene with no static params");
            instanceParams = _staticParams;
            // Clearing the slot lets the next CreateTransition store new params without the
            // overwrite warning.
            _staticParams = null;
        }

        protected IEnumerator Start()
        {
            // Without params nothing plays and the callback is never invoked.
            if (instanceParams == null)
                yield break;
            
            videoPlayer.source = VideoSource.VideoClip;
            var clip = ResourceLoader<VideoClip>.GetResource("Videos/Transition", instanceParams.videoName, false);
            if (clip == null)
            {
                instanceParams.nextAction?.Invoke();
                yield break;
            }
            videoPlayer.clip = clip;
            videoPlayer.time = 0d;
            videoPlayer.errorReceived += ErrorPlayingVideo;

            videoPlayer.Play();
            
            yield return null;
            while (true)
            {
                // isPrepared stays false until the clip is ready, so a clip that is still
                // preparing is not taken for a finished one; any key press skips the rest.
                if ((videoPlayer.isPrepared && !videoPlayer.isPlaying) || Input.anyKeyDown)
                {
                    videoObj.SetActive(false);
                    yield return null;
                    
                    instanceParams.nextAction?.Invoke();
                    Destroy(gameObject);
                    break;
                }

                yield return null;
            }
        }

        // Statics ----
        public static void CreateTransition(string videoName, Action nextAction)
        {
            // The warning does not stop the call: the newer request replaces the pending one.
            if (_staticParams != null)
                Utils.LogException("Trying to play video " + videoName + " but static params already set to play " + _staticParams.videoName);
            _staticParams = new Params
            {
                videoName = videoName,
                nextAction = nextAction,
            };
            SceneManager.LoadScene("VideoScene");
        }

        // Setup & Getters ----
        private void ErrorPlayingVideo(VideoPlayer source, string message)
        {
            Utils.LogException("Error Playing Video: " + message);
            // Destroying the object ends the loop in Start, so nextAction runs only here.
            instanceParams.nextAction?.Invoke();
            Destroy(gameObject);
        }
    }
}
