/*
 * Keeps one booster chest record per level (screen offset, facing direction and booster type) in
 * the static boosterChestDatas. LoadData fills it from the app file BoosterChestData.xml, or
 * starts empty, and must run before any other static method, since they all use boosterChestDatas.
 * SaveData upserts a record by level ID and writes the whole collection to the user file of the
 * same name. GetGiftFromLevelID looks a level up and also grants its booster through
 * BoosterManager.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameScenes;

public class BoosterChestUtil
{
    public enum BoosterChestDirection
    {
        Left,
        Right,
    }

    public class BoosterChestDatas
    {
        public List<BoosterChestData> BoosterChestDataList;

        public BoosterChestDatas()
        {
            BoosterChestDataList = new List<BoosterChestData>();
        }

        public void AddData(int levelID, Vector2 offset, BoosterChestDirection chestDirection, BoosterTypeDef boosterType)
        {
            // FirstOrDefault takes the first record with this level, and updating it in place
            // means records added through this method never repeat a level.
            BoosterChestData data = BoosterChestDataList.FirstOrDefault(b => b.LevelID == levelID);
            if (data != null)
            {
                data.SetUpGift(levelID, offset, chestDirection, boosterType);
            }
            else
            {
                data = new BoosterChestData();
                data.SetUpGift(levelID, offset, chestDirection, boosterType);
                BoosterChestDataList.Add(data);
            }
        }

        /// <summary>
        /// Returns null when no record has this level ID.
        /// </summary>
        public BoosterChestData GetDataFromLevelID(int levelID)
        {
            BoosterChestData b = BoosterChestDataList.FirstOrDefault(l => l.LevelID == levelID);
            if (b != null)
            {
                return b;
            }
            return null;
        }
    }

    public class BoosterChestData
    {
        public int LevelID;
        public Vector2 Offset;
        public BoosterChestDirection ChestDirection;
        public BoosterTypeDef BoosterType;

        /// <summary>
        /// A fresh record starts at level 1 with a zero offset, facing Left and holding NoBooster,
        /// and keeps these values until SetUpGift overwrites all four fields.
        /// </summary>
        public BoosterChestData()
        {
            LevelID = 1;
            Offset = new Vector2(0, 0);
            ChestDirection = BoosterChestDirection.Left;
            BoosterType = BoosterTypeDef.NoBooster;
        }

        public void SetUpGift(int levelID, Vector2 offset, BoosterChestDirection chestDirection, BoosterTypeDef boosterType)
        {
            LevelID = levelID;
            Offset = offset;
            ChestDirection = chestDirection;
            BoosterType = boosterType;
        }
    }

    public static BoosterChestDatas boosterChestDatas;
    public static void LoadData()
    {
        string text = FileManager.LoadAppFile("BoosterChestData.xml");
        // Empty text means there was nothing to load, so an empty collection is created; later
        // lookups and SaveData then have a list to work on.
        if (text != string.Empty)
        {
            boosterChestDatas = XML.DeserializeObject<BoosterChestDatas>(text);
        }
        else
        {
            boosterChestDatas = new BoosterChestDatas();
        }
    }
    public static BoosterTypeDef GetGiftFromLevelID(int levelID)
    {
        // With no record for the level this returns NoBooster and grants nothing. With a record,
        // every call adds the booster again through BoosterManager.inst, so two calls for one
        // level grant it twice.
        BoosterChestData data = GetDataFromLevelID(levelID);
        if (data != null)
        {
            BoosterManager.inst.AddBooster(data.BoosterType);
            return data.BoosterType;
        }
        return BoosterTypeDef.NoBooster;
    }

    public static BoosterChestData GetDataFromLevelID(int levelID)
    {
        return boosterChestDatas.GetDataFromLevelID(levelID);
    }

    public static List<BoosterChestData> GetDataList()
    {
        return boosterChestDatas.BoosterChestDataList;
    }

    public static void SaveData(int levelID, Vector2 offset, BoosterChestDirection chestDirection, BoosterTypeDef boosterType)
    {
        // The in-memory collection is updated first and then serialized in full, so the saved file
        // holds every record and not only this one.
        boosterChestDatas.AddData(levelID, offset, chestDirection, boosterType);

        string text = XML.SerializeObject(boosterChestDatas);
        FileManager.SaveUserFile("BoosterChestData.xml", text);
    }
}
