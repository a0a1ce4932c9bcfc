using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 
/// UI Data Manager
/// This cript is created is for UI ease of use
/// To use this script, just attach UIDataManager.cs to 
/// > List item
/// > Text
/// and the content list
/// same type of content should share the same name
/// 
/// change the value either with UIDataManager.Instance.ChangeValue
/// or by only calling the Awake() again
/// 
/// </summary>

public class UIDataManager
{
    /// <summary>
    /// Label-like component that stays registered by dataName and redraws through ChangeValue
    /// whenever the stored value changes.
    /// </summary>
    public abstract class UIData : MonoBehaviour
    {
        [SerializeField]
        string dataName;

        /// <summary>
        /// overwrite this function to set convert the passed string into desired type
        /// </summary>
        /// <param name="value">the string argument that represent the desired value</param>
        public abstract void ChangeValue(string value);
        
        /// <summary>
        /// Registers itself first, then shows the current value, which is an empty string if
        /// nothing was set yet.
        /// </summary>
        protected virtual void Awake()
        {
            UIDataManager.Instance.Add(this);
            ChangeValue(UIDataManager.Instance.GetData(dataName));
        }

        /// <summary>
        /// WARNING!!
        /// BECAREFUL WHEN OVERRIDE THIS FUNCTION
        /// </summary>
        protected virtual void OnEnable()
        {
            if (UIDataManager.Instance != null)
                ChangeValue(UIDataManager.Instance.GetData(dataName));
        }

        protected virtual void OnDestroy()
        {
            if (UIDataManager.Instance != null)
                UIDataManager.Instance.Remove(this);
        }

        public string GetDataName()
        {
            return dataName;
        }
    }

    private static UIDataManager _instance;
    private Dictionary<string, List<UIData>> uiDataList = new Dictionary<string, List<UIData>>();
    private Dictionary<string, string> uiDataDataList = new Dictionary<string, string>();

    private UIDataManager() { }
    public static UIDataManager Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = new UIDataManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Creates both the listener list and an empty stored value for a new name; adding the same
    /// component twice is ignored.
    /// </summary>
    private void Add(UIData uiData)
    {
        if (!uiDataList.ContainsKey(uiData.GetDataName()))
            uiDataList.Add(uiData.GetDataName(), new List<UIData>());
        if (!uiDataDataList.ContainsKey(uiData.GetDataName()))
            uiDataDataList.Add(uiData.GetDataName(), string.Empty);
        if (!uiDataList[uiData.GetDataName()].Contains(uiData))
            uiDataList[uiData.GetDataName()].Add(uiData);
    }

    private void Remove(UIData uiData)
    {
        if (!uiDataList.ContainsKey(uiData.GetDataName()))
            return;
        uiDataList[uiData.GetDataName()].Remove(uiData);
    }

    private string GetData(string dataName)
    {
        if (!uiDataDataList.ContainsKey(dataName))
            return string.Empty;
        return uiDataDataList[dataName];
    }

    /// <summary>
    /// Stores the value even when no listener exists yet, so a later Awake picks it up.
    /// </summary>
    public void ChangeValue(string dataName, string value)
    {
        if (!uiDataDataList.ContainsKey(dataName))
            uiDataDataList.Add(dataName, value);
        uiDataDataList[dataName] = value;
        // call all change value function in uiDataList
        if (uiDataList.ContainsKey(dataName))
        {
            List<UIData> UIDataBuffer = uiDataList[dataName];
            // Uses a plain index loop; a listener that registers or unregisters from inside
            // ChangeValue changes this list while it is being walked.
            for (int i=0; i<UIDataBuffer.Count; i++)
            {
                UIDataBuffer[i].ChangeValue(value);
            }
        }
    }

    /// <summary>
    /// get the very first component can beassigned to T
    /// </summary>
    /// <typeparam name="T">the component</typeparam>
    /// <param name="dataName">the name of the data</param>
    /// <returns>the first obtained component</returns>
    public T GetClass<T>(string dataName) where T : class
    {
        if (uiDataList.ContainsKey(dataName) && uiDataList[dataName].Count > 0)
            return uiDataList[dataName][0] as T;
        else
            return null;
    }

    /// <summary>
    /// Entries that are not T become null items; the result is null when nothing is registered.
    /// </summary>
    public T[] GetClasses<T>(string dataName) where T : class
    {
        if (uiDataList.ContainsKey(dataName) && uiDataList[dataName].Count > 0)
        {
            T[] arr = new T[uiDataList[dataName].Count];
            for (int i = 0; i < uiDataList[dataName].Count; i++)
            {
                arr[i] = uiDataList[dataName][i] as T;
            }
            return arr;
        }
        else
            return null;
    }
}
