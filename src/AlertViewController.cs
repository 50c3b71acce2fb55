using UnityEngine;
using UnityEngine.UI;
using System;

public class AlertViewController : MonoBehaviour
{
	//Instance
    public static AlertViewController Instance
    {
        // Searches the scene on every access and returns null when no active AlertViewController
        // exists, so cache the result in hot code.
        get { return UnityEngine.Object.FindObjectOfType(typeof(AlertViewController)) as AlertViewController; }
    }
	//declaring delegates for the parameter o function
    public delegate void AlertClosed(); 

	//Elements of the class
    public GameObject alertPanel;
    public Text titleLabel; 
    public Text messageLabel;
    public Button validateButton;

    // This var store the instance of the delegate defined earlier
    private AlertClosed alertClosed;


    //The show function class for a message with no title
    public void Show(string message, AlertClosed alertClosed = null) // receiving the message and the AlertClosed function
    {
        this.alertPanel.SetActive(true); // Activate the alertPanel
        this.titleLabel.gameObject.SetActive(false);// Desactivate the title
        this.messageLabel.text = message; // making the text of message equals to the parameter received

        // Replaces any earlier callback without calling it, so only the latest Show gets notified.
        this.alertClosed = alertClosed; // making the alertClosed also equals to the parameter received
    }

	//The show function class for a message with title, only difference of the before method above
    public void Show(string title, string message, AlertClosed alertClosed)
    {
        this.alertPanel.SetActive(true);
        this.titleLabel.gameObject.SetActive(true);
        this.titleLabel.text = title;
        this.messageLabel.text = message;

        this.alertClosed = alertClosed;
    }

    // Close Method to Hide the AlertPanel
    public void Close()
    {
        this.alertPanel.SetActive(false);
        // A null callback is allowed. The callback is kept after closing, so a second Close runs
        // it again.
        if (this.alertClosed != null)
            this.alertClosed();
    }

    //Set the Message of the AlertPanel
    public void SetMessage(string message)
    {
        this.messageLabel.text = message;
    }
}
