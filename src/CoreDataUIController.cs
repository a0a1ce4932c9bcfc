/*
 * Provides a debug panel that mirrors every Unity log message into a scrollable on-screen text
 * area and drives a CoreDataTester through buttons. HandleLog is attached in Awake and detached in
 * OnDestroy; it appends each message and moves the scroll to the end. Update trims the text once
 * it passes 30000 characters. OnGUI scales a 640×480 layout to the real screen, and it shows Pull,
 * Save, Push and Refresh only once the tester reports DataCenterInitialized.
 */
using System;
using UnityEngine;
using NorneRel;
using NorneRel.Data;

public class CoreDataUIController : MonoBehaviour
{
    [SerializeField] private CoreDataTester tester;
    private float hScale;
    private float wStart = 0.0f;
    private LogType logType;
    private float nativeWidth = 640f;
    private float nativeHeight = 480f;
    private Vector2 scrollPosition = Vector2.zero;
    private string log = string.Empty;

    private void Awake()
    {
        Application.logMessageReceived += this.HandleLog;
    }

    private void OnDestroy()
    {
        Application.logMessageReceived -= this.HandleLog;
    }

    private void Update()
    {
        // The 30000 threshold guarantees the text holds more than the 10000 characters that
        // ClearLines removes.
        if (this.log.Length > 30000) {
            this.log = this.ClearLines(this.log);
        }
    }

    private void OnGUI()
    {
        // On a 1280×960 screen the scale is 2, so a rect at (200,126) is drawn at (400,252).
        var screenScale = new Vector3(
            Screen.width / this.nativeWidth,
            Screen.height / this.nativeHeight,
            1.0f);

        GUI.matrix = Matrix4x4.TRS(
            new Vector3(0, 0, 0),
            Quaternion.identity,
            screenScale);

        var rect = new Rect(200, 126, 420, 340);

        GUILayout.BeginArea(rect);
        this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, GUILayout.Width(420), GUILayout.Height(340));
        var labelStyle = new GUIStyle();
        labelStyle.fontSize = 15;
        GUILayout.Label(this.log, labelStyle);
        GUILayout.EndScrollView();
        GUILayout.EndArea();

        // The else-if chain stops calling GUI.Button after the first click, so a pass runs at most
        // one action and skips drawing the later buttons.
        if (GUI.Button(new Rect(27, 160, 145, 30), "Initialize PPLSDK"))
        {
            tester.InitializePPLSDK();
        }
        else if (tester.DataCenterInitialized && GUI.Button(new Rect(27, 195, 145, 30), "Pull"))
        {
            tester.Pull();
        }
        else if (tester.DataCenterInitialized && GUI.Button(new Rect(27, 230, 145, 30), "Save"))
        {
            tester.Save();
        }
        else if (tester.DataCenterInitialized && GUI.Button(new Rect(27, 265, 145, 30), "Push"))
        {
            tester.Push();
        }
        else if (tester.DataCenterInitialized && GUI.Button(new Rect(27, 300, 145, 30), "Refresh Display"))
        {
            tester.Refresh();
        }
        else if (GUI.Button(new Rect(27, 335, 145, 30), "Clear Console"))
        {
            this.log = string.Empty;
        }

        GUI.Label(new Rect(27, 370, 145, 30), "Booster count: " + tester.PermanentBoosterCount);
    }

    public void HandleLog(string logString, string stackTrace, LogType type)
    {
        this.log += logString + "\n";

        // An infinite y places the view past its content, showing the newest line on the next
        // draw.
        this.scrollPosition.y = float.PositiveInfinity;
    }

    private string ClearLines(string txt)
    {
        var sb = new System.Text.StringBuilder(txt);

        // This drops the first 10000 characters, so a 30001-character log becomes 20001 characters
        // long.
        for (int i = 0; i < 10000; i++) {
            sb.Remove(0, 1);
        }

        return sb.ToString();
    }
}
