/*
 * Shows a texture at the full width of its RawImage and sets the LayoutElement's preferred height
 * so the texture keeps its aspect ratio. Initialize assigns the texture and sizes it once; Update
 * sizes it again whenever the image rect's width changes, so later layout changes are followed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Infrastructure
{
    public class DisplayBuilderWidgetTexture : DisplayBuilderWidgetBase
    {
        [SerializeField]
        protected RawImage image;
        [SerializeField]
        protected LayoutElement layoutElement;
        private float lastWidth;

        private void Update()
        {
            if (image.rectTransform.rect.width != lastWidth)
            {
                ResizeHeight();
            }
        }

        public override void Initialize(object initData)
        {
            if (initData != null)
            {
                if (!(initData is InitData))
                {
                    Utils.LogException("initData for DisplayBuilderWidgetTexture not a DisplayBuilderWidgetTexture.InitData but a " +
                        initData.GetType());
                    return;
                }
                var data = initData as InitData;
                image.texture = data.texture;
                ResizeHeight();
            }
        }

        private void ResizeHeight()
        {
            // Calculate aspect ratio so that we can display it in full size
            float aspectRatio = (float)image.texture.width / (float)image.texture.height;
            // Example: a 1920 by 1080 texture gives an aspect ratio of about 1.78, so a rect 400
            // units wide gets a preferred height of 225.
            layoutElement.preferredHeight = image.rectTransform.rect.width / aspectRatio;
            // Recording the width stops Update from resizing again until the width actually
            // changes.
            lastWidth = image.rectTransform.rect.width;
        }

        public class InitData
        {
            public Texture texture;
        }
    }
}
