/*
 * Main menu that takes focus on Start and routes each menu action to the view controller that
 * handles it, or opens an external link.
 */
using UnityEngine;

public class MenuViewController : MonoBehaviour, IFocusable
{
	public GameObject lighthouse;
	public Material lighthouseAlternateMaterial;
	/// <summary>
	/// The online game action opens the login-method screen through this field.
	/// </summary>
	public LoginMethodViewController connectViewController;
	public SettingsViewController settingsViewController;
	public QuitGameViewController quitGameViewController;
	public LocalGameViewController localGameViewController;

	void Start()
	{
		FocusController.Instance.Push(this);
	}
	
	public void LocalGame()
	{
		localGameViewController.Open();
	}
	
	public void OnlineGame()
	{
		connectViewController.Open();
	}

	public void Profile()
	{
		Debug.Log("Profile");
	}
	
	public void OpenMail()
	{
		Application.OpenURL("mailto:contact@studio.example?subject=Battleship");
	}

	public void OpenFacebook()
	{
		Application.OpenURL("http://www.facebook.com/ExampleStudio");
	}

	public void OpenSettings()
	{
		settingsViewController.Open();
	}

	public void Achievements()
	{
		Debug.Log("Achievements");
	}

	public void Close()
	{
		// Closing the menu does not hide it; it opens the quit confirmation view instead.
		quitGameViewController.Open();
	}
}
