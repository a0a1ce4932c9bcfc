/*
 * Loads board symbol definitions from the BoardSymbolReference.xml app file into a static
 * dictionary keyed by symbol, and finds a symbol by object name. InitialBoardSymbolData must run
 * first, because it builds the dictionary that GetSymbolFromObjectname scans and sets
 * IsInstantiate only after a full parse.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using GameScenes.Data;

namespace GameScenes.Utils.Board
{
    /// <summary>
    /// 특정 강좌에서 사용되는 Board 심볼을 제어하는 클래스로 참조는 BoardSymbolReference.xml을 참조하게 됨
    /// </summary>
    public static class BoardSymbolUtil
    {
        private static Boolean _isInit = false;
        public static Boolean IsInstantiate
        {
            get
            {
                return _isInit;
            }
            private set
            {
                _isInit = value;
            }
        }

        /// <summary>
        /// 현재 강좌에서 지원되는 전체 심볼 목록, Key는 Symbol, Value는 심볼 타입을 긁는 클래스
        /// </summary>
        public static Dictionary<string, BoardObjectType> BoardSymbolDictionary { get; private set; }

        public static Boolean InitialBoardSymbolData()
        {
            // Cleared first so that a failed reload leaves the flag false, even after an earlier
            // successful load.
            IsInstantiate = false;

            // Each call starts a fresh dictionary, so a failed load keeps only the entries added
            // before the exception.
            BoardSymbolDictionary = new Dictionary<string, BoardObjectType>();
            try
            {
                // Any load, parse or entry error from here on is caught below and returns false.
                string xmldata = FileManager.LoadAppFile("BoardSymbolReference.xml");
                XmlReader rd = XmlReader.Create(new StringReader(xmldata));

                XmlDocument doc = new XmlDocument();
                doc.Load(rd);

                if (doc != null)
                {
                    // ChildNodes[1] is the root element when an XML declaration precedes it; each
                    // child that has a Name element is one symbol entry.
                    foreach (XmlNode node in doc.ChildNodes[1].ChildNodes)
                    {
                        if (node["Name"] != null)
                        {
                            string objectName = node["Name"].InnerXml;

                            if (!BoardSymbolDictionary.ContainsKey(objectName))
                            {
                                string symbol     = node["Symbol"].InnerXml;
                                // A missing Symbol element or TypeName attribute throws here and
                                // ends the whole load.
                                string objectType = node.Attributes["TypeName"].Value;
                                BoardObjectType value = new BoardObjectType();

                                // The match ignores case, so "WALL" maps to Wall; any other type
                                // name leaves DataType as BoardObjectType initialized it.
                                switch (objectType.ToLowerInvariant())
                                {
                                    case "boardtile":
                                        value.DataType = BoardObjectType.ObjectType.Tile;
                                        break;
                                    case "cube":
                                        value.DataType = BoardObjectType.ObjectType.Cube;
                                        break;
                                    case "obstacle":
                                        value.DataType = BoardObjectType.ObjectType.Obstacle;
                                        break;
                                    case "portal":
                                        value.DataType = BoardObjectType.ObjectType.Portal;
                                        break;
                                    case "wall":
                                        value.DataType = BoardObjectType.ObjectType.Wall;
                                        break;
                                }

                                value.Name    = objectName;
                                value.Symbol  = symbol;

                                // A repeated symbol makes Add throw, which ends the load with
                                // false.
                                BoardSymbolDictionary.Add(symbol, value);
                            }
                        }
                    }
                }
                IsInstantiate = true;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 개체 이름으로 심볼을 긁어오는 메소드
        /// </summary>
        /// <param name="name">개체 이름</param>
        /// <returns>심볼, 없을 경우는 Empty</returns>
        public static string GetSymbolFromObjectname(string name)
        {
            string symbol = string.Empty;

            // Throws if InitialBoardSymbolData has not run yet, since the dictionary is still
            // null.
            foreach (string key in BoardSymbolDictionary.Keys)
            {
                BoardObjectType type = BoardSymbolDictionary[key];
                // Invariant lowercasing on both sides lets "portal" match an entry named "Portal";
                // the first match found wins.
                if (type.Name.ToLowerInvariant() == name.ToLowerInvariant())
                    return type.Symbol;
            }

            // Reached only when no entry's name matches.
            return symbol;
        }
    }
}
