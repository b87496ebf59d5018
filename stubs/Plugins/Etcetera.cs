// Stand-in for the Prime31 Etcetera Android plug-in: prints the alerts, review prompts, mail composer and web views it would show;
// an alert stays open until the host answers it (EtceteraAndroidManager.AnswerAlert).
using System;
using UnityEngine;

public class EtceteraAndroid
{
	public static void showAlert(string title, string message, string positiveButton)
	{
		EtceteraAndroidManager.Open("alert: " + title + " | " + message + " [" + positiveButton + "]");
	}

	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		EtceteraAndroidManager.Open("alert: " + title + " | " + message + " [" + positiveButton + "] [" + negativeButton + "]");
	}

	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
	{
		EngineHost.Print("review prompt (after " + launchesUntilPrompt + " launches and " + hoursUntilFirstPrompt + " h, then every " + hoursBetweenPrompts + " h): " + title + " | " + message);
	}

	public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
	{
		EngineHost.Print("review prompt: " + title + " | " + message);
	}

	public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
	{
		EngineHost.Print("mail composer: to " + toAddress + " | " + subject + " | " + text);
	}

	public static void showWebView(string url)
	{
		EngineHost.Print("web view: " + url);
	}
}

public class EtceteraAndroidManager
{
	public static event Action<string> alertButtonClickedEvent;

	public static bool IsAlertOpen { get; private set; }

	internal static void Open(string alert)
	{
		IsAlertOpen = true;
		EngineHost.Print(alert);
	}

	// Host hook: the player presses the open alert's button with this text.
	public static void AnswerAlert(string buttonText)
	{
		if (!IsAlertOpen)
		{
			EngineHost.Print("no alert open");
			return;
		}
		IsAlertOpen = false;
		EngineHost.Print("alert answered: " + buttonText);
		alertButtonClickedEvent?.Invoke(buttonText);
	}
}
