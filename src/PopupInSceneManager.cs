/*
 * Keeps a stack of popups spawned into the current scene, newest at index 0, and sends input only
 * to the one on top. Spawning by name checks a per-name flag in _popupSpawnStatus that blocks a
 * second spawn of that name until Update sees the earlier instance finish destroying;
 * ForceSpawnPopup ignores the block. The despawn methods only ask popups to close, while Update
 * later destroys each one that reports it is finished, reactivates the next, and messages
 * SceneManager once none remain. SpawnSpecialPopup may add a shadow object, which is destroyed
 * with the last popup or on a despawn-all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PopupInSceneManager : MessageHandler {

		#region Instance
		/// <summary>
		/// Assigned in Awake, so it is usable only after this component has awoken; a later
		/// instance replaces it.
		/// </summary>
		public static PopupInSceneManager inst;

		private void Awake() {
				inst = this;
		}
		#endregion

		public static float delayShowingButton = 0.5f;


		public Transform popupShadowPrefab;
		public Transform[] popupPrefabs;

		private GameObject shadow;
		/// <summary>
		/// Ordered newest first: index 0 is the active popup that receives input.
		/// </summary>
		private List<BasePopup> popups;
		/// <summary>
		/// Buffer for finished popups, since removing from popups inside the foreach over it would
		/// throw.
		/// </summary>
		private List<BasePopup> desPopups;
		/// <summary>
		/// Per popup name: false while an instance is live and blocks SpawnPopup, true once it may
		/// spawn again; a missing key means it was never spawned.
		/// </summary>
		private Dictionary<string, bool> _popupSpawnStatus;

		/// <summary>
		/// Use this for initialization.
		/// </summary>
		void Start () {
				popups = new List<BasePopup> ();
				desPopups = new List<BasePopup> ();
				_popupSpawnStatus = new Dictionary<string, bool> ();
		}

		/// <summary>
		/// Update is called once per frame.
		/// </summary>
		void Update () {
				//Process despawn popup
				foreach (var popup in popups) {
						// Destroy only takes effect later in the frame, so the popup is also
						// queued here to leave the list.
						if (popup.IsFinishedDestroy ()) {
								Destroy (popup.gameObject);
								desPopups.Add (popup);
						}
				}

				foreach (var popup in desPopups) {
						popups.Remove (popup);
						MessageData msg;
						// When the last popup goes, SceneManager is told; otherwise the popup now
						// on top is reactivated.
						if (popups.Count == 0) {
								msg = new MessageData();
								msg.EventType = MessageData.Event.Spawn;
								msg.From = MessageData.ID.PopupInScene;
								msg.To = MessageData.ID.SceneManager;
								SceneManager.inst.PushMessageData (msg);
						}
						else {
								popups[0].DidBecomeActive();
						}

						// Strips the "(Clone)" suffix Unity's Instantiate appends, so "Foo(Clone)"
						// gives "Foo", matching the key used at spawn time.
						var popupName = popup.name.Substring(0, popup.name.IndexOf("(Clone)"));
						if (_popupSpawnStatus.ContainsKey (popupName)) {
								// Re-opens spawning for this name now that its instance is gone.
								if (_popupSpawnStatus[popupName] == false) {
										_popupSpawnStatus[popupName] = true; //set spawn status of popup to true
								}
						}
				}
				desPopups.Clear ();
		}

		public bool IsClean() {
				return popups.Count == 0;
		}

		#region Popup Handle
		public BasePopup SpawnPopup(string popupType, string param = "", Action<string> callback = null) {
				Debug.Log ("Spwan Popup "+popupType);
				// A first request adds the name as false; a repeat while that instance is live
				// returns null.
				if (_popupSpawnStatus.ContainsKey (popupType)) {
						if (_popupSpawnStatus[popupType] == true) {
								_popupSpawnStatus[popupType] = false;
						}
						else {
								return null;
						}
				}
				else {
						_popupSpawnStatus.Add(popupType, false);
				}

				// Matches the prefab's GameObject name exactly, skipping null slots.
				var prefab = Array.Find (popupPrefabs, p => p != null && p.name == popupType);
				if (prefab == null) {
						Debug.LogError("Popup Name " + popupType + " Not found in PopupInSceneManager");
						return null;
				}

				return SpawnPopup (prefab, param, callback);
		}

		public BasePopup ForceSpawnPopup(string popupType, string param = "", Action<string> callback = null) {
				if (_popupSpawnStatus.ContainsKey (popupType)) {
						if (_popupSpawnStatus[popupType] == true) {
								_popupSpawnStatus[popupType] = false;
						}
				}
				else {
						_popupSpawnStatus.Add(popupType, false);
				}

				var prefab = Array.Find (popupPrefabs, p => p != null && p.name == popupType);
				if (prefab == null) {
						return null;
				}
				
				return SpawnPopup (prefab, param, callback);
		}

		public BasePopup SpawnPopup(Transform prefab, string param = "", Action<string> callback = null) {

				var halfW = Screen.width / 2 / Main.APP_SCALE;
				var halfH = Screen.height / 2 / Main.APP_SCALE;
				// Each popup not marked toDestroy shifts the new one 20 further down z: with two
				// such popups, z = -20 - 40 = -60.
				var z = -20 - popups.FindAll (m => m.toDestroy == false).Count * 20;
				Vector3 position = new Vector3 (halfW, halfH, z);
				Transform popup = (Transform)Instantiate (prefab, position, Quaternion.identity);
				// Setting parent keeps the world position, so localPosition is reassigned
				// afterwards to place the popup relative to the scene.
				popup.parent = SceneManager.inst.currentScene.transform;
				popup.transform.localScale = Vector3.one;
				popup.transform.localPosition = position;
				BasePopup popupScript = popup.GetComponent<BasePopup> ();
				popupScript.Init (param);

				popupScript.AddCallback (callback);
				// The new popup becomes the top and gets activated; the previous top is
				// deactivated.
				popups.Insert (0, popup.GetComponent<BasePopup> ());
				popups [0].DidBecomeActive ();
				if (popups.Count > 1) {
						popups [1].DidBecomeDeactive ();
				}

				return popupScript;
		}

		public void SpawnSpecialPopup(string popupType, string param = "", Action<string> callback = null) {
				// The shadow is made only when none exists and this name is not blocked; a blocked
				// name gets no popup from SpawnPopup either.
				if (shadow == null) {
						var position = new Vector3 (Screen.width / 2 / Main.APP_SCALE, Screen.height / 2 / Main.APP_SCALE, 10);
						if (_popupSpawnStatus.ContainsKey (popupType)) {
								if (_popupSpawnStatus[popupType]) {
										var popup = (Transform)Instantiate (popupShadowPrefab, position, Quaternion.identity);
										popup.parent = SceneManager.inst.currentScene.transform;
										popup.localPosition = position;
										shadow = popup.gameObject;
								}
						}
						else {
								var popup = (Transform)Instantiate (popupShadowPrefab, position, Quaternion.identity);
								popup.parent = SceneManager.inst.currentScene.transform;
								popup.localPosition = position;
								shadow = popup.gameObject;
						}

				}
				SpawnPopup (popupType, param, callback);
		}

		/// <summary>
		/// True exactly when the per-name flag would let SpawnPopup proceed.
		/// </summary>
		public bool CheckIsGameCanPause(string popupType) {
				bool spawnPopup = false;
				if (_popupSpawnStatus.ContainsKey (popupType)) {
						if (_popupSpawnStatus[popupType]) {
								spawnPopup = true;
						}
				}
				else {
						spawnPopup = true;
				}

				return spawnPopup;
		}

		/// <summary>
		/// Returns true when a popup is open, meaning the input was handled here.
		/// </summary>
		public bool ProcessInput(bool pressed, bool hold, bool released, Ray ray) {
				if (popups.Count > 0) {
						popups[0].ProcessInput(pressed, hold, released, ray);
						return true;
				}

				return false;
		}

    public string GetLatestPopupName()
    {
        var popupName = string.Empty;
        if (popups.Count > 0)
        {
            popupName = popups[0].name;
            // Returns an empty string when no popup is open.
            var index = popupName.LastIndexOf("(Clone");
            popupName = popupName.Substring(0, index);
        }
        return popupName;
    }

		public BasePopup GetPopupByType(string popupTypeName) {
				BasePopup popup = null;
				if (popups.Count > 0) {
						// Substring match, so the newest popup whose name contains the text wins.
						popup = popups.FirstOrDefault (p => p.name.Contains (popupTypeName));
				}
				return popup;
		}

		public bool IsNoPopupOpen() {
				return popups.Count == 0;
		}

		/// <summary>
		/// The popup is still in the list until Update removes it, so a count of 1 means this is
		/// the last one and the shadow goes too.
		/// </summary>
		public void DespawnPopup(BasePopup popup, bool forceClose = false, bool clearShadow = false) {
				popup.transform.Translate(0, 0, 10);
				if (forceClose)
						popup.ForceDespawnPopup();
				else
						popup.DespawnPopup ();

				if (shadow != null) {
						if (clearShadow || popups.Count == 1) {
								Destroy (shadow);
						}
				}
		}

		/// <summary>
		/// Only marks each popup; Update removes them as they report finished.
		/// </summary>
		public void DespawnAllPopup() {
				foreach (BasePopup popup in popups) {
						popup.DespawnPopup ();
				}

				if (shadow != null) {
						Destroy (shadow);
				}
		}

		public void ForceDespawnAllPopup() {
				foreach (BasePopup popup in popups) {
						popup.ForceDespawnPopup ();
				}
				
				if (shadow != null) {
						Destroy (shadow);
				}
		}

		public void SetTextAllPopup() {
				foreach (BasePopup popup in popups) {
						popup.SetAllText();
				}
		}

		/// <summary>
		/// Data[0] is read as a popup name; any message addressed here returns true, even for
		/// unhandled events.
		/// </summary>
		public override bool MessageReciever (MessageData data) {
				if (data.To == MessageData.ID.PopupInScene) {
						switch (data.EventType) {
						case MessageData.Event.Spawn:
								SpawnPopup (data.Data [0].ToString ());
								break;
						case MessageData.Event.SpawnSpecialPopup:
								SpawnSpecialPopup (data.Data [0].ToString ());
								break;
						case MessageData.Event.Despawn:
								DespawnAllPopup();
								break;
						default:
								break;
						}
						return true;
				}
				return false;
		}
		#endregion
}
