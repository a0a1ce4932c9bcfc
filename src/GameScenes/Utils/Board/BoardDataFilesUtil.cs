/*
 * Builds a BoardData from an XML level file so a scene can set up its board. LoadBoardDataFromFile
 * reads the app file's text and parses it into an XmlDocument. ConvertXmlDocToBoardData then reads
 * the root element's children, some by position and some by name, into cube chance lists, time
 * bomb settings and a grid of tiles, after which the loader builds the cube pool. Both methods
 * catch any exception, store its message in ErrorMessage and return null. Parsing also writes
 * shared state: PortalManager is reset first, and CubeManager.inst.TimeBombCountDown is set during
 * conversion.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Globalization;

using UnityEngine;
using UnityEngine.UI;
using GameScenes.Data.Board;
using GameScenes.Utils.GameObject;
#endregion

namespace GameScenes.Utils.Board
{
	public static class BoardDataFilesUtil
	{
		/// <summary>
		/// Holds the message of the most recent failed load or conversion; a successful call leaves
		/// it unchanged, so read it only after getting null.
		/// </summary>
		public static string ErrorMessage { get; private set; }

		public static BoardData LoadBoardDataFromFile(string boardName)
		{
			var boardData = new BoardData();
			// This runs outside the try block, so an exception thrown here reaches the caller
			// instead of being turned into a null result.
			PortalManager.InitPortalManager();

			try
			{				
				// The name becomes a relative path, e.g. "Level1" gives "BoardData/Level1.xml".
				string path = "BoardData/" + boardName + ".xml";
				string xmlString = FileManager.LoadAppFile(path);
	
				// Read from an XML string.
				XmlReader xmlReader = XmlReader.Create(new StringReader(xmlString));
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(xmlReader); 				// Load the XML from the reader.

				boardData = ConvertXmlDocToBoardData( xmlDoc );
				// The pool is built only after conversion has filled the chance lists and the tile
				// grid.
				boardData.GenerateCubePool();
				return boardData;
			}
			catch (Exception ex)
			{
				// A null return tells the caller the load failed; the reason is in ErrorMessage.
				ErrorMessage = ex.Message;
				return null;
			}
		}

		public static BoardData ConvertXmlDocToBoardData(XmlDocument xmlDoc)
		{
			BoardData boardDataTemp = new BoardData();
			try
			{
				// ChildNodes[1] is taken as the root element, with the XML declaration at index 0.
				// Inside it, child 0 is the id, child 1 the name and child 2 the raw grid text, so
				// the order of these elements in the file matters.
				boardDataTemp.BoardId = Convert.ToInt32(xmlDoc.ChildNodes[1].ChildNodes[0].InnerXml);
				boardDataTemp.BoardName = xmlDoc.ChildNodes[1].ChildNodes[1].InnerXml;

				XmlElement randomCubeTypeNode = xmlDoc.ChildNodes[1]["RandomCubeType"];
				XmlElement dropCubeTypeNode = xmlDoc.ChildNodes[1]["DropCubeType"];
				XmlElement bonusCubeTypeNode = xmlDoc.ChildNodes[1]["BonusChance"];

				XmlElement timeBombChangeNode;
				// TimeBombChange is optional; without it the list is empty rather than null.
				if (xmlDoc.ChildNodes[1]["TimeBombChange"] != null) {
					timeBombChangeNode = xmlDoc.ChildNodes[1]["TimeBombChange"];
					boardDataTemp.TimeBombChange = ConvertTimeBombChangeToList(timeBombChangeNode);
				} else {
					boardDataTemp.TimeBombChange =  new List<float>();
				}

				string rawBoardDataStr = xmlDoc.ChildNodes[1].ChildNodes[2].InnerXml;
				List<List<string>> rawBoardDataList = ConvertRawBoardDataToList(rawBoardDataStr);
				List<List <GenericBoardTileData>> tileList = new List<List<GenericBoardTileData>>();

				boardDataTemp.RandomCubeChanceList = ConvertRandomCubeChanceToList(randomCubeTypeNode);
				boardDataTemp.DropCubeChanceList = ConvertDropCubeChanceToList(dropCubeTypeNode);
				// Besides returning its list, this call registers a shuffled bonus value list on
				// boardDataTemp for each known cube type.
				boardDataTemp.DropBonusChanceList = ConvertRandomBonusCubeChanceToList(bonusCubeTypeNode, boardDataTemp);

				// CubeManager is a shared singleton. It gets 0 when the element is missing, while
				// boardDataTemp keeps its default TimeBombCountDown.
				if (xmlDoc.ChildNodes[1]["TimeBombCountDown"] != null) {
					boardDataTemp.TimeBombCountDown = Convert.ToInt32(xmlDoc.ChildNodes[1]["TimeBombCountDown"].InnerXml);
					CubeManager.inst.TimeBombCountDown = boardDataTemp.TimeBombCountDown;
				} else {
					CubeManager.inst.TimeBombCountDown = 0;
				}

				if (xmlDoc.ChildNodes[1]["BombSpawnMultiple"] != null) {
					// Invariant culture makes "1.5" parse the same on every device locale. A
					// missing element means a multiplier of 1.0.
					boardDataTemp.BombSpawnMultiple = Convert.ToSingle(xmlDoc.ChildNodes[1]["BombSpawnMultiple"].InnerXml, CultureInfo.InvariantCulture);
				} else {
					boardDataTemp.BombSpawnMultiple = 1.0f;
				}

				// Row index i is passed as y and column index j as x. Symbols for which the
				// factory returns null are skipped, so a row can be shorter than its raw row.
				for(int i = 0; i < rawBoardDataList.Count; i++)
				{
					Debug.LogWarning("Line " + i + " : ");
					List<GenericBoardTileData> genericBoardTileDataRow = new List<GenericBoardTileData>();
					for( int j = 0; j < rawBoardDataList[i].Count; j++ ) {						
						GenericBoardTileData genericBoardTileData = BoardTileFactory.InitBoardTileFromSymbol(rawBoardDataList[i][j], j, i, boardDataTemp.RandomCubeChanceList);
						if(genericBoardTileData != null) {
							genericBoardTileDataRow.Add( genericBoardTileData );
						}
					}
					tileList.Add(genericBoardTileDataRow);
				}

				boardDataTemp.TileList = tileList;

				return boardDataTemp;

			}
			catch (Exception ex)
			{
				// Besides storing the message, the stack trace is logged, since the caller only
				// receives null.
				ErrorMessage = ex.Message;
				Debug.LogError(ex.StackTrace);
				return null;
			}
		}

		#region Convert Raw Data to List

		/// <summary>
		/// Turns the grid text into rows of symbols. Tabs are stripped, lines are split on any line
		/// ending and blank lines are dropped. Only the first 7 lines and the first 6 cells of each
		/// are kept, lowercased, e.g. "A|b|C" gives ["a","b","c"].
		/// </summary>
		private static List<List<string>> ConvertRawBoardDataToList(string data)
		{
            Debug.Log(data);
			List<List<string>> rawBoardDataList = new List<List<string>>();
			// Replace tabs of lines with empty
			data = data.Replace("\t", string.Empty);
			
			// Split raw data into lines
			string[] lines = data.Split(new[] { "\n", "\r\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
			
			// Process each raw line to add to returning list
			for (int i = 0; i < lines.Length; i++)
			{
				if (i < 7)
				{
					string line = lines[i];
					List<string> col = new List<string>();
					// Split line into symbols
					string[] boardColumns = line.Split('|');
					if (boardColumns.Length > 0)
					{
						for (int j = 0; j < boardColumns.Length; j++)
						{
							if (j < 6) {
								col.Add(boardColumns[j].ToLowerInvariant());
							}
						}
					}
					rawBoardDataList.Add(col);
				}
			}
			
			return rawBoardDataList;
		}
		
		/// <summary>
		/// Each child's text is a symbol. A known symbol gets its CubeType from the enum name it
		/// maps to and a chance of 1. An unknown symbol is still added, with default Type and
		/// GenerateChance. With no element, seven entries are made for CubeType values 0 to 6, each
		/// with chance 1.
		/// </summary>
		private static List<BoardData.CubeChance> ConvertRandomCubeChanceToList(XmlElement nodeList)
		{
			List<BoardData.CubeChance> randomCubeChanceList = new List<BoardData.CubeChance>();
			if(nodeList != null) {
				foreach (XmlElement node in nodeList.ChildNodes)
				{
					BoardData.CubeChance cubeChance = new BoardData.CubeChance();
					cubeChance.Symbol = node.InnerText;
					if (BoardSymbolUtil.BoardSymbolDictionary.ContainsKey(cubeChance.Symbol))
					{
						CubeType type = (CubeType)System.Enum.Parse(typeof(CubeType), BoardSymbolUtil.BoardSymbolDictionary [cubeChance.Symbol].Name);
						cubeChance.Type = (int)type;
						cubeChance.GenerateChance = 1;
					}
					randomCubeChanceList.Add(cubeChance);
				}
			}
			else
			{
				for(int i = 0; i <= 6; i++) {
					BoardData.CubeChance cubeChance = new BoardData.CubeChance();
					CubeType type = (CubeType)i;
					string symbol = BoardSymbolUtil.GetSymbolFromObjectname(type.ToString());
					cubeChance.Symbol = symbol;
					cubeChance.Type = i;
					cubeChance.GenerateChance = 1;
					randomCubeChanceList.Add(cubeChance);
				}
			}
			return randomCubeChanceList;
		}

		/// <summary>
		/// In each child, the first node holds the symbol, the optional second the +5 count and the
		/// optional third the +10 count. Missing counts become 0. Only known symbols get a Type and
		/// a registered value list. With no element, all seven types 0 to 6 are registered with
		/// zero counts.
		/// </summary>
		private static List<BoardData.BonusCubeChance> ConvertRandomBonusCubeChanceToList(XmlElement nodeList, BoardData boardData)
		{
			List<BoardData.BonusCubeChance> randomBonusCubeChanceList = new List<BoardData.BonusCubeChance>();
			if(nodeList != null) {
				foreach (XmlElement node in nodeList.ChildNodes)
				{
					BoardData.BonusCubeChance cubeChance = new BoardData.BonusCubeChance();
					cubeChance.Symbol = node.ChildNodes[0].InnerText;
					if (BoardSymbolUtil.BoardSymbolDictionary.ContainsKey(cubeChance.Symbol))
					{
						CubeType type = (CubeType)System.Enum.Parse(typeof(CubeType), BoardSymbolUtil.BoardSymbolDictionary [cubeChance.Symbol].Name);
						cubeChance.Type = (int)type;
						if(node.ChildNodes.Count > 1 && node.ChildNodes[1] != null) {
							cubeChance.Plus5Chance = Convert.ToInt32(node.ChildNodes[1].InnerText);
						} else {
							cubeChance.Plus5Chance = 0;
						}
						if(node.ChildNodes.Count > 2 && node.ChildNodes[2] != null) {
							cubeChance.Plus10Chance = Convert.ToInt32(node.ChildNodes[2].InnerText);
						} else {
							cubeChance.Plus10Chance = 0;
						}

						List<int> randomValueList = generateRandomValueList(cubeChance.Plus5Chance, cubeChance.Plus10Chance);
						boardData.SetupBonusDropChance(type, randomValueList);
					}

					randomBonusCubeChanceList.Add(cubeChance);
				}
			}
			else
			{
				for(int i = 0; i <= 6; i++) {
					BoardData.BonusCubeChance cubeChance = new BoardData.BonusCubeChance();
					CubeType type = (CubeType)i;
					string symbol = BoardSymbolUtil.GetSymbolFromObjectname(type.ToString());
					CubeType type2 = (CubeType)i;
					cubeChance.Symbol = symbol;
					cubeChance.Type = i;
					cubeChance.Plus5Chance = 0;
					cubeChance.Plus10Chance = 0;

					List<int> randomValueList = generateRandomValueList(cubeChance.Plus5Chance, cubeChance.Plus10Chance);
					boardData.SetupBonusDropChance(type2, randomValueList);

					randomBonusCubeChanceList.Add(cubeChance);
				}
			}
			return randomBonusCubeChanceList;
		}

		/// <summary>
		/// Builds a pool of 100 bonus values and shuffles it. For example, plus5Chance 3 and
		/// plus10Chance 2 give two 10s, three 5s and 95 zeros. If the counts sum to more than 100,
		/// no zeros are added and the list is longer than 100.
		/// </summary>
		private static List<int> generateRandomValueList(int plus5Chance, int plus10Chance)
		{
			List<int> randomList = new List<int>(); // to store random numbers
			int lenAdd = 0;
			int total = 100;

			for (int i = 0; i < plus10Chance; i++) {
				randomList.Add (10);
			}

			for (int i = 0; i < plus5Chance; i++) {
				randomList.Add (5);
			}

			lenAdd = randomList.Count;

			for (int i = lenAdd; i < total; i++) {
				randomList.Add (0);
			}

			//// randoms to generate
			System.Random rnd = new System.Random ();

			int n = randomList.Count;
			// Fisher–Yates shuffle: walking down from the end, each slot n swaps with a random
			// index k from 0 to n, so every ordering is equally likely.
			while (n > 1) {
				n--;
				int k = rnd.Next(n + 1);
				var value = randomList[k];
				randomList[k] = randomList[n];
				randomList[n] = value;
			}

			return randomList;
		}

		/// <summary>
		/// In each child, the first node is the symbol and the second an integer chance, and both
		/// must be present. With no element, types 0 to 6 each get a chance of 14, about 98 in
		/// total.
		/// </summary>
		private static List<BoardData.CubeChance> ConvertDropCubeChanceToList(XmlElement nodeList)
		{
			List<BoardData.CubeChance> dropCubeChanceList = new List<BoardData.CubeChance>();
			if(nodeList != null) {
				foreach (XmlElement node in nodeList.ChildNodes)
				{
					BoardData.CubeChance cubeChance = new BoardData.CubeChance();
					cubeChance.Symbol = node.ChildNodes[0].InnerText;
					cubeChance.GenerateChance = Convert.ToInt32(node.ChildNodes[1].InnerText);
					if (BoardSymbolUtil.BoardSymbolDictionary.ContainsKey(cubeChance.Symbol))
					{
						CubeType type = (CubeType)System.Enum.Parse(typeof(CubeType), BoardSymbolUtil.BoardSymbolDictionary [cubeChance.Symbol].Name);
						cubeChance.Type = (int)type;
					}
					dropCubeChanceList.Add(cubeChance);
				}
			}
			else
			{                
				for(int i = 0; i <= 6; i++) {
					BoardData.CubeChance cubeChance = new BoardData.CubeChance();
					CubeType type = (CubeType)i;
					string symbol = BoardSymbolUtil.GetSymbolFromObjectname(type.ToString());
					cubeChance.Symbol = symbol;
					cubeChance.Type = i;
					cubeChance.GenerateChance = 14;
					dropCubeChanceList.Add(cubeChance);
				}
			}
			return dropCubeChanceList;
		}

		/// <summary>
		/// Each child's text is parsed as a float with invariant culture. A null element yields an
		/// empty list.
		/// </summary>
		private static List<float> ConvertTimeBombChangeToList(XmlElement nodeList)
		{
			List<float> timeBombChangeList = new List<float>();
			if(nodeList != null) {
				foreach (XmlElement node in nodeList.ChildNodes)
				{
					var val = Convert.ToSingle(node.InnerText, CultureInfo.InvariantCulture);
					timeBombChangeList.Add( val );
				}
			}
			return timeBombChangeList;
		}

		#endregion
	}
}
