/*
 * Polls internet connectivity in a coroutine while showing a waiting message, and reports the
 * outcome to its opener through callback. When connected, it despawns and sends "connected"; the
 * close button instead despawns and sends "cancelled". A failed check shows an error for 7 seconds
 * and then retries. Pausing or resuming the app restarts the polling.
 */
using UnityEngine;
using System.Collections;

public class BuyGoldReconnectPopup : SnapSidePopup
{
  public TextCtrl PopupMessage;
  public InternetChecker ConnectionChecker;

  /// <summary>
  /// Cleared on the first close press, so the button sends "cancelled" at most once.
  /// </summary>
  private bool isOpen = true;
  private Coroutine checkerRoutine;

  public override void Start()
  {
    base.Start();
    toShow = true;
    checkerRoutine = StartCoroutine(internetConnectionChecker());
  }

  public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
  {
    if (isOpen && buttonClose != null
      && buttonClose.ProcessInput(pressed, hold, released, ray))
    {
      isOpen = false;
      PopupInSceneManager.inst.DespawnPopup(this, false);
      callback("cancelled");
      return true;
    }

    return false;
  }

  /// <summary>
  /// Going to the background always restarts the check; coming back restarts it only when the last
  /// known status is not Connected.
  /// </summary>
  void OnApplicationPause(bool pauseStatus)
  {
    if (pauseStatus)
    {
      RestartChecker();
    }
    else
    {
      if (ConnectionChecker.ConnectivityStatus != InternetStatus.Connected)
      {
        RestartChecker();
      }
    }
  }

  private void RestartChecker()
  {
    // Stops the running coroutine first, so only one checker loop drives the popup.
    if (checkerRoutine != null)
    {
      StopCoroutine(checkerRoutine);
    }
    checkerRoutine = StartCoroutine(internetConnectionChecker());
  }


  private IEnumerator internetConnectionChecker()
  {    
    while (ConnectionChecker.ConnectivityStatus != InternetStatus.Connected)
    {
      ConnectionChecker.CheckInternet();

      Animator anim = transform.Find("Anim/Content/ConnectingStatus/Anim").GetComponent<Animator>();
      anim.SetBool("CheckSignal", false);

      PopupMessage.Text = "Please wait while we\nconnect you to the store..";
      // Keeps the waiting message on screen for at least 1.5 seconds before the result is
      // examined.
      yield return new WaitForSeconds(1.5f);

      // Waits one frame at a time until CheckInternet's result is in.
      while(ConnectionChecker.ConnectivityStatus == InternetStatus.IsChecking)
      {        
        yield return null;
      }

      Debug.LogWarning("BuyGoldReconnectPopup.internetConnectionChecker Pass Checking ");
      
      if (ConnectionChecker.ConnectivityStatus == InternetStatus.NoConnectivity
        || ConnectionChecker.ConnectivityStatus == InternetStatus.BadInternet)
      {
        anim.SetBool("CheckSignal", true);
        Debug.LogWarning("BuyGoldReconnectPopup.internetConnectionChecker NO Connection ");        
        PopupMessage.Text = "We are sorry but no internet\nconnectivity detected.\n\nPlease check your device\nsettings and try again.";
        // After the 7 second error display, the outer loop runs another check.
        yield return new WaitForSeconds(7);
      }
      else if (ConnectionChecker.ConnectivityStatus == InternetStatus.Connected)
      {        
        anim.SetTrigger("TriggerConnected");
        
        PopupMessage.Text = "Connection successful.";
        PopupInSceneManager.inst.DespawnPopup(this, false);
        // The outer loop ends after this because the status is now Connected.
        callback("connected");
      }
    }
  }
}
