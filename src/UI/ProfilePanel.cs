/*
 * Builds and drives a profile panel in Unity UI: the constructor lays out a name field, username
 * and password fields and action buttons under the canvas, then leaves the panel hidden. Each
 * button routes to a `PlayerProfile` call. `Refresh` redraws the status line, the name field and
 * the sign-out button from `PlayerProfile`, and runs on open, after each action and whenever
 * `PlayerProfile.Changed` fires. `SetMessage` reports the outcome of each action, coloured by
 * success.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DradeNor.Networking;

namespace DradeNor.UI
{
	/// <summary>
	/// Profile panel: shows the current display name and lets players change it or sign in.
	/// </summary>
	public class ProfilePanel
	{
		/// <summary>
		/// Panel object that every widget is parented under, directly or through another widget;
		/// showing and hiding it shows and hides the whole panel.
		/// </summary>
		private readonly GameObject root;
		private readonly Color accent;

		/// <summary>
		/// The status label, name field and sign-out button must exist before `Refresh` first runs,
		/// since `Refresh` reads them; `status` has no null check there.
		/// </summary>
		private HudLabel status;
		private HudLabel message;
		private TMP_InputField nameField;
		private TMP_InputField usernameField;
		private TMP_InputField passwordField;
		private GameObject signOutButton;

		public ProfilePanel(Transform canvas, Color accentColor)
		{
			accent = accentColor;

			// Widgets below are anchored to the panel's top edge with a top pivot, so each
			// negative y is a distance down from that edge, e.g. the status line sits 86 units
			// below the top.
			root = new GameObject("Profile Panel", typeof(RectTransform), typeof(Image));
			root.transform.SetParent(canvas, false);

			var rect = root.GetComponent<RectTransform>();
			rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
			rect.sizeDelta = new Vector2(720f, 660f);
			rect.anchoredPosition = new Vector2(120f, 0f);
			root.GetComponent<Image>().color = new Color(0.05f, 0.06f, 0.09f, 0.97f);

			Title(rect, "PROFILE");
			status = Line(rect, "Status", -86f, 24, new Color(1f, 1f, 1f, 0.75f));

			Line(rect, "Name Heading", -140f, 22, accent).Text = "DISPLAY NAME";
			nameField = Field(rect, "Name", -178f, "Pick a name", false);
			Button(rect, "SAVE NAME", new Vector2(0f, -240f), 260f, accent, SaveName);

			Divider(rect, -296f);

			Line(rect, "Account Heading", -326f, 22, accent).Text = "ACCOUNT";
			usernameField = Field(rect, "Username", -364f, "Username", false);
			passwordField = Field(rect, "Password", -424f, "Password", true);

			Button(rect, "CREATE ACCOUNT", new Vector2(-140f, -488f), 260f, accent, CreateAccount);
			Button(rect, "SIGN IN", new Vector2(140f, -488f), 260f, new Color(0.25f, 0.27f, 0.32f, 0.95f), SignIn);
			signOutButton = Button(rect, "SIGN OUT", new Vector2(0f, -544f), 260f,
				new Color(0.32f, 0.16f, 0.16f, 0.95f), SignOut);

			message = Line(rect, "Message", -590f, 20, new Color(1f, 0.6f, 0.5f));
			CloseButton(rect);

			// Subscribing keeps the status line current when the profile changes from elsewhere;
			// `Dispose` removes this handler again.
			PlayerProfile.Changed += Refresh;
			Refresh();
			// Hidden only after the first `Refresh`, so the panel already shows current data the
			// first time `Toggle` opens it.
			root.SetActive(false);
		}

		/// <summary>
		/// Flips visibility; when it opens, it also clears the last message, redraws from the
		/// profile and moves menu focus inside the panel. The Close button also calls this, which
		/// hides the panel because it is open whenever that button can be clicked.
		/// </summary>
		public void Toggle()
		{
			root.SetActive(!root.activeSelf);
			if (!root.activeSelf)
				return;

			SetMessage(string.Empty, false);
			Refresh();
			MenuNavigator.FocusInside(root.transform);
		}

		public bool IsOpen => root != null && root.activeSelf;

		public void Close()
		{
			if (root != null)
				root.SetActive(false);
		}

		public void Dispose()
		{
			PlayerProfile.Changed -= Refresh;
		}

		private void Refresh()
		{
			// Takes its text from `HasAccount`, which also decides whether the sign-out button
			// shows.
			status.Text = PlayerProfile.HasAccount
				? $"Signed in as {PlayerProfile.ShortName}"
				: $"Playing as {PlayerProfile.ShortName} (guest)";

			// Only fills an empty name field, so a name the player is still typing is not
			// overwritten when `Changed` fires or the panel reopens.
			if (nameField != null && string.IsNullOrEmpty(nameField.text))
				nameField.text = PlayerProfile.ShortName;

			if (signOutButton != null)
				signOutButton.SetActive(PlayerProfile.HasAccount);
		}

		private static string StripTag(string name)
		{
			// Cuts the name off at the first '#', if it is not the first character.
			int tag = name.IndexOf('#');
			return tag > 0 ? name.Substring(0, tag) : name;
		}

		/// <summary>
		/// The profile calls return null on success and a message string on failure; that string is
		/// shown as is, otherwise a success text is built from the updated short name.
		/// </summary>
		private async void SaveName()
		{
			// Progress texts pass `good` as false, so they use the same salmon colour as errors
			// until the result arrives.
			SetMessage("Saving…", false);
			string problem = await PlayerProfile.SetName(nameField.text);
			SetMessage(problem ?? $"You are now {PlayerProfile.ShortName}.", good: problem == null);
			Refresh();
		}

		private async void CreateAccount()
		{
			SetMessage("Creating your account…", false);
			string problem = await PlayerProfile.CreateAccount(usernameField.text, passwordField.text);
			SetMessage(problem ?? "Account created. Your name follows you now.", problem == null);

			// On success only the password is cleared; the username stays in its field.
			if (problem == null)
				passwordField.text = string.Empty;

			Refresh();
		}

		private async void SignIn()
		{
			SetMessage("Signing in…", false);
			string problem = await PlayerProfile.SignIn(usernameField.text, passwordField.text);
			SetMessage(problem ?? $"Welcome back, {PlayerProfile.ShortName}.", problem == null);

			if (problem == null)
				passwordField.text = string.Empty;

			Refresh();
		}

		/// <summary>
		/// Sign-out is synchronous, so both credential fields are cleared at once and the message
		/// is always shown as a success.
		/// </summary>
		private void SignOut()
		{
			PlayerProfile.SignOut();
			usernameField.text = string.Empty;
			passwordField.text = string.Empty;
			SetMessage("Signed out. You are a guest again.", good: true);
			Refresh();
		}

		private void SetMessage(string text, bool good)
		{
			message.Text = text;
			// The error colour here matches the one the message label is created with.
			message.Color = good ? accent : new Color(1f, 0.6f, 0.5f);
		}

		// --- tiny UI builders -------------------------------------------------

		private void Title(RectTransform parent, string text)
		{
			var label = HudLabel.Create(parent, "Title", 40, HudAlign.Center, accent);
			var rect = label.RectTransform;
			rect.anchorMin = new Vector2(0f, 1f);
			rect.anchorMax = new Vector2(1f, 1f);
			rect.pivot = new Vector2(0.5f, 1f);
			rect.sizeDelta = new Vector2(0f, 60f);
			rect.anchoredPosition = new Vector2(0f, -22f);
			label.Text = text;
		}

		private HudLabel Line(RectTransform parent, string name, float y, int size, Color color)
		{
			var label = HudLabel.Create(parent, name, size, HudAlign.Center, color);
			var rect = label.RectTransform;
			rect.anchorMin = new Vector2(0f, 1f);
			rect.anchorMax = new Vector2(1f, 1f);
			rect.pivot = new Vector2(0.5f, 1f);
			// With anchors stretched across the width, a width delta of -80 insets the label by 40
			// units on each side; `Divider` and `Field` use the same inset.
			rect.sizeDelta = new Vector2(-80f, 34f);
			rect.anchoredPosition = new Vector2(0f, y);
			return label;
		}

		private void Divider(RectTransform parent, float y)
		{
			var bar = new GameObject("Divider", typeof(RectTransform), typeof(Image));
			bar.transform.SetParent(parent, false);
			var rect = bar.GetComponent<RectTransform>();
			rect.anchorMin = new Vector2(0f, 1f);
			rect.anchorMax = new Vector2(1f, 1f);
			rect.pivot = new Vector2(0.5f, 1f);
			rect.sizeDelta = new Vector2(-80f, 2f);
			rect.anchoredPosition = new Vector2(0f, y);
			bar.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.15f);
		}

		private TMP_InputField Field(RectTransform parent, string name, float y, string placeholderText,
			bool isPassword)
		{
			var fieldObject = new GameObject(name, typeof(RectTransform), typeof(Image));
			fieldObject.transform.SetParent(parent, false);
			var rect = fieldObject.GetComponent<RectTransform>();
			rect.anchorMin = new Vector2(0f, 1f);
			rect.anchorMax = new Vector2(1f, 1f);
			rect.pivot = new Vector2(0.5f, 1f);
			rect.sizeDelta = new Vector2(-80f, 48f);
			rect.anchoredPosition = new Vector2(0f, y);
			fieldObject.GetComponent<Image>().color = new Color(0.13f, 0.15f, 0.19f, 1f);

			// The text area is inset 14 units left and right and 4 top and bottom, and its
			// `RectMask2D` clips any text that runs past those edges.
			var viewport = new GameObject("Text Area", typeof(RectTransform), typeof(RectMask2D));
			viewport.transform.SetParent(fieldObject.transform, false);
			var viewportRect = viewport.GetComponent<RectTransform>();
			viewportRect.anchorMin = Vector2.zero;
			viewportRect.anchorMax = Vector2.one;
			viewportRect.offsetMin = new Vector2(14f, 4f);
			viewportRect.offsetMax = new Vector2(-14f, -4f);

			var text = FieldText(viewport.transform, "Text", Color.white);
			var placeholder = FieldText(viewport.transform, "Placeholder", new Color(1f, 1f, 1f, 0.35f));
			placeholder.text = placeholderText;

			var input = fieldObject.AddComponent<TMP_InputField>();
			input.textViewport = viewportRect;
			input.textComponent = text;
			input.placeholder = placeholder;
			input.pointSize = 24f;
			input.lineType = TMP_InputField.LineType.SingleLine;
			// Password fields take up to 30 characters; the name and username fields take up to
			// 20.
			input.characterLimit = isPassword ? 30 : 20;
			input.contentType = isPassword ? TMP_InputField.ContentType.Password : TMP_InputField.ContentType.Standard;
			// Set after the text and placeholder components are assigned, so the field starts
			// empty and shows its placeholder.
			input.text = string.Empty;
			return input;
		}

		private static TextMeshProUGUI FieldText(Transform parent, string name, Color color)
		{
			var textObject = new GameObject(name, typeof(RectTransform));
			textObject.transform.SetParent(parent, false);
			var label = textObject.AddComponent<TextMeshProUGUI>();
			label.fontSize = 24f;
			label.color = color;
			label.alignment = TextAlignmentOptions.MidlineLeft;
			label.enableWordWrapping = false;
			label.overflowMode = TextOverflowModes.Ellipsis;
			var rect = label.rectTransform;
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.offsetMin = rect.offsetMax = Vector2.zero;
			return label;
		}

		private GameObject Button(RectTransform parent, string label, Vector2 position, float width,
			Color color, UnityEngine.Events.UnityAction onClick)
		{
			var buttonObject = new GameObject(label, typeof(RectTransform), typeof(Image), typeof(Button));
			buttonObject.transform.SetParent(parent, false);
			var rect = buttonObject.GetComponent<RectTransform>();
			rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);
			rect.pivot = new Vector2(0.5f, 1f);
			rect.sizeDelta = new Vector2(width, 46f);
			rect.anchoredPosition = position;

			var background = buttonObject.GetComponent<Image>();
			background.color = color;
			var button = buttonObject.GetComponent<Button>();
			button.targetGraphic = background;
			button.onClick.AddListener(onClick);

			// Picks label contrast from brightness: if the red, green and blue parts add up to
			// less than 1.5, the label is white. For the Sign In colour, 0.25 + 0.27 + 0.32 =
			// 0.84, so its label is white; brighter colours get a dark green label.
			bool dark = color.r + color.g + color.b < 1.5f;
			var text = HudLabel.Create(rect, "Label", 22, HudAlign.Center,
				dark ? Color.white : new Color(0.05f, 0.12f, 0.08f));
			var textRect = text.RectTransform;
			textRect.anchorMin = Vector2.zero;
			textRect.anchorMax = Vector2.one;
			textRect.offsetMax = textRect.offsetMin = Vector2.zero;
			text.Text = label;
			return buttonObject;
		}

		private void CloseButton(RectTransform parent)
		{
			var buttonObject = new GameObject("Close", typeof(RectTransform), typeof(Image), typeof(Button));
			buttonObject.transform.SetParent(parent, false);
			var rect = buttonObject.GetComponent<RectTransform>();
			// Unlike the other buttons, this one is anchored to the panel's bottom edge and sits
			// 20 units above it.
			rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0f);
			rect.pivot = new Vector2(0.5f, 0f);
			rect.sizeDelta = new Vector2(240f, 50f);
			rect.anchoredPosition = new Vector2(0f, 20f);
			buttonObject.GetComponent<Image>().color = accent;
			buttonObject.GetComponent<Button>().onClick.AddListener(Toggle);

			var text = HudLabel.Create(rect, "Label", 24, HudAlign.Center, new Color(0.05f, 0.12f, 0.08f));
			var textRect = text.RectTransform;
			textRect.anchorMin = Vector2.zero;
			textRect.anchorMax = Vector2.one;
			textRect.offsetMax = textRect.offsetMin = Vector2.zero;
			text.Text = "CLOSE";
		}
	}
}
