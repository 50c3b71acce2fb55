/*
 * Runs the jobs reachable from the Menu without a server by sending the host the commands a
 * person's input would cause, then checks scene objects, printed output and prefs. Calling Start a
 * second time in one test restarts the host on the same prefs file, which is how kept layouts and
 * the saved volume are checked. Links, sounds, music and the keyboard show up as printed lines, so
 * several checks read the output.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The jobs a person runs from the Menu without the server, each through the host's scenes.
/// </summary>
public class OfflineJobsTests : HostTest
{
	[Fact]
	public void MenuOpensItsPanelsAndLinksAndBackLeadsToQuit()
	{
		Start();
		Run("call MenuViewController.LocalGame");
		Assert.True(Find<LocalGameViewController>().localGamePanel.activeSelf);
		Run("key escape");
		Assert.False(Find<LocalGameViewController>().localGamePanel.activeSelf);
		Run("call MenuViewController.OpenSettings");
		Assert.True(Find<SettingsViewController>().settingsPanel.activeSelf);
		Run("key escape");
		Assert.False(Find<SettingsViewController>().settingsPanel.activeSelf);
		// Links are printed as OpenURL lines, so the output tells which one was asked for.
		Assert.Contains("OpenURL: mailto:", Run("call MenuViewController.OpenMail"));
		Assert.Contains("OpenURL: http://www.facebook.com/", Run("call MenuViewController.OpenFacebook"));

		// With no panel open, escape brings up the quit panel instead of closing one.
		Run("key escape");
		Assert.True(Find<QuitGameViewController>().quitGamePanel.activeSelf);
		Assert.False(host.Execute("call QuitGameViewController.QuitGame"));
	}

	[Theory]
	[InlineData("Human", "Player A, place your boats.")]
	[InlineData("Cpu", "Place your boats.")]
	public void TheLocalGameChoiceLeadsToTheLayout(string choice, string intro)
	{
		Start();
		Run("call MenuViewController.LocalGame", "call LocalGameViewController." + choice);
		Assert.Equal(intro, Find<LayoutViewController>().introLabel.text);
		Assert.Equal(choice == "Cpu", Data.Instance.cpu);
	}

	[Fact]
	public void LayoutDragsAndRotatesBoatsRefusesAnInvalidOneAndPassesToPlayerB()
	{
		Start();
		Run("call LocalGameViewController.Human", "call LayoutViewController.CloseIntro");
		LayoutViewController layout = Find<LayoutViewController>();
		Boat boat = BoatOf(layout.grid, 0);

		// Mouse positions are world x and z, here equal to column and row: boat 0's head goes from
		// (0, 0) to (0, 5), then turns to rotation 90.
		Run("mouse down 0 0", "mouse move 0 5", "mouse up 0 5", "call LayoutViewController.RotateBoat");
		Assert.Equal(new[] { 0, 5, 90 }, new[] { boat.col, boat.row, boat.rotation });
		// not dropped on another boat
		Run("mouse down 0 5", "mouse move 2 1", "mouse up 2 1");
		Assert.Equal(new[] { 0, 5 }, new[] { boat.col, boat.row });
		// left touching boat 1 at column 2: tinted, and Validate does nothing
		Run("mouse down 0 5", "mouse move 1 3", "mouse up 1 3", "call LayoutViewController.ValidateLayout");
		Assert.Equal(Color.red, boat.bodyRenderer.material.color);
		Assert.False(layout.validateLayoutButton.interactable);
		Assert.Equal("Player A, place your boats.", layout.introLabel.text);

		// Back at (0, 5) the layout is valid and play passes to player B, whose default layout
		// then starts the game.
		Run("mouse down 1 3", "mouse move 0 5", "mouse up 0 5", "call LayoutViewController.ValidateLayout");
		Assert.Equal("Player B, place your boats.", layout.introLabel.text);
		Assert.True(layout.grid.pirateBoats);
		Run("call LayoutViewController.CloseIntro", "call LayoutViewController.ValidateLayout");
		// Rotated 90 at (0, 5), boat 0 covers columns 0 and 1 of row 5, so A's game grid has type
		// 0 at (1, 5).
		Assert.Equal(0, Find<GameViewController>().Game.Players[0].Grid.GetBoatType(1, 5));
	}

	[Fact]
	public void TheLayoutAgainstTheCpuIsKeptForTheNextGame()
	{
		Start();
		Run("call LocalGameViewController.Cpu", "call LayoutViewController.CloseIntro", "mouse down 0 0", "mouse move 0 5", "mouse up 0 5", "call LayoutViewController.ValidateLayout");
		Assert.Equal(PlayerType.CPU, Find<GameViewController>().Game.Players[1].Type);

		// The second Start reuses the prefs file, and the new layout opens with boat 0 still at
		// row 5.
		Start();
		Run("call LocalGameViewController.Cpu");
		Assert.Equal(5, BoatOf(Find<LayoutViewController>().grid, 0).row);
		Run("call LayoutViewController.Close");
		Assert.NotNull(Find<MenuViewController>());
	}

	[Fact]
	public void TwoPlayersFireInTurnsUntilOneWins()
	{
		GameViewController view = LocalGame();
		string printed = "";
		int misses = 0;
		// A fires at each of B's boat cells, offset by 20 in x; while the game goes on, B answers
		// with a miss at column 1 + misses / 10 * 2, row misses % 10, so with misses at 11 it
		// lands on (3, 1). Columns 1 and 3 hold no boat in the default layout.
		foreach (int[] cell in DefaultBoatCells()) {
			printed += Fire(20 + cell[0], cell[1]);
			if (!view.Game.IsFinished()) {
				Assert.Equal("Player B's turn", view.turnLabel.text);
				printed += Fire(1 + misses / 10 * 2, misses++ % 10);
			}
		}
		// Sounds print as "sound: " plus the clip name, and each of the four must occur over the
		// match.
		Assert.Contains("sound: cannonExplosionClip", printed);
		Assert.Contains("sound: waterSplashClip", printed);
		Assert.Contains("sound: boatExplosionClip", printed);
		Assert.Contains("sound: boatDestroyedClip", printed);
		Assert.True(view.gameOverPanel.activeSelf);
		Assert.Equal("Player A wins!", view.winnerLabel.text);

		Run("call SettingsViewController.Open", "call SettingsViewController.Quit");
		Assert.NotNull(Find<MenuViewController>());
	}

	[Fact]
	public void TheCpuPlaysItsTurnsUntilOneSideHasLost()
	{
		GameViewController view = CpuGame();
		Player human = view.Game.Players[0], cpu = view.Game.Players[1];
		// Cell i is column i / 10, row i % 10 of the CPU's grid; only its boat cells are fired at,
		// so the human never misses and the CPU answers every shot but the winning one, hence 16
		// shot cells on the human's grid.
		for (int i = 0; i < 100 && !view.Game.IsFinished(); i++) {
			if (cpu.Grid.IsBoat(i / 10, i % 10)) {
				Fire(20 + i / 10, i % 10);
				// Fire waits only for the turn to leave the human; this waits until the CPU has
				// played too.
				PlayUntil(() => view.Game.IsFinished() || view.Game.GetActivePlayer() == human);
			}
		}
		Assert.Same(human, view.Game.GetWinner());
		Assert.Equal(16, Enumerable.Range(0, 100).Count(i => human.Grid.IsShot(i / 10, i % 10)));
		Assert.Equal("Player wins!", view.winnerLabel.text);
	}

	[Fact]
	public void SettingsSaveTheVolumeForTheSoundAndLogOut()
	{
		Start();
		PlayerPrefs.SetString(Setting.EMAIL.ToString(), "ann@example.com");
		PlayerPrefs.SetString(Setting.PASSWORD.ToString(), "secret");
		Run("call MenuViewController.OpenSettings", "call SettingsViewController.OnVolumeSliderValueChanged 0.25");
		// Ending the drag prints the volume, 0.25, which the restarted host reads back into the
		// slider.
		Assert.Contains("volume 0.25", Run("call SettingsViewController.OnVolumeSliderEndDrag", "call SettingsViewController.Close"));

		Start();
		// the sound manager reads the saved volume in its Start, the frame after it is first used
		SoundManager.Instance.PlaySound(null);
		Run("call MenuViewController.OpenSettings");
		SettingsViewController settings = Find<SettingsViewController>();
		Assert.Equal(0.25f, settings.volumeSlider.value);
		Assert.Contains("volume 0.25", Run("call SettingsViewController.OnVolumeSliderEndDrag"));
		Assert.True(settings.logoutButton.interactable);

		// Logout removes the saved email, disables its button and shows an alert.
		Run("call SettingsViewController.Logout");
		Assert.False(PlayerPrefs.HasKey(Setting.EMAIL.ToString()));
		Assert.False(settings.logoutButton.interactable);
		Assert.Equal("You are logged out.", Find<AlertViewController>().messageLabel.text);
	}

	[Theory]
	[InlineData("fr-FR", "Joueur A, placez vos bateaux.")]
	[InlineData("es-ES", "Jugador A, coloca tus barcos.")]
	[InlineData("de-DE", "Player A, place your boats.")]
	public void TextsAreInTheSystemLanguageOrEnglish(string culture, string intro)
	{
		// The UI culture is swapped for the host to read and restored in finally so later tests
		// keep theirs; German has no texts, so English is used, and an unknown key localizes to
		// itself.
		CultureInfo saved = CultureInfo.CurrentUICulture;
		CultureInfo.CurrentUICulture = new CultureInfo(culture);
		try {
			Start();
			Run("call LocalGameViewController.Human");
			Assert.Equal(intro, Find<LayoutViewController>().introLabel.text);
			Assert.Equal("NoTextForThisKey", Localization.Instance.Localize("NoTextForThisKey"));
		} finally {
			CultureInfo.CurrentUICulture = saved;
		}
	}

	[Fact]
	public void ButtonsAndMusicSoundAtTheSavedVolume()
	{
		Start();
		new GameObject("SoundManager", typeof(SoundManager)); // one placed in the scene is the one used
		// A click sounds at the default volume 1; music then plays looped at the volume set, 0.5.
		Assert.Contains("sound: click volume 1", Run("click SettingsViewController.logoutButton"));
		SoundManager.Instance.UpdateMusicVolume(0.5f);
		SoundManager.Instance.PlayMusic(new AudioClip("theme"));
		Assert.Contains("music: theme volume 0.5 loop", output.ToString());
	}

	[Fact]
	public void MotionsScrollAndKeyboardDoWhatTheirCodeSays()
	{
		Start();
		Transform spinner = new GameObject("spinner", typeof(Spinner)).transform;
		Transform swing = new GameObject("swing", typeof(Spinner2)).transform;
		CanvasRenderer blink = new GameObject("blink", typeof(SmoothBlink)).GetComponent<CanvasRenderer>();
		Transform floating = new GameObject("floating", typeof(Floating)).transform;
		// Fifteen frames pass; each motion's value is then checked to 2 or 3 decimal places.
		Run("frames 15");
		Assert.Equal(180f, Mathf.Abs(spinner.localEulerAngles.z), 2);
		Assert.Equal(7.4f, swing.localEulerAngles.z, 3);
		Assert.Equal(0f, blink.GetAlpha(), 3);
		Assert.Equal(Mathf.Sin(0.5f * 5f) * 0.1f, floating.localPosition.y, 3);

		GameObject list = new GameObject("list");
		LockableScrollRect scroll = list.AddComponent<LockableScrollRect>();
		scroll.content = new GameObject("content").AddComponent<RectTransform>();
		PointerEventData drag = new PointerEventData(EventSystem.current) { delta = new Vector2(0f, 30f) };
		// While locked, the drag leaves the content at y 0; unlocked, ScrollRect moves it by the
		// pointer's 30.
		scroll.LockDrag();
		scroll.OnBeginDrag(drag);
		scroll.OnDrag(drag);
		Assert.Equal(0f, scroll.content.anchoredPosition.y);
		scroll.UnlockDrag();
		scroll.OnBeginDrag(drag);
		scroll.OnDrag(drag);
		Assert.Equal(30f, scroll.content.anchoredPosition.y);

		// Typing into a field prints a keyboard line and leaves the text in the field.
		Assert.Contains("keyboard: ", Run("type LoginEmailViewController.emailField ann@example.com"));
		Assert.Equal("ann@example.com", Find<LoginEmailViewController>().emailField.text);
	}

	[Fact]
	public void MessagesTravelAsJson()
	{
		GameViewController view = LocalGame();
		FireAction action = ActionFactory.Instance.CreateFireAction(view.Game.Players[0], view.Game.Players[1], 3, 4);
		// The message goes to JSON and back; numbers return as doubles, so 7, 3 and 4 are compared
		// as 7.0, 3.0 and 4.0.
		Hashtable message = MessageFactory.CreateGameMessage("m1", 7, action).toJson().hashtableFromJson();
		Assert.Equal("GameMessage", message["Command"]);
		Assert.Equal("m1", message["MatchId"]);
		Assert.Equal(7.0, message["SenderId"]);
		Hashtable data = (Hashtable)message["ActionData"];
		Assert.Equal(new object[] { "FIRE_ACTION", 3.0, 4.0, 1.0 }, new[] { data["ActionType"], data["Col"], data["Row"], data["Target"] });

		Hashtable join = MessageFactory.CreateJoinRoomMessage("nomansland").toJson().hashtableFromJson();
		// The join message keeps its Data key even when its value is null.
		Assert.True(join.ContainsKey("Data") && join["Data"] == null);
		Assert.Null("[1, 2]".hashtableFromJson());
		Assert.Equal(2, "[1, 2]".arrayListFromJson().Count);
	}
}
