/*
 * Exercises the UI extension and helper methods on fresh GameObjects. Both the constructor and
 * Dispose load "Empty", so objects from one test do not carry into the next. Ui builds an object
 * with a RectTransform and parents it without keeping its world position. The tests cover line
 * quad geometry, listener replacement, canvas group reuse, child search, full-size images, hover
 * placement at screen edges, prefab copying, shortcut text reuse and sprite combining.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace MobileBase
{
    public class UiHelperTests : IDisposable
    {
        public UiHelperTests() => SceneManager.LoadScene("Empty");

        public void Dispose() => SceneManager.LoadScene("Empty");

        private static GameObject Ui(string name, Transform parent = null)
        {
            var obj = new GameObject(name, typeof(RectTransform));
            // worldPositionStays is false, so the local values are kept; with a null parent the
            // object stays at the root.
            obj.transform.SetParent(parent, false);
            return obj;
        }

        [Fact]
        public void LineRendererFillsAQuadAlongTheLine()
        {
            var line = Ui("Line").AddComponent<UiLineRenderer>();
            line.rectTransform.sizeDelta = new Vector2(100, 50);
            // The points are given as fractions of the rect, so on a 100 by 50 rect they run from
            // (-50, 0) to (50, 0) around its centre.
            line.StartPoint = new Vector2(0, 0.5f);
            line.EndPoint = new Vector2(1, 0.5f);
            line.Width = 10;
            var vh = line.FillVertices();
            // Ends pushed out by 10/2.5 along the line, sides by 10/2 across it.
            Assert.Equal(new[] { new Vector3(-54, 5, 0), new Vector3(-54, -5, 0), new Vector3(54, 5, 0), new Vector3(54, -5, 0) }, vh.Vertices.Select(v => v.position));
            // Two triangles, 0-1-3 and 3-2-0, cover the quad, whose vertices are start top, start
            // bottom, end top and end bottom.
            Assert.Equal(new[] { 0, 1, 3, 3, 2, 0 }, vh.Indices);
        }

        [Fact]
        public void ListenerSettersReplaceListenersAndNullClears()
        {
            var obj = Ui("Form");
            var calls = new List<string>();
            var (button, toggle, slider) = (obj.AddComponent<Button>(), obj.AddComponent<Toggle>(), obj.AddComponent<Slider>());
            var (input, tmpInput) = (obj.AddComponent<InputField>(), obj.AddComponent<TMP_InputField>());
            // These listeners are added directly, the way inspector listeners would be; the
            // setters replace them, which is why "inspector" never appears in calls.
            button.onClick.AddListener(() => calls.Add("inspector"));
            toggle.onValueChanged.AddListener(b => calls.Add("inspector"));
            button.SetOnClick(() => calls.Add("click"));
            toggle.SetOnValueChanged(b => calls.Add("toggle " + b));
            slider.SetOnValueChanged(f => calls.Add("slider " + f));
            input.SetOnValueChanged(s => calls.Add("input " + s));
            input.SetOnEndEdit(s => calls.Add("end " + s));
            tmpInput.SetOnValueChanged(s => calls.Add("tmp " + s));
            button.onClick.Invoke();
            toggle.onValueChanged.Invoke(true);
            slider.onValueChanged.Invoke(0.5f);
            input.onValueChanged.Invoke("a");
            input.onEndEdit.Invoke("b");
            tmpInput.onValueChanged.Invoke("c");
            // Passing null clears the listeners, so the invoke that follows adds nothing.
            button.SetOnClick(null);
            button.onClick.Invoke();
            Assert.Equal(new[] { "click", "toggle True", "slider 0.5", "input a", "end b", "tmp c" }, calls);
        }

        [Fact]
        public void CanvasHelpersUseOneCanvasGroup()
        {
            var panel = Ui("Panel");
            // Setting alpha 1 on an object without a group returns null and adds no group.
            Assert.Null(panel.SetAlpha(1f));
            Assert.Null(panel.GetComponent<CanvasGroup>());
            var group = panel.SetCanvasInteractive(false);
            // Once SetCanvasInteractive has created a group, SetAlpha reuses it and does not add a
            // second one.
            Assert.Same(group, panel.SetAlpha(0.5f));
            // Turning interactivity off also stops the group from blocking raycasts.
            Assert.Equal((false, false, 0.5f), (group.interactable, group.blocksRaycasts, group.alpha));
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            // A null object is logged and gives null rather than throwing.
            Assert.Null(((GameObject)null).SetCanvasInteractive(true));
            Console.SetOut(console);
            Assert.Contains("SetCanvasInteractive with null object", log.ToString());
        }

        [Fact]
        public void ChildFindersSearchByLevelOrDepthAndNameThePath()
        {
            var root = Ui("Root");
            var deep = Ui("X", Ui("A", root.transform).transform);
            var near = Ui("X", root.transform);
            // deep is created first, under the first child, yet the Utils search returns the
            // direct child near, so it checks closer levels first; the extension method returns
            // deep, the first match found going down.
            Assert.Same(near.transform, Utils.FindChildWithName(root.transform, "X"));
            Assert.Same(deep, root.FindChildByName("X"));
            Assert.Null(Utils.FindChildWithName(root.transform, "Y"));
            // The path joins the names from the root down, separated by dots.
            Assert.Equal("Root.A.X", Utils.GetFullObjectPathName(deep));
            root.transform.DestroyChildren();
            // The whole subtree is destroyed, the root is kept, and destroyed objects compare
            // equal to null.
            Assert.True(deep == null && near == null && root != null);
        }

        [Fact]
        public void OntopImageCoversItsParent()
        {
            var parent = Ui("Slot");
            ((RectTransform)parent.transform).sizeDelta = new Vector2(200, 80);
            var sprite = Sprite.Create(new Texture2D(4, 4), default, default);
            var image = Utils.CreateOntopImageSliced(parent.transform, sprite, "Frame");
            Assert.Equal((parent.transform, "Frame", sprite, Image.Type.Sliced), (image.transform.parent, image.name, image.sprite, image.type));
            // The image stretches over the 200 by 80 parent around its centre: x runs -100..100
            // and y -40..40.
            Assert.Equal(new Rect(-100, -40, 200, 80), image.rectTransform.rect);
        }

        [Fact]
        public void HoverPositionStaysOnScreen()
        {
            var rect = (RectTransform)Ui("Hover").transform;
            rect.sizeDelta = new Vector2(200, 100);
            Input.mousePosition = new Vector3(100, 500, 0);
            Utils.SetHoverPosition(rect);
            // With a top-left pivot, the hover hangs 10 px right of and 10 px below the mouse at
            // (100, 500).
            Assert.Equal((new Vector3(110, 490, 0), new Vector2(0, 1)), (rect.position, rect.pivot));
            // Near the bottom right it flips left of the mouse and rises to keep 20 px below it.
            Input.mousePosition = new Vector3(1900, 50, 0);
            Utils.SetHoverPosition(rect);
            Assert.Equal((new Vector3(1890, 40, 0), 1f), (rect.position, rect.pivot.x));
            // With a pivot y of 0.2 and a height of 100, 20 px sit below the position, so the
            // bottom edge lands at 40 - 20 = 20.
            Assert.Equal(0.2f, rect.pivot.y, 5);
        }

        [Fact]
        public void PrefabHelpersPlaceCopiesUnderTheParent()
        {
            var parent = Ui("Parent");
            parent.transform.position = new Vector3(100, 0, 0);
            parent.transform.localScale = new Vector3(2, 2, 2);
            var prefab = Ui("Prefab");
            prefab.transform.localPosition = new Vector3(10, 0, 0);
            prefab.transform.localScale = new Vector3(3, 3, 3);
            var child = Utils.InstantiateChild(prefab, parent.transform);
            // The local position is reset to zero, but the prefab's local scale of 3 is kept.
            Assert.Equal((parent.transform, Vector3.zero, new Vector3(3, 3, 3)), (child.transform.parent, child.transform.localPosition, child.transform.localScale));
            // A slab keeps its world position and gets scale one.
            var slab = Utils.AddSlab(parent.transform, prefab.transform);
            // The prefab is a root object, so its world position is its local (10, 0, 0).
            Assert.Equal((new Vector3(10, 0, 0), Vector3.one), (slab.position, slab.localScale));

            var prefabRect = (RectTransform)prefab.transform;
            prefabRect.anchorMin = new Vector2(0, 1);
            prefabRect.sizeDelta = new Vector2(30, 20);
            Utils.SetRectTransformToPrefab(child, prefab);
            var rect = (RectTransform)child.transform;
            // Anchors, size and anchored position are copied from the prefab, and the scale is set
            // to one.
            Assert.Equal((prefabRect.anchorMin, prefabRect.sizeDelta, prefabRect.anchoredPosition, Vector3.one), (rect.anchorMin, rect.sizeDelta, rect.anchoredPosition, rect.localScale));
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            // An object without a RectTransform gets a log message instead.
            Utils.SetRectTransformToPrefab(new GameObject("Plain"), prefab);
            Console.SetOut(console);
            Assert.Contains("couldn't find RectTransform", log.ToString());
        }

        [Fact]
        public void ShortcutTextIsMadeFromItsPrefabOrReused()
        {
            var prefab = Ui("ShortcutText").AddComponent<TextMeshProUGUI>();
            prefab.alignment = TextAlignmentOptions.Center;
            // Registers the prefab at the resource path that CreateShortcutText loads.
            Resources.Add("Prefabs/Ui/ShortcutTextPrefab", prefab);
            var button = Ui("Button");
            ((RectTransform)button.transform).sizeDelta = new Vector2(50, 20);
            var text = Utils.CreateShortcutText(button.transform, "Q");
            // The alignment becomes TopLeft even though the prefab is centred.
            Assert.Equal((button.transform, "Q", TextAlignmentOptions.TopLeft), (text.transform.parent, text.text, text.alignment));
            // The text is inset 2 px on each side of the 50 px button (46 wide) and keeps the full
            // 20 px height.
            Assert.Equal(new Rect(-23, -10, 46, 20), text.rectTransform.rect);
            text.gameObject.SetActive(false);
            // Passing the earlier text reuses it: it is reactivated, given the new string, and no
            // second child is added.
            Assert.Same(text, Utils.CreateShortcutText(button.transform, "W", text));
            Assert.Equal(("W", true, 1), (text.text, text.gameObject.activeSelf, button.transform.childCount));
        }

        [Fact]
        public void CombinedSpriteTakesTheFirstSpritesSize()
        {
            var sprite = Utils.CombineSprites(Sprite.Create(new Texture2D(4, 2), default, default), Sprite.Create(new Texture2D(2, 2), default, default));
            // The result takes the first sprite's 4 by 2 size, and no render texture is left
            // active afterwards.
            Assert.Equal((4, 2), (sprite.texture.width, sprite.texture.height));
            Assert.Null(RenderTexture.active);
        }
    }
}
