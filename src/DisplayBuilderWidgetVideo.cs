/*
 * Plays a VideoClip into a RenderTexture created at the clip's pixel size, then hands that texture
 * to the texture widget base so it is shown at the clip's aspect ratio. The widget owns the render
 * texture and destroys it in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Infrastructure
{
    public class DisplayBuilderWidgetVideo : DisplayBuilderWidgetTexture
    {
        [SerializeField]
        protected VideoPlayer videoPlayer;
        private RenderTexture renderTexture;

        private void OnDestroy()
        {
            if (renderTexture != null)
            {
                UnityEngine.Object.Destroy(renderTexture);
                renderTexture = null;
            }
        }

        public override void Initialize(object initData)
        {
            if (initData != null)
            {
                if (!(initData is InitData))
                {
                    Utils.LogException("initData for DisplayBuilderWidgetVideo not a DisplayBuilderWidgetVideo.InitData but a " +
                        initData.GetType());
                    return;
                }
                var data = initData as InitData;
                var clip = data.video;

                videoPlayer.source = VideoSource.VideoClip;
                videoPlayer.clip = clip;

                // Playback starts from the beginning of the clip.
                videoPlayer.time = 0;

                // Depth 0 means the render texture has no depth buffer.
                renderTexture = new RenderTexture((int)clip.width, (int)clip.height, 0, RenderTextureFormat.ARGB32);
                videoPlayer.targetTexture = renderTexture;
                var imageData = new DisplayBuilderWidgetTexture.InitData() { texture = renderTexture };
                // Play is called only when the player is active and enabled; otherwise the clip is
                // assigned but not started here.
                if (videoPlayer.isActiveAndEnabled)
                {
                    videoPlayer.Play();
                }
                // The base Initialize puts the render texture on the RawImage and sizes the height
                // from its dimensions, which are the clip's.
                base.Initialize(imageData);
            }
        }

        public class InitData
        {
            public VideoClip video;
        }
    }
}
