/*
 * Drives the forgot-password panel: Open pushes it on the focus stack, Send checks the email and
 * posts it to the server's auth/forgotPassword route, and SendCallback turns the reply into a
 * success alert or an error line. While a request is out, waitingForCallback hides the field and
 * button behind the spinner. Close cancels that wait, so a reply arriving afterwards is ignored,
 * and hands the screen back to the email login view.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks the server to send a new password to the given email.
/// </summary>
public class ForgotPasswordController : MonoBehaviour, IFocusable {

	public GameObject forgotPasswordPanel;
	public InputField emailField;
	public Button sendButton;
	public GameObject spinner;
	public Text errorLabel;
	public LoginEmailViewController loginEmailViewController;

	/// <summary>
	/// True from Send until the reply arrives or Close runs; it blocks a second Send and tells
	/// SendCallback whether its reply still matters.
	/// </summary>
	private bool waitingForCallback;

	public void Open() {
		FocusController.Instance.Push(this);
		forgotPasswordPanel.SetActive(true);
		errorLabel.text = string.Empty;
	}

	public void Close() {
		if (waitingForCallback) {
			StopWaitingForCallback();
		}
		FocusController.Instance.Remove(this);
		forgotPasswordPanel.SetActive(false);
		// Closing always returns to the email login view, whether by the Back key, by dismissing
		// the success alert or directly.
		loginEmailViewController.Show();
	}

	public void Send() {
		if (waitingForCallback) {
			return;
		}

		errorLabel.text = string.Empty;

		// Empty or longer than 255 characters is refused before any request goes out; for example,
		// a 256-character address only sets the EmailLong message.
		if (emailField.text.Length == 0) {
			errorLabel.text = Localization.Instance.Localize("TypeEmail");
			return;
		} else if (emailField.text.Length > 255) {
			errorLabel.text = Localization.Instance.Localize("EmailLong");
			return;
		}

		// The spinner must be up before the request is sent, so a second tap of Send meets
		// waitingForCallback and returns.
		StartWaitingForCallback();

		WWWForm form = new WWWForm();
		form.AddField("email", emailField.text);
		HTTP.Request request = new HTTP.Request(Online.GetURL("auth/forgotPassword"), form);
		request.Send(SendCallback);
	}

	private void SendCallback(HTTP.Request request) {
		// Close has already cleared the wait, so a reply for a closed panel changes nothing.
		if (!waitingForCallback) {
			return;
		}
		StopWaitingForCallback();
		// Only status 200 counts as success; the alert fills the typed email into the localized
		// text and closes the panel when dismissed.
		if (request.response.status == 200) {
			AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("ForgotPasswordSuccess"), emailField.text), Close);
		} else {
			errorLabel.text = Localization.Instance.Localize("ForgotPasswordError");
		}
	}

	private void StartWaitingForCallback() {
		waitingForCallback = true;
		spinner.SetActive(true);
		emailField.gameObject.SetActive(false);
		sendButton.gameObject.SetActive(false);
	}

	private void StopWaitingForCallback() {
		waitingForCallback = false;
		spinner.SetActive(false);
		emailField.gameObject.SetActive(true);
		sendButton.gameObject.SetActive(true);
	}
}
