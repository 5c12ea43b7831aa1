/*
 * Drives scene loads and frame steps to check three one-shot continuations: the transition scene,
 * the video scene's paths for a clip that ends, fails or is missing, and Utils.RunNextFrame. The
 * constructor and Dispose both load "Empty", so each test starts and ends on that scene. Dispose
 * also unhooks MakeVideoScene, so loads in later tests don't build video objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Infrastructure;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

namespace MobileBase
{
    public class SceneTests : IDisposable
    {
        /// <summary>
        /// Both fields are reassigned by MakeVideoScene on every scene load while it is hooked, so
        /// they always point at the newest video scene.
        /// </summary>
        private VideoSceneScript videoScene;
        private GameObject video;

        public SceneTests() => SceneManager.LoadScene("Empty");

        public void Dispose()
        {
            SceneManager.sceneLoaded -= MakeVideoScene;
            SceneManager.LoadScene("Empty");
        }

        /// <summary>The video scene's own object, as its scene file holds it.</summary>
        private void MakeVideoScene(Scene scene, LoadSceneMode mode)
        {
            video = new GameObject("Video");
            videoScene = new GameObject("VideoScene").AddComponent<VideoSceneScript>();
            video.transform.SetParent(videoScene.transform);
            // Fills the script's videoObj and videoPlayer fields with this child object and its
            // player, which the asserts on video.activeSelf then observe.
            HoverDisplayTests.SetField(videoScene, "videoObj", video);
            HoverDisplayTests.SetField(videoScene, "videoPlayer", video.AddComponent<VideoPlayer>());
        }

        [Fact]
        public void TransitionSceneRunsTheContinuationOnceAfterTheLoad()
        {
            var menu = new GameObject("Menu");
            var runs = new List<bool>();
            // The continuation records whether the menu object had already been destroyed when it
            // ran; a single true means it ran once, after the load of "Next".
            TransitionSceneScript.CreateTransition(() => runs.Add(menu == null));
            SceneManager.LoadScene("Next");
            Assert.Equal(new[] { true }, runs);
        }

        [Fact]
        public void VideoSceneContinuesOnceWhenTheClipEndsOrFailsOrIsMissing()
        {
            // Registers a 4 by 4 clip at the resource path that the name "intro" resolves to.
            Resources.Add("Videos/Transition/intro", new VideoClip { width = 4, height = 4 });
            // From here on, every scene load builds a fresh VideoScene object.
            SceneManager.sceneLoaded += MakeVideoScene;
            var runs = 0;
            VideoSceneScript.CreateTransition("intro", () => runs++);
            // Keeps the first script, because the next load overwrites the videoScene field.
            var scene = videoScene;
            // Start plays the clip; the next frame finds it done and hides the video for a frame.
            EngineLoop.Step(2);
            Assert.Equal((0, false), (runs, video.activeSelf));
            EngineLoop.Step();
            Assert.Equal(1, runs);
            // Unity's overloaded == reports a destroyed object as null, so this shows the scene
            // was unloaded after the continuation ran.
            Assert.True(scene == null);

            // No clip is registered at "missing"; the continuation runs after one frame, so runs
            // goes from 1 to 11.
            VideoSceneScript.CreateTransition("missing", () => runs += 10);
            EngineLoop.Step();
            Assert.Equal(11, runs);

            // A clip that fails to play continues once, from the error.
            Resources.Add("Videos/Transition/broken", new VideoClip());
            VideoSceneScript.CreateTransition("broken", () => runs += 100);
            Assert.Contains("Error Playing Video", ConfigTests.CaptureLog(() => EngineLoop.Step(3)));
            // The continuation added 100 exactly once: 11 + 100 = 111.
            Assert.Equal(111, runs);

            // Loaded without params, the scene logs and stays idle.
            var log = new StringWriter();
            // Swaps Console.Out to capture what the scene logs during the load.
            var console = Console.Out;
            Console.SetOut(log);
            SceneManager.LoadScene("VideoScene");
            Console.SetOut(console);
            EngineLoop.Step(3);
            Assert.Contains("Loaded video scene with no static params", log.ToString());
            // runs is unchanged and the video object stays active, because nothing was played.
            Assert.Equal((111, true), (runs, video.activeSelf));
        }

        [Fact]
        public void RunNextFrameRunsTheCommandOnTheNextFrame()
        {
            var runs = 0;
            Utils.RunNextFrame(() => runs++);
            // The command is not run at once; it waits for the next step.
            Assert.Equal(0, runs);
            EngineLoop.Step();
            Assert.Equal(1, runs);

            // A scene load ends the runner with its pending command; the next call makes a new one.
            var runner = CoroutineRunner.Instance;
            Utils.RunNextFrame(() => runs += 10);
            SceneManager.LoadScene("Next");
            Utils.RunNextFrame(() => runs += 100);
            // After the scene load, Instance is a different runner.
            Assert.NotSame(runner, CoroutineRunner.Instance);
            EngineLoop.Step();
            // The +10 command died with the old runner, so 1 + 100 = 101.
            Assert.Equal(101, runs);
        }
    }
}
