/*
 * Tests scene navigation, pointer dispatch through a scene's controls, layout and timed
 * animations. Private helper types stand in for real scenes and controls. InstantTransition
 * finishes as soon as it starts, so each navigation completes within the call. LoggingScene
 * records load, unload and navigation calls into a shared list. RecordingControl logs each pointer
 * event in its own coordinates and can capture, release or pass the pointer on. CenteringPanel
 * adds its child in Load and sizes and places it during Measure and Arrange.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using Xunit;

namespace MatchWords.Tests
{
	public class GameCoreTests
	{
		[Fact]
		public void NavigationDeliversNewAndBackAndKeepsCachedScenesLoaded()
		{
			var log = new List<string>();
			var navigation = new NavigationService();
			var start = new LoggingScene("start", log) { IsCached = true };
			var menu = new LoggingScene("menu", log);

			navigation.NavigateTo(start, new InstantTransition());
			navigation.NavigateTo(menu, new InstantTransition());
			Assert.Same(menu, navigation.CurrentScene);
			Assert.False(start.Visible);
			navigation.NavigateBack();
			// The order shows the protocol: a scene loads before its first OnNavigatedTo, the
			// outgoing scene hears OnNavigatedFrom before the incoming one hears OnNavigatedTo,
			// and on Back the uncached menu is unloaded before start is told it was returned to.
			Assert.Equal(new[] { "start load", "start to New", "menu load", "start from New", "menu to New", "menu from Back", "menu unload", "start to Back" }, log);
			Assert.Same(start, navigation.CurrentScene);
			Assert.True(start.Visible);
			Assert.False(navigation.CanNavigateBack);

			// A cached scene that was left is shown again as it is, without loading it twice.
			log.Clear();
			var over = new LoggingScene("over", log) { IsCached = true };
			navigation.NavigateTo(over, new InstantTransition());
			navigation.NavigateBack();
			navigation.NavigateTo(over, new InstantTransition());
			// Because over is cached, Back does not unload it and navigating to it again does not
			// load it twice.
			Assert.Equal(new[] { "over load", "start from New", "over to New", "over from Back", "start to Back", "start from New", "over to New" }, log);
		}

		[Fact]
		public void PointerEventsGoToTheTopmostHitControlTheCapturingControlAndTheModalControl()
		{
			var scene = new Scene(null) { Size = new Size(400, 400) };
			var below = new RecordingControl { Size = new Size(200, 200) };
			// With a centered origin, the 100x100 control at (150, 150) spans 100 to 200, so scene
			// point (120, 120) is (20, 20) in its own coordinates.
			var above = new RecordingControl { Size = new Size(100, 100), Position = new Vector2(150, 150), Origin = Origin.Center };
			var hidden = new RecordingControl { Size = new Size(400, 400), Visible = false };
			scene.AddChild(below);
			scene.AddChild(above);
			scene.AddChild(hidden);

			// The point lies in both controls, and the one added later gets it. The hidden control
			// covers everything but is skipped.
			scene.DispatchPointerEvent(Pointer(PointerEventState.Began, 1, 120, 120));
			scene.DispatchPointerEvent(Pointer(PointerEventState.Began, 2, 50, 50));
			Assert.Equal(new[] { "Began 20,20" }, above.Events);
			Assert.Equal(new[] { "Began 50,50" }, below.Events);

			// Once captured, the pointer's events go to the control even outside it, until released.
			above.CaptureOnBegan = true;
			scene.DispatchPointerEvent(Pointer(PointerEventState.Began, 3, 150, 150));
			scene.DispatchPointerEvent(Pointer(PointerEventState.Moved, 3, 10, 10));
			scene.DispatchPointerEvent(Pointer(PointerEventState.Ended, 3, 10, 10));
			scene.DispatchPointerEvent(Pointer(PointerEventState.Began, 4, 10, 10));
			// Pointer 3 began at local (50, 50) and stays captured while moving to (-90, -90).
			// Ending releases it, so pointer 4 at (10, 10) falls through to below.
			Assert.Equal(new[] { "Began 20,20", "Began 50,50", "Moved -90,-90 captured", "Ended -90,-90 captured" }, above.Events);
			Assert.Equal(new[] { "Began 50,50", "Began 10,10" }, below.Events);

			// A control that passed the pointer on loses it when the control below captures it.
			var watcher = new RecordingControl { Size = new Size(400, 400), Handles = false };
			scene.AddChild(watcher);
			scene.DispatchPointerEvent(Pointer(PointerEventState.Began, 7, 150, 150));
			// The watcher on top sees pointer 7 first and returns false. When above then captures
			// the pointer, the watcher is told once that it lost it.
			Assert.Equal(1, watcher.LostCount);
			Assert.Equal("Began 50,50", above.Events[^1]);

			// A modal control takes every event, wherever it is; those it leaves are hidden from the rest.
			var modal = new RecordingControl { Size = new Size(10, 10), Position = new Vector2(300, 300), Handles = false };
			scene.AddChild(modal);
			scene.SetModalControl(modal);
			scene.DispatchPointerEvent(Pointer(PointerEventState.Began, 5, 50, 50));
			// The modal control gets the event although (50, 50) is outside it, and because it
			// declines, no other control sees it.
			Assert.Equal(new[] { "Began -250,-250" }, modal.Events);
			Assert.Equal(2, below.Events.Count);
			scene.ModalControl = null;
			watcher.Visible = false;
			scene.DispatchPointerEvent(Pointer(PointerEventState.Began, 6, 50, 50));
			// Once the modal control is cleared, the same point reaches below again.
			Assert.Equal(3, below.Events.Count);
		}

		[Fact]
		public void LayoutPlacesAChildByItsOriginInsideItsParent()
		{
			var scene = new Scene(null) { Size = new Size(720, 1280) };
			var panel = new CenteringPanel { Position = new Vector2(100, 50), Size = new Size(300, 200) };
			scene.AddChild(panel);
			// Load must come first: the panel creates its child only in Load, and its Measure and
			// Arrange overrides use Child.
			scene.Load();
			scene.UpdateLayout();

			// Arrange puts the child at the center of the panel's 300x200 own bounds, (150, 100).
			// With a centered origin and size 40x20, it spans 130 to 170 by 90 to 110.
			Assert.Equal(new Vector2(150, 100), panel.Child.Position);
			Assert.Equal(new Rectangle(130, 90, 40, 20), panel.Child.Bounds);
			Assert.Equal(new Rectangle(0, 0, 40, 20), panel.Child.RenderBounds);
			// The child's own coordinates start at its top-left corner in the scene: 100 + 130, 50 + 90.
			Assert.Equal(new Vector2(5, 5), Pointer(PointerEventState.Began, 1, 235, 145).GetPosition(panel.Child));
		}

		[Fact]
		public void AnimationReachesItsEndValueAndCompletesOnce()
		{
			var control = new Control();
			var completed = 0;
			new Animation()
				.Add(done => control.FadeFrom(0.0f, 0.5f, TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(200), null, done, new LinearEase()))
				.AndThen()
				.FireAndForget(() => completed++)
				.Start();

			var values = new List<float>();
			foreach (var milliseconds in new[] { 0, 100, 200, 300, 400, 500 })
			{
				control.Update(new GameTime(TimeSpan.FromMilliseconds(milliseconds), TimeSpan.FromMilliseconds(100)));
				values.Add(control.Opacity);
			}

			// The first update leaves opacity at 1. From the next update it starts at 0 and rises
			// linearly by 0.25 per 100 ms to 0.5, then holds there.
			Assert.Equal(new[] { 1.0f, 0.0f, 0.25f, 0.5f, 0.5f, 0.5f }, values);
			// The chained action runs after the fade reports done, and later updates do not run it
			// again.
			Assert.Equal(1, completed);
		}

		private static PointerEventArgs Pointer(PointerEventState state, int id, float x, float y)
		{
			// Builds a pointer event at a scene position; the remaining arguments are the same for
			// every test.
			return new PointerEventArgs(state, id, new Vector2(x, y), 0, 1, false, PointerButtons.None);
		}

		private sealed class InstantTransition : SceneTransition
		{
			/// <summary>
			/// Completing inside Start makes NavigateTo and NavigateBack finish before they return,
			/// so the log can be checked right after.
			/// </summary>
			public override void Start() => OnComplete();

			public override void Stop()
			{
			}

			protected override void Update(GameTime gameTime)
			{
			}
		}

		private sealed class LoggingScene : Scene
		{
			private readonly string _name;
			private readonly List<string> _log;

			public LoggingScene(string name, List<string> log)
				: base(null)
			{
				_name = name;
				_log = log;
			}

			public override void Load()
			{
				base.Load();
				_log.Add(_name + " load");
			}

			public override void Unload()
			{
				base.Unload();
				_log.Add(_name + " unload");
			}

			public override void OnNavigatedTo(NavigationEventArgs e) => _log.Add(_name + " to " + e.NavigationMode);

			public override void OnNavigatedFrom(NavigationEventArgs e) => _log.Add(_name + " from " + e.NavigationMode);
		}

		private sealed class RecordingControl : Control
		{
			public readonly List<string> Events = new List<string>();
			public bool CaptureOnBegan;
			public bool Handles = true;
			public int LostCount;

			public RecordingControl()
			{
				// Set so the scene's hit testing considers this control; every test relies on
				// these controls receiving events.
				HitTestVisible = true;
			}

			public override bool HandlePointerEvent(PointerEventArgs e)
			{
				var position = e.GetPosition(this);
				// Entries read like "Began 20,20" or "Moved -90,-90 captured", with the position
				// in this control's coordinates.
				Events.Add($"{e.State} {position.X},{position.Y}" + (e.IsPointerCaptured ? " captured" : string.Empty));
				if (CaptureOnBegan && e.State == PointerEventState.Began)
				{
					CapturePointer(e.PointerId);
				}
				else if (e.State == PointerEventState.Ended)
				{
					// Any Ended releases the pointer, so a capture lasts for one press only.
					ReleasePointer(e.PointerId);
				}

				// Returning false passes the event on to the controls below.
				return Handles;
			}

			public override void HandlePointerLost() => LostCount++;
		}

		private sealed class CenteringPanel : Control
		{
			public Control Child;

			public override void Load()
			{
				base.Load();
				Child = new Control { Origin = Origin.Center };
				AddChild(Child);
			}

			public override void Measure()
			{
				base.Measure();
				Child.Size = new Size(40, 20);
			}

			public override void Arrange()
			{
				base.Arrange();
				// RenderBounds is in the panel's own coordinates, so its center places the child
				// relative to the panel, not the scene.
				Child.Position = RenderBounds.Center.ToVector2();
			}
		}
	}
}
