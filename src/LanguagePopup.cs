using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Language picker spawned by both option popups. It shows one button per language shipped in
/// StreamingAssets/LocalizationResources/ ("code.xml"), in a column under TransformNode. Choosing
/// one saves its code in GameSetting.languageCode, which Main passes to Localization at start, loads
/// it into Localization now and resets the text of every open popup. Close keeps the language.
/// </summary>
public class LanguagePopup : BasePopup
{
	public Transform languageButtonPrefab;
	public float buttonGap = 100f;

	private Button2D buttonClose;
	private TextCtrl titleText;
	private List<Button2D> languageButtons = new List<Button2D>();
	private List<string> languageCodes = new List<string>();

	void Start()
	{
		node = transform.Find("TransformNode");
		buttonClose = node.Find("ButtonClose").GetComponent<Button2D>();
		titleText = node.Find("Title").GetComponent<TextCtrl>();

		string folder = Path.Combine(Application.streamingAssetsPath, "LocalizationResources");
		if (Directory.Exists(folder))
		{
			foreach (string file in Directory.GetFiles(folder, "*.xml"))
				languageCodes.Add(Path.GetFileNameWithoutExtension(file));
		}
		languageCodes.Sort(System.StringComparer.Ordinal);

		// The column is centred on the node, first language on top.
		float top = (languageCodes.Count - 1) * buttonGap / 2;
		for (int i = 0; i < languageCodes.Count; i++)
		{
			Transform button = (Transform)Instantiate(languageButtonPrefab, Vector3.zero, Quaternion.identity);
			button.parent = node;
			button.localScale = Vector3.one;
			button.localPosition = new Vector3(0, top - i * buttonGap, -1);
			Button2D button2D = button.GetComponent<Button2D>();
			button2D.SetText(languageCodes[i]);
			languageButtons.Add(button2D);
			ToShowList.Add(button2D);
		}

		SetAllText();
		toShow = true;
		SceneStateManager.SetCurrentSceneState(SceneStateManager.SceneStateType.LanguageScene);
	}

	public override bool ProcessInput(bool pressed, bool hold, bool released, Ray ray)
	{
		if (toDestroy) return false;

		if (buttonClose != null && buttonClose.ProcessInput(pressed, hold, released, ray))
		{
			closePopup();
			return true;
		}

		for (int i = 0; i < languageButtons.Count; i++)
		{
			if (languageButtons[i].ProcessInput(pressed, hold, released, ray))
			{
				GameSetting.inst.languageCode = languageCodes[i];
				GameSetting.Save();
				Localization.inst.Init(languageCodes[i]);
				PopupInSceneManager.inst.SetTextAllPopup();
				closePopup();
				return true;
			}
		}
		return false;
	}

	public override void SetAllText()
	{
		titleText.Text = Localization.T("Languages").ToUpper();
	}

	private void closePopup()
	{
		PopupInSceneManager.inst.DespawnPopup(this, false);
		SceneStateManager.SwitchToPreviousScene();
	}
}
