/*
 * Builds a full-screen Unity overlay that lists the config entries of every loaded BepInEx plugin
 * and the game's key bindings, and edits them in place. Update drives it each frame while open. It
 * sends keyboard input to key capture, to text editing or to closing, passes the mouse position
 * and clicks to three button lists, and rebuilds the side list or the page only when sideDirty or
 * dirty is set. LoadMods takes a fresh snapshot of the plugins on every Open, and Conflicts
 * recounts key use after any key change. Rows turns the current page or search into a flat list
 * that BuildContent lays out, building only the rows in view. Typed characters arrive through the
 * keyboard's onTextInput event, subscribed in Open and removed in Close, and every edit writes
 * straight into the entry's BoxedValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ModDeck
{
	// The one window: every mod's settings, and the game's own keys, in one place.
	internal class Deck : MonoBehaviour
	{
		/// <summary>
		/// Set once by Ensure; its GameObject is kept across scene loads.
		/// </summary>
		internal static Deck Instance;
		/// <summary>
		/// Unity's implicit bool on Instance makes this false before Ensure has built the deck or
		/// after its object is destroyed.
		/// </summary>
		internal static bool IsOpen => Instance && Instance.open;
		/// <summary>
		/// Stays true for 0.3 s after Close. Closed at t=10.0, it blocks until 10.3, so the
		/// keystroke that closed the deck cannot reopen it on a later frame. Update checks this
		/// before reading the open key.
		/// </summary>
		internal static bool Blocking => IsOpen || Time.unscaledTime < closedAt + 0.3f;

		/// <summary>
		/// Row kinds: a section heading, one config entry, one game binding, or a plain message
		/// such as an empty search result.
		/// </summary>
		private enum Kind { Header, Entry, Game, Note }

		/// <summary>
		/// One line of the content pane as Rows lists it. Only the field that matches K is filled,
		/// and H is used both for the scroll total and for the layout.
		/// </summary>
		private class Row
		{
			public Kind K;
			public string Text;
			public string Sub;
			public ConfigEntryBase E;
			public GameBind G;
			public float H;
		}

		/// <summary>
		/// A snapshot of one plugin made by LoadMods: its metadata and its visible entries in the
		/// order the config enumerates them.
		/// </summary>
		private class Mod
		{
			public string Guid;
			public string Name;
			public string Version;
			public ConfigFile Cfg;
			public List<ConfigEntryBase> Entries = new List<ConfigEntryBase>();
		}

		/// <summary>
		/// Frame size and band heights in canvas units against the 1920x1080 reference. The heights
		/// of the side list and the content pane are derived from H minus HeadH and FootH.
		/// </summary>
		private const float W = 1500f, H = 860f, HeadH = 76f, FootH = 96f, SideW = 330f;
		private const float RowH = 48f;          // settings, buttons and their nudges all that height
		private const float HeadRowH = 42f;      // section headers and the side list
		/// <summary>
		/// Vertical offset of the content pane, below the page title and subtitle.
		/// </summary>
		private const float ContentTop = 136f;
		private const float CtrlX = 520f;        // where a row's control starts, every row agreeing
		private const float ResetX = 1040f;      // and its reset button
		/// <summary>
		/// The value of page when the key page is shown; every other page value is a plugin GUID.
		/// </summary>
		private const string KeysPage = "#keys";
		/// <summary>
		/// Static because Blocking, a static property, reads it. Starting at -10 keeps Blocking
		/// false at launch.
		/// </summary>
		private static float closedAt = -10f;

		private RectTransform root, box;
		private RectTransform side, sideView, content, contentView;
		private TextMeshProUGUI pageTitle, pageSub, descText, statusText, searchText;
		private Btn searchBtn, resetModBtn;
		// What is being dragged, and the buttons that take clicks, each hit-tested by hand
		// from the screen point.
		private readonly List<Btn> fixedBtns = new List<Btn>();
		/// <summary>
		/// Cleared and refilled on every BuildSide and BuildContent, while fixedBtns is filled once
		/// in BuildFrame.
		/// </summary>
		private readonly List<Btn> sideBtns = new List<Btn>();
		private readonly List<Btn> rowBtns = new List<Btn>();
		/// <summary>
		/// Passed by ref into every Pump call. When it goes from set to null, Update marks the page
		/// for a redraw.
		/// </summary>
		private Btn dragging;

		/// <summary>
		/// Either KeysPage or a mod GUID; Open falls back to KeysPage when that GUID is no longer
		/// loaded.
		/// </summary>
		private string page = KeysPage;
		private bool open;
		/// <summary>
		/// Both measured in canvas units down from the top, and clamped only when BuildContent or
		/// BuildSide runs.
		/// </summary>
		private float scroll, sideScroll;
		private string search = "";
		/// <summary>
		/// Text typed for editEntry. When editSearch is set, typed characters go to search instead.
		/// StartEdit and the search button both call StopEdit first, so only one edit is live at a
		/// time.
		/// </summary>
		private string editBuffer = "";
		/// <summary>
		/// editBuffer as StartEdit set it. An edit that ends with the text unchanged writes nothing,
		/// so a value is not cut to the decimals its text shows.
		/// </summary>
		private string editStart;
		private ConfigEntryBase editEntry;
		private bool editSearch;
		/// <summary>
		/// The label that shows editBuffer with a blinking caret. BuildContent clears it and
		/// EntryRow reattaches it to the rebuilt row.
		/// </summary>
		private TextMeshProUGUI editLabel;

		/// <summary>
		/// At most one of listenEntry and listenGame is set; while either is set, Update hands all
		/// input to Listen.
		/// </summary>
		private ConfigEntryBase listenEntry;
		private GameBind listenGame;
		private float listenSince;
		/// <summary>
		/// dirty leads to BuildContent and sideDirty to BuildSide, both at the end of Update. Both
		/// start true so the first open draws everything.
		/// </summary>
		private bool dirty = true, sideDirty = true;
		/// <summary>
		/// Time of the first click on the reset button; -10 means not armed.
		/// </summary>
		private float resetModArm = -10f;
		/// <summary>
		/// Cleared every frame before the buttons are checked. When it stays empty, the footer
		/// shows the hover hint.
		/// </summary>
		private string hoverDesc = "";
		private float statusUntil;
		/// <summary>
		/// Clicks, Esc-to-close and the open key are ignored for 0.2 s after this time.
		/// </summary>
		private float openedAt;
		private readonly List<Mod> mods = new List<Mod>();
		// Clashes are counted over every key in use, so the side list and the page agree.
		private Dictionary<string, int> tokenUse = new Dictionary<string, int>();

		// A modifier pressed and still imagined held, waiting to be finished by a second key.
		private Key pendingModifier;

		// How long Back has been held, so backspace repeats like any other editor instead of
		// needing separate key-ups to remove every character.
		private float backHeld;

		// Builds the frame once, the first time it is needed.
		internal static bool Ensure()
		{
			// Already built; nothing to do.
			if (Instance) return true;
			// The font lookup runs only while no font is stored. If it fails, nothing is built, so
			// a later call tries again.
			if (!Ui.Font)
			{
				// Borrows a font the game already has on screen, falling back to TMP's default.
				var game = EnergyUI.instance && EnergyUI.instance.Text ? EnergyUI.instance.Text
					: HealthUI.instance ? HealthUI.instance.Text : null;
				// Otherwise takes the first TextMeshPro text in the scene that has a font.
				if (!game)
					game = FindObjectsOfType<TextMeshProUGUI>().FirstOrDefault(t => t && t.font);
				Ui.Font = game && game.font ? game.font : TMP_Settings.defaultFontAsset;
				Ui.FontMat = game ? game.fontSharedMaterial : null;
				// With no font at all, Ensure reports false and Toggle does nothing.
				if (!Ui.Font) return false;
			}
			var go = new GameObject("ModDeck UI");
			// Kept across scene loads, so the deck and its state outlive level changes.
			DontDestroyOnLoad(go);
			Instance = go.AddComponent<Deck>();
			// BuildFrame puts the canvas on this same object, which is why Deck is added as a
			// component before it runs.
			Instance.BuildFrame();
			return true;
		}

		internal static void Toggle()
		{
			// Builds the deck on first use, so the first press of the open key also creates it.
			if (!Ensure()) return;
			if (Instance.open)
				Instance.Close();
			else
				Instance.Open();
		}

		internal void Open()
		{
			// Plugins are read again on each open, so settings from plugins loaded since the last
			// open appear.
			LoadMods();
			open = true;
			openedAt = Time.unscaledTime;
			if (Keyboard.current != null)
			{
				// Removing before adding keeps OnChar attached exactly once, even if Open runs
				// twice without a Close.
				Keyboard.current.onTextInput -= OnChar;
				Keyboard.current.onTextInput += OnChar;
			}
			root.gameObject.SetActive(true);
			// The scale setting is read on every open, so a change to it shows the next time the
			// deck opens.
			box.localScale = Vector3.one * Plugin.CfgScale.Value;
			if (page != KeysPage && mods.All(m => m.Guid != page))
				page = KeysPage;
			scroll = 0;
			// Both panes rebuild on the next Update, after the new mod list and any page fallback.
			dirty = sideDirty = true;
			Say(Plugin.T("Changes are saved at once.", "Les changements sont enregistrés tout de suite."), 4f);
		}

		internal void Close()
		{
			// Returns early when already closed, so closedAt is not pushed forward and Blocking is
			// not extended.
			if (!open) return;
			// A pending text edit is committed rather than lost, and any key capture is dropped.
			StopEdit(true);
			StopListen();
			open = false;
			// Starts the 0.3 s Blocking window.
			closedAt = Time.unscaledTime;
			if (Keyboard.current != null) Keyboard.current.onTextInput -= OnChar;
			root.gameObject.SetActive(false);
		}

		// ------ data --------------------------------------------------------

		private void LoadMods()
		{
			mods.Clear();
			foreach (var kv in Chainloader.PluginInfos)
			{
				var info = kv.Value;
				// Plugins without a live instance have no config to show.
				if (info == null || info.Instance == null) continue;
				ConfigFile cfg;
				// A plugin whose Config getter throws is skipped, so one plugin cannot stop the
				// list from loading.
				try { cfg = info.Instance.Config; } catch { continue; }
				if (cfg == null || cfg.Count == 0) continue;
				var m = new Mod { Guid = info.Metadata.GUID, Name = info.Metadata.Name, Version = info.Metadata.Version.ToString(), Cfg = cfg };
				foreach (var kv2 in cfg)
					if (kv2.Value != null && !Hidden(kv2.Value)) m.Entries.Add(kv2.Value);
				if (m.Entries.Count > 0) mods.Add(m);
			}
			// Case-insensitive alphabetical order by name; this is the order of the side list and
			// of search results.
			mods.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
			// Clash counts include every key setting of the new list.
			Conflicts();
		}

		// Settings that exist for the mod's own bookkeeping, not to be changed - and which REPOConfig
		// has always hidden the same way, so the known markers are skipped here too.
		private static bool Hidden(ConfigEntryBase e)
		{
			// Spaces are removed and case is ignored before comparing, so "Config Version" and
			// "configversion" are both hidden.
			if (e.Definition.Key.Replace(" ", "").ToLowerInvariant() == "configversion") return true;
			var tags = e.Description?.Tags;
			if (tags == null) return false;
			foreach (var tag in tags)
			{
				if (tag is string s && (s.Equals("HideREPOConfig", StringComparison.OrdinalIgnoreCase)
					|| s.Equals("HideFromREPOConfig", StringComparison.OrdinalIgnoreCase)
					|| s.Equals("Hidden", StringComparison.OrdinalIgnoreCase))) return true;
				// Marker objects are read off by a Browsable field or property.
				try
				{
					// A tag whose Browsable field or property is false hides the entry; anything
					// else, including a reflection error, leaves it visible.
					var t = tag.GetType();
					var br = t.GetField("Browsable")?.GetValue(tag) ?? t.GetProperty("Browsable")?.GetValue(tag, null);
					if (br is bool b && !b) return true;
				}
				catch { }
			}
			return false;
		}

		// ------ status line -------------------------------------------------

		private void Say(string msg, float secs = 5f)
		{
			statusText.text = msg;
			// The message stays until Update blanks it once this time has passed.
			statusUntil = Time.unscaledTime + secs;
		}

		// ------ update ------------------------------------------------------

		private void Update()
		{
			// While closed, the only job is to watch the open key.
			if (!open)
			{
				// Opens only when a key is set, the close window has passed, chat isn't active and
				// the key is down.
				if (Plugin.CfgOpenKey.Value.MainKey != KeyCode.None && !Blocking
					&& (!ChatManager.instance || !ChatManager.instance.chatActive) && SafeIsDown())
					Toggle();
				return;
			}
			// Pause menu, remap prompts and the store all lock the cursor and block input.
			if (CursorManager.instance) CursorManager.instance.Unlock(0.2f);
			// Set every frame, since other code may hide the cursor again.
			Cursor.visible = true;
			// So a game keybind can be chosen without the character moving while rebinding.
			if (InputManager.instance && PlayerAvatar.instance)
			{
				SemiFunc.InputDisableMovement();
				SemiFunc.InputDisableAiming();
			}

			var kb = Keyboard.current;
			var mouse = Mouse.current;
			// True once 0.2 s have passed since Open; clicks and closing by key both wait for it.
			bool settled = Time.unscaledTime - openedAt > 0.2f; // reading the open key doesn't also close it

			// While a key is being captured, nothing else looks at the input.
			if (listenEntry != null || listenGame != null) { Listen(); return; }
			else
			{
				// During an edit, Esc clears a non-empty search and ends the edit without
				// committing. Otherwise it closes the deck, but only after the 0.2 s delay.
				if (kb != null && kb.escapeKey.wasPressedThisFrame)
					if (editEntry != null || editSearch)
					{ if (editSearch && search.Length > 0) { search = ""; dirty = sideDirty = true; } StopEdit(false); }
					else if (settled) { Close(); return; }

				// The open key does not close the deck while text is being typed or while Ctrl is
				// held.
				if (editEntry != null || editSearch) EditKeys(kb);
				else if (kb != null && settled && !kb.ctrlKey.isPressed && Plugin.CfgOpenKey.Value.MainKey != KeyCode.None && SafeIsDown())
				{ Close(); return; }
			}

			if (mouse != null)
			{
				// Screen pixels. The containment checks pass a null camera because the canvas is a
				// screen-space overlay.
				Vector2 pos = mouse.position.ReadValue();
				float wheel = mouse.scroll.ReadValue().y;
				if (Mathf.Abs(wheel) > 0.01f)
				{
					// The side list scrolls too once there are more mods than fit.
					if (RectTransformUtility.RectangleContainsScreenPoint(sideView, pos, null))
					{
						// Only the sign of the wheel is used: 80 units per notch for the side
						// list, 96 for the content. Clamping happens in the rebuild this sets off.
						sideScroll -= Mathf.Sign(wheel) * 80f;
						sideDirty = true;
					}
					else
					{
						scroll -= Mathf.Sign(wheel) * 96f;
						dirty = true;
					}
				}
				// No clicks are taken in the first 0.2 s, so the click or key that opened the deck
				// is not also read as a click.
				bool click = settled && mouse.leftButton.wasPressedThisFrame;
				bool held = mouse.leftButton.isPressed;
				hoverDesc = null;
				var wasDragging = dragging;
				bool inContent = RectTransformUtility.RectangleContainsScreenPoint(contentView, pos, null);
				bool inSide = RectTransformUtility.RectangleContainsScreenPoint(sideView, pos, null);
				// Fixed buttons (title bar, search, reset) read anywhere; the rest only inside their own
				// pane, and a click over a row never gets to a title-bar button it happens to cross.
				var hitFixed = Ui.Pump(fixedBtns, pos, click, held, ref dragging);
				// The side and row lists take a click only inside their own masked view and only
				// if no fixed button took it, so rows scrolled under the frame cannot be clicked.
				var hitSide = Ui.Pump(sideBtns, pos, click && inSide && hitFixed == null, held, ref dragging);
				var hitRow = Ui.Pump(rowBtns, pos, click && inContent && hitFixed == null, held, ref dragging);

				// A click that landed on no button is the dismissal the search field waits for.
				bool onButton = (hitFixed != null && (hitFixed.Click != null || hitFixed.Drag != null))
					|| (hitSide != null && hitSide.Click != null) || (hitRow != null && (hitRow.Click != null || hitRow.Drag != null));
				// A click on empty space commits the edit in progress.
				if (click && !onButton && (editEntry != null || editSearch)) StopEdit(true);

				// A drag that just ended redraws the rows.
				if (wasDragging != null && dragging == null) dirty = true;
			}
			// Three seconds after the first reset click, the button reads normally again and a
			// further click arms it anew.
			if (resetModBtn != null && resetModBtn.Label && Time.unscaledTime > resetModArm + 3f
				&& resetModBtn.Label.text != ResetModText())
				resetModBtn.Label.text = ResetModText();

			descText.text = string.IsNullOrEmpty(hoverDesc)
				? Plugin.T("Hover a setting to read what it does.", "Survolez un réglage pour voir ce qu'il fait.") : hoverDesc;
			if (statusText.text.Length > 0 && Time.unscaledTime > statusUntil) statusText.text = "";

			// Caret blink: (int)(t*2)%2 flips every half second. At t=3.2 it gives 6, which is
			// even, so the caret shows; at t=3.6 it gives 7, so a space shows.
			if (editLabel != null)
				editLabel.text = editBuffer + (((int)(Time.unscaledTime * 2f)) % 2 == 0 ? "<color=#FF9A1F>|</color>" : " ");
			if (editSearch)
				searchText.text = (search.Length > 0 ? search : "") + (((int)(Time.unscaledTime * 2f)) % 2 == 0 ? "<color=#FF9A1F>|</color>" : " ");

			// Rebuilding last means everything changed this frame is drawn in a single pass.
			if (sideDirty) { sideDirty = false; BuildSide(); }
			if (dirty) { dirty = false; BuildContent(); }
		}

		private static bool SafeIsDown()
		{
			// An exception from reading the setting or from IsDown counts as not pressed.
			try { return Plugin.CfgOpenKey.Value.IsDown(); } catch { return false; }
		}

		// Text is read from OnChar rather than from the keys, so it lands as typed in any layout.
		private void OnChar(char c)
		{
			// Ignored during key capture. Control characters such as backspace and enter are
			// handled by EditKeys from the keys themselves.
			if (!open || listenEntry != null || listenGame != null || char.IsControl(c)) return;
			// Search is capped at 40 characters, and each change scrolls the results back to the
			// top.
			if (editSearch) { if (search.Length < 40) { search += c; scroll = 0; dirty = sideDirty = true; } return; }
			if (editEntry != null && editBuffer.Length < 200) editBuffer += c;
		}

		private void EditKeys(Keyboard kb)
		{
			if (kb == null) return;
			// The first press deletes once. After Back has been held past 0.45 s, backHeld is set
			// back to 0.4, so another character goes every 0.05 s, about every third frame at 60
			// fps.
			bool back = kb.backspaceKey.wasPressedThisFrame;
			if (kb.backspaceKey.isPressed)
			{
				backHeld += Time.unscaledDeltaTime;
				if (backHeld > 0.45f) { back = true; backHeld = 0.4f; }
			}
			else backHeld = 0f;
			if (back)
			{
				if (editSearch && search.Length > 0) { search = search.Substring(0, search.Length - 1); dirty = sideDirty = true; }
				else if (editEntry != null && editBuffer.Length > 0) editBuffer = editBuffer.Substring(0, editBuffer.Length - 1);
			}
			// Either Enter key commits the edit.
			if (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame) StopEdit(true);
		}

		private void StartEdit(ConfigEntryBase e, TextMeshProUGUI label)
		{
			// Any earlier edit, or the search field, is committed first.
			StopEdit(true);
			editEntry = e;
			// Strings start from their raw value and everything else from Format, so a float
			// starts as its 3-decimal text, for example 0.12345 as "0.123".
			editBuffer = editStart = e.SettingType == typeof(string) ? ((string)e.BoxedValue ?? "") : Format(e);
			editLabel = label;
		}

		private void StopEdit(bool commit)
		{
			if (editSearch)
			{
				// Leaving the search field puts back the placeholder when the search is empty.
				editSearch = false;
				searchText.text = search.Length > 0 ? search : Plugin.T("Search...", "Rechercher...");
				searchText.color = search.Length > 0 ? Color.white : Ui.Dim;
			}
			// When only the search was being edited, nothing is written.
			if (editEntry == null) return;
			var e = editEntry;
			editEntry = null;
			editLabel = null;
			if (commit && editBuffer != editStart) SetFromText(e, editBuffer);
			dirty = true;
		}

		private void SetFromText(ConfigEntryBase e, string text)
		{
			try
			{
				var t = e.SettingType;
				// Strings are stored exactly as typed, including an empty string.
				if (t == typeof(string)) e.BoxedValue = text;
				else if (IsNumber(t))
				{
					double v;
					// A comma is read as a decimal point, so "1,5" becomes 1.5 whatever the system
					// culture. Text that still won't parse leaves the value unchanged.
					if (!double.TryParse(text.Replace(',', '.').Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
					{ Say(Plugin.T("Not a number.", "Ce n'est pas un nombre.")); return; }
					// SetNumber clamps the value to the range and rounds integers.
					SetNumber(e, v);
				}
				else
				{
					// Other types are parsed from the same text form the config file uses.
					e.SetSerializedValue(text);
				}
				// Echoes the stored value, which shows any clamping or rounding that was applied.
				Say(Plugin.T($"{e.Definition.Key} = {Format(e)}", $"{e.Definition.Key} = {Format(e)}"), 3f);
			}
			catch (Exception ex) { Say(Plugin.T("Invalid value: ", "Valeur invalide : ") + ex.Message); }
		}

		private void StartListen(ConfigEntryBase e, GameBind g)
		{
			// Commits any open edit, so the text and the capture never run together.
			StopEdit(true);
			listenEntry = e;
			listenGame = g;
			listenSince = Time.unscaledTime;
			pendingModifier = Key.None;
			// Thirty seconds, long enough to cover a capture that waits.
			Say(Plugin.T("Press a key or a mouse button...   Esc: cancel   Backspace: clear", "Appuyez sur une touche ou un bouton de souris...   Échap : annuler   Retour arrière : effacer"), 30f);
			dirty = true;
		}

		private void StopListen()
		{
			if (listenEntry == null && listenGame == null) return;
			listenEntry = null;
			listenGame = null;
			pendingModifier = Key.None;
			dirty = true;
		}

		private void Listen()
		{
			var kb = Keyboard.current;
			// The button that opened this must not also be its first answer.
			float age = Time.unscaledTime - listenSince;
			// The click that started the capture is not taken as its answer.
			if (age < 0.15f) return;

			// Esc cancels and leaves the binding as it was.
			if (kb != null && kb.escapeKey.wasPressedThisFrame) { StopListen(); Say(Plugin.T("Cancelled.", "Annulé."), 2f); return; }
			// Backspace clears a mod key to none. Game bindings have no clear here, so Backspace
			// is ignored for them.
			if (kb != null && kb.backspaceKey.wasPressedThisFrame && listenEntry != null)
			{
				Keys.ModSet(listenEntry, KeyCode.None, new List<KeyCode>());
				Say(Plugin.T($"{listenEntry.Definition.Key}: no key.", $"{listenEntry.Definition.Key} : aucune touche."), 3f);
				StopListen(); Conflicts(); return;
			}

			// A modifier released without a second key is the answer on its own.
			if (pendingModifier != Key.None && kb != null && !kb[pendingModifier].isPressed)
			{
				var ctl = kb[pendingModifier];
				Assign(Keys.ToKeyCode(ctl), "<Keyboard>/" + ctl.name, new List<KeyCode>());
				return;
			}

			string path;
			KeyCode code;
			Key key;
			// Nothing new this frame; the capture waits.
			if (!Keys.PressedThisFrame(age > 0.35f, out path, out code, out key)) return;
			// Escape and Backspace are the capture's own keys, never its answer.
			if (key == Key.Escape || key == Key.Backspace) return;
			// A modifier alone is only remembered. It is finished by a second key, or on its own
			// by release.
			if (key != Key.None && Keys.IsModifier(key)) { pendingModifier = key; return; }
			// Only a mod's own shortcut keeps the modifiers held with it; the game's key is a single input.
			Assign(code, path, listenEntry != null && listenEntry.SettingType == typeof(KeyboardShortcut)
				? Keys.HeldModifiers(key) : new List<KeyCode>());
		}

		private void Assign(KeyCode code, string path, List<KeyCode> modifiers)
		{
			// Game bindings are rebound by input path; a status message appears only when
			// GameRebind reports success.
			if (listenGame != null)
			{
				string name = listenGame.Label;
				if (Keys.GameRebind(listenGame, path))
					Say(Plugin.T($"{name}: {Keys.GameDisplay(listenGame)}", $"{name} : {Keys.GameDisplay(listenGame)}"), 3f);
			}
			else if (listenEntry != null)
			{
				// A capture that gives KeyCode.None is refused for mod settings, which store
				// KeyCode, and the capture ends.
				if (code == KeyCode.None)
				{
					Say(Plugin.T("This key can't be used by mods.", "Cette touche n'est pas utilisable par les mods."));
					StopListen();
					return;
				}
				Keys.ModSet(listenEntry, code, modifiers);
				Say(Plugin.T($"{listenEntry.Definition.Key}: {Keys.ModDisplay(listenEntry)}", $"{listenEntry.Definition.Key} : {Keys.ModDisplay(listenEntry)}"), 3f);
			}
			// Ends the capture, then recounts clashes and redraws the side list so its clash count
			// is current.
			StopListen();
			Conflicts();
			sideDirty = true;
		}

		// ------ clashes -----------------------------------------------------

		private void Conflicts()
		{
			// Game paths and mod key codes are both turned into tokens, so a game key and a mod
			// key on the same physical key add to one count.
			var uses = new Dictionary<string, int>();
			foreach (var g in Keys.Game)
			{
				var t = Keys.TokenOfPath(Keys.GamePath(g));
				if (t != null) uses[t] = uses.TryGetValue(t, out var c) ? c + 1 : 1;
			}
			foreach (var m in mods)
				foreach (var e in m.Entries.Where(Keys.IsKeySetting))
				{
					// A shortcut with modifiers is not counted.
					if (e.BoxedValue is KeyboardShortcut ks && ks.Modifiers.Any()) continue;
					var t = Keys.TokenOfKeyCode(Keys.ModMain(e));
					if (t != null) uses[t] = uses.TryGetValue(t, out var c) ? c + 1 : 1;
				}
			// A fresh dictionary replaces the old one, so keys no longer used stop counting.
			tokenUse = uses;
		}

		/// <summary>
		/// More than one use of a token is a clash.
		/// </summary>
		private bool Clash(string token) => token != null && tokenUse.TryGetValue(token, out var c) && c > 1;
		/// <summary>
		/// Counts clashing keys, not rows: three bindings on one key count as one clash.
		/// </summary>
		private int ClashCount => tokenUse.Values.Count(v => v > 1);

		// ------ value formatting --------------------------------------------

		private static bool IsNumber(Type t) =>
			t == typeof(int) || t == typeof(float) || t == typeof(double) || t == typeof(long) || t == typeof(short)
			|| t == typeof(byte) || t == typeof(decimal) || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte);
		/// <summary>
		/// decimal counts as a number but not as an integer, so SetNumber never rounds it.
		/// </summary>
		private static bool IsInteger(Type t) =>
			t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte)
			|| t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte);

		// AcceptableValueRange<T> is generic; read it back as min/max with reflection,
		// doubles either way, so there is no cast to build per numeric type.
		private static bool Range(ConfigEntryBase e, out double min, out double max)
		{
			// Outputs are zeroed so callers have defined values when this returns false.
			min = max = 0;
			var av = e.Description?.AcceptableValues;
			var t = av?.GetType();
			// Only AcceptableValueRange gives a range; a list of accepted values does not.
			if (t == null || !t.IsGenericType || t.GetGenericTypeDefinition() != typeof(AcceptableValueRange<>))
				return false;
			try
			{
				min = Convert.ToDouble(t.GetProperty("MinValue").GetValue(av), CultureInfo.InvariantCulture);
				max = Convert.ToDouble(t.GetProperty("MaxValue").GetValue(av), CultureInfo.InvariantCulture);
				// A range with max not above min is refused. Such a setting then gets no slider
				// and no clamping, which also keeps the slider from dividing by zero.
				return max > min;
			}
			catch { return false; }
		}

		// Values a setting may take: every item of an enum, or an explicit AcceptableValueList
		// (a string with a few fixed options, say).
		private static Array Choices(ConfigEntryBase e)
		{
			// For an enum, every value is offered, whatever the description allows.
			if (e.SettingType.IsEnum) return Enum.GetValues(e.SettingType);
			var av = e.Description?.AcceptableValues;
			var t = av?.GetType();
			if (t != null && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(AcceptableValueList<>))
			{
				// If the property read fails, the setting gets no picker.
				try { return t.GetProperty("AcceptableValues").GetValue(av) as Array; } catch { }
			}
			return null;
		}

		private static void SetNumber(ConfigEntryBase e, double v)
		{
			// Clamps first, then rounds integers. For an int range 0..10, 12.6 becomes 10.
			// Math.Round sends halves to the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
			if (Range(e, out var min, out var max)) v = Math.Max(min, Math.Min(max, v));
			var t = e.SettingType;
			object val = IsInteger(t)
				? Convert.ChangeType(Math.Round(v), t, CultureInfo.InvariantCulture)
				: Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
			e.BoxedValue = val;
		}

		private static string Format(ConfigEntryBase e)
		{
			var v = e.BoxedValue;
			if (v == null) return "";
			// Up to three decimals, with no trailing zeros: 1.23456 shows as "1.235" and 2.0 as
			// "2".
			if (v is float f) return f.ToString("0.###", CultureInfo.InvariantCulture);
			if (v is double d) return d.ToString("0.###", CultureInfo.InvariantCulture);
			if (v is bool b) return b ? Plugin.T("On", "Oui") : Plugin.T("Off", "Non");
			// Key settings read through ModDisplay, not as raw enum names.
			if (Keys.IsKeySetting(e)) return Keys.ModDisplay(e);
			if (v is string s) return s;
			// Falls back to the serialized text and then to ToString.
			try { return e.GetSerializedValue(); } catch { return v.ToString(); }
		}

		// For one value of a setting, as it would read typed on its own.
		private static string FormatValue(ConfigEntryBase e, object v)
		{
			if (v == null) return "";
			if (v is float f) return f.ToString("0.###", CultureInfo.InvariantCulture);
			if (v is double d) return d.ToString("0.###", CultureInfo.InvariantCulture);
			if (v is bool b) return b ? Plugin.T("On", "Oui") : Plugin.T("Off", "Non");
			// Used for the default and for each list choice, neither of which may be the current
			// value, so it works on the value passed in.
			if (v is KeyCode k) return k != KeyCode.None ? Keys.KeyName(k) : Plugin.T("none", "aucune");
			if (v is KeyboardShortcut sc) return sc.MainKey != KeyCode.None ? sc.ToString() : Plugin.T("none", "aucune");
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		private static bool IsDefault(ConfigEntryBase e)
		{
			// Also compares text forms, so values whose type lacks value equality still count as
			// default when they serialize the same.
			try { return Equals(e.BoxedValue, e.DefaultValue) || e.GetSerializedValue() == TomlTypeConverter.ConvertToString(e.DefaultValue, e.SettingType); }
			catch { return Equals(e.BoxedValue, e.DefaultValue); }
		}

		/// <summary>
		/// Builds the footer text: the key in bold, the mod and section, the description, and a
		/// line with the default, the range and up to 12 list values. Enums skip the value list,
		/// since the picker shows their values.
		/// </summary>
		private string Describe(ConfigEntryBase e, string mod)
		{
			var desc = e.Description?.Description;
			if (string.IsNullOrEmpty(desc)) desc = Plugin.T("No description.", "Pas de description.");
			var info = Plugin.T("Default: ", "Défaut : ") + FormatValue(e, e.DefaultValue);
			if (Range(e, out double min, out double max))
				info += "   " + Plugin.T("Range: ", "Plage : ") + min.ToString("0.###", CultureInfo.InvariantCulture) + " – " + max.ToString("0.###", CultureInfo.InvariantCulture);
			var choices = Choices(e);
			if (choices != null && !e.SettingType.IsEnum && choices.Length <= 12)
				info += "   " + Plugin.T("Values: ", "Valeurs : ") + string.Join(", ", choices.Cast<object>().Select(o => FormatValue(e, o)));
			return $"<b>{e.Definition.Key}</b>  <color=#9AA0AA>[{(mod != null ? mod + " · " : "")}{e.Definition.Section}]</color>\n{desc}\n<color=#9AA0AA>{info}</color>";
		}

		// ------ building ----------------------------------------------------

		private string ResetModText() => page == KeysPage
			? Plugin.T("RESET GAME KEYS", "TOUCHES DU JEU PAR DÉFAUT")
			: Plugin.T("RESET THIS MOD", "RÉINITIALISER LE MOD");

		private void BuildFrame()
		{
			var canvas = gameObject.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			// Above the pause menu.
			canvas.sortingOrder = 32100;
			var scaler = gameObject.AddComponent<CanvasScaler>();
			// Scales with screen size against 1920x1080. A match of 0.5 weighs width and height
			// equally, so the frame keeps its proportions on other aspect ratios.
			scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			scaler.referenceResolution = new Vector2(1920, 1080);
			scaler.matchWidthOrHeight = 0.5f;
			gameObject.AddComponent<GraphicRaycaster>();

			var container = (RectTransform)transform;
			// Root stretches over the whole screen with a 60% black backdrop behind the box.
			root = new GameObject("Root", typeof(RectTransform)).GetComponent<RectTransform>();
			root.SetParent(container, false);
			root.anchorMin = Vector2.zero;
			root.anchorMax = Vector2.one;
			root.offsetMin = root.offsetMax = Vector2.zero;
			Ui.Img(root, new Color(0, 0, 0, 0.6f), true);

			box = new GameObject("Box", typeof(RectTransform)).GetComponent<RectTransform>();
			box.SetParent(root, false);
			// Box is W×H, centred. Open scales it by the scale setting without moving its centre.
			box.anchorMin = box.anchorMax = box.pivot = new Vector2(0.5f, 0.5f);
			box.sizeDelta = new Vector2(W, H);
			Ui.Img(box, Ui.Panel, true);
			Ui.Img(Ui.Rect(box, Vector2.zero, new Vector2(W, 6), "R"), Ui.Orange);

			Ui.Text(box, "MOD<color=#FF9A1F>DECK</color>", 40, Color.white, TextAlignmentOptions.MidlineLeft, new Vector2(28, -14), new Vector2(400, 56)).fontStyle = FontStyles.Bold;
			Ui.Text(box, Plugin.T("Settings & keys", "Réglages & touches"), 18, Ui.Grey, TextAlignmentOptions.MidlineLeft, new Vector2(250, -24), new Vector2(300, 40));

			// A click anywhere the search box isn't just closes it.
			searchBtn = Ui.Button(fixedBtns, box, null, new Vector2(940, -18), new Vector2(440, HeadRowH),
				() => { StopEdit(true); editSearch = true; }, 18, true);
			searchBtn.Base = new Color(0.1f, 0.11f, 0.13f);
			searchBtn.Over = new Color(0.16f, 0.17f, 0.2f);
			searchText = Ui.Text(searchBtn.Rt, Plugin.T("Search...", "Rechercher..."), 19, Ui.Dim, TextAlignmentOptions.MidlineLeft, new Vector2(14, 0), new Vector2(410, HeadRowH));
			Ui.Button(fixedBtns, box, "X", new Vector2(1428, -16), new Vector2(RowH, 46), Close, 22, true);

			// The side panel sits between the header band and the footer band.
			side = Ui.Rect(box, new Vector2(0, -HeadH), new Vector2(SideW, H - HeadH - FootH), "Side");
			Ui.Img(side, Ui.Side);
			sideView = Ui.Rect(side, new Vector2(0, -8), new Vector2(SideW, H - HeadH - FootH - 16), "SideView");
			// Clipping hides side rows that are scrolled partly out of view.
			sideView.gameObject.AddComponent<RectMask2D>();

			pageTitle = Ui.Text(box, "", 30, Color.white, TextAlignmentOptions.MidlineLeft, new Vector2(360, -HeadH - 8), new Vector2(700, 40));
			pageTitle.fontStyle = FontStyles.Bold;
			pageSub = Ui.Text(box, "", 16, Ui.Grey, TextAlignmentOptions.MidlineLeft, new Vector2(362, -HeadH - 44), new Vector2(800, 24));
			resetModBtn = Ui.Button(fixedBtns, box, ResetModText(), new Vector2(1170, -HeadH - 12), new Vector2(300, 40), ResetPage, 16, true);

			contentView = Ui.Rect(box, new Vector2(344, -ContentTop), new Vector2(W - 358, H - HeadH - FootH - 66), "ContentView");
			contentView.gameObject.AddComponent<RectMask2D>();
			// Rows are placed straight into the masked view at offsets minus scroll; there is no
			// separate scrolling child.
			content = contentView;

			Ui.Img(Ui.Rect(box, new Vector2(0, -(H - FootH)), new Vector2(W, 1), "R"), new Color(1, 1, 1, 0.1f));
			descText = Ui.Text(box, "", 17, Color.white, TextAlignmentOptions.TopLeft, new Vector2(28, -(H - FootH + 10)), new Vector2(ResetX, 82), true);
			statusText = Ui.Text(box, "", 17, Ui.Green, TextAlignmentOptions.TopRight, new Vector2(1070, -(H - FootH + 10)), new Vector2(400, 82), true);

			// Hidden until Open.
			root.gameObject.SetActive(false);
		}

		private void BuildSide()
		{
			sideBtns.Clear();
			// Every side button is rebuilt from scratch; Destroy takes effect at the end of the
			// frame.
			for (int i = sideView.childCount - 1; i >= 0; i--) Destroy(sideView.GetChild(i).gameObject);
			var entries = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(KeysPage, Plugin.T("Keys", "Touches")) };
			foreach (var m in mods) entries.Add(new KeyValuePair<string, string>(m.Guid, m.Name));

			const float rowH = HeadRowH;
			// The rect height is zero before the first layout, so the height is computed from the
			// constants instead.
			float viewH = sideView.rect.height > 0 ? sideView.rect.height : (H - HeadH - FootH - 16);
			// Forty-two units per entry plus 30 for the MODS label. With 20 mods, 21 entries give
			// 912; against a view of 672 (860-76-96-16), sideScroll can go up to 240.
			float total = entries.Count * rowH + 30;
			sideScroll = Mathf.Clamp(sideScroll, 0, Mathf.Max(0, total - viewH));
			float y = sideScroll;

			for (int i = 0; i < entries.Count; i++)
			{
				// The label sits just before the first mod, below the Keys entry.
				if (i == 1)
				{
					// Section label drawn inside the view, so it scrolls with the rest.
					Ui.Text(sideView, Plugin.T($"MODS ({mods.Count})", $"MODS ({mods.Count})"), 14, Ui.Grey, TextAlignmentOptions.MidlineLeft,
						new Vector2(22, y - 4), new Vector2(200, 26));
					y -= 30;
				}
				// Off-screen rows aren't built at all, so a long mod list stays cheap.
				string id = entries[i].Key;
				// Rows outside the view plus one row's margin are skipped, but y still advances so
				// the rows below keep their places.
				if (y < -viewH - rowH || y > rowH) { y -= rowH; continue; }
				var sb = Ui.Button(sideBtns, sideView, null, new Vector2(10, y), new Vector2(310, rowH - 4), () =>
				{
					// id is declared inside the loop, so each button's closure keeps its own page.
					// Switching page clears the search and drops any edit without committing it.
					page = id;
					scroll = 0;
					search = "";
					StopEdit(false);
					dirty = sideDirty = true;
				}, 18, true);
				sb.Base = new Color(0, 0, 0, 0); sb.Over = new Color(1, 0.58f, 0.12f, 0.25f);
				// No page is marked selected while a search is showing.
				sb.Selected = page == id && search.Length == 0;
				if (sb.Selected) sb.Over = new Color(1, 0.58f, 0.12f, 0.35f);
				string right;
				if (id == KeysPage)
				{
					int clashes = ClashCount;
					right = clashes > 0 ? $"<color=#FF9A1F>{clashes} {Plugin.T(clashes == 1 ? "clash" : "clashes", clashes == 1 ? "conflit" : "conflits")}</color>" : "";
				}
				else
				{
					var m = mods.First(mm => mm.Guid == id);
					// While searching, each mod shows how many of its settings match rather than
					// its total.
					int n = search.Length > 0 ? m.Entries.Count(e => Match(m, e)) : m.Entries.Count;
					right = $"<color=#7A808A>{n}</color>";
				}
				// Greyed only when a search hides every one of this mod's settings.
				bool noResults = search.Length > 0 && id != KeysPage
					&& mods.First(mm => mm.Guid == id).Entries.Count(e => Match(mods.First(mm => mm.Guid == id), e)) == 0;
				sb.Label = Ui.Text(sb.Rt, entries[i].Value, 18, noResults ? Ui.Dim : Color.white, TextAlignmentOptions.MidlineLeft,
					new Vector2(12, 0), new Vector2(220, rowH - 4));
				sb.Text = noResults ? Ui.Dim : Color.white;
				sb.TextOver = Color.white;
				Ui.Text(sb.Rt, right, 15, Ui.Grey, TextAlignmentOptions.MidlineRight, new Vector2(190, 0), new Vector2(110, rowH - 4));
				y -= rowH;
			}
		}

		private bool Match(Mod m, ConfigEntryBase e)
		{
			// An empty search matches everything.
			if (search.Length == 0) return true;
			string q = search.ToLowerInvariant();
			// Case-insensitive substring match. A match on the mod's name brings in all of that
			// mod's settings.
			return m.Name.ToLowerInvariant().Contains(q)
				|| e.Definition.Key.ToLowerInvariant().Contains(q)
				|| e.Definition.Section.ToLowerInvariant().Contains(q)
				|| (e.Description?.Description ?? "").ToLowerInvariant().Contains(q);
		}

		private List<Row> Rows()
		{
			var rows = new List<Row>();
			// A search spans every mod regardless of page, grouped under a header per mod.
			if (search.Length > 0)
			{
				foreach (var m in mods)
				{
					var hits = m.Entries.Where(e => Match(m, e)).ToList();
					if (hits.Count == 0) continue;
					rows.Add(new Row { K = Kind.Header, Text = m.Name, H = HeadRowH });
					foreach (var e in hits) rows.Add(new Row { K = Kind.Entry, E = e, Sub = m.Name, H = RowH });
				}
				// Matching game keys go at the very top, under their own header.
				var gh = Keys.Game.Where(g => Keys.Available(g) && g.Label.ToLowerInvariant().Contains(search.ToLowerInvariant())).ToList();
				if (gh.Count > 0)
				{
					rows.Insert(0, new Row { K = Kind.Header, Text = Plugin.T("GAME KEYS", "TOUCHES DU JEU"), H = HeadRowH });
					rows.InsertRange(1, gh.Select(g => new Row { K = Kind.Game, G = g, H = RowH }));
				}
				// An empty result still gives one row, so the pane says so.
				if (rows.Count == 0) rows.Add(new Row { K = Kind.Note, Text = Plugin.T("Nothing matches.", "Aucun résultat."), H = 40 });
				return rows;
			}

			// The key page: available game bindings first, then the key settings of each mod,
			// under that mod's name.
			if (page == KeysPage)
			{
				rows.Add(new Row { K = Kind.Header, Text = Plugin.T("GAME", "JEU"), H = HeadRowH });
				foreach (var g in Keys.Game)
					if (Keys.Available(g)) rows.Add(new Row { K = Kind.Game, G = g, H = RowH });
				foreach (var m in mods)
				{
					var keys = m.Entries.Where(e => Keys.IsKeySetting(e)).ToList();
					if (keys.Count == 0) continue;
					rows.Add(new Row { K = Kind.Header, Text = m.Name, H = HeadRowH });
					foreach (var e in keys) rows.Add(new Row { K = Kind.Entry, E = e, Sub = m.Name, H = RowH });
				}
				return rows;
			}

			// If the page's mod is gone, the page is empty.
			var mod = mods.FirstOrDefault(m => m.Guid == page);
			if (mod == null) return rows;
			// Sections in the order their entries were added, each listing its own entries.
			foreach (var sec in mod.Entries.Select(e => e.Definition.Section).Distinct())
			{
				rows.Add(new Row { K = Kind.Header, Text = sec, H = HeadRowH });
				foreach (var e in mod.Entries.Where(e => e.Definition.Section == sec))
					rows.Add(new Row { K = Kind.Entry, E = e, Sub = mod.Name, H = RowH });
			}
			return rows;
		}

		private void BuildContent()
		{
			// Clears every row and button; the caret label is dropped with them, and EntryRow
			// reattaches it to the rebuilt row.
			rowBtns.Clear();
			for (int i = content.childCount - 1; i >= 0; i--) Destroy(content.GetChild(i).gameObject);
			editLabel = null;

			if (search.Length > 0)
			{
				pageTitle.text = Plugin.T("Search: ", "Recherche : ") + search;
				pageSub.text = Plugin.T("All mods", "Tous les mods");
				// The reset button is hidden during a search, since a search covers several mods.
				resetModBtn.Rt.gameObject.SetActive(false);
			}
			else if (page == KeysPage)
			{
				pageTitle.text = Plugin.T("Keys", "Touches");
				int clashes = ClashCount;
				pageSub.text = Plugin.T("Click a key, then press the new one. ", "Cliquez sur une touche, puis appuyez sur la nouvelle. ")
					+ (clashes > 0 ? $"<color=#FF9A1F>{clashes} {Plugin.T(clashes == 1 ? "key used twice" : "keys used twice", clashes == 1 ? "touche utilisée deux fois" : "touches utilisées deux fois")} (!)</color>"
					: Plugin.T("No clash.", "Aucun conflit."));
				resetModBtn.Rt.gameObject.SetActive(true);
			}
			else
			{
				var m = mods.FirstOrDefault(x => x.Guid == page);
				pageTitle.text = m != null ? m.Name : "";
				pageSub.text = m != null ? $"v{m.Version}   ·   {m.Guid}   ·   {m.Entries.Count} " + Plugin.T("settings", "réglages") : "";
				resetModBtn.Rt.gameObject.SetActive(m != null);
			}
			// The normal reset label comes back unless the button was armed in the last 3 s.
			if (resetModBtn.Label && Time.unscaledTime > resetModArm + 3f) resetModBtn.Label.text = ResetModText();

			var rows = Rows();
			// Same fallback as the side list: 860-76-96-66 = 622 before the first layout.
			float viewH = content.rect.height > 0 ? content.rect.height : (H - HeadH - FootH - 66);
			float total = rows.Sum(r => r.H) + 20;
			// With rows totalling 1500 plus 20 padding against a view of 622, scroll can go up to
			// 898.
			scroll = Mathf.Clamp(scroll, 0, Mathf.Max(0, total - viewH));

			float y = 0;
			int stripe = 0;
			foreach (var r in rows)
			{
				// Rows out of view aren't built at all.
				float top = y - scroll;
				y += r.H;
				// Rows more than 2 units outside the view aren't built. The stripe still counts
				// skipped rows, so each row keeps its shade while the page scrolls.
				if (top + r.H < -2 || top > viewH + 2) { if (r.K != Kind.Header) stripe++; continue; }
				switch (r.K)
				{
					case Kind.Header:
						Ui.Text(content, r.Text.ToUpperInvariant(), 17, Ui.Orange, TextAlignmentOptions.BottomLeft,
							new Vector2(10, -top), new Vector2(900, r.H - 8)).fontStyle = FontStyles.Bold;
						Ui.Img(Ui.Rect(content, new Vector2(10, -top - r.H + 4), new Vector2(content.rect.width - 20, 1), "R"), new Color(1, 0.58f, 0.12f, 0.35f));
						break;
					case Kind.Note:
						Ui.Text(content, r.Text, 18, Ui.Grey, TextAlignmentOptions.MidlineLeft, new Vector2(16, -top), new Vector2(900, r.H));
						break;
					case Kind.Game:
						GameRow(r.G, top, stripe++ % 2 == 0);
						break;
					case Kind.Entry:
						EntryRow(r.E, r.Sub, top, stripe++ % 2 == 0);
						break;
				}
			}

			// Scroll hint: a thin bar down the side, only when there is more than fits.
			if (total > viewH)
			{
				// The bar is in proportion to the visible share, but never under 30 units. With
				// viewH 622 and total 1520 it is about 254.5 tall; at half of the 898 maximum
				// scroll its top sits at about 183.7.
				float barH = Mathf.Max(30, viewH * viewH / total);
				float barTop = (viewH - barH) * (scroll / Mathf.Max(1, total - viewH));
				Ui.Img(Ui.Rect(content, new Vector2(content.rect.width - 6, -barTop), new Vector2(4, barH), "R"), new Color(1, 1, 1, 0.18f));
			}
		}

		// A row is a big, full-width hit target you can see - not just the small control at its end.
		private RectTransform RowBase(float top, bool stripe, Action hover)
		{
			// Rows stop 12 units short of the right edge, leaving the strip where the scroll bar
			// is drawn, at width-6 and 4 wide.
			var row = Ui.Rect(content, new Vector2(0, -top), new Vector2(content.rect.width - 12, RowH - 4), "Row");
			var bg = Ui.Img(row, stripe ? Ui.RowA : Ui.RowB);
			var btn = new Btn { Rt = row, Img = bg, Base = stripe ? Ui.RowA : Ui.RowB, Over = new Color(0.12f, 0.13f, 0.16f), Off = Ui.BtnOff, Hover = hover };
			// Behind the row's own controls.
			rowBtns.Insert(0, btn);
			return row;
		}

		private void GameRow(GameBind g, float top, bool stripe)
		{
			RowBase(top, stripe, () => hoverDesc = $"<b>{g.Label}</b>  <color=#9AA0AA>[{Plugin.T("game", "jeu")}]</color>\n"
				+ Plugin.T("A key of the game itself, saved with the game's own controls.", "Une touche du jeu lui-même, enregistrée avec les contrôles du jeu."));
			// The same token comparison as Conflicts, so the row marker agrees with the counts.
			bool clash = Clash(Keys.TokenOfPath(Keys.GamePath(g)));
			Ui.Text(content, (clash ? "<color=#FF9A1F>! </color>" : "") + g.Label, 19, Color.white, TextAlignmentOptions.MidlineLeft,
				new Vector2(18, -top), new Vector2(CtrlX - 30, RowH - 4));

			bool listening = listenGame == g;
			var btn = Ui.Button(rowBtns, content, listening ? Plugin.T("PRESS A KEY...", "APPUYEZ...") : Keys.GameDisplay(g),
				new Vector2(CtrlX, -top - 5), new Vector2(320, 34), () => StartListen(null, g), 18, true);
			btn.Selected = listening;
			if (clash && !listening) btn.Text = Ui.Orange;

			Ui.Button(rowBtns, content, Plugin.T("Reset", "Défaut"), new Vector2(ResetX, -top - 7), new Vector2(FootH, 30),
				() => { Keys.GameReset(g); Conflicts(); dirty = sideDirty = true; }, 14, !Keys.GameIsDefault(g));
		}

		private void EntryRow(ConfigEntryBase e, string mod, float top, bool stripe)
		{
			// The mod name appears in the description only where rows from several mods are mixed,
			// as in a search or on the key page.
			RowBase(top, stripe, () => hoverDesc = Describe(e, search.Length > 0 || page == KeysPage ? mod : null));
			bool keySetting = Keys.IsKeySetting(e);
			// A shortcut with modifiers never counts as a clash.
			bool clash = keySetting && !(e.BoxedValue is KeyboardShortcut sc0 && sc0.Modifiers.Any()) && Clash(Keys.TokenOfKeyCode(Keys.ModMain(e)));
			string label = (clash ? "<color=#FF9A1F>! </color>" : "") + Pretty(e.Definition.Key);
			// Search results also show each setting's section, since rows from different sections
			// sit together.
			if (search.Length > 0) label += "  <size=14><color=#7A808A>" + e.Definition.Section + "</color></size>";
			Ui.Text(content, label, 19, Color.white, TextAlignmentOptions.MidlineLeft,
				new Vector2(18, -top), new Vector2(CtrlX - 30, RowH - 4));

			float x = CtrlX;
			float ctrlY = -top - 5;
			float ch = 34;
			TextMeshProUGUI valLabel = null;
			var t = e.SettingType;
			var choices = Choices(e);

			if (t == typeof(bool))
			{
				// A bool is a single toggle, green when on.
				bool on = (bool)e.BoxedValue;
				var b = Ui.Button(rowBtns, content, on ? Plugin.T("ON", "OUI") : Plugin.T("OFF", "NON"),
					new Vector2(x, ctrlY), new Vector2(140, ch), () => { e.BoxedValue = !(bool)e.BoxedValue; dirty = true; }, 17, true);
				if (on) { b.Base = new Color(0.2f, 0.55f, 0.3f); b.Over = new Color(0.3f, 0.75f, 0.42f); }
			}
			else if (keySetting)
			{
				// Key settings are checked before the choice picker, so a key setting gets a
				// capture button even when its type is an enum.
				bool listening = listenEntry == e;
				var b = Ui.Button(rowBtns, content, listening ? Plugin.T("PRESS A KEY...", "APPUYEZ...") : Keys.ModDisplay(e).ToUpperInvariant(),
					new Vector2(x, ctrlY), new Vector2(320, ch), () => StartListen(e, null), 17, true);
				b.Selected = listening;
				if (clash && !listening) b.Text = Ui.Orange;
			}
			else if (choices != null && choices.Length > 0)
			{
				// The name of what is picked rather than its position in the list; clicking it steps forward.
				Ui.Button(rowBtns, content, "<", new Vector2(x, ctrlY), new Vector2(40, ch), () => Cycle(e, choices, -1), 18, true);
				Ui.Button(rowBtns, content, FormatValue(e, e.BoxedValue), new Vector2(x + 44, ctrlY), new Vector2(312, ch),
					() => Cycle(e, choices, 1), 17, true);
				Ui.Button(rowBtns, content, ">", new Vector2(x + 360, ctrlY), new Vector2(40, ch), () => Cycle(e, choices, 1), 18, true);
			}
			else if (IsNumber(t) && Range(e, out double min, out double max))
			{
				// A real slider: the track, where you are on it, and you drag it.
				float frac = (float)((Convert.ToDouble(e.BoxedValue, CultureInfo.InvariantCulture) - min) / (max - min));
				var track = Ui.Button(rowBtns, content, null, new Vector2(x, ctrlY), new Vector2(330, ch), null, 18, true);
				track.Base = new Color(0, 0, 0, 0); track.Over = new Color(1, 1, 1, 0.04f);
				var rail = Ui.Rect(track.Rt, new Vector2(0, -ch / 2 + 4), new Vector2(330, 8), "R");
				Ui.Img(rail, new Color(1, 1, 1, 0.12f));
				var fill = Ui.Rect(rail, Vector2.zero, new Vector2(330 * frac, 8), "R");
				Ui.Img(fill, Ui.Orange);
				// The grip, so the fill left of it reads as a thumb being dragged along a track
				// rather than as one bar that happens to change length.
				var knob = Ui.Rect(track.Rt, new Vector2(330 * frac - 7, -ch / 2 + 11), new Vector2(14, 22), "R");
				Ui.Img(knob, Color.white);
				// The value beside it, typed in on a click.
				var valBtn = Ui.Button(rowBtns, content, Format(e), new Vector2(x + 344, ctrlY), new Vector2(130, ch), null, 17, true);
				valBtn.Click = () => StartEdit(e, valBtn.Label);
				valLabel = valBtn.Label;
				// Whole numbers are left to SetNumber's rounding.
				bool integer = IsInteger(t);
				track.Drag = f =>
				{
					// The drag argument is used as a fraction of the range.
					double v = min + (max - min) * f;
					if (!integer)
					{
						// Rounds to a step that suits the range, so the readout stays short.
						double p = max - min <= 2 ? 0.01 : max - min <= 20 ? 0.05 : max - min <= 200 ? 0.5 : 1;
						v = Math.Round(v / p) * p;
					}
					SetNumber(e, v);
					// The fill, knob and readout follow the value as set.
					frac = (float)((Convert.ToDouble(e.BoxedValue, CultureInfo.InvariantCulture) - min) / (max - min));
					fill.sizeDelta = new Vector2(330 * frac, 8);
					knob.anchoredPosition = new Vector2(330 * frac - 7, knob.anchoredPosition.y);
					if (valBtn.Label) valBtn.Label.text = Format(e);
				};
			}
			else if (IsNumber(t))
			{
				// Numbers without a usable range get minus and plus buttons around a value that
				// can be typed into.
				Ui.Button(rowBtns, content, "-", new Vector2(x, ctrlY), new Vector2(40, ch), () => Step(e, -1), 20, true);
				var valBtn = Ui.Button(rowBtns, content, Format(e), new Vector2(x + 44, ctrlY), new Vector2(220, ch), null, 17, true);
				valBtn.Click = () => StartEdit(e, valBtn.Label);
				valLabel = valBtn.Label;
				Ui.Button(rowBtns, content, "+", new Vector2(x + 268, ctrlY), new Vector2(40, ch), () => Step(e, 1), 20, true);
			}
			else
			{
				bool isColor = t == typeof(Color);
				// Any other type is edited as text. Colours get a narrower field with a swatch
				// beside it.
				var b = Ui.Button(rowBtns, content, null, new Vector2(x, ctrlY), new Vector2(isColor ? 420 : 480, ch), null, 18, true);
				b.Base = new Color(0.1f, 0.11f, 0.13f); b.Over = new Color(0.16f, 0.17f, 0.2f);
				var lbl = Ui.Text(b.Rt, Format(e), 17, Color.white, TextAlignmentOptions.MidlineLeft, new Vector2(12, 0), new Vector2((isColor ? 420 : 480) - 24, ch));
				b.Click = () => StartEdit(e, lbl);
				valLabel = lbl;
				if (isColor && e.BoxedValue is Color c) Ui.Img(Ui.Rect(content, new Vector2(x + 430, ctrlY), new Vector2(50, ch), "R"), c);
			}
			// Keeps the caret on this row's label after a rebuild during an edit.
			if (editEntry == e && valLabel != null) editLabel = valLabel;

			Ui.Button(rowBtns, content, Plugin.T("Reset", "Défaut"), new Vector2(ResetX, -top - 7), new Vector2(FootH, 30), () =>
			{
				// Resetting a key setting also recounts clashes; both panes redraw.
				e.BoxedValue = e.DefaultValue; if (keySetting) Conflicts(); dirty = sideDirty = true;
			}, 14, !IsDefault(e));
		}

		private static string Pretty(string key)
		{
			if (string.IsNullOrEmpty(key)) return key;
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < key.Length; i++)
			{
				char c = key[i];
				if (c == '_') { sb.Append(' '); continue; }
				// Underscores become spaces, and a space goes before a capital that follows a
				// lowercase letter. "MaxSpeed" reads "Max Speed", while "HUDScale" stays as it is.
				if (i > 0 && char.IsUpper(c) && char.IsLower(key[i - 1])) sb.Append(' ');
				sb.Append(c);
			}
			return sb.ToString();
		}

		private void Cycle(ConfigEntryBase e, Array choices, int dir)
		{
			int i = 0;
			// A value not found among the choices counts as index 0.
			for (int k = 0; k < choices.Length; k++) if (Equals(choices.GetValue(k), e.BoxedValue)) { i = k; break; }
			// Wraps around. With 3 choices at index 0, a step of -1 gives (0-1+3)%3 = 2.
			i = (i + dir + choices.Length) % choices.Length;
			e.BoxedValue = choices.GetValue(i);
			dirty = true;
		}

		private void Step(ConfigEntryBase e, int dir)
		{
			double cur = Convert.ToDouble(e.BoxedValue, CultureInfo.InvariantCulture);
			// Integers step by 1. Other numbers step by 0.1 below 10 in magnitude and by 1 from 10
			// up, so 3.2 moves by 0.1 and 12 moves by 1.
			double step = IsInteger(e.SettingType) ? 1 : (Math.Abs(cur) >= 10 ? 1 : 0.1);
			var kb = Keyboard.current;
			// Holding Shift multiplies the step by 10.
			if (kb != null && kb.shiftKey.isPressed) step *= 10;
			// A step past the type's own bounds, such as minus on an unsigned 0, leaves the value
			// as it is.
			try { SetNumber(e, cur + dir * step); } catch (OverflowException) { }
			dirty = true;
		}

		private void ResetPage()
		{
			// Asks for a second click within three seconds before resetting anything.
			if (Time.unscaledTime > resetModArm + 3f)
			{
				resetModArm = Time.unscaledTime;
				if (resetModBtn.Label) resetModBtn.Label.text = Plugin.T("CLICK AGAIN TO CONFIRM", "CLIQUEZ ENCORE POUR CONFIRMER");
				return;
			}
			// The second click disarms, so a third click starts the confirmation again.
			resetModArm = -10f;
			if (page == KeysPage)
			{
				// Only available game bindings that differ from their default are reset.
				foreach (var g in Keys.Game) if (Keys.Available(g) && !Keys.GameIsDefault(g)) Keys.GameReset(g);
				Say(Plugin.T("Game keys back to default.", "Touches du jeu remises par défaut."), 5f);
			}
			else
			{
				var m = mods.FirstOrDefault(x => x.Guid == page);
				if (m == null) return;
				// Each entry is reset on its own, so one that throws does not stop the rest.
				foreach (var e in m.Entries) try { e.BoxedValue = e.DefaultValue; } catch { }
				Say(Plugin.T($"{m.Name}: every setting back to default.", $"{m.Name} : tous les réglages remis par défaut."), 5f);
			}
			// Resets may change keys, so clashes are recounted before both panes redraw.
			Conflicts();
			dirty = sideDirty = true;
		}
	}
}
